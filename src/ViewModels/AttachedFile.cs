/*
 * Holds one message attachment as it arrives in the service's JSON, mapping snake_case keys onto
 * properties, plus local-only fields (FullName, IsLocalFile, AttachNumber) that are not mapped.
 * The size travels as a string and is exposed as a number through FileSize, which FileNameWithSize
 * formats for display next to the name.
 */
using System.Printing;
using Messenger.Commands;
using Messenger.Commons;
using Messenger.Models;
using Messenger.Resources.Control;
using Messenger.Views;
using Newtonsoft.Json;
using System.Windows;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Windows.Xps.Serialization;
using Messenger.Commons.Utils;

namespace Messenger.ViewModels
{
    public class AttachedFile
    {
        /// <summary>
        /// Raw size text from JSON, kept private so that callers only see the parsed numeric
        /// FileSize.
        /// </summary>
        [JsonProperty("file_size")]
        private string _file_size;
        [JsonProperty("no")]
        public string No { get; set; }
        [JsonProperty("fk_memo_content_no")]
        public string MemoContentNumber { get; set; }
        [JsonProperty("file_name")]
        public string FileName { get; set; }
        public string FileNameWithSize => FileName + " (" + StringUtils.GetFileSize(FileSize) + ")";
        public string FullName { get; set; }
        public bool IsLocalFile { get; set; }
        /// <summary>
        /// Parses the stored text on every read, so a missing or non-numeric value such as null or
        /// "" reads as 0 while "2048" reads as 2048; setting stores the decimal string of the
        /// number.
        /// </summary>
        public long FileSize
        {
            get
            {
                long fileSize;
                if (!long.TryParse(_file_size, out fileSize))
                    fileSize = 0;

                return fileSize;
            }
            set
            {
                _file_size = value.ToString();
            }
        }
        [JsonProperty("file_type")]
        public string FileType { get; set; }
        [JsonProperty("store_file_dir")]
        public string StoreFileDir { get; set; }
        [JsonProperty("store_file_name")]
        public string StoreFileName { get; set; }
        [JsonProperty("attach_no")]
        public int AttachNo { get; set; }
        [JsonProperty("file_ext")]
        public string FileExt { get; set; }
        public string AttachNumber { get; set; }

        /// <summary>
        /// Shared zero-length array, passed where an attachment array is required but there is
        /// none, as when forwarding a message with no files.
        /// </summary>
        static public AttachedFile[] EmptyArray { get; set; } = new AttachedFile[0];
    }
}

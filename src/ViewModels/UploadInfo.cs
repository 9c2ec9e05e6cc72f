using Newtonsoft.Json;
using Messenger.Commons.Utils;
using Messenger.Models;
using Messenger.Commons;
using Messenger.Views;
using System.Windows;

namespace Messenger.ViewModels
{
    public class UploadInfo
    {
        [JsonProperty("upload_serial")]
        public string UploadSerial { get; set; }
        [JsonProperty("files")]
        public AttachedFile[] AttachFiles { get; set; }
        [JsonProperty("attach_file_total_size")]
        public long AttachFileTotalSize { get; set; }
        [JsonProperty("attach_file_total_cnt")]
        public int AttachFileTotalCnt { get; set; }
    }
}

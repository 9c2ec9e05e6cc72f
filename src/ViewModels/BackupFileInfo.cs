using Newtonsoft.Json;

namespace Messenger.ViewModels
{
    /// <summary>
    /// One file from a server-side chat backup, filled from JSON whose snake_case keys are mapped
    /// by JsonProperty.
    /// </summary>
    public class BackupFileInfo
    {
        /// <summary>
        /// Backup File No
        /// </summary>
        [JsonProperty(PropertyName = "no")]
        public string No { get; set; }

        /// <summary>
        /// Backup Info No
        /// </summary>
        [JsonProperty(PropertyName = "backup_info_no")]
        public string BackupInfoNo { get; set; }

       /// <summary>
       /// Key sent when requesting this file's download.
       /// </summary>
       [JsonProperty(PropertyName = "download_key")]
       public string DownloadKey { get; set; }
        /// <summary>
        /// File Path
        /// </summary>
        [JsonProperty(PropertyName = "file_path")]
        public string FilePath { get; set; }

        /// <summary>
        /// File Name
        /// </summary>
        [JsonProperty(PropertyName = "real_file_name")]
        public string RealFileName { get; set; }

        /// <summary>
        /// Stored File Name
        /// </summary>
        [JsonProperty(PropertyName = "store_file_name")]
        public string StoreFileName { get; set; }

       /// <summary>
       /// Kept as the JSON string, so callers must parse it before doing size arithmetic or
       /// comparisons.
       /// </summary>
       [JsonProperty(PropertyName = "file_size")]
       public string FileSize { get; set; }
    }
}

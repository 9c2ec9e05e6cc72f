namespace Messenger.Views
{
    /// <summary>
    /// What an open-or-download dialog shows: its caption and the file's name and formatted size.
    /// </summary>
    public class OpenOrDownloadDialogConfig
    {
        public string Caption { get; set; }
        public string FileName { get; set; }
        public string FileSize { get; set; }

        public OpenOrDownloadDialogConfig()
        {
        }

        public OpenOrDownloadDialogConfig(string fileName, string fileSize, string caption)
        {
            FileName = fileName;
            FileSize = fileSize;
            Caption = caption;
        }
    }
}

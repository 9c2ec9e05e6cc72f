namespace Messenger.ViewModels
{
    class DownloadDialogResult
    {
        public DownloadDialogResult()
        { 
        }
    }
}

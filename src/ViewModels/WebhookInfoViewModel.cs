namespace Messenger.ViewModels
{
    /// <summary>
    /// One incoming webhook of a room as listed in WebhookSettingWindow: its key (the last part of
    /// its address), name and image.
    /// </summary>
    public class WebhookInfoViewModel : ViewModelBase
    {
        private string _key;
        private string _name;
        private string _image;

        public string Key
        {
            get { return _key; }
            set { SetProperty(ref _key, value); }
        }

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        public string Image
        {
            get { return _image; }
            set { SetProperty(ref _image, value); }
        }
    }
}

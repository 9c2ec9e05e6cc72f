using Messenger.Models;
using Messenger.Views;

namespace Messenger.ViewModels
{
    /// <summary>
    /// The add/edit box of one incoming webhook. Image is the picture shown when the box opens
    /// (bound by the box's SettingImage); isModify chooses between creating a webhook and
    /// updating an existing one on save.
    /// </summary>
    public class WebhookBoxWindowModel : ViewModelBase
    {
        private readonly bool _isModify;
        private string _groupName;
        private string _image;

        public WebhookBoxWindowModel(WebhookBoxWindow view, string image, bool isModify)
        {
            _image = image;
            _isModify = isModify;
        }

        /// <summary>
        /// The room's title.
        /// </summary>
        public string GroupName
        {
            get { return _groupName; }
            set
            {
                _groupName = value;
                OnPropertyChanged("GroupName");
            }
        }

        public string Image
        {
            get { return _image; }
            set
            {
                _image = value;
                OnPropertyChanged("Image");
            }
        }

        /// <summary>
        /// A new webhook address for the room, ending in a fresh random key.
        /// </summary>
        public string GetKey(string roomSeq)
        {
            return Webhook.Instance().GetKey(roomSeq);
        }

        /// <summary>
        /// Saves the webhook: an edit updates the one at url, otherwise a new one is created for
        /// the room.
        /// </summary>
        public void SetIncommingWebHook(string roomSeq, string url, string name, string image)
        {
            if (_isModify)
            {
                Webhook.Instance().UpdateIncommingWebHook(url, name, image);
            }
            else
            {
                Webhook.Instance().SetIncommingWebHook(roomSeq, url, name, image);
            }
        }
    }
}

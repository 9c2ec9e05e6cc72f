using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;
using Messenger.Commons.Utils;
using Messenger.Models;
using Messenger.Views;

namespace Messenger.ViewModels
{
    /// <summary>
    /// The incoming webhooks of one chat room, listed in WebhookSettingWindow. The list is read
    /// from the server when the window opens; adds, edits and deletes update it locally as they
    /// are sent.
    /// </summary>
    public class WebhookSettingWindowModel : ViewModelBase
    {
        private readonly WebhookSettingWindow _view;
        private readonly ObservableCollection<WebhookInfoViewModel> _webhookList;
        private string _groupName;

        public ObservableCollection<WebhookInfoViewModel> WebhookList
        {
            get { return _webhookList; }
        }

        /// <summary>
        /// The room's title, shown by the add/edit box.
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

        public WebhookSettingWindowModel(WebhookSettingWindow view, string roomSeq, ChatWindowModel chatWindowModel)
        {
            _view = view;
            _webhookList = new ObservableCollection<WebhookInfoViewModel>();
            GroupName = chatWindowModel.TitleChatUser;

            _view.SetEmptyList();

            // Webhook is a singleton that appends every reply to WebhookInfos, so the previous
            // room's entries are dropped first.
            Webhook.Instance().GetIncommingWebhookEvent = OnGetIncommingWebhookEvent;
            Webhook.Instance().SetIncommingWebhookEvent = OnSetIncommingWebhookEvent;
            Webhook.Instance().InitEmoticonList();
            Webhook.Instance().GetIncommingWebhookInfo(roomSeq);
        }

        /// <summary>
        /// Raised on the request's worker thread once WebhookInfos holds the room's webhooks.
        /// </summary>
        private void OnGetIncommingWebhookEvent(object sender, EventArgs e)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                _webhookList.Clear();
                foreach (WebhookInfo info in Webhook.Instance().WebhookInfos)
                {
                    _webhookList.Add(new WebhookInfoViewModel { Key = info.Key, Name = info.Name, Image = info.Image });
                }
                ShowListOrEmpty();
            }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Raised on the request's worker thread when the server refuses a new webhook: the row
        /// that the add box put in goes again (its key ends the address), and the user is told.
        /// </summary>
        private void OnSetIncommingWebhookEvent(object sender, EventArgs e)
        {
            string key = ((WebhookArgs)e).Url.Split('/').Last();
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                WebhookInfoViewModel item = _webhookList.FirstOrDefault(
                    webhook => string.Equals(webhook.Key, key, StringComparison.OrdinalIgnoreCase));
                if (item != null)
                    _webhookList.Remove(item);
                ShowListOrEmpty();
                ConfirmBoxWindow.Show(_view, ResourceUtils.FindResource("STR_ERROR_ALARM"), ResourceUtils.FindResource("STR_WEBHOOK_SET_ERROR"), true);
            }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Called by the add/edit box before it saves. The row with this key gets the new name and
        /// image, or a new row is added. Keys are compared ignoring case, because the box takes
        /// the key from the lower-cased webhook address.
        /// </summary>
        public void UpdateItem(string key, string image, string name)
        {
            WebhookInfoViewModel item = _webhookList.FirstOrDefault(
                webhook => string.Equals(webhook.Key, key, StringComparison.OrdinalIgnoreCase));

            if (item == null)
            {
                _webhookList.Add(new WebhookInfoViewModel { Key = key, Name = name, Image = image });
            }
            else
            {
                item.Name = name;
                item.Image = image;
            }
            ShowListOrEmpty();
        }

        public void DeleteIncommingWebhook(WebhookInfoViewModel info)
        {
            Webhook.Instance().DeleteIncommingWebHook(info.Key);
            _webhookList.Remove(info);
            ShowListOrEmpty();
        }

        private void ShowListOrEmpty()
        {
            if (_webhookList.Count == 0)
                _view.SetEmptyList();
            else
                _view.SetList();
        }
    }
}

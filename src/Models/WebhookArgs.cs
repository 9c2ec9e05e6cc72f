using System;

namespace Messenger.Models
{
    /// <summary>
    /// One incoming-webhook request (Method: getincomming, setincomming, updateincomming or
    /// deleteincomming) and its fields; also handed to the Webhook events.
    /// </summary>
    public class WebhookArgs : EventArgs
    {
        public string Method { get; set; }
        public string RoomSeq { get; set; }
        public string UserSeq { get; set; }
        public string Key { get; set; }
        public string Name { get; set; }
        public string Image { get; set; }
        public string Url { get; set; }

        /// <summary>
        /// True for the first load of a room's list, which raises no GetIncommingWebhookEvent.
        /// </summary>
        public bool First { get; set; }
    }
}

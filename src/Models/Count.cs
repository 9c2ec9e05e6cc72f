using System;

namespace Messenger.Models
{
    /// <summary>
    /// Singleton holding the unread paper and mail counts as decimal text. Both start at "0"
    /// until the first GetData reply; CompleateEvent is raised after each reply.
    /// </summary>
    public class Count
    {
        private Count()
        {
            PaperCnt = "0";
            MailCnt = "0";
        }

        public static Count Instance()
        {
            return Singleton<Count>.Instance;
        }

        public string PaperCnt { get; set; }
        public string MailCnt { get; set; }

        public event EventHandler CompleateEvent;

        /// <summary>
        /// Reads both counts from the server, then raises CompleateEvent.
        /// </summary>
        public void GetData()
        {
            throw new NotImplementedException();
        }
    }
}

using System;
using System.ComponentModel;

namespace Messenger.Models
{
    /// <summary>
    /// Singleton that asks the server to mail a new one-time sign-in code.
    /// </summary>
    public class OtpMailAuth
    {
        private OtpMailAuth() { }

        public static OtpMailAuth Instance()
        {
            return Singleton<OtpMailAuth>.Instance;
        }

        /// <summary>
        /// The server's message for the last request, shown to the user.
        /// </summary>
        public string ResponseMessage { get; private set; }

        /// <summary>
        /// Sends the request on a BackgroundWorker; the handler gets a NetResult with
        /// Protocol.OTPMAILAUTH in e.Result.
        /// </summary>
        public void GetData(RunWorkerCompletedEventHandler handler)
        {
            throw new NotImplementedException();
        }
    }
}

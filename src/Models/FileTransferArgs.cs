using System;
using System.Net;
using Messenger.Networks;

namespace Messenger.Models
{
    /// <summary>
    /// 파일전송을 파라이터 전달을 위한 값 객체
    /// </summary>
    public class FileTransferArgs : EventArgs
    {
        /// <summary>
        /// Same shape as ImageCacheArgs; the receiver uses Client to transfer and reports through
        /// Callback.
        /// </summary>
        private WebClient _client;
        /// <summary>
        /// The int argument carries progress, and the string carries extra result text.
        /// </summary>
        private Action<Protocol, NetStatus, MsgFile, int, string> _callback;
        private MsgFile _msgFile;

        /// <summary>
        /// 전송할 파일 정보
        /// </summary>
        public MsgFile MsgFile
        {
            get { return _msgFile; }
            set { _msgFile = value; }
        }

        /// <summary>
        /// 파일 전송을 위한 NetClient
        /// </summary>
        public WebClient Client
        {
            get { return _client; }
            set { _client = value; }
        }

        /// <summary>
        /// 결과에 대한 Callback Method
        /// </summary>
        public Action<Protocol, NetStatus, MsgFile, int, string> Callback
        {
            get { return _callback; }
            set { _callback = value; }
        }
    }
}

using System;
using System.Net;
using Messenger.Networks;

namespace Messenger.Models
{
    /// <summary>
    /// 이미지 캐싱을 위한 값 전달 객체
    /// </summary>
   public class ImageCacheArgs : EventArgs
   {
        /// <summary>
        /// The WebClient is handed over with the request so the receiver downloads through it.
        /// </summary>
        private WebClient _client;
        private MsgFile _msgFile;
        /// <summary>
        /// The callback receives protocol, status, file, an int progress or result, and a string
        /// message.
        /// </summary>
        private Action<Protocol, NetStatus, MsgFile, int, string> _callback;

        /// <summary>
        /// 캐싱할 이미지 정보
        /// </summary>
        public MsgFile MsgFile
        {
            get { return _msgFile; }
            set { _msgFile = value; }
        }

        /// <summary>
        /// 결과를 전달할 Callback 메서드
        /// </summary>
        public Action<Protocol, NetStatus, MsgFile, int, string> Callback
        {
            get { return _callback; }
            set { _callback = value; }
        }
        /// <summary>
        /// 파일 다운로드를 위한 NetClient
        /// </summary>
        public WebClient Client
        {
            get { return _client; }
            set { _client = value; }
        }
   }
}

using System;
using System.Net;
using Messenger.Networks;

namespace Messenger.Models
{
    /// <summary>
    /// 이모티콘 다운로드를 위한 값 전달 객체
    /// </summary>
    public class EmoticonDownloadArgs : EventArgs
    {
        /// <summary>
        /// The callback returns three strings, the same ones that identify the emoticon.
        /// </summary>
        private WebClient _client;
        private string _type;
        private string _code;
        /// <summary>
        /// Size is text, so it is matched as a string rather than as a number.
        /// </summary>
        private string _size;
        /// <summary>
        /// Callers must set the callback, or no result is delivered.
        /// </summary>
        private Action<Protocol, NetStatus, string, string, string> _callback;

        /// <summary>
        /// 다운로드를 위한 NetClient
        /// </summary>
        public WebClient Client { get { return _client; } set { _client = value; } }

        /// <summary>
        /// 이모티콘타입
        /// </summary>
        public string Type { get { return _type; } set { _type = value; } }

        /// <summary>
        /// 이모티콘 번호
        /// </summary>
        public string Code { get { return _code; } set { _code = value; } }

        /// <summary>
        /// 이모티콘 크기
        /// </summary>
        public string Size { get { return _size; } set { _size = value; } }

        /// <summary>
        /// 결과를 전달 받을 Callback 메서드
        /// </summary>
        public Action<Protocol, NetStatus, string, string, string> Callback { get { return _callback; } set { _callback = value; } }
    }
}

using System;

namespace Messenger.Models
{
    /// <summary>
    ///  WebBrowserWindow 값 전달을 위한 EventArgs
    /// </summary>
    public class WebBrowserWindowArgs : EventArgs
    {
        /// <summary>
        /// The single value passed to the browser window, read as an opaque key.
        /// </summary>
        private string _key;

        /// <summary>
        /// 전송할 파라메터
        /// </summary>
        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }
    }
}

using System;

namespace Messenger.Models
{
    /// <summary>
    /// 로그아웃시 이벤트 값 전달 객체
    /// </summary>
    public class LogoutArgs : EventArgs
    {
        /// <summary>
        /// true means login and false means logout, despite the name.
        /// </summary>
        private bool _method;

        /// <summary>
        /// 로그아웃 방법
        /// <para>true : 로그인, false : 로그아웃</para>
        /// </summary>

        public bool Method
        {
            get { return _method; }
            set{ _method = value;}
        }
    }
}

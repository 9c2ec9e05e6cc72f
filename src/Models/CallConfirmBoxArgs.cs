/*
 * Holds a title and a message as an EventArgs payload; both are plain string properties that start
 * null and take any value.
 */
using System;

namespace Messenger.Models
{
    public class CallConfirmBoxArgs : EventArgs
    {
        private string _title;
        /// <summary>
        /// 콜연동 타이틀
        /// </summary>
        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        /// <summary>
        /// Message can be set without Title.
        /// </summary>
        private string _message;
        /// <summary>
        /// 콜연동 메시지 
        /// </summary>
        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }

    }
}

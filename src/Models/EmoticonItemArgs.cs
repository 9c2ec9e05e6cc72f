using System;

namespace Messenger.Models
{
    /// <summary>
    /// 이모티콘 목록을 위한 값 전달 객체
    /// </summary>
    public class EmoticonItemArgs : EventArgs
    {
        /// <summary>
        /// Only the emoticon type is carried, to pick which list to load.
        /// </summary>
        private string _type;
        /// <summary>
        /// 이모티콘 타입
        /// </summary>
        public string Type { get { return _type; } set { _type = value; } }
    }
}

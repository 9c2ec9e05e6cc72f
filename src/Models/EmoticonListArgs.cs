using System;

namespace Messenger.Models
{
    /// <summary>
    /// 이모티콘 리스트를 위한 값 객체
    /// </summary>
    public class EmoticonListArgs : EventArgs
    {
        /// <summary>
        /// Method selects the API, "EMP019" or "EMP020"; Action is "1" add, "2" remove.
        /// </summary>
        private string _method;
        private string _type;
        private string _action;

        /// <summary>
        /// API 수행 메서드 (EMP019 : 리스크, EMP020 : 이모티콘 리스트)
        /// </summary>
        public string Method { get { return _method; } set { _method = value; } }

        /// <summary>
        /// 이모티콘 타입
        /// </summary>
        public string Type { get { return _type; } set { _type = value; } }

        /// <summary>
        /// 동작 구분 (1 : 추가, 2 : 삭제)
        /// </summary>
        public string Action { get { return _action; } set { _action = value; } }

    }
}

using System;

namespace Messenger.Models
{
    /// <summary>
    /// 검색을 위한 매개변수 전달 객체
    /// </summary>
    public class SearchArgs : EventArgs
    {
        /// <summary>
        /// The lowercase isFileShare name stands; true searches files and shares, false searches
        /// chat history.
        /// </summary>
        private bool _isFileShare;
        private string _roomSeq;
        private string _message;
        private string _msgSeq;
        /// <summary>
        /// FirstMsgSeq marks where paging starts, while MsgSeq marks the message the search
        /// targets.
        /// </summary>
        private string _firstMsgSeq;
        /// <summary>
        /// FileType and AttachType narrow the search; null means no filter on that field.
        /// </summary>
        private string _fileType;
        private string _attachType;

        /// <summary>
        /// 파일 및 공유 검색여부
        /// <para>True : 검색, False : 대화내역</para>
        /// </summary>
        public bool isFileShare { get { return _isFileShare; } set { _isFileShare = value; } }

        /// <summary>
        /// 검색조건
        /// </summary>
        public string FileType { get { return _fileType; } set { _fileType = value; } }
        /// <summary>
        /// 검색조건
        /// </summary>
        public string AttachType { get { return _attachType; } set { _attachType = value; } }
        /// <summary>
        /// 검색할 메신져 방번호
        /// </summary>
        public string RoomSeq { get { return _roomSeq; } set { _roomSeq = value; } }

        /// <summary>
        /// 검색어
        /// </summary>
        public string Message { get { return _message; } set { _message = value; } }
        /// <summary>
        /// 검색을 실시할 메시지번호
        /// </summary>
        public string MsgSeq { get { return _msgSeq; } set { _msgSeq = value; } }

        /// <summary>
        /// 검색 시작할 메시지번호
        /// </summary>
        public string FirstMsgSeq { get { return _firstMsgSeq; } set { _firstMsgSeq = value; } }
    }
}

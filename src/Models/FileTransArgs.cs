using System;
using Messenger.Networks;

namespace Messenger.Models
{
    /// <summary>
    /// 파일 업로드/다운로드를 위한 값 전달 객체
    /// </summary>
    public class FileTransArgs : EventArgs
    {

        /// <summary>
        /// Carries either progress (Percent) or a finished result through the same object, told
        /// apart by Protocol.
        /// </summary>
        private ChatMessage _systemMsg;
        private MsgFile _msgFile;
        private Protocol _protocol;
        /// <summary>
        /// Percent is an int with no range check here, so clamp it to 0 to 100 before drawing.
        /// </summary>
        private int _percent;
        /// <summary>
        /// Only meaningful for image transfers; null otherwise.
        /// </summary>
        private string _imageFormat;

        /// <summary>
        /// 전송 파일 정보
        /// </summary>
        public MsgFile MsgFile
        {
            get { return _msgFile; }
            set { _msgFile = value; }
        }

        /// <summary>
        /// 메시지 정보
        /// </summary>
        public ChatMessage SystemMessage
        {
            get { return _systemMsg; }
            set { _systemMsg = value; }
        }

        /// <summary>
        /// 전송 프로토콜
        /// </summary>
        public Protocol Protocol
        {
            get { return _protocol; }
            set { _protocol = value; }
        }
        /// <summary>
        /// 진행율
        /// </summary>
        public int Percent
        {
            get { return _percent; }
            set { _percent = value; }
        }

        /// <summary>
        /// 이미지 포맷
        /// </summary>
        public string ImageFormat
        {
            get { return _imageFormat; }
            set { _imageFormat = value; }
        }
    }
}

using System;
using System.Collections.Generic;


namespace Messenger.Models
{
	/// <summary>
	/// Message 수신 처리를 위한 값 객체
	/// </summary>
	public class MsgArgs : EventArgs
	{
		#region Properties
        /// <summary>
        /// Flags default to false; IsSearch is also set false explicitly, which changes nothing.
        /// </summary>
        private bool _fileUpload;
		private bool _isSearch = false;
		/// <summary>
		/// Stays null until assigned, so a handler must check before iterating.
		/// </summary>
		private Dictionary<string, ChatMessage> _newChatMessages;
		private ChatMessage _searchMsg;
        /// <summary>
        /// Holds "Ascend" for top-to-bottom or "Descend" for bottom-to-top as a free string; a
        /// different spelling matches neither.
        /// </summary>
        private string _ascend; //메세지 방향(Ascend : 상단에서 하단, Descend : 하단에서 상단)
		/// <summary>
		/// Marks the initial load as distinct from later incremental deliveries.
		/// </summary>
		private bool _firstRead;

		/// <summary>
		/// 초기 로딩 flag
		/// </summary>
		public bool FirstRead
		{
			get { return _firstRead; }
			set { _firstRead = value; }
		}

        /// <summary>
        /// 파일 업로드 후 업로드 완료 Notification 받았는지 체크하기 위한 flag
        /// </summary>
        public bool FileUpload
        {
            get { return _fileUpload; }
            set { _fileUpload = value; }
        }


        /// <summary>
        /// 메시지 방향
        /// </summary>
        public string Ascend
        {
            get { return _ascend; }
            set { _ascend = value; }
        }
		
		/// <summary>
		/// 검색 editor에서 보여주기 위한 flag 
		/// true이면 600 App 
		/// false이면 1000축소 App
		/// </summary>
		public bool IsSearch
		{
			get { return _isSearch; }
			set { _isSearch = value; }
		}

		/// <summary>
		/// 검색 editor에 보여줄 메시지
		/// </summary>
		public ChatMessage SearchMsg
		{
			get { return _searchMsg; }
			set { _searchMsg = value; }
		}

		/// <summary>
		/// 가공처리된 메시지 List
		/// </summary>
		public Dictionary<string, ChatMessage> NewChatMessages
		{
			get { return _newChatMessages; }
			set { _newChatMessages = value; }
		}
		#endregion
	}
}

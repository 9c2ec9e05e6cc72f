using System;

namespace Messenger.Models
{
    /// <summary>
    /// 알림센터 Notifications list를 위한 값 객체
    /// </summary>
   public class AlarmArgs : EventArgs
   {
        /// <summary>
        /// true only on the first load, so the list is built fresh rather than appended.
        /// </summary>
        private bool _bFirstInit;
        /// <summary>
        /// Request chooses the call: "N" confirm, "NF" unconfirmed list, "NL" full list, "DN"
        /// delete.
        /// </summary>
        private string _request;
        private string _notiUid;
        /// <summary>
        /// MaxId is the last item already held, so the next page starts after it.
        /// </summary>
        private string _maxId;
        private string _alarmType;

        public string AlarmType
        {
            get { return _alarmType; }
            set { _alarmType = value; }
        }

        /// <summary>
        /// 초기값 인지
        /// </summary>
        public bool BFirstInit
        {
            get { return _bFirstInit; }
            set { _bFirstInit = value; }
        }

        /// <summary>
        /// 호출 메서드(N : 알림 확인, NF : 확인 되지 않은 알림센터 목록, NL : 알림센터 목록, DN : 알림 목록 삭제)
        /// </summary>
        public string Request
        {
            get { return _request; }
            set { _request = value; }
        }

        /// <summary>
        /// 확인처리 Notification Key
        /// </summary>
        public string NotiUid
        {
            get { return _notiUid; }
            set { _notiUid = value; }
        }

        /// <summary>
        /// 마지막 게시글 (확인 되지 않은 알림센터 등)
        /// </summary>
        public string MaxId
        {
            get { return _maxId; }
            set { _maxId = value; }
        }
    }
}

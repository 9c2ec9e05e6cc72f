using System;

namespace Messenger.Models
{
    /// <summary>
    /// 알림센터 Notifications 신규알림 카운트
    /// </summary>
    public class AlarmCountArgs : EventArgs
    {
        /// <summary>
        /// Counts stay 0 until set; UnreadCount is the total, the other two are subsets of it.
        /// </summary>
        private int _unreadCount;
        private int _unreadOfficeCount;
        private int _unreadMailCount;

        /// <summary>
        /// 전체 신규알림 카운트
        /// </summary>
        public int UnreadCount { get { return _unreadCount; } set { _unreadCount = value; } }
        /// <summary>
        /// 전자결재 완료 신규알림 카운트
        /// </summary>
        public int UnreadOfficeCount { get { return _unreadOfficeCount; } set { _unreadOfficeCount = value; } }
        /// <summary>
        /// 메일 신규알림 카운트
        /// </summary>
        public int UnreadMailCount { get { return _unreadMailCount; } set { _unreadMailCount = value; } }
    }
}

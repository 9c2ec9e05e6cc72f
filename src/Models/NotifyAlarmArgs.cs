/*
 * Holds one Alarm, a list of Alarms, and unread office and mail counts as an EventArgs payload.
 */
using System;
using System.Collections.Generic;

namespace Messenger.Models
{
    /// <summary>
    /// 알림센터 Notifications 알림값 처리
    /// </summary>
    public class NotifyAlarmArgs : EventArgs
    {
        private Alarm _alarm;
        /// <summary>
        /// Starts as an empty list, so Alarms is not null unless a caller assigns null.
        /// </summary>
        private List<Alarm> _alarms = new List<Alarm>();
        private string _unread_office_count;
        private string _unread_mail_count;

        public Alarm Alarm { get { return _alarm; } set { _alarm = value; } }
        public List<Alarm> Alarms { get { return _alarms; } set { _alarms = value; } }
        public string UnreadOfficeCount { get { return _unread_office_count; } set { _unread_office_count = value; } }
        public string UnreadMailCount { get { return _unread_mail_count; } set {  _unread_mail_count = value; } }
    }
}

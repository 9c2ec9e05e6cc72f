/*
 * Carries a set of alarm-setting values as an EventArgs payload: a Type, a Method, a UserSeq and
 * one string for each alarm kind. Every property reads or writes its own private field with no
 * checks, so unset values stay null and any string, empty ones included, is stored as given.
 */
using System;

namespace Messenger.Models
{
    public class AlarmSettingArgs : EventArgs
    {
        private string _type;
        private string _method;
        private string _userSeq;
        /// <summary>
        /// Each AlarmUse field is a string rather than a bool, so the class sets no fixed set of
        /// values; whatever encoding the sender and reader use passes through unchanged.
        /// </summary>
        private string _cmsgAlarmUse;
        private string _mailAlarmUse;
        private string _bbsAlarmUse;
        private string _eaAlarmUse;
        private string _shareAlarmUse;
        private string _groupAlarmUse;
        private string _newsAlarmUse;
        private string _insaAlarmUse;

        /// <summary>
        /// Type and Method are separate strings; nothing here ties a Method value to a Type value.
        /// </summary>
        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public string Method
        {
            get { return _method; }
            set { _method = value; }
        }

        public string UserSeq
        {
            get { return _userSeq; }
            set { _userSeq = value; }
        }

        public string CmsgAlarmUse
        {
            get { return _cmsgAlarmUse; }
            set { _cmsgAlarmUse = value; }
        }

        public string MailAlarmUse
        {
            get { return _mailAlarmUse; }
            set { _mailAlarmUse = value; }
        }

        public string BbsAlarmUse
        {
            get { return _bbsAlarmUse; }
            set { _bbsAlarmUse = value; }
        }

        public string EaAlarmUse
        {
            get { return _eaAlarmUse; }
            set { _eaAlarmUse = value; }
        }

        public string ShareAlarmUse
        {
            get { return _shareAlarmUse; }
            set { _shareAlarmUse = value; }
        }

        public string GroupAlarmUse
        {
            get { return _groupAlarmUse; }
            set { _groupAlarmUse = value; }
        }

        public string NewsAlarmUse
        {
            get { return _newsAlarmUse; }
            set { _newsAlarmUse = value; }
        }

        public string InsaAlarmUse
        {
            get { return _insaAlarmUse; }
            set { _insaAlarmUse = value; }
        }
    }
}

using System;

namespace Messenger.Models
{
    /// <summary>
    /// Singleton holding which groupware alarm categories the user wants to be told about
    /// (paper, mail, board, approval, share, group, news, personnel). The two handlers are
    /// assigned with '=' by the caller that wants the next read or save result.
    /// </summary>
    public class AlarmSetting
    {
        private AlarmSetting() { }

        public static AlarmSetting Instance()
        {
            return Singleton<AlarmSetting>.Instance;
        }

        public bool BCmsg { get; set; }
        public bool BMail { get; set; }
        public bool BBbs { get; set; }
        public bool BEa { get; set; }
        public bool BShare { get; set; }
        public bool BGroup { get; set; }
        public bool BNews { get; set; }
        public bool BInsa { get; set; }

        public EventHandler GetAlarmSettingEvent { get; set; }
        public EventHandler SetAlarmSettingEvent { get; set; }

        /// <summary>
        /// Reads the categories from the server, then raises GetAlarmSettingEvent.
        /// </summary>
        public void GetData()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Saves the categories on the server, then raises SetAlarmSettingEvent.
        /// </summary>
        public void SetData(bool bCmsg, bool bMail, bool bBbs, bool bEa, bool bShare, bool bGroup, bool bNews, bool bInsa)
        {
            throw new NotImplementedException();
        }
    }
}

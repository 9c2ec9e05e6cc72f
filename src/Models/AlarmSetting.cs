using System;
using System.ComponentModel;
using System.Net;
using Messenger.Commons;
using Newtonsoft.Json.Linq;
using RestSharp;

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
            AlarmSettingArgs arg = new AlarmSettingArgs();
            arg.Type = "settings";
            arg.Method = "GET";
            arg.UserSeq = Auth.Instance().UserSeq;

            BackgroundWorker bworker = new BackgroundWorker();
            bworker.DoWork += new DoWorkEventHandler(DoWork);
            bworker.RunWorkerAsync(arg);
        }

        /// <summary>
        /// Saves the categories on the server, then raises SetAlarmSettingEvent.
        /// </summary>
        public void SetData(bool bCmsg, bool bMail, bool bBbs, bool bEa, bool bShare, bool bGroup, bool bNews, bool bInsa)
        {
            AlarmSettingArgs arg = new AlarmSettingArgs();
            arg.Type = "settings";
            arg.Method = "PUT";
            arg.UserSeq = Auth.Instance().UserSeq;
            arg.CmsgAlarmUse = BoolToString(bCmsg);
            arg.MailAlarmUse = BoolToString(bMail);
            arg.BbsAlarmUse = BoolToString(bBbs);
            arg.EaAlarmUse = BoolToString(bEa);
            arg.ShareAlarmUse = BoolToString(bShare);
            arg.GroupAlarmUse = BoolToString(bGroup);
            arg.NewsAlarmUse = BoolToString(bNews);
            arg.InsaAlarmUse = BoolToString(bInsa);

            BackgroundWorker bworker = new BackgroundWorker();
            bworker.DoWork += new DoWorkEventHandler(DoWork);
            bworker.RunWorkerAsync(arg);
        }

        /// <summary>
        /// Same server and session header as AlarmList. The flags are stored and the event is
        /// raised only after a completed 200 response; on failure the flags keep their values.
        /// The events are raised on the worker thread.
        /// </summary>
        private void DoWork(object sender, DoWorkEventArgs e)
        {
            AlarmSettingArgs args = e.Argument as AlarmSettingArgs;

            RestClient client = new RestClient("https://notification.service.example:8443");
            RestRequest request = new RestRequest(args.Type);
            request.AddParameter("user_seq", args.UserSeq);

            if (args.Method.Equals("PUT"))
            {
                request.AddParameter("cmsg_alarm_use", args.CmsgAlarmUse);
                request.AddParameter("mail_alarm_use", args.MailAlarmUse);
                request.AddParameter("bbs_alarm_use", args.BbsAlarmUse);
                request.AddParameter("ea_alarm_use", args.EaAlarmUse);
                request.AddParameter("share_alarm_use", args.ShareAlarmUse);
                request.AddParameter("group_alarm_use", args.GroupAlarmUse);
                request.AddParameter("news_alarm_use", args.NewsAlarmUse);
                request.AddParameter("insa_alarm_use", args.InsaAlarmUse);
                request.Method = Method.PUT;
            }
            else
            {
                request.Method = Method.GET;
            }

            request.AddHeader("Authorization", "Session " + Auth.Instance().Authkey);

            try
            {
                Logger.Debug("Request ALARM_SETTING(" + args.Method + ")");
                IRestResponse response = client.Execute(request);
                if (response.ResponseStatus != ResponseStatus.Completed || response.StatusCode != HttpStatusCode.OK || response.ErrorException != null)
                {
                    string message = String.Format("[RestStatus] ResponseStatus : {0}, StatusCode : {1}", response.ResponseStatus, response.StatusCode);
                    throw new ApplicationException(message, response.ErrorException);
                }

                if (args.Method.Equals("PUT"))
                {
                    SetFlags(args);
                    if (SetAlarmSettingEvent != null)
                    {
                        SetAlarmSettingEvent(this, args);
                    }
                }
                else
                {
                    JObject setting = JObject.Parse(response.Content);
                    args.CmsgAlarmUse = (string)setting["cmsg_alarm_use"];
                    args.MailAlarmUse = (string)setting["mail_alarm_use"];
                    args.BbsAlarmUse = (string)setting["bbs_alarm_use"];
                    args.EaAlarmUse = (string)setting["ea_alarm_use"];
                    args.ShareAlarmUse = (string)setting["share_alarm_use"];
                    args.GroupAlarmUse = (string)setting["group_alarm_use"];
                    args.NewsAlarmUse = (string)setting["news_alarm_use"];
                    args.InsaAlarmUse = (string)setting["insa_alarm_use"];
                    SetFlags(args);
                    if (GetAlarmSettingEvent != null)
                    {
                        GetAlarmSettingEvent(this, args);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
        }

        /// <summary>
        /// "1" is on; "0", any other text or a missing field is off.
        /// </summary>
        private void SetFlags(AlarmSettingArgs args)
        {
            BCmsg = "1".Equals(args.CmsgAlarmUse);
            BMail = "1".Equals(args.MailAlarmUse);
            BBbs = "1".Equals(args.BbsAlarmUse);
            BEa = "1".Equals(args.EaAlarmUse);
            BShare = "1".Equals(args.ShareAlarmUse);
            BGroup = "1".Equals(args.GroupAlarmUse);
            BNews = "1".Equals(args.NewsAlarmUse);
            BInsa = "1".Equals(args.InsaAlarmUse);
        }

        private static string BoolToString(bool value)
        {
            return value ? "1" : "0";
        }
    }
}

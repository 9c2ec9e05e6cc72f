/*
 * Keeps the client's office and mail alarm lists and keeps them in step with a notification
 * server. GetData packs a request into AlarmArgs and runs DoWork on a BackgroundWorker. DoWork
 * sends the REST call with the session key from Auth. On success it hands the body to
 * GetAlarmCount or MakeAlarmList, or edits the local lists for deletes. Alarms pushed one at a
 * time arrive through AddAlarmList, which puts the newest first. Both paths split the raw text
 * into header, body and tail through SetMessage, and results reach listeners only through the
 * events, since GetData returns before the call finishes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using RestSharp;
using Newtonsoft.Json.Linq;
using Messenger.Commons;
using Messenger.Networks;
using System.Net;
using System.Windows;
using Messenger.Views;

namespace Messenger.Models
{
    /// <summary>
    /// One shared copy is handed out by Instance(); the private constructor stops other code from
    /// creating another, so the lists and events below have a single owner.
    /// </summary>
    public class AlarmList
    {
        /// <summary>
        /// The alarm most recently passed to AddAlarmList, whatever its type, including cmsg alarms
        /// that go into neither list.
        /// </summary>
        private Alarm _lastAlarm;

        /// <summary>
        /// Office (non-mail) alarms: MakeAlarmList fills this in server order, and AddAlarmList
        /// inserts pushed alarms at index 0.
        /// </summary>
        private List<Alarm> _alarms;

        /// <summary>
        /// Mail alarms, filled and cleared like _alarms and chosen whenever the alarm type or list
        /// type is "mail".
        /// </summary>
        private List<Alarm> _mailAlarms;

        /// <summary>
        /// Raised by AddAlarmList for each pushed alarm that is not mail, with the alarm and the
        /// unread counts in NotifyAlarmArgs.
        /// </summary>
        public event EventHandler NotifyAlarmEvent;

        /// <summary>
        /// Raised by MakeAlarmList once an office page is built, carrying the Alarms list.
        /// </summary>
        public event EventHandler SetAllAlarmListEvent;

        /// <summary>
        /// Mail counterpart of NotifyAlarmEvent, raised by AddAlarmList.
        /// </summary>
        public event EventHandler NotifyMailAlarmEvent;

        /// <summary>
        /// Raised by MakeAlarmList once a mail page is built, carrying MailAlarms.
        /// </summary>
        public event EventHandler SetMailAlarmListEvent;

        /// <summary>
        /// Raised by GetAlarmCount with an AlarmCountArgs holding both unread counts as integers.
        /// </summary>
        public event EventHandler GetAlarmCountEvent;

        /// <summary>
        /// Raised by DoWork when the request fails or handling its response throws.
        /// </summary>
        public event EventHandler ErrorNotifyAlarmEvent;

        /// <summary>
        /// In this class these two dictionaries are only created in the constructor and emptied by
        /// InitAlarmList.
        /// </summary>
        private Dictionary<string, WebBrowserWindow> _paperList;
        private Dictionary<int, TaskBarWindow> _taskBarDictionary;

        public List<Alarm> Alarms
        {
            get
            {
                return this._alarms;
            }

            set
            {
                this._alarms = value;
            }
        }

        public Alarm LastAlarm
        {
            get { return _lastAlarm; }
            set { _lastAlarm = value; }
        }

        public List<Alarm> MailAlarms
        {
            get
            {
                return _mailAlarms;
            }

            set
            {
                _mailAlarms = value;
            }
        }

        /// <summary>
        /// Starts with empty lists and dictionaries, so Add, Clear and RemoveAll below never meet a
        /// null collection.
        /// </summary>
        private AlarmList()
        {
            this._alarms = new List<Alarm>();
            _mailAlarms = new List<Alarm>();
            _paperList = new Dictionary<string, WebBrowserWindow>();
            _taskBarDictionary = new Dictionary<int, TaskBarWindow>();             
        }

        /// <summary>
        /// Returns at once, and the server call runs in DoWork on a thread-pool thread, so results
        /// and failures come back only as events raised off the calling thread. request selects the
        /// branch in DoWork: count, notifications, read, allread, delete, deleteall or updateall.
        /// bFirstInit and maxId matter only for notifications, and notiUid for read, allread and
        /// delete. alarmType picks MailAlarms when it is "mail" and Alarms otherwise.
        /// </summary>
        public void GetData(string request, bool bFirstInit = false, string notiUid = null, string maxId = null, string alarmType = "office")
        {
            AlarmArgs arg = new AlarmArgs();
            arg.Request = request;
            arg.NotiUid = notiUid;
            arg.MaxId = maxId;
            arg.BFirstInit = bFirstInit;
            arg.AlarmType = alarmType;

            // Each call gets its own worker, so several requests can be in flight at once, finish
            // in any order and touch the lists concurrently.
            BackgroundWorker bworker = new BackgroundWorker();
            bworker.DoWork += new DoWorkEventHandler(DoWork);
            bworker.RunWorkerAsync(arg);
        }

        /// <summary>
        /// Builds one REST request from args.Request and sends it with the session key. It treats
        /// anything but a completed HTTP 200 with no transport error as a failure. On success it
        /// dispatches the body by the same request name. read, allread and updateall change nothing
        /// locally after the server answers.
        /// </summary>
        private void DoWork(object sender, DoWorkEventArgs e)
        {
            AlarmArgs args = e.Argument as AlarmArgs;

            RestClient client = new RestClient("https://notification.service.example:8443");
            // The request name is also the resource path under the base address, so each case
            // below only adds parameters and the HTTP method.
            RestRequest request = new RestRequest(args.Request);

            // A request name that matches no case goes out with RestSharp's default GET and no
            // parameters.
            switch(args.Request)
            {
                case ("count"):
                    request.Method = Method.GET;
                    break;
                case ("notifications"):
                    Logger.Debug("Request ALARM_NOTIFICATIONS(" + args.Request + ")");
                    request.AddParameter("listType", args.AlarmType);
                    // Each page asks for 20 notifications.
                    request.AddParameter("count", 20);
                    request.AddParameter("not_mobile", 1);

                    // Only the first load omits read=1; every later refresh or page fetch sends
                    // it.
                    if (!args.BFirstInit)
                    {
                        request.AddParameter("read", "1");
                    }

                    // max_id is sent only when paging, and its presence also makes MakeAlarmList
                    // append to the list instead of replacing it.
                    if (args.MaxId != null)
                    {
                        request.AddParameter("max_id", args.MaxId);
                    }

                    request.Method = Method.GET;
                    break;
                case ("read"):
                    request.AddParameter("noti_uid", args.NotiUid);
                    request.Method = Method.PUT;
                    break;
                case ("allread"):
                    request.AddParameter("listType", args.AlarmType);
                    request.AddParameter("noti_uid", args.NotiUid);
                    request.Method = Method.PUT;
                    break;
                case ("delete"):
                    request.AddParameter("noti_uid", args.NotiUid);
                    request.Method = Method.DELETE;
                    break;
                case ("deleteall"):
                    // The local list is emptied here, before the request goes out, and again once
                    // the server answers.
                    if(args.AlarmType.Equals("mail"))
                    {
                        MailAlarms.Clear();
                    }
                    else
                    {
                        this.Alarms.Clear();
                    }
                    request.Method = Method.DELETE;
                    break;
                case ("updateall"):
                    request.AddParameter("listType", args.AlarmType);
                    request.Method = Method.PUT;
                    break;
            }

            // Needs a prior login through Auth: the header carries its Authkey.
            request.AddHeader("Authorization", "Session " + Auth.Instance().Authkey);

            try
            {
                IRestResponse response = client.Execute(request);
                // Every failure becomes an ApplicationException so the catch below logs it and
                // raises ErrorNotifyAlarmEvent.
                if (response.ResponseStatus != ResponseStatus.Completed || response.StatusCode != HttpStatusCode.OK || response.ErrorException != null)
                {
                    string message = String.Format("[RestStatus] ResponseStatus : {0}, StatusCode : {1}", response.ResponseStatus, response.StatusCode);
                    throw new ApplicationException(message, response.ErrorException);
                }

                string content = response.Content;

                switch (args.Request)
                {
                    case ("updateall"):
                        break;
                    case ("count"):
                        GetAlarmCount(content, args);
                        break;
                    case ("notifications"):
                        Logger.Debug("Response ALARM_NOTIFICATIONS(" + args.Request + ")");
                        MakeAlarmList(content, args);
                        break;
                    case ("delete"):
                        if(args.AlarmType.Equals("mail"))
                        {
                            // Removes every alarm in the chosen list whose Id equals notiUid; with
                            // no match the list is unchanged.
                            MailAlarms.RemoveAll(alarm => alarm.Id.Equals(args.NotiUid));
                        }
                        else
                        {
                            this.Alarms.RemoveAll(alarm => alarm.Id.Equals(args.NotiUid));
                        }
                        break;
                    case ("deleteall"):
                        if (args.AlarmType.Equals("mail"))
                        {
                            MailAlarms.Clear();
                        }
                        else
                        {
                            this.Alarms.Clear();
                        }
                        break;
                }
            }
            catch (ApplicationException ex)
            {
                Logger.Error(ex.Message);
                e.Result = NetStatus.ERROR;
                ErrorNotifyAlarmEvent(this, new EventArgs());
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                e.Result = NetStatus.ERROR;
                ErrorNotifyAlarmEvent(this, new EventArgs());
            }

            e.Result = NetStatus.NO_ERROR;
        }

        /// <summary>
        /// Reports both unread counts from the count response. If either key is missing, nothing is
        /// raised. A value that is not a whole number makes Convert.ToInt32 throw, and DoWork's
        /// general catch turns that into ErrorNotifyAlarmEvent. Example:
        /// {"unread_office_count":"3","unread_mail_count":"0"} yields 3 and 0.
        /// </summary>
        private void GetAlarmCount(string data, AlarmArgs args)
        {
            JObject messages = JObject.Parse(data);
            if (messages["unread_office_count"] != null && messages["unread_mail_count"] != null)
            {
                string unreadOfiicecount = messages["unread_office_count"].ToString();
                string unreadMailcount = messages["unread_mail_count"].ToString();

                if (GetAlarmCountEvent != null)
                {
                    var args2 = new AlarmCountArgs();
                    args2.UnreadOfficeCount = Convert.ToInt32(unreadOfiicecount);
                    args2.UnreadMailCount = Convert.ToInt32(unreadMailcount);
                    GetAlarmCountEvent(this, args2);
                }
            }
        }

        /// <summary>
        /// Turns a notifications response into Alarm objects in server order. Without MaxId the
        /// target list is emptied first, so a first page replaces the list and later pages append.
        /// The target is MailAlarms for "mail" and Alarms otherwise, but only "mail" and "office"
        /// raise a list event. Any exception here is logged and swallowed, which leaves the list
        /// partly filled and raises no ErrorNotifyAlarmEvent. Causes include a missing
        /// notifications array or a missing solution, content or endpoint field.
        /// </summary>
        private void MakeAlarmList(string alarmList, AlarmArgs args)
        {
            try
            {
                JObject messages = JObject.Parse(alarmList);

                JEnumerable<JToken> json_messages = messages["notifications"].Children();

                if (args.MaxId == null)
                {
                    if(args.AlarmType.Equals("mail"))
                    {
                        this.MailAlarms.Clear();
                    }
                    else
                    {
                        this.Alarms.Clear();
                    }
                }

                foreach (JObject messageInfo in json_messages)
                {
                    // cmsg notifications are skipped and never enter either list.
                    if(((string)messageInfo["solution"]).ToString().Equals("cmsg"))
                    {
                        continue;
                    }

                    Alarm item = new Alarm();
                    item.Date = ((string)messageInfo["created_at"]).ToString();

                    // The server's "ea" solution is stored as type "sign", so the icon switch and
                    // later Type checks see "sign".
                    if(((string)messageInfo["solution"]).ToString().Equals("ea"))
                    {
                        item.Type = "sign";
                    }
                    else
                    {
                        item.Type = ((string)messageInfo["solution"]).ToString();
                    }
                    item.RootGroup = item.Type;

                    JToken endpoint = messageInfo["endpoint"];
                    item.Link = ((string)endpoint["messenger_link"]).ToString();

                    // Only user alarms carry solution fields. They become "" rather than null, so
                    // the Equals checks after SetMessage never meet null.
                    if (item.Type.Equals("user"))
                    {
                        JToken userdata = messageInfo["userdata"];
                        if (userdata != null)
                        {
                            item.SolutionName = userdata["solution_name"] != null ? ((string)userdata["solution_name"]).ToString() : "";
                            item.SolutionImageUrl = userdata["solution_image_url"] != null ? ((string)userdata["solution_image_url"]).ToString() : "";
                            item.SolutionDefaultUrl = userdata["solution_default_url"] != null ? ((string)userdata["solution_default_url"]).ToString() : "";
                        }
                        else
                        {
                            item.SolutionName = "";
                            item.SolutionImageUrl = "";
                            item.SolutionDefaultUrl = "";
                        }
                    }

                    // Each missing field gets a fixed default, so later Equals calls on these
                    // strings never see null. AlarmType in particular must be set before
                    // SetMessage, which reads it.
                    item.ObjectUid = messageInfo["object_uid"] != null ? ((string)messageInfo["object_uid"]).ToString() : "0";
                    item.AlarmType = messageInfo["alarm_type"] != null ? ((string)messageInfo["alarm_type"]).ToString() : "N";
                    item.PhotoType = messageInfo["photo_type"] != null ? ((string)messageInfo["photo_type"]).ToString() : "S";
                    item.Read = messageInfo["read"] != null ? ((string)messageInfo["read"]).ToString() : "0";
                    item.Id = messageInfo["id"] != null ? ((string)messageInfo["id"]).ToString() : "0";

                    // With PhotoType "S" the icon comes from application resources by type, and a
                    // type with no case leaves PhotoUrl unset. Otherwise the creator's photo is
                    // used, falling back to the user icon when it is missing or empty.
                    if (item.PhotoType.Equals("S"))
                    {
                        switch (item.Type)
                        {
                            case "bbs":
                                item.PhotoUrl = Application.Current.FindResource("STR_ALARM_BBS_ICON").ToString();
                                break;
                            case "mail":
                                item.PhotoUrl = Application.Current.FindResource("STR_ALARM_MAIL_ICON").ToString();
                                break;
                            case "share":
                            case "shared":
                                item.PhotoUrl = Application.Current.FindResource("STR_ALARM_SHAREMAIL_ICON").ToString();
                                break;
                            case "schedule":
                            case "plan":
                                item.PhotoUrl = Application.Current.FindResource("STR_ALARM_SCHEDULE_ICON").ToString();
                                break;
                            case "ea":
                            case "sign":
                                item.PhotoUrl = Application.Current.FindResource("STR_ALARM_APPROVAL_ICON").ToString();
                                break;
                            case "user":
                                item.PhotoUrl = Application.Current.FindResource("STR_ALARM_CUSTOMUSER_ICON").ToString();
                                break;
                            case "insa":
                                item.PhotoUrl = Application.Current.FindResource("STR_ALARM_INSA_ICON").ToString();
                                break;
                        }
                    }
                    else
                    {
                        item.PhotoUrl = messageInfo["creator_photourl"] != null && !((string)messageInfo["creator_photourl"]).ToString().Equals("") ? ((string)messageInfo["creator_photourl"]).ToString() : Application.Current.FindResource("STR_ALARM_USER_ICON").ToString();
                    }

                    // The raw solution is passed, not item.Type, so an "ea" alarm still takes
                    // SetMessage's approval branch.
                    SetMessage(item, ((string)messageInfo["content"]).ToString(), ((string)messageInfo["solution"]).ToString());

                    // For user alarms, the solution's own image and name win over the icon and the
                    // header SetMessage produced, when they are present.
                    if(item.Type.Equals("user"))
                    {
                        if(!item.SolutionImageUrl.Equals(""))
                        {
                            item.PhotoUrl = item.SolutionImageUrl;
                        }
                        
                        if(!item.SolutionName.Equals(""))
                        {
                            item.Header = item.SolutionName;
                        }
                    }

                    if (args.AlarmType.Equals("mail"))
                    {
                        MailAlarms.Add(item);
                    }
                    else
                    {
                        this.Alarms.Add(item);
                    }
                }

                NotifyAlarmArgs eventArg = new NotifyAlarmArgs();
                if(args.AlarmType.Equals("mail"))
                {
                    if (SetMailAlarmListEvent != null)
                    {
                        eventArg.Alarms = MailAlarms;
                        SetMailAlarmListEvent(this, eventArg);
                    }
                }
                else if(args.AlarmType.Equals("office"))
                {
                    if (SetAllAlarmListEvent != null)
                    {
                        eventArg.Alarms = this.Alarms;
                        SetAllAlarmListEvent(this, eventArg);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Splits a raw notification text on a separator character. With three parts, Header is the
        /// text before the first separator minus its last two characters, and Message is the text
        /// between the separators. Tail is what follows the second separator minus its first
        /// character. Approval types ("ea", "sign") instead get an empty Tail, with that remainder
        /// appended to Message. With four parts each part is taken as is. With two or five or more
        /// parts nothing is set. With no separator the whole text becomes Message.
        /// </summary>
        private void SetMessage(Alarm alarm, string message, string type)
        {
            // The control character with code 2 is the field separator.
            char splitChar = System.Convert.ToChar(2);

            int ch2pos = message.IndexOf(splitChar);

            if (ch2pos > -1)
            {
                string[] messages = message.Split(splitChar);

                // Example, with S as the separator: for "abcdeSfghSij" ch2pos is 5 and Header
                // becomes "abc". The body after the next steps is "fghSij". For a non-approval
                // type Message is "fgh" and Tail "j"; for an approval type Message is "fghj" and
                // Tail "".
                if (messages.Length == 3)
                {
                    // The two characters right before the separator are dropped from Header. With
                    // the separator at index 0 or 1, Header is empty.
                    if (ch2pos > 1)
                    {
                        alarm.Header = message.Remove(ch2pos - 2);

                        // For alarm type "N" the header is cut at the first place any
                        // comma-separated piece of the two resource texts occurs, and its double
                        // quotes are removed. The pieces are tried in turn on the already
                        // shortened header.
                        if (alarm.AlarmType.Equals("N"))
                        {
                            string resourceResult = Application.Current.FindResource("STR_ALARMLIST_NAMEDELETE1")?.ToString() + "," + Application.Current.FindResource("STR_ALARMLIST_NAMEDELETE2")?.ToString();
                            string[] resource = resourceResult.Split(',');
                            foreach (string resourceStr in resource)
                            {
                                int findResult = alarm.Header.IndexOf(resourceStr);
                                if (findResult > -1)
                                {
                                    alarm.Header = alarm.Header.Remove(findResult);
                                    alarm.Header = alarm.Header.Replace("\"", "");
                                }
                            }
                        }
                    }
                    else
                    {
                        alarm.Header = "";
                    }

                    // Drops the character before the separator, where there is one, and the separator
                    // itself. After the next step the body starts right after the first separator.
                    string bodycontent = ch2pos > 0 ? message.Remove((ch2pos - 1), 2) : message.Remove(0, 1);

                    if (ch2pos > 1)
                    {
                        bodycontent = bodycontent.Remove(0, ch2pos - 1);
                    }

                    // Position of the second separator, now counted within the body.
                    ch2pos = bodycontent.IndexOf(splitChar);

                    if (ch2pos > -1)
                    {
                        if (type.Equals("ea") || type.Equals("sign"))
                        {
                            alarm.Tail = "";
                            bodycontent = bodycontent.Remove(ch2pos, 2);
                        }
                        else
                        {
                            // Tail is set only when at least one character follows the separator
                            // and the character after it; otherwise Tail keeps whatever it held.
                            // Example: "fghSi" has length 5, not more than 3 + 2, so only Message
                            // "fgh" is set.
                            if (bodycontent.Length > ch2pos + 2)
                            {
                                alarm.Tail = bodycontent.Remove(0, ch2pos + 2);
                            }
                            bodycontent = bodycontent.Remove(ch2pos);
                        }
                    }

                    alarm.Message = bodycontent;
                }
                else if (messages.Length == 4)
                {
                    alarm.Header = messages[0];
                    alarm.From = messages[1];
                    alarm.Message = messages[2];
                    alarm.Tail = messages[3];
                }
            }
            else
            {
                alarm.Message = message;
            }
        }

        /// <summary>
        /// Builds one Alarm from a pushed notification, puts it at the front of its list and
        /// reports it. The push uses the keys type, link, date, uid and message; a notifications
        /// response uses solution, endpoint, created_at, id and content instead. Unlike
        /// MakeAlarmList, "ea" is kept as the type. A missing type, link, date or message throws,
        /// and nothing here catches it, so the exception reaches the caller.
        /// </summary>
        public void AddAlarmList(JToken result)
        {
            Alarm alarm = new Alarm();
            alarm.Type = ((string)result["type"]).ToString();
            alarm.Link = ((string)result["link"]).ToString();
            alarm.Date = ((string)result["date"]).ToString();

            alarm.RootGroup = alarm.Type;

            if (alarm.Type.Equals("user"))
            {
                JToken userdata = result["userdata"];
                if (userdata != null)
                {
                    alarm.SolutionName = userdata["solution_name"] != null ? ((string)userdata["solution_name"]).ToString() : "";
                    alarm.SolutionImageUrl = userdata["solution_image_url"] != null ? ((string)userdata["solution_image_url"]).ToString() : "";
                    alarm.SolutionDefaultUrl = userdata["solution_default_url"] != null ? ((string)userdata["solution_default_url"]).ToString() : "";
                }
                else
                {
                    alarm.SolutionName = "";
                    alarm.SolutionImageUrl = "";
                    alarm.SolutionDefaultUrl = "";
                }
            }

            alarm.ObjectUid = result["object_uid"] != null ? ((string)result["object_uid"]).ToString() : "0";
            alarm.AlarmType = result["alarm_type"] != null ? ((string)result["alarm_type"]).ToString() : "N";
            alarm.PhotoType = result["photo_type"] != null ? ((string)result["photo_type"]).ToString() : "S";
            alarm.Read = result["read"] != null ? ((string)result["read"]).ToString() : "0";
            alarm.Id = result["uid"] != null ? ((string)result["uid"]).ToString() : "0";

            // Same icon choice as MakeAlarmList, with "shar" also mapped to the shared-mail icon.
            // Here only a missing creator_photourl falls back to the user icon; an empty one is
            // used as is.
            if (alarm.PhotoType.Equals("S"))
            {
                switch (alarm.Type)
                {
                    case "bbs":
                        alarm.PhotoUrl = Application.Current.FindResource("STR_ALARM_BBS_ICON").ToString();
                        break;
                    case "mail":
                        alarm.PhotoUrl = Application.Current.FindResource("STR_ALARM_MAIL_ICON").ToString();
                        break;
                    case "shar":
                    case "share":
                    case "shared":
                        alarm.PhotoUrl = Application.Current.FindResource("STR_ALARM_SHAREMAIL_ICON").ToString();
                        break;
                    case "schedule":
                    case "plan":
                        alarm.PhotoUrl = Application.Current.FindResource("STR_ALARM_SCHEDULE_ICON").ToString();
                        break;
                    case "ea":
                    case "sign":
                        alarm.PhotoUrl = Application.Current.FindResource("STR_ALARM_APPROVAL_ICON").ToString();
                        break;
                    case "user":
                        alarm.PhotoUrl = Application.Current.FindResource("STR_ALARM_CUSTOMUSER_ICON").ToString();
                        break;
                    case "insa":
                        alarm.PhotoUrl = Application.Current.FindResource("STR_ALARM_INSA_ICON").ToString();
                        break;
                }
            }
            else
            {
                alarm.PhotoUrl = result["creator_photourl"] != null ? ((string)result["creator_photourl"]).ToString() : Application.Current.FindResource("STR_ALARM_USER_ICON").ToString();
            }

            SetMessage(alarm, result["message"].ToString(), result["type"].ToString());

            if (alarm.Type.Equals("user"))
            {
                if (!alarm.SolutionImageUrl.Equals(""))
                {
                    alarm.PhotoUrl = alarm.SolutionImageUrl;
                }

                if (!alarm.SolutionName.Equals(""))
                {
                    alarm.Header = alarm.SolutionName;
                }
            }

            // Mail alarms go to the front of MailAlarms. cmsg alarms go into neither list but
            // still become LastAlarm and raise NotifyAlarmEvent.
            if (alarm.Type.Equals("mail"))
            {
                MailAlarms.Insert(0, alarm);
            }
            else if (!alarm.Type.Equals("cmsg"))
            {
                if (alarm.Type.Equals("bbs") || alarm.Type.Equals("group") || alarm.Type.Equals("news"))
                {
                    // For bbs, group and news alarms of alarm type "C", one entry per ObjectUid is
                    // kept. The first earlier "C" alarm with the same ObjectUid, of any type, is
                    // removed, and the new one takes index 0. Example: two pushes with ObjectUid
                    // "42" leave one entry, the newer, at the front.
                    if (alarm.AlarmType.Equals("C") && alarm.ObjectUid != null && alarm.ObjectUid != String.Empty)
                    {
                        Alarm dupArm = Alarms.Find(item =>
                        {
                            return (item.AlarmType.Equals("C") && item.ObjectUid == alarm.ObjectUid);
                        });

                        if (dupArm != null)
                        {
                            Alarms.Remove(dupArm);
                            Alarms.Insert(0, alarm);
                        }
                        else
                        {
                            Alarms.Insert(0, alarm);
                        }
                    }
                    else
                    {
                        Alarms.Insert(0, alarm);
                    }
                }
                else
                {
                    Alarms.Insert(0, alarm);
                }
            }

            _lastAlarm = alarm;

            NotifyAlarmArgs eventArg = new NotifyAlarmArgs();
            eventArg.Alarm = alarm;
            // The unread counts are passed on as strings, "" when the push lacks them.
            eventArg.UnreadMailCount = result["unread_mail_count"] != null ? ((string)result["unread_mail_count"]).ToString() : "";
            eventArg.UnreadOfficeCount = result["unread_office_count"] != null ? ((string)result["unread_office_count"]).ToString() : "";

            if (alarm.Type.Equals("mail"))
            {
                if (NotifyMailAlarmEvent != null)
                {
                    NotifyMailAlarmEvent(this, eventArg);
                }
            }
            else
            {
                if (NotifyAlarmEvent != null)
                {
                    NotifyAlarmEvent(this, eventArg);
                }
            }            
        }

        /// <summary>
        /// Empties the two window dictionaries and the office list only; MailAlarms is left as it
        /// is and no event is raised.
        /// </summary>
        public void InitAlarmList()
        {
            _paperList.Clear();
            _taskBarDictionary.Clear();
            _alarms.Clear();
        }

        /// <summary>
        /// Returns the shared instance kept by Singleton&lt;AlarmList&gt;.
        /// </summary>
        public static AlarmList Instance()
        {
            return Singleton<AlarmList>.Instance;
        }
    }
}

/*
 * Backs the configuration window and reports every result back to it. The constructor requests
 * admin info through Configuration unless Auth reports Ishid, and hooks the member option reply on
 * the shared Transport. RunWorkerCompleted handles both admin requests by their Command: a read
 * decides whether the admin tab is added, and a write copies the returned flags into Office and
 * closes the window. Mobile alarm reception goes out as JSON through Transport. Alarm settings go
 * through the AlarmSetting singleton, whose completion handler is set just before each request.
 */
using Messenger.Commons.Utils;
using Messenger.Models;
using Messenger.Networks;
using Messenger.Properties;
using Messenger.Views;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.Windows;

namespace Messenger.ViewModels
{
    public class ConfigurationWindowModel : ViewModelBase
    {
        private ConfigurationWindow _view;
        /// <summary>
        /// Only the GETADMININFO reply sets this to true; until then it stays false.
        /// </summary>
        private bool _isAdmin;
        private Configuration _configuration;


        public bool IsAdmin
        {
            get
            {
                return _isAdmin;
            }
            set
            {
                _isAdmin = value;
            }
        }

        public ConfigurationWindowModel(ConfigurationWindow view)
        {
            _view = view;

            _isAdmin = false;
            _configuration = new Configuration();

            AdminInfo _admin = new AdminInfo();
            // IsGet true marks a read; SetAdminInfo sends the same type with IsGet false to write.
            _admin.IsGet = true;

            // When Ishid is set, no admin request is made, so the window gets neither AddTabItem
            // nor AdminError from here.
            if (!Auth.Instance().Ishid)
            {
                _configuration.GetData(_admin, new RunWorkerCompletedEventHandler(RunWorkerCompleted));
            }

            // Plain assignment on the shared Transport replaces any earlier handler, so only the
            // most recently built model receives member option replies.
            Transport.Instance().GetMemberOptionEvent = new EventHandler(OnGetMemberOptionEvent);
        }

        /// <summary>
        /// Turns the two flags into "Y"/"N"; for example bCature true and bBuddy false send Capture
        /// "Y" and Buddy "N".
        /// </summary>
        public void SetAdminInfo(bool bCature, bool bBuddy)
        {
            AdminInfo _admin = new AdminInfo();

            _admin.IsGet = false;
            _admin.Capture = bCature ? "Y" : "N";
            _admin.Buddy = bBuddy ? "Y" : "N";

            _configuration.GetData(_admin, new RunWorkerCompletedEventHandler(RunWorkerCompleted));

            // The buddy request is sent only when the flag actually changes. Office.BuddyFlag is
            // set here at once and set again from the server reply in the SETADMININFO case.
            if (Office.Instance().BuddyFlag != bBuddy)
            {
                Office.Instance().BuddyFlag = bBuddy;
                _configuration.REQSetAdminBuddy(_admin.Buddy);
            }
        }

        public void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            NetResult _result = (NetResult)e.Result;
            switch (_result.Command)
            {
                case Protocol.GETADMININFO:
                    // AdminError gets true for a failed read and false for a failed write.
                    if (_result.Status.Equals(NetStatus.ERROR)) _view.AdminError(true);
                    else
                    {
                        _isAdmin = (Boolean)_result.Argument;
                        _view.AddTabItem(IsAdmin);
                    }
                    break;
                case Protocol.SETADMININFO:
                    if (_result.Status.Equals(NetStatus.ERROR))
                    {
                        _view.AdminError(false);
                    }
                    else
                    {
                        AdminInfo member = _result.Argument as AdminInfo;
                        // Only an exact "Y" counts as on; any other value turns the flag off.
                        Office.Instance().CaptureFlag = member.Capture.Equals("Y") ? true : false;
                        Office.Instance().BuddyFlag = member.Buddy.Equals("Y") ? true : false;
                    }
                    // Runs after both success and error, so a write always ends by closing the
                    // window.
                    _view.CloseWindow();
                    break;
            }
        }

        /// <summary>
        /// The flag is inverted: true sends "disabled" and false sends "enabled".
        /// </summary>
        public void REQMobileAppReceive(bool noticeMobileAlarm)
        {
            JObject mobile = new JObject();

            if (noticeMobileAlarm)
            {
                mobile.Add("receive", "disabled");
            }
            else
            {
                mobile.Add("receive", "enabled");
            }
            Transport.Instance().Send("REQMobileAppReceive", mobile);
        }

        public void REQGetMemberOption()
        {
            JObject mobile = new JObject();

            Transport.Instance().Send("REQGetMemberOption", mobile);
        }

        private void OnGetMemberOptionEvent(object sender, EventArgs e)
        {
            MemberOptionArgs _args = e as MemberOptionArgs;

            if (_args != null)
            {
                if (_args.Receive != null)
                {
                    // "disabled" turns the option on in the view and any other value turns it off;
                    // a null Receive or another EventArgs type leaves the view unchanged.
                    if (_args.Receive.Equals("disabled"))
                        _view.SetMemberOption(true);
                    else
                        _view.SetMemberOption(false);
                }
            }
        }

        public void GetAlarmSetting()
        {
            // The handler is set before the request so that the completion has a target; it
            // replaces any earlier one.
            AlarmSetting.Instance().GetAlarmSettingEvent = new EventHandler(OnGetAlarmSettingEvent);
            AlarmSetting.Instance().GetData();
        }

        public void SetAlarmSetting(bool bCmsg, bool bMail, bool bBbs, bool bEa, bool bShare, bool bGroup, bool bNews, bool bInsa)
        {
            AlarmSetting.Instance().SetAlarmSettingEvent = new EventHandler(OnSetAlarmSettingEvent);
            AlarmSetting.Instance().SetData(bCmsg, bMail, bBbs, bEa, bShare, bGroup, bNews, bInsa);
        }

        private void OnGetAlarmSettingEvent(object sender, EventArgs e)
        {
            _view.SetAlarmCheck();
        }

        private void OnSetAlarmSettingEvent(object sender, EventArgs e)
        {
            // A set reply is read the same way as a member option reply, through Receive.
            MemberOptionArgs _args = e as MemberOptionArgs;

            if (_args != null)
            {
                if (_args.Receive != null)
                {
                    if (_args.Receive.Equals("disabled"))
                        _view.SetMemberOption(true);
                    else
                        _view.SetMemberOption(false);
                }
            }
        }
    }
}

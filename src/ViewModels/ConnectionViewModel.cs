/*
 * Runs the login sequence as a chain of background requests that all report to RunWorkerCompleted,
 * which picks the next request from the finished one's Command. Login splits the id and fetches
 * prefix settings. The chain then runs through the version check, authentication (with an optional
 * OTP step), organization, favorites, org groups (skipped when Ishid), and the mobile list, after
 * which the main window connects. A failure shows a message and, in most cases, returns the view
 * to the login form. LoginCompleate starts the follow-up calls, and the commute check retries
 * through _nCheckTimeBreakCount. The global IsLoginCancel flag is read before any result is
 * handled.
 */
using Messenger.Commons;
using Messenger.Commons.Utils;
using Messenger.Models;
using Messenger.Networks;
using Messenger.Views;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace Messenger.ViewModels
{
    public class ConnectionViewModel : ViewModelBase
    {
        #region members
        /// <summary>
        /// After Login this holds the full id including the domain; _onlyid holds the part before
        /// "@" and _domain the part after it.
        /// </summary>
        private string _id;
        private string _password;
        private string _onlyid;
        private string _domain;

        public ConnectionView _view;

        /// <summary>
        /// Counts failed commute check attempts; it is reset to 0 on each final outcome and at the
        /// start of Login.
        /// </summary>
        private int _nCheckTimeBreakCount;
        #endregion

        public ConnectionViewModel(ConnectionView view)
        {
            _view = view;

            // Clears the global login flags so that a new view starts with no completed or
            // cancelled login.
            GlobalFunc.SelectEmoticonCategory = "";
            GlobalFunc.IsLoginComplete = false;
            GlobalFunc.IsLoginCancel = false;

            // += on the shared Transport adds one more handler each time a model is built.
            Transport.Instance().LoginCancelEvent += OnLoginCancelEvent;
        }

        public bool Login()
        {
            // An empty id or password shows a message and starts no request.
            if (String.IsNullOrEmpty(_id) || String.IsNullOrEmpty(_password))
            {
                ConfirmBoxWindow.Show(this._view.MainWindow, (string)Application.Current.FindResource("STR_TITLE_ALARM"), (string)Application.Current.FindResource("STR_CONNECTION_NOTLOGININFO"), true);
                return false;
            }

            // For "user", _onlyid becomes "user" and the default domain is both appended to _id
            // and stored in _domain. For "user@corp", the split gives "user" and "corp". With
            // several "@" signs the split is at the first one. A second Login call finds the
            // appended "@" and takes the split branch.
            int idx = _id.IndexOf("@");

            if (idx < 0)
            {
                _onlyid = _id;
                _id += "@zenvoza.example";
                _domain = "zenvoza.example";
            }
            else
            {
                _onlyid = _id.Substring(0, idx);
                _domain = _id.Substring(idx + 1);
            }

            _nCheckTimeBreakCount = 0;

            Logger.Info("Get Settings Information");
            // Starts the chain; returning true only means the request was sent, not that login
            // succeeded.
            Prefix.Instance().GetData(_domain, new RunWorkerCompletedEventHandler(RunWorkerCompleted));
            return true;
        }


        public bool OtpLogin(string userOtpCode)
        {
            // Sends the OTP code in the password position with a trailing true; the reply comes
            // back in the AUTH case.
            Auth.Instance().GetData(new RunWorkerCompletedEventHandler(RunWorkerCompleted), _onlyid, userOtpCode, _domain, true);

            return true;
        }

        public bool OtpMailSend()
        {
            // The reply comes back in the OTPMAILAUTH case.
            OtpMailAuth.Instance().GetData(new RunWorkerCompletedEventHandler(RunWorkerCompleted));

            return true;
        }

        /// <summary>
        /// Shows an update prompt. Confirming starts Launcher.exe from the executable's folder with
        /// arguments "&lt;updatepath&gt;|&lt;force&gt;"; for example, update path P and bforce
        /// false give "P|false". If the launcher is missing, the update file is downloaded instead.
        /// Cancelling returns to the login form unless login has already completed.
        /// </summary>
        public void RunLauncher(bool bforce)
        {
            ConfirmBoxWindow _confirmbox = new ConfirmBoxWindow(false, (string)Application.Current.FindResource("STR_TITLE_ALARM"), GlobalFunc.GetStringResource("STR_UPDATE_MESSAGE"), (object btnclick, RoutedEventArgs arg) => {
                string exeDir = System.IO.Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
                string launcherPath = System.IO.Path.Combine(exeDir, "Launcher.exe");
                string rss_path = Prefix.Instance().GetData("updatepath");

                if (File.Exists(launcherPath))
                {
                    ProcessStartInfo info = new ProcessStartInfo();
                    info.Verb = "open";
                    info.FileName = launcherPath;
                    info.Arguments = rss_path + "|" + (bforce == true ? "true" : "false");
                    info.UseShellExecute = true;
                    Process.Start(info);
                    // Closes the main window only after the launcher process has been started.
                    this._view.MainWindow.CloseMiviMex();
                }
                else
                {
                    this.UpdateMessenger();
                }
            }, null, (object btnclick, RoutedEventArgs arg) => {

                if (GlobalFunc.IsLoginComplete == false)
                {
                    this._view.InitConnectionView();
                }
            });
            _confirmbox.Owner = this._view.MainWindow;
            _confirmbox.Show();
        }

        /// <summary>
        /// Downloads the update file into a folder under the user's Personal folder, with URL,
        /// folder and file name taken from resources.
        /// </summary>
        private void UpdateMessenger()
        {
            WebClient myWebClient = new WebClient();
            Uri downloadFromAddress = new Uri(this._view.FindResource("STR_UPDATE_FILE_URL") as string);
            string localFilePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), this._view.FindResource("STR_FOLDER_UPDATE") as string, this._view.FindResource("STR_UPDATE_FILE") as string);
            // DownloadFileAsync does not create missing folders, so the target folder is made
            // first.
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(localFilePath));
            myWebClient.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadFileCompletedCallback);
            myWebClient.DownloadFileAsync(downloadFromAddress, localFilePath);

        }

        /// <summary>
        /// Rebuilds the same path as UpdateMessenger, so the two must change together. The file is
        /// run only if the download finished without error or cancellation and the file exists;
        /// otherwise an error is shown and the user is logged out.
        /// </summary>
        private void DownloadFileCompletedCallback(object sender, AsyncCompletedEventArgs e)
        {
            string launcherPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), this._view.FindResource("STR_FOLDER_UPDATE") as string, this._view.FindResource("STR_UPDATE_FILE") as string);

            if (e.Error == null && !e.Cancelled && File.Exists(launcherPath))
            {
                ProcessStartInfo info = new ProcessStartInfo();
                info.Verb = "open";
                info.FileName = launcherPath;
                info.UseShellExecute = true;
                Process.Start(info);
                this._view.MainWindow.CloseMiviMex();
            }
            else
            {
                ConfirmBoxWindow.Show(this._view.MainWindow, (string)Application.Current.FindResource("STR_ERROR_ALARM"), GlobalFunc.GetStringResource("STR_UPDATE_ERROR"), true);
                this._view.MainWindow.LogoutMessenger();
            }
        }
        private void OnLoginCancelEvent(object sender, EventArgs e)
        {
            _view.LoginCancelCompleate();
            return;
        }
        /// <summary>
        /// Starts only the version check; its XVERSION result continues to Auth unless
        /// IsLoginComplete is set.
        /// </summary>
        public void CheckUpdate()
        {
            XVersion.Instance().GetData(new RunWorkerCompletedEventHandler(RunWorkerCompleted));
        }

        /// <summary>
        /// Order of follow-up work after login: commute check, organization, saving the last login
        /// id, system info, emoticons, alarm settings, then alarm lists.
        /// </summary>
        public void LoginCompleate()
        {
            this.CallCheckTimeBreak(CommuteStatus.WorkOn);
            this.CallOfficeGetData();

            // The value returned by SaveRegistry is cast with as, so LastLoginID becomes null if
            // it is not a string.
            Setting.Instance().LastLoginID = Setting.Instance().SaveRegistry("USER", "LastLoginID", Auth.Instance().Id) as string;
            this.SetSystemInfo();
            this.CallEmoticonData();
            this.GetAlarmSetting();
            this.CallAlarmData();
        }

        private void CallAlarmData()
        {
            // Two separate requests, one for office notifications and one for mail notifications.
            AlarmList.Instance().GetData("notifications", false, null, null, "office");
            AlarmList.Instance().GetData("notifications", false, null, null, "mail");
        }

        public void GetAlarmSetting()
        {
            AlarmSetting.Instance().GetData();
        }

        /// <summary>
        /// 출근시간 체크
        /// </summary>
        /// <param name="commuteStatus"></param>
        public void CallCheckTimeBreak(CommuteStatus commuteStatus)
        {
            // The commute check runs only for accounts that include the office service.
            if (Auth.Instance().IsIncludeOffice)
            {
                Logger.Info("Call CheckTimeBreak");

                // A work-off left pending from an ended session is sent first on a background
                // task. It is sent synchronously there, with the stored end time. The saved flag
                // is true when the send did not succeed, so the next call tries again while an end
                // time is still stored. Exceptions are only logged. This task is not awaited, so
                // it and the request on the last line run in no fixed order.
                if (Setting.Instance().SessionEndingStatus && Setting.Instance().SessionEndingTime != DateTime.MinValue)
                {
                    Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            NetResult _result = CheckTimeBreak.Instance().GetDataSync(CommuteStatus.WorkOff, 2000, Setting.Instance().SessionEndingTime);
                            var retStatus = _result.Status != NetStatus.SUCCESS;
                            Setting.Instance().SaveRegistry("GENERAL", "SESSION_ENDING_STATUS", retStatus);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex);
                        }
                    });
                }

                CheckTimeBreak.Instance().GetData(new RunWorkerCompletedEventHandler(RunWorkerCompleted), commuteStatus);
            }
        }

        private void CallOfficeGetData()
        {
            // CallCheckOrg lets the organization request go out only once; nothing here resets it.
            if (!Office.Instance().CallCheckOrg)
            {
                Office.Instance().CallCheckOrg = true;
                Office.Instance().GetData(new RunWorkerCompletedEventHandler(RunWorkerCompleted));
            }
        }

        /// <summary>
        /// Compares short-date strings. If the stored value equals today's date, nothing is sent,
        /// so system info goes out at most once per day. The format follows the current culture.
        /// </summary>
        private void SetSystemInfo()
        {
            string today = DateTime.Today.ToShortDateString();
            string dayinfo = Setting.Instance().SetSystemInfoTime;

            if (!dayinfo.Equals(today))
            {
                SystemInfo sysinfo = new SystemInfo();

                sysinfo.GetData();

                Setting.Instance().SetSystemInfoTime = Setting.Instance().SaveRegistry("GENERAL", "SETSYSTEMINFOTIME", today).ToString();
            }
        }

        private void CallEmoticonData()
        {
            _view.MainWindow.MainWindowModel.SetNewEmoticon();
            EmoticonList.Instance().InitCategoryData();
        }

        public void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            #region 취소
            // The cancel check comes before reading e.Result. The flag is cleared, so only this
            // one completion is dropped and any later ones are handled normally.
            if (GlobalFunc.IsLoginCancel == true)
            {
                this._view.LoginCancelCompleate();

                GlobalFunc.IsLoginCancel = false;
                return;
            }
            #endregion

            // Each request's result carries its Command, which selects the case below.
            NetResult _result = (NetResult)e.Result;
            switch (_result.Command)
            {
                #region PREFIX
                case Protocol.PREFIX:
                    // This step checks NO_ERROR, while most other steps check SUCCESS.
                    if (_result.Status == NetStatus.NO_ERROR)
                    {
                        Logger.Info("Check Update");
                        XVersion.Instance().GetData(new RunWorkerCompletedEventHandler(RunWorkerCompleted));
                    }
                    else
                    {
                        ConfirmBoxWindow.Show(this._view.MainWindow, (string)Application.Current.FindResource("STR_TITLE_ALARM"), GlobalFunc.GetStringResource("STR_CONNECTION_PREFIXFAIL"), true);
                        _view.InitConnectionView();
                    }
                    break;
                #endregion
                #region XVERSION
                case Protocol.XVERSION:
                    if (_result.Status == NetStatus.SUCCESS)
                    {
                        #region 로그인 처리중
                        // IsLoginComplete set means this version check came from CheckUpdate after
                        // login, so success just ends here.
                        if (GlobalFunc.IsLoginComplete == true)
                        {
                            return;
                        }
                        #endregion
                        else
                        {
                            Logger.Info("Make AuthKey");
                            Auth.Instance().GetData(new RunWorkerCompletedEventHandler(RunWorkerCompleted), _onlyid, _password, _domain);
                        }
                    }
                    else if (_result.Status == NetStatus.UPDATE)
                        RunLauncher(false);
                    else
                    {
                        ConfirmBoxWindow.Show(this._view.MainWindow, (string)Application.Current.FindResource("STR_TITLE_ALARM"), GlobalFunc.GetStringResource("STR_CONNECTION_UPDATEINFOFAIL"), true);

                        if (GlobalFunc.IsLoginComplete == false)
                        {
                            _view.InitConnectionView();
                        }
                    }
                    break;
                #endregion
                #region AUTH
                case Protocol.AUTH:
                    if (_result.Status == NetStatus.SUCCESS)
                    {
                        Logger.Info("Get Organization");
                        // Shows the loading view while the remaining chain runs.
                        _view.SetLoadingView();
                        Office.Instance().GetData(new RunWorkerCompletedEventHandler(RunWorkerCompleted));
                    }
                    else if (_result.Status == NetStatus.CHECK_OTP)
                    {
                        // The user continues through OtpLogin, whose reply lands in this case
                        // again.
                        _view.SetConnectionOtpView();
                    }
                    else if (_result.Status == NetStatus.ERROR_OTP)
                    {
                        _view.SetErrorOtpView();
                    }
                    else if (_result.Status == NetStatus.CHECK_PASS)
                    {
                        // The form is reset and focused before the box opens; confirming the box
                        // opens the login URL from Auth.
                        _view.InitConnectionView();
                        _view.UserPassword.Focus();
                        ConfirmBoxWindow.Show((Window)_view.MainWindow, Application.Current.FindResource("STR_TITLE_ALARM").ToString(),
                            Application.Current.FindResource("STR_CHANGEPASSWORD_MESSAGE").ToString(),
                            (object click, RoutedEventArgs arg) => { Process.Start(Auth.Instance().LoginUrl); }, null, true, null, true);
                    }
                    else
                    {
                        // Other failures show the message held in Auth.LastError.
                        ConfirmBoxWindow.Show(this._view.MainWindow, (string)Application.Current.FindResource("STR_TITLE_ALARM"), Auth.Instance().LastError, true);
                        _view.InitConnectionView();
                        _view.UserPassword.Focus();
                    }
                    break;
                #endregion
                #region ORGANIZATION
                case Protocol.ORGANIZATION:
                    if (_result.Status == NetStatus.SUCCESS)
                    {
                        Logger.Info("Get Favorites");
                        OrgFavoritesList.Instance().GetData(new RunWorkerCompletedEventHandler(RunWorkerCompleted));
                    }
                    else
                    {
                        // CHECK_ORG hands off to the organization tree with no message and no
                        // reset.
                        if (_result.Status == NetStatus.CHECK_ORG)
                        {
                            _view.MainWindow.OrganizationView.OrganizationTreeViewModel.OrgChangeCheck();
                            break;
                        }

                        ConfirmBoxWindow.Show(this._view.MainWindow, (string)Application.Current.FindResource("STR_TITLE_ALARM"), GlobalFunc.GetStringResource("STR_CONNECTION_ORGANIZATIONFAIL"), true);

                        if (GlobalFunc.IsLoginComplete == false)
                        {
                            _view.InitConnectionView();
                        }
                    }
                    break;
                #endregion
                #region FAVORITES
                case Protocol.FAVORITES:
                    if (_result.Status == NetStatus.SUCCESS)
                    {
                        // With Ishid, the org group step is skipped and the chain goes straight to
                        // the mobile list.
                        if (Auth.Instance().Ishid == true)
                        {
                            Logger.Info("Get Mobile Information");
                            MobileList.Instance().GetData(new RunWorkerCompletedEventHandler(RunWorkerCompleted));
                        }
                        else
                        {
                            Logger.Info("Get OrgGroup");
                            OrgGroupList.Instance().GetData(new RunWorkerCompletedEventHandler(RunWorkerCompleted));
                        }
                    }
                    else
                    {
                        ConfirmBoxWindow.Show(this._view.MainWindow, (string)Application.Current.FindResource("STR_TITLE_ALARM"), GlobalFunc.GetStringResource("STR_CONNECTION_FAVORITESINFOFAIL"), true);
                        _view.InitConnectionView();
                    }
                    break;
                #endregion
                #region ORGGROUP
                case Protocol.ORGGROUP:
                    if (_result.Status == NetStatus.SUCCESS)
                    {
                        Logger.Info("Get Mobile Information");
                        MobileList.Instance().GetData(new RunWorkerCompletedEventHandler(RunWorkerCompleted));

                    }
                    else
                    {
                        ConfirmBoxWindow.Show(this._view.MainWindow, (string)Application.Current.FindResource("STR_TITLE_ALARM"), GlobalFunc.GetStringResource("STR_CONNECTION_GROUPINFOFAIL"), true);
                        // A group failure is not fatal: after the message, the chain still
                        // continues to the mobile list.
                        MobileList.Instance().GetData(new RunWorkerCompletedEventHandler(RunWorkerCompleted));
                    }
                    break;
                #endregion
                #region MOBILELIST
                case Protocol.MOBILELIST:
                    if (_result.Status == NetStatus.SUCCESS)
                    {
                        // End of the chain: the main window connects and the organization view is
                        // initialized.
                        _view.MainWindow.Connect();
                        _view.MainWindow.OrganizationView.OrgInitialized();
                    }
                    else
                    {
                        ConfirmBoxWindow.Show(this._view.MainWindow, (string)Application.Current.FindResource("STR_TITLE_ALARM"), GlobalFunc.GetStringResource("STR_CONNECTION_MOBILEINFOFAIL"), true);
                        _view.InitConnectionView();
                    }
                    break;
                #endregion

                #region
                // Results are read from the CheckTimeBreak singleton. When Result is "SUCCESS" and
                // FirstCheck is "Y", a taskbar notice with the check time is shown. In either case
                // the counter resets, and a work-off logs the user out.
                case Protocol.CHECKTIMEBREAK:
                    if (_result.Status == NetStatus.SUCCESS)
                    {
                        if (CheckTimeBreak.Instance().Result.Equals("SUCCESS"))
                        {
                            if (CheckTimeBreak.Instance().FirstCheck.Equals("Y"))
                            {
                                string url;
                                if (Auth.Instance().IsInmail)
                                {
                                    url = Prefix.Instance().GetData("link") + Prefix.Instance().GetData("link_key");
                                }
                                else if (Auth.Instance().Ishid)
                                {
                                    url = "https://office.zenvoza.example/" + Office.Instance().SelectedGroupId() + Prefix.Instance().GetData("link_key");

                                }
                                else
                                {
                                    url = "https://office.zenvoza.example/" + Auth.Instance().Domain + Prefix.Instance().GetData("link_key");

                                }
                                _view.MainWindow.CallTaskBar("CheckTimeBreak", GlobalFunc.GetStringResource("STR_CHECKTIMEBREAK_MESSAGE") + " " + CheckTimeBreak.Instance().Time, "");
                            }

                            _nCheckTimeBreakCount = 0;
                            if (CheckTimeBreak.Instance().CommuteStatus == CommuteStatus.WorkOff)
                                _view.MainWindow.LogoutMessenger();
                        }
                        else
                        {
                            Logger.Error("CheckTimeBreak Error    ErrorCode : " + CheckTimeBreak.Instance().ResultCode);
                            // Code "-3" is handled like success: the counter resets and a work-off
                            // logs out, with no message.
                            if (CheckTimeBreak.Instance().ResultCode.Equals("-3"))
                            {
                                _nCheckTimeBreakCount = 0;
                                if (CheckTimeBreak.Instance().CommuteStatus == CommuteStatus.WorkOff)
                                    _view.MainWindow.LogoutMessenger();
                            }
                            else
                            {
                                // Only the first failure shows a message. Code "-1" and all other
                                // codes each get a separate text for work-off and work-on.
                                if (_nCheckTimeBreakCount == 0)
                                {
                                    switch (CheckTimeBreak.Instance().ResultCode)
                                    {
                                        case "-1":
                                            if (CheckTimeBreak.Instance().CommuteStatus == CommuteStatus.WorkOff)
                                                _view.MainWindow.CallConfirmBox(Application.Current.FindResource("STR_TITLE_ALARM").ToString(), Application.Current.FindResource("STR_CHECKTIMEBREAK_ERROR1").ToString(), true);
                                            else _view.MainWindow.CallConfirmBox(Application.Current.FindResource("STR_TITLE_ALARM").ToString(), Application.Current.FindResource("STR_CHECKTIMEBREAK_ERROR2").ToString(), true);
                                            break;
                                        default:
                                            if (CheckTimeBreak.Instance().CommuteStatus == CommuteStatus.WorkOff)
                                                _view.MainWindow.CallConfirmBox(Application.Current.FindResource("STR_TITLE_ALARM").ToString(), Application.Current.FindResource("STR_CHECKTIMEBREAK_ERROR3").ToString(), true);
                                            else _view.MainWindow.CallConfirmBox(Application.Current.FindResource("STR_TITLE_ALARM").ToString(), Application.Current.FindResource("STR_CHECKTIMEBREAK_ERROR4").ToString(), true);
                                            break;
                                    }
                                }

                                // Trace: a failure at count 0 shows a message, sets the count to 1
                                // and retries; at 1 it sets 2 and retries; at 2 it shows the final
                                // message, resets and stops, so three attempts in total. The
                                // message is the same in both branches, but work-on also logs out.
                                if (_nCheckTimeBreakCount == 2)
                                {
                                    if (CheckTimeBreak.Instance().CommuteStatus == CommuteStatus.WorkOff)
                                        _view.MainWindow.CallConfirmBox(Application.Current.FindResource("STR_TITLE_ALARM").ToString(), Application.Current.FindResource("STR_CHECKTIMEBREAK_ERROR5").ToString() + Application.Current.FindResource("STR_CHECKTIMEBREAK_ERROR7").ToString(), true);
                                    else
                                    {
                                        _view.MainWindow.CallConfirmBox(Application.Current.FindResource("STR_TITLE_ALARM").ToString(), Application.Current.FindResource("STR_CHECKTIMEBREAK_ERROR5").ToString() + Application.Current.FindResource("STR_CHECKTIMEBREAK_ERROR7").ToString(), true);
                                        _view.MainWindow.LogoutMessenger();
                                    }
                                    _nCheckTimeBreakCount = 0;
                                    return;
                                }
                                _nCheckTimeBreakCount++;
                                // Every retry asks for work-on with a trailing true, whatever
                                // status was first requested.
                                CheckTimeBreak.Instance().GetData(new RunWorkerCompletedEventHandler(RunWorkerCompleted), CommuteStatus.WorkOn, true);

                            }
                        }
                    }
                    else
                    {
                        // A request failure shows a message unless the selected group is
                        // "nogroup"; a work-off still logs out.
                        if (!Office.Instance().SelectedGroupId().Equals("nogroup"))
                            _view.MainWindow.CallConfirmBox(Application.Current.FindResource("STR_TITLE_ALARM").ToString(), Application.Current.FindResource("STR_CHECKTIMEBREAK_ERROR8").ToString(), true);
                        if (CheckTimeBreak.Instance().CommuteStatus == CommuteStatus.WorkOff)
                            _view.MainWindow.LogoutMessenger();
                        _nCheckTimeBreakCount = 0;
                    }
                    break;
                #endregion

                #region
                case Protocol.OTPMAILAUTH:

                    // The server message is always shown; only NO_ERROR switches the view to the
                    // resend message.
                    ConfirmBoxWindow.Show(this._view.MainWindow, (string)Application.Current.FindResource("STR_TITLE_ALARM"), OtpMailAuth.Instance().ResponseMessage, true);
                    if (_result.Status == NetStatus.NO_ERROR)
                    {
                        _view.MainWindow.SetOtpMailResendMsg();
                    }
                    break;
                #endregion
            }
        }

        #region member accessor
        /// <summary>
        /// Login appends the domain to this value when it has no "@".
        /// </summary>
        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }
        #endregion
    }
}

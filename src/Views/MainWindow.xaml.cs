using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Messenger.Commons;
using Messenger.Commons.Utils;
using Messenger.Models;
using Messenger.Networks;
using Messenger.Resources.Control;
using Messenger.ViewModels;

namespace Messenger.Views
{
    /// <summary>
    /// The main window: the sign-in view first, then the organization, room list, file box,
    /// alarm, mail alarm and besides views under the tab menu, with the profile on top.
    /// </summary>
    public partial class MainWindow : Window
    {
        private MainWindowModel _mainWindowModel;
        private ConnectionView _connectionView;
        private OrganizationView _organizationView;
        private RoomListView _roomListView;
        private FileBoxView _fileBoxView;
        private BesidesView _besidesView;
        private AlarmListView _alarmListView;
        private MailAlarmListView _mailAlarmListView;
        private MainProfileView _mainProfileView;
        private SendingPaperViewModel _lastSendingPaperViewModel;
        private System.Windows.Forms.NotifyIcon _trayIcon;
        private List<int> _taskBarSlots = new List<int>();
        private int _unReadMsgCount;
        private bool _exit;

        public MainWindow()
        {
            InitializeComponent();
            LoadWindowSettings();
            CreateTrayIcon();

            // The views read MainWindowModel in their constructors, so it comes first; the sign-in
            // view comes last because it may start an automatic sign-in at once.
            _mainWindowModel = new MainWindowModel(this);
            DataContext = _mainWindowModel;

            _mainProfileView = new MainProfileView(this);
            ProfileHost.Content = _mainProfileView;
            _organizationView = new OrganizationView(this);
            OrganizationHost.Content = _organizationView;
            _roomListView = new RoomListView(this);
            RoomListHost.Content = _roomListView;
            _fileBoxView = new FileBoxView(this);
            FileBoxHost.Content = _fileBoxView;
            _alarmListView = new AlarmListView(this);
            AlarmListHost.Content = _alarmListView;
            _mailAlarmListView = new MailAlarmListView(this);
            MailAlarmListHost.Content = _mailAlarmListView;
            _besidesView = new BesidesView(this);
            BesidesHost.Content = _besidesView;
            _connectionView = new ConnectionView(this);
            ConnectionHost.Content = _connectionView;
        }

        public MainWindowModel MainWindowModel { get { return _mainWindowModel; } }
        public ConnectionView ConnectionView { get { return _connectionView; } }
        public OrganizationView OrganizationView { get { return _organizationView; } }
        public RoomListView RoomListView { get { return _roomListView; } }
        public BesidesView BesidesView { get { return _besidesView; } }

        /// <summary>
        /// The paper being written when its window was closed unsent, kept so that it can be
        /// restored once.
        /// </summary>
        public SendingPaperViewModel LastSendingPaperViewModel { get { return _lastSendingPaperViewModel; } }
        public bool ExistLastSendingPaper { get; set; }

        #region sign-in, connection, sign-out and exit

        /// <summary>
        /// The sign-in has reached the message server; from here on the lookup's completion, then
        /// the next websocket frame, finishes a cancel.
        /// </summary>
        public void Connect()
        {
            _mainWindowModel.Connect();
        }

        /// <summary>
        /// Runs on every open of the message server; the main screen replaces the sign-in view on
        /// the first one, and a reconnect leaves the screen as it is.
        /// </summary>
        public void LoginComplete()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                if (MainPanel.Visibility == Visibility.Visible)
                    return;

                _connectionView.LoginCompleate();
                ConnectionHost.Visibility = Visibility.Collapsed;
                OtpPanel.Visibility = Visibility.Collapsed;
                MainPanel.Visibility = Visibility.Visible;
                ChangeTrayIconUserStatus(UserStatus.ONLINE);
            });
        }

        /// <summary>
        /// ConnectionView sets GlobalFunc.IsLoginCancel first; the running sign-in step or lookup
        /// sees it when it completes, an asked-for socket at its next frame, and finishes the cancel.
        /// A refused user check sets no flag and ends the sign-in here.
        /// </summary>
        public void LoginCancel()
        {
            if (!GlobalFunc.IsLoginCancel)
                _connectionView.LoginCancelCompleate();
        }

        /// <summary>
        /// Every part goes back to its state before the sign-in, the socket is closed and the
        /// sign-in view is shown again.
        /// </summary>
        public void LogoutMessenger()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                Logger.Info("Logout");
                _mainWindowModel.InitMainwWindowModel();
                _connectionView.InitConnectionView();
                _organizationView.InitOrganizationView();
                _roomListView.InitRoomListView();
                _fileBoxView.InitFileBoxListView();
                _alarmListView.InitAlarmListView();
                _mailAlarmListView.InitAlarmListView();
                _besidesView.InitBesiodesViewWindow();
                CloseProFileWin();
                _unReadMsgCount = 0;
                ShowCount(UnReadMsgBadge, 0);
                ShowCount(PaperBadge, 0);

                MainPanel.Visibility = Visibility.Collapsed;
                OtpPanel.Visibility = Visibility.Collapsed;
                _connectionView.Visibility = Visibility.Visible;
                ConnectionHost.Visibility = Visibility.Visible;
                ChangeTrayIconUserStatus(UserStatus.OFFLINE);
            });
        }

        /// <summary>
        /// Sign-out with the attendance check-out: where the office has it, the check-out's
        /// result signs out (ConnectionViewModel, CHECKTIMEBREAK); elsewhere it signs out at once.
        /// </summary>
        public void CheckTimeBreakLogout()
        {
            if (Auth.Instance().IsIncludeOffice)
                _connectionView.ConnectionViewModel.CallCheckTimeBreak(CommuteStatus.WorkOff);
            else
                LogoutMessenger();
        }

        /// <summary>
        /// Exits the program.
        /// </summary>
        public void CloseMiviMex()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                Logger.Info("Exit");
                Transport.Instance().WebSocketClose();
                SaveWindowSettings();
                _trayIcon.Dispose();
                _exit = true;
                Application.Current.Shutdown();
            });
        }

        /// <summary>
        /// Shows the sign-in view again in the OTP panel's place: its loading state after a code is
        /// taken, its form after InitConnectionView.
        /// </summary>
        public void SetConnvetionView()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                OtpPanel.Visibility = Visibility.Collapsed;
                _connectionView.Visibility = Visibility.Visible;
            });
        }

        public void SetConnectionOtpView()
        {
            ShowOtpPanel(null);
        }

        public void SetErrorOtpView()
        {
            ShowOtpPanel(FindResource("STR_OTP_ERROR") as string);
        }

        public void SetOtpMailResendMsg()
        {
            ShowOtpPanel(FindResource("STR_OTP_RESENT") as string);
        }

        /// <summary>
        /// The OTP panel takes the sign-in view's place, with a message under the code box when
        /// one is given.
        /// </summary>
        private void ShowOtpPanel(string message)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                _connectionView.Visibility = Visibility.Collapsed;
                OtpPanel.Visibility = Visibility.Visible;
                OtpMessage.Text = message;
                OtpMessage.Visibility = message == null ? Visibility.Collapsed : Visibility.Visible;
                OtpCodeBox.Clear();
                OtpCodeBox.Focus();
            });
        }

        private void OtpLoginBtn_Click(object sender, RoutedEventArgs e)
        {
            if (OtpCodeBox.Text.Trim().Length > 0)
                _connectionView.ConnectionViewModel.OtpLogin(OtpCodeBox.Text.Trim());
        }

        private void OtpCodeBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                OtpLoginBtn_Click(sender, e);
                e.Handled = true;
            }
        }

        private void OtpMailBtn_Click(object sender, RoutedEventArgs e)
        {
            _connectionView.ConnectionViewModel.OtpMailSend();
        }

        private void OtpCancelBtn_Click(object sender, RoutedEventArgs e)
        {
            OtpPanel.Visibility = Visibility.Collapsed;
            _connectionView.Visibility = Visibility.Visible;
            _connectionView.InitConnectionView();
        }

        public void CallConfirmBox(string title, string message, bool modal)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() => ConfirmBoxWindow.Show(this, title, message, modal, false));
        }


        /// <summary>
        /// Closing the window only hides it to the tray; CloseMiviMex exits.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!_exit)
            {
                e.Cancel = true;
                Hide();
            }
        }

        /// <summary>
        /// The saved size and place of the main window; "default" leaves the place to Windows.
        /// </summary>
        private void LoadWindowSettings()
        {
            double value;
            Width = Convert.ToDouble(Setting.Instance().MainWidth);
            Height = Convert.ToDouble(Setting.Instance().MainHeight);
            if (Double.TryParse(Setting.Instance().MainLeft, out value))
                Left = value;
            if (Double.TryParse(Setting.Instance().MainTop, out value))
                Top = value;
        }

        private void SaveWindowSettings()
        {
            Setting.Instance().MainWidth = Setting.Instance().SaveRegistry("SETTINGS", "MainWidth", Width) as String;
            Setting.Instance().MainHeight = Setting.Instance().SaveRegistry("SETTINGS", "MainHeight", Height) as String;
            Setting.Instance().MainLeft = Setting.Instance().SaveRegistry("SETTINGS", "MainLeft", Left) as String;
            Setting.Instance().MainTop = Setting.Instance().SaveRegistry("SETTINGS", "MainTop", Top) as String;
        }

        #endregion

        #region notices, counters and tray

        /// <summary>
        /// A popup notice above the taskbar, in the lowest free slot; CloseTaskBar frees it.
        /// </summary>
        public void CallTaskBar(string type, string message, string senderName, string attachType = "", string userSeq = "")
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                TaskBarWindow taskBarWindow = new TaskBarWindow(this, type, TakeTaskBarSlot(), message, senderName, userSeq, attachType);
                taskBarWindow.Show();
            });
        }

        /// <summary>
        /// The popup for a message in a room with no open chat window: ChatAlarm shows sender
        /// and text and opens the room on a click, NewMessage only says that a message came.
        /// </summary>
        public void CallChatTaskBar(string type, NotifyArgs args)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                TaskBarWindow taskBarWindow = new TaskBarWindow(this, type, TakeTaskBarSlot(), args.Message, args.SenderName,
                    args.UserSeq, args.AttachType, args.WSettingName, args.WPhotoUrl);
                taskBarWindow.SetChatData(args.RoomSeq, args.MsgSeq);
                taskBarWindow.Show();
            });
        }

        private int TakeTaskBarSlot()
        {
            int slot = 1;
            while (_taskBarSlots.Contains(slot))
                slot++;
            _taskBarSlots.Add(slot);
            return slot;
        }

        public void CloseTaskBar(int slot)
        {
            _taskBarSlots.Remove(slot);
        }

        /// <summary>
        /// A popup for a buddy request that came in ("ReceiveBuddy") or for my request that was
        /// accepted ("AcceptBuddy"). The replies arrive on the websocket thread.
        /// </summary>
        public void CallBuddyTaskBar(OrgFavoritesArgs args, string type)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                string message = type.Equals("AcceptBuddy")
                    ? string.Format(FindResource("STR_FAVORITES_ACCEPTMESSAGE") as string, args.Name)
                    : args.Name + " " + FindResource("STR_FAVORITES_ALARMMESSAGE");
                TaskBarWindow taskBarWindow = new TaskBarWindow(this, type, TakeTaskBarSlot(), message);
                taskBarWindow.SetBuddyInfo(args.Name, args.GroupNo, args.UserNo);
                taskBarWindow.Show();
            });
        }


        /// <summary>
        /// The popup of an office or mail alarm (or a paper notice) in the lowest free slot; its
        /// click opens the alarm's link.
        /// </summary>
        public void CallAlarmListTaskBar(AlarmViewModel alarmViewModel)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                TaskBarWindow taskBarWindow = new TaskBarWindow(this, alarmViewModel, TakeTaskBarSlot());
                taskBarWindow.SetLink(alarmViewModel.Link);
                taskBarWindow.Show();
            });
        }

        /// <summary>
        /// A popup's click marks its alarm read through the list it belongs to.
        /// </summary>
        public void ReadAlarm(AlarmViewModel alarmViewModel)
        {
            if (alarmViewModel.Type.Equals("mail"))
                _mailAlarmListView.MailAlarmListViewModel.ReadAlarm(alarmViewModel);
            else
                _alarmListView.AlarmListViewModel.ReadAlarm(alarmViewModel);
        }

        /// <summary>
        /// A popup's click takes one off the office alarms' unread count and shows it.
        /// </summary>
        public void ConfirmAlarm()
        {
            _alarmListView.ConFirmAlarm();
            _alarmListView.RefreshUnReadAlarmCount();
        }

        /// <summary>
        /// Opening the alarm tab reloads the office alarms and clears its badge.
        /// </summary>
        private void AlarmTabItem_Click(object sender, RoutedEventArgs e)
        {
            _alarmListView.RefreshLayout();
        }

        /// <summary>
        /// Opening the mail tab marks the mail alarms seen and clears its badge.
        /// </summary>
        private void maillinkbtn_Click(object sender, RoutedEventArgs e)
        {
            _mailAlarmListView.RefreshLayout();
        }


        /// <summary>
        /// A click on the NewMessage popup (a message came while its chat window came up by
        /// itself): the main window shows its room list.
        /// </summary>
        public void NewMessageAlarmClick()
        {
            ShowMainWindow();
            RoomListTabItem.IsChecked = true;
        }

        /// <summary>
        /// A click on a buddy request popup: the main window comes forward on the organization
        /// tab with the pending requests open.
        /// </summary>
        public void AddBuddyTaskBarClick()
        {
            ShowMainWindow();
            OrganizationTabItem.IsChecked = true;
            _organizationView.OpenAddBuddyFolder();
        }


        /// <summary>
        /// The tray icon shows the user's status; a mobile or unknown status shows as offline.
        /// </summary>
        public void ChangeTrayIconUserStatus(UserStatus status)
        {
            string icon = status == UserStatus.ONLINE ? "tray_online" : status == UserStatus.ABSENT ? "tray_absent" : "tray_offline";
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                Uri uri = new Uri("pack://application:,,,/Resources/Images/" + icon + ".ico");
                using (Stream stream = Application.GetResourceStream(uri).Stream)
                    _trayIcon.Icon = new System.Drawing.Icon(stream);
            });
        }

        private void CreateTrayIcon()
        {
            _trayIcon = new System.Windows.Forms.NotifyIcon();
            _trayIcon.Text = FindResource("STR_MESSENGER") as string;
            _trayIcon.DoubleClick += (sender, e) => ShowMainWindow();
            _trayIcon.ContextMenuStrip = new System.Windows.Forms.ContextMenuStrip();
            _trayIcon.ContextMenuStrip.Items.Add(FindResource("STR_OPEN") as string, null, (sender, e) => ShowMainWindow());
            _trayIcon.ContextMenuStrip.Items.Add(FindResource("STR_EXIT") as string, null, (sender, e) => CloseMiviMex());
            ChangeTrayIconUserStatus(UserStatus.OFFLINE);
            _trayIcon.Visible = true;
        }

        private void ShowMainWindow()
        {
            Show();
            if (WindowState == WindowState.Minimized)
                WindowState = WindowState.Normal;
            Activate();
        }

        /// <summary>
        /// Flashes the taskbar button while the main window is not the active one.
        /// </summary>
        public void FlashMainWindow()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                if (!IsActive)
                    NativeMethods.FlashWindow(new WindowInteropHelper(this).Handle, true);
            });
        }

        /// <summary>
        /// The counts have come back (Count.CompleateEvent).
        /// </summary>
        public void SetUnReadCount()
        {
            SetPaperCount();
        }

        /// <summary>
        /// Counts again the rooms with unread messages, after the room list has come.
        /// </summary>
        public void RedrawMsgCount()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                _unReadMsgCount = ChatRoomList.Instance().Rooms.Count(room => room.IsBlink);
                ShowCount(UnReadMsgBadge, _unReadMsgCount);
            });
        }

        public void IncreaseUnReadMsgCount()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() => ShowCount(UnReadMsgBadge, ++_unReadMsgCount));
        }

        public void DecreaseUnReadMsgCount()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                if (_unReadMsgCount > 0)
                    _unReadMsgCount--;
                ShowCount(UnReadMsgBadge, _unReadMsgCount);
            });
        }

        public void SetUnReadAlarmCount(int count)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() => ShowCount(UnReadAlarmBadge, count));
        }

        public void SetUnReadMailCount(int count)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() => ShowCount(UnReadMailBadge, count));
        }

        /// <summary>
        /// The count of unread papers, as Count last read it or as the paper box changed it.
        /// </summary>
        public void SetPaperCount()
        {
            int count;
            Int32.TryParse(Count.Instance().PaperCnt, out count);
            DispatcherHelper.CheckBeginInvokeOnUI(() => ShowCount(PaperBadge, count));
        }

        /// <summary>
        /// Counts over 999 are shown as "999+"; the badge is hidden at zero.
        /// </summary>
        private static void ShowCount(TextBlock badge, int count)
        {
            badge.Text = count > 999 ? "999+" : count.ToString();
            badge.Visibility = count > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        #endregion

        #region menus, web pages, papers and profile

        /// <summary>
        /// Opens one paper. Asked by the web paper box's page (isPopup, JSCallbacks.CB_ReadMsg), it
        /// opens in a web read window like that box; from a paper alarm or its popup it opens in a
        /// ReadPaperWindow, which loads the paper when it is first activated, or brings the one
        /// already showing that paper to the front.
        /// </summary>
        public void CallReadPaper(string paperNo, string group, bool isSend, bool isPopup)
        {
            if (isPopup)
            {
                // The web window shows itself once the page (or its 5 s fallback) gives its size.
                CreateWebBrowserWindow("ReadMsg", null).CallReadPaper(paperNo, group);
                return;
            }

            ReadPaperWindow readPaperWindow = GlobalFunc.FindWindows<ReadPaperWindow>().FirstOrDefault(x => x.PaperNo == paperNo);
            if (readPaperWindow == null)
            {
                readPaperWindow = new ReadPaperWindow(new Paper(paperNo));
            }

            readPaperWindow.WindowState = WindowState.Normal;
            readPaperWindow.Show();
            readPaperWindow.Activate();
        }

        /// <summary>
        /// Reply or forward asked by the web paper box's page (JSCallbacks.CB_SendMsg): the web
        /// writing window, which shows itself once sized.
        /// </summary>
        public void CallSendPaper(string userSeq, string msgNo, string msgType, string group)
        {
            CreateWebBrowserWindow("SendMsg", null).CallSendPaper(userSeq, msgNo, msgType, group);
        }

        /// <summary>
        /// Keeps an unsent note (SendingPaper closed with Esc) to be offered back by the next
        /// "write" of the paper box or a reply to the same paper.
        /// </summary>
        public void SaveLastSendingPaper(SendingPaperViewModel sendingPaperViewModel)
        {
            _lastSendingPaperViewModel = sendingPaperViewModel;
            ExistLastSendingPaper = true;
        }

        /// <summary>
        /// Drops the kept note (sent, cancelled, or declined at the offer).
        /// </summary>
        public void ReleaseLastSendingPaper()
        {
            _lastSendingPaperViewModel = null;
            ExistLastSendingPaper = false;
        }

        #endregion

        #region side menu, web pages and profile

        /// <summary>
        /// The key under which the side menu asks for the web paper box (IsPaper, GetPaper).
        /// </summary>
        private const string PaperBoxKey = "elvivex.com";

        /// <summary>
        /// Open web pages that a second call brings forward instead of opening again: the paper box
        /// and the user info pages. A window leaves when it closes.
        /// </summary>
        private Dictionary<string, WebBrowserWindow> _webBrowserWindows = new Dictionary<string, WebBrowserWindow>();
        private ProfileWindow _profileWindow;

        /// <summary>
        /// Opens a groupware page: linkType is a Prefix viewcode, or a whole address (an alarm's
        /// link; TaskBarWindow hands one on without isUrl, and no viewcode is an absolute address).
        /// Setting.OtherLinkBrowser picks the browser: 1 the default browser, else the program's own
        /// browser window.
        /// </summary>
        public void WebLinkOpen(string linkType, bool isUrl = false, string param = "")
        {
            Uri uri = isUrl || MakeUri(linkType) != null ? MakeUri(linkType) : WebLinkUri(linkType, param);
            if (uri == null)
            {
                Logger.Error("[WebLinkOpen] {0}", linkType);
                CallConfirmBox(FindResource("STR_ERROR_ALARM") as string, FindResource("STR_WEB_ERROR") as string, true);
                return;
            }

            if (Setting.Instance().OtherLinkBrowser == 1)
            {
                try
                {
                    Process.Start(uri.AbsoluteUri);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    CallConfirmBox(FindResource("STR_ERROR_ALARM") as string, FindResource("STR_WEB_ERROR") as string, true);
                }
            }
            else
            {
                CreateWebBrowserWindow("Link", null).CallLink(uri);
            }
        }

        /// <summary>
        /// The web hard in the program's own browser window; the side menu comes here when the
        /// configuration does not open it in the browser (Setting.WebHardLink).
        /// </summary>
        public void WebHardOpen()
        {
            Uri uri = WebLinkUri("grouphardlink", "");
            if (uri == null)
            {
                Logger.Error("[WebHardOpen] grouphardlink");
                CallConfirmBox(FindResource("STR_ERROR_ALARM") as string, FindResource("STR_WEB_ERROR") as string, true);
                return;
            }

            CreateWebBrowserWindow("Link", null).CallLink(uri);
        }

        /// <summary>
        /// The page of a Prefix viewcode (GetTypeLink + GetData), signed in with the session like
        /// the program's other web pages: key, auth_key, user_id, domain, key_type and, for a group
        /// install, group, encrypted with the request's key, in the query. param is the page's own
        /// argument (a mail's receivers, a group's number), sent encrypted as param. Null when the
        /// domain has no such page.
        /// </summary>
        private Uri WebLinkUri(string viewcode, string param)
        {
            string link = Prefix.Instance().GetTypeLink(viewcode);
            string path = Prefix.Instance().GetData(viewcode);
            if (link == null || path == null)
                return null;

            Cryptor cryptor = new Cryptor();
            Dictionary<string, string> query = new Dictionary<string, string>();
            query["key"] = cryptor.CreateIV(32);
            query["auth_key"] = cryptor.Encrypt256(Auth.Instance().Authkey);
            query["user_id"] = cryptor.Encrypt256(Auth.Instance().OnlyId);
            query["domain"] = cryptor.Encrypt256(Auth.Instance().Domain);
            query["key_type"] = "v2";
            if (Auth.Instance().Ishid)
                query["group"] = cryptor.Encrypt256(Office.Instance().SelectedGroupId());
            if (!String.IsNullOrEmpty(param))
                query["param"] = cryptor.Encrypt256(param);

            string parameters = String.Join("&", query.Select(pair => pair.Key + "=" + Uri.EscapeDataString(pair.Value)));
            return MakeUri(link + path + (path.Contains("?") ? "&" : "?") + parameters);
        }

        /// <summary>
        /// An absolute http(s) address, else null.
        /// </summary>
        private static Uri MakeUri(string address)
        {
            Uri uri;
            if (Uri.TryCreate(address, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                return uri;
            return null;
        }

        /// <summary>
        /// A web page window of the given mode, registered under key when one is given; the window
        /// shows itself once its page has its size (WebBrowserWindow.SetWindowSize).
        /// </summary>
        private WebBrowserWindow CreateWebBrowserWindow(string mode, string key)
        {
            WebBrowserWindow window = new WebBrowserWindow(this, mode);
            window.CloseWebBrowserEvent += OnCloseWebBrowserWindow;
            if (key != null)
                _webBrowserWindows[key] = window;
            return window;
        }

        private void OnCloseWebBrowserWindow(object sender, EventArgs e)
        {
            foreach (string key in _webBrowserWindows.Where(pair => pair.Value == sender).Select(pair => pair.Key).ToList())
                _webBrowserWindows.Remove(key);
        }

        /// <summary>
        /// old: the web paper box (the side menu asks IsPaper first and brings an open one forward
        /// with GetPaper). Otherwise the paper box window, opened or brought to the front.
        /// </summary>
        public void CallTotalPaperBox(bool old)
        {
            if (old)
            {
                CreateWebBrowserWindow("MsgBox", PaperBoxKey).CallTotalPaperBox();
                return;
            }

            PaperWindow paperWindow = GlobalFunc.FindWindow<PaperWindow>();
            if (paperWindow == null)
            {
                paperWindow = new PaperWindow();
            }

            paperWindow.Show();
            if (paperWindow.WindowState == WindowState.Minimized)
            {
                paperWindow.WindowState = WindowState.Normal;
            }
            paperWindow.Activate();
        }

        public bool IsPaper(string key)
        {
            return _webBrowserWindows.ContainsKey(key);
        }

        public WebBrowserWindow GetPaper(string key)
        {
            WebBrowserWindow window;
            _webBrowserWindows.TryGetValue(key, out window);
            return window;
        }

        /// <summary>
        /// SMS sending (web); hpNumber, if any, names the receivers (user numbers, comma-separated).
        /// </summary>
        public void CallSendSMS(string hpNumber, string group)
        {
            CreateWebBrowserWindow("SMS", null).CallSendSMS(hpNumber, group);
        }

        /// <summary>
        /// A user's info page (web); one window per user.
        /// </summary>
        public void CallUserInfo(string userNo)
        {
            WebBrowserWindow window;
            if (_webBrowserWindows.TryGetValue("UserInfo" + userNo, out window))
            {
                window.Activate();
                return;
            }

            CreateWebBrowserWindow("UserInfo", "UserInfo" + userNo).CallUserInfo(userNo, Office.Instance().SelectedGroupId());
        }

        /// <summary>
        /// A web page asks for a chat with the user of this account (JSCallbacks.CB_Chatting): a
        /// room with that user, or the user's own room when it is the signed-in user.
        /// </summary>
        public void CallChatting(string userAccount)
        {
            string userSeq;
            if (userAccount == null || !Office.Instance().UserDic.TryGetValue(userAccount, out userSeq))
            {
                Logger.Error("[CallChatting] NotFoundUser {0}", userAccount);
                CallConfirmBox(FindResource("STR_ERROR_ALARM") as string, FindResource("STR_USER_NOTFOUND") as string, true);
                return;
            }

            if (userSeq.Equals(Auth.Instance().UserSeq))
                _mainWindowModel.REQRoomCreate(new List<string>(), "1");
            else
                _mainWindowModel.REQRoomCreate(new List<string> { userSeq }, "0");
        }

        /// <summary>
        /// Adds or removes a side menu favorite in the quick menu beside the tabs; a click opens it
        /// as its tile does.
        /// </summary>
        public void SetAddMenu(string page, string imageSource, bool add)
        {
            ImageButton button = AddMenuPanel.Children.OfType<ImageButton>().FirstOrDefault(item => page.Equals(item.Tag));
            if (!add)
            {
                if (button != null)
                    AddMenuPanel.Children.Remove(button);
                return;
            }

            if (button != null)
                return;

            ImageSource image = new BitmapImage(new Uri(imageSource, UriKind.RelativeOrAbsolute));
            button = new ImageButton();
            button.Tag = page;
            button.Margin = new Thickness(4, 0, 0, 0);
            button.NormalImageSource = image;
            button.OverImageSource = image;
            button.PressedImageSource = image;
            button.Click += (sender, e) => _besidesView.OpenFavorite(page);
            AddMenuPanel.Children.Add(button);
        }

        public void ClearMenu()
        {
            AddMenuPanel.Children.Clear();
        }

        /// <summary>
        /// App.languageChange has swapped the strings, which every DynamicResource follows; the texts
        /// that were read once are set again here.
        /// </summary>
        public void LanguageChange()
        {
            _besidesView.LanguageChange();
            _organizationView.LanguageChange();

            _trayIcon.Text = FindResource("STR_MESSENGER") as string;
            _trayIcon.ContextMenuStrip.Items[0].Text = FindResource("STR_OPEN") as string;
            _trayIcon.ContextMenuStrip.Items[1].Text = FindResource("STR_EXIT") as string;
        }

        /// <summary>
        /// The profile window (status, status message, photo); one at a time.
        /// </summary>
        public void CreateProFileWin()
        {
            if (_profileWindow == null)
            {
                _profileWindow = new ProfileWindow(this);
                _profileWindow.Owner = this;
            }

            _profileWindow.Show();
            _profileWindow.Activate();
        }

        /// <summary>
        /// The profile window is done: at once, or when the photo's reply has come.
        /// </summary>
        public void CloseProFileWin()
        {
            if (_profileWindow != null)
            {
                _profileWindow.Close();
                _profileWindow = null;
            }
        }

        #endregion
    }
}

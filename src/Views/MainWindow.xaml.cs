using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using Messenger.Commons;
using Messenger.Commons.Utils;
using Messenger.Models;
using Messenger.Networks;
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
        private bool _connectRequested;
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
        /// The sign-in has reached the message server; from here on no sign-in step is left whose
        /// completion would finish a cancel.
        /// </summary>
        public void Connect()
        {
            _connectRequested = true;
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
        /// ConnectionView sets GlobalFunc.IsLoginCancel first. Before Connect the running sign-in
        /// step sees it when it completes; after Connect the cancel is finished here.
        /// </summary>
        public void LoginCancel()
        {
            if (_connectRequested)
            {
                GlobalFunc.IsLoginCancel = false;
                _connectionView.LoginCancelCompleate();
            }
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
                _connectRequested = false;
                _mainWindowModel.InitMainwWindowModel();
                _connectionView.InitConnectionView();
                _organizationView.InitOrganizationView();
                _roomListView.InitRoomListView();
                _fileBoxView.InitFileBoxListView();
                _alarmListView.InitAlarmListView();
                _mailAlarmListView.InitAlarmListView();
                _besidesView.InitBesiodesViewWindow();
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
        /// Shows the sign-in view again (its loading state), after the OTP step.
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

        public void LanguageChange() { throw new NotImplementedException(); }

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

        public void CallBuddyTaskBar(OrgFavoritesArgs args, string type) { throw new NotImplementedException(); }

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

        public void NewMessageAlarmClick() { throw new NotImplementedException(); }
        public void AddBuddyTaskBarClick() { throw new NotImplementedException(); }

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
            _trayIcon.ContextMenuStrip.Items.Add(FindResource("STR_LOGOUT") as string, null, (sender, e) => CheckTimeBreakLogout());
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

        public void WebLinkOpen(string linkType, bool isUrl = false, string param = "") { throw new NotImplementedException(); }
        public void WebHardOpen() { throw new NotImplementedException(); }
        public void SetAddMenu(string page, string imageSource, bool add) { throw new NotImplementedException(); }
        public void ClearMenu() { throw new NotImplementedException(); }
        public void CallTotalPaperBox(bool old) { throw new NotImplementedException(); }
        public bool IsPaper(string key) { throw new NotImplementedException(); }
        public WebBrowserWindow GetPaper(string key) { throw new NotImplementedException(); }
        public void CallReadPaper(string paperNo, string group, bool isSend, bool isPopup) { throw new NotImplementedException(); }
        public void CallSendPaper(string userSeq, string msgNo, string msgType, string group) { throw new NotImplementedException(); }
        public void SaveLastSendingPaper(SendingPaperViewModel sendingPaperViewModel) { throw new NotImplementedException(); }
        public void ReleaseLastSendingPaper() { throw new NotImplementedException(); }
        public void CallChatting(string userAccount) { throw new NotImplementedException(); }
        public void CallSendSMS(string hpNumber, string group) { throw new NotImplementedException(); }
        public void CallUserInfo(string userNo) { throw new NotImplementedException(); }
        public void CreateProFileWin() { throw new NotImplementedException(); }
        public void CloseProFileWin() { throw new NotImplementedException(); }

        #endregion
    }
}

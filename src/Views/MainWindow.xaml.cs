using System;
using System.Windows;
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

        public MainWindow()
        {
            InitializeComponent();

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

        public void Connect() { throw new NotImplementedException(); }
        public void LoginComplete() { throw new NotImplementedException(); }
        public void LoginCancel() { throw new NotImplementedException(); }
        public void LogoutMessenger() { throw new NotImplementedException(); }
        public void CheckTimeBreakLogout() { throw new NotImplementedException(); }
        public void CloseMiviMex() { throw new NotImplementedException(); }
        public void SetConnvetionView() { throw new NotImplementedException(); }
        public void SetConnectionOtpView() { throw new NotImplementedException(); }
        public void SetErrorOtpView() { throw new NotImplementedException(); }
        public void SetOtpMailResendMsg() { throw new NotImplementedException(); }
        public void CallConfirmBox(string title, string message, bool modal) { throw new NotImplementedException(); }
        public void LanguageChange() { throw new NotImplementedException(); }

        #endregion

        #region notices, counters and tray

        public void CallTaskBar(string type, string message, string senderName, string attachType = "", string userSeq = "") { throw new NotImplementedException(); }
        public void CallBuddyTaskBar(OrgFavoritesArgs args, string type) { throw new NotImplementedException(); }
        public void CallAlarmListTaskBar(AlarmViewModel alarmViewModel) { throw new NotImplementedException(); }
        public void CloseTaskBar(int dummy) { throw new NotImplementedException(); }
        public void ReadAlarm(AlarmViewModel alarmViewModel) { throw new NotImplementedException(); }
        public void ConfirmAlarm() { throw new NotImplementedException(); }
        public void NewMessageAlarmClick() { throw new NotImplementedException(); }
        public void AddBuddyTaskBarClick() { throw new NotImplementedException(); }
        public void ChangeTrayIconUserStatus(UserStatus status) { throw new NotImplementedException(); }
        public void FlashMainWindow() { throw new NotImplementedException(); }
        public void RedrawMsgCount() { throw new NotImplementedException(); }
        public void SetUnReadCount() { throw new NotImplementedException(); }
        public void IncreaseUnReadMsgCount() { throw new NotImplementedException(); }
        public void DecreaseUnReadMsgCount() { throw new NotImplementedException(); }
        public void SetUnReadAlarmCount(int count) { throw new NotImplementedException(); }
        public void SetUnReadMailCount(int count) { throw new NotImplementedException(); }
        public void SetPaperCount() { throw new NotImplementedException(); }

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

/*
 * Drives a window that requests, checks, downloads and deletes server-side backups of papers.
 * Choosing a PaperType queries IPaperService for the backup state and sets the button text from
 * it. RequestBackupClick branches on that state: it shows an existing backup, asks before
 * replacing a pending one, or expires old backups and starts a new one. A new request runs on a
 * BackgroundWorker. Its DoWork calls RequestBackup and then GetBackupFileInfo and stores the first
 * file, and the completion handler picks the page. The combo box and the calendars feed
 * StartDateTime and EndDateTime, which are sent as yyyy-MM-dd strings.
 */
using Messenger.Commands;
using Messenger.Resources.Control;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json.Linq;
using Messenger.Commons;
using Messenger.Commons.Utils;
using System.Linq;
using Messenger.Models;
using Messenger.Views;
using System.Windows.Threading;

namespace Messenger.ViewModels
{
    class PaperBackupViewModel : ViewModelBase
    {
        /// <summary>
        /// Every server call below goes through this instance, and several of them block on a
        /// task's Result.
        /// </summary>
        IPaperService _paperService = new PaperService();

        private PaperType _paperType = PaperType.All;
        private BackupFileInfo _backupFile;
        private List<BackupFileInfo> _backupFiles;
        /// <summary>
        /// The worker runs the backup request off the UI thread. CancelButtonClick,
        /// DeleteBackupClick and the confirm dialog all request cancellation, but DoWork checks for
        /// it only once, before it calls the service.
        /// </summary>
        private BackgroundWorker _backupDonloadWorker;
        private BackupPage _backupPage;
        private BackupPeriod _backupPeriod = BackupPeriod.LastMonth;
        private BackupPeriodType _backupPeriodType = BackupPeriodType.All;

        private bool _isModifyBasicInfo;
        private DateTime _startDateTime;
        private DateTime _endDateTime;
        /// <summary>
        /// The address defaults to the signed-in user's id and domain, read from Auth when the view
        /// model is created.
        /// </summary>
        private string _emailId = Auth.Instance().OnlyId;
        private string _emailDomain = Auth.Instance().Domain;
        private string _backupButtonMessage = "";
        private bool _isFirstRequest = false;
        private string _requestTime;
        private string _requestTarget;
        private string _requestPeriod;

        public string FileSize
        {
            get
            {
                // A leading space is added to the formatted size. With no current backup, null is
                // passed to GetFileSize.
                return " " + StringUtils.GetFileSize(this._backupFile?.FileSize);
            }
        }

        public PaperType PaperType
        {
            get
            {
                return this._paperType;
            }
            // Setting the type makes a blocking server call through PaperTypechanged before
            // notifying, so the button text already matches the new type.
            set
            {
                this._paperType = value;
                this.PaperTypechanged(value);
                OnPropertyChanged("PaperType");
            }
        }

        /// <summary>
        /// SUCCESS, RUN and STANDBY all map to the check-backup text. Every other code maps to the
        /// create-backup text, including the ERROR returned for a failed query.
        /// </summary>
        private void PaperTypechanged(PaperType value)
        {
            PaperBackupResultCode code = this.CheckBackupStatus(value);
            if (code == PaperBackupResultCode.SUCCESS)
            {
                this.BackupButtonMessage = ResourceUtils.FindResource("STR_CHECK_BACKUP");
            }
            else if (code == PaperBackupResultCode.RUN || code == PaperBackupResultCode.STANDBY)
            {
                this.BackupButtonMessage = ResourceUtils.FindResource("STR_CHECK_BACKUP");
            }
            else
            {
                this.BackupButtonMessage = ResourceUtils.FindResource("STR_CREATE_BACKUP");
            }

        }

        /// <summary>
        /// Blocks on the service task. A null response, or one without resultCode, gives ERROR. A
        /// resultCode string that Enum.TryParse cannot read as a PaperBackupResultCode name or
        /// number also gives ERROR.
        /// </summary>
        private PaperBackupResultCode CheckBackupStatus(PaperType value)
        {
            JObject returnValue = this._paperService.CheckPaperBackup("", value).Result;
            if (returnValue?["resultCode"] == null)
            {
                return PaperBackupResultCode.ERROR;
            }

            string resultCode = returnValue["resultCode"].ToString();
            PaperBackupResultCode retCode;
            if (!Enum.TryParse(resultCode, out retCode))
            {
                retCode = PaperBackupResultCode.ERROR;
            }

            return retCode;
        }


        public BackupPage BackupPage
        {
            get
            {
                return this._backupPage;
            }
            set
            {
                this._backupPage = value;
                OnPropertyChanged("BackupPage");
            }
        }

        public BackupPeriod BackupPeriod
        {
            get
            {
                return this._backupPeriod;
            }
            // This setter raises no change itself. The StartDateTime and EndDateTime setters raise
            // BackupPeriod for it, except while a combo-box preset is being applied.
            set
            {
                if (this._backupPeriod == value) return;

                this._backupPeriod = value;
            }
        }

        public BackupPeriodType BackupPeriodType
        {
            get
            {
                return this._backupPeriodType;
            }
            set
            {
                this._backupPeriodType = value;
                OnPropertyChanged("BackupPeriodType");
            }
        }

        public bool IsModifyBasicInfo
        {
            get
            {
                return this._isModifyBasicInfo;
            }

            set
            {
                this._isModifyBasicInfo = value;
                OnPropertyChanged("IsModifyBasicInfo");
            }
        }

        public DateTime StartDateTime
        {
            get
            {
                return this._startDateTime;
            }
            // Any date change switches the period to Manual and the type to Select. While
            // BackupPeriodComboBoxSelectedClick applies a preset, selectedChangedUserClick
            // suppresses the BackupPeriod notification so the combo box is not told about Manual.
            // The stored BackupPeriod still becomes Manual.
            set
            {
                this.BackupPeriod = BackupPeriod.Manual;
                this.BackupPeriodType = BackupPeriodType.Select;

                this._startDateTime = value;
                OnPropertyChanged("StartDateTime");
                if (!this.selectedChangedUserClick)
                {
                    OnPropertyChanged("BackupPeriod");
                }
            }
        }

        public DateTime EndDateTime
        {
            get
            {
                return this._endDateTime;
            }
            set
            {
                this.BackupPeriod = BackupPeriod.Manual;
                this.BackupPeriodType = BackupPeriodType.Select;

                this._endDateTime = value;
                OnPropertyChanged("EndDateTime");
                if (!this.selectedChangedUserClick)
                {
                    OnPropertyChanged("BackupPeriod");
                }
            }
        }

        public string EmailId
        {
            get { return this._emailId; }
            set
            {
                this._emailId = value;
                OnPropertyChanged("EmailId");
            }
        }

        public string EmailDomain
        {
            get { return this._emailDomain; }
            set
            {
                this._emailDomain = value;
                OnPropertyChanged("EmailDomain");
            }
        }

        public string BackupButtonMessage
        {
            get { return this._backupButtonMessage; }
            set
            {
                this._backupButtonMessage = value;
                OnPropertyChanged("BackupButtonMessage");
            }
        }

        public string RequestTime
        {
            get { return this._requestTime; }
            set
            {
                this._requestTime = value;
                OnPropertyChanged("RequestTime");
            }
        }

        public string RequestTarget
        {
            get { return this._requestTarget; }
            set
            {
                this._requestTarget = value;
                OnPropertyChanged("RequestTarget");
            }
        }

        public string RequestPeriod
        {
            get { return this._requestPeriod; }
            set
            {
                this._requestPeriod = value;
                OnPropertyChanged("RequestPeriod");
            }
        }

        public bool IsFirstRequest
        {
            get
            {
                return this._isFirstRequest;
            }

            set
            {
                this._isFirstRequest = value;
                OnPropertyChanged("IsFirstRequest");
            }
        }

        ICommand _requestBackupCommand;
        /// <summary>
        /// Each command is created on its first read and cached, so every binding gets the same
        /// instance.
        /// </summary>
        public ICommand RequestBackupCommand
        {
            get
            {
                if (this._requestBackupCommand == null)
                {
                    this._requestBackupCommand = new DelegateCommand(
                        new Action(RequestBackupClick));
                }

                return this._requestBackupCommand;
            }
        }

        public ICommand _cancelButtonCommand;
        public ICommand CancelButtonCommand
        {
            get
            {
                if (this._cancelButtonCommand == null)
                {
                    this._cancelButtonCommand = new DelegateCommand(
                        new Action(CancelButtonClick));
                }

                return this._cancelButtonCommand;
            }
        }

        ICommand _confirmButtonCommand;
        public ICommand ConfirmButtonCommand
        {
            get
            {
                if (this._confirmButtonCommand == null)
                {
                    this._confirmButtonCommand = new DelegateCommand(
                        new Action(ConfirmButtonClick));
                }

                return this._confirmButtonCommand;
            }
        }

        ICommand _downloadCommand;
        public ICommand DownloadCommand
        {
            get
            {
                if (this._downloadCommand == null)
                {
                    this._downloadCommand = new DelegateCommand(
                        new Action(DownloadClick));
                }

                return this._downloadCommand;
            }
        }

        ICommand _deleteBackupCommand;
        public ICommand DeleteBackupCommand
        {
            get
            {
                if (this._deleteBackupCommand == null)
                {
                    this._deleteBackupCommand = new DelegateCommand(
                        new Action(DeleteBackupClick));
                }

                return this._deleteBackupCommand;
            }
        }

        ICommand _selectedCommand;
        public ICommand SelectedCommand
        {
            get
            {
                if (this._selectedCommand == null)
                {
                    this._selectedCommand = new DelegateCommand<object>(
                        new Action<object>(BackupPeriodComboBoxSelectedClick));
                }

                return this._selectedCommand;
            }
        }

        ICommand _checkBasicMailCommand;
        public ICommand CheckBasicMailCommand
        {
            get
            {
                if (this._checkBasicMailCommand == null)
                {
                    this._checkBasicMailCommand = new DelegateCommand(
                        new Action(CheckBasicMailClick));
                }

                return this._checkBasicMailCommand;
            }
        }

        ICommand _cancelWindowCommand;
        public ICommand CancelWindowCommand
        {
            get
            {
                if (this._cancelWindowCommand == null)
                {
                    this._cancelWindowCommand = new DelegateCommand(
                        () =>
                        {
                            GlobalFunc.CloseWindow(this);
                        });
                }

                return this._cancelWindowCommand;
            }
        }

        ICommand _selectionCommand;
        public ICommand SelectionCommand
        {
            get
            {
                if (this._selectionCommand == null)
                {
                    // Handles a calendar pick. The first selected date goes to whichever calendar
                    // is open. Then the pair is swapped if it is reversed, the end is limited to
                    // today, and both popups close. Every assignment goes through the date
                    // setters, so the period becomes Manual and the type becomes Select.
                    this._selectionCommand = new DelegateCommand<object>(
                        new Action<object>((object target) =>
                        {
                            SelectedDatesCollection collection = target as SelectedDatesCollection;
                            if (collection != null && collection.Count > 0)
                            {
                                if (this.StartCalendarOpened)
                                {
                                    this.StartDateTime = collection[0];
                                }

                                if (this.EndCalendarOpened)
                                {
                                    this.EndDateTime = collection[0];
                                }

                                // Example: a start on the 10th and an end on the 5th become a
                                // start on the 5th and an end on the 10th. The swap raises change
                                // notifications for both dates.
                                if (this.StartDateTime > this.EndDateTime)
                                {
                                    var date = this.EndDateTime;
                                    this.EndDateTime = this.StartDateTime;
                                    this.StartDateTime = date;

                                }

                                // Only the end date is limited. An end picked after today becomes
                                // today.
                                var today = DateTime.Today;
                                if (this.EndDateTime > today)
                                    this.EndDateTime = today;

                                this.StartCalendarOpened = false;
                                this.EndCalendarOpened = false;
                            }
                        }));
                }

                return this._selectionCommand;
            }
        }

        private bool _startCalendarOpened = false;
        public bool StartCalendarOpened
        {
            get
            {
                return this._startCalendarOpened;
            }
            set
            {
                this._startCalendarOpened = value;
                OnPropertyChanged("StartCalendarOpened");
            }
        }
        private bool _endCalendarOpened = false;
        public bool EndCalendarOpened
        {
            get
            {
                return this._endCalendarOpened;
            }
            set
            {
                this._endCalendarOpened = value;
                OnPropertyChanged("EndCalendarOpened");
            }
        }

        /// <summary>
        /// Hooks up the worker's events, then queries the server once for the default PaperType so
        /// the button text is set before the window shows. The default range, one month back to
        /// today, is written to the fields directly, so the setters do not switch the period to
        /// Manual.
        /// </summary>
        public PaperBackupViewModel()
        {
            this._backupDonloadWorker = new BackgroundWorker();
            this._backupDonloadWorker.DoWork += new DoWorkEventHandler(BackupDownloadDowork);
            this._backupDonloadWorker.ProgressChanged += new ProgressChangedEventHandler(BackupDownloadProgressChanged);
            this._backupDonloadWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BackupDownloadCompleted);
            this._backupDonloadWorker.WorkerSupportsCancellation = true;

            this.PaperTypechanged(this.PaperType);

            var today = System.DateTime.Today;
            this._startDateTime = today.AddMonths(-1);
            this._endDateTime = today;
            this.BackupComplateTitle = ResourceUtils.FindResource("STR_COMPLETE_BACKUP");
        }

        private void CheckBasicMailClick()
        {
            this.IsModifyBasicInfo = !this.IsModifyBasicInfo;
        }

        private void ConfirmButtonClick()
        {
            GlobalFunc.CloseWindow(this);
        }

        /// <summary>
        /// This only requests cancellation. A request already handed to the service runs to
        /// completion.
        /// </summary>
        private void CancelButtonClick()
        {
            this._backupDonloadWorker.CancelAsync();
        }

        public int BackupPeriodIndex { get; set; }

        private bool selectedChangedUserClick = false;
        /// <summary>
        /// Applies the preset chosen in the combo box; Manual and any other value leave the dates
        /// alone. The flag brackets the date assignments so their setters skip raising
        /// BackupPeriod. Example: SixMonthAgo sets Start to today minus six months and End to
        /// today. AddMonths moves a 31st to the last day of a shorter month.
        /// </summary>
        private void BackupPeriodComboBoxSelectedClick(object obj)
        {
            this.selectedChangedUserClick = true;
            var today = System.DateTime.Today;
            switch (this.BackupPeriod)
            {
                case BackupPeriod.LastMonth:
                    StartDateTime = today.AddMonths(-1);
                    EndDateTime = today;
                    break;
                case BackupPeriod.SixMonthAgo:
                    StartDateTime = today.AddMonths(-6);
                    EndDateTime = today;
                    break;
                case BackupPeriod.TwelveMonthAgo:
                    StartDateTime = today.AddYears(-1);
                    EndDateTime = today;
                    break;
            }
            this.selectedChangedUserClick = false;
        }

        /// <summary>
        /// Requests cancellation and pumps pending messages until the worker stops, so a completion
        /// handler's page change lands before the page is reset to Setting here. It then expires
        /// the backups on the server and re-queries the status to reset the button text.
        /// </summary>
        private void DeleteBackupClick()
        {
            this._backupDonloadWorker.CancelAsync();
            while (this._backupDonloadWorker.IsBusy)
            {
                System.Windows.Forms.Application.DoEvents();
            }

            this.BackupPage = BackupPage.Setting;
            this.CheckAndDeleteBackup(this.PaperType);
            this.PaperTypechanged(this.PaperType);
        }
        /// <summary>
        /// With no known backup number, asks the server for this type's backups and expires each
        /// backup_info_no found in result.data. With a known number, expires only that backup and
        /// forgets it. The expire responses are not examined, and a null status response is logged
        /// with nothing expired.
        /// </summary>
        private void CheckAndDeleteBackup(PaperType value)
        {
            if (String.IsNullOrWhiteSpace(this._backupFile?.BackupInfoNo))
            {
                JObject returnValue = this._paperService.CheckPaperBackup("", value).Result;
                if (returnValue == null)
                {
                    Logger.Error("Cannot get backup infomaiton. from the server");
                    return;
                }

                string resultCode = returnValue["resultCode"].ToString();
                PaperBackupResultCode retCode;
                if (!Enum.TryParse(resultCode, out retCode))
                {
                    retCode = PaperBackupResultCode.ERROR;
                }

                // Any parsed code other than ERROR leads to expiring the listed backups, including
                // RUN and STANDBY.
                if (retCode != PaperBackupResultCode.ERROR)
                {
                    JArray data = returnValue["result"]["data"] as JArray;
                    if (data != null)
                    {
                        foreach (JObject item in data)
                        {
                            JObject expireResult = this._paperService.ExpireBackup(item["backup_info_no"].ToString());
                        }
                    }
                }
            }
            else
            {
                JObject expireResult = this._paperService.ExpireBackup(this._backupFile.BackupInfoNo);
                this._backupFile = null;
            }
        }
        public string _backupComplateTitle;

        public Visibility _backupInfoVisibility;
        public Visibility BackupInfoVisibility
        {
            get
            {
                return this._backupInfoVisibility;
            }
            set
            {
                this._backupInfoVisibility = value;
                OnPropertyChanged("BackupInfoVisibility");
            }
        }

        public string BackupComplateTitle
        {
            get { return this._backupComplateTitle; }
            set
            {
                this._backupComplateTitle = value;
                OnPropertyChanged("BackupComplateTitle");
            }
        }

        /// <summary>
        /// The info panel becomes visible even when the email check fails. An empty id or domain
        /// shows an alert and stops. Otherwise the status decides: SUCCESS loads the existing file
        /// list and shows Complete without a new request. RUN or STANDBY asks before replacing the
        /// pending backup. Any other code expires old backups and starts a new one.
        /// </summary>
        private void RequestBackupClick()
        {
            BackupInfoVisibility = Visibility.Visible;
            if (string.IsNullOrWhiteSpace(EmailId) || string.IsNullOrWhiteSpace(EmailDomain))
            {
                ConfirmBoxWindow.Show(GlobalFunc.FindWindow(this), ResourceUtils.FindResource("STR_TITLE_ALARM"),
                    ResourceUtils.FindResource("STR_INPUT_EMAIL_PLZ"),
                    true, true);
                return;
            }

            PaperBackupResultCode code = this.CheckBackupStatus(this.PaperType);
            if (code == PaperBackupResultCode.SUCCESS)
            {
                this.IsFirstRequest = false;
                this._backupFiles = this._paperService.GetBackupFileInfo(this.PaperType);
                if (this._backupFiles != null)
                {
                    // The first entry becomes the current backup, and the whole list stays in
                    // _backupFiles for DownloadClick.
                    this._backupFile = this._backupFiles[0];
                }
                this.BackupPage = BackupPage.Complete;
                this.BackupComplateTitle = string.Format(ResourceUtils.FindResource("STR_COMPLETE_BACKUP_FORMAT"), PaersePaperType(this.PaperType));

            }
            else if (code == PaperBackupResultCode.RUN || code == PaperBackupResultCode.STANDBY)
            {
                string errMessage = string.Format(ResourceUtils.FindResource("STR_BACKUP_CONFIRM"),
                    PaersePaperType(this.PaperType));

                // The dialog is built on the UI thread through the dispatcher. Confirming expires
                // the pending backup, waits for any running worker to stop, then starts a new one;
                // cancelling does nothing.
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    var confirmWindow = new ConfirmBoxWindow(true, ResourceUtils.FindResource("STR_TITLE_ALARM"), errMessage,
                        new RoutedEventHandler((o, a) =>
                        {
                            CheckAndDeleteBackup(this.PaperType);
                            this._backupDonloadWorker.CancelAsync();
                            while (this._backupDonloadWorker.IsBusy)
                            {
                                System.Windows.Forms.Application.DoEvents();
                            }

                            StartBackup();
                        }),
                        new RoutedEventHandler((o, a) =>
                        {
                            return;
                        }));
                    confirmWindow.Owner = GlobalFunc.FindWindow(this);
                    confirmWindow.Show();
                }, DispatcherPriority.Normal);
            }
            else
            {
                CheckAndDeleteBackup(this.PaperType);
                StartBackup();
            }
        }

        /// <summary>
        /// Fills the summary shown on the Downloading page, then starts the worker. RunWorkerAsync
        /// throws InvalidOperationException while the worker is busy, and the confirm path waits
        /// for IsBusy to clear before calling here.
        /// </summary>
        private void StartBackup()
        {
            this.RequestTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            this.RequestTarget = PaersePaperType(this.PaperType);
            // The selected dates appear in the summary only when the period type is not All.
            if (this.BackupPeriodType == BackupPeriodType.All)
            {
                this.RequestPeriod = ResourceUtils.FindResource("STR_ALL");
            }
            else
            {
                this.RequestPeriod = this.StartDateTime.ToString("yyyy-MM-dd") + " ~ " + this.EndDateTime.ToString("yyyy-MM-dd");
            }

            this.BackupPage = BackupPage.Downloading;
            this._backupDonloadWorker.RunWorkerAsync();
        }
        /// <summary>
        /// Opens one download dialog per backup file, each centred vertically on the window. A
        /// single file gets the plain title and is centred horizontally. Several files get numbered
        /// titles and are laid out left to right, one dialog width apart. Example: with parent Left
        /// 100 and dialog Width 300, the first dialog goes at 100 - 300 - 20 + 300 = 80 and the
        /// second at 380.
        /// </summary>
        private void DownloadClick()
        {
            string title = "";
            var parent = GlobalFunc.FindWindow(this);

            if (this._backupFiles != null)
            {
                int index = this._backupFiles.Count;
                int count = 1;
                foreach (var backupFile in this._backupFiles)
                {
                    if (index == 1)
                    {
                        title = ResourceUtils.FindResource("STR_DOWNLOAD_FILE");
                    }
                    else
                    {
                        // count++ numbers the title and also advances the position used below,
                        // which is why the position uses count - 1.
                        title = string.Format(ResourceUtils.FindResource("STR_DOWNLOAD_FILES"), count++);
                    }
                    var dialog = new OpenOrDownloadDialogV2(
                        new OpenOrDownloadDialogConfig(
                            backupFile.StoreFileName,
                            backupFile.FileSize,
                            title),
                        backupFile);

                    if (index == 1)
                    {
                        dialog.Left = parent.Left + (parent.Width - dialog.Width) / 2;
                    }
                    else
                    {
                        dialog.Left = parent.Left - dialog.Width - 20 + (count - 1) * dialog.Width;
                    }
                    dialog.Top = parent.Top + (parent.Height - dialog.Height) / 2;
                    dialog.Show();
                }
            }
        }

        /// <summary>
        /// Turns the type into its display text. An unlisted value gives an empty string.
        /// </summary>
        private string PaersePaperType(PaperType paperType)
        {
            switch (paperType)
            {
                case PaperType.All:
                    return ResourceUtils.FindResource("STR_ALL_PAPER");
                case PaperType.Receive:
                    return ResourceUtils.FindResource("STR_RECEIVE_PAPER");
                case PaperType.Send:
                    return ResourceUtils.FindResource("STR_SEND_PAPER");
                default:
                    return "";
            }
        }

        /// <summary>
        /// Runs on a pool thread and sets e.Cancel only if cancellation was requested before it
        /// started. It reads the view model's properties, blocks on RequestBackup without using its
        /// result, then fetches the file list and keeps the first entry. A null list clears
        /// _backupFile. An exception thrown here reaches BackupDownloadCompleted as e.Error.
        /// </summary>
        private void BackupDownloadDowork(object sender, DoWorkEventArgs e)
        {
            if (this._backupDonloadWorker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }

            var result = this._paperService.RequestBackup(
                this.EmailId, this.EmailDomain, this.PaperType, 
                this.IsModifyBasicInfo, 
                this.BackupPeriodType, 
                this.StartDateTime.ToString("yyyy-MM-dd"), this.EndDateTime.ToString("yyyy-MM-dd")
                ).Result;
            
            this._backupFiles = this._paperService.GetBackupFileInfo(this.PaperType);
            if (this._backupFiles == null)
            {
                this._backupFile = null;
                return;
            }

            this._backupFile = this._backupFiles[0];
        }

        private void BackupDownloadProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Any progress report shows the Downloading page.
            this.BackupPage = BackupPage.Downloading;
        }

        /// <summary>
        /// An error is logged and returns to Setting. With no file the page stays on Downloading.
        /// Otherwise Complete is shown with a title naming the paper type. A cancelled run arrives
        /// with no error and goes through the same file check.
        /// </summary>
        private void BackupDownloadCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                Logger.Error("Backup request failed: " + e.Error.Message);
                this.BackupPage = BackupPage.Setting;
                return;
            }
            if (this._backupFile == null)
            {
                this.BackupPage = BackupPage.Downloading;
                return;
            }

            this.BackupPage = BackupPage.Complete;
            this.BackupComplateTitle = string.Format(ResourceUtils.FindResource("STR_COMPLETE_BACKUP_FORMAT"), PaersePaperType(this.PaperType));
        }

        private void btnRun_Click(object sender, EventArgs e)
        {
            // Starts the worker directly, without filling the request summary that StartBackup
            // fills.
            this._backupDonloadWorker.RunWorkerAsync();
        }
    }
}

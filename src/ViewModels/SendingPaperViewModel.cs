/*
 * Backs a window for composing and sending a paper. It holds the title, content, receivers and
 * attachments, and enables Send only when there is a title, at least one receiver and no upload
 * running. Files reported through FileCollectedCommand are uploaded by a BackgroundWorker, which
 * first obtains an upload serial and records each file's attach number by file name, so a later
 * removal can cancel that attachment. SendPaperCommand sends the title, content, serial and the
 * receivers expanded from selected users and groups, then closes the window and adds the sent
 * paper to an open paper list. An unsent draft can be parked on the main window and released again
 * by matching GUID.
 */
using Messenger.Commands;
using Messenger.Commons;
using Messenger.Commons.Enums;
using Messenger.Commons.Utils;
using Messenger.Models;
using Messenger.Networks;
using Messenger.Views;

using Newtonsoft.Json.Linq;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Messenger.ViewModels
{
    public class SendingPaperViewModel : ViewModelBase
    {
        /// <summary>
        /// Each view model creates its own PaperService instance.
        /// </summary>
        private IPaperService PaperService = new PaperService();
        
        private string _sendTitle;
        private string _sendContent;
        /// <summary>
        /// Server serial that groups this draft's uploads. It comes from the constructor or is
        /// requested on the first upload, and it is passed with the send so the uploaded files
        /// belong to the paper.
        /// </summary>
        private string _uploadSerial;
        private string _readPaperRef;
        private bool _isSendButtonEnabled;
        private bool _isUploadPopupOpen;
        private bool _isContentFocused;
        private bool _isTitleFocused;
        private bool _isReceiverFocused;
        private SendingPaperFocusElement _focusedElement;

        private BackgroundWorker _attachFileUploadWorker;
        /// <summary>
        /// True until the worker finishes a batch. While it is true and there is no serial, the
        /// worker requests a serial first.
        /// </summary>
        private bool fileCollectFirstTick = true;
        /// <summary>
        /// Maps a file name to the attach number the server returned for it, so deleting that file
        /// can cancel the upload. Because the key is the name, two files with the same name share
        /// one entry.
        /// </summary>
        private Dictionary<string, string> _fileAttachNumberByFileName = new Dictionary<string, string>();

        private PaperOrgInviteWindow _paperOrgInviteWindow;

        private ICommand _sendPaperCommand;
        private ICommand _showOrgCommand;
        private ICommand _dropEventCommand;
        private ICommand _fileCollectedCommand;
        private ICommand _cancelButtonClickCommand;
        private ICommand _itemCollectedCommand;
        private ICommand _closeCommand;
        private ICommand _closedCommand;
        private ICommand _locationChangedCommand;

        /// <summary>
        /// Default placement only; the constructor always replaces it.
        /// </summary>
        public WindowSettings WindowSettings { get; set; } = new WindowSettings("SendingPaper", 450f, 626f, 0, 0, false, true);


        /// <summary>
        /// Files already handed to the upload worker. FileCollected compares the view's list
        /// against this by FileName to find what was added or removed.
        /// </summary>
        private List<AttachedFile> attachingFiles = new List<AttachedFile>();

        public List<string> UserNames { get; } = new List<string>();

        public List<Member> Users { get; set; }

        /// <summary>
        /// Holds User and Group objects. GetReceivers expands the groups into user numbers.
        /// </summary>
        public ObservableCollection<object> SelectedItemList { get; set; } = new ObservableCollection<object>();

        public ObservableCollection<AttachedFile> AttachedFiles { get; set; }

        /// <summary>
        /// Identity used to match this draft against the one parked on the main window.
        /// </summary>
        public string GUID { get; }

        #region Commands

        public ICommand SendPaperCommand
        {
            // The command does nothing while Send is disabled. Clearing the flag before the
            // request also turns a second click during a send into a no-op.
            get => _sendPaperCommand ?? (_sendPaperCommand = new DelegateCommand(() => {
                if (IsSendButtonEnabled)
                {
                    try
                    {
                        // The window is released and closed only after the send succeeds. On a
                        // failure it stays open with its draft, and Send is enabled again.
                        IsSendButtonEnabled = false;
                        // The continuation runs on the synchronization context captured when the
                        // command runs, so it can touch windows and bound properties.
                        PaperService
                            .SendPaperAsync(SendTitle, SendContent, _uploadSerial, GetReceivers())
                            .ContinueWith(p => {
                                string sender_memo_user_content_no;
                                try
                                {
                                    // A failed request (p.Result rethrows it) and a reply without
                                    // result.sender_memo_user_content_no both end in the catch,
                                    // which shows an error and re-evaluates the Send button.
                                    JObject result = p.Result;
                                    sender_memo_user_content_no = result["result"]["sender_memo_user_content_no"].ToString();
                                }
                                catch (Exception ex)
                                {
                                    Logger.Error(ex);
                                    ConfirmBoxWindow.Show(GlobalFunc.FindWindow(this), ResourceUtils.FindResource("STR_ERROR_ALARM"),
                                        ResourceUtils.FindResource("STR_PAPER_SEND_ERROR"), true, false);
                                    CheckSendButtonEnabled();
                                    return;
                                }

                                ReleaseSendingPaperDataToMainWindow();
                                GlobalFunc.CloseWindow(this);

                                // Only the first open PaperViewModel is updated with the sent
                                // paper.
                                List<PaperViewModel> datacontexts = GlobalFunc.FindDataContextsOnWindows<PaperViewModel>();
                                if (datacontexts != null && datacontexts.Count > 0)
                                {
                                    PaperViewModel paperDataContext = datacontexts.First();
                                    // Fetches the sent paper by the number from the reply, so the
                                    // list shows the stored paper and not a local copy.
                                    PaperService.DetailPaperAsync(sender_memo_user_content_no).ContinueWith(detailTask => {
                                        if (detailTask.IsFaulted || detailTask.IsCanceled)
                                        {
                                            Logger.Error(detailTask.Exception);
                                            return;
                                        }
                                        Paper paper = detailTask.Result;
                                        // Only a list showing sent papers or all papers gets the
                                        // new entry, and each of the count and the list is changed
                                        // only when that view model allows it.
                                        if (paperDataContext.PaperType == PaperType.Send || paperDataContext.PaperType == PaperType.All)
                                        {
                                            if(paperDataContext.CanIncreaseAllPaperCount())
                                                paperDataContext.AllPaperCount++;

                                            if (paperDataContext.CanAddPaperToList()) {
                                                paperDataContext.AddPaperToList(paper);
                                            }
                                        }
                                    }, TaskScheduler.FromCurrentSynchronizationContext());

                                }

                            }, TaskScheduler.FromCurrentSynchronizationContext());
                    }
                    catch (Exception e)
                    {
                        // Reached only when starting the request throws synchronously; the check
                        // gives Send back if the form is still valid.
                        Logger.Error(e);
                        CheckSendButtonEnabled();
                    }
                }
            }));
        }
        #endregion

        #region Temp data for MainWindow
        /// <summary>
        /// Parks the draft only when HasContent finds something worth keeping. Attachments are
        /// dropped from the view and from the upload state.
        /// </summary>
        internal void SaveSendingPaperDataToMainWindow() {
            if (HasContent()) {
                AttachedFiles.Clear();

                _uploadSerial = null;
                // The restored draft asks for a new serial and uploads its files again.
                attachingFiles.Clear();
                _fileAttachNumberByFileName.Clear();
                fileCollectFirstTick = true;
                // The main window keeps this view model so the draft can be reopened later.
                MainWindow mainWindow = System.Windows.Application.Current.MainWindow as MainWindow;
                mainWindow.SaveLastSendingPaper(this);
            }
        }

        //쪽지 전송 가능 상태에 따라 임시 데이터 제어
        internal void ReleaseSendingPaperDataToMainWindow()
        {
            MainWindow mainWindow = System.Windows.Application.Current.MainWindow as MainWindow;
            // Releases only when the parked draft is this one. Closing another compose window
            // leaves a different window's draft in place.
            if (mainWindow.LastSendingPaperViewModel != null && mainWindow.LastSendingPaperViewModel.GUID == this.GUID)
            {
                mainWindow.ReleaseLastSendingPaper();
            }
        }
        #endregion


        /// <summary>
        /// True if the content or the title has non-whitespace text, or at least one receiver is
        /// selected. A title of "  " with no content and no receivers gives false.
        /// </summary>
        private bool HasContent()
        {
            return !string.IsNullOrWhiteSpace(SendContent) || !string.IsNullOrWhiteSpace(SendTitle) || (SelectedItemList != null && SelectedItemList.Count > 0);
        }

        public ICommand ShowOrgCommand
        {
            get => _showOrgCommand ?? (_showOrgCommand = new DelegateCommand(ShowOrgButtonClicked));
        }

        /// <summary>
        /// Keeps at most one PaperOrgInviteWindow: an open one is closed before a new one bound to
        /// this view model is shown.
        /// </summary>
        private void ShowOrgButtonClicked()
        {
            Window openPaperOrgInviteWindow = GlobalFunc.FindWindow<PaperOrgInviteWindow>();
            if (openPaperOrgInviteWindow != null)
            {
                openPaperOrgInviteWindow.Close();
                openPaperOrgInviteWindow = null;
            }

            _paperOrgInviteWindow = new PaperOrgInviteWindow(this);
            _paperOrgInviteWindow.Activate();
            _paperOrgInviteWindow.Show();
        }

        public ICommand DropEventCommand
        {
            get => _dropEventCommand ?? (_dropEventCommand = new ActionCommand<DragEventArgs>(Droped));
        }

        /// <summary>
        /// Only drops that carry a HashSet&lt;TreeViewItemViewModel&gt; are handled; any other
        /// payload is ignored.
        /// </summary>
        private void Droped(DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(HashSet<TreeViewItemViewModel>)))
            {
                HashSet<TreeViewItemViewModel> vms = e.Data.GetData(typeof(HashSet<TreeViewItemViewModel>)) as HashSet<TreeViewItemViewModel>;
                AddSelectedUsers(vms);
            }
        }

        public ICommand FileCollectedCommand
        {
            get => _fileCollectedCommand ?? (_fileCollectedCommand = new DelegateCommand<FileCollectedArg>(FileCollected));
        }

        /// <summary>
        /// arg.Files is the view's whole current list, and items are compared only by FileName.
        /// Example: with attachingFiles {a.txt} and an Added arg of {a.txt, b.txt}, only b.txt is
        /// new and uploaded. With attachingFiles {a.txt, b.txt} and a Deleted arg of {a.txt}, b.txt
        /// is removed.
        /// </summary>
        private void FileCollected(FileCollectedArg arg)
        {
            List<AttachedFile> newAttachingFiles = new List<AttachedFile>();
            List<AttachedFile> deletedAttachingFiles = new List<AttachedFile>();


            bool deleted = arg.FileCollectedArgType == FileCollectedArgType.Deleted;
            if (deleted)
            {
                foreach (AttachedFile f in attachingFiles)
                {
                    if (arg.Files.Exists(x => x.FileName == f.FileName) == false)
                    {
                        deletedAttachingFiles.Add(f);
                    }
                }

            }
            else
            {
                foreach (AttachedFile f in arg.Files)
                {
                    if (attachingFiles.Exists(x => x.FileName == f.FileName) == false)
                    {
                        newAttachingFiles.Add(f);
                    }
                }
            }

            if (!deleted)
            {
                foreach (AttachedFile f in newAttachingFiles)
                {
                    attachingFiles.Add(f);
                }
                // The worker must be idle here, because BackgroundWorker throws
                // InvalidOperationException when RunWorkerAsync is called while it is busy.
                _attachFileUploadWorker.RunWorkerAsync(newAttachingFiles);
                // Setting this flag makes the CheckSendButtonEnabled call at the end disable Send
                // until AttachFileUploadCompleted clears the flag.
                IsUploadPopupOpen = true;
            }
            else
            {
                List<string> deletedFileNames = new List<string>();
                foreach (AttachedFile f in deletedAttachingFiles)
                {
                    deletedFileNames.Add(f.FileName);
                    string attachNo = null;
                    // Only files whose upload returned an attach number are cancelled on the
                    // server. The cancel request is not awaited.
                    if (_fileAttachNumberByFileName.TryGetValue(f.FileName, out attachNo))
                    {
                        PaperService.CancelFileAttachAsync(_uploadSerial, attachNo, f.FileSize);
                        _fileAttachNumberByFileName.Remove(f.FileName);
                    }
                }

                // Removal by name runs after the first loop, so attachingFiles is not changed
                // while it is the source of deletedAttachingFiles.
                foreach (string name in deletedFileNames)
                {
                    AttachedFile af = attachingFiles.Find(x => x.FileName == name);
                    if (af != null)
                    {
                        attachingFiles.Remove(af);
                    }
                }
            }

            CheckSendButtonEnabled();
        }

        public ICommand CancelButtonClickCommand
        {
            // Same path as CloseCommand: release the parked draft if it is this one, then close.
            get => _cancelButtonClickCommand ?? (_cancelButtonClickCommand = new DelegateCommand(() => {
                ReleaseSendingPaperDataToMainWindow();
                GlobalFunc.CloseWindow(this);
            }));
        }

        public ICommand ItemCollectedCommand
        {
            get => _itemCollectedCommand ?? (_itemCollectedCommand = new DelegateCommand(CheckSendButtonEnabled));
        }

        /// <summary>
        /// Content is not required. Example: title "Hi", one receiver and no upload running give
        /// true; a whitespace title, an empty receiver list or an open upload popup gives false.
        /// </summary>
        private void CheckSendButtonEnabled()
        {
            IsSendButtonEnabled = !string.IsNullOrWhiteSpace(_sendTitle)
                                  && SelectedItemList.Count > 0
                                  && !IsUploadPopupOpen;
        }

        public ICommand CloseCommand
        {
            get => _closeCommand ?? (_closeCommand = new DelegateCommand(() => {
                ReleaseSendingPaperDataToMainWindow();
                GlobalFunc.CloseWindow(this);
            }));
        }

        public ICommand ClosedCommand
        {
            get => _closedCommand ?? (_closedCommand = new DelegateCommand(Closed));
        }

        /// <summary>
        /// Runs after the window has closed and takes the invite window with it, so the invite
        /// window is not left bound to this view model.
        /// </summary>
        private void Closed()
        {
            _paperOrgInviteWindow?.Close();
            GlobalFunc.CloseWindow(this);
        }

        public ICommand LocationChangedCommand
        {
            get => _locationChangedCommand ?? (_locationChangedCommand = new DelegateCommand(LocationChanged));
        }

        /// <summary>
        /// Saves the new position and closes the invite window, which would otherwise stay at its
        /// old place beside this window.
        /// </summary>
        private void LocationChanged()
        {
            this.WindowSettings.Save();
            var win = GlobalFunc.FindWindow<PaperOrgInviteWindow>();
            if (win != null)
                win.Close();
        }

        public bool IsSendButtonEnabled
        {
            get => _isSendButtonEnabled;
            set
            {
                _isSendButtonEnabled = value;
                OnPropertyChanged("IsSendButtonEnabled");
            }
        }

        public bool IsUploadPopupOpen
        {
            get => _isUploadPopupOpen;
            set
            {
                _isUploadPopupOpen = value;
                OnPropertyChanged("IsUploadPopupOpen");
            }
        }

        public bool IsReceiverFocused
        {
            get => _isReceiverFocused;
            set
            {
                _isReceiverFocused = value;
                OnPropertyChanged("IsReceiverFocused");
            }
        }

        public bool IsTitleFocused
        {
            get => _isTitleFocused;
            set
            {
                _isTitleFocused = value;
                OnPropertyChanged("IsTitleFocused");
            }
        }

        public bool IsContentFocused
        {
            get => _isContentFocused;
            set
            {
                _isContentFocused = value;
                OnPropertyChanged("IsContentFocused");
            }
        }

        public string SendContent
        {
            get => _sendContent;
            set
            {
                _sendContent = value;
                OnPropertyChanged("SendContent");
            }
        }

        /// <summary>
        /// Re-evaluates Send on every title change, so typing the first non-blank character can
        /// enable it.
        /// </summary>
        public string SendTitle
        {
            get => _sendTitle;
            set
            {
                _sendTitle = value;
                CheckSendButtonEnabled();
                OnPropertyChanged("SendTitle");
            }
        }

        public string ReadPaperNo
        {
            get => _readPaperRef;
            set
            {
                _readPaperRef = value;
                OnPropertyChanged("ReadPaperNo");
            }
        }

        public SendingPaperFocusElement FocusedElement
        {
            get => _focusedElement;
            set
            {
                _focusedElement = value;
                OnPropertyChanged("FocusedElement");
            }
        }

        /// <summary>
        /// receivers are user numbers and attachedFiles must not be null, because ToList throws on
        /// a null source. uploadSerial lets a restored draft keep its earlier serial.
        /// </summary>
        public SendingPaperViewModel(string[] receivers, string title, string contents, AttachedFile[] attachedFiles, string uploadSerial, SendingPaperFocusElement sendingPaperFocusElement, WindowSettings readPaperWindowSettings = null, string readPaperRef = "")
        {
            GUID = Guid.NewGuid().ToString();

            // Numbers with no matching user in Office.UserMap are skipped without notice.
            IEnumerable<User> users = Office.Instance().UserMap.Values;
            foreach (string receiverNo in receivers)
            {
                if(users.Any(x => x.No == receiverNo)) SelectedItemList.Add(users.First(x => x.No == receiverNo));
            }

            // Receivers are filled before the title is set, so the check that SendTitle triggers
            // already counts them.
            SendTitle = title;
            SendContent = contents;
            // These files are only displayed. attachingFiles stays empty, so nothing is uploaded
            // until FileCollectedCommand reports files.
            AttachedFiles = new ObservableCollection<AttachedFile>(attachedFiles.ToList());
            OnPropertyChanged("AttachedFiles");
            _uploadSerial = uploadSerial;
            _readPaperRef = readPaperRef;

            FocusedElement = sendingPaperFocusElement;

            // A reply opened from a read window with the focus on the content is placed relative
            // to that window's settings.
            if (readPaperWindowSettings != null && FocusedElement == SendingPaperFocusElement.Content)
            {
                WindowSettings = new WindowSettings("SendingPaper", readPaperWindowSettings, WindowSettingsDockLocation.Same, 450f, 626f, false);
            }
            else
            {
                // Counts the SendingPaper windows already open. When there are more than one, the
                // new window opens to the right so it does not sit exactly on top of another.
                int sendingPaperCount = 0;
                foreach (Window w in Application.Current.Windows)
                {
                    if (w is SendingPaper) sendingPaperCount++;
                }
                bool openRight = false;
                if (sendingPaperCount > 1) openRight = true;
                WindowSettings = new WindowSettings("SendingPaper", 450f, 626f, 0, 0, openRight, true);
            }
            WindowSettings.Save();

            // DoWork runs on a pool thread. RunWorkerCompleted returns to the context that called
            // RunWorkerAsync, which is the UI thread when FileCollected runs from the view.
            _attachFileUploadWorker = new BackgroundWorker();
            _attachFileUploadWorker.DoWork += AttachFileUploadDowork;
            _attachFileUploadWorker.ProgressChanged += AttachFileUploadProgressChanged;
            _attachFileUploadWorker.RunWorkerCompleted += AttachFileUploadCompleted;
            
            // Builds a flat list of DOMAIN organizations with their nested groups and users. When
            // Auth.Ishid is set, only the organization whose Id equals the selected group id is
            // included.
            Users = new List<Member>();
            Organization[] orgs = Office.Instance().Organizations.ToArray();
            foreach (Organization org in orgs)
            {
                if (Auth.Instance().Ishid)
                {
                    if (!string.IsNullOrWhiteSpace(org.Id) && org.Id.Equals(Office.Instance().SelectedGroupId()) && org.Type.Equals("DOMAIN"))
                    {
                        Add(org);
                    }
                }
                else
                {
                    if (org.Type == "DOMAIN")
                        Add(org);
                }
            }
        }

        private void SelectedItemList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if(e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach(object i in e.OldItems)
                {
                    SelectedItemList.Remove(i);
                }
            }
        }

        /// <summary>
        /// Blocks the worker thread on each request's Result, so the uploads run one after another.
        /// </summary>
        private void AttachFileUploadDowork(object sender, DoWorkEventArgs e)
        {
            List<AttachedFile> newAttachingFiles = e.Argument as List<AttachedFile>;
            
            // The serial is requested only for the first batch and only when none is known yet.
            if (fileCollectFirstTick && string.IsNullOrWhiteSpace(_uploadSerial))
            {
                string serialResultString = PaperService.GetSerialNumberForFileAsync().Result;
                JObject serialResultObject = JObject.Parse(serialResultString);
                string resultCode = serialResultObject["resultCode"].ToString();
                // A non-SUCCESS reply ends the batch with no upload and no error shown.
                // fileCollectFirstTick stays true, so the next batch asks for a serial again.
                if (resultCode != "SUCCESS")
                {
                    return;
                }

                _uploadSerial = serialResultObject["result"]["upload_serial"].ToString();
            }

            List<string> result = new List<string>();
            foreach (AttachedFile attachingFile in newAttachingFiles)
            {

                string response;
                if (attachingFile.IsLocalFile)
                {
                    Byte[] binary = null;
                    try
                    {
                        // The share flags let a file that another program holds open for writing
                        // or deletion still be read. The whole file is loaded into memory.
                        using (FileStream fs = new FileStream(attachingFile.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                        {
                            binary = new byte[fs.Length];
                            fs.Read(binary, 0, binary.Length);
                        }

                        if (binary == null)
                        {
                            continue;
                        }

                        string result2 = PaperService.RequestAttachFileAsync(binary, _uploadSerial, attachingFile.FileName).Result;
                        JObject o = JObject.Parse(result2);
                        string resultCode = o["resultCode"].ToString();
                        // A failed upload is logged and only that file is skipped; the rest of the
                        // batch continues.
                        if (resultCode != "SUCCESS")
                        {
                            Logger.Error(o["message"].ToString());
                            continue;
                        }
                        response = o["result"]["attach_no"].ToString();
                    }
                    catch (Exception e2)
                    {
                        Logger.Error(e2);
                        continue;
                    }
                }
                else
                {
                    // A file that is not local already has an attach number, which is reused
                    // without uploading.
                    response = attachingFile.AttachNumber;
                }

                result.Add(response);
                // Records the attach number under the file name, replacing any earlier entry for
                // that name.
                _fileAttachNumberByFileName[attachingFile.FileName] = response;
            }
            fileCollectFirstTick = false;
        }

        /// <summary>
        /// e.Error is set only when an exception escapes DoWork, such as a failed serial request or
        /// a failed parse. Per-file failures are caught inside DoWork and produce no message here.
        /// </summary>
        private void AttachFileUploadCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            IsUploadPopupOpen = false;

            if (e.Error != null)
            {
                Logger.Error(e.Error);
                ConfirmBoxWindow.Show(GlobalFunc.FindWindow(this), ResourceUtils.FindResource("STR_ERROR_ALARM"),
                    ResourceUtils.FindResource("STR_UPLOAD_FILETRANS_ERROR"), true, false);
            }

            CheckSendButtonEnabled();
        }

        private void AttachFileUploadProgressChanged(object sender, ProgressChangedEventArgs e)
        {

        }

        /// <summary>
        /// Adds each dragged or picked UserViewModel's user that is not already selected, keeping
        /// the current order. Group view models are ignored. A null argument only re-evaluates
        /// Send.
        /// </summary>
        public void AddSelectedUsers(HashSet<TreeViewItemViewModel> data)
        {
            if (data != null)
            {
                List<object> beforeItems = SelectedItemList.ToList<object>();
                List<Group> groups = new List<Group>();
                foreach (var dataVM in data)
                {
                    UserViewModel uvm = dataVM as UserViewModel;

                    if (uvm != null)
                    {
                        // In this mode a user is accepted only when the root of its parent group
                        // has the selected group id.
                        if (Auth.Instance().Ishid)
                        {
                            GroupViewModel groupViewModel = uvm.Parent as GroupViewModel;
                            GroupViewModel gvm = groupViewModel.IsRoot ? groupViewModel : groupViewModel.Root as GroupViewModel;

                            if (gvm != null && !string.IsNullOrWhiteSpace(gvm.Id) && gvm.Id.Equals(Office.Instance().SelectedGroupId()))
                            {
                                User user = uvm.Member as User;
                                bool flag = false;
                                foreach (Group group in groups)
                                {
                                    if (group.Members.Contains((Member)user))
                                    {
                                        flag = true;
                                    }
                                }
                                if (!beforeItems.Contains(user) && !flag)
                                {
                                    beforeItems.Add(user);
                                }
                            }
                        }
                        else
                        {
                            User user = uvm.Member as User;
                            bool flag = false;
                            foreach (Group group in groups)
                            {
                                if (group.Members.Contains((Member)user))
                                {
                                    flag = true;
                                }
                            }
                            if (!beforeItems.Contains(user) && !flag)
                            {
                                beforeItems.Add(user);
                            }
                        }
                    }
                }

                // The list is replaced with a new collection, so the handler is attached to it and
                // the property change is raised, letting bindings switch to the new instance.
                SelectedItemList.Clear();
                SelectedItemList = new ObservableCollection<object>(beforeItems);
                SelectedItemList.CollectionChanged += SelectedItemList_CollectionChanged;
                OnPropertyChanged("SelectedItemList");
            }
            CheckSendButtonEnabled();
        }

        /// <summary>
        /// Collects a group and every nested subgroup into groups, depth first.
        /// </summary>
        private void Add(Group group, List<Group> groups)
        {
            groups.Add(group);
            foreach (Member member in group.Members)
            {
                Group group2 = member as Group;
                if (group2 != null)
                {
                    Add(group2, groups);
                }
            }
        }

        /// <summary>
        /// Adds the group itself, its direct users, and then each subgroup in the same way, so
        /// Users lists groups and users in depth-first order.
        /// </summary>
        private void Add(Group group)
        {
            Users.Add(group);
            foreach (Member member in group.Members)
            {
                if (member is User)
                {
                    Users.Add(member);
                }
                Group group2 = member as Group;
                if (group2 != null)
                {
                    Add(group2);
                }
            }
        }

        /// <summary>
        /// Expands every selected group recursively into user numbers and removes repeats. Example:
        /// user A selected directly and also inside a selected group G gives a single "A". Returns
        /// null only when SelectedItemList is null.
        /// </summary>
        private string[] GetReceivers()
        {
            if (SelectedItemList == null)
            {
                return null;
            }

            List<string> receivers = new List<string>();
            foreach (object o in SelectedItemList)
            {
                Group g = o as Group;
                if (g != null)
                {
                    AddMembers(g, receivers);
                }
                else
                {
                    User u = o as User;
                    if (u != null && u != null)
                    {
                        receivers.Add(u.No);
                    }
                }
            }

            return receivers.Distinct().ToArray();
        }

        /// <summary>
        /// Walks nested groups depth first and appends every user number found, including repeats,
        /// which GetReceivers removes afterwards.
        /// </summary>
        private void AddMembers(Group group, List<string> receivers)
        {
            foreach (Member item in group.Members)
            {
                User user = item as User;
                if (user != null)
                {
                    receivers.Add(user.No);
                }
                Group group2 = item as Group;
                if (group2 != null)
                {
                    AddMembers(group2, receivers);
                }
            }
        }
    }
}

/*
 * Backs the window that shows one received or sent message (a Paper) and carries out what that
 * window can do with it: print, flag as important, reply, reply to all, forward, mark as read,
 * delete, and open or download attachments. Each command is created lazily and reads the Paper
 * given to the constructor. When the message list's view model is supplied, it is updated after
 * flag and delete actions. Reply and reply-all first check the main window for an unsent draft
 * tied to this message and offer to restore it. Window placement is saved through WindowSettings
 * on load, move and close.
 */
using System.Printing;
using Messenger.Commands;
using Messenger.Commons;
using Messenger.Models;
using Messenger.Resources.Control;
using Messenger.Views;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Windows.Xps.Serialization;
using Messenger.Commons.Utils;

namespace Messenger.ViewModels
{
    public class ReadPaperViewModel : ViewModelBase
    {
        /// <summary>
        /// The message on display; set only by the constructor or Load, and dereferenced by nearly
        /// every property and command.
        /// </summary>
        private Paper _paper;
        /// <summary>
        /// The message list's view model, which may be null; flag and delete results are pushed
        /// into it only when it is present.
        /// </summary>
        private PaperViewModel _paperWindowViewmodel;
        private bool _isDataLoadingPopupOpen;

        public bool IsRead => _paper.IsRead;
        public string PaperNo => _paper.No;
        public DateTime SendDateTime => _paper.SendDateTime;
        public string Receivers => _paper.ReceiverName;
        public string Sender => _paper.SenderName;
        public string Subject => _paper.Subject;
        public string Content => _paper.Content;
        
        /// <summary>
        /// Number of comma-separated names in Receivers, worked out once in the constructor and
        /// shown in the printout.
        /// </summary>
        public int ReceiverCount { get; set; }

        /// <summary>
        /// Writes through to the Paper itself, so the change is visible to anything else holding
        /// the same Paper object.
        /// </summary>
        public bool IsImportant
        {
            get
            {
                return _paper.IsImportant;
            }
            set
            {
                _paper.IsImportant = value;
                OnPropertyChanged("IsImportant");
            }
        }
        
        public bool IsDataLoadingPopupOpen
        {
            get
            {
                return _isDataLoadingPopupOpen;
            }
            set
            {
                _isDataLoadingPopupOpen = value;
                OnPropertyChanged("IsDataLoadingPopupOpen");
            }
        }

        public ObservableCollection<AttachedFile> AttachFiles { get; private set; }
        public bool HasAttachFile => AttachFiles != null && AttachFiles.Count > 0;
        public WindowSettings WindowSettings { get; set; }

        /// <summary>
        /// One service instance per window; its delete, flag and read calls are started without
        /// waiting for them to finish.
        /// </summary>
        private IPaperService PaperService = new PaperService();
        /// <summary>
        /// Text used as a separator line between the blocks of the printed page.
        /// </summary>
        private readonly string HorizontalLine = "─────────────────────────────────────────────────────────";
        /// <summary>
        /// Every command below follows the same lazy pattern: it is built on first access and the
        /// same instance is returned after that.
        /// </summary>
        public ICommand _printPaperCommand;
        public ICommand PrintPaperCommand
        {
            get
            {
                return _printPaperCommand ?? (_printPaperCommand = new DelegateCommand(OnPrintButtonClicked));
            }
        }

        private void OnPrintButtonClicked()
        {
            DoThePrint(CreateFlowDocument());
        }

        /// <summary>
        /// Asks for a printer through the standard print dialog; if the dialog yields no writer or
        /// no printable area, nothing is printed.
        /// </summary>
        private void DoThePrint(FlowDocument document)
        {
            PrintDocumentImageableArea area = null;
            XpsDocumentWriter writer = PrintQueue.CreateXpsDocumentWriter(ref area);
            if (writer != null && area != null)
            {
                IDocumentPaginatorSource documentPaginatorSource = document as IDocumentPaginatorSource;
                // The FlowDocument's own paginator is wrapped, and the page size is then set to
                // the full media size chosen in the dialog.
                DocumentPaginator paginator = new DocumentPaginatorWrapper(documentPaginatorSource.DocumentPaginator, documentPaginatorSource.DocumentPaginator.PageSize, new Size(0, 0));
                paginator.PageSize = new Size(area.MediaSizeWidth, area.MediaSizeHeight);
                Thickness t = new Thickness(72);  // copy shrinkage
                // Each margin is the larger of the printer's unprintable edge and 72
                // device-independent units (three quarters of an inch). For example, on a page 816
                // wide whose printable area starts at 20 and spans 776, the left edge is 20 and
                // the right edge is 816 - 796 = 20, so both margins become 72.
                document.PagePadding = new Thickness(
                    Math.Max(area.OriginWidth, t.Left),
                    Math.Max(area.OriginHeight, t.Top),
                    Math.Max(area.MediaSizeWidth - (area.OriginWidth + area.ExtentWidth), t.Right),
                    Math.Max(area.MediaSizeHeight - (area.OriginHeight + area.ExtentHeight), t.Bottom));

                // An infinite column width keeps the text in one column that spans the page;
                // without it, a FlowDocument can split the text into several narrow columns.
                document.ColumnWidth = double.PositiveInfinity;
                // Print the document.
                writer.Write(paginator);
            }
        }
        
        /// <summary>
        /// Builds the printed page from top to bottom: rule, bold subject, sender and send time,
        /// rule, receivers with their total count, rule, body, an optional attachment block, and a
        /// closing rule.
        /// </summary>
        private FlowDocument CreateFlowDocument()
        {
            // Every text block passes through this helper, so all printed text shares the resource
            // font and uses a slashed zero.
            Paragraph CreateParagraph(string text, double fontSize, FontWeight fontWeight)
            {
                var paragraph = new Paragraph();
                var span = new Span(new Run(text));

                span.FontFamily = ResourceUtils.FindResource<FontFamily>("MALGUN");
                span.FontSize = fontSize;
                span.FontWeight = fontWeight;
                span.Typography.SlashedZero = true;
                paragraph.Inlines.Add(span);
                return paragraph;
            }
            var flowDocument = new FlowDocument();
            var section = new Section();
            var subjectParagraph = CreateParagraph(this.Subject, 16, FontWeights.Bold);
            var senderParagraph = CreateParagraph(this.Sender + "     " + this.SendDateTime.ToString("yyyy-MM-dd HH:mm"), 12, FontWeights.Normal);
            string receiveMsgFormat = $" {this.Receivers} ({ResourceUtils.FindResource("STR_TOTAL_OF")} {this.ReceiverCount} {ResourceUtils.FindResource("STR_PEOPLE")})";
            var receiversParagraph = CreateParagraph(receiveMsgFormat, 12, FontWeights.Normal);
            var contentParagraph = CreateParagraph(this.Content, 12, FontWeights.Normal);

            section.Blocks.Add(new Paragraph(new Run(HorizontalLine)));
            section.Blocks.Add(subjectParagraph);
            section.Blocks.Add(senderParagraph);
            section.Blocks.Add(new Paragraph(new Run(HorizontalLine)));
            section.Blocks.Add(receiversParagraph);
            section.Blocks.Add(new Paragraph(new Run(HorizontalLine)));
            section.Blocks.Add(contentParagraph);
            if (this.AttachFiles != null && this.AttachFiles.Count() > 0)
            {
                // The attachment title shows how many files there are, and the names below it are
                // joined by CRLF with no break after the last one; three files a, b and c give
                // "a\r\nb\r\nc".
                string attachedFileTitle = $"{ResourceUtils.FindResource("STR_ATTACHED_FILE")} ( {this.AttachFiles.Count().ToString()} )";
                var attachedFileTitleParagraph = CreateParagraph(attachedFileTitle, 14, FontWeights.Bold);
                section.Blocks.Add(new Paragraph(new Run(HorizontalLine)));
                section.Blocks.Add(attachedFileTitleParagraph);
                StringBuilder attachedFileNames = new StringBuilder();
                int currentCnt = 0;
                int totalCnt = this.AttachFiles.Count();
                foreach (var attachFile in this.AttachFiles)
                {
                    currentCnt++;
                    if (currentCnt == totalCnt)
                        attachedFileNames.Append($"{ attachFile.FileName }");
                    else
                        attachedFileNames.Append($"{ attachFile.FileName }\r\n");
                }
                var attachedFilesParagraph = CreateParagraph(attachedFileNames.ToString(), 12, FontWeights.Normal);
                section.Blocks.Add(attachedFilesParagraph);
            }
            section.Blocks.Add(new Paragraph(new Run(HorizontalLine)));
            flowDocument.Blocks.Add(section);

            return flowDocument;
        }

        public ICommand _stampImportantPaperCommand;
        public ICommand StampImportantPaperCommand
        {
            get
            {
                return _stampImportantPaperCommand ?? (_stampImportantPaperCommand = new DelegateCommand(() =>
                {
                    // The new flag is worked out before the local toggle, so a message that is
                    // currently important sends "N" and one that is not sends "Y"; swapping the
                    // two lines would send the old value.
                    PaperService.StampImportantPaperAsync(_paper.No, _paper.IsImportant ? "N" : "Y");
                    IsImportant = !IsImportant;
                    if(_paperWindowViewmodel != null)
                    {
                        // The list row is updated so both windows show the same mark, while the
                        // list still shows this paper (another page may be showing by now).
                        var targetPaper = _paperWindowViewmodel.Papers.FirstOrDefault(x => x.No == _paper.No);
                        if (targetPaper != null)
                            targetPaper.IsImportant = IsImportant;
                    }
                    OnPropertyChanged("IsImportant");
                }));
            }
        }

        private bool _confirmboxWindowOpend = false;

        public ICommand _replyButtonClickCommand;
        public ICommand ReplyButtonClickCommand
        {
            get
            {
                return _replyButtonClickCommand ?? (_replyButtonClickCommand = new DelegateCommand(() =>
                {
                    // While a restore-draft dialog from reply or reply-all is open, further clicks
                    // are ignored; ConfirmboxWindow_Closed clears the flag again.
                    if (_confirmboxWindowOpend)
                        return;

                    var mainWindow = Application.Current.MainWindow as MainWindow;
                    // A draft counts only if the main window's last unsent draft was started from
                    // this same message number; otherwise a new reply opens at once.
                    if (mainWindow.LastSendingPaperViewModel != null &&
                    (mainWindow.LastSendingPaperViewModel.ReadPaperNo == this.PaperNo))
                    {
                        // The first handler reopens the saved draft as it stood. The second drops
                        // the draft and opens a new reply addressed only to the sender. Either way
                        // this window closes.
                        var confirmboxWindow = new ConfirmBoxWindow(true, ResourceUtils.FindResource("STR_TITLE_ALARM"), ResourceUtils.FindResource("STR_PAPER_RESTORE_MESSAGE"),
                            delegate (object c, RoutedEventArgs arg)
                            {
                                // 작성 중이던 쪽지 열기
                                var restoredSendingPaper = new SendingPaper(mainWindow.LastSendingPaperViewModel);
                                restoredSendingPaper.Show();

                                GlobalFunc.CloseWindow(this);
                            },
                            delegate (object c, RoutedEventArgs arg)
                            {  // 작성 중이던 쪽지 스택을 클리어시킨다.
                                mainWindow.ReleaseLastSendingPaper();

                                var sendingPaper = new SendingPaper(new string[] { _paper.SenderNo }, MakeSendTitle(), MakeReplyMessage(), WindowSettings, _paper.No);
                                sendingPaper.Show();

                                GlobalFunc.CloseWindow(this);
                            }
                        );
                        confirmboxWindow.Topmost = false;
                        // Subscribing to Closed is what resets the open-dialog flag, so a later
                        // click works again after the box is dismissed.
                        confirmboxWindow.Closed += ConfirmboxWindow_Closed;
                        confirmboxWindow.Owner = GlobalFunc.FindWindow(this);
                        confirmboxWindow.ShowInTaskbar = false;
                        confirmboxWindow.Show();
                        _confirmboxWindowOpend = true;
                    }
                    else
                    {
                        var sendingPaper = new SendingPaper(new string[] { _paper.SenderNo }, MakeSendTitle(), MakeReplyMessage(), WindowSettings, _paper.No);
                        sendingPaper.Show();

                        GlobalFunc.CloseWindow(this);
                    }
                }));
            }
        }

        /// <summary>
        /// Shared by reply and reply-all to reset the flag set when their confirmation box was
        /// shown.
        /// </summary>
        private void ConfirmboxWindow_Closed(object sender, EventArgs e)
        { 
            _confirmboxWindowOpend = false;
        }

        public ICommand _replyAllButtonClickCommand;
        public ICommand ReplyAllButtonClickCommand
        {
            get
            {
                return _replyAllButtonClickCommand ?? (_replyAllButtonClickCommand = new DelegateCommand(() =>
                {
                    if (_confirmboxWindowOpend)
                        return;

                    var mainWindow = Application.Current.MainWindow as MainWindow;
                    if (mainWindow.LastSendingPaperViewModel != null &&
                    (mainWindow.LastSendingPaperViewModel.ReadPaperNo == this.PaperNo))
                    {
                        var confirmboxWindow = new ConfirmBoxWindow(true, ResourceUtils.FindResource("STR_TITLE_ALARM"), ResourceUtils.FindResource("STR_PAPER_RESTORE_MESSAGE"),
                            delegate (object c, RoutedEventArgs arg)
                            {
                                // 작성 중이던 쪽지 열기
                                var restoredSendingPaper = new SendingPaper(mainWindow.LastSendingPaperViewModel);
                                restoredSendingPaper.Show();

                                GlobalFunc.CloseWindow(this);
                            },
                            delegate (object c, RoutedEventArgs arg)
                            {  // 작성 중이던 쪽지 스택을 클리어시킨다.
                                mainWindow.ReleaseLastSendingPaper();

                                // Recipients are the stored receiver numbers, with spaces removed
                                // and split on commas, plus the sender, minus this user, with
                                // duplicates removed and first-seen order kept. For example, "12,
                                // 34, 56" with sender 78 and user 34 gives 12, 56, 78.
                                string memberNos = _paper.ReceiverNo;
                                memberNos = memberNos.Replace(" ", "");
                                var receiverList = new List<string>();
                                receiverList.AddRange(memberNos.Split(','));
                                receiverList.Add(_paper.SenderNo);

                                string myMemberNo = Office.Instance().GetMyNo();
                                List<string> replyReceiverList = new List<string>();
                                foreach (var receiver in receiverList) 
                                {
                                    // 답장시에는 자기자신을 제외한다
                                    if(receiver != myMemberNo)
                                        replyReceiverList.Add(receiver);
                                }

                                // 중복 데이타 제거
                                replyReceiverList = replyReceiverList.Distinct().ToList();

                                var sendingPaper = new SendingPaper(replyReceiverList.ToArray(), MakeSendTitle(), MakeReplyMessage(), WindowSettings, _paper.No);
                                sendingPaper.Show();

                                GlobalFunc.CloseWindow(this);
                            }
                        );
                        confirmboxWindow.Topmost = false;
                        confirmboxWindow.Closed += ConfirmboxWindow_Closed;
                        confirmboxWindow.Owner = GlobalFunc.FindWindow(this);
                        confirmboxWindow.ShowInTaskbar = false;
                        confirmboxWindow.Show();
                        _confirmboxWindowOpend = true;
                    }
                    else
                    {
                        // Same recipient list as in the dialog branch above, built when there is
                        // no matching draft to ask about.
                        string memberNos = _paper.ReceiverNo;
                        memberNos = memberNos.Replace(" ", "");
                        var receiverList = new List<string>();
                        receiverList.AddRange(memberNos.Split(','));
                        receiverList.Add(_paper.SenderNo);

                        string myMemberNo = Office.Instance().GetMyNo();
                        List<string> replyReceiverList = new List<string>();
                        foreach (var receiver in receiverList)
                        {
                            // 답장시에는 자기자신을 제외한다
                            if (receiver != myMemberNo)
                                replyReceiverList.Add(receiver);
                        }

                        // 중복 데이타 제거
                        replyReceiverList = replyReceiverList.Distinct().ToList();

                        var sendingPaper = new SendingPaper(replyReceiverList.ToArray(), MakeSendTitle(), MakeReplyMessage(), WindowSettings, _paper.No);
                        sendingPaper.Show();

                        GlobalFunc.CloseWindow(this);
                    }
                }));
            }
        }

        public ICommand _confirmButtonClickCommand;
        public ICommand ConfirmButtonClickCommand
        {
            get
            {
                return _confirmButtonClickCommand ?? (_confirmButtonClickCommand = new DelegateCommand(() =>
                {
                    // Marks the message as read using MuNo rather than No, then closes the window
                    // without waiting for the request.
                    this.PaperService.ReadPapersAsync(new string[] { _paper.MuNo });
                    GlobalFunc.CloseWindow(this);
                }));
            }
        }

        public ICommand _deletePaperCommand;
        public ICommand DeletePaperCommand
        {
            get { return _deletePaperCommand ?? (_deletePaperCommand = new DelegateCommand(DeleteButtonClicked)); }
        }

        /// <summary>
        /// The confirmation box is created through the dispatcher, so it is built on the UI thread
        /// even if this runs from another thread. Choosing no does nothing.
        /// </summary>
        private void DeleteButtonClicked()
        {
            string errMessage = ResourceUtils.FindResource("STR_CONFIRM_DELETE_PAPER");
            DispatcherHelper.CheckBeginInvokeOnUI(new Action(() =>
            {
                ConfirmBoxWindow confirmboxWindow = new ConfirmBoxWindow(true, ResourceUtils.FindResource("STR_TITLE_ALARM"), errMessage,
                    delegate (object c, RoutedEventArgs arg)
                    {
                        // The delete request is started but not awaited, so the list reload that
                        // follows may still show the message.
                        this.PaperService.DeletePapersAsync(new string[] { _paper.No });

                        if (_paperWindowViewmodel != null)
                        {
                            _paperWindowViewmodel.ReloadCurrentPage();
                        }
                        // 닫기
                        GlobalFunc.CloseWindow(this);
                    },
                    delegate (object c, RoutedEventArgs arg)
                    {
                    }
                    );
                confirmboxWindow.Owner = GlobalFunc.FindWindow(this);
                confirmboxWindow.Show();
            }), System.Windows.Threading.DispatcherPriority.Normal);
        }

        public ICommand _fileSelectedCommand;
        public ICommand FileSelectedCommand
        {
            get { return _fileSelectedCommand ?? (_fileSelectedCommand = new DelegateCommand<object>(FileSelected)); }
        }

        /// <summary>
        /// A collection argument means downloading all attachments as one zip, named from today's
        /// date and a random number, with a size equal to the sum of the file sizes (sizes that
        /// fail to parse count as 0). A single AttachedFile downloads that file by its number. Any
        /// other argument still opens the dialog, with an empty name and size.
        /// </summary>
        private void FileSelected(object obj)
        {
            var fileName = "";
            var attachedFileDownEventArgs = new AttachFiledownEventArgs("");
            var fileSize = "";
            attachedFileDownEventArgs.McNo = _paper.McNo;
            if (obj is IEnumerable<AttachedFile>)
            {
                fileName = "zenvoza_" + DateTime.Today.Date.ToString("yyyyMMdd") + "_" + GlobalFunc.Random(0, 10000) + ".zip";
                attachedFileDownEventArgs.IsZip = true;

                long fileAllSize = 0;
                var attachedFiles = (IEnumerable<AttachedFile>)obj;
                foreach (var attachedFile in attachedFiles)
                {
                    fileAllSize += attachedFile.FileSize;
                }
                fileSize = StringUtils.GetFileSize(fileAllSize);

            }
            else
            {
                var attachedFile = obj as AttachedFile;
                if (attachedFile != null)
                {
                    fileName = attachedFile.FileName;
                    attachedFileDownEventArgs.FileNo = attachedFile.No;
                    fileSize = StringUtils.GetFileSize(attachedFile.FileSize);
                }
            }
            var attachedFileConfig = new OpenOrDownloadDialogConfig()
            {
                Caption = "열기 혹은 다운로드",
                FileName = fileName,
                FileSize = fileSize
            };
            var attachedFileDialog = new OpenOrDownloadDialog(attachedFileConfig, attachedFileDownEventArgs);
            var window = GlobalFunc.FindWindow(this);
            attachedFileDialog.Topmost = false;
            // Centres the dialog over this window; a window at Left 100 and 600 wide, with a
            // dialog 400 wide, puts the dialog at 100 + 100 = 200.
            attachedFileDialog.Left = window.Left + (window.Width - attachedFileDialog.Width) / 2;
            attachedFileDialog.Top = window.Top + (window.Height - attachedFileDialog.Height) / 2;

            attachedFileDialog.Show();
        }

        public ICommand _closeCommand;
        public ICommand CloseCommand
        {
            get { return _closeCommand ?? (_closeCommand = new DelegateCommand(() =>
            {
                GlobalFunc.CloseWindow(this);
            })); }
        }

        public ICommand _tossButtonClickCommand;
        public ICommand TossButtonClickCommand
        {
            get
            {
                return _tossButtonClickCommand ?? (_tossButtonClickCommand = new DelegateCommand(() =>
                {
                    // A message without files opens the forward window at once, with no receivers,
                    // no attachments and no upload serial, and focus on the receiver field.
                    if (_paper.FileList == null || _paper.FileList.Count == 0)
                    {
                        SendingPaper sendingPaperWindow = null;
                        sendingPaperWindow = new SendingPaper(new string[] { }, MakeTossTitle(), MakeReplyMessage(), AttachedFile.EmptyArray, "", SendingPaperFocusElement.Receiver, WindowSettings, _paper.No);
                        if (sendingPaperWindow != null)
                            sendingPaperWindow.Show();
                    }
                    else
                    {
                        // With files, a serial number is requested first. The continuation runs on
                        // the UI synchronization context because it creates a window, and reading
                        // Result rethrows if the request failed.
                        PaperService.GetSerialNumberForTossAsync(_paper.McNo)
                            .ContinueWith((uploadTask) =>
                            {
                                var uploadInfo = uploadTask.Result;
                                SendingPaper sendingPaperWindow = null;
                                sendingPaperWindow = new SendingPaper(new string[] { }, MakeTossTitle(), MakeReplyMessage(), uploadInfo.AttachFiles, uploadInfo.UploadSerial, SendingPaperFocusElement.Receiver, WindowSettings, _paper.No);
                                if (sendingPaperWindow != null)
                                    sendingPaperWindow.Show();
                            }, TaskScheduler.FromCurrentSynchronizationContext());
                    }

                    // Runs right after the request is started, so this window closes before the
                    // forward window with attachments appears.
                    GlobalFunc.CloseWindow(this);
                }));
            }
        }

        public ICommand _closedCommand;
        public ICommand ClosedCommand
        {
            get
            {
                return _closedCommand ?? (_closedCommand = new DelegateCommand(() =>
                {
                    // Listeners hear about the close before the window settings are saved.
                    Closed?.Invoke(this, new EventArgs());
                    WindowSettings.Save();
                }));
            }
        }
        public event EventHandler Closed;

        private ICommand _locationChangedCommand;
        public ICommand LocationChangedCommand
        {
            get { return _locationChangedCommand ?? (_locationChangedCommand = new DelegateCommand(LocationChanged)); }
        }
        private void LocationChanged()
        {
            WindowSettings.Save();
        }
        private ICommand _loadedCommand;
        public ICommand LoadedCommand
        {
            get { return _loadedCommand ?? (_loadedCommand = new DelegateCommand(Loaded)); }
        }
        private void Loaded()
        {
            WindowSettings.Save();
        }

        public void SaveLocation()
        {
            WindowSettings.Save();
        }
        public bool IsMyMessage => _paper.IsMyMessage;

        /// <summary>
        /// Members that read _paper need both windowSettings and paper to be non-null; otherwise
        /// only the list view model is kept. Attachments are copied into an observable collection
        /// only when the message has a file list.
        /// </summary>
        public ReadPaperViewModel(PaperViewModel paperWindowViewModel, WindowSettings windowSettings, Paper paper)
        {
            _paperWindowViewmodel = paperWindowViewModel;
            if (windowSettings != null && paper != null)
            {
                _paper = paper;
                WindowSettings = windowSettings;
                if(_paper?.FileList != null)
                {
                    AttachFiles = new ObservableCollection<AttachedFile>(_paper.FileList);
                }
                if (this.Receivers != null)
                {
                    // Counts the comma-separated parts of the receiver names, so "A, B, C" gives
                    // 3.
                    ReceiverCount = Receivers.Split(',').Length == 0 ? 1 : Receivers.Split(',').Length;
                }
            }
        }

        /// <summary>
        /// Reply subject: "RE &gt; " followed by the original subject.
        /// </summary>
        private string MakeSendTitle()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("RE > ");
            sb.Append(Subject);
            return sb.ToString();
        }

        /// <summary>
        /// Forward subject: "FW &gt; " followed by the original subject.
        /// </summary>
        private string MakeTossTitle()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("FW > ");
            sb.Append(Subject);
            return sb.ToString();
        }

        /// <summary>
        /// Builds the quoted body: three blank lines for the new text, then "&gt; [label] value"
        /// lines for sender, receivers, send time and subject, a content label with an empty value,
        /// and then each body line prefixed with "&gt; ". A body of "hi\nbye" ends with "&gt;
        /// hi\n&gt; bye\n".
        /// </summary>
        private string MakeReplyMessage()
        {
            StringBuilder sb = new StringBuilder();
            string itemFormat = "> [{0}] {1}\n";
            string sendMan = String.Format(itemFormat, ResourceUtils.FindResource("STR_SENT_MAN").ToString(), this.Sender);
            string receiveMan = String.Format(itemFormat, ResourceUtils.FindResource("STR_RECEIVE_MAN").ToString(), this.Receivers);
            string sentDate = String.Format(itemFormat, ResourceUtils.FindResource("STR_SENT_DATE").ToString(), this.SendDateTime.ToString("yyyy-MM-dd HH:mm"));
            string title = String.Format(itemFormat, ResourceUtils.FindResource("STR_TITLE").ToString(), this.Subject);
            string contentTitle = String.Format(itemFormat, ResourceUtils.FindResource("STR_CONTENT").ToString(), "");
            sb.Append("\n\n\n");
            sb.Append(sendMan);
            sb.Append(receiveMan);
            sb.Append(sentDate);
            sb.Append(title);
            sb.Append(contentTitle);
            string[] contentList = this.Content.Split('\n');
            foreach (string text in contentList)
            {
                sb.Append("> ");
                sb.Append(text);
                sb.Append("\n");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Fetches the message detail by blocking on the service task; any exception is logged and
        /// gives false, leaving _paper unchanged.
        /// </summary>
        private bool Load(string no)
        {
            try
            {
                _paper = this.PaperService.DetailPaperAsync(no).Result;
                return true;
            }
            catch(Exception ex)
            {
                Logger.Error(ex);
            }
            return false;
        }
    }
}

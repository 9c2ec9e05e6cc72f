/*
 * Shows notes a page at a time in a WPF window, with paging, sorting, filtering, simple and
 * detailed search, checkbox selection, deletion, marking as read and detail windows. Most list
 * changes end in ReLoadPapers, which builds a SearchOption from the box, page, size, filter, order
 * and search texts, calls the paper service and applies the result on the UI thread.
 * ReloadCurrentPage and Selected rebuild those arguments from this view model's state. A stopwatch
 * restarted by each load and a 100 ms timer together open a loading popup when a load runs past
 * one second. Alarms from the AlarmList singleton trigger reloads until Closed unhooks them and
 * stops the timer.
 */
namespace Messenger.ViewModels
{
    using System.Threading.Tasks;
    using System.Timers;

    using Commands;
    using Commons;
    using Models;
    using Resources.Control;
    using System;
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Threading;
    using System.Windows;
    using System.Windows.Input;
    using System.Linq;
    using System.Windows.Threading;

    using Messenger.Commons.Utils;
    using Messenger.Views;

    /// <summary>
    /// CurrentPick, the order and filter fields and the search texts together describe the page on
    /// screen. A handler that changes them only changes the list once it calls ReloadCurrentPage or
    /// ReLoadPapers, which read them back.
    /// </summary>
    public class PaperViewModel : ViewModelBase
    {
        /// <summary>
        /// All server calls in this class go through this one instance. List and detail requests
        /// resume on the UI thread through TaskScheduler.FromCurrentSynchronizationContext. Read
        /// and stamp requests are started with nothing attached to their tasks.
        /// </summary>
        private IPaperService PaperService = new PaperService();

        /// <summary>
        /// Window state kept under the key "PaperWindow", with a default size of 900 by 643.
        /// PaperViewCountType, PaperType and PaperSearchMode below read and write straight through
        /// it, so those three values live in this object rather than in fields here.
        /// ChangeSearchModeCommand and Selected call Save after changing them.
        /// </summary>
        public PaperWindowSettings WindowSettings { get; } = new PaperWindowSettings("PaperWindow", 900, 643);

        /// <summary>
        /// Rows of the page on screen. A successful load replaces the whole instance with the
        /// service's list, and a failed one clears it in place. AddPaperToList inserts into it, and
        /// each Paper carries its own IsChecked and IsRead state.
        /// </summary>
        public BindingList<Paper> Papers { get; private set; } = new BindingList<Paper>();

        /// <summary>
        /// Page-number labels for the pager. FillPages clears and refills this same instance after
        /// each load, so bindings to it stay attached.
        /// </summary>
        public BindingList<string> Pages { get; } = new BindingList<string>();

        /// <summary>
        /// Detail view models opened by SubjectClicked. Each one removes itself through
        /// ReadPaperViewModel_Closed when it closes. StampImportantPaperCommand searches this list
        /// to mirror a star change into an open detail.
        /// </summary>
        public List<ReadPaperViewModel> CurrentReadPaperViewModels { get; private set; } = new List<ReadPaperViewModel>();

        public PaperFilterType _paperFilterType;

        /// <summary>
        /// The setter raises no change event. InitTableOrderStatus, Order and StateOrderClicked
        /// therefore call OnPropertyChanged("PaperFilterType") themselves after setting it. A
        /// filter chosen in the view arrives through SelectedCommand, which reloads unless
        /// _occuredEventInCode is set.
        /// </summary>
        public PaperFilterType PaperFilterType
        {
            get
            {
                return _paperFilterType;
            }
            set
            {
                _paperFilterType = value;
            }
        }

        private string _searchText;

        private bool _noFocused = false;

        private bool _isSearchFocused = false;

        private const int _baseWindowWidth = 900;

        public Paper _currentPaper;

        /// <summary>
        /// Index of the page-size choice, set only in InitProperties: 0 for Ten, 1 for Fifteen, 2
        /// for Twenty. Any other PaperViewCountType leaves it at 0.
        /// </summary>
        public int PaperViewCountTypeIndex { get; set; } = 0;

        /// <summary>
        /// One-based page number. ReLoadPapers overwrites it with the requested page before the
        /// request goes out, and an empty result sets it back to 1.
        /// </summary>
        private int _currentPick = 1;

        private bool _allCheckButtonIsChecked = false;

        /// <summary>
        /// True when at least one row is checked but not every row, which is the partial state of
        /// the header checkbox. The row and checkbox handlers recompute it after each change.
        /// </summary>
        private bool _isHalf = false;

        private bool _isDownOrder = false;

        /// <summary>
        /// Rows per page as applied by the last load. It is set to pageSize after a non-empty
        /// result and to 1 after an empty one, and FillPages divides by it.
        /// </summary>
        private int _perPage = 10;

        /// <summary>
        /// Unread notes as reported by the last load. ReadPaper and ReadPapers lower it locally
        /// without letting it go below zero.
        /// </summary>
        private int _newPaperCount = 0;

        private int _allPaperCount = 0;

        private Visibility _recevieTimeVisibility = Visibility.Collapsed;

        /// <summary>
        /// Visible for the received and all boxes and collapsed for the sent box, as set by the
        /// three box commands.
        /// </summary>
        public Visibility PaperCountPanelVisibility
        {
            get
            {
                return _paperCountPanelVisibility;
            }
            set
            {
                _paperCountPanelVisibility = value;
                OnPropertyChanged("PaperCountPanelVisibility");
            }
        }

        private bool _isDataLoadingPopupOpen = false;

        /// <summary>
        /// True while a non-blank search is in effect. SearchButtonClickCommand sets it and
        /// ClearSearchTexts clears it, and CanAddPaperToList and CanIncreaseAllPaperCount return
        /// false while it is set.
        /// </summary>
        private bool _isSearching;

        private string _stateText;

        public string StateText
        {
            get
            {
                return _stateText;
            }
            set
            {
                _stateText = value;
                OnPropertyChanged("StateText");
            }
        }

        /// <summary>
        /// AllCheckButtonClicked blanks this. No other code in this class sets it.
        /// </summary>
        private string _allCheckboxHalfStatus;

        public string AllCheckboxHalfStatus
        {
            get
            {
                return _allCheckboxHalfStatus;
            }
            set
            {
                _allCheckboxHalfStatus = value;
                OnPropertyChanged("AllCheckboxHalfStatus");
            }
        }

        /// <summary>
        /// True when the last load failed or returned no rows. AddPaperToList sets it back to false
        /// as soon as a row is inserted.
        /// </summary>
        public bool IsNoList
        {
            get
            {
                return _isNoList;
            }
            set
            {
                _isNoList = value;
                OnPropertyChanged("IsNoList");
            }
        }

        public string SearchText
        {
            get
            {
                return _searchText;
            }
            set
            {
                _searchText = value;
                OnPropertyChanged("SearchText");
            }
        }

        public int CurrentPick
        {
            get
            {
                return _currentPick;
            }
            set
            {
                _currentPick = value;
                OnPropertyChanged("CurrentPick");
            }
        }

        /// <summary>
        /// Page-size choice stored in WindowSettings. Cast to int, it is passed as the page size of
        /// every load, and AddPaperToList trims the list to 10, 15 or 20 rows according to it. The
        /// setter raises no change event.
        /// </summary>
        public PaperViewCountType PaperViewCountType
        {
            get
            {
                return WindowSettings.PaperViewCountType;
            }
            set
            {
                WindowSettings.PaperViewCountType = value;
            }
        }

        /// <summary>
        /// The box being listed: Receive, Send or All. ChangePaperType raises the change event,
        /// because this setter does not. For Send, loads leave the main window's unread badge alone
        /// and alarms do not reload.
        /// </summary>
        public PaperType PaperType
        {
            get
            {
                return WindowSettings.PaperType;
            }
            set
            {
                WindowSettings.PaperType = value;
            }
        }

        /// <summary>
        /// Normal searches use the single SearchText. Detail searches use the four per-field texts,
        /// passed to the service as a dictionary. ReloadCurrentPage, Selected and the search
        /// command each branch on this value.
        /// </summary>
        public PaperSearchMode PaperSearchMode
        {
            get
            {
                return WindowSettings.PaperSearchMode;
            }
            set
            {
                WindowSettings.PaperSearchMode = value;
                OnPropertyChanged("PaperSearchMode");
            }
        }

        public int PerPage
        {
            get
            {
                return _perPage;
            }
            set
            {
                _perPage = value;
                OnPropertyChanged("PerPage");
            }
        }

        public int NewPaperCount
        {
            get
            {
                return _newPaperCount;
            }
            set
            {
                _newPaperCount = value;
                OnPropertyChanged("NewPaperCount");
            }
        }

        public int AllPaperCount
        {
            get
            {
                return _allPaperCount;
            }
            set
            {
                _allPaperCount = value;
                OnPropertyChanged("AllPaperCount");
            }
        }

        /// <summary>
        /// Defaults to All and is passed to reloads, searches and page-size changes. The
        /// constructor and the three box commands pass None instead.
        /// </summary>
        public PaperSearchType PaperSearchType { get; set; } = PaperSearchType.All;

        /// <summary>
        /// Column to sort by. Each column-order handler sets it before calling Order, and
        /// InitTableOrderStatus resets it to None when the box changes.
        /// </summary>
        public OrderColType OrderColType { get; set; } = OrderColType.SendDate;

        /// <summary>
        /// Sort direction passed to reloads. Order sets Asc when the column toggle is false and
        /// Desc when it is true.
        /// </summary>
        public OrderBy OrderBy { get; set; } = OrderBy.Desc;

        private string _searchSendMan;

        private string _searchRecevieMan;

        private string _searchTitle;

        private string _searchContent;

        /// <summary>
        /// These four texts hold the Detail-mode criteria. ReloadCurrentPage and Selected copy them
        /// into a dictionary keyed by Sender, Receiver, Title and Content. SearchButtonClickCommand
        /// fills them from the dictionary it receives.
        /// </summary>
        public string SearchSendMan
        {
            get
            {
                return _searchSendMan;
            }
            set
            {
                _searchSendMan = value;
                OnPropertyChanged("SearchSendMan");
            }
        }

        public string SearchRecevieMan
        {
            get
            {
                return _searchRecevieMan;
            }
            set
            {
                _searchRecevieMan = value;
                OnPropertyChanged("SearchRecevieMan");
            }
        }

        public string SearchTitle
        {
            get
            {
                return _searchTitle;
            }
            set
            {
                _searchTitle = value;
                OnPropertyChanged("SearchTitle");
            }
        }

        public string SearchContent
        {
            get
            {
                return _searchContent;
            }
            set
            {
                _searchContent = value;
                OnPropertyChanged("SearchContent");
            }
        }

        public bool IsHalf
        {
            get
            {
                return _isHalf;
            }
            set
            {
                _isHalf = value;
                OnPropertyChanged("IsHalf");
            }
        }

        public bool AllCheckButtonIsChecked
        {
            get
            {
                return _allCheckButtonIsChecked;
            }
            set
            {
                _allCheckButtonIsChecked = value;
                OnPropertyChanged("AllCheckButtonIsChecked");
            }
        }

        /// <summary>
        /// SearchFocusCommand sets this to false and then to true, so the bound view sees a
        /// false-to-true change on every call, even when the value was already true.
        /// </summary>
        public bool IsSearchFocused
        {
            get
            {
                return _isSearchFocused;
            }
            set
            {
                _isSearchFocused = value;
                OnPropertyChanged("IsSearchFocused");
            }
        }

        public bool NoFocused
        {
            get
            {
                return _noFocused;
            }
            set
            {
                _noFocused = value;
                OnPropertyChanged("NoFocused");
            }
        }

        public bool IsDownOrder
        {
            get
            {
                return _isDownOrder;
            }
            set
            {
                _isDownOrder = value;
                OnPropertyChanged("IsDownOrder");
            }
        }

        public Visibility RecevieTimeVisibility
        {
            get
            {
                return _recevieTimeVisibility;
            }

            set
            {
                _recevieTimeVisibility = value;
                OnPropertyChanged("RecevieTimeVisibility");
            }
        }

        /// <summary>
        /// The Is...OrderVisible flags mark which column shows a sort indicator, and the
        /// Is...OrderIsChecked flags hold that indicator's state. Each column-order handler turns
        /// on its own column's visibility and clears every other column's visibility and checked
        /// flag. Receive time starts visible and checked, matching InitTableOrderStatus.
        /// </summary>
        private bool _isSenderNameOrderVisible = false;

        public bool IsSenderNameOrderVisible
        {
            get
            {
                return _isSenderNameOrderVisible;
            }
            set
            {
                _isSenderNameOrderVisible = value;
                OnPropertyChanged("IsSenderNameOrderVisible");
            }
        }

        private bool _isReceiverNameOrderVisible = false;

        public bool IsReceiverNameOrderVisible
        {
            get
            {
                return _isReceiverNameOrderVisible;
            }
            set
            {
                _isReceiverNameOrderVisible = value;
                OnPropertyChanged("IsReceiverNameOrderVisible");
            }
        }

        private bool _isTitleOrderVisible = false;

        public bool IsTitleOrderVisible
        {
            get
            {
                return _isTitleOrderVisible;
            }
            set
            {
                _isTitleOrderVisible = value;
                OnPropertyChanged("IsTitleOrderVisible");
            }
        }

        private bool _isRecevieTimeOrderVisible = true;

        public bool IsRecevieTimeOrderVisible
        {
            get
            {
                return _isRecevieTimeOrderVisible;
            }
            set
            {
                _isRecevieTimeOrderVisible = value;
                OnPropertyChanged("IsRecevieTimeOrderVisible");
            }
        }

        private bool _isSenderNameOrderIsChecked = false;

        public bool IsSenderNameOrderIsChecked
        {
            get
            {
                return _isSenderNameOrderIsChecked;
            }
            set
            {
                _isSenderNameOrderIsChecked = value;
                OnPropertyChanged("IsSenderNameOrderIsChecked");
            }
        }

        private bool _isReceiverNameOrderIsChecked = false;

        public bool IsReceiverNameOrderIsChecked
        {
            get
            {
                return _isReceiverNameOrderIsChecked;
            }
            set
            {
                _isReceiverNameOrderIsChecked = value;
                OnPropertyChanged("IsReceiverNameOrderIsChecked");
            }
        }

        private bool _isTitleOrderIsChecked = false;

        public bool IsTitleOrderIsChecked
        {
            get
            {
                return _isTitleOrderIsChecked;
            }
            set
            {
                _isTitleOrderIsChecked = value;
                OnPropertyChanged("IsTitleOrderIsChecked");
            }
        }

        private bool _isRecevieTimeOrderIsChecked = true;

        public bool IsRecevieTimeOrderIsChecked
        {
            get
            {
                return _isRecevieTimeOrderIsChecked;
            }
            set
            {
                _isRecevieTimeOrderIsChecked = value;
                OnPropertyChanged("IsRecevieTimeOrderIsChecked");
            }
        }

        /// <summary>
        /// Set when the left button is held as the pointer enters a checkbox, which starts a
        /// drag-select. While it is set, MouseEnter flips each row the pointer enters outside a
        /// checkbox. Any handler that sees the button released clears it.
        /// </summary>
        private bool _isStartCheckboxDrag = false;

        /// <summary>
        /// True between CheckboxMouseEnter and CheckboxMouseLeave. MouseEnter does not flip a row
        /// while this is set, so a row under the pointer's checkbox is flipped only by
        /// CheckboxMouseEnter.
        /// </summary>
        private bool _mouseInTheCheckbox;

        private Visibility _paperCountPanelVisibility = Visibility.Visible;

        private bool _isNoList;

        /// <summary>
        /// Set around code that assigns PaperFilterType and reloads on its own. While it is set,
        /// Selected ignores PaperFilterType selections, so a change made in code does not start a
        /// second load through SelectedCommand.
        /// </summary>
        private bool _occuredEventInCode = false;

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

        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread, so timer_Elapsed posts its
        /// work to the UI thread.
        /// </summary>
        private System.Timers.Timer timer = new System.Timers.Timer();

        /// <summary>
        /// Times the current load. ReLoadPapers restarts it, and the load's continuation stops and
        /// resets it. timer_Elapsed reads it to decide whether to open the loading popup.
        /// </summary>
        private Stopwatch _dataLoadingStopwatch = new Stopwatch();

        /// <summary>
        /// When true, the next new detail window is docked to the right of this window.
        /// AdjustWindowLocation clears it on use. LocationChanged and SubjectClicked set it back to
        /// true.
        /// </summary>
        private bool _isPaperPositionChanged = true;

        public bool IsPaperPositionChanged
        {
            get
            {
                return _isPaperPositionChanged;
            }
            set
            {
                _isPaperPositionChanged = value;
            }
        }

        /// <summary>
        /// InitProperties runs first, mapping the saved page size to its index and subscribing to
        /// alarms. Then page 1 of the saved box loads with no search, filter or order. The load's
        /// continuation uses TaskScheduler.FromCurrentSynchronizationContext, which throws when the
        /// current thread has no synchronization context, so construction must happen on the UI
        /// thread.
        /// </summary>
        public PaperViewModel()
        {
            InitProperties();
            ReLoadPapers(this.PaperType, 1, (int)this.PaperViewCountType, PaperSearchType.None, PaperFilterType.None);

            // Drives the loading-popup check in timer_Elapsed. The timer keeps running until
            // Closed stops it.
            timer.Interval = 100; //ms 간격으로 반복
            timer.Elapsed += timer_Elapsed;
            timer.Start();
        }

        /// <summary>
        /// Opens the popup once the running load passes 1000 ms, for example on the first tick
        /// after one second of a load that takes 1.3 s. This handler never closes the popup. The
        /// load's continuation closes it and resets the stopwatch, and after Reset the elapsed time
        /// reads 0, so later ticks leave the popup closed.
        /// </summary>
        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The stopwatch and the popup flag are read here on the UI thread, the same thread on
            // which the load's continuation stops the stopwatch and clears the flag.
            DispatcherHelper.CheckBeginInvokeOnUI(
                    () =>
                    {
                        if (_dataLoadingStopwatch.ElapsedMilliseconds > 1000)
                        {
                            IsDataLoadingPopupOpen = true;
                        }
                    },
                    DispatcherPriority.Normal);
        }

        /// <summary>
        /// Blanks the Normal text and the four Detail texts and ends search mode. The next reload
        /// then lists without criteria, and CanAddPaperToList can return true again.
        /// </summary>
        private void ClearSearchTexts()
        {
            SearchTitle = "";
            SearchContent = "";
            SearchSendMan = "";
            SearchRecevieMan = "";
            SearchText = "";
            _isSearching = false;
        }

        /// <summary>
        /// Maps the saved page size to PaperViewCountTypeIndex and subscribes to alarms.
        /// Subscribing to the AlarmList singleton keeps this view model reachable, and reloading on
        /// alarms, until Closed removes the handler.
        /// </summary>
        private void InitProperties()
        {
            if (this.PaperViewCountType == PaperViewCountType.Ten)
            {
                this.PaperViewCountTypeIndex = 0;
            }
            else if (this.PaperViewCountType == PaperViewCountType.Fifteen)
            {
                this.PaperViewCountTypeIndex = 1;
            }
            else if (this.PaperViewCountType == PaperViewCountType.Twenty)
            {
                this.PaperViewCountTypeIndex = 2;
            }

            AlarmList.Instance().NotifyAlarmEvent += OnNotifyAlarmEvent;
        }

        /// <summary>
        /// Restores the default table state when the box changes: descending order, no sort column,
        /// no filter, and only the receive-time indicator shown and checked. PaperFilterType is
        /// announced by hand because its setter is silent. The box commands that call this set
        /// _occuredEventInCode first, so Selected does not reload on that notification.
        /// </summary>
        private void InitTableOrderStatus()
        {
            this.OrderBy = OrderBy.Desc;
            this.OrderColType = OrderColType.None;
            this.PaperFilterType = PaperFilterType.None;
            OnPropertyChanged("PaperFilterType");
            IsTitleOrderIsChecked = false;
            IsSenderNameOrderIsChecked = false;
            IsReceiverNameOrderIsChecked = false;
            IsRecevieTimeOrderIsChecked = true;
            IsRecevieTimeOrderVisible = true;
            IsTitleOrderVisible = false;
            IsSenderNameOrderVisible = false;
            IsReceiverNameOrderVisible = false;
        }

        /// <summary>
        /// Shared tail of the four column handlers, which set OrderColType before calling it. The
        /// argument is the column toggle state: false gives Asc and true gives Desc, and a non-bool
        /// argument throws on the unboxing cast. Any filter is dropped, the current page reloads,
        /// and PaperFilterType is announced afterwards, still inside the _occuredEventInCode
        /// window.
        /// </summary>
        private void Order(object obj)
        {
            _occuredEventInCode = true;
            this.PaperFilterType = PaperFilterType.None;
            var isEqueal = ((bool)obj == false);
            this.OrderBy = isEqueal ? OrderBy.Asc : OrderBy.Desc;
            ReloadCurrentPage();
            OnPropertyChanged("PaperFilterType");
            _occuredEventInCode = false;
        }

        /// <summary>
        /// Pulses NoFocused false and then true, so the bound view sees a rising edge on every
        /// call. PageSelected and SendCommand call it.
        /// </summary>
        private void MoveNoFocus() {
            NoFocused = false;
            NoFocused = true;
        }

        /// <summary>
        /// Central loader for the list. It sets CurrentPick, restarts the loading stopwatch and
        /// applies the service result in a continuation on the caller's synchronization context, so
        /// it must be called on the UI thread. Loads are not cancelled: when two overlap, each
        /// continuation applies its own result in the order the requests finish.
        /// </summary>
        private void ReLoadPapers(PaperType paperTypes,
                                  int pageNumber,
                                  int pageSize,
                                  PaperSearchType paperSearchType,
                                  PaperFilterType paperFilterType,
                                  OrderColType orderColType = OrderColType.None,
                                  OrderBy orderBy = OrderBy.None,
                                  string searchText = "",
                                  System.Collections.Generic.Dictionary<PaperSearchType, string> combineSearch = null)
        {
            // Set before the request so the pager's selection moves at once. FillPages, which runs
            // in the continuation, then builds the block of pages around this page.
            CurrentPick = pageNumber;

            // The optional parameters default to no order, empty text and no dictionary. Detail
            // searches pass an empty searchText together with the combineSearch dictionary
            // instead.
            SearchOption option = new SearchOption()
            {
                PaperType = paperTypes,
                PageNumber = pageNumber,
                PageSize = pageSize,
                PaperSearchType = paperSearchType,
                PaperFilterType = paperFilterType,
                OrderColType = orderColType,
                OrderBy = orderBy,
                SearchText = searchText,
                CombineSearch = combineSearch
            };

            // With overlapping loads, the IsRunning check below means only the first continuation
            // to arrive stops the stopwatch and closes the popup.
            _dataLoadingStopwatch.Restart();
            this.PaperService.GetPaperListAsync(option)
                .ContinueWith(
                    t =>
                    {
                        // A faulted service task counts as a failed load, as a null result does.
                        PaperResult result = t.IsFaulted ? null : t.Result;

                        // Stop and Reset bring the elapsed time to 0, so the timer's next tick
                        // does not reopen the popup.
                        if (_dataLoadingStopwatch.IsRunning)
                        {
                            _dataLoadingStopwatch.Stop();
                            _dataLoadingStopwatch.Reset();
                            IsDataLoadingPopupOpen = false;
                        }

                        // On failure, the old collection is cleared in place and its instance is
                        // kept. On success, the property takes the service's list, and the view
                        // learns of the new instance from the Papers notification at the end.
                        if (result == null)
                        {
                            IsNoList = true;
                            Papers.Clear();
                        }
                        else
                        {
                            Papers = result.Papers;
                            IsNoList = Papers.Count == 0;
                        }

                        // For an empty or failed load, the counts go to 0 and PerPage to 1.
                        // FillPages then gets lastPage max(1, 0 / 1) = 1 and firstPage 1, giving a
                        // pager with the single page "1". The main window's unread badge is left
                        // as it was.
                        if (IsNoList)
                        {
                            AllPaperCount = 0;
                            NewPaperCount = 0;
                            PerPage = 1;
                            CurrentPick = 1;
                            FillPages();
                            OnPropertyChanged("Papers");
                            return;
                        }
                        else
                        {
                            // TotalCount drives paging. For example, with TotalCount 47, pageSize
                            // 15 and page 2, FillPages gets lastPage (47 + 14) / 15 = 4 and lists
                            // pages 1 to 4.
                            AllPaperCount = result.TotalCount;
                            NewPaperCount = result.NewCount;
                            PerPage = pageSize;
                            FillPages();

                            // Recomputes the header checkbox from the IsChecked values that the
                            // new rows carry.
                            if (AllCheckboxSelected())
                            {
                                IsHalf = false;
                                AllCheckButtonIsChecked = true;
                            }
                            else
                            {
                                IsHalf = Papers.Count(x => x.IsChecked) != 0;
                            }

                            AllCheckButtonIsChecked = false;
                            // The new unread count is written to the Count singleton as text, and
                            // the main window is told to refresh its badge, only when listing the
                            // received or all box with no filter.
                            if (this.PaperType != PaperType.Send && this.PaperFilterType == PaperFilterType.None)
                            {
                                Count.Instance().PaperCnt = this.NewPaperCount.ToString();

                                var mainWindow = Application.Current.MainWindow as MainWindow;
                                mainWindow.SetPaperCount();
                            }
                        }

                        OnPropertyChanged("Papers");
                    },
                    TaskScheduler.FromCurrentSynchronizationContext());

        }

        /// <summary>
        /// Pages gets the numbers of the block of ten pages that holds CurrentPick (1-10, 11-20,
        /// ...), up to the last page that AllPaperCount gives at PerPage rows a page. With 35 notes
        /// at 10 a page on page 2 that is 1 to 4; an empty list gives page 1 alone.
        /// </summary>
        private void FillPages()
        {
            // Integer ceiling division. For example, 235 notes at 20 a page gives (235 + 19) / 20
            // = 12. The Math.Max keeps the result at 1 or more when there are no notes.
            int lastPage = Math.Max(1, (AllPaperCount + PerPage - 1) / PerPage);
            // Rounds down to the start of the ten-page block. CurrentPick 12 gives (11 / 10) * 10
            // + 1 = 11, so with lastPage 12, Pages holds "11" and "12".
            int firstPage = (CurrentPick - 1) / 10 * 10 + 1;

            Pages.Clear();
            // The loop stops at lastPage or after ten entries, whichever comes first.
            for (int page = firstPage; page <= lastPage && page < firstPage + 10; page++)
            {
                Pages.Add(page.ToString());
            }
        }

        /// <summary>
        /// Writes the box through to WindowSettings and raises the change event that the PaperType
        /// setter does not raise. Nothing is saved here.
        /// </summary>
        private void ChangePaperType(PaperType paperTypes)
        {
            this.PaperType = paperTypes;
            OnPropertyChanged("PaperType");
        }

        /// <summary>
        /// Subscribed in SubjectClicked. Removing the closing view model stops
        /// StampImportantPaperCommand from matching a detail that is no longer shown.
        /// </summary>
        private void ReadPaperViewModel_Closed(object sender, EventArgs e)
        {
            var viewModel = sender as ReadPaperViewModel;
            this.CurrentReadPaperViewModels.Remove(viewModel);
        }

        private ICommand _locationChangedCommand;
        public ICommand LocationChangedCommand
        {
            get
            {
                return _locationChangedCommand ??
                    (_locationChangedCommand = new DelegateCommand(LocationChanged));
            }
        }

        /// <summary>
        /// After this window moves, the next new detail window docks beside the window's new
        /// position again. The settings are saved on each move.
        /// </summary>
        private void LocationChanged()
        {
            this.IsPaperPositionChanged = true;
            this.WindowSettings.Save();
        }

        private ICommand _closedCommand;
        public ICommand ClosedCommand
        {
            get
            {
                return _closedCommand ??
                    (_closedCommand = new DelegateCommand(Closed));
            }
        }

        /// <summary>
        /// The closed window's model stops its loading timer and no longer reloads on alarms.
        /// </summary>
        private void Closed()
        {
            this.WindowSettings.Save();
            timer.Stop();
            AlarmList.Instance().NotifyAlarmEvent -= OnNotifyAlarmEvent;
        }

        private ICommand _searchFocusCommand;
        public ICommand SearchFocusCommand
        {
            get
            {
                return _searchFocusCommand ??
                    (_searchFocusCommand = new DelegateCommand(() =>
                    {
                        IsSearchFocused = false;
                        IsSearchFocused = true;
                    }));
            }
        }

        private ICommand _pageSelectedCommand;
        public ICommand PageSelectedCommand
        {
            get
            {
                return _pageSelectedCommand ??
                    (_pageSelectedCommand = new DelegateCommand<int>(PageSelected));
            }
        }

        /// <summary>
        /// The pager passes the page as an int. CurrentPick is set first because ReloadCurrentPage
        /// reads it as the page to request. The current search, filter and order carry over
        /// unchanged.
        /// </summary>
        private void PageSelected(int page)
        {
            CurrentPick = page;
            ReloadCurrentPage();
            MoveNoFocus();
        }

        /// <summary>
        /// Toggles between Normal and Detail and clears both kinds of search text, so criteria from
        /// one mode never carry into the other. No reload happens here, so the rows from the last
        /// load stay on screen until the next load.
        /// </summary>
        public ICommand _changeSearchModeCommand;
        public ICommand ChangeSearchModeCommand
        {
            get
            {
                return _changeSearchModeCommand ??
                    (_changeSearchModeCommand = new DelegateCommand(() =>
                    {
                        if (this.PaperSearchMode == PaperSearchMode.Normal)
                        {
                            this.PaperSearchMode = PaperSearchMode.Detail;
                        }
                        else
                        {
                            this.PaperSearchMode = PaperSearchMode.Normal;
                        }

                        ClearSearchTexts();

                        WindowSettings.Save();
                    }));
            }
        }

        /// <summary>
        /// Loads the note's detail to get its file list, then opens a file summary window at the
        /// pointer. Nothing is shown when the detail comes back null.
        /// </summary>
        public ICommand _detailPaperAttachedFileInfoCommand;
        public ICommand DetailPaperAttachedFileInfoCommand
        {
            get
            {
                return _detailPaperAttachedFileInfoCommand ??
                    (_detailPaperAttachedFileInfoCommand = new DelegateCommand<object>((obj) =>
                    {
                        var paper = obj as Paper;

                        this.PaperService.DetailPaperAsync(paper.No)
                .ContinueWith(
                    (p) =>
                    {

                        var detailedPaper = p.Result;

                        if (detailedPaper != null)
                        {
                            var item = new FileListSummaryWindow(detailedPaper, detailedPaper.FileList);

                            // The pointer is read when the detail arrives, not at the moment of
                            // the click. Its position is relative to this window, so adding the
                            // window's Left and Top gives the screen position for the summary
                            // window's corner. The parent bounds are passed along as well.
                            var paperWindow = GlobalFunc.FindWindow(this);
                            Point p2 = Mouse.GetPosition(paperWindow);
                            item.ParentWidth = paperWindow.Width;
                            item.ParentHeight = paperWindow.Height;
                            item.ParentLeft = paperWindow.Left;
                            item.ParentTop = paperWindow.Top;
                            item.Left = p2.X + paperWindow.Left;
                            item.Top = p2.Y + paperWindow.Top;

                            item.Show();
                        }
                    },
                    TaskScheduler.FromCurrentSynchronizationContext());
                    }));
            }
        }

        public ICommand _deleteButtonClickCommand;

        public ICommand DeleteButtonClickCommand
        {
            get
            {
                return _deleteButtonClickCommand ??
                    (_deleteButtonClickCommand = new DelegateCommand(DeleteButtonClicked));
            }
        }

        /// <summary>
        /// Does nothing when no row is checked. The checked rows are captured before the
        /// confirmation opens, and the confirm callback acts on that captured list even if the
        /// checks change while the dialog is open. Declining runs the empty second handler, so the
        /// checks stay as they were.
        /// </summary>
        private void DeleteButtonClicked()
        {
            List<Paper> checkedList = Papers.Where(x => x.IsChecked).ToList();

            if (checkedList.Count < 1)
            {
                return;
            }


            string errMessage = ResourceUtils.FindResource("STR_CONFIRM_DELETE_SELECTED_PAPER");
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                                  {
                                                      var ConfirmWindow = new ConfirmBoxWindow(true,
                                                          ResourceUtils.FindResource("STR_TITLE_ALARM"),
                                                          errMessage, (snd, arg) =>
                                                          {
                                                              IsHalf = false;
                                                              AllCheckButtonIsChecked = false;

                                                              // The delete request returns once the server has
                                                              // answered, so the reload below no longer lists the
                                                              // deleted notes.
                                                              this.PaperService.DeletePapersAsync(
                                                                  checkedList.Select(x => x.No).ToArray());

                                                              // Each open detail window that shows a deleted note
                                                              // is closed. A failure while finding or closing
                                                              // windows is logged for that note, and the loop
                                                              // carries on with the next one.
                                                              foreach (var p in checkedList)
                                                              {
                                                                  try
                                                                  {
                                                                      var windows = GlobalFunc.FindWindows<ReadPaperWindow>();

                                                                      foreach (var wnd in windows)
                                                                      {
                                                                          var readPaperWindow = wnd as ReadPaperWindow;
                                                                          if (readPaperWindow.PaperNo == p.No)
                                                                          {
                                                                              readPaperWindow.Close();
                                                                          }
                                                                      }
                                                                  }
                                                                  catch (Exception ex)
                                                                  {
                                                                      Logger.Error(ex);
                                                                  }
                                                              }

                                                              // Deleted notes that were still unread count as
                                                              // read. For example, 3 checked rows of which 2 are
                                                              // unread lower NewPaperCount and the main window
                                                              // badge by 2 before the page reloads.
                                                              ReadPapers(checkedList);
                                                              ReloadCurrentPage();
                                                          },
                                                          (winObj,argument) =>
                                                          {
                                                          });
                                                      ConfirmWindow.Topmost = false;
                                                      ConfirmWindow.Owner = GlobalFunc.FindWindow(this);
                                                      ConfirmWindow.Show();
                                                  },
                                                  DispatcherPriority.Normal);
        }

        /// <summary>
        /// Unchecks each row and marks the unread ones as read, then lowers NewPaperCount and the
        /// global badge by the number of rows that changed. For example, with 3 unread rows and
        /// NewPaperCount 2, the count falls to -1 and is clamped to 0, while the badge text drops
        /// by 3.
        /// </summary>
        private void ReadPapers(List<Paper> checkedList)
        {
            var count = 0;
            foreach (Paper item in checkedList)
            {
                item.IsChecked = false;
                if (item.IsRead == false)
                {
                    count++;
                    item.IsRead = true;
                }
            }

            NewPaperCount -= count;
            if (NewPaperCount < 0)
            {
                NewPaperCount = 0;
            }

            DecreasePaperCount(count);
        }

        /// <summary>
        /// Reads the badge text from the Count singleton, subtracts the given number and writes the
        /// result back, so "7" minus 2 becomes "5". int.Parse throws if the stored text is not a
        /// whole number. The main window is then told to refresh its badge.
        /// </summary>
        private static void DecreasePaperCount(int needMinus)
        {
            string paperCountString = Models.Count.Instance().PaperCnt;
            int paperCount = int.Parse(paperCountString);
            Models.Count.Instance().PaperCnt = (paperCount - needMinus).ToString();

            var mainWindow = Application.Current.MainWindow as MainWindow;
            mainWindow.SetPaperCount();
        }

        /// <summary>
        /// Marks one listed note as read and lowers NewPaperCount by one, never below zero. A note
        /// that is not on this page or is already read changes nothing. The global badge is left to
        /// the caller, as SubjectClicked shows by calling DecreasePaperCount itself.
        /// </summary>
        public void ReadPaper(string paperNo)
        {
            var paper = Papers.FirstOrDefault(x => x.No == paperNo);

            if (paper != null && paper.IsRead == false)
            {
                paper.IsRead = true;
                NewPaperCount -= 1;

                if (NewPaperCount < 0)
                {
                    NewPaperCount = 0;
                }
            }
        }

        internal bool IsBoldPaper(string paperNo)
        {
            var paper = Papers.First(x => x.No == paperNo);
            return paper != null ? paper.IsRead : false;
        }

        public ICommand _requestReadButtonClickCommand;
        public ICommand RequestReadButtonClickCommand
        {
            get
            {
                return _requestReadButtonClickCommand ??
                    (_requestReadButtonClickCommand = new DelegateCommand(ReadButtonClicked));
            }
        }

        /// <summary>
        /// Sends the checked note numbers to be marked read without waiting for the reply. It
        /// updates the rows and counts locally at once and resets the header checkbox to neither
        /// full nor partial.
        /// </summary>
        private void ReadButtonClicked()
        {
            List<Paper> checkedList = Papers.Where(x => x.IsChecked).ToList();

            this.PaperService.ReadPapersAsync(checkedList.Select(x => x.No).ToArray());
            ReadPapers(checkedList);
            IsHalf = false;
            AllCheckButtonIsChecked = false;
        }

        public ICommand _closeCommand;
        public ICommand CloseCommand
        {
            get
            {
                return _closeCommand ??
                    (_closeCommand = new DelegateCommand(() => GlobalFunc.CloseWindow(this)));
            }
        }

        /// <summary>
        /// True while the restore-draft confirmation is open. SendCommand returns at once while it
        /// is set, and the confirmation's Closed handler clears it.
        /// </summary>
        private bool _confirmboxActivated;
        public ICommand _sendCommand;
        /// <summary>
        /// Opens a new compose window. When the main window holds a last-sending view model whose
        /// ReadPaperNo is blank and ExistLastSendingPaper is set, it first asks whether to restore
        /// that draft. Confirming opens the draft's view model and clears the flag. Declining opens
        /// an empty compose window and releases the draft.
        /// </summary>
        public ICommand SendCommand
        {
            get
            {
                return _sendCommand ??
                    (_sendCommand = new DelegateCommand(() =>
                    {
                        MoveNoFocus();

                        if (_confirmboxActivated) return;

                        MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
                        if (mainWindow.LastSendingPaperViewModel != null)
                        {
                            if (string.IsNullOrWhiteSpace(mainWindow.LastSendingPaperViewModel.ReadPaperNo))
                            {
                                if (mainWindow.ExistLastSendingPaper)
                                {
                                    var confirmWindow = new ConfirmBoxWindow(true,
                                        ResourceUtils.FindResource("STR_TITLE_ALARM"),
                                        ResourceUtils.FindResource("STR_PAPER_RESTORE_MESSAGE"), (snd, arg) =>
                                        {
                                            var sendPaperWindow = new SendingPaper(mainWindow.LastSendingPaperViewModel);
                                            sendPaperWindow.Activate();
                                            sendPaperWindow.Show();
                                            mainWindow.ExistLastSendingPaper = false;
                                        },
                                        (snd, arg) =>
                                        {
                                            var sendPaperWindow = new SendingPaper();
                                            sendPaperWindow.Activate();
                                            sendPaperWindow.Show();
                                            mainWindow.ReleaseLastSendingPaper();
                                        }, null);
                                    confirmWindow.Topmost = false;
                                    confirmWindow.Closed += new EventHandler(ConfirmboxWindow_Closed);
                                    confirmWindow.Owner = GlobalFunc.FindWindow(this);
                                    confirmWindow.ConfirmBtn.Focus();
                                    confirmWindow.ShowInTaskbar = false;
                                    confirmWindow.Show();
                                    // Set after Show. The Closed handler attached above resets it
                                    // when the confirmation closes.
                                    _confirmboxActivated = true;
                                }
                                else
                                {
                                    var sendPaperWindow = new SendingPaper();
                                    sendPaperWindow.Activate();
                                    sendPaperWindow.Show();
                                }
                            }
                            else
                            {
                                var sendPaperWindow = new SendingPaper();
                                sendPaperWindow.Activate();
                                sendPaperWindow.Show();
                            }
                        }
                        else
                        {
                            var sendPaperWindow = new SendingPaper();
                            sendPaperWindow.Activate();
                            sendPaperWindow.Show();
                        }
                    }));
            }
        }

        private void ConfirmboxWindow_Closed(object sender, EventArgs e)
        {
            _confirmboxActivated = false;
        }

        public ICommand _selectedCommand;
        public ICommand SelectedCommand
        {
            get
            {
                return _selectedCommand ??
                    (_selectedCommand = new DelegateCommand<object>(Selected));
            }
        }

        /// <summary>
        /// Receives enum values from the view's choice lists and branches on their type. A
        /// page-size choice reloads the current page at the new size, then saves and adjusts the
        /// window. A filter choice reloads with the current criteria unless _occuredEventInCode
        /// shows the change came from code.
        /// </summary>
        private void Selected(object obj)
        {
            var p = obj as Enum;
            var type = p.GetType();

            // 보여주기개수에 대한 이벤트임
            // 클릭시진입
            if (type == typeof(PaperViewCountType))
            {
                // Detail mode sends the four field texts with an empty single text, and Normal
                // mode sends SearchText. The filter branch and ReloadCurrentPage build their
                // arguments the same way.
                if (this.PaperSearchMode == PaperSearchMode.Detail)
                {
                    Dictionary<PaperSearchType, string> combineSearch = new Dictionary<PaperSearchType, string>();
                    combineSearch[PaperSearchType.Sender] = SearchSendMan;
                    combineSearch[PaperSearchType.Receiver] = SearchRecevieMan;
                    combineSearch[PaperSearchType.Title] = SearchTitle;
                    combineSearch[PaperSearchType.Content] = SearchContent;
                    ReLoadPapers(this.PaperType,
                                 CurrentPick,
                                 (int)this.PaperViewCountType,
                                 this.PaperSearchType,
                                 this.PaperFilterType,
                                 this.OrderColType,
                                 this.OrderBy,
                                 "",
                                 combineSearch);
                }
                else
                {
                    ReLoadPapers(this.PaperType,
                                 CurrentPick,
                                 (int)this.PaperViewCountType,
                                 this.PaperSearchType,
                                 this.PaperFilterType,
                                 this.OrderColType,
                                 this.OrderBy,
                                 SearchText);
                }

                // Saved first; then the settings adjust the window's size and location. The
                // WindowSettings notification pushes the adjusted values to the view.
                WindowSettings.Save();

                WindowSettings.AdjustSize();
                WindowSettings.AdjustLocation();

                OnPropertyChanged("WindowSettings");
            }
            else if (type == typeof(PaperFilterType) && _occuredEventInCode == false) // 정렬 및 필터
            {
                if (this.PaperSearchMode == PaperSearchMode.Detail)
                {
                    Dictionary<PaperSearchType, string> combineSearch = new Dictionary<PaperSearchType, string>();
                    combineSearch[PaperSearchType.Sender] = SearchSendMan;
                    combineSearch[PaperSearchType.Receiver] = SearchRecevieMan;
                    combineSearch[PaperSearchType.Title] = SearchTitle;
                    combineSearch[PaperSearchType.Content] = SearchContent;
                    ReLoadPapers(this.PaperType,
                                 CurrentPick,
                                 (int)this.PaperViewCountType,
                                 this.PaperSearchType,
                                 this.PaperFilterType,
                                 this.OrderColType,
                                 this.OrderBy,
                                 "",
                                 combineSearch);
                }
                else
                {
                    ReLoadPapers(this.PaperType,
                                 CurrentPick,
                                 (int)this.PaperViewCountType,
                                 this.PaperSearchType,
                                 this.PaperFilterType,
                                 this.OrderColType,
                                 this.OrderBy,
                                 SearchText);
                }
            }
        }

        public ICommand _mouseEnterCommand;
        public ICommand MouseEnterCommand
        {
            get
            {
                return _mouseEnterCommand ??
                    (_mouseEnterCommand = new DelegateCommand<object>(MouseEnter));
            }
        }

        /// <summary>
        /// Row hover handler for drag-select. If the button has been released, the drag ends.
        /// During a drag, entering a row outside its checkbox flips that row. The header state is
        /// then recomputed.
        /// </summary>
        private void MouseEnter(object obj)
        {
            if (Mouse.LeftButton == MouseButtonState.Released)
            {
                _isStartCheckboxDrag = false;
            }

            Paper item = obj as Paper;

            if (_isStartCheckboxDrag && !_mouseInTheCheckbox)
            {
                item.IsChecked = !item.IsChecked;
            }

            // With every row checked, the header shows full and partial is cleared. Otherwise
            // partial is true when at least one row is checked. The same pattern follows each row
            // and checkbox change below.
            if (AllCheckboxSelected())
            {
                IsHalf = false;
                AllCheckButtonIsChecked = true;
            }
            else
            {
                IsHalf = Papers.Count(x => x.IsChecked) != 0;
            }
        }

        public ICommand _checkboxMouseEnterCommand;
        public ICommand CheckboxMouseEnterCommand
        {
            get
            {
                return _checkboxMouseEnterCommand ??
                    (_checkboxMouseEnterCommand = new DelegateCommand<object>(CheckboxMouseEnter));
            }
        }

        /// <summary>
        /// Entering a checkbox with the button held starts a drag and flips that row at once.
        /// Entering with the button released ends any drag. The pointer then counts as inside a
        /// checkbox until CheckboxMouseLeave runs.
        /// </summary>
        private void CheckboxMouseEnter(object obj)
        {
            var item = obj as Paper;
            _mouseInTheCheckbox = true;

            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                _isStartCheckboxDrag = true;
                item.IsChecked = !item.IsChecked;
            }
            else if (Mouse.LeftButton == MouseButtonState.Released)
            {
                _isStartCheckboxDrag = false;
            }

            if (AllCheckboxSelected())
            {
                IsHalf = false;
                AllCheckButtonIsChecked = true;
            }
            else
            {
                IsHalf = Papers.Count(x => x.IsChecked) != 0;
            }
        }

        public ICommand _checkboxMouseLeaveCommand;
        public ICommand CheckboxMouseLeaveCommand
        {
            get
            {
                return _checkboxMouseLeaveCommand ??
                    (_checkboxMouseLeaveCommand = new DelegateCommand<object>(CheckboxMouseLeave));
            }
        }

        /// <summary>
        /// Once the pointer leaves the checkbox, MouseEnter can flip rows again during a drag.
        /// </summary>
        private void CheckboxMouseLeave(object obj)
        {
            _mouseInTheCheckbox = false;
            if (AllCheckboxSelected())
            {
                IsHalf = false;
                AllCheckButtonIsChecked = true;
            }
            else
            {
                IsHalf = Papers.Count(x => x.IsChecked) != 0;
            }
        }

        public ICommand _receivePaperCommand;
        public ICommand ReceivePaperCommand
        {
            get
            {
                return _receivePaperCommand ??
                    (_receivePaperCommand = new DelegateCommand(() =>
                    {
                        // Switching box resets the order, filter and search and loads page 1.
                        // _occuredEventInCode wraps the whole sequence, so the filter reset in
                        // InitTableOrderStatus does not also start a reload through Selected.
                        _occuredEventInCode = true;
                        ChangePaperType(PaperType.Receive);
                        InitTableOrderStatus();
                        ClearSearchTexts();
                        ReLoadPapers(PaperType.Receive, 1, (int)this.PaperViewCountType, PaperSearchType.None, PaperFilterType.None);
                        PaperCountPanelVisibility = Visibility.Visible;
                        _occuredEventInCode = false;
                    }));
            }
        }

        public ICommand _sentPaperCommand;
        public ICommand SentPaperCommand
        {
            get
            {
                return _sentPaperCommand ??
                    (_sentPaperCommand = new DelegateCommand(() =>
                    {
                        _occuredEventInCode = true;
                        ChangePaperType(PaperType.Send);
                        InitTableOrderStatus();
                        ClearSearchTexts();
                        ReLoadPapers(PaperType.Send, 1, (int)this.PaperViewCountType, PaperSearchType.None, PaperFilterType.None);
                        PaperCountPanelVisibility = Visibility.Collapsed;
                        _occuredEventInCode = false;
                    }));
            }
        }

        public ICommand _allPaperCommand;
        public ICommand AllPaperCommand
        {
            get
            {
                return _allPaperCommand ??
                    (_allPaperCommand = new DelegateCommand(() =>
                    {
                        _occuredEventInCode = true;
                        ChangePaperType(PaperType.All);
                        InitTableOrderStatus();
                        ClearSearchTexts();
                        ReLoadPapers(PaperType.All, 1, (int)this.PaperViewCountType, PaperSearchType.None, PaperFilterType.None);
                        PaperCountPanelVisibility = Visibility.Visible;
                        _occuredEventInCode = false;
                    }));
            }
        }

        public ICommand _subjectClickCommand;
        public ICommand SubjectClickCommand
        {
            get
            {
                return _subjectClickCommand ??
                    (_subjectClickCommand = new DelegateCommand<object>(SubjectClicked));
            }
        }

        /// <summary>
        /// Opens the detail window for a row, or brings forward one already open for the same note
        /// number. An unread row is marked read first, which lowers both the global badge and
        /// NewPaperCount by one. A new window is created only after the detail loads;
        /// AdjustWindowLocation places it, and its view model is tracked until it closes.
        /// </summary>
        private void SubjectClicked(object obj)
        {
            Paper paper = obj as Paper;

            var windows = GlobalFunc.FindWindows<ReadPaperWindow>();

            ReadPaperWindow readPaper = null;
            ReadPaperViewModel readPaperViewModel = null;

            // When no detail view models are tracked, or no detail windows are open, the next new
            // window docks beside this one again.
            if (this.CurrentReadPaperViewModels.Count < 1)
            {
                this.IsPaperPositionChanged = true;
            }

            if (!paper.IsRead)
            {
                DecreasePaperCount(1);
                this.ReadPaper(paper.No);
            }

            if (windows != null)
            {
                if (windows.Count < 1)
                {
                    this.IsPaperPositionChanged = true;
                }

                // 이미 열린 상세 창이 있는지 찾음
                foreach (var wnd in windows)
                {
                    var item = wnd as ReadPaperWindow;

                    if (item.PaperNo == paper.No)
                    {
                        readPaper = item;
                        break;
                    }
                }
            }

            if (readPaper == null)
            {
                // 새로운 윈도우를 배정
                this.PaperService.DetailPaperAsync(paper.No)
                    .ContinueWith(
                        (p) =>
                        {
                            var loadedPaper = p.Result;

                            // Reads IsPaperPositionChanged and clears it, so only the first new
                            // detail after a reset is docked. Later details get the default
                            // ReadPaper settings.
                            var settings = this.AdjustWindowLocation(this);

                            readPaperViewModel = new ReadPaperViewModel(this, settings, loadedPaper);
                            readPaper = new ReadPaperWindow(readPaperViewModel);

                            readPaper.WindowState = WindowState.Normal;
                            readPaper.Show();
                            readPaper.Activate();

                            this.IsPaperPositionChanged = false;

                            if (readPaperViewModel != null)
                            {
                                readPaperViewModel.Closed += new EventHandler(ReadPaperViewModel_Closed);
                                this.CurrentReadPaperViewModels.Add(readPaperViewModel);
                            }

                        },
                    TaskScheduler.FromCurrentSynchronizationContext());
            }
            else // 이미 열린 상세 창을 보여줌
            {
                readPaper.WindowState = WindowState.Normal;
                readPaper.Show();
                readPaper.Activate();
            }
        }

        private Paper Load(string no)
        {
            try
            {
                return this.PaperService.DetailPaperAsync(no).Result;
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }

            return null;
        }

        /// <summary>
        /// Builds settings for a new 450 by 626 detail window. It docks to the right of this window
        /// when IsPaperPositionChanged is set, and otherwise uses the default ReadPaper settings. A
        /// null view model also gets the defaults. Both non-null paths clear the flag.
        /// </summary>
        private WindowSettings AdjustWindowLocation(PaperViewModel paperWindowViewModel)
        {
            var isFirstShowOfPaperWindow = paperWindowViewModel == null;

            if (isFirstShowOfPaperWindow)
            {
                return new WindowSettings("ReadPaper", 450, 626, 0, 0, true, true);
            }

            if (paperWindowViewModel.IsPaperPositionChanged)
            {
                paperWindowViewModel.IsPaperPositionChanged = false;
                return new WindowSettings("ReadPaper", paperWindowViewModel.WindowSettings, WindowSettingsDockLocation.Right, 450, 626, false);
            }

            paperWindowViewModel.IsPaperPositionChanged = false;
            return new WindowSettings("ReadPaper", 450, 626, 0, 0, true, true);
        }

        public ICommand _checkButtonClickCommand;
        public ICommand CheckButtonClickCommand
        {
            get
            {
                return _checkButtonClickCommand ??
                    (_checkButtonClickCommand = new DelegateCommand<object>(PaperChecked));
            }
        }

        /// <summary>
        /// Flips one row's check after a click on its checkbox, then recomputes the header state.
        /// The Papers notification refreshes bindings that read the list as a whole.
        /// </summary>
        private void PaperChecked(object obj)
        {
            Paper item = obj as Paper;
            item.IsChecked = !item.IsChecked;

            OnPropertyChanged("Papers");

            if (AllCheckboxSelected())
            {
                IsHalf = false;
                AllCheckButtonIsChecked = true;
            }
            else
            {
                IsHalf = Papers.Count(x => x.IsChecked) != 0;
            }
        }

        private ICommand _allCheckButtonClickCommand;
        public ICommand AllCheckButtonClickCommand
        {
            get
            {
                return _allCheckButtonClickCommand ??
                    (_allCheckButtonClickCommand = new DelegateCommand<object>(AllCheckButtonClicked));
            }
        }

        /// <summary>
        /// Sets every row to the header box's bool state, and a non-bool argument throws on the
        /// unboxing cast. Checking all rows makes the header full. Unchecking all rows leaves
        /// partial false.
        /// </summary>
        private void AllCheckButtonClicked(object obj)
        {
            AllCheckboxHalfStatus = "";
            foreach (Paper item in Papers)
            {
                item.IsChecked = (bool)obj;
            }

            if (AllCheckboxSelected())
            {
                IsHalf = false;
                AllCheckButtonIsChecked = true;
            }
            else
            {
                IsHalf = Papers.Count(x => x.IsChecked) != 0;
            }

            OnPropertyChanged("Papers");
        }

        public ICommand _backupButtonClickCommand;
        public ICommand BackupButtonClickCommand
        {
            get
            {
                return _backupButtonClickCommand ??
                    (_backupButtonClickCommand = new DelegateCommand(() =>
                    {
                        var backupWindow = new PaperBackup();
                        backupWindow.Show();
                    }));
            }
        }

        /// <summary>
        /// Starts a search on page 1 with no sort, keeping the current filter. In Detail mode the
        /// argument must be a dictionary holding all four keys, or the indexer throws; in Normal
        /// mode it is the text. Blank criteria still reload but end search mode, so pushed notes
        /// can be added to the list again.
        /// </summary>
        public ICommand _searchButtonClickCommand;
        public ICommand SearchButtonClickCommand
        {
            get
            {
                return _searchButtonClickCommand ??
                    (_searchButtonClickCommand = new DelegateCommand<object>((s) =>
                    {
                        _isSearching = true;

                        if (this.PaperSearchMode == PaperSearchMode.Detail)
                        {
                            var combineSearch = s as Dictionary<PaperSearchType, string>;
                            this.SearchSendMan = combineSearch[PaperSearchType.Sender];
                            this.SearchRecevieMan = combineSearch[PaperSearchType.Receiver];
                            this.SearchTitle = combineSearch[PaperSearchType.Title];
                            this.SearchContent = combineSearch[PaperSearchType.Content];

                            if (string.IsNullOrWhiteSpace(SearchSendMan)
                                    && string.IsNullOrWhiteSpace(SearchRecevieMan)
                                    && string.IsNullOrWhiteSpace(SearchTitle)
                                    && string.IsNullOrWhiteSpace(SearchContent))
                            {
                                _isSearching = false;
                            }

                            ReLoadPapers(this.PaperType,
                                         1,
                                         (int)this.PaperViewCountType,
                                         this.PaperSearchType,
                                         this.PaperFilterType,
                                         OrderColType.None,
                                         OrderBy.None,
                                         "",
                                         combineSearch);
                        }
                        else
                        {
                            this.SearchText = s as string;

                            if (string.IsNullOrWhiteSpace(SearchText))
                            {
                                _isSearching = false;
                            }

                            ReLoadPapers(this.PaperType,
                                         1,
                                         (int)this.PaperViewCountType,
                                         this.PaperSearchType,
                                         this.PaperFilterType,
                                         OrderColType.None,
                                         OrderBy.None,
                                         this.SearchText);
                        }
                    }));
            }
        }

        /// <summary>
        /// Sends the new state as "Y" or "N" without waiting, so marking an important note sends
        /// "N", and then flips the row. The flip is mirrored into an open detail for the same note.
        /// Tracked detail view models are searched first, and the data contexts of all windows are
        /// searched only when none are tracked.
        /// </summary>
        public ICommand _stampImportantPaperCommand;
        public ICommand StampImportantPaperCommand
        {
            get
            {
                return _stampImportantPaperCommand ??
                    (_stampImportantPaperCommand = new DelegateCommand<object>((obj) =>
                    {
                        var paper = obj as Paper;

                        PaperService.StampImportantPaperAsync(paper.No, paper.IsImportant ? "N" : "Y");
                        paper.IsImportant = !paper.IsImportant;

                        // 상세에 해당 페이지가 있으면
                        if (this.CurrentReadPaperViewModels.Count > 0)
                        {
                            var readPaperMatch = this.CurrentReadPaperViewModels.Find((x) =>
                            {
                                return x.PaperNo == paper.No;
                            });

                            if (readPaperMatch != null)
                            {
                                readPaperMatch.IsImportant = !readPaperMatch.IsImportant;
                            }
                        }
                        else
                        {
                            var readPaperMatch = GlobalFunc.FindDataContextsOnWindows<ReadPaperViewModel>()?.Find((x) =>
                            {
                                return x.PaperNo == paper.No;
                            });

                            if (readPaperMatch != null)
                            {
                                readPaperMatch.IsImportant = !readPaperMatch.IsImportant;
                            }
                        }



                        OnPropertyChanged("Papers");
                    }));
            }
        }

        public ICommand _recevieTimeOrderCommand;
        public ICommand RecevieTimeOrderCommand
        {
            get
            {
                return _recevieTimeOrderCommand ??
                    (_recevieTimeOrderCommand = new DelegateCommand<object>(RecevieTimeOrderClicked));
            }
        }

        /// <summary>
        /// Sorts by send date. The argument is the column toggle state, and Order turns it into the
        /// sort direction.
        /// </summary>
        private void RecevieTimeOrderClicked(object obj)
        {
            this.OrderColType = OrderColType.SendDate;
            IsTitleOrderIsChecked = false;
            IsSenderNameOrderIsChecked = false;
            IsReceiverNameOrderIsChecked = false;
            IsTitleOrderVisible = false;
            IsRecevieTimeOrderVisible = true;
            IsSenderNameOrderVisible = false;
            IsReceiverNameOrderVisible = false;
            Order(obj);
        }

        public ICommand _titleOrderCommand;
        public ICommand TitleOrderCommand
        {
            get
            {
                return _titleOrderCommand ??
                    (_titleOrderCommand = new DelegateCommand<object>(TitleOrderClicked));
            }
        }

        private void TitleOrderClicked(object obj)
        {
            this.OrderColType = OrderColType.Subject;
            IsRecevieTimeOrderIsChecked = false;
            IsSenderNameOrderIsChecked = false;
            IsReceiverNameOrderIsChecked = false;
            IsTitleOrderVisible = true;
            IsRecevieTimeOrderVisible = false;
            IsSenderNameOrderVisible = false;
            IsReceiverNameOrderVisible = false;
            Order(obj);
        }

        public ICommand _senderNameOrderCommand;
        public ICommand SenderNameOrderCommand
        {
            get
            {
                return _senderNameOrderCommand ??
                    (_senderNameOrderCommand = new DelegateCommand<object>(SenderNameOrderClicked));
            }
        }

        private void SenderNameOrderClicked(object obj)
        {
            this.OrderColType = OrderColType.SenderUserName;
            IsRecevieTimeOrderIsChecked = false;
            IsReceiverNameOrderIsChecked = false;
            IsTitleOrderIsChecked = false;
            IsTitleOrderVisible = false;
            IsRecevieTimeOrderVisible = false;
            IsReceiverNameOrderVisible = false;
            IsSenderNameOrderVisible = true;
            Order(obj);
        }

        public ICommand _receiverNameOrderCommand;
        public ICommand ReceiverNameOrderCommand
        {
            get
            {
                return _receiverNameOrderCommand ??
                    (_receiverNameOrderCommand = new DelegateCommand<object>(ReceiverNameOrderClicked));
            }
        }

        private void ReceiverNameOrderClicked(object obj)
        {
            this.OrderColType = OrderColType.ReceiverUserName;
            IsRecevieTimeOrderIsChecked = false;
            IsTitleOrderIsChecked = false;
            IsSenderNameOrderIsChecked = false;
            IsTitleOrderVisible = false;
            IsRecevieTimeOrderVisible = false;
            IsSenderNameOrderVisible = false;
            IsReceiverNameOrderVisible = true;
            Order(obj);
        }

        public ICommand _stateOrderCommand;
        public ICommand StateOrderCommand
        {
            get
            {
                return _stateOrderCommand ??
                    (_stateOrderCommand = new DelegateCommand<object>(StateOrderClicked));
            }
        }

        /// <summary>
        /// The state column filters rather than sorts: a false toggle lists only important notes,
        /// and a true toggle lists only notes with attachments. The sort column and direction are
        /// kept and the current page reloads. PaperFilterType is announced inside the
        /// _occuredEventInCode window, so Selected does not reload a second time.
        /// </summary>
        private void StateOrderClicked(object obj)
        {
            _occuredEventInCode = true;
            var isEqual = ((bool)obj == false);

            if (isEqual)
            {
                this.PaperFilterType = PaperFilterType.Important;
            }
            else
            {
                this.PaperFilterType = PaperFilterType.IsAttach;
            }

            IsRecevieTimeOrderIsChecked = false;
            IsTitleOrderIsChecked = false;
            IsSenderNameOrderIsChecked = false;
            IsTitleOrderVisible = false;
            IsRecevieTimeOrderVisible = false;
            IsSenderNameOrderVisible = false;
            ReloadCurrentPage();

            OnPropertyChanged("PaperFilterType");
            _occuredEventInCode = false;
        }

        public ICommand _readDateClickCommand;
        public ICommand ReadDateClickCommand
        {
            get
            {
                // For notes where CanDetailView is set, shows the read-status window for the
                // note's McNo. A window already open for the same McNo is activated. A window open
                // for another note is closed and replaced by a new one.
                return _readDateClickCommand ??
                    (_readDateClickCommand = new DelegateCommand<object>((obj) =>
                    {
                        var paper = obj as Paper;

                        if (paper.CanDetailView)
                        {
                            var paperUnreadUsersDetailWindow = GlobalFunc.FindWindow<PaperUnreadUsersDetailWindow>() as PaperUnreadUsersDetailWindow;
                            if (paperUnreadUsersDetailWindow != null && paperUnreadUsersDetailWindow.PaperNo == paper.McNo)
                            {
                                paperUnreadUsersDetailWindow.Activate();
                                return;
                            }
                            else
                            {
                                paperUnreadUsersDetailWindow?.Close();

                                var paperUnreadUsersDetailWindowNew = new PaperUnreadUsersDetailWindow(paper.McNo);
                                paperUnreadUsersDetailWindowNew.Show();
                                paperUnreadUsersDetailWindowNew.Activate();
                            }
                        }
                    }));
            }
        }

        /// <summary>
        /// True when no row is unchecked, so an empty list counts as all selected.
        /// </summary>
        private bool AllCheckboxSelected()
        {
            foreach (Paper item in Papers)
            {
                if (item.IsChecked == false)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// A pushed note fits the list only on page 1 with no search in effect, which matches
        /// AddPaperToList inserting at the top.
        /// </summary>
        public bool CanAddPaperToList()
        {
            return CurrentPick == 1 && _isSearching == false;
        }

        public bool CanIncreaseAllPaperCount()
        {
            return _isSearching == false;
        }

        /// <summary>
        /// Runs on the UI thread and inserts the note at the top. Once the page grows past its
        /// size, the last row is dropped: an 11th row on a Ten page removes the bottom one.
        /// AllPaperCount, NewPaperCount and Pages are not changed here.
        /// </summary>
        public void AddPaperToList(Paper paper)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(
                () =>
                {
                    Papers.Insert(0, paper);

                    if ((PaperViewCountType == PaperViewCountType.Ten && Papers.Count > 10)
                    || (PaperViewCountType == PaperViewCountType.Fifteen && Papers.Count > 15)
                    || (PaperViewCountType == PaperViewCountType.Twenty && Papers.Count > 20))
                    {
                        Papers.RemoveAt(Papers.Count - 1);
                    }

                    if (IsNoList)
                    {
                        IsNoList = false;
                    }
                },
                DispatcherPriority.Normal);
        }

        /// <summary>
        /// Alarms that are null, or whose type is not "cmsg", are ignored. For the received and all
        /// boxes, the current page reloads with its search, filter and order, so a new note appears
        /// through an ordinary load.
        /// </summary>
        private void OnNotifyAlarmEvent(object sender, EventArgs e)
        {
            var aEvent = e as NotifyAlarmArgs;

            var alarm = aEvent?.Alarm;
            if (alarm == null)
            {
                return;
            }

            if (alarm.Type.Equals("cmsg") == false)
            {
                return;
            }

            // Alarms arrive on the socket's thread, and ReLoadPapers must start on the UI thread.
            if (this.PaperType == PaperType.Receive || this.PaperType == PaperType.All)
            {
                DispatcherHelper.CheckBeginInvokeOnUI(ReloadCurrentPage);
            }
        }

        /// <summary>
        /// Reloads CurrentPick with all current criteria, so it must run on the UI thread like
        /// ReLoadPapers. It first raises the search-text notifications, so the search boxes show
        /// the texts this reload sends.
        /// </summary>
        public void ReloadCurrentPage()
        {
            if (this.PaperSearchMode == PaperSearchMode.Detail)
            {
                Dictionary<PaperSearchType, string> combineSearch = new Dictionary<PaperSearchType, string>();
                combineSearch[PaperSearchType.Sender] = SearchSendMan;
                combineSearch[PaperSearchType.Receiver] = SearchRecevieMan;
                combineSearch[PaperSearchType.Title] = SearchTitle;
                combineSearch[PaperSearchType.Content] = SearchContent;
                OnPropertyChanged("SearchSendMan");
                OnPropertyChanged("SearchRecevieMan");
                OnPropertyChanged("SearchTitle");
                OnPropertyChanged("SearchContent");
                ReLoadPapers(this.PaperType,
                             CurrentPick,
                             (int)this.PaperViewCountType,
                             this.PaperSearchType,
                             this.PaperFilterType,
                             this.OrderColType,
                             this.OrderBy,
                             "",
                             combineSearch);
            }
            else
            {
                OnPropertyChanged("SearchText");
                ReLoadPapers(this.PaperType,
                             CurrentPick,
                             (int)this.PaperViewCountType,
                             this.PaperSearchType,
                             this.PaperFilterType,
                             this.OrderColType,
                             this.OrderBy,
                             SearchText);
            }
        }
    }
}

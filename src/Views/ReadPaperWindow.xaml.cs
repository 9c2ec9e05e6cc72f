/*
 * Shows one paper, built either from a ready view model or, for a notification, from a bare Paper.
 * The view-model path marks the window loaded at once. The Paper path binds an initial view model
 * and leaves _isLoaded false, so the first activation fetches the full detail through PaperService
 * and rebinds. After that fetch, the paper may be unbolded in an open PaperWindow and the main
 * window's new-paper count lowered, and then the location is saved.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Messenger.Models;
using Messenger.ViewModels;

using System.Threading.Tasks;


namespace Messenger.Views
{
    /// <summary>
    /// ReadPaperWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ReadPaperWindow : PaperBaseWindow
    {
        /// <summary>
        /// Gates the detail fetch in ReadPaperWindow_Activated; it is set once a view model with
        /// the fetched paper is bound.
        /// </summary>
        private bool _isLoaded = false;
        private IPaperService paperService = new PaperService();
        private System.Timers.Timer timer = new System.Timers.Timer();
        private System.Diagnostics.Stopwatch _dataLoadingStopwatch = new System.Diagnostics.Stopwatch();

        public string PaperNo { get; private set; } = "";

        /// <summary>
        /// Set only by the Paper constructor and reused for the view model built after the fetch;
        /// the other constructor leaves it null but never fetches.
        /// </summary>
        private Commons.WindowSettings windowSettings;


        public ReadPaperWindow(ReadPaperViewModel readPaperViewModel)
        {
            InitializeComponent();

            this.DataContext = readPaperViewModel;
            PaperNo = readPaperViewModel.PaperNo;
            this.Activated += new EventHandler(ReadPaperWindow_Activated);
            _isLoaded = true;

            ChangeWindowStateButton();
        }


        /// <summary>
        /// Notify Show 를 통한 창 정보를 보여줄때
        /// </summary>
        /// <param name="paper"></param>
        public ReadPaperWindow(Paper paper)
        {
            InitializeComponent();

            this.Activated += new EventHandler(ReadPaperWindow_Activated);

            PaperNo = paper.No;

            try
            {
                windowSettings = new Commons.WindowSettings("ReadPaper", 450, 626, 0, 0, true, true);
                ChangeWindowStateButton();

                // performance를 고려하여 최말단에서 paperService을 호출
                // 전체 정보를 상위 class에서 set 하지 않도록
                // 자원이 필요할 때 당사자 object에 가서 값을 set 해줌으로써 object inside의 독립성을 보장한다
                this.DataContext = new ReadPaperViewModel(null, windowSettings, paper);
            }
            catch (Exception ex)
            {
                Commons.Logger.Error(ex);
            }
        }


        private void ReadPaperWindow_Activated(object sender, EventArgs e)
        {
            if (_isLoaded == false)
            {
                // The continuation runs on the UI context captured here, so it may replace
                // DataContext and change button visibility.
                paperService.DetailPaperAsync(PaperNo).ContinueWith(p =>
                {
                    Paper paper = p.Result;
                    ReadPaperViewModel readPaperViewModel = new ReadPaperViewModel(null, windowSettings, paper);
                    this.DataContext = readPaperViewModel;

                    this.WindowState = WindowState.Normal;
                    ChangeWindowStateButton();

                    // Unread papers, and papers whose view model reports IsMyMessage, are unbolded
                    // in the list and lower the count by one.
                    if (!readPaperViewModel.IsRead || readPaperViewModel.IsMyMessage)
                    {
                        UnBolodPaper();
                        DecreasePaperCount(1);
                    }
                    readPaperViewModel.SaveLocation();
                    _isLoaded = true;
                }, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
            }
        }


        /// <summary>
        /// 새쪽지 카운트를 1 줄임
        /// </summary>
        private static void DecreasePaperCount(Int32 cnt)
        {
            // Parses the stored count, subtracts and clamps at zero before writing it back as
            // text: "3" with cnt 1 gives "2", and "0" gives -1, stored as "0".
            String cntString = Count.Instance().PaperCnt;
            Int32 newCount = Int32.Parse(cntString);
            newCount -= cnt;

            if (newCount < 0)
            {
                newCount = 0;
            }
            Count.Instance().PaperCnt = newCount.ToString();
            MainWindow main = Application.Current.MainWindow as MainWindow;

            main.SetPaperCount();
        }


        /// <summary>
        /// << 볼드 처리 해제 >>
        /// PaperWindow는 로딩 후 처리 
        /// </summary>
        private void UnBolodPaper()
        {
            // With no PaperWindow open, the null checks skip the unbolding.
            Window window = Commons.Utils.GlobalFunc.FindWindow<PaperWindow>();
            PaperViewModel paperWindowModel = window?.DataContext as PaperViewModel;
            paperWindowModel?.ReadPaper(PaperNo); // 해당 쪽지 볼드 해제
        }


        /// <summary>
        /// 창 상단 최대화, 최소화 버튼 컨트롤
        /// </summary>
        private void ChangeWindowStateButton()
        {
            // A minimized window leaves both buttons as they were.
            if (this.WindowState == System.Windows.WindowState.Normal)
            {
                normalizeButton.Visibility = System.Windows.Visibility.Collapsed;
                maximizeButton.Visibility = System.Windows.Visibility.Visible;
            }
            else if(this.WindowState == System.Windows.WindowState.Maximized)
            {
                normalizeButton.Visibility = System.Windows.Visibility.Visible;
                maximizeButton.Visibility = System.Windows.Visibility.Collapsed;
            }
        }


        private void readPaperWindow_StateChanged(object sender, EventArgs e)
        {
            // Records the width for PaperBaseWindow's placement when a maximized window is dragged
            // out.
            NormalModeWidth = this.ActualWidth;
            ChangeWindowStateButton();
        }
    }
}

using System.Windows;
using System.Windows.Input;
using System.Reflection;
using Messenger.Commons.Utils;
using Messenger.Models;

namespace Messenger.Views
{
    /// <summary>
    /// MessengerInfoWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MessengerInfoWindow : Window
    {
        public event System.EventHandler CloseEvent;
        private bool _closing;

        // Messenger 정보창 생성자
        public MessengerInfoWindow(MainWindow parent)
        {
            InitializeComponent();
            // 기본으로 보여질 창 위치 설정
            if (!parent.WindowState.Equals(WindowState.Maximized))
            {
                this.Left = GlobalFunc.GetCreateWinLeftPos(parent, this.Width);
                this.Top = parent.Top;
            }
            else
            {
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            // ProductVersion describes the entry assembly, while the date below comes from the
            // assembly that holds this class.
            UIVersion.Text = System.Windows.Forms.Application.ProductVersion;

            var assemblyVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            // Build counts days from the base date and Revision counts two-second units since
            // midnight. For example, Build 100 and Revision 21600 give 100 days after the base
            // date at 12:00; only the date is shown.
            var updateDate = new System.DateTime(2000, 1, 1)
                                    .AddDays(assemblyVersion.Build)
                                    .AddSeconds(assemblyVersion.Revision * 2);
            UpdateDate.Text = string.Format("{0: yyyy.MM.dd}", updateDate);
        }

        /// <summary>
        /// Messenger 정보창 - 닫기 이벤트 처리
        /// </summary>
        /// <param name="sender"></param>
        private void OnCloseBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// 정보가 표시되는 바탕 부분에서 마우스가 눌리는 이벤트를 처리합니다. 
        /// </summary>
        /// <param name="sender">이벤트 발생 객체</param>
        /// <param name="e">이벤트 파라미터</param>
        private void StatusBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held down, which this handler guarantees.
            DragMove();
        }
        /// <summary>
        /// 이 창의 Key 처리를 리스너에서 처리
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnKeyHandle(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key.CompareTo(System.Windows.Input.Key.Escape) == 0)
            {
                this.Close();
                e.Handled = true;
            }
        }

        /// <summary>
        /// 메신저 정보창 닫았을 때 발생
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closed(object sender, System.EventArgs e)
        {
            // Raised on every close path: the close button, Escape, and losing activation.
            CloseEvent(this, new System.EventArgs());
        }
        /// <summary>
        /// 메신저 정보창 포커스를 잃었을 때
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Deactivated(object sender, System.EventArgs e)
        {
            // Clicking outside the window closes it. Closing deactivates the window too, and Close
            // may not be called again while closing.
            if (!_closing)
                Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _closing = true;
        }
    }
}

using System.Windows;
using System.Windows.Input;

namespace Messenger.Views
{
    /// <summary>
    /// Shows who has read one sent paper, and when. The view model loads the read receipts when
    /// it is created.
    /// </summary>
    public partial class PaperUnreadUsersDetailWindow : Window
    {
        public string PaperNo { get; private set; }

        public PaperUnreadUsersDetailWindow(string paperNo)
        {
            InitializeComponent();
            PaperNo = paperNo;
            DataContext = new PaperUnreadUsersDetailViewModel(paperNo);
        }

        private void OnCloseBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void OnKeyHandle(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
                e.Handled = true;
            }
        }
    }
}

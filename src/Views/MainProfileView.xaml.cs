using Messenger.Commons.Extensions;
using Messenger.Models;
using Messenger.ViewModels;
using System.Windows.Controls;
using System.Windows.Input;

namespace Messenger.Views
{
    /// <summary>
    /// MainProfileView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MainProfileView : UserControl
    {
        private MainWindow _mainWindow;

        public MainProfileView(MainWindow mainWindow)
        {
            InitializeComponent();

            _mainWindow = mainWindow;
            User user;
            // TryGetValue leaves user null when the signed-in user's number is missing from
            // UserMap, and MyInfoViewModel then receives null.
            Office.Instance().UserMap.TryGetValue(Auth.Instance().UserSeq, out user);
            var viewModel = new MyInfoViewModel(user, null);
            DataContext = viewModel;
        }

        private void Profile_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _mainWindow.CreateProFileWin();
        }
    }
}

using Messenger.Commons.Extensions;
using Messenger.Models;
using Messenger.ViewModels;
using System.Windows;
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
            // The view is made with the main window, before any sign-in; it takes the signed-in
            // user when it is shown.
            IsVisibleChanged += OnIsVisibleChanged;
        }

        /// <summary>
        /// The main screen is shown after each sign-in (MainWindow.LoginComplete), when the user's
        /// node exists (RESConnUserSeq → Office.MakeMyInfo); a new sign-in brings a new node.
        /// </summary>
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            User user;
            if (!IsVisible || Auth.Instance().UserSeq == null || !Office.Instance().UserMap.TryGetValue(Auth.Instance().UserSeq, out user))
                return;

            MyInfoViewModel current = DataContext as MyInfoViewModel;
            if (current == null || current.Member != user)
                DataContext = new MyInfoViewModel(user, null);
        }

        private void Profile_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _mainWindow.CreateProFileWin();
        }
    }
}

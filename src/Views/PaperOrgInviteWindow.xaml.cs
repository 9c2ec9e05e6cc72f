/*
 * Receiver-picker window that hands the sending paper's view model to its tree view, takes its
 * geometry from that model's window settings (docked right, 350 by 488) and binds to itself.
 */
using System.Windows;
using System.Windows.Controls;

using Messenger.Commons;
using Messenger.ViewModels;


namespace Messenger.Views
{
    /// <summary>
    /// PaperOrgInviteWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class PaperOrgInviteWindow : PaperBaseWindow
    {
        public WindowSettings WindowSettings { get; private set; }


        public PaperOrgInviteWindow(SendingPaperViewModel sendingPaperViewModel)
        {
            InitializeComponent();
            this.TreeView.SendingPaperViewModel = sendingPaperViewModel;

            // Set before the DataContext, whose bindings read the geometry once.
            WindowSettings = new WindowSettings("PaperOrgInviteWindow", sendingPaperViewModel.WindowSettings,
                WindowSettingsDockLocation.Right, 350, 488);
            // Bindings reach WindowSettings through the window itself.
            this.DataContext = this;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

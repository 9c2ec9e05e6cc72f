using System.Windows;
using System.Windows.Controls;

using Messenger.ViewModels;


namespace Messenger.Views
{
    /// <summary>
    /// PaperWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class PaperWindow : PaperBaseWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see 
        /// cref="PaperWindow"/> class.
        /// </summary>
        public PaperWindow()
        {
            this.InitializeComponent();

            this.DataContext = new PaperViewModel();
        }
    }
}

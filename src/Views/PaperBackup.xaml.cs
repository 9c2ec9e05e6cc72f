using System.Windows;
using System.Windows.Controls;

using Messenger.ViewModels;
using Messenger.Views;

using Microsoft.Win32;

namespace Messenger.Views
{
    /// <summary>
    /// PaperBackup.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class PaperBackup : PaperBaseWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see 
        /// cref="PaperBackup"/> class.
        /// </summary>
        public PaperBackup()
        {
            this.InitializeComponent();

            // The view model is set after InitializeComponent, so the XAML bindings resolve
            // against it once it is assigned.
            this.DataContext = new PaperBackupViewModel();
        }

    }
}

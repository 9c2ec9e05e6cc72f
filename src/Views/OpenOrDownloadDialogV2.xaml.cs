using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Messenger.Commons;
using Messenger.ViewModels;
using Microsoft.Win32;

namespace Messenger.Views
{
    /// <summary>
    /// The open-or-download dialog for one paper backup file. Open saves the file under the temp
    /// folder and starts it with its associated program; Download saves it where the user
    /// chooses. The file is fetched by its download key. The dialog closes once the file is
    /// written, and stays open after a failure.
    /// </summary>
    public partial class OpenOrDownloadDialogV2 : Window
    {
        private readonly OpenOrDownloadDialogConfig _config;
        private readonly BackupFileInfo _backupFile;
        private readonly IPaperService _paperService = new PaperService();

        public OpenOrDownloadDialogV2(OpenOrDownloadDialogConfig config, BackupFileInfo backupFile)
        {
            InitializeComponent();
            _config = config;
            _backupFile = backupFile;

            Title = config.Caption;
            CaptionText.Text = config.Caption;
            FileNameText.Text = config.FileName;
            FileSizeText.Text = config.FileSize;
        }

        private void OpenButtonOnClick(object sender, RoutedEventArgs e)
        {
            Download(Path.Combine(Path.GetTempPath(), _config.FileName), true);
        }

        private void DownloadButtonOnClick(object sender, RoutedEventArgs e)
        {
            var saveFileDialog = new SaveFileDialog { FileName = _config.FileName };
            if (saveFileDialog.ShowDialog(this) == true)
            {
                Download(saveFileDialog.FileName, false);
            }
        }

        /// <summary>
        /// The service downloads synchronously, so it runs on the thread pool; Open and Download
        /// are disabled meanwhile, and the continuation runs on the UI thread.
        /// </summary>
        private void Download(string path, bool open)
        {
            SetButtonsEnabled(false);

            string downloadKey = _backupFile.DownloadKey;
            Task.Factory.StartNew(() => _paperService.DownloadBackupFileUsingDialog(downloadKey, path))
                .ContinueWith(task =>
                {
                    // Closed by the user while the file was being fetched: the result is dropped.
                    if (!IsVisible)
                        return;

                    try
                    {
                        if (task.IsFaulted)
                            throw task.Exception.GetBaseException();

                        if (open)
                            Process.Start(path);

                        Close();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex.Message);
                        SetButtonsEnabled(true);
                        ConfirmBoxWindow.Show(this, Application.Current.FindResource("STR_ERROR_ALARM").ToString(),
                            Application.Current.FindResource("STR_DOWNLOAD_ERROR").ToString(), true);
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void SetButtonsEnabled(bool enabled)
        {
            OpenBtn.IsEnabled = enabled;
            DownloadBtn.IsEnabled = enabled;
        }

        private void CancelButtonOnClick(object sender, RoutedEventArgs e)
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

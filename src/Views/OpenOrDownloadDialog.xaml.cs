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
    /// Asks whether a paper attachment (or all of a paper's attachments as one zip) should be
    /// opened or saved, then fetches it and does so. Open saves it under the temp folder and
    /// starts it with its associated program; Download saves it where the user chooses. The
    /// dialog closes once the file is written, and stays open after a failure.
    /// </summary>
    public partial class OpenOrDownloadDialog : Window
    {
        private readonly OpenOrDownloadDialogConfig _config;
        private readonly AttachFiledownEventArgs _args;
        private readonly IPaperService _paperService = new PaperService();

        public OpenOrDownloadDialog(OpenOrDownloadDialogConfig config, AttachFiledownEventArgs args)
        {
            InitializeComponent();
            _config = config;
            _args = args;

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
        /// Open and Download are disabled while the file is fetched; the continuation runs on the
        /// UI thread.
        /// </summary>
        private void Download(string path, bool open)
        {
            SetButtonsEnabled(false);

            _paperService.DownLoadAttachFileAsync(_args.McNo, _args.FileNo, _args.IsZip)
                .ContinueWith(task =>
                {
                    // Closed by the user while the file was being fetched: the result is dropped.
                    if (!IsVisible)
                        return;

                    try
                    {
                        FileParameter file = task.Result;
                        if (file == null)
                            throw new ApplicationException("attachment download failed: " + _args.McNo + "/" + _args.FileNo);

                        File.WriteAllBytes(path, file.File);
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

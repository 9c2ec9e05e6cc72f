using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Messenger.Models;
using Messenger.ViewModels;

namespace Messenger.Views
{
    /// <summary>
    /// A small popup listing a paper's attachments with their sizes. The caller places it at the
    /// mouse and passes the paper window's bounds; once its size is known it is pulled back
    /// inside those bounds. Clicking elsewhere or Escape closes it.
    /// </summary>
    public partial class FileListSummaryWindow : Window
    {
        private bool _closing;

        public double ParentWidth { get; set; }
        public double ParentHeight { get; set; }
        public double ParentLeft { get; set; }
        public double ParentTop { get; set; }

        public FileListSummaryWindow(Paper paper, List<AttachedFile> fileList)
        {
            InitializeComponent();
            SubjectText.Text = paper.Subject;
            FileList.ItemsSource = fileList;
        }

        /// <summary>
        /// A popup that would run past the right or bottom edge of the paper window is moved left
        /// or up so that it ends at that edge, but never past the window's left or top edge.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            double right = ParentLeft + ParentWidth;
            double bottom = ParentTop + ParentHeight;

            if (Left + ActualWidth > right)
                Left = Math.Max(ParentLeft, right - ActualWidth);
            if (Top + ActualHeight > bottom)
                Top = Math.Max(ParentTop, bottom - ActualHeight);
        }

        /// <summary>
        /// Closing deactivates the window too, and Close may not be called again while closing.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            if (!_closing)
                Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _closing = true;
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

/*
 * Shows a list of attached files and passes the user's choice to a bound command. Items arrive
 * through the AvailableItems dependency property, and each change runs a callback that shows or
 * hides the download-all button and the attachment panel and writes the item count. The image
 * button sends the whole collection to FileSelectedCommand, while each per-file button sends only
 * the file whose No matches its Tag. The Loaded handler collapses the attachment panel when there
 * are no items.
 */
using Messenger.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Messenger.Resources.Control
{
    /// <summary>
    /// FileListPanel.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class FileListPanel : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Registered under the name "FileSelectedCommand", which is the name XAML bindings
        /// resolve. The default is null, so a command must be bound before either click handler
        /// runs.
        /// </summary>
        public static readonly DependencyProperty FileCollectedCommandProperty = DependencyProperty.Register(
            "FileSelectedCommand", 
            typeof(ICommand), 
            typeof(FileListPanel), 
            new UIPropertyMetadata(null));

        public ICommand FileSelectedCommand
        {
            get { return (ICommand)this.GetValue(FileCollectedCommandProperty);}
            set { this.SetValue(FileCollectedCommandProperty, value); }
        }

        private void RaiseFileCollected()
        {
            // Passes the whole collection as the command parameter. The same command receives a
            // single AttachedFile from Button_Click.
            FileSelectedCommand.Execute(AvailableItems);
        }

        public static readonly DependencyProperty AvailableItemsProperty = DependencyProperty.Register(
            "AvailableItems",
            typeof(IEnumerable<AttachedFile>),
            typeof(FileListPanel),
            new FrameworkPropertyMetadata(OnAvailableItemsChanged)
            );

        public IEnumerable<AttachedFile> AvailableItems
        {
            get { return (IEnumerable<AttachedFile>)this.GetValue(AvailableItemsProperty); }
            set { this.SetValue(AvailableItemsProperty, value); }
        }

        public double ParentLeft;
        public double ParentTop;
        public double ParentWidth;
        public double ParentHeight;

        /// <summary>
        /// WPF property-changed callbacks are static, so this forwards the change to the instance
        /// whose value changed.
        /// </summary>
        public static void OnAvailableItemsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender != null && sender is FileListPanel)
            {
                FileListPanel currentSender = sender as FileListPanel;
                currentSender.OnFileNamesChanged(e.OldValue, e.NewValue);
            }
        }

        private void OnFileNamesChanged(object oldValue, object newValue)
        {
            AvailableItems = (IEnumerable<AttachedFile>)newValue;
            // Counting enumerates the sequence, and a null value is treated as empty.
            int count = AvailableItems == null ? 0 : AvailableItems.Count();

            // With three items, this step shows the button and the final branch shows the panel
            // with the text "3". With one item, the button stays visible but the panel collapses.
            if (count > 0)
            {
                allDownloadButton.Visibility = System.Windows.Visibility.Visible;
            }

            if (count == 1)
            {
                attachFilePanel.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if(count == 0)
            {
                attachFilePanel.Visibility = System.Windows.Visibility.Collapsed;
                allDownloadButton.Visibility = System.Windows.Visibility.Collapsed;

            }
            else if (count < 0)
            {
                attachFilePanel.Visibility = System.Windows.Visibility.Collapsed;
                allDownloadButton.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                attachFilePanel.Visibility = System.Windows.Visibility.Visible;
                fileCount.Text = count.ToString();
            }
        }

        public FileListPanel()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(FileListPanel_Loaded);
        }

        private void FileListPanel_Loaded(object sender, RoutedEventArgs e)
        {
            // Covers controls loaded with no items bound, when the change callback never ran.
            if (AvailableItems == null)
            {
                attachFilePanel.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }
            
            int count = AvailableItems.Count();

            if(count < 1)
            {
                attachFilePanel.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void ImageButton_Click(object sender, RoutedEventArgs e)
        {
            RaiseFileCollected();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button target = sender as Button;

            // Each row button's Tag holds its file's No. First needs a matching item and throws
            // InvalidOperationException if there is none.
            string fileId = (string)target.Tag;

            AttachedFile selectedItem = AvailableItems.First(x => x.No == fileId);

            FileSelectedCommand.Execute(selectedItem);
        }
    }
}

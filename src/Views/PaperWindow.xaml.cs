using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Messenger.Models;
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

            // The pager marks the current page each time its list of page numbers changes.
            ((INotifyCollectionChanged)pageListBox.Items).CollectionChanged +=
                (sender, e) => pageListBox.SelectedItem = ViewModel.CurrentPick.ToString();
        }

        private PaperViewModel ViewModel
        {
            // The constructor always sets a PaperViewModel; another DataContext would make this
            // cast throw.
            get { return (PaperViewModel)DataContext; }
        }

        #region 페이지

        /// <summary>
        /// A page picked in the pager is loaded; the selection that the pager itself sets is the
        /// current page and loads nothing.
        /// </summary>
        private void PageListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string page = pageListBox.SelectedItem as string;
            // SelectedItem is null when the selection is cleared.
            if (page != null && page != ViewModel.CurrentPick.ToString())
            {
                ViewModel.PageSelectedCommand.Execute(page);
            }
        }

        /// <summary>
        /// The last page of the block before.
        /// </summary>
        private void PreviousPages_Click(object sender, RoutedEventArgs e)
        {
            // Empty until the first page has come.
            if (ViewModel.Pages.Count == 0)
            {
                return;
            }

            // Pages holds the shown block's numbers as strings. Block 11 to 20 goes to page 10;
            // block 1 to 10 goes nowhere.
            int page = int.Parse(ViewModel.Pages.First()) - 1;
            if (page >= 1)
            {
                ViewModel.PageSelectedCommand.Execute(page);
            }
        }

        /// <summary>
        /// The first page of the block after, while there are notes for it.
        /// </summary>
        private void NextPages_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel.Pages.Count == 0)
            {
                return;
            }

            int page = int.Parse(ViewModel.Pages.Last()) + 1;
            // Page N starts after (N - 1) * PerPage notes. With PerPage 20 and 200 notes, page 11
            // would start at 200 and is not loaded.
            if ((page - 1) * ViewModel.PerPage < ViewModel.AllPaperCount)
            {
                ViewModel.PageSelectedCommand.Execute(page);
            }
        }

        #endregion

        #region 상세 검색

        /// <summary>
        /// The detailed search sends the four field texts together.
        /// </summary>
        private void DetailSearch_Click(object sender, RoutedEventArgs e)
        {
            // Each field's text is sent as it stands, empty ones included.
            ViewModel.SearchButtonClickCommand.Execute(new Dictionary<PaperSearchType, string>
            {
                { PaperSearchType.Sender, ViewModel.SearchSendMan },
                { PaperSearchType.Receiver, ViewModel.SearchRecevieMan },
                { PaperSearchType.Title, ViewModel.SearchTitle },
                { PaperSearchType.Content, ViewModel.SearchContent }
            });
        }

        private void DetailSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Enter in a field searches as the button does. Handled keeps the key from going
                // further.
                DetailSearch_Click(sender, e);
                e.Handled = true;
            }
        }

        #endregion

        #region 드래그 선택

        private void CheckCell_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ViewModel.CheckButtonClickCommand.Execute(((FrameworkElement)sender).DataContext);
            // Handled, so the list does not take the mouse and the drag reaches the other rows.
            e.Handled = true;
        }

        private void CheckCell_MouseEnter(object sender, MouseEventArgs e)
        {
            // Enter and leave pass the row's item on for the view model's drag selection.
            ViewModel.CheckboxMouseEnterCommand.Execute(((FrameworkElement)sender).DataContext);
        }

        private void CheckCell_MouseLeave(object sender, MouseEventArgs e)
        {
            ViewModel.CheckboxMouseLeaveCommand.Execute(((FrameworkElement)sender).DataContext);
        }

        private void PaperRow_MouseEnter(object sender, MouseEventArgs e)
        {
            // Rows whose item is not a Paper pass null.
            ViewModel.MouseEnterCommand.Execute(((FrameworkElement)sender).DataContext as Paper);
        }

        #endregion
    }
}

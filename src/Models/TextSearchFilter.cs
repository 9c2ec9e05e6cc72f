/*
 * Filters a collection view of InvitationUserViewModel items by the text in a TextBox, keeping the
 * items whose Name contains that text, ignoring case.
 */
using Messenger.ViewModels;
using System;
using System.ComponentModel;
using System.Windows.Controls;

namespace Messenger.Models
{
    public class TextSearchFilter
    {     
        public TextSearchFilter(ICollectionView filteredView, TextBox textBox)
        {
                    // Captured by both lambdas. TextChanged updates it and then calls Refresh, so
                    // the filter runs again with the new text.
                    String filterText = "";
            filteredView.Filter = obj =>
            {
                // Empty text shows every item. Otherwise items with an empty name are hidden, and
                // a substring match such as "ab" in "Cabin" keeps the item.
                if (String.IsNullOrEmpty(filterText))
                    return true;
                InvitationUserViewModel userVM = obj as InvitationUserViewModel;
                String name = userVM.Name;
                if (String.IsNullOrEmpty(name))
                    return false;
                int pos = name.IndexOf(filterText, 0, StringComparison.InvariantCultureIgnoreCase);
                return pos > -1;
            };
            textBox.TextChanged += (s, e) =>
            {
                filterText = textBox.Text;
                filteredView.Refresh();
            };
        }
    }
}

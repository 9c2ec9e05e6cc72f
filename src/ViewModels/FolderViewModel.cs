/*
 * Holds a folder's display text and an open flag in two private fields, exposed through properties
 * whose getters and setters read and write those fields directly.
 */
using System.Windows;
using System.Windows.Controls;

namespace Messenger.ViewModels
{
    public class FolderViewModel : ViewModelBase
    {
        private bool _bOpen ;
        private string _text ;
        public FolderViewModel()
        {

        } 

        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }

        public bool BOpen
        {
            get { return _bOpen; }
            set { _bOpen = value; }
        }
    }
}

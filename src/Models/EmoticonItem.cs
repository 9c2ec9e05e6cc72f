/*
 * Describes one emoticon by type, identifiers, code, size and image URI. Only the Uri setter calls
 * ViewModelPropertyChange, so a view bound to this item is told when the image address changes;
 * changes to every other property are not announced.
 */
using Messenger.Commons.Utils;
using Messenger.Views;
using System;
using System.Windows;

namespace Messenger.Models
{
    #region EmoticonItem
    public class EmoticonItem : BaseModel
    {
        private string _type;
        private string _uri;
        private string _uid;
        private string _code;
        private int _size;

        public string Type { get => _type; set => _type = value; }
        public string Uid { get => _uid; set => _uid = value; }
        public string Code { get => _code; set => _code = value; }
        public string Uri 
        { 
            get => _uri;
            set 
            {
                _uri = value;
                ViewModelPropertyChange("Uri");
            }
        }
        public int Size { get => _size; set => _size = value; }

        public EmoticonItem()
        {

        }
    }
    #endregion EmoticonItem
}

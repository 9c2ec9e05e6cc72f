/*
 * Wraps one EmoticonItem for the emoticon list and forwards each property to the item.
 */
using Messenger.Commons.Utils;
using Messenger.Models;
using Messenger.Views;
using System;
using System.Windows;

namespace Messenger.ViewModels
{
    public class EmoticonItemViewModel : ViewModelBase
    {
        #region Fields

        private EmoticonItem _emojiItem;

        #endregion

        #region Construtors

        public EmoticonItemViewModel(EmoticonItem emojiItem)
        {
            _emojiItem = emojiItem;
        }

        #endregion


        #region Properties

        /// <summary>
        /// Swapping the item redirects the other properties silently; no notification fires.
        /// </summary>
        public EmoticonItem EmojiItem
        {
            get { return _emojiItem; }
            set { _emojiItem = value; }
        }

        public string Type
        {
            get { return _emojiItem.Type; }
            set { _emojiItem.Type = value; }
        }

        public string Uid
        {
            get { return _emojiItem.Uid; }
            set { _emojiItem.Uid = value; }
        }

        public string Code
        {
            get { return _emojiItem.Code; }
            set { _emojiItem.Code = value; }
        }

        /// <summary>
        /// The only setter that raises a notification: EmoticonWindowModel.EmoticonDownCallback
        /// assigns the downloaded file's path here, and the bound image then reloads without the
        /// list being rebuilt.
        /// </summary>
        public string Uri
        {
            get { return _emojiItem.Uri; }
            set { _emojiItem.Uri = value; OnPropertyChanged("Uri"); }
        }

        /// <summary>
        /// EmoticonWindowModel sets this to 25 or 70 together with Uri.
        /// </summary>
        public int Size
        {
            get { return _emojiItem.Size; }
            set { _emojiItem.Size = value; }
        }
        #endregion


    }
}

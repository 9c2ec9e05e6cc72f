/*
 * Wraps one EmoticonCategoryItem for the emoticon windows and forwards each property to the item
 * without change notifications. IsNew is the only value not stored on the item: it is looked up in
 * the EmoticonList singleton on every read.
 */
using Messenger.Commons.Utils;
using Messenger.Models;
using Messenger.Views;
using System;
using System.Windows;

namespace Messenger.ViewModels
{
    public class EmoticonCategoryViewModel : ViewModelBase
    {
        #region Fields

        private EmoticonCategoryItem _emoticonCategory;

        #endregion

        #region Construtors

        public EmoticonCategoryViewModel(EmoticonCategoryItem emoticonCategory)
        {
            _emoticonCategory = emoticonCategory;
        }

        #endregion


        #region Properties


        /// <summary>
        /// Replacing the wrapped item redirects every other property to the new item, but no
        /// notification is raised, so bound controls keep showing the old values until they reread.
        /// </summary>
        public EmoticonCategoryItem EmoticonCategory
        {
            get { return _emoticonCategory; }
            set { _emoticonCategory = value; }
        }

        public string Type
        {
            get { return _emoticonCategory.Type; }
            set { _emoticonCategory.Type = value; }
        }

        public string Name
        {
            get { return _emoticonCategory.Name; }
            set { _emoticonCategory.Name = value; }
        }

        public string Description
        {
            get { return _emoticonCategory.Description; }
            set { _emoticonCategory.Description = value; }
        }

        public string Uri
        {
            get { return _emoticonCategory.Uri; }
            set { _emoticonCategory.Uri = value; }
        }

        /// <summary>
        /// UriN, UriS, UriC, UriDetails2 and UriPromo are plain pass-throughs; UriDetails is the
        /// one EmoticonDetailsWindowModel starts from.
        /// </summary>
        public string UriN
        {
            get { return _emoticonCategory.UriN; }
            set { _emoticonCategory.UriN = value; }
        }

        public string UriS
        {
            get { return _emoticonCategory.UriS; }
            set { _emoticonCategory.UriS = value; }
        }

        public string UriC
        {
            get { return _emoticonCategory.UriC; }
            set { _emoticonCategory.UriC = value; }
        }

        public string UriDetails
        {
            get { return _emoticonCategory.UriDetails; }
            set { _emoticonCategory.UriDetails = value; }
        }
        public string UriDetails2
        {
            get { return _emoticonCategory.UriDetails2; }
            set { _emoticonCategory.UriDetails2 = value; }
        }

        public string UriPromo
        {
            get { return _emoticonCategory.UriPromo; }
            set { _emoticonCategory.UriPromo = value; }
        }

        /// <summary>
        /// A category the server added or changed since the user last closed the settings window;
        /// the settings window's download list marks it.
        /// </summary>
        public bool IsNew
        {
            // Checks the category's Type against NewCategoryList at each read; nothing here raises
            // a notification when that list changes, so a bound mark updates only when the binding
            // is read again.
            get { return EmoticonList.Instance().NewCategoryList.Contains(_emoticonCategory.Type); }
        }
        #endregion

    }
}

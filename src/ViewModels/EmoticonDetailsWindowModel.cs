/*
 * Holds the address of the detail page shown in the emoticon details window; it starts from the
 * chosen category's UriDetails and is replaced by ChangeDetails.
 */
using Messenger.Commons.Utils;
using Messenger.Models;
using Messenger.Views;
using System.Windows;

namespace Messenger.ViewModels
{
    public class EmoticonDetailsWindowModel : ViewModelBase
    {
        #region Fields

        private EmoticonDetailsWindow _emoticonDetailsWindow;

        private string _detailUri;

        #endregion

        #region Properties
        public string DetailUri
        {
            get
            {
                return _detailUri;
            }
            set
            {
                _detailUri = value;
                OnPropertyChanged("DetailUri");
            }
        }
        #endregion




        #region Construtors

        public EmoticonDetailsWindowModel(EmoticonDetailsWindow emoticonDetailsWindow, EmoticonCategoryViewModel categoryViewModel)
        {
            _emoticonDetailsWindow = emoticonDetailsWindow;

            DetailUri = categoryViewModel.UriDetails;
        }
        #endregion

        #region Operations

        /// <summary>
        /// Goes through the DetailUri setter, so OnPropertyChanged fires and a bound view picks up
        /// the new address; passing null or the same value still raises the notification.
        /// </summary>
        public void ChangeDetails(string uri)
        {
            DetailUri = uri;
        }
        #endregion

    }
}

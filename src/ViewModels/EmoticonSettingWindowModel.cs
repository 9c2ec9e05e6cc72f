/*
 * Builds the two lists of the emoticon setting window from the EmoticonList singleton: the
 * categories the user already uses, and the categories still available to download, with new ones
 * first. Downloading a category is a chain. GetItemList asks EmoticonList for the item list,
 * OnGetEmoticonItemListEvent answers on the UI thread, DownloadItems requests the "s" and "t"
 * image of each item, and EmoticonDownCallback reports each completed file to the window.
 * _emoticonDownloadList is shared between DownloadItems and the callback and holds the item count
 * per type.
 */
using Messenger.Models;
using Messenger.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Messenger.Commons.Utils;
using Messenger.Networks;

namespace Messenger.ViewModels
{
    public class EmoticonSettingWindowModel : ViewModelBase
    {
        #region Fields

        private EmoticonSettingWindow _emoticonSettingWindow;
        /// <summary>
        /// Maps a category type to its item count; DownloadItems fills it on the first download of
        /// a type, and EmoticonDownCallback reads it back.
        /// </summary>
        private Dictionary<string, int> _emoticonDownloadList;

        private ObservableCollection<EmoticonCategoryViewModel> _emoticonCategorys;
        private ObservableCollection<EmoticonCategoryViewModel> _downloadCategorys;
        #endregion

        #region Properties
        public Dictionary<string, int> EmoticonDownloadList
        {
            get { return _emoticonDownloadList; }
            set { _emoticonDownloadList = value; }
        }

        public ObservableCollection<EmoticonCategoryViewModel> EmoticonCategorys
        {
            get { return _emoticonCategorys; }
            set { _emoticonCategorys = value; }
        }

        public ObservableCollection<EmoticonCategoryViewModel> DownloadCategorys
        {
            get { return _downloadCategorys; }
            set { _downloadCategorys = value; }
        }
        #endregion


        #region Construtors

        public EmoticonSettingWindowModel(EmoticonSettingWindow emoticonSettingWindow)
        {
            _emoticonSettingWindow = emoticonSettingWindow;

            // Plain assignment replaces any handler set earlier, so only the most recently built
            // setting model receives item-list events.
            EmoticonList.Instance().GetEmoticonItemListEvent = OnGetEmoticonItemListEvent;

            _emoticonDownloadList = new Dictionary<string, int>();
            _emoticonCategorys = new ObservableCollection<EmoticonCategoryViewModel>();
            _downloadCategorys = new ObservableCollection<EmoticonCategoryViewModel>();

            // Used categories keep the order of UseEmoticonCategory. Type "0" is skipped, and a
            // type missing from EmoticonCategoryDic is left out instead of failing.
            foreach (string type in EmoticonList.Instance().UseEmoticonCategory)
            {
                if (!type.Equals("0"))
                {
                    EmoticonCategoryItem item = null;
                    EmoticonList.Instance().EmoticonCategoryDic.TryGetValue(type, out item);

                    if (item != null && !item.ShowFlag.Equals("H"))
                    {
                        // Categories with ShowFlag "A" are listed whatever the user; any other
                        // flag except "H" is listed only when Auth.Instance().IsInmail is true.
                        if (Auth.Instance().IsInmail || item.ShowFlag.Equals("A"))
                        {
                            _emoticonCategorys.Add(new EmoticonCategoryViewModel(item));
                        }
                    }
                }
            }
            foreach (KeyValuePair<string, EmoticonCategoryItem> item in EmoticonList.Instance().EmoticonCategoryDic)
            {
                if (!EmoticonList.Instance().UseEmoticonCategory.Contains(item.Key))
                {
                    if (!item.Value.ShowFlag.Equals("H"))
                    {
                        if (Auth.Instance().IsInmail || item.Value.ShowFlag.Equals("A"))
                        {
                            // New categories are inserted at the front, so they lead the download
                            // list; among the new ones, the last one enumerated ends up first.
                            if (EmoticonList.Instance().NewCategoryList.Contains(item.Value.Type))
                            {
                                _downloadCategorys.Insert(0, new EmoticonCategoryViewModel(item.Value));
                            }
                            else
                            {
                                _downloadCategorys.Add(new EmoticonCategoryViewModel(item.Value));
                            }
                        }
                    }
                }
            }
           
        }
        #endregion

        #region Operations
        public void GetItemList(string type)
        {
            EmoticonList.Instance().GetData("itemList", type, "download");
        }

        private void OnGetEmoticonItemListEvent(object sender, EventArgs e)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                EmoticonItemArgs args = e as EmoticonItemArgs;
                _emoticonSettingWindow.SetProgressGrid(args.Type);
                DownloadItems(args.Type);
            }, DispatcherPriority.Normal);


        }

        public void NewEmoticonClear()
        {
            EmoticonList.Instance().NewEmoticonClear();
        }

        /// <summary>
        /// A type absent from EmoticonItemDic downloads nothing. The count for a type is stored on
        /// its first call only; for example, a type with 12 items records 12 and starts 24
        /// requests, one "s" and one "t" per item.
        /// </summary>
        public void DownloadItems(string type)
        {

            MsgFileTransfer transfer = new MsgFileTransfer();
            List<EmoticonItem> emoticonItems = null;
            EmoticonList.Instance().EmoticonItemDic.TryGetValue(type, out emoticonItems);

            if (emoticonItems != null && !_emoticonDownloadList.ContainsKey(type))
            {
                _emoticonDownloadList.Add(type, emoticonItems.Count);
            }

            if (emoticonItems != null)
            {
                foreach (EmoticonItem item in emoticonItems)
                {
                    transfer.DownloadEmoticon(EmoticonDownCallback, type, item.Code, "s");
                    transfer.DownloadEmoticon(EmoticonDownCallback, type, item.Code, "t");
                }
            }

        }

        public void EmoticonDownCallback(Protocol command, NetStatus status, string type, string code, string size)
        {
            // Only successful completions are reported. The count passed is the stored item total
            // for the type, or 0 when DownloadItems never recorded it.
            if (status == NetStatus.OK && command == Protocol.EMOTICONDOWNLOAD_COMPLEATE)
            {
                int count = 0;
                _emoticonDownloadList.TryGetValue(type, out count);

                _emoticonSettingWindow.EmoticonDownloadProgress(type, count);
            }
        }
        #endregion

    }
}

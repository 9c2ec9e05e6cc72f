/*
 * Fills the emoticon picker with the items of one category and keeps their images current.
 * ChangeListBoxItem clears the list and rebuilds it: type "0" comes from the comma-separated
 * recent codes and any other type from EmoticonItemDic, while a type not yet loaded triggers a
 * refresh request whose answer arrives through OnGetReEmoticonItemListEvent. Built-in types point
 * at packaged images, and the rest point at a thumbnail in the user's local Images folder, which
 * is downloaded when missing. EmoticonDownCallback then points the matching items at the finished
 * file. The constructor hooks two EmoticonList events and replaces any handlers set before.
 */
using Messenger.Commons.Utils;
using Messenger.Models;
using Messenger.Networks;
using Messenger.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Threading;

namespace Messenger.ViewModels
{
    public class EmoticonWindowModel : ViewModelBase
    {
        #region Fields
        private EmoticonWindow _emoticonWindow;

        /// <summary>
        /// Bound to the picker list; ChangeListBoxItem clears and refills it, and the refresh
        /// handler appends to it.
        /// </summary>
        private ObservableCollection<EmoticonItemViewModel> _emoticonItems;
         
        #endregion

        #region 속성

        public ObservableCollection<EmoticonItemViewModel> EmoticonItems
        {
            get { return _emoticonItems; }
            set { _emoticonItems = value; }
        }

        #endregion


        #region 생성자

        public EmoticonWindowModel(EmoticonWindow emoticonWindow)
        {
            _emoticonWindow = emoticonWindow;
            _emoticonItems = new ObservableCollection<EmoticonItemViewModel>();

            EmoticonList.Instance().GetReEmoticonItemListEvent = OnGetReEmoticonItemListEvent;
            EmoticonList.Instance().GetCategoryEvent = OnGetCategoryEvent;
            
        }
       
        #endregion

        #region Operations
        /// <summary>
        /// The answer arrives through OnGetCategoryEvent, which asks the window to add the
        /// categories.
        /// </summary>
        public void GetCategoryList()
        {
            EmoticonList.Instance().GetData("CategoryList", "0", "download");
        }

        private void OnGetCategoryEvent(object sender, EventArgs e)
        {
            _emoticonWindow.AddCategory();
        }
     
        public void ChangeListBoxItem(string type)
        {
            // Clearing first means a category switch never mixes items; the refresh path relies on
            // this because it does not clear.
            _emoticonItems.Clear();
            List<EmoticonItem> emoticonItems = null;

            // Type "0" is the recent list. Every recent item gets size 70 whatever its type, and
            // codes are shown in the stored order.
            if (type.Equals("0"))
            {
                string recentEmoticon = EmoticonList.Instance().RecentEmtoicon;

                // An empty recent string leaves the list empty; splitting it would yield one blank
                // code.
                if (!recentEmoticon.Equals(""))
                {
                    string[] codes = recentEmoticon.Split(',');
                    foreach (string code in codes)
                    {
                        EmoticonItem item = new EmoticonItem();
                        string returnType = EmoticonList.Instance().GetEmoticonType(code);

                        if (returnType.Equals("1") || returnType.Equals("2"))
                        {
                            item.Uri = String.Format(@"pack://application:,,,/Resources/Images/DefaultEmoticon/emoji_90/{0}.png", code); ;
                        }
                        else if (returnType.Equals("3"))
                        {
                            item.Uri = String.Format(@"pack://application:,,,/Resources/Images/DefaultEmoticon/sticon_70/{0}.png", code); ;
                        }
                        else if (returnType.Equals("10") || returnType.Equals("13"))
                        {
                            item.Uri = String.Format(@"pack://application:,,,/Resources/Images/DefaultEmoticon/sticon_70/{0}.gif", code); ;
                        }
                        else
                        {
                            // The path is the user's Images folder under LocalApplicationData plus
                            // the code and "_t". This branch only checks that the file exists,
                            // while the category branch also fetches an empty file again.
                            string fileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), String.Format(@"Zenvoza/Messenger/{0}/Images/", Auth.Instance().UserSeq) + code + "_t");

                            if (!File.Exists(fileName))
                            {
                                // The item is still added with this path; EmoticonDownCallback
                                // sets Uri again once the download finishes, and the notification
                                // reloads the image.
                                DownloadItems(returnType, code);
                            }

                            item.Uri = fileName;
                        }

                        item.Size = 70;

                        item.Code = code;
                        item.Type = returnType;
                        _emoticonItems.Add(new EmoticonItemViewModel(item));


                    }
                }
            }
            else
            {
                EmoticonList.Instance().EmoticonItemDic.TryGetValue(type, out emoticonItems);
                if (emoticonItems != null)
                {

                    // The items are the shared instances in EmoticonItemDic, so the Uri, Size and
                    // Type set here stay on them for later lookups.
                    foreach (EmoticonItem item in emoticonItems)
                    {

                        // Types "1" and "2" get packaged images with size 25. Type "3" uses a
                        // packaged .png, and "10" and "13" use a packaged .gif, all with size 70.
                        // Any other type falls through to a local thumbnail.
                        if (type.Equals("1") || type.Equals("2"))
                        {
                            item.Uri = String.Format(@"pack://application:,,,/Resources/Images/DefaultEmoticon/emoji_25/{0}.png", item.Code);
                            item.Size = 25;
                        }
                        else if (type.Equals("3"))
                        {
                            item.Uri = String.Format(@"pack://application:,,,/Resources/Images/DefaultEmoticon/sticon_70/{0}.png", item.Code); ;
                            item.Size = 70;
                        }
                        else if (type.Equals("10") || type.Equals("13"))
                        {
                            item.Uri = String.Format(@"pack://application:,,,/Resources/Images/DefaultEmoticon/sticon_70/{0}.gif", item.Code); ;
                            item.Size = 70;
                        }
                        else
                        {
                            //썸네일 파일이 없거나 비어 있으면 다운로드 받아야함.
                            string fileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), String.Format(@"Zenvoza/Messenger/{0}/Images/", Auth.Instance().UserSeq) + item.Code + "_t");

                            FileInfo fileInfo = new FileInfo(fileName);

                            if (fileInfo.Exists)
                            {
                                if (fileInfo.Length == 0)
                                {
                                    // A thumbnail of zero length is treated like a missing one and
                                    // fetched again.
                                    DownloadItems(type, item.Code, "t");
                                }
                            }
                            else
                            {
                                DownloadItems(type, item.Code, "t");
                            }

                            item.Uri = fileName;
                            item.Size = 70;
                        }
                        // Type is overwritten with the requested category before each item gets
                        // its own view model.
                        item.Type = type;

                        _emoticonItems.Add(new EmoticonItemViewModel(item));


                    }
                }
                else
                {
                    // The item list is not known yet, so the picker stays empty until
                    // OnGetReEmoticonItemListEvent fills it.
                    EmoticonList.Instance().GetData("itemList", type, "refresh");
                }
            }  
        }

        /// <summary>
        /// Each call starts its own transfer; "t" is the default size, the thumbnail that the
        /// picker shows.
        /// </summary>
        public void DownloadItems(string type, string code, string size = "t")
        {
            MsgFileTransfer transfer = new MsgFileTransfer();
            transfer.DownloadEmoticon(EmoticonDownCallback, type, code, size);

        }

        /// <summary>
        /// Only successful completions change anything. The file looked for is the code plus "_t"
        /// for size "t", and the bare code otherwise; for code 5 and size "t" the file is named
        /// 5_t. Every item with that code is updated, and only when the file exists.
        /// </summary>
        public void EmoticonDownCallback(Protocol command, NetStatus status, string type, string code, string size)
        {
            if (status == NetStatus.OK && command == Protocol.EMOTICONDOWNLOAD_COMPLEATE)
            {

                _emoticonItems.ToList().ForEach(viewModel =>
                {
                    if (viewModel.Code == code)
                    {
                        string thumb = code;
                        if (size.Equals("t"))
                        {
                            thumb = code + "_t";
                        }

                        string fileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), String.Format(@"Zenvoza/Messenger/{0}/Images/", Auth.Instance().UserSeq) + thumb);

                        if (File.Exists(fileName))
                        {
                            viewModel.Uri = fileName;
                        }
                    }
                });

            }
        }


        /// <summary>
        /// Runs the list fill on the UI thread because it adds to a collection bound to the window.
        /// It appends without clearing and relies on ChangeListBoxItem having cleared the list
        /// before it requested the refresh.
        /// </summary>
        private void OnGetReEmoticonItemListEvent(object sender, EventArgs e)
        {

            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                EmoticonItemArgs args = e as EmoticonItemArgs;
                string type = args.Type;
                List<EmoticonItem> emoticonItems = null;
                EmoticonList.Instance().EmoticonItemDic.TryGetValue(type, out emoticonItems);

                if (emoticonItems != null)
                {
                    foreach (EmoticonItem item in emoticonItems)
                    {
                        if (type.Equals("1") || type.Equals("2"))
                        {
                            item.Uri = String.Format(@"pack://application:,,,/Resources/Images/DefaultEmoticon/emoji_25/{0}.png", item.Code);
                            item.Size = 25;
                        }
                        else if (type.Equals("3"))
                        {
                            item.Uri = String.Format(@"pack://application:,,,/Resources/Images/DefaultEmoticon/sticon_70/{0}.png", item.Code); ;
                            item.Size = 70;
                        }
                        else if (type.Equals("10") || type.Equals("13"))
                        {
                            item.Uri = String.Format(@"pack://application:,,,/Resources/Images/DefaultEmoticon/sticon_70/{0}.gif", item.Code); ;
                            item.Size = 70;
                        }
                        else
                        {
                            // The "_t" thumbnail, fetched when it is missing or empty, as in
                            // ChangeListBoxItem.
                            item.Uri = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), String.Format(@"Zenvoza/Messenger/{0}/Images/", Auth.Instance().UserSeq) + item.Code + "_t");
                            FileInfo fileInfo = new FileInfo(item.Uri);
                            if (!fileInfo.Exists || fileInfo.Length == 0)
                            {
                                DownloadItems(type, item.Code, "t");
                            }
                            item.Size = 70;
                        }
                        item.Type = type;
                        _emoticonItems.Add(new EmoticonItemViewModel(item));
                    }
                }

            }, DispatcherPriority.Normal);

        }
        #endregion
    }
}

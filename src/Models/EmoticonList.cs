/*
 * Keeps the signed-in user's emoticon catalogue: the categories, each category's item list, the
 * categories in use and a comma-joined string of recently used codes. The catalogue is built from
 * a cached JSON file, category.data, in the user's local application data folder, and then
 * synchronised with the server through REST POSTs that run on BackgroundWorker threads. Server
 * replies are merged into that file, category images are fetched through MsgFileTransfer, and
 * EmoticonDownCallback tracks pending image downloads. InitCategoryData must run first so the
 * cache is loaded before the server list is compared with it. Events tell listeners when
 * categories, item lists or new categories are ready.
 */
using log4net;
using Messenger.Commons;
using Messenger.Networks;
using Messenger.Views;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Resources;

namespace Messenger.Models
{
    /// <summary>
    /// One shared instance, reached through Instance(); its dictionaries and lists are read and
    /// changed both by callers and by worker threads started from GetData.
    /// </summary>
    public class EmoticonList
    {
        ///////////////////////////////////////////////////////////////
        #region variable
        ///////////////////////////////////////////////////////////////

        // 신규 이모티콘 카테고리 리스트
        private List<String> _newCategoryList;
        /// <summary>
        /// Raised from MakeCategoriList when the new-category list is not empty after a category
        /// list has been processed; InitEmoticonList does not reset it.
        /// </summary>
        public EventHandler NewEmoticonEvent;

        // 카테고리 리스트를 받아오는 이벤트.
        public EventHandler GetCategoryEvent;

        // 최근 이모티콘 아이템 리스트 받아오면 발생하는 이벤트
        public EventHandler GetReEmoticonItemListEvent;
        // 이모티콘 아이템 리스트 받아오면 발생하는 이벤트
        public EventHandler GetEmoticonItemListEvent;

        // 전체 이모티콘 카테고리 Dic
        private Dictionary<string, EmoticonCategoryItem> _emoticonCategoryDic;
        /// <summary>
        /// Holds category types as strings. SetLocalCategoryDic and SetCategoryDic replace the
        /// whole list from the comma-split "new_category" value, while CheckCategoryUpdate and
        /// WriteCategoryData append to it.
        /// </summary>
        public List<String> NewCategoryList
        {
            get { return _newCategoryList; }
            set { _newCategoryList = value; }
        }

        /// <summary>
        /// Keyed by category type string; type "0" is the recent-emoticon pseudo-category added by
        /// SetRecentCategory.
        /// </summary>
        public Dictionary<string, EmoticonCategoryItem> EmoticonCategoryDic
        {
            get { return _emoticonCategoryDic; }
            set { _emoticonCategoryDic = value; }
        }

        // 이모티콘 아이템 Dic
        private Dictionary<string, List<EmoticonItem>> _emoticonItemDic;
        /// <summary>
        /// Keyed by category type; SetMakeItemList fills a type only when it is absent, while
        /// MakeItemList overwrites it with the server's list.
        /// </summary>
        public Dictionary<string, List<EmoticonItem>> EmoticonItemDic
        {
            get { return _emoticonItemDic; }
            set { _emoticonItemDic = value; }
        }

        // 사용하는 이모티콘 카테고리 Dic
        private List<string> _useEmoticonCategory;
        /// <summary>
        /// Ordered types shown to the user; when WriteCategoryData builds it, "0" is put at the
        /// front after the saved order has been written, so the file never stores "0".
        /// </summary>
        public List<string> UseEmoticonCategory
        {
            get { return _useEmoticonCategory; }
            set { _useEmoticonCategory = value; }
        }

        /// <summary>
        /// Codes whose image download has started and not yet reported back; GetCategoryEvent waits
        /// until this list is empty.
        /// </summary>
        private List<string> _downloadingList;
        /// <summary>
        /// Recently used codes joined by commas, newest first, capped at 18 entries by
        /// SetRecentEmoticon; "" means there are none.
        /// </summary>
        private string _recentEmtoicon = "";

        /// <summary>
        /// Guards removals from _downloadingList made in the download callback.
        /// </summary>
        private object downLock = new object();
        /// <summary>
        /// Serialises MakeItemList's read-modify-write of category.data across concurrent item-list
        /// workers.
        /// </summary>
        private object thisLock = new object();
        ///////////////////////////////////////////////////////////////
        #endregion variable
        ///////////////////////////////////////////////////////////////

        ///////////////////////////////////////////////////////////////
        #region constructor, initialize
        ///////////////////////////////////////////////////////////////
        private EmoticonList()
        {
            // The constructor is private, so the object is obtained through Instance().
            _newCategoryList = new List<string>();
            _emoticonCategoryDic = new Dictionary<string, EmoticonCategoryItem>();
            _emoticonItemDic = new Dictionary<string, List<EmoticonItem>>();
            _useEmoticonCategory = new List<string>();
            _downloadingList = new List<string>();
        }

        /// <summary>
        /// 전체 이모티콘 리스트 초기화
        /// </summary>
        public void InitEmoticonList()
        {
            // Empties the catalogue and detaches three listeners before a reload;
            // _downloadingList, _recentEmtoicon and NewEmoticonEvent are left as they are.
            _newCategoryList.Clear();
            _emoticonCategoryDic.Clear();
            _emoticonItemDic.Clear();
            _useEmoticonCategory.Clear();
            // Setting the delegates to null drops every subscriber, so views must subscribe again
            // after this call.
            GetCategoryEvent = null;
            GetEmoticonItemListEvent = null;
            GetReEmoticonItemListEvent = null;
        }

        ///////////////////////////////////////////////////////////////
        #endregion constructor, initialize
        ///////////////////////////////////////////////////////////////

        ///////////////////////////////////////////////////////////////
        #region method
        ///////////////////////////////////////////////////////////////
        public static EmoticonList Instance()
        {
            // Returns the object held by the generic Singleton holder, so every caller shares the
            // same catalogue.
            return Singleton<EmoticonList>.Instance;
        }

        /// <summary>
        /// 이모티콘 카테고리 초기화
        /// </summary>
        public void InitCategoryData()
        {
            //저장된 로컬 카테리 리스트를 불러온다.
            string localCategoryList = GetLocalEmoticonList();

            //저장된 로컬 카테고리 리스트가 있을경우 리스트를 만든다.
            if (!localCategoryList.Equals(""))
            {
                // The cache must be loaded before the server check is queued, because
                // CheckCategoryUpdate decides what is new by looking types up in
                // _emoticonCategoryDic.
                SetLocalCategoryDic(localCategoryList);
            }

            //서버에 카테고리 리스트를 요청한다. 확인용으로 다운로드 하지 않음.
            GetData("CategoryList", "0", "check");
        }

        /// <summary>
        /// Returns the text of the item-list JSON bundled with the application for one of the
        /// built-in category types.
        /// </summary>
        private string GetDefaultItmeList(string type)
        {
            // For type "3" this opens the pack resource emoticon_3.json in the DefaultEmoticon
            // images folder.
            Uri uri = new Uri("pack://application:,,,/Resources/Images/DefaultEmoticon/emoticon_" + type + ".json");
            StreamResourceInfo streamInfo = Application.GetResourceStream(uri);

            // The using block disposes the reader and its resource stream once the whole text has
            // been read.
            using (StreamReader sr = new StreamReader(streamInfo.Stream))
            {
                return sr.ReadToEnd();
            }
        }

        /// <summary>
        /// 이모티콘 리스트 다운로드
        /// </summary>
        /// <param name="method">CategoryList : 카테고리 리스트, ItemList : 아이템 리스트</param>
        /// <param name="type">카테고리 Type</param>
        /// <param name="action">check : 업데이트 확인, download : 카테고리 or 아이템 다운로드, update : 갱신된 카테고리 다운로드, refresh : 최근 이모티콘갱신</param>
        public void GetData(string method, string type = "0", string action = "download")
        {
            // Only queues work: the request runs on a new BackgroundWorker and the outcome reaches
            // callers through the events raised by the methods DoWork calls.
            EmoticonListArgs args = new EmoticonListArgs();
            // Only the exact string "CategoryList" selects the category endpoint; any other value,
            // such as the "itemList" passed from SetCategoryDic, requests an item list.
            if (method.Equals("CategoryList"))
            {
                args.Method = "/emoji/CategoryList";
            }
            else
            {
                args.Method = "/emoji/ItemList";
                // The category type is sent only with item-list requests; a category-list request
                // keeps the default Type of the args object.
                args.Type = type;
            }
            args.Action = action;

            // No completion handler is attached, so the worker's Result is never read and the
            // events are raised on the worker thread.
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(DoWork);
            bw.RunWorkerAsync(args);
        }

        /// <summary>
        /// Runs on a worker thread: it posts the request, then routes the reply to category or
        /// item-list processing according to the endpoint path.
        /// </summary>
        private void DoWork(object sender, DoWorkEventArgs e)
        {
            EmoticonListArgs args = e.Argument as EmoticonListArgs;
            // The base address comes from the Prefix settings under the key msgrpclink, read
            // afresh on each request.
            RestClient client = new RestClient(Prefix.Instance().GetData("msgrpclink"));
            RestRequest request = new RestRequest(args.Method, Method.POST);

            // An item-list request sends the category type as a JSON object in a form parameter
            // named "params".
            if (args.Method.Contains("ItemList"))
            {
                JObject req = new JObject();
                req.Add("category_type", args.Type);
                request.AddParameter("params", req);
            }
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");

            try
            {
                // Execute blocks until the response arrives, which is acceptable here because this
                // already runs off the UI thread.
                IRestResponse response = client.Execute(request);
                // A transport failure, a non-200 status or a stored exception each counts as
                // failure, so a 200 reply is processed only when the transfer completed cleanly.
                if (response.ResponseStatus != ResponseStatus.Completed || response.StatusCode != HttpStatusCode.OK || response.ErrorException != null)
                {
                    String msg = String.Format("[RestStatus] ResponseStatus : {0}, StatusCode : {1}", response.ResponseStatus, response.StatusCode);
                    // Thrown into the catch below, so a failed request is logged and sets ERROR
                    // without touching the catalogue.
                    throw new ApplicationException(msg, response.ErrorException);
                }

                string data = response.Content;
                if (args.Method.Contains("CategoryList"))
                {
                    // check first flags new or changed categories against the loaded dictionary
                    // (the cached file). The list is then built as for download: only it fills
                    // the categories in use (the settings window lists them) and raises
                    // NewEmoticonEvent (the side menu's badge); categories that did not change
                    // download nothing.
                    if (args.Action.Equals("check"))
                    {
                        CheckCategoryUpdate(data);
                        MakeCategoriList(data);
                    }
                    else
                    {
                        MakeCategoriList(data);
                    }
                }
                else
                {
                    // The action decides what MakeItemList does after storing the list: raise an
                    // event, re-download images, or nothing.
                    MakeItemList(data, args.Type, args.Action);
                }

                // Reached only when the reply was parsed and processed without throwing.
                e.Result = NetStatus.NO_ERROR;
            }
            catch (ApplicationException ex)
            {
                // Both handlers only log and mark the result, so parse errors in the reply are
                // swallowed here as well.
                Logger.Error(ex.Message);
                e.Result = NetStatus.ERROR;
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                e.Result = NetStatus.ERROR;
            }
        }

        /// <summary>
        /// 새로운 카테고리 체크
        /// </summary>
        /// <param name="jTokenLocalCategory">로컬 저장 카테고리</param>
        /// <param name="type">카테고리 타입</param>
        /// <returns>새로운 카테고리 일 경우 true</returns>
        private bool CheckNewCategory(JToken jTokenLocalCategory, string type)
        {
            // Scans every local entry; the answer is true only when no entry's "type" text equals
            // the given type.
            bool bNewCategory = true;
            foreach (JToken localChild in jTokenLocalCategory)
            {
                if (localChild["type"].ToString().Equals(type))
                {
                    bNewCategory = false;
                }
            }

            return bNewCategory;
        }

        /// <summary>
        /// 카테고리 업데이트 체크
        /// </summary>
        /// <param name="categoryList"></param>
        private void CheckCategoryUpdate(string categoryList)
        {
            // 현 서버 카테고리 리스트 파싱
            JObject jObjectServer = JObject.Parse(categoryList);
            // Decides which server categories count as new against the cached dictionary, without
            // changing the dictionary.
            JToken jTokenServer = jObjectServer["result"];

            // 카테고리 업데이트 체크
            foreach (JToken child in jTokenServer)
            {
                string type = child["type"].ToString();

                EmoticonCategoryItem cat = null;
                // TryGetValue leaves cat null for a type absent from the cache, which marks it as
                // new below.
                _emoticonCategoryDic.TryGetValue(type, out cat);

                bool bNew = false;
                if (cat == null)
                {
                    bNew = true;
                }
                else
                {
                    // An entry with no stored UpdateDate is never reported as changed; for
                    // example, an update_dt that moved forward on a hidden ("H") category is also
                    // ignored.
                    if (cat.UpdateDate != null && !cat.UpdateDate.Equals(child["update_dt"].ToString()))
                    {
                        //로컬에 저장된 카테고리지만 숨김 & 안드로이드필수 제외
                        if (!child["show_flag"].ToString().Equals("H") && !child["show_flag"].ToString().Equals("G"))
                        {
                            // Changed categories are announced only when their show flag is
                            // neither "H" nor "G".
                            bNew = true;
                        }
                    }
                }

                if (bNew)
                {
                    _newCategoryList.Add(type);
                }
            }
        }

        /// <summary>
        /// Ensures the recent-emoticon category, type "0", exists; it is always in use and draws
        /// its icons from application resources.
        /// </summary>
        private void SetRecentCategory()
        {
            // UriN and UriS both point to the OFF image; only UriC uses the ON image.
            EmoticonCategoryItem recentCat = new EmoticonCategoryItem() { Type = "0", Name = "RecentEmoticon", Description = "최신", ShowFlag = "A", UriN = Application.Current.FindResource("IMAGE_EMOTICON_DEFAULT0_OFF").ToString(), UriS = Application.Current.FindResource("IMAGE_EMOTICON_DEFAULT0_OFF").ToString(), UriC = Application.Current.FindResource("IMAGE_EMOTICON_DEFAULT0_ON").ToString(), Use = true };
            // The check keeps repeated calls, one per category-list load, from adding the key
            // twice.
            if (!_emoticonCategoryDic.ContainsKey(recentCat.Type))
            {
                _emoticonCategoryDic.Add(recentCat.Type, recentCat);
            }
        }

        /// <summary>
        /// Rebuilds the catalogue from the cached category.data text, reusing downloaded images and
        /// stored item lists instead of asking the server.
        /// </summary>
        private void SetLocalCategoryDic(string categoryList)
        {
            JObject jObjectCategory = JObject.Parse(categoryList);
            JToken jTokenCategory = jObjectCategory["result"];

            // Restores the recent codes saved by SaveRecentEmoticon or WriteCategoryData.
            if (jObjectCategory["recent"] != null)
            {
                _recentEmtoicon = jObjectCategory["recent"].ToString();
            }

            // Added before the loop so type "0" is present even when the cached result array is
            // empty.
            SetRecentCategory();

            foreach (JToken child in jTokenCategory)
            {
                string type = child["type"].ToString();

                EmoticonCategoryItem category = new EmoticonCategoryItem();
                category.Type = type;
                category.Name = child["name"].ToString();
                category.Description = child["description"].ToString();
                category.Uri = child["uris"].ToString();
                category.ShowFlag = child["show_flag"].ToString();
                category.ImageSize = child["image_size"].ToString();
                // "D" selects 25 and 90 as the small and large sizes; any other value, including
                // an empty one, selects 70 and 100.
                if (category.ImageSize.Equals("D"))
                {
                    category.ImageSizeS = 25;
                    category.ImageSizeL = 90;
                }
                else
                {
                    category.ImageSizeS = 70;
                    category.ImageSizeL = 100;
                }
                // Use is true only when the stored "use" text is exactly "true"; a missing key or
                // any other text gives false.
                category.Use = child["use"] != null ? child["use"].ToString().Equals("true") ? true : false : false;

                // These five types are built in: their icons come from application resources and
                // their items from the bundled JSON, never from the server.
                if (type.Equals("1") || type.Equals("2") || type.Equals("3") || type.Equals("10") || type.Equals("13"))
                {
                    category.UriN = Application.Current.FindResource("IMAGE_EMOTICON_DEFAULT" + type + "_OFF").ToString();
                    category.UriS = Application.Current.FindResource("IMAGE_EMOTICON_DEFAULT" + type + "_ON").ToString();
                    category.UriC = Application.Current.FindResource("IMAGE_EMOTICON_DEFAULT" + type + "_COLOR").ToString();
                    category.UriDetails = Application.Current.FindResource("IMAGE_EMOTICON_DEFAULT" + type + "_DETAILS").ToString();
                    category.UriDetails2 = "";
                    category.UriPromo = "";

                    // The bundled list is parsed and handed to SetMakeItemList, which keeps any
                    // list already stored for this type.
                    JObject jObject = JObject.Parse(GetDefaultItmeList(type));
                    SetMakeItemList(jObject["result"], type);
                }
                else
                {
                    // Categories whose item list was never fetched have no "itemlist" key and
                    // simply get no items here.
                    if (child["itemlist"] != null)
                    {
                        // 로컬에 저장된 아이템 리스트 읽어들인다.
                        SetMakeItemList(child["itemlist"], type);
                    }

                    // The first four uris entries map to UriN, UriS, UriC and UriDetails; with
                    // bForce false, an image is downloaded only when its file is missing, and a
                    // local path is returned either way.
                    category.UriN = DownloadCategory(type, child["uris"][0].ToString(), "s", false, category.ShowFlag);
                    category.UriS = DownloadCategory(type, child["uris"][1].ToString(), "s", false, category.ShowFlag);
                    category.UriC = DownloadCategory(type, child["uris"][2].ToString(), "s", false, category.ShowFlag);
                    category.UriDetails = DownloadCategory(type, child["uris"][3].ToString(), "m", false, category.ShowFlag);

                    // Entries five and six are optional; an empty string leaves the matching
                    // property blank instead of starting a download.
                    if ((child["uris"].ToArray()).Length > 4)
                    {
                        category.UriDetails2 = child["uris"][4].ToString().Equals("") ? "" : DownloadCategory(type, child["uris"][4].ToString(), "m", false, category.ShowFlag);
                        category.UriPromo = child["uris"][5].ToString().Equals("") ? "" : DownloadCategory(type, child["uris"][5].ToString(), "m", false, category.ShowFlag);
                    }
                }

                // Kept so that later server lists can be compared by update_dt in
                // CheckCategoryUpdate and SetCategoryDic.
                category.UpdateDate = child["update_dt"].ToString();

                // An existing entry, such as "0" from SetRecentCategory, is kept and the newly
                // built object is discarded.
                if (!_emoticonCategoryDic.ContainsKey(category.Type))
                {
                    _emoticonCategoryDic.Add(type, category);
                }

                // 그룹웨어 사용자 숨김
                if (category.ShowFlag.Equals("H"))
                {
                    // Use is forced off after the entry is added; since the dictionary holds the
                    // same object, the change is visible there too.
                    category.Use = false;
                }
                else if (Auth.Instance().IsInmail == false && category.ShowFlag.Equals("G")) // 온프라미스 사용자, 안드로이드 필수
                {
                    // Flag "G" is usable only when IsInmail is true, so for other users it is
                    // turned off as well.
                    category.Use = false;
                }
            }

            if (jObjectCategory["new_category"] != null && !jObjectCategory["new_category"].ToString().Equals(""))
            {
                // The saved value is a comma-joined type list; splitting "5,7" gives ["5","7"] and
                // replaces any types collected earlier.
                _newCategoryList = jObjectCategory["new_category"].ToString().Split(new[] { ',' }).ToList();
            }
        }

        /// <summary>
        /// Applies a server category list to the dictionary, touching only categories that are new
        /// or whose update_dt changed, and queues item-list refreshes for changed ones.
        /// </summary>
        private void SetCategoryDic(string categoryList)
        {
            // 최근 이모티콘도 카테고리로 만든다.
            JObject jObjectServer = JObject.Parse(categoryList);
            JToken jTokenServer = jObjectServer["result"];

            // The recent category is ensured before merging, in case the cache was empty and
            // SetLocalCategoryDic never ran.
            SetRecentCategory();

            // 받아온 cagetoryList에서 업데이트된 item만 따로 받을지 체크
            // 카테고리가 업데이트가 되었을 경우..
            foreach (JToken child in jTokenServer)
            {
                string type = child["type"].ToString();

                bool bUpdate = false;

                EmoticonCategoryItem category = null;
                _emoticonCategoryDic.TryGetValue(type, out category);

                // A type missing from the dictionary gets a fresh item; its UpdateDate stays null
                // until the end of this block.
                if (category == null)
                {
                    category = new EmoticonCategoryItem();
                    bUpdate = true;
                }
                else
                {
                    // Same test as CheckCategoryUpdate: an entry without UpdateDate is never
                    // treated as changed.
                    if (category.UpdateDate != null && !category.UpdateDate.Equals(child["update_dt"].ToString()))
                    {
                        bUpdate = true;
                    }
                }

                // Unchanged categories skip everything below, so their in-memory state, including
                // Use, stays as loaded from the cache.
                if (bUpdate)
                {
                    category.Type = type;
                    category.Name = child["name"].ToString();
                    category.Description = child["description"].ToString();
                    category.Uri = child["uris"].ToString();
                    category.ImageSize = child["image_size"].ToString();
                    if (category.ImageSize.Equals("D"))
                    {
                        category.ImageSizeS = 25;
                        category.ImageSizeL = 90;
                    }
                    else
                    {
                        category.ImageSizeS = 70;
                        category.ImageSizeL = 100;
                    }

                    category.ShowFlag = child["show_flag"].ToString();
                    if (child["use"] != null)
                    {
                        category.Use = child["use"].ToString().Equals("true") ? true : false;
                    }
                    else
                    {
                        category.Use = false;
                    }

                    // Built-in types are rebuilt from resources and bundled JSON, exactly as in
                    // SetLocalCategoryDic.
                    if (type.Equals("1") || type.Equals("2") || type.Equals("3") || type.Equals("10") || type.Equals("13"))
                    {
                        category.UriN = Application.Current.FindResource("IMAGE_EMOTICON_DEFAULT" + type + "_OFF").ToString();
                        category.UriS = Application.Current.FindResource("IMAGE_EMOTICON_DEFAULT" + type + "_ON").ToString();
                        category.UriC = Application.Current.FindResource("IMAGE_EMOTICON_DEFAULT" + type + "_COLOR").ToString();
                        category.UriDetails = Application.Current.FindResource("IMAGE_EMOTICON_DEFAULT" + type + "_DETAILS").ToString();
                        category.UriDetails2 = "";
                        category.UriPromo = "";

                        JObject jObject = JObject.Parse(GetDefaultItmeList(type));
                        SetMakeItemList(jObject["result"], type);
                    }
                    else
                    {
                        // This test is true only for an existing category whose date moved; a new
                        // category still has a null UpdateDate and goes to the else branch.
                        if (category.UpdateDate != null && !category.UpdateDate.Equals(child["update_dt"].ToString()))
                        {
                            // bForce true downloads every image again even when files exist,
                            // because a changed update_dt may mean new artwork under the same
                            // codes.
                            category.UriN = DownloadCategory(type, child["uris"][0].ToString(), "s", true, category.ShowFlag);
                            category.UriS = DownloadCategory(type, child["uris"][1].ToString(), "s", true, category.ShowFlag);
                            category.UriC = DownloadCategory(type, child["uris"][2].ToString(), "s", true, category.ShowFlag);
                            category.UriDetails = DownloadCategory(type, child["uris"][3].ToString(), "m", true, category.ShowFlag);

                            if ((child["uris"].ToArray()).Length > 4)
                            {
                                category.UriDetails2 = child["uris"][4].ToString().Equals("") ? "" : DownloadCategory(type, child["uris"][4].ToString(), "m", true, category.ShowFlag);
                                category.UriPromo = child["uris"][5].ToString().Equals("") ? "" : DownloadCategory(type, child["uris"][5].ToString(), "m", true, category.ShowFlag);
                            }

                            // Hidden categories get no item refresh; when IsInmail is false, only
                            // flag "A" categories do.
                            if (!category.ShowFlag.Equals("H"))
                            {
                                if (Auth.Instance().IsInmail)
                                {
                                    // Queues a separate worker with action "update", so
                                    // MakeItemList will also re-download each item's images once
                                    // the new list arrives.
                                    GetData("itemList", type, "update");
                                }
                                else if (category.ShowFlag.Equals("A"))
                                {
                                    GetData("itemList", type, "update");
                                }
                            }
                        }
                        else
                        {
                            // New categories download only the images that are not yet on disk.
                            category.UriN = DownloadCategory(type, child["uris"][0].ToString(), "s", false, category.ShowFlag);
                            category.UriS = DownloadCategory(type, child["uris"][1].ToString(), "s", false, category.ShowFlag);
                            category.UriC = DownloadCategory(type, child["uris"][2].ToString(), "s", false, category.ShowFlag);
                            category.UriDetails = DownloadCategory(type, child["uris"][3].ToString(), "m", false, category.ShowFlag);

                            if ((child["uris"].ToArray()).Length > 4)
                            {
                                category.UriDetails2 = child["uris"][4].ToString().Equals("") ? "" : DownloadCategory(type, child["uris"][4].ToString(), "m", false, category.ShowFlag);
                                category.UriPromo = child["uris"][5].ToString().Equals("") ? "" : DownloadCategory(type, child["uris"][5].ToString(), "m", false, category.ShowFlag);
                            }
                        }
                    }

                    // Stored after the branch above, because that branch compares against the old
                    // value.
                    category.UpdateDate = child["update_dt"].ToString();

                    // New categories are added here; changed ones are already in the dictionary
                    // and were modified in place.
                    if (!_emoticonCategoryDic.ContainsKey(category.Type))
                    {
                        _emoticonCategoryDic.Add(type, category);
                    }

                    // 그룹웨어 사용자 숨김
                    if (category.ShowFlag.Equals("H"))
                    {
                        // A category that becomes hidden also loses its codes from the recent
                        // list, so those emoticons stop appearing under type "0".
                        category.Use = false;

                        List<EmoticonItem> itemList = null;
                        EmoticonItemDic.TryGetValue(category.Type, out itemList);
                        if (itemList != null)
                        {
                            // Only the in-memory recent string changes; it reaches the file when
                            // WriteCategoryData or SaveRecentEmoticon writes it.
                            UpdateRecentItemList(itemList);
                        }
                    }
                    else if (Auth.Instance().IsInmail == false && category.ShowFlag.Equals("G")) // 온프라미스 사용자, 안드로이드 필수
                    {
                        // The same purge applies to "G" categories when IsInmail is false.
                        category.Use = false;

                        List<EmoticonItem> itemList = null;
                        EmoticonItemDic.TryGetValue(category.Type, out itemList);
                        if (itemList != null)
                        {
                            UpdateRecentItemList(itemList);
                        }
                    }
                }
            }

            if (jObjectServer["new_category"] != null && !jObjectServer["new_category"].ToString().Equals(""))
            {
                // Replaces the list with the server's comma-joined value whenever the server sends
                // a non-empty one.
                _newCategoryList = jObjectServer["new_category"].ToString().Split(new[] { ',' }).ToList();
            }
        }

        /// <summary>
        /// Removes each item code in the JSON list from the comma-joined recent string.
        /// </summary>
        private void UpdateRecentItemList(JToken itemList)
        {
            foreach (JToken item in itemList)
            {
                string code = item["code"].ToString();
                // Contains works on raw text, so a code is treated as present when it appears
                // anywhere inside the string.
                if (_recentEmtoicon.Contains(code))
                {
                    int indexStart = _recentEmtoicon.IndexOf(code);
                    // Finds the comma that ends this entry, or -1 when the entry is last.
                    int indexEnd = _recentEmtoicon.IndexOf(',', indexStart);

                    if (_recentEmtoicon.Equals(code))
                    {
                        _recentEmtoicon = "";
                    }
                    else if (indexEnd != -1)
                    {
                        // For "1002,2001" and code "1002", indexStart is 0 and indexEnd is 4, so
                        // five characters are removed, leaving "2001".
                        _recentEmtoicon = _recentEmtoicon.Remove(indexStart, indexEnd - indexStart + 1);
                    }
                    else
                    {
                        // For the last entry, removal starts at the preceding comma and takes five
                        // characters: "2001,1002" with code "1002" has indexStart 5, so Remove(4,
                        // 5) leaves "2001".
                        _recentEmtoicon = _recentEmtoicon.Remove(indexStart - 1, 5);
                    }
                }
            }

        }

        /// <summary>
        /// Same removal as the JToken overload, driven by EmoticonItem.Code values from the
        /// in-memory list.
        /// </summary>
        private void UpdateRecentItemList(List<EmoticonItem> itemList)
        {
            itemList.ForEach(item =>
            {
                string code = item.Code;

                if (_recentEmtoicon.Contains(code))
                {
                    int indexStart = _recentEmtoicon.IndexOf(code);
                    int indexEnd = _recentEmtoicon.IndexOf(',', indexStart);

                    if (_recentEmtoicon.Equals(code))
                    {
                        _recentEmtoicon = "";
                    }
                    else if (indexEnd != -1)
                    {
                        _recentEmtoicon = _recentEmtoicon.Remove(indexStart, indexEnd - indexStart + 1);
                    }
                    else
                    {
                        _recentEmtoicon = _recentEmtoicon.Remove(indexStart - 1, 5);
                    }
                }
            });
        }


        /// <summary>
        /// 카테고리 리스트 처리
        /// </summary>
        /// <param name="categoryList"></param>
        private void MakeCategoriList(string categoryList)
        {
            // The use list is cleared first because WriteCategoryData rebuilds it from scratch on
            // every category-list load.
            _useEmoticonCategory.Clear();

            // The dictionary must be updated before the file merge, because WriteCategoryData
            // keeps an ordered type only when the dictionary has an entry for it.
            SetCategoryDic(categoryList);
            // The returned merged text is not used here; the merge matters for its side effects on
            // the use list, the new list and the file.
            WriteCategoryData(categoryList);

            // 새로운 이모티콘 카테고리가 있으면 이벤트 발생
            if (_newCategoryList.Count > 0 && NewEmoticonEvent != null)
            {
                // Raised on the worker thread.
                NewEmoticonEvent(this, new EventArgs());
            }

            // 카테고리 리스트 만들 카테고리 리스트 이벤트 발생
            if (GetCategoryEvent != null && _downloadingList.Count() == 0)
            {
                // When images are still downloading, this is skipped and EmoticonDownCallback
                // raises the event after the last successful download.
                GetCategoryEvent(this, new EventArgs());
            }
        }

        /// <summary>
        /// 로컬에 카테고리 리스트 저장 카테고리 리스트에 Use값을 추가해서 줌. 
        /// 만약 서버에서 카테고리 리스트에 Use 이 키워드가 있을 경우 Use : true line추가 
        /// 서버에 없을 경우는 Use : false 라인 추가함.
        /// </summary>
        /// <param name="categoryData"></param>
        private string WriteCategoryData(string categoryData)
        {
            // Merges the server category list into category.data, rebuilds _useEmoticonCategory
            // and returns the text that was saved, or "" after any failure, in which case the file
            // is deleted.
            string localPath = Path.Combine(Environment.GetFolderPath(
                    Environment.SpecialFolder.LocalApplicationData), String.Format("Zenvoza/Messenger/{0}/", Auth.Instance().UserSeq));

            // Same file that GetLocalEmoticonList, WriteData and the save methods use.
            string filePath = Path.Combine(localPath, String.Format("category.data", new object[] { }));

            try
            {
                bool bNew = false;
                // With an existing file, the local JSON becomes the base and server data is folded
                // into it, so the stored "use", "itemlist", "category_order" and "recent" values
                // survive.
                if (System.IO.File.Exists(filePath))
                {
                    bool bUpdateFileData = false;

                    // 서버에서 내려 받은 카테고리 리스트
                    JObject jObjectServer = JObject.Parse(categoryData);
                    JToken jTokenServer = jObjectServer["result"];

                    // 이전에 읽어들인 카테고리 파일 리스트
                    JObject jObjectLocalCategory = JObject.Parse(File.ReadAllText(filePath));
                    JToken jTokenLocalCategory = jObjectLocalCategory["result"];

                    // ---------- 신규 카테고리 생성 ------------ //
                    // 서버 카테고리 리스트를 확인 하면서 새로운 카테고리 추가
                    foreach (JToken child in jTokenServer.Children())
                    {
                        // CheckNewCategory compares type texts, so a type absent from the local
                        // array is appended below.
                        string type = child["type"].ToString();
                        // 새로운 카테고리 인지 체크.
                        bool bNewCategory = CheckNewCategory(jTokenLocalCategory, type);

                        // 전체 카테고리 리스트에 추가
                        if (bNewCategory)
                        {
                            // New categories start unused and are announced; the whole server
                            // entry is appended to the local array.
                            _newCategoryList.Add(child["type"].ToString());
                            ((JObject)child).Add("use", "false");

                            // 새로운 카테고리 를 카테고리 리스트에 추가함
                            ((JArray)jTokenLocalCategory).Add(child);
                            // Any difference from the stored file makes the method write the file
                            // at the end.
                            bUpdateFileData = true;
                        }
                        else
                        {
                            // 기존에 있던 카테고리 이므로 업데이트 비교
                            // 서버에서 내려온 카테고리로 로컬 카테고리 업데이트
                            foreach (JToken localChild in jTokenLocalCategory.Children())
                            {
                                if (child["type"].Equals(localChild["type"]))
                                {
                                    // Only entries whose update_dt differs are overwritten field
                                    // by field; the local "use" and "itemlist" keys are left in
                                    // place.
                                    if (!localChild["update_dt"].ToString().Equals(child["update_dt"].ToString()))
                                    {
                                        localChild["name"] = child["name"];
                                        localChild["description"] = child["description"];
                                        localChild["uris"] = child["uris"];
                                        localChild["show_flag"] = child["show_flag"];
                                        localChild["image_size"] = child["image_size"];
                                        localChild["update_dt"] = child["update_dt"];
                                        localChild["name"] = child["name"];
                                        localChild["image_size"] = child["image_size"];

                                        // 표시여부 : 숨김인 경우 사용하지 않음으로 변경
                                        if (localChild["show_flag"].ToString().Equals("H"))
                                        {
                                            // The assigned value is a JSON boolean, which
                                            // SetLocalCategoryDic later reads as text that does
                                            // not equal "true", so the category loads as unused.
                                            localChild["use"] = false;
                                        }
                                        // 온프라미스 사용자, 안드로이드 필수 체크
                                        else if (Auth.Instance().IsInmail == false && localChild["show_flag"].ToString().Equals("G"))
                                        {
                                            localChild["use"] = false;
                                        }
                                        else
                                        {
                                            // A changed category that stays visible is announced
                                            // as new again.
                                            _newCategoryList.Add(child["type"].ToString());
                                        }

                                        bUpdateFileData = true;
                                    }
                                }
                            }
                        }
                    }

                    // 신규 카테고리 리스트 추가
                    jObjectServer["new_category"] = String.Join(",", _newCategoryList);

                    // ---------- 기존 카테고리 삭제 ------------ //
                    List<JToken> deleteItem = new List<JToken>();

                    // Local entries whose type the server no longer lists are collected first and
                    // removed afterwards, because removing them during this enumeration would
                    // change the sequence being walked.
                    foreach (JToken localChild in jTokenLocalCategory.Children())
                    {
                        bool bDelete = true;
                        foreach (JToken child in jTokenServer.Children())
                        {
                            if (child["type"].Equals(localChild["type"]))
                            {
                                bDelete = false;
                                break;
                            }
                        }

                        if (bDelete)
                        {
                            deleteItem.Add(localChild);
                            bUpdateFileData = true;
                        }
                    }

                    // 로컬에 저장된 카테고리 리스트와 변화가 있을때..
                    deleteItem.ForEach(localChild =>
                    {
                        // The deleted type leaves the use list and the dictionary, and its items
                        // are purged from the recent codes.
                        string type = localChild["type"].ToString();
                        _useEmoticonCategory.Remove(type);
                        _emoticonCategoryDic.Remove(type);

                        if (localChild["itemlist"] != null && !localChild["itemlist"].ToString().Equals(""))
                        {
                            // The entry's own token is removed from the local array, so the file
                            // no longer holds it.
                            UpdateRecentItemList(localChild["itemlist"]);
                        }

                        // 로컬리스트에서 삭제함
                        localChild.Remove();
                    });


                    // ----------- 사용할 카테고리 리스트 만들기 ----------- //
                    if (bUpdateFileData)
                    {
                        // bNew controls the write at the end; without a change or default order,
                        // the file is not rewritten.
                        bNew = true;
                    }

                    // 사용할 이모티콘 카테고리
                    if (jObjectLocalCategory["category_order"] != null && !jObjectLocalCategory["category_order"].ToString().Equals(""))
                    {
                        // The saved order is filtered: unknown or hidden types are dropped, and
                        // when IsInmail is false only flag "A" types remain.
                        string[] orderCat = jObjectLocalCategory["category_order"].ToString().Split(new[] { ',' });
                        foreach (string item in orderCat)
                        {
                            EmoticonCategoryItem cat;
                            _emoticonCategoryDic.TryGetValue(item, out cat);
                            if (cat != null && !cat.ShowFlag.Equals("H"))
                            {
                                // For example, with IsInmail false, "3,21,10" keeps 21 only if its
                                // flag is "A", and a saved "3,21,10" can become "3,10".
                                if (Auth.Instance().IsInmail || (!Auth.Instance().IsInmail && cat.ShowFlag.Equals("A")))
                                {
                                    _useEmoticonCategory.Add(item);
                                }
                            }
                        }

                        // The filtered order is written back before "0" is inserted, so the saved
                        // order contains only real category types.
                        jObjectLocalCategory["category_order"] = String.Join(",", _useEmoticonCategory);

                        // 최초 사용 카테고리
                        _useEmoticonCategory.Insert(0, "0");
                    }
                    else
                    {
                        // Without a saved order, the defaults are types 1, 3, 10 and 13, and the
                        // file is then always rewritten.
                        _useEmoticonCategory.Add("1");
                        _useEmoticonCategory.Add("3");
                        _useEmoticonCategory.Add("10");
                        _useEmoticonCategory.Add("13");
                        jObjectLocalCategory["category_order"] = String.Join(",", _useEmoticonCategory);

                        // 최초 사용 카테고리
                        _useEmoticonCategory.Insert(0, "0");

                        bNew = true;
                    }


                    // 최근 사용 이모티콘이 있으면..
                    if (jObjectLocalCategory["recent"] != null)
                    {
                        // The in-memory recent string, which may have been shortened by deletions
                        // above, replaces the stored one only when the key already exists.
                        jObjectLocalCategory["recent"] = _recentEmtoicon;
                    }

                    // The merged local document, not the server reply, becomes the text written
                    // and returned.
                    categoryData = jObjectLocalCategory.ToString();
                }
                else
                {
                    // First run, with no cache file: the server list is saved as is, after the
                    // "use" flags and the extra keys are added.
                    JObject jObjectServer = JObject.Parse(categoryData);
                    JToken jTokenServer = jObjectServer["result"];

                    // 최근 이모티콘은 항상 사용함.
                    _useEmoticonCategory.Add("0");

                    foreach (JObject child in jTokenServer.Children())
                    {
                        string type = child["type"].ToString();
                        if (type.Equals("1") || type.Equals("3") || type.Equals("10") || type.Equals("13"))
                        {
                            // The same four default types are marked in use and listed in order
                            // after "0"; every other type starts unused.
                            child.Add("use", "true");
                            _useEmoticonCategory.Add(type);
                        }
                        else
                        {
                            child.Add("use", "false");
                        }
                    }

                    // 신규 카테고리 리스트 추가
                    jObjectServer["new_category"] = String.Join(",", _newCategoryList);
                    // An empty recent key is created so that later merges keep writing it.
                    jObjectServer["recent"] = "";

                    categoryData = jObjectServer.ToString();

                    bNew = true;
                }

                if (bNew)
                {
                    // Path 없을 경우
                    DirectoryInfo di = new DirectoryInfo(localPath);
                    if (!di.Exists)
                    {
                        di.Create();
                    }

                    // The directory is created if needed, because on first run the per-user folder
                    // may not exist yet.
                    File.WriteAllText(filePath, categoryData);
                }

                // Returned only after a successful merge; when nothing changed it is the merged
                // text that was not written.
                return categoryData;
            }
            catch (FileNotFoundException fnfex)
            {
                // Every failure deletes the cache, so the next InitCategoryData finds no file and
                // the next server load rebuilds it as on first run.
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }

                Logger.Error(fnfex.Message);
                return "";
            }
            catch (JsonReaderException jrex)
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }

                Logger.Error(jrex.Message);
                return "";
            }
            catch (ArgumentNullException anex)
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }

                Logger.Error(anex.Message);
                return "";
            }
            catch (NullReferenceException nrex)
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }

                Logger.Error(nrex.Message);
                return "";
            }
            catch (Exception ex)
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }

                Logger.Error(ex.Message);
                return "";
            }
        }

        /// <param name="type">이모티콘 카테고리 타입</param>
        /// <param name="code">이모티콘 코드</param>
        /// <param name="size">이모티콘 축약 크기 : s : 25 or 90, m : 70 or 100</param>
        /// <param name="bForce">무조건 다운로드 할 것인지.</param>
        /// <param name="showFlag">표시 여부(서버에 내려오는 값), A:모두사용, H:사용안함, G:그룹웨어만 사용(안드로이드 필수 체크)</param>
        private string DownloadCategory(string type, string code, string size, bool bForce = false, string showFlag = "A")
        {
            // Returns the local path of one category image under the per-user Images folder and
            // starts a download when the file is missing or bForce is set and the show flag allows
            // it.
            string localPath = Path.Combine(Environment.GetFolderPath(
                    Environment.SpecialFolder.LocalApplicationData), String.Format("Zenvoza/Messenger/{0}/Images/", Auth.Instance().UserSeq));

            // localPath is already absolute, so Path.Combine returns it joined with the code and
            // ignores the first argument.
            string filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), localPath + "\\" + code);

            // A code that would resolve outside the Images folder is refused and gives "", so the
            // category gets an empty image path.
            if (!IsInsideFolder(localPath, filePath))
            {
                Logger.Error(String.Format("Invalid emoticon code : {0}", code));
                return "";
            }

            // Path 없을 경우
            DirectoryInfo di = new DirectoryInfo(localPath);
            if (!di.Exists)
            {
                di.Create();
            }

            FileInfo fi = new FileInfo(filePath);
            // With bForce false, an existing file is reused without checking its content.
            if (fi.Exists.Equals(false) || bForce)
            {
                // Because && binds before ||, a download starts for flag "A", or for flag "G" when
                // IsInmail is true; "H" never downloads.
                if (Auth.Instance().IsInmail && showFlag.Equals("G") || showFlag.Equals("A"))
                {
                    // Registered before the transfer starts, so MakeCategoriList sees the pending
                    // code and leaves GetCategoryEvent to the callback.
                    _downloadingList.Add(code);

                    MsgFileTransfer oMsgFileTransfer = new MsgFileTransfer();
                    // The transfer reports back through EmoticonDownCallback with the same type,
                    // code and size.
                    oMsgFileTransfer.DownloadEmoticon(EmoticonDownCallback, type, code, size);
                }
            }

            // The path is returned even when no download was started or the download later fails.
            return fi.FullName;
        }

        /// <summary>
        /// True only when path, once resolved, lies strictly below baseFolder; the folder itself
        /// gives false because the lengths must differ.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            // A trailing separator is forced so that a sibling folder such as Images2 cannot pass
            // as a child of Images.
            string basePath = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            // For base C:\U\Images\ and code "..\x", the full path resolves to C:\U\x, which does
            // not start with the base, so the result is false.
            return fullPath.Length > basePath.Length && fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Called by MsgFileTransfer when an image transfer ends; only EMOTICONDOWNLOAD_COMPLEATE
        /// messages change _downloadingList.
        /// </summary>
        public void EmoticonDownCallback(Protocol command, NetStatus status, string type, string code, string size)
        {
            if (status == NetStatus.NO_ERROR)
            {
                if (command == Protocol.EMOTICONDOWNLOAD_COMPLEATE)
                {
                    lock (downLock)
                    {
                        _downloadingList.Remove(code);
                    }

                    // The last successful download raises GetCategoryEvent, so views rebuild only
                    // once every image is on disk.
                    if (GetCategoryEvent != null && _downloadingList.Count() == 0)
                    {
                        GetCategoryEvent(this, new EventArgs());
                    }
                }
            }
            else
            {
                // A failed download is removed too but raises nothing, so when the last pending
                // download fails, GetCategoryEvent is not raised here.
                if (command == Protocol.EMOTICONDOWNLOAD_COMPLEATE)
                {
                    lock (downLock)
                    {
                        _downloadingList.Remove(code);
                    }
                }
            }
        }

        /// <summary>
        /// 아이템 리스트 처리
        /// </summary>
        /// <param name="itemList"></param>
        /// <param name="type"></param>
        /// <param name="action"></param>
        private void MakeItemList(string itemList, string type, string action)
        {
            // Stores a server item list for one category in the cache file and the dictionary,
            // then acts on the requested action.
            List<EmoticonItem> items = new List<EmoticonItem>();

            JObject jObjectServer = JObject.Parse(itemList);

            // Serialises the read-modify-write of category.data with other item-list workers
            // started from SetCategoryDic.
            lock (thisLock)
            {
                // 로컬에 아이템 리스트 저장
                string localResult = WriteData(jObjectServer.ToString(), type);
                if (localResult == null)
                {
                    // WriteData returns null when the cache file is missing or on error; the
                    // exception ends processing and DoWork logs it, so no items or events follow.
                    throw new ApplicationException("Local Category File Error");
                }
            }

            // 다운로드한 아이템 리스트
            JToken jTokenServer = jObjectServer["result"];
            foreach (JToken child in jTokenServer)
            {
                // Items without a non-empty "uri" keep whatever default Uri the EmoticonItem class
                // has.
                EmoticonItem item = new EmoticonItem() { Uid = child["uid"].ToString(), Code = child["code"].ToString() };
                if (child["uri"] != null && !child["uri"].ToString().Equals(""))
                {
                    item.Uri = child["uri"].ToString();
                }
                items.Add(item);
            }

            // Dic에 아이템 리스트 추가
            if (!EmoticonItemDic.ContainsKey(type))
            {
                // First fetch for this type: nothing is re-downloaded, whatever the action.
                EmoticonItemDic.Add(type, items);
            }
            else
            {
                // An existing list is replaced whole, not merged.
                EmoticonItemDic[type] = items;

                // Only "update", sent after a category's update_dt changed, re-downloads each
                // item's "s" and "t" images, without a callback.
                if (action.Equals("update"))
                {
                    MsgFileTransfer oMsgFileTransfer = new MsgFileTransfer();

                    foreach (EmoticonItem item in items)
                    {
                        oMsgFileTransfer.DownloadEmoticon(null, type, item.Code, "s");
                        oMsgFileTransfer.DownloadEmoticon(null, type, item.Code, "t");
                    }
                }
            }

            // download event
            if (action.Equals("download"))
            {
                // "download" raises GetEmoticonItemListEvent with the type, while "update" and
                // "check" raise nothing.
                if (GetEmoticonItemListEvent != null)
                {
                    EmoticonItemArgs arg = new EmoticonItemArgs();
                    arg.Type = type;
                    GetEmoticonItemListEvent(this, arg);
                }
            }
            else if (action.Equals("refresh"))
            {
                // "refresh" raises the separate recent-list event, so listeners can tell the two
                // requests apart.
                if (GetReEmoticonItemListEvent != null)
                {
                    EmoticonItemArgs arg = new EmoticonItemArgs();
                    arg.Type = type;
                    GetReEmoticonItemListEvent(this, arg);
                }
            }
        }

        /// <summary>
        /// Fills the dictionary from a cached or bundled JSON item array, without replacing a list
        /// already present for the type.
        /// </summary>
        private void SetMakeItemList(JToken jTokenItem, string type)
        {
            List<EmoticonItem> items = new List<EmoticonItem>();

            foreach (JToken child in jTokenItem.Children())
            {
                string uid = child["uid"].ToString();
                EmoticonItem item = new EmoticonItem();
                item.Uid = uid;
                item.Code = child["code"].ToString();
                // An empty "uri" leaves Uri unset, as MakeItemList does.
                if (!child["uri"].ToString().Equals(""))
                {
                    item.Uri = child["uri"].ToString();
                }
                items.Add(item);
            }

            // Only the insert is locked, and on the instance itself, not on thisLock.
            lock (this)
            {
                // Dic에 아이템 리스트 추가
                if (!EmoticonItemDic.ContainsKey(type))
                {
                    EmoticonItemDic.Add(type, items);
                }
            }
        }

        /// <summary>
        /// 이모티콘 카테고리 리스트
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private string GetLocalEmoticonList(string type = "")
        {
            // Returns the cached text, or "" when the file is missing or does not parse as JSON;
            // with a type, the file named by that type in the per-user folder is read instead.
            string filePath = "";

            // The only call, from InitCategoryData, uses the default, so category.data is read.
            if (type.Equals(""))
            {
                string localPath = Path.Combine(Environment.GetFolderPath(
                        Environment.SpecialFolder.LocalApplicationData), String.Format("Zenvoza/Messenger/{0}/", Auth.Instance().UserSeq));

                filePath = Path.Combine(localPath, "category.data");
            }
            else
            {
                string localPath = Path.Combine(Environment.GetFolderPath(
                 Environment.SpecialFolder.LocalApplicationData),
                 String.Format("Zenvoza/Messenger/{0}/", Auth.Instance().UserSeq));

                // The type becomes the file name directly inside the per-user folder.
                filePath = Path.Combine(localPath, type);
            }

            FileInfo fi = new FileInfo(filePath);
            if (fi.Exists)
            {
                string resultJson = File.ReadAllText(filePath);
                try
                {
                    // Parsed only to validate; the parsed token is discarded and the raw text is
                    // returned.
                    JToken jTokenResult = JToken.Parse(resultJson);
                }
                catch (FileNotFoundException fnfex)
                {
                    Logger.Error(fnfex.Message);
                    return "";
                }
                catch (JsonReaderException jrex)
                {
                    Logger.Error(jrex.Message);
                    return "";
                }
                catch (ArgumentNullException anex)
                {
                    Logger.Error(anex.Message);
                    return "";
                }
                catch (NullReferenceException nrex)
                {
                    Logger.Error(nrex.Message);
                    return "";
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message);
                    return "";
                }

                // SetLocalCategoryDic parses this text again, so it receives the same text that
                // passed validation here.
                return resultJson;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// 이모티콘 리스트 로컬에 기록
        /// </summary>
        /// <param name="data"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        private string WriteData(string data, string type)
        {
            // Puts a server item-list reply into the matching category entry of category.data and
            // returns the file's new text, or null when the file is missing or on any error.
            try
            {
                Cryptor cryptor = new Cryptor();

                string localPath = Path.Combine(Environment.GetFolderPath(
                        Environment.SpecialFolder.LocalApplicationData),
                            String.Format("Zenvoza/Messenger/{0}/", Auth.Instance().UserSeq));

                DirectoryInfo di = new DirectoryInfo(localPath);
                if (!di.Exists)
                {
                    di.Create();
                }

                string filePath = Path.Combine(localPath, String.Format("category.data", new object[] { }));

                // Without a cache file there is no entry to attach the list to, so null is
                // returned and MakeItemList throws.
                if (System.IO.File.Exists(filePath))
                {
                    string oldJsonData = File.ReadAllText(filePath);

                    JObject jObjectData = JObject.Parse(oldJsonData);
                    JToken jTokenData = jObjectData["result"];

                    foreach (JToken item in jTokenData.Children())
                    {

                        // Every entry whose type matches receives the reply's "result" array as
                        // its "itemlist".
                        if (item["type"].ToString().Equals(type))
                        {
                            JObject itemData = JObject.Parse(data);

                            if (item["itemlist"] == null)
                            {
                                JObject objectData = item as JObject;
                                // Added as a new key the first time, and replaced on later
                                // fetches.
                                objectData.Add("itemlist", itemData["result"]);
                            }
                            else
                            {
                                item["itemlist"] = itemData["result"];
                            }

                        }

                    }

                    // The whole file is rewritten even when no entry matched the type.
                    data = jObjectData.ToString();

                    System.IO.File.WriteAllText(filePath, data);

                    return data;
                }

                // Reached only when category.data does not exist.
                return null;
            }
            catch (FileNotFoundException fnfex)
            {
                Logger.Error(fnfex.Message);
                return null;
            }
            catch (JsonReaderException jrex)
            {
                Logger.Error(jrex.Message);
                return null;
            }
            catch (ArgumentNullException anex)
            {
                Logger.Error(anex.Message);
                return null;
            }
            catch (NullReferenceException nrex)
            {
                Logger.Error(nrex.Message);
                return null;
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// 이모티콘 사이즈 체크 
        /// <param name="path">이모티콘 파일 패스</param>
        /// </summary>
        /// <returns>
        /// true : 파일 사이즈가 비정상적인 경우
        /// false : 파일 사이즈가 정상적인 경우
        /// </returns>
        public bool CheckEmoticonFile(string path)
        {
            // Returns false only for an existing zero-byte file; a missing file or any non-empty
            // file gives true.
            FileInfo fi = new FileInfo(path);
            if (fi.Exists)
            {
                if (fi.Length == 0) //0byte는 비정상
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// #EMOJI1111; 이모스티콘 지원 하지 않는 별 이모티콘으로 치환   내부적으로는 #EMOJI1111;이 스트링으로 처리됨.
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public string ChangeTextEmoticonText(string message)
        {
            // Replaces the first #EMOJI token in the message with the STR_ROOMLIST_STICON resource
            // string.
            if (CheckEmojiText(message))
            {
                int start = message.IndexOf("#EMOJI");
                if (message.Contains(";"))
                {
                    // end points just past the first ";" after the token, so "hi #EMOJI1002;!"
                    // gives start 3, end 14 and subMessage "#EMOJI1002;".
                    int end = message.IndexOf(";", start) + 1;

                    string subMessage = message.Substring(start, end - start);
                    // Replace swaps every copy of that exact token, but a different code later in
                    // the message is left as it is.
                    message = message.Replace(subMessage, Application.Current.FindResource("STR_ROOMLIST_STICON").ToString());
                }
            }

            return message;
        }

        /// <summary>
        /// #EMOJI1111; 이모티콘 포함 체크 슈퍼이모티콘 패턴만 체크
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public bool CheckEmojiText(string message)
        {
            // Matches "#EMOJI", four characters drawn from digits, uppercase A to F and comma,
            // then ";", anywhere in the text; lowercase letters do not match.
            System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(message, "#EMOJI[0-9,A-F][0-9,A-F][0-9,A-F][0-9,A-F];");
            return match.Success;
        }

        /// <summary>
        /// 카테고리 Type의 카테고리 Dic을 리턴
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public EmoticonCategoryItem GetEmoticonCategory(string type)
        {
            EmoticonCategoryItem category = null;
            _emoticonCategoryDic.TryGetValue(type, out category);
            return category;
        }

        /// <summary>
        /// 메시지에서 이모티콘 코드를 리턴.
        /// </summary>
        /// <param name="message">이모티콘 코드 #EMOJI1002;</param>
        /// <returns>1002</returns>
        public string GetEmoticonCode(string message)
        {
            // For "x #EMOJI1002; y" the substring is "#EMOJI1002; y"; cutting at ';' gives
            // "#EMOJI1002", and removing the six-character prefix leaves "1002".
            string src = message.Substring(message.IndexOf("#EMOJI"));
            return src.Remove(src.IndexOf(';')).Remove(0, 6);
        }

        /// <summary>
        /// 아이템 코드로 아이템을 찾아 타입을 리턴
        /// </summary>
        /// <param name="code">아이템코드</param>
        /// <returns>아이템코드에 해당하는 타이틀코드</returns>
        public string GetEmoticonType(string code)
        {
            // Returns the first category whose list holds the code, in the dictionary's
            // enumeration order, or "0" when no list holds it.
            string type = "0";
            foreach (KeyValuePair<string, List<EmoticonItem>> kvp in _emoticonItemDic)
            {
                if (kvp.Value.Exists(item => item.Code.Equals(code)))
                {
                    type = kvp.Key;
                    break;
                }
            }

            return type;
        }

        /// <summary>
        /// Exposes the raw comma-joined string; a value set here is saved only by
        /// SaveRecentEmoticon or WriteCategoryData.
        /// </summary>
        public string RecentEmtoicon
        {
            get { return _recentEmtoicon; }
            set
            {
                _recentEmtoicon = value;
            }
        }

        /// <summary>
        /// 사용한 이모티콘을 최근 사용 저장 Setting  ","로 나누어진 코드로 저장되어 잇음
        /// </summary>
        /// <param name="code"></param>
        public void SetRecentEmoticon(string code)
        {
            // A code is added only when the string does not already contain it as text, so using
            // an emoticon again does not move it to the front.
            if (!_recentEmtoicon.Contains(code))
            {
                if (_recentEmtoicon.Equals(""))
                {
                    _recentEmtoicon += code;
                }
                else
                {
                    // New codes go to the front: "1002" then "2001" gives "2001,1002".
                    _recentEmtoicon = code + "," + _recentEmtoicon;
                }

                string[] splitItem = _recentEmtoicon.Split(new[] { ',' });
                // Once a 19th entry exists, everything from the last comma on is cut, dropping the
                // oldest code and keeping 18.
                if (splitItem.Length > 18)
                {
                    int lastIndex = _recentEmtoicon.LastIndexOf(',');
                    _recentEmtoicon = _recentEmtoicon.Remove(lastIndex, _recentEmtoicon.Length - lastIndex);
                }
            }
        }

        /// <summary>
        /// Writes the recent string into category.data, adding the key if needed; nothing is
        /// written when the file does not exist yet.
        /// </summary>
        public void SaveRecentEmoticon()
        {
            string localPath = Path.Combine(Environment.GetFolderPath(
                Environment.SpecialFolder.LocalApplicationData),
                String.Format("Zenvoza/Messenger/{0}/", Auth.Instance().UserSeq));

            string filePath = Path.Combine(localPath, String.Format("category.data", new object[] { }));

            if (System.IO.File.Exists(filePath))
            {
                string oldJsonData = File.ReadAllText(filePath);
                JObject jObjectData = JObject.Parse(oldJsonData);
                if (jObjectData["recent"] != null)
                {
                    jObjectData["recent"] = _recentEmtoicon;
                }
                else
                {
                    jObjectData.Add("recent", _recentEmtoicon);
                }

                // Path 없을 경우
                DirectoryInfo di = new DirectoryInfo(localPath);
                if (!di.Exists)
                {
                    di.Create();
                }

                System.IO.File.WriteAllText(filePath, jObjectData.ToString());
            }
        }

        /// <summary>
        /// 이모티콘 삭제
        /// </summary>
        /// <param name="type">이모티콘 카테고리 타입</param>
        public void DeleteEmoticonItem(string type)
        {
            // Marks the category unused in memory and deletes its item images and thumbnails;
            // category.data itself is not rewritten here.
            EmoticonCategoryItem oItem = null;
            EmoticonCategoryDic.TryGetValue(type, out oItem);

            // TryGetValue leaves oItem null for an unknown type, so the type must be in the
            // dictionary before this call.
            oItem.Use = false;
            string localPathImages = Path.Combine(Environment.GetFolderPath(
                Environment.SpecialFolder.LocalApplicationData), String.Format("Zenvoza/Messenger/{0}/Images/", Auth.Instance().UserSeq));

            string localPath = Path.Combine(Environment.GetFolderPath(
                   Environment.SpecialFolder.LocalApplicationData), String.Format("Zenvoza/Messenger/{0}/", Auth.Instance().UserSeq));

            string filePath = Path.Combine(localPath, String.Format("category.data", new object[] { }));

            if (System.IO.File.Exists(filePath))
            {
                string localData = File.ReadAllText(filePath);
                JObject jObjectData = JObject.Parse(localData);

                JToken jTokenData = jObjectData["result"];

                foreach (JToken item in jTokenData.Children())
                {
                    if (item["type"].ToString().Equals(type))
                    {
                        JToken items = item["itemlist"];
                        if (items != null)
                        {
                            foreach (JToken childItem in items)
                            {
                                try
                                {
                                    // Image files are named by code, with thumbnails carrying a
                                    // "_t" suffix, in the same Images folder DownloadCategory
                                    // uses.
                                    string itemPath = localPathImages + childItem["code"].ToString();
                                    string thumbPath = itemPath + "_t";
                                    // Each path is checked against the Images folder before
                                    // deletion, so a code that resolves elsewhere deletes nothing.
                                    if (IsInsideFolder(localPathImages, itemPath))
                                    {
                                        System.IO.File.Delete(itemPath);
                                    }
                                    if (IsInsideFolder(localPathImages, thumbPath))
                                    {
                                        System.IO.File.Delete(thumbPath);
                                    }
                                }
                                catch (FileNotFoundException fnfex)
                                {
                                    Logger.Error(fnfex.Message);
                                }
                                catch (JsonReaderException jrex)
                                {
                                    Logger.Error(jrex.Message);
                                }
                                catch (ArgumentNullException anex)
                                {
                                    Logger.Error(anex.Message);
                                }
                                catch (NullReferenceException nrex)
                                {
                                    Logger.Error(nrex.Message);
                                }
                                catch (Exception ex)
                                {
                                    Logger.Error(ex.Message);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 신규 이모티콘 카테고리 리스트 초기화
        /// </summary>
        public void NewEmoticonClear()
        {
            // Clears the announced new categories in memory and stores an empty "new_category" so
            // they are not restored at the next load.
            _newCategoryList.Clear();

            string localPath = Path.Combine(Environment.GetFolderPath(
                    Environment.SpecialFolder.LocalApplicationData),
                        String.Format("Zenvoza/Messenger/{0}/", Auth.Instance().UserSeq));

            string filePath = Path.Combine(localPath, String.Format("category.data", new object[] { }));

            if (System.IO.File.Exists(filePath))
            {
                string oldJsonData = File.ReadAllText(filePath);
                JObject jObjectData = JObject.Parse(oldJsonData);
                // Only this key changes; the file is rewritten only when it already exists.
                jObjectData["new_category"] = "";

                // Path 없을 경우
                DirectoryInfo di = new DirectoryInfo(localPath);
                if (!di.Exists)
                {
                    di.Create();
                }

                System.IO.File.WriteAllText(filePath, jObjectData.ToString());
            }
        }
        ///////////////////////////////////////////////////////////////
        #endregion method
        ///////////////////////////////////////////////////////////////
    }
}

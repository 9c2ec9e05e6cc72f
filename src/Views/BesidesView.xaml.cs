/*
 * Shows the side panel's service tiles, lets the user pick up to four of them as quick-menu
 * favorites for the main window, and opens the settings, info and other child windows. The
 * constructor builds the tiles, marks those named in the saved Setting slots and pushes them into
 * MainWindow's menu through SetAddMenu. Edit mode is carried by the grey "_G.png" image suffix:
 * MemuSetLink_Click adds it, FavoriteLink_Click toggles favorites while it is present, and
 * MenuSetConform_Click or MenuSetConform_Cancel strips it, either writing the picks to the
 * registry or restoring the last confirmed set. Child windows are created on demand, kept in
 * fields and released through OnCloseChildWindowEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Messenger.Resources.Control;
using Messenger.ViewModels;
using Messenger.Commons;
using Messenger.Views;
using System.Collections.ObjectModel;
using Messenger.Models;
using Messenger.Commons.Utils;

namespace Messenger.Views
{
    public partial class BesidesView : UserControl
    {
        #region # 멤버
        /// <summary>
        /// Favorites picked so far, in the order they were added; the confirm handler writes
        /// registry slots in this list's order and the cancel handler rebuilds it.
        /// </summary>
        private List<BesidesViewModel> _addedFavoritesList;
        /// <summary>
        /// Last confirmed favorite set, which the cancel handler uses to restore the menu; it is
        /// sorted by FavoriteNum when loaded and refilled in pick order on confirm.
        /// </summary>
        private List<BesidesViewModel> _tempFavoritesList;
        /// <summary>
        /// Bound collection of every tile, set as DataContext, so adding, removing or refilling it
        /// redraws the panel.
        /// </summary>
        private ObservableCollection<BesidesViewModel> _favorites;
        /// <summary>
        /// Main window that owns the quick menu and the web, SMS and paper actions every tile ends
        /// up calling.
        /// </summary>
        private MainWindow _parent;

        /// <summary>
        /// Each child-window field stays null until its Call method creates it and is set back to
        /// null by OnCloseChildWindowEvent, so at most one instance per field is open.
        /// </summary>
        private MessengerInfoWindow _messengerInfoWin;
        private ConfigurationWindow _configurationWindow;
        private EmoticonSettingWindow _emoticonSettingWindow;
        private OpensourceLicenceWindow _opensourceLicenceWindow;
        private WebhookSettingWindow _webhookSettingWindow;
        #endregion

        #region # 프로퍼티
        public WebhookSettingWindow WebhookSettingWindow
        {
            get { return _webhookSettingWindow; }
            set { _webhookSettingWindow = value; }
        }
        public EmoticonSettingWindow EmoticonSettingWindow
        {
            get { return _emoticonSettingWindow; }
            set { _emoticonSettingWindow = value; }
        }
        public ConfigurationWindow ConfigurationWindow
        {
            get { return _configurationWindow; }
            set { _configurationWindow = value; }
        }
        /// <summary>
        /// Hands out the live pick list itself, so changes made through it are seen by the confirm
        /// and cancel handlers; the setter swaps the list they use.
        /// </summary>
        public List<BesidesViewModel> AddedFavoritesList
        {
            get { return _addedFavoritesList; }
            set { _addedFavoritesList = value; }
        }
        #endregion

        public BesidesView(MainWindow parent)
        {
            InitializeComponent();

            _favorites = new ObservableCollection<BesidesViewModel>();
            _addedFavoritesList = new List<BesidesViewModel>();
            _tempFavoritesList = new List<BesidesViewModel>();
            // FavoritesAdd runs before _parent is set because it only needs resources and the
            // Setting singleton, not the main window.
            FavoritesAdd();
            DataContext = _favorites;
            // _parent has to be set here, before the loop below calls SetAddMenu on it.
            _parent = parent;

            // The saved favorites also fill the main window's quick menu, in slot order.
            _tempFavoritesList.OrderBy(item => item.FavoriteNum).ToList().ForEach(favorite =>
            {
                _parent.SetAddMenu(favorite.Page, favorite.ImageSource, true);
            });
        }

        /// <summary>
        /// Builds the twelve tiles in fixed display order, then flags those whose Page equals one
        /// of the four saved menu slots and gives each its slot number. Example: FirstMenu
        /// "smspopup" and SecondMenu "maillink" give mail FavoriteNum 2 and SMS FavoriteNum 1;
        /// _addedFavoritesList stays in tile order (mail, SMS) while _tempFavoritesList is sorted
        /// to (SMS, mail). A saved page that matches no tile leaves its slot unused.
        /// </summary>
        private void FavoritesAdd()
        {
            Favorite favoriteBesidesInfo = new Favorite();

            // FindResource throws if the key is absent from the loaded resource dictionaries, so
            // every STR_ and IMAGE_ key used here must exist.
            favoriteBesidesInfo.Name = (string)this.FindResource("STR_MAIL");//메일
            favoriteBesidesInfo.ImageSource = (string)this.FindResource("IMAGE_MAIL");
            favoriteBesidesInfo.Page = "maillink";
            _favorites.Add(new BesidesViewModel(favoriteBesidesInfo));

            favoriteBesidesInfo = new Favorite();
            favoriteBesidesInfo.Name = (string)this.FindResource("STR_EA");//전자결재
            favoriteBesidesInfo.ImageSource = (string)this.FindResource("IMAGE_EA");
            favoriteBesidesInfo.Page = "ealink";
            _favorites.Add(new BesidesViewModel(favoriteBesidesInfo));

            favoriteBesidesInfo = new Favorite();
            favoriteBesidesInfo.Name = (string)this.FindResource("STR_PAPER");//전단지 충전소
            favoriteBesidesInfo.ImageSource = (string)this.FindResource("IMAGE_PAPER");
            favoriteBesidesInfo.Page = "paper";
            _favorites.Add(new BesidesViewModel(favoriteBesidesInfo));

            favoriteBesidesInfo = new Favorite();
            favoriteBesidesInfo.Name = (string)this.FindResource("STR_BBS");//게시판
            favoriteBesidesInfo.ImageSource = (string)this.FindResource("IMAGE_BBS");
            favoriteBesidesInfo.Page = "bbslink";
            _favorites.Add(new BesidesViewModel(favoriteBesidesInfo));

            favoriteBesidesInfo = new Favorite();
            favoriteBesidesInfo.Name = (string)this.FindResource("STR_BILL");//빌링
            favoriteBesidesInfo.ImageSource = (string)this.FindResource("IMAGE_BILL");
            favoriteBesidesInfo.Page = "billlink";
            _favorites.Add(new BesidesViewModel(favoriteBesidesInfo));

            favoriteBesidesInfo = new Favorite();
            favoriteBesidesInfo.Name = (string)this.FindResource("STR_WEBHARD");//그룹웹하드
            favoriteBesidesInfo.ImageSource = (string)this.FindResource("IMAGE_WEBHARD");
            favoriteBesidesInfo.Page = "grouphardlink";
            _favorites.Add(new BesidesViewModel(favoriteBesidesInfo));

            favoriteBesidesInfo = new Favorite();
            favoriteBesidesInfo.Name = (string)this.FindResource("STR_SMS");//SMS
            favoriteBesidesInfo.ImageSource = (string)this.FindResource("IMAGE_SMS");
            favoriteBesidesInfo.Page = "smspopup";
            _favorites.Add(new BesidesViewModel(favoriteBesidesInfo));

            favoriteBesidesInfo = new Favorite();
            favoriteBesidesInfo.Name = (string)this.FindResource("STR_SCHEDULE");//일정
            favoriteBesidesInfo.ImageSource = (string)this.FindResource("IMAGE_SCHEDULE");
            favoriteBesidesInfo.Page = "schedulelink";
            _favorites.Add(new BesidesViewModel(favoriteBesidesInfo));

            favoriteBesidesInfo = new Favorite();
            favoriteBesidesInfo.Name = (string)this.FindResource("STR_ADDRESS");//주소록
            favoriteBesidesInfo.ImageSource = (string)this.FindResource("IMAGE_ADDRESS");
            favoriteBesidesInfo.Page = "addresslink";
            _favorites.Add(new BesidesViewModel(favoriteBesidesInfo));

            favoriteBesidesInfo = new Favorite();
            favoriteBesidesInfo.Name = (string)this.FindResource("STR_SHARED");//자료실
            favoriteBesidesInfo.ImageSource = (string)this.FindResource("IMAGE_SHARED");
            favoriteBesidesInfo.Page = "sharedlink";
            _favorites.Add(new BesidesViewModel(favoriteBesidesInfo));

            favoriteBesidesInfo = new Favorite();
            favoriteBesidesInfo.Name = (string)this.FindResource("STR_INSA");//인사
            favoriteBesidesInfo.ImageSource = (string)this.FindResource("IMAGE_INSA");
            favoriteBesidesInfo.Page = "insalink";
            _favorites.Add(new BesidesViewModel(favoriteBesidesInfo));

            favoriteBesidesInfo = new Favorite();
            favoriteBesidesInfo.Name = (string)this.FindResource("STR_BOOKING");//예약
            favoriteBesidesInfo.ImageSource = (string)this.FindResource("IMAGE_BOOKING");
            favoriteBesidesInfo.Page = "bookinglink";
            _favorites.Add(new BesidesViewModel(favoriteBesidesInfo));

            // Loops over a copy of the bound collection rather than the collection itself.
            var tempFavoritesList = new List<BesidesViewModel>(_favorites);
            foreach (var temp in tempFavoritesList)
            {
                // The else-if chain lets a tile take at most one slot; if several slots hold the
                // same page, the lowest slot number wins. A null setting never matches, since
                // string.Equals(null) returns false.
                if (temp.Page.Equals(Messenger.Models.Setting.Instance().FirstMenu))
                {
                    temp.FavoriteNum = 1;
                    temp.IsFavorite = true;
                    _addedFavoritesList.Add(temp);
                    _tempFavoritesList.Add(temp);
                }
                else if (temp.Page.Equals(Messenger.Models.Setting.Instance().SecondMenu))
                {
                    temp.FavoriteNum = 2;
                    temp.IsFavorite = true;
                    _addedFavoritesList.Add(temp);
                    _tempFavoritesList.Add(temp);
                }
                else if (temp.Page.Equals(Messenger.Models.Setting.Instance().ThirdMenu))
                {
                    temp.FavoriteNum = 3;
                    temp.IsFavorite = true;
                    _addedFavoritesList.Add(temp);
                    _tempFavoritesList.Add(temp);
                }
                else if (temp.Page.Equals(Messenger.Models.Setting.Instance().FourthMenu))
                {
                    temp.FavoriteNum = 4;
                    temp.IsFavorite = true;
                    _addedFavoritesList.Add(temp);
                    _tempFavoritesList.Add(temp);
                }
            }
            // Sorting by slot here is what makes the constructor and the cancel handler add menu
            // entries in 1 to 4 order.
            _tempFavoritesList = _tempFavoritesList.OrderBy(item => item.FavoriteNum).ToList();
        }
        /// <summary>
        /// 언어변경 버튼 텍스트 수정
        /// </summary>        
        public void LanguageChange()
        {
            // Tile names are set once in FavoritesAdd, so after a language switch each tile's Name
            // is looked up again by its Page key; a tile whose Page is not listed keeps its old
            // name.
            var tempFavoritesList = new List<BesidesViewModel>(_favorites);
            foreach (var temp in tempFavoritesList)
            {
                if (temp.Page.Equals("maillink"))//메일
                {
                    temp.Name = (string)this.FindResource("STR_MAIL"); ;
                }
                else if (temp.Page.Equals("ealink"))//전자결재
                {
                    temp.Name = (string)this.FindResource("STR_EA"); ;
                }
                else if (temp.Page.Equals("paper"))//전단지 충전소
                {
                    temp.Name = (string)this.FindResource("STR_PAPER"); ;
                }
                else if (temp.Page.Equals("bbslink"))//게시판
                {
                    temp.Name = (string)this.FindResource("STR_BBS"); ;
                }
                else if (temp.Page.Equals("billlink"))//빌링
                {
                    temp.Name = (string)this.FindResource("STR_BILL"); ;
                }
                else if (temp.Page.Equals("grouphardlink"))//그룹웹하드
                {
                    temp.Name = (string)this.FindResource("STR_WEBHARD"); ;
                }
                else if (temp.Page.Equals("smspopup"))//SMS
                {
                    temp.Name = (string)this.FindResource("STR_SMS"); ;
                }
                else if (temp.Page.Equals("schedulelink"))//일정
                {
                    temp.Name = (string)this.FindResource("STR_SCHEDULE");
                }
                else if (temp.Page.Equals("addresslink"))//주소록
                {
                    temp.Name = (string)this.FindResource("STR_ADDRESS");
                }
                else if (temp.Page.Equals("sharedlink"))//자료실
                {
                    temp.Name = (string)this.FindResource("STR_SHARED");
                }
                else if (temp.Page.Equals("insalink"))//인사
                {
                    temp.Name = (string)this.FindResource("STR_INSA");
                }
                else if (temp.Page.Equals("bookinglink"))//예약
                {
                    temp.Name = (string)this.FindResource("STR_BOOKING");
                }
            }
        }
        #region # 즐겨찾기 따라가기 버튼 처리
        /// <summary>
        /// Clicking a tile either opens its service or, in edit mode, toggles it as a favorite;
        /// edit mode is recognised by the "_G.png" suffix that MemuSetLink_Click puts on every
        /// image.
        /// </summary>
        private void FavoriteLink_Click(object sender, MouseButtonEventArgs e)
        {
            Grid button = sender as Grid;
            BesidesViewModel vm = button.DataContext as BesidesViewModel;

            if (vm != null)
            {
                // Outside edit mode the image has no "_G.png", LastIndexOf returns -1 and the tile
                // simply opens.
                if (vm.ImageSource.LastIndexOf("_G.png") == -1)
                {
                    OpenFavorite(vm.Page);
                }
                else
                {
                    // The flag is flipped first so the count below already includes this tile.
                    vm.IsFavorite = !vm.IsFavorite;
                    var tempFavoritesList = new List<BesidesViewModel>(_favorites);
                    int addedCnt = 0;

                    foreach (var temp in tempFavoritesList)
                    {
                        if (temp.IsFavorite) addedCnt++;
                    }

                    // Example: with four favorites set, clicking a fifth tile makes the count 5,
                    // so the flag is flipped back and only the warning box is shown.
                    if (addedCnt > 4)
                    {
                        vm.IsFavorite = !vm.IsFavorite;
                        // The warning box is non-modal and owned by the main window, so the panel
                        // stays usable while it is open.
                        ConfirmBoxWindow win = new ConfirmBoxWindow(false, (string)this.FindResource("STR_ERROR_ALARM"), (string)this.FindResource("STR_WARNING_TOMUCHMENU"));
                        win.Owner = _parent;
                        win.Show();
                    }
                    else
                    {
                        if (vm.IsFavorite)
                        {
                            // The new favorite's slot is the number of favorites now set, e.g.
                            // adding one to two existing favorites gives it slot 3.
                            vm.FavoriteNum = addedCnt;
                            // The tile shows its grey edit image; the quick menu gets the normal one.
                            _parent.SetAddMenu(vm.Page, vm.ImageSource.Substring(0, vm.ImageSource.LastIndexOf("_G.png")) + ".png", true);
                            _addedFavoritesList.Add(vm);
                        }
                        else
                        {
                            // Removing a favorite clears its slot number and takes its entry out
                            // of the main window's quick menu.
                            _addedFavoritesList.Remove(vm);
                            vm.FavoriteNum = 0;
                            _parent.SetAddMenu(vm.Page, vm.ImageSource, false);
                        }

                        // Clearing and refilling the bound collection raises reset and add
                        // notifications, so the tiles redraw with the changed favorite state.
                        _favorites.Clear();
                        foreach (var temp in tempFavoritesList)
                        {
                            _favorites.Add(temp);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens the service of a tile; the main window's quick menu opens its favorites here too.
        /// </summary>
        public void OpenFavorite(string page)
        {
            // Page keys pick the action: the paper, SMS and group web hard pages have their own
            // handling, and every other key is passed to the main window as a web link.
            if (page.CompareTo("paper") == 0)
            {
                _parent.CallTotalPaperBox(false);
            }
            else if (page.CompareTo("paperOld") == 0)//구버전 체크
            {
                // For the older paper page an existing paper window for the host is brought to the
                // front instead of opening a second one; otherwise the paper box is opened in its
                // older mode.
                if (!_parent.IsPaper("elvivex.com"))
                {
                    _parent.CallTotalPaperBox(true);
                }
                else
                {
                    WebBrowserWindow wbw = _parent.GetPaper("elvivex.com");
                    wbw.Activate();
                    wbw.Show();
                }
            }
            else if (page.CompareTo("smspopup") == 0)
            {
                // The SMS window is opened with both arguments empty.
                _parent.CallSendSMS("", "");
            }
            else if (page.CompareTo("grouphardlink") == 0)
            {
                // The group web hard page opens as a web link when the WebHardLink setting is
                // true, and through the main window's own web hard call otherwise.
                if (Setting.Instance().WebHardLink == true)
                {
                    _parent.WebLinkOpen(page, false, "");
                }
                else
                {
                    _parent.WebHardOpen();
                }
            }
            else
            {
                _parent.WebLinkOpen(page, false, "");
            }
        }

        /// <summary>
        /// The button's Name is used directly as the page key for WebLinkOpen, so the XAML names
        /// must match the link keys the main window knows.
        /// </summary>
        private void ButtonLink_Click(object sender, RoutedEventArgs e)
        {
            ImageButton button = sender as ImageButton;
            _parent.WebLinkOpen(button.Name, false, "");
        }
        #endregion

        #region # 자식창 호출 . 처리
        /// <summary>
        /// Creates the settings window on first use and subscribes to its CloseEvent so the field
        /// is cleared when it closes; later calls only bring the same window forward.
        /// </summary>
        public void CallConfigurationWindow()
        {
            if (_configurationWindow == null)
            {
                _configurationWindow = new ConfigurationWindow(_parent);
                _configurationWindow.CloseEvent += new EventHandler(OnCloseChildWindowEvent);
            }

            _configurationWindow.Activate();
            _configurationWindow.Show();
        }

        /// <summary>
        /// Same create-once-then-show pattern as the settings window, for the open source licence
        /// window.
        /// </summary>
        public void CallOssWindow()
        {
            if (_opensourceLicenceWindow == null)
            {
                _opensourceLicenceWindow = new OpensourceLicenceWindow(_parent);
                _opensourceLicenceWindow.CloseEvent += new EventHandler(OnCloseChildWindowEvent);
            }

            _opensourceLicenceWindow.Activate();
            _opensourceLicenceWindow.Show();
        }

        /// <summary>
        /// Unlike the other child windows, this one is owned by the main window and is placed again
        /// on every call.
        /// </summary>
        public void CallEmoticonSettingWindow()
        {
            if (_emoticonSettingWindow == null)
            {
                _emoticonSettingWindow = new EmoticonSettingWindow(_parent, null);
                _emoticonSettingWindow.Owner = _parent;
                _emoticonSettingWindow.CloseEvent += new EventHandler(OnCloseChildWindowEvent);
            }

            // The horizontal position comes from GlobalFunc.GetCreateWinLeftPos using the window's
            // width, and the top edge is lined up with the main window.
            _emoticonSettingWindow.Left = GlobalFunc.GetCreateWinLeftPos(_parent, _emoticonSettingWindow.Width);
            _emoticonSettingWindow.Top = _parent.Top;
            _emoticonSettingWindow.Show();
        }
        #endregion

        #region # 자식창 호출 처리
        /// <summary>
        /// Routes a click on a named Grid to its action; names that are not listed do nothing.
        /// </summary>
        private void OnButtonLink_Click(object sender, MouseButtonEventArgs e)
        {
            Grid button = sender as Grid;
            string strUrl = "";

            // The Grid's x:Name in the XAML is the key here, so renaming an element there
            // disconnects its action.
            switch (button.Name)
            {
                case "profile": //프로필변경
                    _parent.CreateProFileWin();
                    break;
                case "setting": //설정
                    CallConfigurationWindow();
                    break;
                case "oss": //오픈소스
                    CallOssWindow();
                    break;
                case "emoticonSetting":// 이모티콘 관리
                    CallEmoticonSettingWindow();
                    break;
                case "guidelink":// 가이드
                    strUrl = "guidelink";
                    _parent.WebLinkOpen(strUrl, false, "");
                    break;
                case "webhook":
                    CallWebhookSettingWindow();
                    break;
                case "info": //정보
                    if (_messengerInfoWin == null)
                    {
                        _messengerInfoWin = new MessengerInfoWindow(_parent);
                        _messengerInfoWin.CloseEvent += new EventHandler(OnCloseChildWindowEvent);
                    }
                    _messengerInfoWin.Show();
                    break;
                case "logout": //로그아웃
                    Logger.Info("Click Logout Button");
                    _parent.CheckTimeBreakLogout();
                    break;
                case "exit": //종료
                    Logger.Info("Click Exit Button");
                    _parent.CloseMiviMex();
                    break;
                default:
                    break;
            }

            // Marking the mouse event handled keeps it from bubbling further up the visual tree.
            e.Handled = true;
        }
        private void CallWebhookSettingWindow()
        {
        }
        /// <summary>
        /// 자식창이 닫힐때 처리
        /// </summary>     
        public void OnCloseChildWindowEvent(object sender, EventArgs e)
        {
            // Shared CloseEvent handler: the sender's type picks which field to clear, so the next
            // Call method builds a fresh window instead of reusing a closed one.
            if (sender is ConfigurationWindow)
            {
                _configurationWindow = null;
            }
            else if (sender is MessengerInfoWindow)
            {
                _messengerInfoWin = null;
            }
            else if (sender is EmoticonSettingWindow)
            {
                _emoticonSettingWindow = null;
            }
            else if (sender is WebhookSettingWindow)
            {
                _webhookSettingWindow = null;
            }
            else if (sender is OpensourceLicenceWindow)
            {
                _opensourceLicenceWindow = null;
            }
        }

        public void InitBesiodesViewWindow()
        {
            // Closes the settings, info, emoticon and webhook windows if they are open; the fields
            // themselves are cleared only through OnCloseChildWindowEvent.
            if (_configurationWindow != null)
                _configurationWindow.Close();

            if (_messengerInfoWin != null)
                _messengerInfoWin.Close();

            if (_emoticonSettingWindow != null)
                _emoticonSettingWindow.Close();

            if (_webhookSettingWindow != null)
                _webhookSettingWindow.Close();

            // IsVisible is false whenever the button or any ancestor is not shown, and unless
            // GlobalFunc.IsLoginCancel is set, that case rolls the favorites back through the
            // cancel handler; its null event args are never read.
            if (SetMenuBtn.IsVisible == false)
            {
                if(GlobalFunc.IsLoginCancel == false)
                    MenuSetConform_Cancel(this, null);
            }
        }
        #endregion

        #region # 즐겨찾기 변경액션
        /// <summary>
        /// Enters edit mode: each tile image "x.png" becomes "x_G.png", which FavoriteLink_Click
        /// and the confirm and cancel handlers rely on. Every ImageSource must contain ".png", or
        /// Substring gets a length of -1 and throws.
        /// </summary>
        private void MemuSetLink_Click(object sender, RoutedEventArgs e)
        {
            var tempFavoritesList = new List<BesidesViewModel>(_favorites);
            _favorites.Clear();

            foreach (var temp in tempFavoritesList)
            {
                temp.ImageSource = temp.ImageSource.Substring(0, temp.ImageSource.LastIndexOf(".png")) + "_G.png";
                _favorites.Add(temp);
            }

            // Hides the edit button row and shows the confirm row and the top hint text.
            MenuSetGrid.Visibility = Visibility.Collapsed;
            MenuConformGrid.Visibility = Visibility.Visible;
            TopText.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Leaves edit mode and saves the picks: images lose their "_G.png" first, so the image
        /// paths written to the registry below are the normal ones.
        /// </summary>
        private void MenuSetConform_Click(object sender, RoutedEventArgs e)
        {
            var tempFavoritesList = new List<BesidesViewModel>(_favorites);
            _favorites.Clear();

            foreach (var temp in tempFavoritesList)
            {
                // Example: "x_G.png" becomes "x.png"; every image must carry the suffix here, or
                // Substring gets a length of -1 and throws.
                temp.ImageSource = temp.ImageSource.Substring(0, temp.ImageSource.LastIndexOf("_G.png")) + ".png";
                _favorites.Add(temp);
            }

            // The confirmed set is rebuilt from the picks below, so a later cancel restores
            // exactly what was saved here.
            _tempFavoritesList.Clear();

            int nFavoriteNum = 1;
            // Slots are filled in pick order, not by FavoriteNum: the first picked favorite goes
            // to slot 1, the second to slot 2, and so on up to slot 4.
            _addedFavoritesList.ForEach(addFavorite =>
            {
                if (nFavoriteNum == 1)
                {
                    // Each Setting property takes the value SaveRegistry returns, cast to string,
                    // under the "MULTI" key.
                    Setting.Instance().FirstMenu = Setting.Instance().SaveRegistry("MULTI", "FIRSTMENU", addFavorite.Page) as string;
                    Setting.Instance().FirstMenuImage = Setting.Instance().SaveRegistry("MULTI", "FIRSTMENUIMAGE", addFavorite.ImageSource) as string;
                }
                else if (nFavoriteNum == 2)
                {
                    Setting.Instance().SecondMenu = Setting.Instance().SaveRegistry("MULTI", "SECONDMENU", addFavorite.Page) as string;
                    Setting.Instance().SecondMenuImage = Setting.Instance().SaveRegistry("MULTI", "SECONDMENUIMAGE", addFavorite.ImageSource) as string;
                }
                else if (nFavoriteNum == 3)
                {
                    Setting.Instance().ThirdMenu = Setting.Instance().SaveRegistry("MULTI", "THIRDMENU", addFavorite.Page) as string;
                    Setting.Instance().ThirdMenuImage = Setting.Instance().SaveRegistry("MULTI", "THIRDMENUIMAGE", addFavorite.ImageSource) as string;
                }
                else if (nFavoriteNum == 4)
                {
                    Setting.Instance().FourthMenu = Setting.Instance().SaveRegistry("MULTI", "FOURTHMENU", addFavorite.Page) as string;
                    Setting.Instance().FourthMenuImage = Setting.Instance().SaveRegistry("MULTI", "FOURTHMENUIMAGE", addFavorite.ImageSource) as string;
                }
                nFavoriteNum++;
				
				_tempFavoritesList.Add(addFavorite);
            });
			
            // Slots left over after the picks are cleared with empty strings; e.g. with two picks,
            // slots 3 and 4 are emptied so stale entries do not return on the next start.
            while (nFavoriteNum < 5)
            {
                if (nFavoriteNum == 1)
                {
                    Setting.Instance().FirstMenu = Setting.Instance().SaveRegistry("MULTI", "FIRSTMENU", "") as string;
                    Setting.Instance().FirstMenuImage = Setting.Instance().SaveRegistry("MULTI", "FIRSTMENUIMAGE", "") as string;
                }
                else if (nFavoriteNum == 2)
                {
                    Setting.Instance().SecondMenu = Setting.Instance().SaveRegistry("MULTI", "SECONDMENU", "") as string;
                    Setting.Instance().SecondMenuImage = Setting.Instance().SaveRegistry("MULTI", "SECONDMENUIMAGE", "") as string;
                }
                else if (nFavoriteNum == 3)
                {
                    Setting.Instance().ThirdMenu = Setting.Instance().SaveRegistry("MULTI", "THIRDMENU", "") as string;
                    Setting.Instance().ThirdMenuImage = Setting.Instance().SaveRegistry("MULTI", "THIRDMENUIMAGE", "") as string;
                }
                else if (nFavoriteNum == 4)
                {
                    Setting.Instance().FourthMenu = Setting.Instance().SaveRegistry("MULTI", "FOURTHMENU", "") as string;
                    Setting.Instance().FourthMenuImage = Setting.Instance().SaveRegistry("MULTI", "FOURTHMENUIMAGE", "") as string;
                }
                nFavoriteNum++;
            }
            

            MenuSetGrid.Visibility = Visibility.Visible;
            MenuConformGrid.Visibility = Visibility.Collapsed;
            TopText.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Leaves edit mode without saving: tiles that carry "_G.png" get their normal image back
        /// and lose their favorite flag and slot, then the last confirmed set is marked again and
        /// the main window's menu is rebuilt from it.
        /// </summary>
        private void MenuSetConform_Cancel(object sender, RoutedEventArgs e)
        {
            List<BesidesViewModel> temp = new List<BesidesViewModel>();
            temp = _favorites.ToList();
            _favorites.Clear();

            temp.ForEach(favorite =>
            {
                // Only tiles still in edit mode are put back here, with their flag and slot
                // cleared.
                if (favorite.ImageSource.LastIndexOf("_G.png") > 0)
                {
                    favorite.ImageSource = favorite.ImageSource.Substring(0, favorite.ImageSource.LastIndexOf("_G.png")) + ".png";
                    favorite.IsFavorite = false;
                    favorite.FavoriteNum = 0;

                    _favorites.Add(favorite);
                }
            });

            // If no tile carried "_G.png", the panel was not in edit mode and every tile is put
            // back unchanged.
            if (_favorites.Count == 0)
            {
                temp.ForEach(favorite =>
                {
                    _favorites.Add(favorite);
                });
            }

            // The quick menu is emptied before being refilled from the confirmed set, so picks
            // made in this session do not remain in it.
            _parent.ClearMenu();

            int favoriteNum = 1;
            _addedFavoritesList.Clear();
            // _tempFavoritesList is kept in slot order, and the numbers are then reassigned
            // without gaps, e.g. 1, 3, 4 become 1, 2, 3.
            _tempFavoritesList.OrderBy(item => item.FavoriteNum).ToList().ForEach(addFavorite =>
            {
                // Confirmed favorites get their flag back, their slots renumbered and a fresh menu
                // entry, and they again become the pick list.
                addFavorite.IsFavorite = true;
                addFavorite.FavoriteNum = favoriteNum++;
                _parent.SetAddMenu(addFavorite.Page, addFavorite.ImageSource, true);
                _addedFavoritesList.Add(addFavorite);
            });

            MenuSetGrid.Visibility = Visibility.Visible;
            MenuConformGrid.Visibility = Visibility.Collapsed;
            TopText.Visibility = Visibility.Hidden;
        }
        #endregion

    }
}

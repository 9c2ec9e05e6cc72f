/*
 * Lets the user reorder, enable, delete and download emoticon categories, and writes the result to
 * a per-user category file. The window's model supplies the installed list (EmoticonCategorys) and
 * the download list (DownloadCategorys), and this code moves view models between the two. A
 * download click shows the row's progress grid and hands the type to the model. SetProgressGrid
 * then sizes the progress bars, and EmoticonDownloadProgress advances them once per file until the
 * category moves to the installed list. Each change to either list ends in UpdateCategoryRegistry,
 * which rebuilds the shared UseEmoticonCategory list and rewrites the file.
 */
namespace Messenger.Views
{
	using Messenger.Commons.Utils;
    using Messenger.Models;
    using Messenger.Resources.Control;
    using Messenger.ViewModels;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Media;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Interactivity;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;
    using System.Windows.Media.Imaging;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// 이모티콘 설정 Window
    /// </summary>
    public partial class EmoticonSettingWindow : Window
    {
        /// <summary>
        /// Raised from Window_Closing, so subscribers hear of every close, whether from a button,
        /// Escape or the system.
        /// </summary>
        public event EventHandler CloseEvent;

        /// <summary>
        /// 이모티콘 설정 Window Model
        /// </summary>
        private EmoticonSettingWindowModel _emoticonSettingWindowModel;
        /// <summary>
        /// 이모티콘 Progress를 저장할 Dictionary
        /// </summary>
        private Dictionary<string, CircularProgressBar> _progressDic;
        /// <summary>
        /// 이모티콘 Progress가 들어있는 Grid를 저장할 Dictionary
        /// </summary>
        private Dictionary<string, Grid> _progressGridDic;
        /// <summary>
        /// 메인 윈도우 저장 변수
        /// </summary>
        private MainWindow _mainWindow;
        /// <summary>
        /// 채팅창 저장 변수
        /// </summary>
        private ChatWindow _chatWindow;
        /// <summary>
        /// 체크된 카테고리 목록 저장 변수
        /// </summary>
        private List<EmoticonCategoryViewModel> _checkList;
        /// <summary>
        /// 이모티콘 상세정보창 저장 변수
        /// </summary>
        private EmoticonDetailsWindow _emoticonDetailsWindow;

        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="mainWindow">메인 윈도우 저장 변수</param>
        /// <param name="chatWindow">채팅창 저장 변수</param>
        public EmoticonSettingWindow(MainWindow mainWindow, ChatWindow chatWindow = null)
        {
            // Controls must exist before the model is built, because the model receives this
            // window.
            InitializeComponent();
            this._mainWindow = mainWindow;
            this._chatWindow = chatWindow;
            this._emoticonSettingWindowModel = new EmoticonSettingWindowModel(this);
            // Both dictionaries are keyed by category type, so there is at most one progress bar
            // and one progress grid per category being downloaded.
            this._progressDic = new Dictionary<string, CircularProgressBar>();
            this._progressGridDic = new Dictionary<string, Grid>();
            // Filled and emptied by the checkbox handlers and consumed by
            // DeleteCategory_MouseLeftButtonUp.
            this._checkList = new List<EmoticonCategoryViewModel>();

            // 바인딩 연결.
            this.DataContext = this._emoticonSettingWindowModel;
        }

        /// <summary>
        /// Close button - Click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCloseBtn_Click(object sender, RoutedEventArgs e)
        {
            // Closes without calling UpdateCategoryRegistry, so reordering done in this session is
            // not written unless another action already saved it.
            this.CloseEmoticonSettingWindow();
        }

        /// <summary>
        /// Conform button - Click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnConformBtn_Click(object sender, RoutedEventArgs e)
        {
            // Saves the current order and use flags first, so the file is up to date before the
            // close clears the new-category markers.
            this.UpdateCategoryRegistry();
            this.CloseEmoticonSettingWindow();
        }

        /// <summary>
        /// Close window method
        /// </summary>
        private void CloseEmoticonSettingWindow()
        {
            // New-category markers are cleared in this window's model and in the main window's
            // model together, so both views stop showing them.
            if (EmoticonList.Instance().NewCategoryList.Count > 0)
            {
                this._emoticonSettingWindowModel.NewEmoticonClear();
                this._mainWindow.MainWindowModel.NewEmoticonClear();
            }

            // When the window was opened from a chat window, focus goes back to its message box.
            if (this._chatWindow != null)
            {
                this._chatWindow.SendRichTextBox.Focus();
            }
            this.Close();
        }

        /// <summary>
        /// 카테고리 순서와 use값 파일에 반영하는 메서드
        /// </summary>
        private void UpdateCategoryRegistry()
        {
            // Builds a comma-separated order from the installed list in its current order. For
            // example, types "0","5","2" give ",5,2" here, and the leading comma is trimmed below
            // to "5,2".
            string category_order = "";
            List<string> checkList = new List<string>();

            foreach (EmoticonCategoryViewModel item in this._emoticonSettingWindowModel.EmoticonCategorys)
            {
                // Type "0" is kept out of the order and the checked set. It is added to
                // UseEmoticonCategory separately just below.
                if (!item.Type.Equals("0"))
                {
                    checkList.Add(item.Type);
                    category_order += "," + item.Type;
                }
            }
            if (category_order.Length > 0)
            {
                category_order = category_order.Remove(0, 1);
            }

            // UseEmoticonCategory 새로 초기화
            EmoticonList.Instance().UseEmoticonCategory.Clear();
            EmoticonList.Instance().UseEmoticonCategory.Add("0");  // 최근은 항상 use가 true

            // 파일 위치
            string path = System.IO.Path.Combine(Environment.GetFolderPath(
                Environment.SpecialFolder.LocalApplicationData), string.Format("Zenvoza/Messenger/{0}/", Auth.Instance().UserSeq));
            string filePath = System.IO.Path.Combine(path, string.Format("category.data"));

            // Every step from here on runs only when the file already exists. Otherwise
            // UseEmoticonCategory is left holding only "0".
            if (File.Exists(filePath))
            {
                // 파일 가지고 옴.
                string list = File.ReadAllText(filePath);
                JObject jObject = JObject.Parse(list);

                // The recent list is read as a comma-separated string of item codes and is edited
                // as text below.
                string recent = jObject["recent"].ToString();

                // 파일에서 result 부분만 가지고 옴.
                JToken temp = jObject["result"];
                
                // result부분을 for문으로 돌면서 type값이 사용 목록에 있는지 확인해 use 값을 넣는다.
                foreach (JObject child in temp.Children())
                {
                    // A category listed in the file counts as in use exactly when its type is in
                    // the installed list built above. All others are marked unused.
                    if (checkList.Any(type => type.Equals(child["type"].ToString())))
                    {
                        // The "use" key is added when absent and overwritten when present, so
                        // every entry ends up with one.
                        if (child["use"] == null)
                        {
                            child.Add("use", "true");
                        }
                        else
                        {
                            child["use"] = "true";
                        }

                        // UseEmoticonCategory에 Category type값을 추가하고 item에 값도 true Setting
                        EmoticonList.Instance().UseEmoticonCategory.Add(child["type"].ToString());
                        // The in-memory category item is flagged as used as well, so memory and
                        // the file agree.
                        EmoticonCategoryItem item = null;
                        EmoticonList.Instance().EmoticonCategoryDic.TryGetValue(child["type"].ToString(), out item);
                        item.Use = true;
                    }
                    else
                    {
                        if (child["use"] == null)
                        {
                            child.Add("use", "false");
                        }
                        else
                        {
                            child["use"] = "false";
                        }

                        // Recent에 체크 해제한 index 값이 있으면 Recent에서 제거.
                        List<EmoticonItem> itemList = null;
                        // For a category marked unused, each of its item codes is stripped from
                        // the recent string, so recent never shows emoticons from a disabled pack.
                        EmoticonList.Instance().EmoticonItemDic.TryGetValue(child["type"].ToString(), out itemList);
                        if (itemList != null)
                        {
                            itemList.ForEach(item =>
                            {
                                if (recent.Contains(item.Code))
                                {
                                    int start = recent.IndexOf(item.Code);
                                    int end = recent.IndexOf(',', start);

                                    // Three cases. The code is the whole string. The code has a
                                    // comma after it: with "A,B,C" and code B, start is 2 and end
                                    // is 3, so "B," is removed and "A,C" remains. The code is the
                                    // last entry, handled in the final branch.
                                    if (recent.Equals(item.Code))
                                    {
                                        recent = "";
                                    }
                                    else if(end != -1)
                                    {
                                        recent = recent.Remove(start, end - start + 1);
                                    }
                                    else
                                    {
                                        // For the last entry, removal starts one character before
                                        // the code so that the comma in front of it is removed
                                        // too.
                                        recent = recent.Remove(start-1, 5);
                                    }
                                }
                            });
                        }
                    }
                }

                
                // 변경된 카테고리 순서 category_order에 넣는다.
                if (jObject["category_order"] != null)
                {
                    // Overwrites the key or adds it, so the file always stores the order just
                    // built.
                    jObject["category_order"] = category_order;
                }
                else
                {
                    jObject.Add("category_order", category_order);
                }

                // Recent값 Setting
                if (jObject["recent"] != null)
                {
                    jObject["recent"] = recent;
                    // The in-memory recent value is updated only in this branch, where the file
                    // already had a recent key.
                    EmoticonList.Instance().RecentEmtoicon = recent;
                }
                else
                {
                    jObject.Add("recent", recent);
                }

                // The modified JSON tree is serialized back and written over the whole file.
                list = jObject.ToString();

                // 디렉토리가 없을경우 만들어준다.
                DirectoryInfo fileDir = new DirectoryInfo(path);
                if (!fileDir.Exists)
                {
                    fileDir.Create();
                }

                // 저장
                File.WriteAllText(filePath, list);
            }
        }

        /// <summary>
        /// Escape closes the window the same way as the close button. Marking the key handled stops
        /// it from travelling further.
        /// </summary>
        private void OnKeyHandle(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.CloseEmoticonSettingWindow();
                e.Handled = true;
            }
        }

        /// <summary>
        /// 카테고리 삭제 메서드
        /// </summary>
        private void DeleteCategory_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Each checked category leaves the installed list and is added back to the download
            // list. Its items are deleted only when its type is outside the exempt set.
            foreach (EmoticonCategoryViewModel item in _checkList)
            {
                // Types 1, 2, 3, 10 and 13 keep their items on delete. Every checked pack still moves
                // to the download list.
                if (!item.Type.Equals("1") && !item.Type.Equals("2") && !item.Type.Equals("3") && !item.Type.Equals("10") && !item.Type.Equals("13"))
                {
                    EmoticonList.Instance().DeleteEmoticonItem(item.Type);
                }
                this._emoticonSettingWindowModel.DownloadCategorys.Add(item);
                this._emoticonSettingWindowModel.EmoticonCategorys.Remove(item);
            }
            // The checked set is emptied because its view models have left the installed list.
            this._checkList.Clear();
            // Saves at once, so the deleted categories are marked unused and their codes are
            // removed from recent.
            this.UpdateCategoryRegistry();
        }

        /// <summary>
        /// 이모티콘 다운로드의 Progress의 Percentage를 이모티콘 압축 파일 개수만큼 설정.
        /// </summary>
        /// <param name="type"></param>
        public void SetProgressGrid(string type)
        {
            // Has an effect only after CategoryItemDown_Click has registered this type's progress
            // grid. Otherwise nothing changes.
            List<EmoticonItem> itemList = null;
            EmoticonList.Instance().EmoticonItemDic.TryGetValue(type, out itemList);

            Grid tempGrid = null;
            this._progressGridDic.TryGetValue(type, out tempGrid);
            if (tempGrid != null)
            {
                foreach (CircularProgressBar item in tempGrid.Children)
                {
                    if (item.Tag.Equals("BackProgress"))
                    {
                        // The back bar is drawn full at the item count. Only the front bar's
                        // BackPercentage is set to the count.
                        item.Percentage = itemList.Count;
                        item.BackPercentage = itemList.Count;
                    }
                    else if (item.Tag.Equals("FrontProgress"))
                    {
                        item.BackPercentage = itemList.Count;
                        // The front bar is registered for EmoticonDownloadProgress, which advances
                        // it. A repeated call keeps the first registration.
                        if (!this._progressDic.ContainsKey(type))
                        {
                            this._progressDic.Add(type, item);    
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// 이모티콘 다운로드 버튼 Click 이벤트
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CategoryItemDown_Click(object sender, RoutedEventArgs e)
        {
            ImageButton tempButton = sender as ImageButton;
            EmoticonCategoryViewModel tempItem = tempButton.DataContext as EmoticonCategoryViewModel;
            
            // Types 1, 2, 3, 10 and 13 are not downloaded. They go straight back into the
            // installed list, as the else branch does.
            if(!tempItem.Type.Equals ("1") && !tempItem.Type.Equals ("2") && !tempItem.Type.Equals ("3") && !tempItem.Type.Equals ("10") && !tempItem.Type.Equals ("13"))
            {
                // The download button is swapped for the row's sibling grid named
                // "DownloadProgress". The first such grid found is shown and remembered for
                // SetProgressGrid.
                tempButton.Visibility = System.Windows.Visibility.Collapsed;
            
                Grid tempGrid = tempButton.Parent as Grid;
                foreach (Object obj in tempGrid.Children)
                {
                    if (obj is Grid)
                    {
                        Grid tempObj = obj as Grid;
                        if (tempObj.Name.Equals("DownloadProgress"))
                        {
                            tempObj.Visibility = System.Windows.Visibility.Visible;
                            if (!this._progressGridDic.ContainsKey(tempItem.Type))
                            {
                                this._progressGridDic.Add(tempItem.Type, tempObj);
                            }
                            break;  
                        }
                    }
                }
            
                this._emoticonSettingWindowModel.GetItemList(tempItem.Type);
            
            }
            else
            {
                // Insert at index 0 puts the restored category at the top of the installed order
                // that UpdateCategoryRegistry saves next.
                this._emoticonSettingWindowModel.EmoticonCategorys.Insert(0, tempItem);
                this._emoticonSettingWindowModel.DownloadCategorys.Remove(tempItem);
                this._emoticonSettingWindowModel.EmoticonDownloadList.Remove(tempItem.Type);
                this.UpdateCategoryRegistry();
                this.CheckDownloadEmpty();
            }
        }

        /// <summary>
        /// 이모티콘 Progress진행 상황을 표시하는 메서드
        /// </summary>
        /// <param name="type">이모티콘 카테고리 타입</param>
        /// <param name="count">이모티콘 Progress를 채워줌.</param>
        public void EmoticonDownloadProgress(string type, int count)
        {
            // The work is queued on the UI thread through the dispatcher, because it changes
            // controls and the lists the window binds to.
            DispatcherHelper.CheckBeginInvokeOnUI(new System.Action(() =>
            {
                CircularProgressBar progress = null;
                this._progressDic.TryGetValue(type, out progress);
                if (progress != null)
                {
                    // Each call counts one file. count is the total. With 24 files, the 24th call
                    // makes Percentage 24, which matches count and finishes the download.
                    progress.Percentage += 1;
                    if (count == progress.Percentage)
                    {
                        // Both bars are reset to zero, and the category is then moved from the
                        // download list to the top of the installed list.
                        progress.Percentage = 0;
                        progress.BackPercentage = 0;
                        foreach (EmoticonCategoryViewModel item in this._emoticonSettingWindowModel.DownloadCategorys)
                        {
                            if (item.Type.Equals(type))
                            {
                                this._emoticonSettingWindowModel.EmoticonCategorys.Insert(0, item);
                                this._emoticonSettingWindowModel.DownloadCategorys.Remove(item);
                                this._emoticonSettingWindowModel.EmoticonDownloadList.Remove(type);
                                break;
                            }
                        }
            
                        // Removing both entries lets a later download of the same type register a
                        // fresh grid and bar.
                        this._progressDic.Remove(type);
                        this._progressGridDic.Remove(type);
                        this.UpdateCategoryRegistry();
                        this.CheckDownloadEmpty();
                    }
                }
            }), DispatcherPriority.Normal);
        }

        /// <summary>
        /// CategoryList의 Item 마우스 다운이벤트
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CategoryList_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Grid grid = sender as Grid;
            // Pressing an item hides its "new" badge.
            Image img = grid.FindName("EmoticonNew") as Image;
            img.Visibility = Visibility.Collapsed; 
        }

        /// <summary>
        /// CategoryList의 Item 마우스 OnclickUp 이벤트
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CategoryList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The installed list is checked first and then the download list. The tab handlers
            // clear the other list's selection, so only the open tab's selection counts.
            object obj = this.CategoryList.SelectedItem;
            if (obj == null)
            {
                obj = this.DownloadList.SelectedItem;
            }

            if (obj is EmoticonCategoryViewModel)
            {
                EmoticonCategoryViewModel item = obj as EmoticonCategoryViewModel;

                // The detail image is loaded here only to read its pixel size, which sets the size
                // and position of the detail window.
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.UriSource = new Uri(item.UriDetails);
                bitmapImage.EndInit();
                if (bitmapImage != null)
                {
                    // One detail window is created with this window as owner and is reused
                    // afterwards, reloaded through InitDeatail.
                    if (this._emoticonDetailsWindow == null)
                    {
                        this._emoticonDetailsWindow = new EmoticonDetailsWindow(this, item);
                        this._emoticonDetailsWindow.Owner = this;
                    }
                    else
                    {
                        this._emoticonDetailsWindow.InitDeatail(item);
                    }

                    double screenWidth = System.Windows.SystemParameters.PrimaryScreenWidth;
                    // The usable width is the primary screen width, plus the working-area width of
                    // the second screen when there is one.
                    if (System.Windows.Forms.Screen.AllScreens.Count() > 1)
                    {
                        screenWidth += System.Windows.Forms.Screen.AllScreens[1].WorkingArea.Width;
                    }

                    // Tries to place the detail window to the right of this window. With Left 100,
                    // Width 400 and a 300-pixel image, the check is 100+400+5+300+60=865. If that
                    // fits, Left becomes 505. If not, the window goes to the left at 100-5-300-60.
                    double totalWidth = this.Left + this.Width + 5 + bitmapImage.PixelWidth + 60;
                    if (totalWidth > screenWidth)
                    {
                        totalWidth = this.Left - 5 - bitmapImage.PixelWidth - 60;
                    }
                    else
                    {
                        totalWidth = this.Left + this.Width + 5;
                    }

                    this._emoticonDetailsWindow.Left = totalWidth;
                    this._emoticonDetailsWindow.Top = this.Top;
                    // The height is the image height plus 94 pixels for the rest of the detail
                    // window.
                    this._emoticonDetailsWindow.Height = bitmapImage.PixelHeight + 94;
                    this._emoticonDetailsWindow.Show();
                }
            }
        }

        /// <summary>
        /// 카테고리 체크박스 체크시 이벤트
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AutoWinCheck_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = (CheckBox)sender;
            // Adds the row's view model to the checked set that delete uses.
            this._checkList.Add(checkBox.DataContext as EmoticonCategoryViewModel);
        }

        /// <summary>
        /// 카테고리 체크박스 체크 해제시 이벤트
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AutoWinCheck_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = (CheckBox)sender;
            // Removes it again when the box is unchecked, so only boxes still checked are deleted.
            this._checkList.Remove(checkBox.DataContext as EmoticonCategoryViewModel);
        }

        /// <summary>
        /// 이모티콘 설정창 이동 이벤트
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StatusBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The status bar works as the drag handle, since mouse-down there moves the window.
            this.DragMove();
        }

        /// <summary>
        /// 이모티콘 설정창 종료 이벤트
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Raised on every close, including Escape, the close button and confirm.
            this.CloseEvent(this, new EventArgs());
        }

        private void TabItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Opening the installed tab shows the delete text and clears the download list's
            // selection.
            this.DeleteText.Visibility = System.Windows.Visibility.Visible;
            this.DownloadList.SelectedItem = null;
        }

        private void TabItem_PreviewMouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            // Opening the download tab hides the delete text, clears the installed list's
            // selection and refreshes the empty-list message.
            this.DeleteText.Visibility = System.Windows.Visibility.Hidden;
            this.CategoryList.SelectedItem = null;
            this.CheckDownloadEmpty();
        }

        private void CheckDownloadEmpty()
        {
            // The empty-list message is shown only when the download list has no items. The
            // handlers that shrink the list call this afterwards.
            if (this.DownloadList.Items.Count.Equals(0))
            {
                this.downloadEmptyText.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.downloadEmptyText.Visibility = System.Windows.Visibility.Hidden;
            }
        }
    }
}

/*
 * Code-behind for the settings dialog. The constructor fills every control from the Setting,
 * AlarmSetting and Office singletons and asks ConfigurationWindowModel for server-held options.
 * SetAlarmCheck and SetMemberOption later push results back onto the UI thread. The confirm button
 * writes each control back through Setting.SaveRegistry, hands alarm, mobile and admin values to
 * the model, and updates the Windows Run key. The admin tab is built in code by AddTabItem, and
 * its two radio-button fields are read again when the settings are confirmed.
 */
using System.CodeDom.Compiler;
using Messenger.Commons;
using Messenger.Commons.Utils;
using Messenger.Models;
using Messenger.ViewModels;
using Messenger.Views;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using Messenger.Resources.Control;
using Microsoft.Win32;
using System.Windows.Markup;
using System.ComponentModel;
using Form = System.Windows.Forms;
using Messenger;

namespace Messenger.Views
{
    /// <summary>
    /// ConfigurationWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ConfigurationWindow : Window, IComponentConnector
    {
        /// <summary>
        /// Owner window; used for docking position, the organization tree, web links, language
        /// refresh and confirm boxes.
        /// </summary>
        private MainWindow _parent;
        private ConfigurationWindowModel _configurationWindowModel;
        /// <summary>
        /// Set only when AddTabItem(true) builds the admin tab; the confirm handler reads it,
        /// together with the buddy field below, when the user is an admin.
        /// </summary>
        private RadioButton _ableRadioBtn;
        private RadioButton _buddyAbleRadioBtn;
        public event EventHandler CloseEvent;

        /// <summary>
        /// The constructor positions the window, starts the model's requests and then copies the
        /// stored settings into the controls in tab order.
        /// </summary>
        public ConfigurationWindow(MainWindow parent)
        {       
            _parent = parent;
            InitializeComponent();

            // When the parent is not maximized, WindowSettings docks the dialog to the parent's
            // right using this window's Width and Height. A maximized parent leaves no room beside
            // it, so the dialog is centered on the screen instead.
            if (!_parent.WindowState.Equals(WindowState.Maximized))
            {
                WindowSettings windowSetting = new WindowSettings("Configuration", _parent, WindowSettingsDockLocation.Right, Width, Height, false);
                this.Left = windowSetting.Left;
                this.Top = windowSetting.Top;
            }
            else
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            // The model is created before any control is filled. REQGetMemberOption asks for the
            // mobile-alarm option, and its answer arrives later through SetMemberOption.
            this._configurationWindowModel = new ConfigurationWindowModel(this);
            this._configurationWindowModel.REQGetMemberOption();

            // 트리 스타일.
            if (Setting.Instance().TreeStyle.Equals("OrganizationTreeViewItem"))
            {
                this.TreeStyleShowPhoto.IsChecked = true;
            }
            else
            {
                this.TreeStyleHidePhoto.IsChecked = true;
            }
            
            // 시스템 설정.
            this.AutoWinCheck.IsChecked = Setting.Instance().AutoWin;
            this.AutoLoginCheck.IsChecked = Setting.Instance().AutoLogin;
            this.ChatSaveCheck.IsChecked = Setting.Instance().ChatSave;
            this.ChatSavePathTextBox.Text = Setting.Instance().ChatSavePath;
            this.WebHardLinkCheck.IsChecked = Setting.Instance().WebHardLink;
            this.FileSavePathTextBox.Text = Setting.Instance().FileSavePath;
            this.ChatUIComboBox.SelectedIndex = Setting.Instance().ChatUI;
            this.MinuteTextBox.Text = Setting.Instance().AutoAbsenttime;

            //기본 사무실.
            if(Office.Instance().RootGroupIdDic.Count < 2)
            {
                DefaultOfficeBorder.Visibility = Visibility.Collapsed;
            }
            else
            {
                // The loop adds each root group id in dictionary order and records the position of
                // the currently selected one. For example, with values A, B, C and B selected, the
                // index becomes 1. If none matches, the first entry stays selected.
                int nSelectIndex = 0;
                int nCheckCount = 0;
                foreach (var item in Office.Instance().RootGroupIdDic)
                {
                    this.OfficeComboBox.Items.Add(item.Value);

                    if (item.Value == Office.Instance().SelectedGroupId())
                        nSelectIndex = nCheckCount;    

                    nCheckCount++;
                }

                this.OfficeComboBox.SelectedIndex = nSelectIndex;
            }

            // 알림설정.
            this.NoticeChat.IsChecked = Setting.Instance().NoticeChat;
            // Alarm boxes start from the cached AlarmSetting values; GetAlarmSetting below asks
            // the model for current values, which SetAlarmCheck can then reapply.
            this.NoticePaper.IsChecked = AlarmSetting.Instance().BCmsg;
            this.NoticeMail.IsChecked = AlarmSetting.Instance().BMail;
            this.NoticeBbs.IsChecked = AlarmSetting.Instance().BBbs;
            this.NoticeEa.IsChecked = AlarmSetting.Instance().BEa;
            this.NoticeShare.IsChecked = AlarmSetting.Instance().BShare;
            this.NoticeGroup.IsChecked = AlarmSetting.Instance().BGroup;
            this.NoticeNews.IsChecked = AlarmSetting.Instance().BNews;
            this.NoticeInsa.IsChecked = AlarmSetting.Instance().BInsa;

            this._configurationWindowModel.GetAlarmSetting();

            this.NoticeUser.IsChecked = Setting.Instance().NoticeUser;
            this.NoticeChatViewRun.IsChecked = Setting.Instance().NoticeChatViewRun;
            this.FlashStatusBar.IsChecked = Setting.Instance().FlashStatusBar;
            this.NoticePaperViewRun.IsChecked = Setting.Instance().NoticePaperViewRun;
            this.PaperComboBox.SelectedIndex = Setting.Instance().NoticePaperViewSet;
            this.ScrollMiniteTextBox.Text = Setting.Instance().ScrollSeconds;
            this.NoticeSound.IsChecked = Setting.Instance().NoticeSound;
            this.NoticeMobileAlarm.IsChecked = Setting.Instance().NoticeMobileAlarm;

            // 기타 설정.
            if (Setting.Instance().OtherLinkBrowser == 1)
            {
                OtherLinkDefault.IsChecked = true;
            }
            else
            {
                OtherLinkExplorer.IsChecked = true;
            }

            // 언어 설정.
            this.LanguageComboBox.SelectedIndex = Setting.Instance().SelectLanguage;
        }

        /// <summary>
        /// Re-reads all eight AlarmSetting flags into their checkboxes. The update is queued to the
        /// UI dispatcher, so it can be called from a non-UI thread.
        /// </summary>
        public void SetAlarmCheck()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {

                this.NoticePaper.IsChecked = AlarmSetting.Instance().BCmsg;
                this.NoticeMail.IsChecked = AlarmSetting.Instance().BMail;
                this.NoticeBbs.IsChecked = AlarmSetting.Instance().BBbs;
                this.NoticeEa.IsChecked = AlarmSetting.Instance().BEa;
                this.NoticeShare.IsChecked = AlarmSetting.Instance().BShare;
                this.NoticeGroup.IsChecked = AlarmSetting.Instance().BGroup;
                this.NoticeNews.IsChecked = AlarmSetting.Instance().BNews;
                this.NoticeInsa.IsChecked = AlarmSetting.Instance().BInsa;
            }, DispatcherPriority.Normal);            
        }

        /// <summary>
        /// Applies the mobile-alarm flag to both the checkbox and Setting on the UI thread. Keeping
        /// Setting in step matters because the confirm handler only sends a change request when the
        /// checkbox differs from Setting.
        /// </summary>
        public void SetMemberOption(bool receive)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                this.NoticeMobileAlarm.IsChecked = receive;
                Setting.Instance().NoticeMobileAlarm = receive;
            }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Only the exact string "0" gives false; every other string, empty included, gives true.
        /// </summary>
        private bool StringToBool(string data)
        {
            if (data == "0")
            {
                return false;
            }

            return true;
        }

        #region ************ Click EventHandler

        private void OnCloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void StatusBar_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// Saves every tab in a fixed order. Each SaveRegistry call is given a section, a key and a
        /// value, and its result is cast back to the type passed in before it is stored on Setting.
        /// The checkbox .Value reads assume no checkbox is in the indeterminate state.
        /// </summary>
        private void OnConformBtn_Click(object sender, RoutedEventArgs e)
        {
            Setting.Instance().TreeStyle = (string)Setting.Instance().SaveRegistry("GENERAL", "TREESTYLE", this.ChatSavePathTextBox.Text);
            if (this.TreeStyleShowPhoto.IsChecked.Value)
            {
                Setting.Instance().TreeStyle = Setting.Instance().SaveRegistry("GENERAL", "TREESTYLE", "OrganizationTreeViewItem").ToString();
            }
            else
            {
                Setting.Instance().TreeStyle = Setting.Instance().SaveRegistry("GENERAL", "TREESTYLE", "OrganizationTreeViewItemHide").ToString();
            }

            // Pushes the new style into the live organization tree so it takes effect without
            // reopening.
            this._parent.OrganizationView.OrganizationTreeViewModel.TreeStyle = Setting.Instance().TreeStyle;

            Setting.Instance().AutoWin = (Boolean)Setting.Instance().SaveRegistry("GENERAL", "AUTORUN", this.AutoWinCheck.IsChecked.Value);
            Setting.Instance().AutoLogin = (Boolean)Setting.Instance().SaveRegistry("GENERAL", "AUTOLOGIN", this.AutoLoginCheck.IsChecked.Value);
            Setting.Instance().ChatSave = (Boolean)Setting.Instance().SaveRegistry("GENERAL", "AUTOMSGCHATSAVE", this.ChatSaveCheck.IsChecked.Value);
            Setting.Instance().ChatSavePath = (string)Setting.Instance().SaveRegistry("GENERAL", "CHATSAVEFOLDER", this.ChatSavePathTextBox.Text);
            Setting.Instance().WebHardLink = (Boolean)Setting.Instance().SaveRegistry("GENERAL", "WEBHARDWEB", this.WebHardLinkCheck.IsChecked.Value);
            Setting.Instance().FileSavePath = (string)Setting.Instance().SaveRegistry("GENERAL", "SAVEFOLDER", this.FileSavePathTextBox.Text);
            Setting.Instance().ChatUI = (Int32)Setting.Instance().SaveRegistry("GENERAL", "CHATTINGMODE", this.ChatUIComboBox.SelectedIndex);

            int absentMinutes;
            // Only 11 to 60 minutes is kept as typed; text that fails to parse, or a value of 10
            // or less or above 60, is stored as "10". For example, "5" is saved as "10" and "45"
            // as "45".
            if (!Int32.TryParse(this.MinuteTextBox.Text, out absentMinutes) || absentMinutes <= 10 || absentMinutes > 60)
                Setting.Instance().AutoAbsenttime = (string)Setting.Instance().SaveRegistry("GENERAL", "AUTOABSENTTIME", "10");
            else
                Setting.Instance().AutoAbsenttime = (string)Setting.Instance().SaveRegistry("GENERAL", "AUTOABSENTTIME", this.MinuteTextBox.Text);

            Setting.Instance().NoticeChat = (Boolean)Setting.Instance().SaveRegistry("ALERT", "CHATNOTI", this.NoticeChat.IsChecked.Value);
            // The eight notice flags go to the model as one call rather than through SaveRegistry.
            this._configurationWindowModel.SetAlarmSetting(this.NoticePaper.IsChecked.Value, this.NoticeMail.IsChecked.Value, this.NoticeBbs.IsChecked.Value, this.NoticeEa.IsChecked.Value, this.NoticeShare.IsChecked.Value, this.NoticeGroup.IsChecked.Value, this.NoticeNews.IsChecked.Value, this.NoticeInsa.IsChecked.Value);

            Setting.Instance().NoticeUser = (Boolean)Setting.Instance().SaveRegistry("ALERT", "LOGINNOTI", this.NoticeUser.IsChecked.Value);
            Setting.Instance().NoticeChatViewRun = (Boolean)Setting.Instance().SaveRegistry("ALERT", "QUICKSHOW", this.NoticeChatViewRun.IsChecked.Value);
            Setting.Instance().NoticePaperViewRun = (Boolean)Setting.Instance().SaveRegistry("ALERT", "MSGRECVRUN", this.NoticePaperViewRun.IsChecked.Value); ;
            Setting.Instance().NoticePaperViewSet = (Int32)Setting.Instance().SaveRegistry("ALERT", "MSGQUICKSHOW", this.PaperComboBox.SelectedIndex);
            Setting.Instance().FlashStatusBar = (Boolean)Setting.Instance().SaveRegistry("ALERT", "FLASHSTATUSBAR", this.FlashStatusBar.IsChecked.Value);

            int scrollSeconds;
            // Text that fails to parse, or a value above 60, is stored as "3". Any parsed value of
            // 60 or less is saved exactly as typed, so "20" stays "20" and "90" becomes "3".
            if (!Int32.TryParse(this.ScrollMiniteTextBox.Text, out scrollSeconds) || scrollSeconds > 60)
                Setting.Instance().ScrollSeconds = (string)Setting.Instance().SaveRegistry("ALERT", "POPUPTIME", "3");
            else
                Setting.Instance().ScrollSeconds = (string)Setting.Instance().SaveRegistry("ALERT", "POPUPTIME", this.ScrollMiniteTextBox.Text);
        
            Setting.Instance().NoticeSound = (Boolean)Setting.Instance().SaveRegistry("ALERT", "SOUNDNOTI", this.NoticeSound.IsChecked.Value);

            // The mobile option is written and sent to the server only when it differs from the
            // current Setting value, so an unchanged box costs no request.
            if (Setting.Instance().NoticeMobileAlarm != this.NoticeMobileAlarm.IsChecked.Value)
            {
                Setting.Instance().NoticeMobileAlarm = (Boolean)Setting.Instance().SaveRegistry("ALERT", "MobileAppReceive", this.NoticeMobileAlarm.IsChecked.Value);
                this._configurationWindowModel.REQMobileAppReceive(this.NoticeMobileAlarm.IsChecked.Value);
            }

            if (OtherLinkDefault.IsChecked.Value)
            {
                Setting.Instance().OtherLinkBrowser = (Int32)Setting.Instance().SaveRegistry("MULTI", "BROWSERDEFAULT", 1);
            }
            else
            {
                Setting.Instance().OtherLinkBrowser = (Int32)Setting.Instance().SaveRegistry("MULTI", "BROWSERDEFAULT", 0);
            }

            // Must come after AUTORUN is saved above, because it reads the new Setting.AutoWin to
            // decide whether to add or remove the startup entry.
            SetConfiurationFunc();

            // A change of default office is not saved at once. It is saved only when the user
            // accepts the confirm box, and CheckTimeBreakLogout on the parent is then called.
            // Declining does nothing.
            if (OfficeComboBox.SelectedItem != null && !OfficeComboBox.SelectionBoxItem.ToString().Equals(Office.Instance().SelectedGroupId()))
            {
                ConfirmBoxWindow.Show(this, this.FindResource("STR_TITLE_ALARM").ToString(), this.FindResource("STR_DEFAULTGROUPCHANGE_MSG").ToString(), delegate(object click, RoutedEventArgs arg)
                {
                    Setting.Instance().DefaultGroup = (string)Setting.Instance().SaveRegistry("GENERAL", "DEFAULTGROUP", this.OfficeComboBox.SelectionBoxItem.ToString());
                    _parent.CheckTimeBreakLogout();
                },
                delegate(object click, RoutedEventArgs arg)
                {

                }, true);
            }

            // A new language is saved, applied app-wide via App.languageChange, and then the
            // parent refreshes its own text. An unchanged index skips all three.
            if (LanguageComboBox.SelectedItem != null && this.LanguageComboBox.SelectedIndex != Setting.Instance().SelectLanguage)
            {
                Setting.Instance().SelectLanguage = (Int32)Setting.Instance().SaveRegistry("MULTI", "SELECTLANGUAGE", this.LanguageComboBox.SelectedIndex);
                App.languageChange(this.LanguageComboBox.SelectedIndex);
                _parent.LanguageChange();
            }
           
            // For an admin user (when Ishid is false), the admin values are sent through the model
            // and this branch does not close the window; every other user gets the window closed
            // here. The radio-button fields must already exist, so AddTabItem(true) has to have
            // run first.
            if (!Auth.Instance().Ishid && _configurationWindowModel.IsAdmin)
            {
                _configurationWindowModel.SetAdminInfo(this._ableRadioBtn.IsChecked.Value, this._buddyAbleRadioBtn.IsChecked.Value);
            }
            else
            {
                this.Close();
            }
        }

        public void CloseWindow()
        {
            this.Close();
        }

        /// <summary>
        /// Opens the current user's Run key for writing; Windows launches values listed there at
        /// logon. When AutoWin is on, the executable path is written under a fixed value name. When
        /// it is off, that value is deleted only if it exists, and the false argument stops
        /// DeleteValue from throwing when it is missing.
        /// </summary>
        public void SetConfiurationFunc()
        {
            RegistryKey winstart = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);

            if (Setting.Instance().AutoWin)
            {
                
                winstart.SetValue("MiviMex", System.Windows.Forms.Application.ExecutablePath.ToString());
            }
            else
            {
                if (winstart.GetValue("MiviMex") != null)
                {
                    winstart.DeleteValue("MiviMex", false);
                }
            }
        }

        /// <summary>
        /// A WinForms folder dialog is used; the path box changes only on OK, and nothing is saved
        /// until the confirm button.
        /// </summary>
        private void OnChatSavePathBtn_Click(object sender, RoutedEventArgs e)
        {
            Form.FolderBrowserDialog chatPathDialog = new Form.FolderBrowserDialog();
            if (chatPathDialog.ShowDialog() == Form.DialogResult.OK)
            {
                ChatSavePathTextBox.Text = chatPathDialog.SelectedPath;
            }
        }

        private void OnFileSavePathBtn_Click(object sender, RoutedEventArgs e)
        {
            Form.FolderBrowserDialog fileSavePathDialog = new Form.FolderBrowserDialog();
            if (fileSavePathDialog.ShowDialog() == Form.DialogResult.OK)
            {
                FileSavePathTextBox.Text = fileSavePathDialog.SelectedPath;
            }
        }

        private void OnDetailSetBtn_Click(object sender, RoutedEventArgs e)
        {
            // Opens the detailed alarm settings page through the parent's web-link helper.
            _parent.WebLinkOpen("myinfo_alarm", false, "");
        }

        /// <summary>
        /// Judges the key by the last character of its Key name, for example D5 becomes "D5" and
        /// gives '5', NumPad7 gives '7', while Key.A gives 'A' and is blocked. Backspace is let
        /// through explicitly. Handling the event in PreviewKeyDown stops the key before the text
        /// box receives it.
        /// </summary>
        private void MinuteTextBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            char value = e.Key.ToString()[e.Key.ToString().Length - 1];
            
            if (!Char.IsNumber(value) && Key.Back != e.Key)
            {
                e.Handled = true;
            }
        }

        #endregion

        #region ************ Key EventHandler
        /// <summary>
        /// Escape closes the dialog without saving, the same as the close button.
        /// </summary>
        private void OnKeyHandle(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    this.Close();
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// Showing the paper view on receipt requires the paper notice itself. If the paper notice
        /// is off, a message is shown and the box that was just checked is cleared again.
        /// </summary>
        private void NoticePaperViewRun_Click(object sender, RoutedEventArgs e)
        {
            if (!NoticePaper.IsChecked.Value)
            {
                ConfirmBoxWindow.Show(this, (string)this.FindResource("STR_ERROR_ALARM"), (string)this.FindResource("STR_CONFIGURATION_ALARM"), true, false);
                NoticePaperViewRun.IsChecked = false;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Any click on the paper notice clears the view-on-receive option, whether the click
        /// turned the notice on or off, so the pair cannot be left inconsistent.
        /// </summary>
        private void NoticePaper_Click(object sender, RoutedEventArgs e)
        {
            if (NoticePaperViewRun.IsChecked.Value)
            {
                NoticePaperViewRun.IsChecked = false;
                e.Handled = true;
            }
        }        

        /// <summary>
        /// Raises CloseEvent on every close path: the close button, Escape, the confirm handler and
        /// CloseWindow all end up here.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            CloseEvent(this, new EventArgs());
        }

        #endregion

        /// <summary>
        /// 관리자 권한이 있을 경우 탭 추가.
        /// </summary>
        public void AddTabItem(bool bAdmin)
        {
            if (bAdmin)
            {
                TabItem item = new TabItem();

                item.Header = this.FindResource("STR_SETTING_ADMIN");

                Grid adminGrid = new Grid();
                adminGrid.Background = new SolidColorBrush(Colors.White);

                StackPanel panelView = new StackPanel();
                adminGrid.Children.Add(panelView);

                Border guideBorder = new Border();
                guideBorder.BorderBrush = new SolidColorBrush(Color.FromRgb(237, 237, 237));
                guideBorder.BorderThickness = new Thickness(0, 0, 0, 1);
                panelView.Children.Add(guideBorder);

                StackPanel guidePanel = new StackPanel();
                guidePanel.Orientation = Orientation.Horizontal;
                guideBorder.Child = guidePanel;

                Image guideImage = new Image();
                guideImage.Source = new BitmapImage(new Uri(this.FindResource("STR_SETTING_ADMIN_GUIDE_IMAGE").ToString(), UriKind.RelativeOrAbsolute));
                guideImage.Height = 17;
                guideImage.Width = 17;
                guideImage.Margin = new Thickness(25, 0, 0, 0);
                guidePanel.Children.Add(guideImage);

                TextBlock guideText = new TextBlock();
                guideText.Text = this.FindResource("STR_SETTING_ADMIN_GUIDE").ToString();
                guideText.Margin = new Thickness(8, 25, 0, 25);
                guideText.TextWrapping = TextWrapping.Wrap;
                guidePanel.Children.Add(guideText);
                
                Border captureBorder = new Border();
                captureBorder.BorderBrush = new SolidColorBrush(Color.FromRgb(237, 237, 237));
                captureBorder.BorderThickness = new Thickness(0, 0, 0, 1);
                panelView.Children.Add(captureBorder);

                Grid capturGrid = new Grid();
                ColumnDefinition leftColumn = new ColumnDefinition();
                leftColumn.Width = new GridLength(120, GridUnitType.Pixel);
                capturGrid.ColumnDefinitions.Add(leftColumn);
                ColumnDefinition rightColumn = new ColumnDefinition();
                rightColumn.Width = new GridLength(1, GridUnitType.Star);
                capturGrid.ColumnDefinitions.Add(rightColumn);

                captureBorder.Child = capturGrid;

                TextBlock captureLeftText = new TextBlock();
                captureLeftText.Text = this.FindResource("STR_SETTING_CAPTURE_LEFT").ToString();
                captureLeftText.Margin = new Thickness(25, 20, 0, 0);
                capturGrid.Children.Add(captureLeftText);
                Grid.SetColumn(captureLeftText, 0);

                StackPanel captureRightPanel = new StackPanel();
                captureRightPanel.Orientation = Orientation.Vertical;
                capturGrid.Children.Add(captureRightPanel);
                Grid.SetColumn(captureRightPanel, 1);

                TextBlock captureRightMsgText = new TextBlock();
                captureRightMsgText.Text = this.FindResource("STR_SETTING_CAPTURE_MESSAGE").ToString();
                captureRightMsgText.Margin = new Thickness(0, 20, 15, 0);
                captureRightMsgText.TextWrapping = TextWrapping.Wrap;
                captureRightPanel.Children.Add(captureRightMsgText);

                // The two capture radio buttons share this WrapPanel and have no GroupName, so WPF
                // groups them by their parent and checking one unchecks the other; the buddy pair
                // below works the same way.
                WrapPanel radioBtnPanel = new WrapPanel();
                captureRightPanel.Children.Add(radioBtnPanel);

                _ableRadioBtn = new RadioButton();
                _ableRadioBtn.Content = this.FindResource("STR_SETTING_CAPTURE_ABLE");
                _ableRadioBtn.Style = this.FindResource("styleCustomRadioButton") as Style;
                _ableRadioBtn.Margin = new Thickness(0, 15, 0, 20);
                _ableRadioBtn.Foreground = new SolidColorBrush(Color.FromRgb(148, 148, 148));
                radioBtnPanel.Children.Add(_ableRadioBtn);

                // Only the "able" buttons are kept in fields. The disable buttons stay local,
                // because the confirm handler reads just the able state and a false value implies
                // disable.
                RadioButton _disableRadioBtn = new RadioButton();
                _disableRadioBtn.Content = this.FindResource("STR_SETTING_CAPTURE_DISABLE");
                _disableRadioBtn.Style = this.FindResource("styleCustomRadioButton") as Style;
                _disableRadioBtn.Margin = new Thickness(20, 15, 0, 20);
                _disableRadioBtn.Foreground = new SolidColorBrush(Color.FromRgb(148, 148, 148));
                radioBtnPanel.Children.Add(_disableRadioBtn);

                Border buddyBorder = new Border();
                buddyBorder.BorderBrush = new SolidColorBrush(Color.FromRgb(237, 237, 237));
                buddyBorder.BorderThickness = new Thickness(0, 0, 0, 1);
                panelView.Children.Add(buddyBorder);

                Grid buddyGrid = new Grid();
                ColumnDefinition buddyLeftColumn = new ColumnDefinition();
                buddyLeftColumn.Width = new GridLength(120, GridUnitType.Pixel);
                buddyGrid.ColumnDefinitions.Add(buddyLeftColumn);
                ColumnDefinition buddyRightColumn = new ColumnDefinition();
                buddyRightColumn.Width = new GridLength(1, GridUnitType.Star);
                buddyGrid.ColumnDefinitions.Add(buddyRightColumn);

                buddyBorder.Child = buddyGrid;

                TextBlock buddyLeftText = new TextBlock();
                buddyLeftText.Text = this.FindResource("STR_SETTING_BUDDY_LEFT").ToString();
                buddyLeftText.Margin = new Thickness(25, 20, 0, 0);
                buddyLeftText.TextWrapping = TextWrapping.Wrap;
                buddyGrid.Children.Add(buddyLeftText);
                Grid.SetColumn(buddyLeftText, 0);

                StackPanel buddyRightPanel = new StackPanel();
                buddyRightPanel.Orientation = Orientation.Vertical;
                buddyGrid.Children.Add(buddyRightPanel);
                Grid.SetColumn(buddyRightPanel, 1);

                TextBlock buddyRightMsgText = new TextBlock();
                buddyRightMsgText.Text = this.FindResource("STR_SETTING_BUDDY_MESSAGE").ToString();
                buddyRightMsgText.Margin = new Thickness(0, 20, 15, 0);
                buddyRightMsgText.TextWrapping = TextWrapping.Wrap;
                buddyRightPanel.Children.Add(buddyRightMsgText);

                WrapPanel buddyRaidoBtnPanel = new WrapPanel();
                buddyRightPanel.Children.Add(buddyRaidoBtnPanel);

                _buddyAbleRadioBtn = new RadioButton();
                _buddyAbleRadioBtn.Content = this.FindResource("STR_SETTING_BUDDY_ABLE");
                _buddyAbleRadioBtn.Style = this.FindResource("styleCustomRadioButton") as Style;
                _buddyAbleRadioBtn.Margin = new Thickness(0, 15, 0, 20);
                _buddyAbleRadioBtn.Foreground = new SolidColorBrush(Color.FromRgb(148, 148, 148));
                buddyRaidoBtnPanel.Children.Add(_buddyAbleRadioBtn);

                RadioButton _buddyDisableRadioBtn = new RadioButton();
                _buddyDisableRadioBtn.Content = this.FindResource("STR_SETTING_BUDDY_DISABLE");
                _buddyDisableRadioBtn.Style = this.FindResource("styleCustomRadioButton") as Style;
                _buddyDisableRadioBtn.Margin = new Thickness(20, 15, 0, 20);
                _buddyDisableRadioBtn.Foreground = new SolidColorBrush(Color.FromRgb(148, 148, 148));
                buddyRaidoBtnPanel.Children.Add(_buddyDisableRadioBtn);

                // Each pair starts from Office's current flags, so exactly one button per pair is
                // checked.
                if (Office.Instance().BuddyFlag)
                {
                    _buddyAbleRadioBtn.IsChecked = true;
                }
                else
                {
                    _buddyDisableRadioBtn.IsChecked = true;
                }

                if (Office.Instance().CaptureFlag)
                {
                    _ableRadioBtn.IsChecked = true;
                }
                else
                {
                    _disableRadioBtn.IsChecked = true;
                }
                
                item.Content = adminGrid;

                // The three existing tabs are set to 112 each before the admin tab is appended.
                this.NormalTab.Width = 112;
                this.AlarmTab.Width = 112;
                this.HighTab.Width = 112;

                this.MainTab.Items.Add(item);                
            }
        }

        /// <summary>
        /// Reports a failed admin request. A failed read (bGet true) shows the message box over
        /// this dialog, while a failed write goes through the parent's confirm box with
        /// application-level resources.
        /// </summary>
        public void AdminError(bool bGet)
        {
            if(bGet == true)
            {               
                ConfirmBoxWindow.Show(this, (string)this.FindResource("STR_TITLE_ALARM"), GlobalFunc.GetStringResource("STR_SETTING_ADMIN_GET_ERROR"), true, false);
            }
            else
            {
                _parent.CallConfirmBox(Application.Current.FindResource("STR_TITLE_ALARM").ToString(), Application.Current.FindResource("STR_SETTING_ADMIN_SET_ERROR").ToString(), true);
            }            
        }
    }
}

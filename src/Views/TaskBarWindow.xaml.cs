/*
 * Shows a small popup near the bottom-right of the primary screen for one alarm or chat event,
 * stacked above earlier popups by the slot number passed as dummy. One constructor builds it from
 * an AlarmViewModel and the other from raw fields. Both end in SettingData, which picks the title
 * and icon by type, places the window, reads the display time from the registry and may play a
 * sound. Callers attach data through SetLink, SetChatData or SetBuddyInfo, and a click routes to
 * MainWindow by type. A click or the finished storyboard frees the slot through CloseTaskBar and
 * closes the window.
 */
#region

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Messenger.Commons.Utils;
using Messenger.Models;
using System.Media;
using Messenger.Properties;
using Messenger.ViewModels;

#endregion

namespace Messenger.Views
{
    /// <summary>
    /// Interaction logic for TaskBarWindow.xaml
    /// </summary>
    public partial class TaskBarWindow
    {
        private MainWindow _mainWindow;
        /// <summary>
        /// Only the AlarmViewModel constructor sets this field, and the SettingData branches and
        /// the default click path that read it depend on that.
        /// </summary>
        private AlarmViewModel _alarmViewModel;
        private string _msgType;
        private string _linkData;
        private string _roomSeq;
        private string _msgSeq;
        private string _userSeq;
        private string _name;
        private string _groupNo;
        private string _userNo;
        private string _message;
        private string _senderName;
        /// <summary>
        /// Stack slot of this popup; it multiplies the window height for the vertical offset and is
        /// handed back to CloseTaskBar.
        /// </summary>
        private int _dummy;
        /// <summary>
        /// SettingData computes these animation values, and DataContext is set to this window so
        /// bindings can read them.
        /// </summary>
        public TimeSpan BeginTime { get; set; }
        public double BeginBy { get; set; }
        public double EndBy { get; set; }
        public double BeginFrom { get; set; }

        private void SetProfileImage(string userSeq)
        {
            // The photo grid replaces the type icon before the lookup, so for an unknown user the
            // photo area shows with no new image.
            DefaultPhoto.Visibility = Visibility.Collapsed;
            PhotoGrid.Visibility = Visibility.Visible;
            if (userSeq != null && userSeq != "")
            {
                User user = null;
                Office.Instance().UserMap.TryGetValue(userSeq, out user);
                if (user != null)
                {
                    string photo = user.PhotoUrl;
                    // A missing photo URL falls back to the STR_NOIMAGE resource, parsed as a
                    // relative or absolute URI.
                    if (photo == null || photo == "") photo = FindResource("STR_NOIMAGE").ToString();
                    UserPhoto.Source = new BitmapImage(new Uri(photo, UriKind.RelativeOrAbsolute));
                }
            }
        }
        private void SettingData(string solutionName = "", string solutionImageUrl = "", string attachType = "")
        {
            // Each branch sets the title and icon; the type comparisons are case-sensitive, so
            // "user" and "User" take different branches.
            if (_msgType.Equals("ChatAlarm"))
            {
                MainTitle.Text = _senderName;
                if(attachType.Equals("W"))
                {
                    // A W attachment uses the URL built by GlobalFunc.WebhookImageUrl, or the
                    // bundled icon when the URL is null; other chat alarms show the sender's
                    // profile photo.
                    DefaultPhoto.Source = solutionImageUrl != null ? new BitmapImage(new Uri(GlobalFunc.WebhookImageUrl(solutionImageUrl))) : FindResource("IMAGE_WEBHOOK_ICON1_L") as BitmapImage;
                }
                else
                {
                    SetProfileImage(_userSeq);
                }
            }
            else if (_msgType.Equals("mail"))
            {
                MainTitle.Text = _alarmViewModel.Header;
                DefaultPhoto.Source = FindResource("IMAGE_ALARMLIST_MAIL") as BitmapImage;
            }
            else if (_msgType.Equals("shar") || _msgType.Equals("shared"))
            {
                MainTitle.Text = _alarmViewModel.Header;
                DefaultPhoto.Source = FindResource("IMAGE_ALARMLIST_SHARMAIL") as BitmapImage;
            }
            else if (_msgType.Equals("bbs"))
            {
                MainTitle.Text = _alarmViewModel.Header;
                DefaultPhoto.Source = FindResource("IMAGE_ALARMLIST_BOARD") as BitmapImage;
            }
            else if (_msgType.Equals("insa"))
            {
                MainTitle.Text = _alarmViewModel.Header;
                DefaultPhoto.Source = FindResource("IMAGE_ALARMLIST_INSA") as BitmapImage;
            }
            else if (_msgType.Equals("cmsg"))
            {
                MainTitle.Text = _alarmViewModel.Header;
                DefaultPhoto.Source = FindResource("IMAGE_ALARMLIST_PAPER") as BitmapImage;
            }
            else if (_msgType.Equals("sign") || _msgType.Equals("ea"))
            {
                MainTitle.Text = _alarmViewModel.Header;
                DefaultPhoto.Source = FindResource("IMAGE_ALARMLIST_APPROVAL") as BitmapImage;
            }
            else if (_msgType.Equals("plan") || _msgType.Equals("schedule"))
            {
                MainTitle.Text = (string)FindResource("STR_TASKBAR_PLAN");
                DefaultPhoto.Source = FindResource("IMAGE_ALARMLIST_SCHEDULE") as BitmapImage;
            }
            else if(_msgType.Equals("noti"))
            {
                MainTitle.Text = (string)FindResource("STR_TASKBAR_ZENVOZA_NOTI");
                DefaultPhoto.Source = FindResource("IMAGE_ALARMLIST_SYSTEM") as BitmapImage;
            }
            else if (_msgType.Equals("news"))
            {
                MainTitle.Text = _alarmViewModel.Header;
                DefaultPhoto.Source = FindResource("IMAGE_ALARMLIST_NEWS") as BitmapImage;
            }
            else if (_msgType.Equals("group"))
            {
                MainTitle.Text = _alarmViewModel.Header;
                DefaultPhoto.Source = FindResource("IMAGE_ALARMLIST_GROUP") as BitmapImage;
            }
            else if (_msgType.Equals("user"))
            {
                // An empty or null solution name or image falls back to the generic user-notice
                // title or icon.
                if (solutionName == null || solutionName.Equals(""))
                {
                    MainTitle.Text = (string)FindResource("STR_TASKBAR_USER_NOTI");
                }
                else
                {
                    MainTitle.Text = solutionName;
                }

                if (solutionImageUrl == null || solutionImageUrl.Equals(""))
                {
                    DefaultPhoto.Source = FindResource("IMAGE_ALARMLIST_USER") as BitmapImage;
                }
                else
                {
                    // A solution image goes through the control's ImageUrl property rather than
                    // Source.
                    DefaultPhoto.ImageUrl = solutionImageUrl;
                }
            }
            else if (_msgType.Equals("ReceiveBuddy"))
            {
                MainTitle.Text = (string)FindResource("STR_TASKBAR_BUDDY");
                DefaultPhoto.Source = FindResource("IMAGE_ALARMLIST_FIREND") as BitmapImage;
            }
            else if (_msgType.Equals("AcceptBuddy"))
            {
                MainTitle.Text = (string)FindResource("STR_TASKBAR_BUDDY");
                DefaultPhoto.Source = FindResource("IMAGE_ALARMLIST_FIREND") as BitmapImage;
            }
            else if (_msgType.Equals("User"))
            {
                MainTitle.Text = (string)FindResource("STR_TASKBAR_USER");
                SetProfileImage(_userSeq);
            }
            else if (_msgType.Equals("NewMessage"))
            {
                MainTitle.Text = (string)FindResource("STR_TASKBAR_NOTREADCHAT");
            }
            else if (_msgType.Equals("CheckTimeBreak"))
            {
                MainTitle.Text = (string)FindResource("STR_TASKBAR_CHECKTIMEBREAK");
            }
            else
            {
                MainTitle.Text = (string)FindResource("STR_TASKBAR_OTHER");
            }

            // Taskbar thickness is the full screen height minus the work area. With a 1080 screen,
            // a 1040 work area, a 100-high window and slot 2, taskHeight is 40 and Top = 1080 - 40
            // - 200 - 10 = 830, so each slot lifts the popup by one window height; Left keeps a
            // 10-pixel margin from the right edge.
            double taskHeight = SystemParameters.PrimaryScreenHeight - SystemParameters.WorkArea.Height;
            Left = SystemParameters.PrimaryScreenWidth - this.Width - 10;
            Top = SystemParameters.PrimaryScreenHeight - taskHeight - (this.Height * _dummy) - 10;
            BeginFrom = Top - 60;
            BeginBy = (this.Height * -1) + 60;
            EndBy = this.Height + taskHeight;
            ShowInTaskbar = false;
            // ALERT/POPUPTIME holds whole seconds; a missing value converts to 0.
            BeginTime = TimeSpan.FromSeconds(Convert.ToInt32(Setting.Instance().LoadRegistry("ALERT", "POPUPTIME") as string));
            DataContext = this;

            // The sound plays for every type except User, and only when the NoticeSound setting is
            // on.
            if (_msgType != "User" && Setting.Instance().NoticeSound)
            {
                System.Media.SoundPlayer player = new System.Media.SoundPlayer(Messenger.Properties.Resources.noti);
                player.Play();
            }
        }

        public TaskBarWindow(MainWindow mainWindow, AlarmViewModel alarmViewModel, int dummy)
        {
            InitializeComponent();

            _mainWindow = mainWindow;
            _alarmViewModel = alarmViewModel;
            _msgType = alarmViewModel.Type;
            _dummy = dummy;

            // For any alarm type other than N, the tail text is appended to the message.
            if (!alarmViewModel.AlarmType.Equals("N"))
            {
                _message = alarmViewModel.Message + alarmViewModel.Tail;
            }
            else
            {
                _message = alarmViewModel.Message;
            }
            AlarmMessage.Text = _message;
            // Only the lowercase user type passes its solution name and image; the other types use
            // the empty defaults.
            if (alarmViewModel.Type.Equals("user"))
            {
                SettingData(alarmViewModel.SolutionName, alarmViewModel.SolutionImageUrl);
            }
            else
            {
                SettingData();
            }
        }

        public TaskBarWindow(MainWindow mainWindow, string msgType, int dummy, string message, string senderName = "", string userSeq = "", string attachType = "", string wSettingName = "", string wPhotoUrl = "")
        {
            InitializeComponent();

            _mainWindow = mainWindow;
            _msgType = msgType;
            _dummy = dummy;
            _message = message;
            // With a W attachment the title shows wSettingName instead of the sender's name, and
            // that name and wPhotoUrl also go to SettingData.
            if(attachType.Equals("W"))
            {
                _senderName = wSettingName;
            }
            else
            {
                _senderName = senderName;
            }
            _userSeq = userSeq;

            TextBlock textBlock = new TextBlock();
            // When the message contains an emoticon marker, a TextBlock with inline images takes
            // AlarmMessage's place in row 1 of TextGrid; otherwise plain text is shown.
            if (CheckEmoticon(textBlock, message))
            {
                AlarmMessage.Visibility = Visibility.Collapsed;
                textBlock.TextWrapping = TextWrapping.Wrap;
                textBlock.TextTrimming = TextTrimming.CharacterEllipsis;
                textBlock.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                textBlock.VerticalAlignment = VerticalAlignment.Top;
                textBlock.FontSize = 13;
                TextGrid.Children.Add(textBlock);
                System.Windows.Controls.Grid.SetRow(textBlock, 1);
            }
            else
            {
                AlarmMessage.Text = message;
            }
            SettingData(wSettingName, wPhotoUrl, attachType);
        }

        public void SetLink(string linkData)
        {
            _linkData = linkData;
        }

        #region 윈도우 Behavior
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var wih = new System.Windows.Interop.WindowInteropHelper(this);
            // -20 selects the extended window style; adding the tool-window flag keeps the popup
            // out of the taskbar and the Alt+Tab list. This is done on Loaded, when the native
            // handle exists.
            int exStyle = (int)GlobalFunc.GetWindowLong(wih.Handle, -20);
            exStyle |= 0x00000080; //WS_EX_TOOLWINDOW
            GlobalFunc.SetWindowLong(wih.Handle, -20, (IntPtr)exStyle);
        }

        #endregion

        public void SetChatData(string roomSeq, string msgSeq)
        {
            _roomSeq = roomSeq;
            _msgSeq = msgSeq;
        }

        public void SetBuddyInfo(string name, string groupNo, string userNo)
        {
            _name = name;
            _groupNo = groupNo;
            _userNo = userNo;
        }

        private void Storyboard_Completed(object sender, EventArgs e)
        {
            // Tells MainWindow this slot is free before the window closes at the end of the
            // animation.
            _mainWindow.CloseTaskBar(_dummy);
            Close();
        }

        private void OnTaskbarWinClick(object sender, MouseButtonEventArgs e)
        {
            // ChatAlarm needs SetChatData to have supplied the room; an unknown room opens
            // nothing.
            if (_msgType.Equals("ChatAlarm"))
            {
                Chat chat = ChatList.Instance().Find(_roomSeq);
                if (chat != null) chat.ShowChatRoom();
            }
            else if (_msgType.Equals("cmsg"))
            {
                string sn = "";
                // cmsg needs SetLink to have been called first. The text after the 10-character
                // ReadMsgWin marker is the id passed to CallReadPaper, or an empty string when the
                // marker is absent.
                string url = _linkData;
                int snPosition = url.IndexOf("ReadMsgWin");
                if (snPosition > -1)
                    sn = url.Remove(0, snPosition + 10);
                _mainWindow.CallReadPaper(sn,"elvivex.com", false, false);
            }
            else if (_msgType.Equals("ReceiveBuddy"))
            {
                _mainWindow.AddBuddyTaskBarClick();
            }
            else if (_msgType.Equals("User") || _msgType.Equals("AcceptBuddy"))
            {
            }
            else if (_msgType.Equals("NewMessage"))
            {
                _mainWindow.NewMessageAlarmClick();
            }
            else if (_msgType.Equals("CheckTimeBreak"))
            {
                _mainWindow.WebLinkOpen("insa_time", false, "");
            }
            else
            {
                // Any other type opens its link, marks the alarm read and confirms alarms in that
                // order, relying on SetLink and the AlarmViewModel constructor.
                _mainWindow.WebLinkOpen(_linkData);
                _mainWindow.ReadAlarm(_alarmViewModel);
                _mainWindow.ConfirmAlarm();
            }

            // Every click path ends by freeing the slot and closing the popup.
            _mainWindow.CloseTaskBar(_dummy);
            Close();
        }

        private string GetEmoticonCode(string message)
        {
            // Takes the code between the first #EMOJI and the next semicolon: "hi#EMOJI123;x"
            // becomes "#EMOJI123;x", then "#EMOJI123", then "123" once the six marker characters
            // are dropped.
            string result = message.Substring(message.IndexOf("#EMOJI"));
            return result.Remove(result.IndexOf(';')).Remove(0, 6);
        }

        private Image CreateEmoticon(string message, string type, string code)
        {
            Image image = new Image();

            // Types 1 and 2 load a bundled 14-pixel image named by the code; any other type shows
            // the generic sticker image.
            if (type.Equals("1") || type.Equals("2")) //기본,고급
            {
                image.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/DefaultEmoticon/emoji_25/" + code + ".png"));
                image.Height = 14;
                image.Width = 14;
            }
            else
            {
                image.Source = new BitmapImage(new Uri(FindResource("IMAGE_BASIC_STICON").ToString()));
                image.Height = 14;
                image.Width = 14;
            }
            return image;
        }

        private bool CheckEmoticon(TextBlock textBlock, string message)
        {
            if (message.Contains("#EMOJI"))
            {
                int iPosition = message.IndexOf("#EMOJI");
                // Index just past the semicolon that closes the first marker, used below to cut
                // off the part already processed.
                int iLastPosition = message.IndexOf(";", iPosition) + 1;
                string code = GetEmoticonCode(message);

                string emoticonType = EmoticonList.Instance().GetEmoticonType(code);
                Image img = CreateEmoticon(message, emoticonType, code);

                // For types 1 and 2, the text before the marker is added and then the image; other
                // types add only the image and the sticker label.
                if (emoticonType.Equals("1") || emoticonType.Equals("2")) //기본, 고급
                {
                    if (iPosition > 0)
                    {
                        string text = message.Remove(iPosition);
                        textBlock.Inlines.Add(text);
                    }

                    textBlock.Inlines.Add(img);
                }
                else
                {
                    textBlock.Inlines.Add(img);
                    textBlock.Inlines.Add(FindResource("STR_ROOMLIST_STICON").ToString());
                }

                message = message.Remove(0, iLastPosition);
                // Recursion handles the rest of the message: later markers add more inlines, and
                // the final remainder is added as text by the else branch. Its false result is
                // ignored here, so the outer call returns true whenever the message held a marker.
                CheckEmoticon(textBlock, message);
            }
            else
            {
                textBlock.Inlines.Add(message);
                return false;
            }

            return true;
        }
    }
}

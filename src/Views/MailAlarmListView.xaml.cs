/*
 * User control showing the mail alarm list in the main window. Its view model holds the alarm
 * collection and the unread count. This view switches between the empty placeholder and the list,
 * and passes the unread count up to the parent MainWindow. RefreshLayout reloads mail alarms
 * through AlarmList. Scrolling to the bottom asks the view model for more items, and clicking an
 * item marks it read and opens its link.
 */
using Messenger.Commons;
using Messenger.Commons.Utils;
using Messenger.Models;
using Messenger.Resources.Control;
using Messenger.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Messenger.Views
{
    public partial class MailAlarmListView : UserControl
    {
        //parent
        public MainWindow _parent;
        //viewmodel
        private readonly MailAlarmListViewModel _mailAlarmListViewModel;
        /// <summary>
        /// Read-only access to the view model, which this control creates itself in its
        /// constructor.
        /// </summary>
        public MailAlarmListViewModel MailAlarmListViewModel { get { return _mailAlarmListViewModel; } }

        public MailAlarmListView(MainWindow parent)
        {
            InitializeComponent();

            //parent
            this._parent = parent;
            //viewmodel
            this._mailAlarmListViewModel = new MailAlarmListViewModel(this);
            this.DataContext = this._mailAlarmListViewModel;
        }

        /// <summary>
        /// Clears the items and the counter. The refresh then shows the empty placeholder and sends
        /// 0 to the parent.
        /// </summary>
        public void InitAlarmListView()
        {
            _mailAlarmListViewModel.MailAlarms.Clear();
            _mailAlarmListViewModel.UnReadMailCount = 0;
            RefreshUnReadAlarmCount();
        }

        //event====================
        private void AlarmListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true; //버블링금지
        }

        public void RefreshLayout()
        {
            Logger.Debug("MailAlarmList RefreshLayout");
            // Scrolls back to the top, requests all mail alarms again and resets the unread
            // counter before the display is updated.
            ListBoxScroll.ScrollToHome();
            AlarmList.Instance().GetData("updateall", false, null, null, "mail");
            this._mailAlarmListViewModel.UnReadMailCount = 0;
            this.AddMailCount.Text = this.GetMailCount();
            this.RefreshUnReadAlarmCount();
        }

        /// <summary>
        /// Caps the displayed count. For example, "1500" becomes "999+", while "42" is returned
        /// unchanged as the original string. A MailCnt that is not numeric makes Convert.ToInt32
        /// throw.
        /// </summary>
        private string GetMailCount()
        {
            int i = Convert.ToInt32(Count.Instance().MailCnt);

            if (i > 999)
            {
                return "999+";
            }

            return Count.Instance().MailCnt;
        }

        public void NotifyAlarm(AlarmViewModel alarmViewModel)
        {
            // The taskbar alarm is always shown. The window flashes only when the setting is on
            // and the signed-in user is found in the office user map.
            _parent.CallAlarmListTaskBar(alarmViewModel);

            if (Setting.Instance().FlashStatusBar)
            {
                User userInfo;
                Office.Instance().UserMap.TryGetValue(Auth.Instance().UserSeq, out userInfo);

                if (userInfo != null)
                {
                    _parent.FlashMainWindow();
                }
            }
            RefreshUnReadAlarmCount(true);
        }

        /// <summary>
        /// The list or the placeholder is chosen by item count. With checkInsert true, the list is
        /// shown whatever the count, as NotifyAlarm requests. In every case the parent's unread
        /// badge is updated afterwards.
        /// </summary>
        public void RefreshUnReadAlarmCount(bool checkInsert = false)
        {
            if (MailAlarmListViewModel.MailAlarms.Count > 0)
            {
                this.EmptyGrid.Visibility = Visibility.Collapsed;
                this.AlarmListBoxPanel.Visibility = Visibility.Visible;
            }
            else
            {
                this.EmptyGrid.Visibility = Visibility.Visible;
                this.AlarmListBoxPanel.Visibility = Visibility.Collapsed;
            }

            if (checkInsert)
            {
                this.EmptyGrid.Visibility = Visibility.Collapsed;
                this.AlarmListBoxPanel.Visibility = Visibility.Visible;
            }

            _parent.SetUnReadMailCount(_mailAlarmListViewModel.UnReadMailCount);
        }

        public bool IsCheckedMailAlarmTab()
        {
            // Looks up the mail tab button by its logical name in the parent's title menu. If no
            // such node exists, the result is false.
            var target = LogicalTreeHelper.FindLogicalNode(_parent.TitleMenu, "maillinkbtn");
            if (target != null)
            {
                var btn = target as ImageRadioButton;
                return btn.IsChecked.Value;
            }
            return false;
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _parent.WebLinkOpen("maillink", false, "");
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Grid gridSender = sender as Grid;
            AlarmViewModel alarmViewModel = gridSender.DataContext as AlarmViewModel;

            if (alarmViewModel != null)
            {
                // The alarm is marked read before its link is opened, and the event is handled so
                // the click does not reach the list box.
                _mailAlarmListViewModel.ReadAlarm(alarmViewModel);

                _parent.WebLinkOpen(alarmViewModel.Link, true, "");
            }

            e.Handled = true;
        }
        private void AlarmListBox_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Percentage of the content scrolled through, cut to a whole number. For example, with
            // offset 900, viewport 100 and extent 1000 the result is 100, so more items are
            // fetched. With offset 880 it is 98, so nothing is fetched. Every scroll event landing
            // on 99 or 100 issues another request.
            int positionRatio = (int)((e.VerticalOffset + e.ViewportHeight) / e.ExtentHeight * 100);

            if (positionRatio == 99 || positionRatio == 100)
            {
                _mailAlarmListViewModel.GetNotifications(true);
            }
        }

        private void AlarmReadCheckBtn_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Marks every mail alarm as read through the view model.
            _mailAlarmListViewModel.AllReadAlarm();
        }
    }
}

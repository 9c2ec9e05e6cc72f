/*
 * Code-behind for the alarm list panel hosted by MainWindow. It creates an AlarmListViewModel,
 * binds it, and pushes the unread count back to the parent window. New alarms arrive through
 * NotifyAlarm, which raises a popup through the parent and then calls RefreshUnReadAlarmCount to
 * switch between the empty placeholder and the list. Clicking an item marks it read before the
 * parent opens its link. Scrolling to the bottom asks the view model for more notifications.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Messenger.Commons.Utils;
using Messenger.Models;
using Messenger.ViewModels;

namespace Messenger.Views
{
    /// <summary>
    /// Interaction logic for AlarmListView.xaml
    /// </summary>
    public partial class AlarmListView
    {
        public MainWindow _parent;
        private readonly AlarmListViewModel _alarmListViewModel;

        public AlarmListViewModel AlarmListViewModel
        {
            get { return _alarmListViewModel; }
        }

        public AlarmListView(MainWindow parent)
        {
            InitializeComponent();
            _parent = parent;
            // The view model receives this view so it can call back into it, and it is also the
            // DataContext for the XAML bindings.
            _alarmListViewModel = new AlarmListViewModel(this);
            DataContext = _alarmListViewModel;
        }

        /// <summary>
        /// 알람 리스트 박스 초기화
        /// 메신저 윈도우가 닫히는 경우 알람 리스트 박스를 초기화
        /// </summary>
        public void InitAlarmListView()
        {
            // Clearing first means RefreshUnReadAlarmCount sees zero items, so it shows the empty
            // placeholder and pushes 0 to the parent badge.
            _alarmListViewModel.Alarms.Clear();            
            _alarmListViewModel.UnReadCount = 0;
            RefreshUnReadAlarmCount();
        }

        private void AlarmListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selection change is marked handled so it goes no further; opening an alarm is
            // driven by the item grid's mouse handler.
            e.Handled = true;
        }


        /// <summary>
        /// 알람 리스트 클릭시 전체 업데이트하기
        /// </summary>
        public void RefreshLayout()
        {
            ListBoxScroll.ScrollToHome();
            // Asks the shared AlarmList for "updateall" before "notifications", then resets the
            // local unread count so the badge shows 0.
            AlarmList.Instance().GetData("updateall");
            AlarmList.Instance().GetData("notifications");
            _alarmListViewModel.UnReadCount = 0;
            RefreshUnReadAlarmCount();
        }

        /// <summary>
        /// 실시간 알림
        /// </summary>
        public void NotifyAlarm(AlarmViewModel alarmViewModel)
        {
            string link = alarmViewModel.Link;

            if (alarmViewModel.Type == "cmsg")
            {
                _parent.CallAlarmListTaskBar(alarmViewModel);
                int slashidx = link.LastIndexOf("/");
                string sn = link.Substring(slashidx + 1);
                
                //실시간 알림 종이일정 일 때도 대화창 띄우기
                if (Setting.Instance().NoticePaperViewRun)
                {
                    // "ReadMsgWin" is 10 characters, so this takes the text after its last
                    // occurrence: a link ending in ReadMsgWin12345 yields 12345.
                    string linkpaper = link.Substring(link.LastIndexOf("ReadMsgWin") + 10);
                    _parent.CallReadPaper(linkpaper, "elvivex.com", true, false);
                }
            }
            else
            {
                _parent.CallAlarmListTaskBar(alarmViewModel);
                if (Setting.Instance().FlashStatusBar)
                {
                    User me;
                    // The main window flashes only when the signed-in user's seq is found in the
                    // office user map.
                    Office.Instance().UserMap.TryGetValue(Auth.Instance().UserSeq, out me);
                    if (me != null)
                    {
                        _parent.FlashMainWindow();
                    }
                }

            }
            // Passing true forces the list panel to show whatever the current item count is.
            RefreshUnReadAlarmCount(true);
        }

        public void RefreshUnReadAlarmCount(bool checkInsert = false, string UnReadCount="")
        {
            if (AlarmListViewModel.Alarms.Count > 0)
            {
                EmptyGrid.Visibility = Visibility.Collapsed;
                AlarmListBoxPanel.Visibility = Visibility.Visible;
            }
            else
            {
                EmptyGrid.Visibility = Visibility.Visible;
                AlarmListBoxPanel.Visibility = Visibility.Collapsed;
            }
            
            // checkInsert overrides the count-based choice above, so the empty placeholder does
            // not stay visible after a new alarm.
            if (checkInsert)
            {
                EmptyGrid.Visibility = Visibility.Collapsed;
                AlarmListBoxPanel.Visibility = Visibility.Visible;
            }

            //UnReadCount 처리건이 있으면 해당건으로 적용
            //SSO인증으로 웹에서 읽기처리 시 최근수가 다른 쪽에서는 처리되지 않는 문제가 있어 이를 해결하고자 적용하였음.
            if (UnReadCount != "")
            {
                // A non-empty UnReadCount must be numeric, because Convert.ToInt32 throws on other
                // text; it replaces the view model's count on the badge.
                _parent.SetUnReadAlarmCount(Convert.ToInt32(UnReadCount));
            }
            else
            {
                _parent.SetUnReadAlarmCount(_alarmListViewModel.UnReadCount);
            }
        }

        public void ConFirmAlarm()
        {
            _alarmListViewModel.SetUnReadCount(false);
        }

        public bool IsCheckedAlarmTab()
        {
            return _parent.AlarmTabItem.IsChecked.Value;
        }

        public bool IsCheckAlarmTab()
        {
            return _parent.AlarmTabItem.IsChecked.Value;
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Grid grid = sender as Grid;
            AlarmViewModel message = grid.DataContext as AlarmViewModel;
            if (message != null)
            {
                // The alarm is marked read in the view model before its link is opened; Handled
                // stops the click from reaching the ListBox.
                _alarmListViewModel.ReadAlarm(message);
                _parent.WebLinkOpen(message.Link, true);
            }
            e.Handled = true;
        }

        /// <summary>
        /// 알림함 스크롤할 때마다 하단에 오면 갱신하도록 처리
        /// 91%까지는 적용이 되지 않아 100%나 99%일 때 적용해도 읽지않음으로 변경되는 건이 있어 91 = 99% 기준으로 처리
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AlarmListBox_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Gives the viewport's bottom edge as a truncated percentage of the content height.
            // For example, offset 890 plus viewport 100 over extent 1000 gives 99, which loads
            // more; 980 over 1000 gives 98, which does not.
            int percent = (int)((e.VerticalOffset + e.ViewportHeight) / e.ExtentHeight * 100);
            if (percent == 99 || percent == 100)
            {
                _alarmListViewModel.GetNotifications(true);
            }
        }

        private void AlarmReadCheckBtn_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _alarmListViewModel.AllReadAlarm();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Messenger.Models;
using Messenger.Commons;
using Messenger.Commons.Utils;
using Messenger.Views;
using System.Windows;
using System.Windows.Threading;

namespace Messenger.ViewModels
{
    public class AlarmListViewModel : ViewModelBase
    {
        private AlarmListView _alarmListView;
        private AlarmList _alarmList;

        private ObservableCollection<AlarmViewModel> _alarms;
        private int _unReadCount;
        private bool _bLoading;

        public AlarmListViewModel(AlarmListView alarmListview)
        {
            _unReadCount = 0;
            _alarmListView = alarmListview;
            _alarms = new ObservableCollection<AlarmViewModel>();
            _alarmList = AlarmList.Instance();

            _alarmList.NotifyAlarmEvent += new EventHandler(OnNotifyAlarmEvent);
            _alarmList.SetAllAlarmListEvent += new EventHandler(OnSetAllAlarmListEvent);
            _alarmList.ErrorNotifyAlarmEvent += new EventHandler(OnErrorNotifyAlarmEvent);
            _alarmList.GetAlarmCountEvent += new EventHandler(OnGetAlarmCountEvent);
        }

        public int UnReadCount
        {
            get { return _unReadCount; }
            set { _unReadCount = value; }
        }

        public ObservableCollection<AlarmViewModel> Alarms
        {
            get { return _alarms; }
            set
            {
                _alarms = value;
            }
        }

        private AlarmViewModel AddAlarmViewModel(Alarm alarm)
        {
            AlarmViewModel alarmViewModel = new AlarmViewModel(alarm);

            if ((alarm.Type.Equals("bbs") || alarm.Type.Equals("group") || alarm.Type.Equals("news")) && alarm.AlarmType.Equals("C") && alarm.ObjectUid != null)
            {
                if (!alarm.ObjectUid.Equals(String.Empty))
                {
                    AlarmViewModel oldAlarmViewModel = _alarms.FirstOrDefault(item => (item.AlarmType.Equals("C") && item.ObjectUid.Equals(alarm.ObjectUid)));
                    if (oldAlarmViewModel != null)
                    {
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            _alarms.Remove(oldAlarmViewModel);
                            _alarms.Insert(0, alarmViewModel);
                        });
                    }
                    else
                    {
                        _alarms.Insert(0, alarmViewModel);
                    }
                }
                else
                {
                    _alarms.Insert(0, alarmViewModel);
                }
            }
            else
            {
                _alarms.Insert(0, alarmViewModel);
            }

            return alarmViewModel;
        }

        private void OnGetAlarmCountEvent(object sender, EventArgs e)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                AlarmCountArgs args = e as AlarmCountArgs;

                if (args.UnreadOfficeCount > 0)
                {
                    _unReadCount = args.UnreadOfficeCount;

                    _alarmListView.RefreshUnReadAlarmCount(true, "");
                }
            });
        }

        private void OnSetAllAlarmListEvent(object sender, EventArgs e)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                InitAlarmList();
                NotifyAlarmArgs args = e as NotifyAlarmArgs;

                foreach (Alarm item in args.Alarms.OrderBy(alarm => alarm.Id))
                {
                    AddAlarmViewModel(item);
                }

                _alarmListView.RefreshUnReadAlarmCount(false, "");
                _bLoading = false;
            });
        }

        private void OnNotifyAlarmEvent(object sender, EventArgs e)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                NotifyAlarmArgs args = e as NotifyAlarmArgs;

                if (args.Alarm != null)
                {
                    DateTime time = DateTime.Now;
                    string datetime = time.ToString("yyyy-MM-dd HH:mm:ss");
                    Setting.Instance().LogoutTime = Setting.Instance().SaveRegistry("GENERAL", "LOGOUTTIME", datetime).ToString();
                    
                    if (args.Alarm.Type.Equals("cmsg"))
                    {
                        if(AlarmSetting.Instance().BCmsg)
                        {
                            AlarmViewModel alarmViewModel = new AlarmViewModel(args.Alarm);
                            _alarmListView.NotifyAlarm(alarmViewModel);
                        }
                    }
                    else
                    {
                        AlarmViewModel alarmViewModel = AddAlarmViewModel(args.Alarm);
                        
                        if (alarmViewModel.IsNotifyAlarm())
                        {
                                SetUnReadCount(true);

                                _alarmListView.NotifyAlarm(alarmViewModel);

                                if (_alarmListView.IsCheckAlarmTab())
                                {
                                    AlarmList.Instance().GetData("updateall", false, null, null, "office");
                                }
                        }
                    }
                }
                else
                {
                    foreach (Alarm item in args.Alarms.OrderBy(alarm => alarm.Date))
                    {
                            SetUnReadCount(true);
                            AddAlarmViewModel(item);
                    }
                }

                if (_alarmListView.IsCheckedAlarmTab())
                {
                    args.UnreadOfficeCount = "0";
                }

                _alarmListView.RefreshUnReadAlarmCount(false, UnReadCount.ToString());
            });
        }

        public void SetUnReadCount(bool check)
        {
            if (check)
            {
                if (!_alarmListView.IsCheckedAlarmTab())
                    _unReadCount++;
            }
            else
            {
                _unReadCount--;
                if (_unReadCount < 0)
                    _unReadCount = 0;
            }
        }

        public void InitAlarmList()
        {
            Alarms.Clear();
            _alarmListView.RefreshUnReadAlarmCount(false, "");
        }

        public void ReadAlarm(AlarmViewModel alarmViewModel)
        {
            alarmViewModel.Read = "2";
            if (alarmViewModel.Id != null && !alarmViewModel.Id.Equals("0"))
            {
                AlarmList.Instance().GetData("read", false, alarmViewModel.Id, null, "office");
            }
        }

        public void GetNotifications(bool bAddNoti = false)
        {
            if (!_bLoading)
            {
                _bLoading = true;
                if (bAddNoti)
                {
                    Alarm alarm = _alarmList.Alarms.LastOrDefault();
                    if (alarm != null)
                    {
                        AlarmList.Instance().GetData("notifications", false, null, alarm.Id, "office");
                    }
                    else
                    {
                        _bLoading = false;
                    }
                }
                else
                {
                    AlarmList.Instance().GetData("notifications", false, null, null, "office");
                }
            }
        }

        private void OnErrorNotifyAlarmEvent(object sender, EventArgs e)
        {
            _bLoading = false;
        }

        public void AllReadAlarm()
        {
            if (Alarms.Count > 0)
            {
                AlarmViewModel alarm = Alarms.LastOrDefault();
                if (alarm != null)
                {
                    Alarms.ToList().ForEach(item => item.Read = "2");
                    AlarmList.Instance().GetData("allread", false, alarm.Id, null, "office");
                }
            }
        }
    }
}

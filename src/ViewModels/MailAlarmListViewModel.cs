using System;
using System.Linq;
using System.Collections.ObjectModel;
using Messenger.Models;
using Messenger.Commons;
using Messenger.Commons.Utils;
using Messenger.Views;
using System.Windows;

namespace Messenger.ViewModels
{
    public class MailAlarmListViewModel : ViewModelBase
    {
        private MailAlarmListView _mailAlarmListView;
        private AlarmList _alarmList;

        private ObservableCollection<AlarmViewModel> _mailAlarms;
        private int _unReadMailCount;
        private bool _bLoading;



        public MailAlarmListViewModel(MailAlarmListView mailAlarmListView)
        {
            _unReadMailCount = 0;
            _mailAlarmListView = mailAlarmListView;
            _mailAlarms = new ObservableCollection<AlarmViewModel>();
            _alarmList = AlarmList.Instance();

            _alarmList.NotifyMailAlarmEvent += new EventHandler(OnNotifyMailAlarmEvent);
            _alarmList.SetMailAlarmListEvent += new EventHandler(OnSetMailAlarmListEvent);
            _alarmList.ErrorNotifyAlarmEvent += new EventHandler(OnErrorNotifyAlarmEvent);
            _alarmList.GetAlarmCountEvent += new EventHandler(OnGetAlarmCountEvent);
        }

        public int UnReadMailCount
        {
            get { return _unReadMailCount; }
            set { _unReadMailCount = value; }
        }

        public ObservableCollection<AlarmViewModel> MailAlarms
        {
            get { return _mailAlarms; }
            set
            {
                _mailAlarms = value;
            }
        }


        private AlarmViewModel AddAlarmViewModel(Alarm alarm)
        {
            AlarmViewModel alarmViewModel = new AlarmViewModel(alarm);
            _mailAlarms.Insert(0, alarmViewModel);

            return alarmViewModel;
        }

        private void OnGetAlarmCountEvent(object sender, EventArgs e)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                AlarmCountArgs args = e as AlarmCountArgs;

                _unReadMailCount = args.UnreadMailCount;
                _mailAlarmListView.RefreshUnReadAlarmCount(true);
            });
        }

        private void OnSetMailAlarmListEvent(object sender, EventArgs e)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                InitAlarmList();
                NotifyAlarmArgs args = e as NotifyAlarmArgs;
                Logger.Debug(string.Format("OnSetMailAlarmListEvent MailCount : {0}", args.Alarms.Count));
                foreach (Alarm item in args.Alarms.OrderBy(alarm => alarm.Id))
                {
                    AddAlarmViewModel(item);
                }

                _mailAlarmListView.RefreshUnReadAlarmCount(false);
                _bLoading = false;
            });
        }

        private void OnNotifyMailAlarmEvent(object sender, EventArgs e)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                NotifyAlarmArgs args = e as NotifyAlarmArgs;

                if (args.Alarm != null)
                {
                    AlarmViewModel alarmViewModel = AddAlarmViewModel(args.Alarm);

                    if (alarmViewModel.Type.Equals("mail") && AlarmSetting.Instance().BMail)
                    {
                        DateTime time = DateTime.Now;
                        string datetime = time.ToString("yyyy-MM-dd HH:mm:ss");
                        Setting.Instance().LogoutTime = Setting.Instance().SaveRegistry("GENERAL", "LOGOUTTIME", datetime).ToString();

                        SetUnReadCount(true);
                        _mailAlarmListView.NotifyAlarm(alarmViewModel);

                        if (_mailAlarmListView.IsCheckedMailAlarmTab())
                        {
                            AlarmList.Instance().GetData("updateall", false, null, null, "mail");
                        }
                    }
                }

                _mailAlarmListView.RefreshUnReadAlarmCount(false);
            });
        }

        public void SetUnReadCount(bool check)
        {
            if (check)
            {
                if (!_mailAlarmListView.IsCheckedMailAlarmTab())
                    _unReadMailCount++;
            }
            else
            {
                _unReadMailCount--;
                if (_unReadMailCount < 0)
                    _unReadMailCount = 0;
            }
        }

        public void InitAlarmList()
        {
            MailAlarms.Clear();
            _mailAlarmListView.RefreshUnReadAlarmCount(false);
        }

        public void ReadAlarm(AlarmViewModel alarmViewModel)
        {
            alarmViewModel.Read = "2";
            if (alarmViewModel.Id != null && !alarmViewModel.Id.Equals("0"))
            {
                AlarmList.Instance().GetData("read", false, alarmViewModel.Id, null, "office");
            }
        }

        public void AllReadAlarm()
        {
            if (MailAlarms.Count > 0)
            {
                AlarmViewModel alarm = MailAlarms.LastOrDefault();
                if (alarm != null)
                {
                    MailAlarms.ToList().ForEach(item => item.Read = "2");
                    AlarmList.Instance().GetData("allread", false, alarm.Id, null, "mail");
                }
            }
        }

        public void GetNotifications(bool bAddNoti = false)
        {
            if (!_bLoading)
            {
                _bLoading = true;

                if (bAddNoti)
                {
                    Alarm alarm = _alarmList.MailAlarms.LastOrDefault();
                    if (alarm != null)
                    {
                        AlarmList.Instance().GetData("notifications", false, null, alarm.Id, "mail");
                    }
                    else
                    {
                        _bLoading = false;
                    }
                }
                else
                {
                    AlarmList.Instance().GetData("notifications", false, null, null, "mail");
                }


            }
        }

        private void OnErrorNotifyAlarmEvent(object sender, EventArgs e)
        {
            _bLoading = false;
        }
    }

}

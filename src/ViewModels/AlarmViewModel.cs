using System;
using Messenger.Models;
using System.Windows;

namespace Messenger.ViewModels
{
    public class AlarmViewModel : ViewModelBase
    {
        private Alarm _alarm;

        public AlarmViewModel(Alarm alarm)
        {
            _alarm = alarm;
        }

        public Alarm Alarm
        {
            get { return _alarm; }
            set { _alarm = value; }
        }

        public string RootGroup
        {
            get
            {
                return _alarm.RootGroup;
            }
            set
            {
                _alarm.RootGroup = value;
                OnPropertyChanged("RootGroup");
            }
        }

        public string Link
        {
            get
            {
                return _alarm.Link;
            }
            set
            {
                _alarm.Link = value;
            }
        }

        public string Type
        {
            get
            {
                return _alarm.Type;
            }
            set
            {
                _alarm.Type = value;
            }
        }

        public string Date
        {
            get
            {
                return _alarm.Date;
            }
            set
            {
                _alarm.Date = value;
                OnPropertyChanged("Date");
            }
        }

        public string Header
        {
            get
            {
                return _alarm.Header;
            }
            set
            {
                _alarm.Header = value;
                OnPropertyChanged("Header");
            }
        }

        public string Message
        {
            get
            {
                return _alarm.Message;
            }
            set
            {
                _alarm.Message = value;
                OnPropertyChanged("Message");
            }
        }

        public string Tail
        {
            get
            {
                return _alarm.Tail;
            }
            set
            {
                _alarm.Tail = value;
                OnPropertyChanged("Tail");
            }
        }

        public string SolutionName
        {
            get
            {
                return _alarm.SolutionName;
            }
            set
            {
                _alarm.SolutionName = value;
            }
        }

        public string SolutionImageUrl
        {
            get
            {
                return _alarm.SolutionImageUrl;
            }
            set
            {
                _alarm.SolutionImageUrl = value;
            }
        }

        public string SolutionDefaultUrl
        {
            get
            {
                return _alarm.SolutionDefaultUrl;
            }
            set
            {
                _alarm.SolutionDefaultUrl = value;
            }
        }

        public string Id
        {
            get
            {
                return _alarm.Id;
            }
            set
            {
                _alarm.Id = value;
            }
        }

        public string ObjectUid
        {
            get
            {
                return _alarm.ObjectUid;
            }
            set
            {
                _alarm.ObjectUid = value;
            }
        }

        public string AlarmType
        {
            get
            {
                return _alarm.AlarmType;
            }
            set
            {
                _alarm.AlarmType = value;
            }
        }

        public string PhotoType
        {
            get
            {
                return _alarm.PhotoType;
            }
            set
            {
                _alarm.PhotoType = value;
            }
        }

        public string PhotoUrl
        {
            get
            {
                return _alarm.PhotoUrl;
            }
            set
            {
                _alarm.PhotoUrl = value;
                OnPropertyChanged("PhotoUrl");
            }
        }

        public string From
        {
            get
            {
                return _alarm.From;
            }
            set
            {
                _alarm.From = value;
                OnPropertyChanged("From");
            }
        }

        public string Read
        {
            get
            {
                return _alarm.Read;
            }
            set
            {
                _alarm.Read = value;
                OnPropertyChanged("Read");
            }
        }

        public string BuddyNo
        {
            get
            {
                return _alarm.BuddyNo;
            }
            set
            {
                _alarm.BuddyNo = value;
            }
        }

        public bool IsNotifyAlarm()
        {
            if (string.IsNullOrWhiteSpace(Type))
            {
                return false;
            }
            if (Type.Equals("plan") || Type.Equals("user") || (Type.Equals("insa") && AlarmSetting.Instance().BInsa) || (Type.Equals("bbs") && AlarmSetting.Instance().BBbs) || (Type.Equals("sign") && AlarmSetting.Instance().BEa) || (Type.Equals("shar") && AlarmSetting.Instance().BShare) || (Type.Equals("group") && AlarmSetting.Instance().BGroup) || (Type.Equals("news") && AlarmSetting.Instance().BNews))
            {
                return true;
            }
            return false;
        }
    }
}

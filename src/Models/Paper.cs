/*
 * Represents one memo, sent or received, as loaded from the server's JSON, and supplies the
 * encrypted default form parameters that memo requests share. Newtonsoft fills the private fields
 * directly through their JsonProperty names. Deserializing therefore sets no property, raises no
 * change notification and fills none of the date caches. The public properties wrap those fields
 * for binding: Y/N flags become bools, date strings are parsed lazily into DateTime caches, and a
 * comma-separated receiver list is turned into a count.
 */
namespace Messenger.Models
{
    using Messenger.Commons;
    using Messenger.ViewModels;
    using Newtonsoft.Json;
    using RestSharp;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Paper Class
    /// 1. 책임: 쪽지의 발송/수신 이력의 데이터 객체
    /// </summary>
    public class Paper : ViewModelBase
    {
        // 쪽지 관련
        [JsonProperty("no")] private string _no;
        [JsonProperty("mc_no")] private string _mc_no;
        [JsonProperty("mu_no")] private string _mu_no;

        [JsonProperty("send_date")] private string _send_date;
        /// <summary>
        /// Public, and overwritten by both SendDate accessors. DateTime.MinValue means both "not
        /// parsed yet" and "could not parse".
        /// </summary>
        public DateTime SendDateCache;
        [JsonProperty("read_date")] private string _read_date;
        private DateTime _readDateCache;

        [JsonProperty("important")] private string _important;
        [JsonProperty("is_read")] private string _is_read;
        [JsonProperty("is_attach")] private string _is_attach;
        [JsonProperty("subject")] private string _subject;

        [JsonProperty("sender_name")] private string _sender_name;
        [JsonProperty("sender_no")] private string _sender_no;
        [JsonProperty("receiver_user_no")] private string _receiver_user_no;
        [JsonProperty("receiver_no")] private string _receiver_no = string.Empty;
        [JsonProperty("memo_box_name")] private string _memo_box_name; // 보낸(S)/받은(R) 쪽지
        [JsonProperty("memo_size")] private string _memo_size;

        [JsonProperty("receiver_name")] private string _receiver_name;
        [JsonProperty("receive_date")] private string _receive_date;
        private DateTime _receiveDateCache;
        [JsonProperty("receiver_Flag")] private string _receiver_Flag;

        [JsonProperty("content")] private string _content;
        /// <summary>
        /// Attachments read from file_list; null when the JSON has none.
        /// </summary>
        [JsonProperty("file_list")] private List<AttachedFile> _file_list;

        /// <summary>
        /// 보낸쪽지 여부
        /// </summary>
        public bool IsSentPaper => _memo_box_name == "보낸쪽지" || _memo_box_name == "S";

        /// <summary>
        /// 받은쪽지 여부
        /// </summary>
        public bool IsReceivePaper { get; set; } = false;

        /// <summary>
        /// True only for a sent memo whose receiver list contains a comma. For example, "A,B"
        /// splits into 2 entries and gives true, while a single name gives 1 and false. A trailing
        /// comma, as in "A,", also counts as 2.
        /// </summary>
        public bool CanDetailView => (_receiver_name.Split(',').Count() != 1 && IsSentPaper);

        private bool _isChecked;

        /// <summary>
        /// 쪽지 선택 여부
        /// </summary>
        public bool IsChecked
        {
            get { return _isChecked; }
            // Also raises IsHalf, so anything bound to IsHalf re-evaluates whenever the check
            // state changes.
            set
            {
                _isChecked = value;
                OnPropertyChanged("IsChecked");
                OnPropertyChanged("IsHalf");
            }
        }

        public string No
        {
            get { return _no; }
            set
            {
                _no = value;
                OnPropertyChanged("No");
            }
        }

        public string McNo
        {
            get { return _mc_no; }
            set
            {
                _mc_no = value;
                OnPropertyChanged("McNo");
            }
        }

        public string MuNo
        {
            get { return _mu_no; }
            set
            {
                _mu_no = value;
                OnPropertyChanged("MuNo");
            }
        }

        public string SendDate
        {
            // Re-parses _send_date on each read and overwrites SendDateCache. Text that does not
            // parse becomes DateTime.MinValue and is still shown in the yy-MM-dd HH:mm pattern,
            // not as an empty string.
            get
            {
                DateTime.TryParse(_send_date, out var outTime);
                SendDateCache = outTime;
                return SendDateCache.ToString("yy-MM-dd HH:mm");
            }
            set
            {
                _send_date = value;
                // The parse result goes straight into the cache, so SendDateTime sees the new
                // value at once. Unparseable text resets the cache to DateTime.MinValue.
                DateTime.TryParse(value, out var outTime);
                SendDateCache = outTime;
                OnPropertyChanged("SendDate");
            }
        }

        public DateTime SendDateTime
        {
            get
            {
                // MinValue means not parsed, so an unparseable _send_date is retried on every
                // read. After deserialization the cache starts empty and the first read fills it.
                if (SendDateCache != DateTime.MinValue) return SendDateCache;

                if (DateTime.TryParse(_send_date, out var outTime))
                {
                    SendDateCache = outTime;
                }
                else
                {
                    SendDateCache = DateTime.MinValue;
                }
                return SendDateCache;
            }
        }

        public string AllDate
        {
            // Sent memos show the formatted SendDate; all others return ReceiveDate as the raw
            // server string, unformatted.
            get { return IsSentPaper ? SendDate : ReceiveDate; }
        }

        public string ReadDate
        {
            get { return _read_date; }
            set
            {
                _read_date = value;
                OnPropertyChanged("ReadDate");
            }
        }

        public DateTime ReadDateTime
        {
            get
            {
                // The cache is filled once, and the ReadDate setter does not clear it. After the
                // first successful parse, ReadDateTime keeps that value until its own setter is
                // used.
                if (_readDateCache != DateTime.MinValue) return _readDateCache;

                if (DateTime.TryParse(_read_date, out var outTime))
                {
                    _readDateCache = outTime;
                }
                else
                {
                    _readDateCache = DateTime.MinValue;
                }
                return _readDateCache;
            }

            set { _readDateCache = value; }
        }

        public bool IsImportant
        {
            // Only an exact "Y" reads as true; null, "N" or anything else reads false. The setter
            // always writes "Y" or "N".
            get { return _important == "Y"; }
            set
            {
                _important = value ? "Y" : "N";
                OnPropertyChanged("IsImportant");
            }
        }

        /// <summary>
        /// Compares the sender number with the logged-in user's number from Office as strings, so
        /// they must match exactly.
        /// </summary>
        public bool IsMyMessage => SenderNo == Office.Instance().GetMyNo();

        /// <summary>
        /// Same Y/N encoding as IsImportant.
        /// </summary>
        public bool IsRead
        {
            get { return _is_read == "Y"; }
            set
            {
                _is_read = value ? "Y" : "N";
                OnPropertyChanged("IsRead");
            }
        }

        /// <summary>
        /// Same Y/N encoding as IsImportant.
        /// </summary>
        public bool IsAttach
        {
            get { return _is_attach == "Y"; }
            set
            {
                _is_attach = value ? "Y" : "N";
                OnPropertyChanged("IsAttach");
            }
        }

        public string Subject
        {
            get { return _subject; }
            set
            {
                _subject = value;
                OnPropertyChanged("Subject");
            }
        }

        public string SenderName
        {
            get { return _sender_name; }
            set
            {
                _sender_name = value;
                OnPropertyChanged("SenderName");
            }
        }

        public string SenderNo
        {
            get { return _sender_no; }
            set
            {
                _sender_no = value;
                OnPropertyChanged("SenderNo");
            }
        }

        public string ReceiverUserNo
        {
            get { return _receiver_user_no; }
            set
            {
                _receiver_user_no = value;
                OnPropertyChanged("ReceiverUserNo");
            }
        }

        public string ReceiverNo
        {
            get { return _receiver_no; }
            set
            {
                _receiver_no = value;
                OnPropertyChanged("ReceiverNo");
            }
        }

        public string MemoBoxName
        {
            get { return _memo_box_name; }
            set
            {
                _memo_box_name = value;
                OnPropertyChanged("MemoBoxName");
            }
        }

        public string MemoSize
        {
            get { return _memo_size; }
            set
            {
                _memo_size = value;
                OnPropertyChanged("MemoSize");
            }
        }

        public string ReceiverName
        {
            get { return _receiver_name; }
            set
            {
                _receiver_name = value;
                OnPropertyChanged("ReceiverName");
            }
        }

        public string ReceiverNameWithCount
        {
            get
            {
                // Shows the first name and the total count, so "A,B,C" gives "A (3)". A single
                // name is returned as stored.
                var receivers = _receiver_name.Split(',');
                var count = receivers.Count();

                if (count <= 1) return _receiver_name;
                var name = receivers.First();

                return $"{name} ({count})";
            }
        }

        public string ReceiveDate
        {
            get { return _receive_date; }
            set
            {
                _receive_date = value;
                OnPropertyChanged("ReceiveDate");
            }
        }

        public DateTime ReceiveDateTime
        {
            get
            {
                // Same caching rule as ReadDateTime: once the cache is parsed, ReceiveDate's
                // setter leaves it as it is.
                if (_receiveDateCache != DateTime.MinValue) return _receiveDateCache;

                if (DateTime.TryParse(_receive_date, out var outTime))
                {
                    _receiveDateCache = outTime;
                }
                else
                {
                    _receiveDateCache = DateTime.MinValue;
                }
                return _receiveDateCache;
            }
        }

        public string ReceiverFlag
        {
            get { return _receiver_Flag; }
            set
            {
                _receiver_Flag = value;
                OnPropertyChanged("ReceiverFlag");
            }
        }

        public string Content
        {
            get { return _content; }
            set
            {
                _content = value;
                OnPropertyChanged("Content");
            }
        }

        public List<AttachedFile> FileList
        {
            get { return _file_list; }
            set
            {
                _file_list = value;
                OnPropertyChanged("FileList");
            }
        }

        public Paper(string no)
        {
            // Set through the property, so constructing a Paper raises a No change notification.
            No = no;
        }

        /// <summary>
        /// Each call makes a new Cryptor and IV, and the IV is sent as key. The auth key, user id
        /// and login domain are encrypted. group holds the encrypted selected group id only when
        /// Ishid is set and an empty string otherwise, while the login domain is sent as domain in
        /// both cases.
        /// </summary>
        public static void FillDefaultParams(RestRequest request)
        {
            Cryptor cryptor = new Cryptor();
            var key = cryptor.CreateIV(32);
            var authKey = cryptor.Encrypt256(Auth.Instance().Authkey);
            var userId = cryptor.Encrypt256(Auth.Instance().OnlyId);
            var domain = cryptor.Encrypt256(Auth.Instance().Domain);
            var group = "";

            if (Auth.Instance().Ishid)
            {
                group = cryptor.Encrypt256(Office.Instance().SelectedGroupId());
            }

            request.AddParameter("key_type", "v2");
            request.AddParameter("key", key);
            request.AddParameter("auth_key", authKey);
            request.AddParameter("user_id", userId);
            request.AddParameter("domain", domain);
            request.AddParameter("group", group);
        }

        /// <summary>
        /// Adds the given media type as the request's Content-Type header.
        /// </summary>
        public static void SetContentType(RestRequest request, string type)
        {
            request.AddHeader("Content-Type", type);
        }
    }
}

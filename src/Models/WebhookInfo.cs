/*
 * Holds one webhook record as plain strings: identifiers, key, display name, image address, and
 * creation date and time. MakeWebhookInfo in Webhook fills Uid, RoominfoUid, Key, Name, Image,
 * CreateDate and CreateTime, and leaves GroupOwnerSeq, MemberinfoUid and JoinedName unset. None of
 * the setters calls ViewModelPropertyChange, so bound views are not told of changes.
 */
using Messenger.Commons.Extensions;
using Messenger.Commons.Utils;
using Messenger.Views;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace Messenger.Models
{
    #region WebhookInfo
    public class WebhookInfo : BaseModel
    {
        private string _groupOwnerSeq;
        private string _uid;
        private string _memberinfoUid;
        private string _roominfoUid;
        private string _key;
        private string _name;
        private string _image;
        private string _createDate;
        private string _createTime;
        private string _joinedName;

        public string GroupOwnerSeq { get => _groupOwnerSeq; set => _groupOwnerSeq = value; }
        public string Uid { get => _uid; set => _uid = value; }
        public string MemberinfoUid { get => _memberinfoUid; set => _memberinfoUid = value; }
        public string RoominfoUid { get => _roominfoUid; set => _roominfoUid = value; }
        public string Key { get => _key; set => _key = value; }
        public string Name { get => _name; set => _name = value; }
        public string Image { get => _image; set => _image = value; }
        public string CreateDate { get => _createDate; set => _createDate = value; }
        public string CreateTime { get => _createTime; set => _createTime = value; }
        public string JoinedName { get => _joinedName; set => _joinedName = value; }

        public WebhookInfo()
        {
        }
    }
    #endregion WebhookInfo
}

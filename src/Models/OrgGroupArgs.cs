/*
 * Holds group-room values as one EventArgs payload, mostly string auto-properties that start null,
 * plus a Json.NET JToken of users.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Messenger.Models
{
    public class OrgGroupArgs : EventArgs
    {
        public string RoomSeq { get; set; }
        public string ErrorCode { get; set; }
        public string Dummy { get; set; }
        public string Method { get; set; }
        public string UserSeq { get; set; }
        public string GroupName { get; set; }
        public string MainImage { get; set; }
        public string OwnerSeq { get; set; }
        public string ImageChangeFlag { get; set; }
        public string AddUserList { get; set; }
        /// <summary>
        /// Users holds a JToken, unlike the string AddUserList and DeleteUserList beside it.
        /// </summary>
        public JToken Users { get;  set; }
        public string DeleteUserList {  get; set; }
        public string RoomType { get; set; }

        /// <summary>
        /// Uses an explicit backing field, but gets and sets the same way as the auto-properties.
        /// </summary>
        private string _groupInfoNo;

        public string GroupInfoNo
        {
            get { return _groupInfoNo; }
            set { _groupInfoNo = value; }
        }


    }
}

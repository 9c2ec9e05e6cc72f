/*
 * Collects thirteen string values, from errorCode through BuddyFlag, in one EventArgs payload;
 * each one is an auto-implemented property that starts null and takes any value without checks.
 */
using System;

namespace Messenger.Models
{
    /// <summary>
    /// COM42 : 메신져 Favorites 추가
    /// </summary>
    public class OrgFavoritesArgs : EventArgs
    {
        /// <summary>
        /// Named in lower case, unlike ErrorCode in OrgGroupArgs.
        /// </summary>
        public string errorCode { get; set;}
        public string Dummy { get; set; }
        public string Method { get; set; }
        public string GroupNo { get; set; }
        public string UserNo { get; set; }
        public string BuddyNo { get; set; }
        public string Name { get; set; }
        public string Today { get; set; }
        public string ProfileImage { get; set; }
        public string State { get; set; }
        public string UserStatus { get; set; }
        public string BuddyStatus { get; set; }
        public string BuddyFlag { get; set; }
    }
}

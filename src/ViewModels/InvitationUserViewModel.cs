/*
 * Wraps a User for the invitation list. Name, PhotoUrl, selection, id, number, status and IsMe are
 * read from and written to the User object, so another holder of the same User sees the change.
 * IsEnterUser, RootGroup and BuddyFlag belong to this view model alone. No property raises a
 * change notification.
 */
using Messenger.Models;
using Messenger.Networks;
using Messenger.Views;
using System.Windows;

namespace Messenger.ViewModels
{
    public class InvitationUserViewModel : ViewModelBase
    {
        #region Fields

        private User _user;
        private bool _isEnterUser;
        private string _rootGroup;
        private bool _buddyFlag;

        #endregion

        public bool BuddyFlag
        {
            get { return _buddyFlag; }
            set { _buddyFlag = value; }
        }


        #region Constructors
        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="user"></param>
        public InvitationUserViewModel(User user, bool isEnterUser, string rootGroup, bool buddyFlag = true)
        {
            _user = user;
            this.IsEnterUser = isEnterUser;
            this.RootGroup = rootGroup;

            BuddyFlag = buddyFlag;
        }
        #endregion

        #region Properties
        /// <summary>
        /// 사용자
        /// </summary>
        public User User
        {
            get { return _user; }
            set { _user = value; }
        }

        /// <summary>
        /// 방을 만든사람인지 설정
        /// </summary>
        public bool IsMe
        {
            get { return _user.IsMe; }
            set { _user.IsMe = value; }
        }

        /// <summary>
        /// 방 입장인원인지 설정
        /// </summary>
        public bool IsEnterUser
        {
            get { return _isEnterUser; }
            set { _isEnterUser = value; }
        }
        /// <summary>
        /// 이름
        /// </summary>
        public string Name
        {
            get { return _user.Name; }
            set { _user.Name = value; }
        }

        /// <summary>
        /// 속한 그룹
        /// </summary>
        public string RootGroup
        {
            get { return _rootGroup; }
            set { _rootGroup = value; }
        }

        /// <summary>
        /// 프로필사진
        /// </summary>
        public string PhotoUrl
        {
            get { return _user.PhotoUrl; }
            set { _user.PhotoUrl = value; }
        }

        /// <summary>
        /// 선택한 사용자인지
        /// </summary>
        public bool IsSelectedItem
        {
            // Writes the selection onto the shared User, so it carries over when another view
            // model is built around the same User.
            get { return _user.IsSelectedItem; }
            set { _user.IsSelectedItem = value; }
        }

        public string UserId
        {
            get { return _user.Id; }
            set { _user.Id = value; }
        }
        /// <summary>
        /// UserNo maps to the User's UserSeq, and UserId maps to its Id.
        /// </summary>
        public string UserNo
        {
            get { return _user.UserSeq; }
            set { _user.UserSeq = value; }
        }

        public UserStatus Status
        {
            get { return _user.Status; }
            set { _user.Status = value; }
        }

        #endregion
    }
}

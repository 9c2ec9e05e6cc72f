/*
 * Wraps one ChatUser so a view can bind to it. Every string property reads and writes straight
 * through to the wrapped model, so changes land on the shared ChatUser object. Status comes from
 * the nested user record and is read-only. UserImage builds a bitmap from PhotoUrl on first read
 * and keeps returning that same instance.
 */
using Messenger.Models;
using Messenger.Networks;
using System;
using System.Net.Cache;
using System.Windows.Media.Imaging;

namespace Messenger.ViewModels
{
    public class ChatUserViewModel : ViewModelBase
    {
        /// <summary>
        /// Set once in the constructor; every property getter and setter works on this object.
        /// </summary>
        private ChatUser _user;
        /// <summary>
        /// Stays null until UserImage is first read.
        /// </summary>
        private BitmapImage _userimage;

        public string Withdrawal
        {
            get { return _user.Withdrawal; }
            set { _user.Withdrawal = value; }
        }

        public ChatUserViewModel(ChatUser user)
        {
            _user = user;
        }

        public UserStatus Status
        {
            get
            {
                return _user.User.Status;
            }
        }

        public ChatUser ChatUser
        {
            get { return _user; }
        }

        public string ReadSeq
        {
            get { return _user.ReadSeq; }
            set { _user.ReadSeq = value; }
        }

        public string FontColor
        {
            get { return _user.FontColor; }
            set { _user.FontColor = value; }
        }

        public string DefaultPhotourl
        {
            get { return _user.DefaultPhotourl; }
            set { _user.DefaultPhotourl = value; }
        }

        public string PhotoUrl
        {
            get { return _user.PhotoUrl; }
            set { _user.PhotoUrl = value; }
        }

        public string UserSeq
        {
            get { return _user.UserSeq; }
            set { _user.UserSeq = value; }
        }

        public string UserID
        {
            get { return _user.UserID; }
            set { _user.UserID = value; }
        }

        public string UserName
        {
            get { return _user.UserName; }
            set { _user.UserName = value; }
        }

        public string UserType
        {
            get { return _user.UserType; }
            set { _user.UserType = value; }
        }

        public string BreakAway
        {
            get { return _user.BreakAway; }
            set { _user.BreakAway = value; }
        }

        /// <summary>
        /// The first read fixes the image, so a later change to PhotoUrl does not reach an already
        /// built bitmap.
        /// </summary>
        public BitmapImage UserImage
        {
            get
            {
                if (_userimage == null)
                {
                    // new Uri throws if PhotoUrl is null or not an absolute URI, so PhotoUrl must
                    // hold a full address before the image is first read; the cache policy lets a
                    // cached copy of the picture be used when one exists.
                    _userimage = new BitmapImage(new Uri(PhotoUrl), new RequestCachePolicy(RequestCacheLevel.CacheIfAvailable));
                }

                return _userimage;
            }
        }
    }
}

using System;
using System.ComponentModel;
using Messenger.Models;

namespace Messenger.ViewModels
{
    /// <summary>
    /// The profile window's view model over the signed-in user's node. PhotoUrl is bound by the
    /// window; Talk (the status message) and the photo calls go to the server.
    /// </summary>
    public class ProfileWindowModel : ViewModelBase
    {
        private readonly User _user;

        public ProfileWindowModel(User user)
        {
            _user = user;
        }

        public Member Member
        {
            get { return _user; }
        }

        public string UserSeq
        {
            get { return _user.UserSeq; }
        }

        public string PhotoUrl
        {
            get { return _user.PhotoUrl; }
            set
            {
                _user.PhotoUrl = value;
                OnPropertyChanged("PhotoUrl");
            }
        }

        /// <summary>
        /// Setting it saves the new status message on the server.
        /// </summary>
        public string Talk
        {
            get { return _user.Talk; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Removes the profile photo on the server; the handler gets the server's JSON reply in
        /// e.Result.
        /// </summary>
        public void ResetProfileImage(RunWorkerCompletedEventHandler handler)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Uploads filePath as the new profile photo; the handler gets the server's JSON reply in
        /// e.Result.
        /// </summary>
        public void UpdateProfileImage(string filePath, RunWorkerCompletedEventHandler handler)
        {
            throw new NotImplementedException();
        }
    }
}

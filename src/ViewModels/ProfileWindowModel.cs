using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using Messenger.Commons;
using Messenger.Models;
using Messenger.Networks;
using Newtonsoft.Json.Linq;

namespace Messenger.ViewModels
{
    /// <summary>
    /// The profile window's view model over the signed-in user's node. PhotoUrl is bound by the
    /// window; Talk (the status message) and the photo calls go to the server. The message server
    /// answers REQSetToday and REQSetProfile to everyone with RESSetToday and RESSetProfile, which
    /// Office applies to the user.
    /// </summary>
    public class ProfileWindowModel : ViewModelBase
    {
        /// <summary>
        /// The file server's profile photo service (the server of MsgFileTransfer).
        /// </summary>
        private const string ProfileUrl = "https://fileserver.example/transfer/profile";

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
        /// Setting it sends the new status message; the user's Talk changes when RESSetToday comes
        /// back.
        /// </summary>
        public string Talk
        {
            get { return _user.Talk; }
            set
            {
                JObject jo = new JObject();
                jo.Add("userSeq", _user.UserSeq);
                jo.Add("today", value);

                Transport.Instance().Send("REQSetToday", jo);
            }
        }

        /// <summary>
        /// Removes the profile photo on the server; the handler gets the server's JSON reply in
        /// e.Result.
        /// </summary>
        public void ResetProfileImage(RunWorkerCompletedEventHandler handler)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += DoWork;
            worker.RunWorkerCompleted += handler;
            worker.RunWorkerAsync(null);
        }

        /// <summary>
        /// Uploads filePath as the new profile photo; the handler gets the server's JSON reply in
        /// e.Result.
        /// </summary>
        public void UpdateProfileImage(string filePath, RunWorkerCompletedEventHandler handler)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += DoWork;
            worker.RunWorkerCompleted += handler;
            worker.RunWorkerAsync(filePath);
        }

        /// <summary>
        /// A multipart POST like the log upload: with a file part the photo is replaced, without one
        /// it is removed. The reply is {"data":[{"result":"TRUE","profile":url}]}; on TRUE the new
        /// url ("" after a removal) goes to the message server. e.Result is always a JSON text, "{}"
        /// when no JSON reply came, which the window reads as a failure.
        /// </summary>
        private void DoWork(object sender, DoWorkEventArgs e)
        {
            string filePath = e.Argument as string;
            string reply = "{}";

            try
            {
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters.Add("userSeq", Auth.Instance().UserSeq);
                parameters.Add("access_token", Auth.Instance().Authkey);
                if (filePath != null)
                    parameters.Add("file", new FileParameter(File.ReadAllBytes(filePath), Path.GetFileName(filePath)));

                string text;
                using (HttpWebResponse response = FormUpload.MultipartFormDataPost(filePath != null ? ProfileUrl : ProfileUrl + "/delete", "Messenger", parameters))
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    text = reader.ReadToEnd();
                }

                // Only a JSON reply is handed on; the window parses it.
                JToken data = JObject.Parse(text)["data"];
                reply = text;
                if (data is JArray && data[0]["result"].ToString().Equals("TRUE"))
                {
                    JObject jo = new JObject();
                    jo.Add("userSeq", Auth.Instance().UserSeq);
                    jo.Add("profile_image", filePath != null ? data[0]["profile"].ToString() : "");

                    Transport.Instance().Send("REQSetProfile", jo);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }

            e.Result = reply;
        }
    }
}

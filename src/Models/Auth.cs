/*
 * Logs the user in against a key service and holds the resulting session state for the rest of the
 * client. GetData stores the credentials and sets flags from the domain. It then runs DoWork on a
 * BackgroundWorker whose completion goes to the caller's handler. DoWork encrypts the fields,
 * posts them and decrypts the answer with the key it sent. It leaves a NetResult in e.Result while
 * filling Authkey, UserSeq, LastError and LoginUrl. GetTempToken is a blocking call that needs
 * both Authkey and UserSeq from a successful login.
 */
using System;
using System.ComponentModel;
using Messenger.Commons;
using Messenger.Networks;
using RestSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net;
using System.Windows;

namespace Messenger.Models
{
    /// <summary>
    /// One shared copy is handed out by Instance(); the private constructor stops direct creation,
    /// so every caller reads the same login state.
    /// </summary>
    public class Auth
    {
        private string _id;
        private string _onlyid;
        private string _password;
        private string _domain;
        /// <summary>
        /// Session key, set only when the server answers TRUE with an auth_key; a later failed
        /// login leaves the earlier value in place.
        /// </summary>
        private string _authkey;

        /// <summary>
        /// Text for the UI after a failed or redirected login: the server's message, a resource
        /// text, or the key-error text with a suffix from (0) to (3) naming which check failed.
        /// </summary>
        private string _lasterror;

        /// <summary>
        /// Taken from master_user_no on a successful login and sent by GetTempToken as userSeq.
        /// </summary>
        private string _userSeq;
        private string _name;
        private string _socketId;
        /// <summary>
        /// Set only when the server answers CHANGE_PASSWORD.
        /// </summary>
        private string _loginUrl;
        private bool _isInmail;
        private bool _ishid;
        private bool _isEnclosedType;
        private bool _isIncludeOffice;

        /// <summary>
        /// Only the two domain flags get explicit values; the strings stay null until GetData,
        /// DoWork or a setter fills them.
        /// </summary>
        private Auth()
        {
            _ishid = false;
            _isInmail = false;
        }

        /// <summary>
        /// Stores the credentials and derived values before the worker starts; DoWork reads them
        /// from fields, and only bOtp is passed as the argument. When bOtp is true, pwd is sent as
        /// the OTP code instead of the password. handler runs when DoWork ends and finds the
        /// NetResult in e.Result.
        /// </summary>
        public void GetData(RunWorkerCompletedEventHandler handler, string onlyid, string pwd, string domain, bool bOtp = false)
        {
            _onlyid = onlyid;
            _password = pwd;
            _domain = domain;

            // Both domain flags are recomputed on every call, so a later login with another domain
            // clears them.
            if (_domain.Equals("service.example"))
            {
                _ishid = true;
            }
            else
            {
                _ishid = false;
            }

            if (_domain.Equals("company.example"))
            {
                _isInmail = true;
            }
            else
            {
                _isInmail = false;
            }

            // Id is the full login name: onlyid and domain joined by "@".
            _id = _onlyid + "@" + _domain;

            // Both of these flags are set to true on every login attempt, before and regardless of
            // the server's answer.
            this._isEnclosedType = true;

            this._isIncludeOffice = true;

            BackgroundWorker bworker = new BackgroundWorker();
            bworker.DoWork += new DoWorkEventHandler(DoWork);
            bworker.RunWorkerCompleted += handler;
            bworker.RunWorkerAsync(bOtp);
        }

        /// <summary>
        /// Blocking call on the caller's thread that exchanges the session key and user number for
        /// a temporary token. Transport or HTTP failures are logged and thrown as
        /// ApplicationException. A reply code other than "0000" is thrown as JsonReaderException:
        /// E0016 carries the IP error text, and any other code the key-error text followed by the
        /// server's mesg. Nothing is caught here.
        /// </summary>
        public string GetTempToken()
        {
            string addr = Prefix.Instance().GetData("msgrpclink");
            string resource = "/message/GetTempToken";
            RestClient client = new RestClient(addr);
            RestRequest request = new RestRequest(resource, Method.GET);

            request.AddParameter("access_token", Authkey);
            request.AddParameter("userSeq", UserSeq);

            IRestResponse response = client.Execute(request);
            if (response.ResponseStatus != ResponseStatus.Completed || response.StatusCode != HttpStatusCode.OK || response.ErrorException != null)
            {
                string message = String.Format("[RestStatus] ResponseStatus : {0}, StatusCode : {1}", response.ResponseStatus, response.StatusCode);
                Logger.Error(response.Content);
                Logger.Error(response.ErrorMessage);
                Logger.Error(response.ErrorException);
                throw new ApplicationException(message, response.ErrorException);
            }

            JObject messages = JObject.Parse(response.Content);
            string returnCode = messages.Value<string>("code");
            string returnMessage = messages.Value<string>("mesg");
            if(returnCode == "0000")
            {
                return messages.Value<string>("result");
            }
            else
            {
                if(returnCode == "E0016")
                {
                    throw new JsonReaderException(Application.Current.FindResource("STR_TEMP_KEY_IP_ERROR").ToString());
                }
                else
                {
                    throw new JsonReaderException(Application.Current.FindResource("STR_AUTHKEY_ERROR").ToString() + returnMessage);
                }
            }
        }

        /// <summary>
        /// Runs on the worker thread. Handled outcomes leave a NetResult for Protocol.AUTH:
        /// NO_ERROR on success, CHECK_OTP, CHECK_PASS or ERROR_OTP for the server's follow-up
        /// cases, and ERROR otherwise. Failures inside the try are thrown as JsonReaderException
        /// carrying the text meant for LastError, which the matching catch copies over.
        /// </summary>
        private void DoWork(object sender, DoWorkEventArgs e)
        {
            Cryptor dec = new Cryptor();

            // Host and path both come from Prefix under "make_key"; the OTP flag swaps in a fixed
            // path on the same host.
            string addr = Prefix.Instance().GetTypeLink("make_key");
            string resource = Prefix.Instance().GetData("make_key");

            if((bool)e.Argument)
            {
                //OTP
                resource = "/wpf/main/make_key_otp";
            }
            
            RestClient client = new RestClient(addr);
            RestRequest request = new RestRequest(resource, Method.POST);

            // A key made for this call is sent as the key parameter and used again by Decrypt256
            // on the reply.
            string key = dec.CreateIV(32);
            string id = dec.Encrypt256(_onlyid);
            string password = dec.Encrypt256(_password);
            string domain = dec.Encrypt256(_domain);

            var language = Setting.Instance().SelectLanguage;
            string zenvozalanguage = "ko";

            // EN sends "en", CN sends "cn", and any other language sends "ko".
            if (language == (int)MultiLanguage.EN)
            {
                zenvozalanguage = "en";
            }
            else if (language == (int)MultiLanguage.CN)
            {
                zenvozalanguage = "cn";
            }

            string userlang = dec.Encrypt256(zenvozalanguage);

            request.AddParameter("key_type", "v3");
            request.AddParameter("key", key);
            request.AddParameter("user_id", id);

            // With the OTP flag, the encrypted _password goes out as user_otp_code, so the caller
            // passes the OTP code in pwd.
            if((bool)e.Argument)
            {
                request.AddParameter("user_otp_code", password);
            }
            else
            {
                request.AddParameter("user_pwd", password);
            }
            
            request.AddParameter("domain", domain);
            request.AddParameter("user_lang", userlang);

            try
            {
                IRestResponse response = client.Execute(request);
                if (response.ResponseStatus != ResponseStatus.Completed || response.StatusCode != HttpStatusCode.OK || response.ErrorException != null)
                {
                    string message = String.Format("[RestStatus] ResponseStatus : {0}, StatusCode : {1}", response.ResponseStatus, response.StatusCode);
                    throw new ApplicationException(message, response.ErrorException);
                }

                // If the decrypted reply is not valid JSON, JObject.Parse throws
                // JsonReaderException, and the catch reports ERROR with the parser's message.
                string content = dec.Decrypt256(response.Content, key);

                JObject messages = JObject.Parse(content);
                JToken items = messages["data"];

                // Only the first element of data is read. An empty array throws an exception that
                // neither catch handles, so it reaches the handler as
                // RunWorkerCompletedEventArgs.Error instead of as a NetResult.
                if (items != null && items is JArray)
                {
                    var item = ((JArray)items)[0];
                    // TRUE needs both auth_key and master_user_no, and a missing one ends in ERROR
                    // with the "(0)" suffix. Authkey is assigned before UserSeq is checked, so a
                    // reply missing only master_user_no still replaces the key.
                    if (((string)item["result"]).ToString().Equals("TRUE"))
                    {
                        JToken tauthkey = item["auth_key"];
                        if (tauthkey != null)
                        {
                            _authkey = ((string)tauthkey).ToString();
                        }
                        else
                        {
                            throw new JsonReaderException(Application.Current.FindResource("STR_AUTHKEY_ERROR").ToString() + "(0)");
                        }

                        JToken tuserSeq = item["master_user_no"];
                        if (tuserSeq != null)
                        {
                            _userSeq = ((string)tuserSeq).ToString();
                        }
                        else
                        {
                            throw new JsonReaderException(Application.Current.FindResource("STR_AUTHKEY_ERROR").ToString() + "(0)");
                        }

                        e.Result = new NetResult(Protocol.AUTH, NetStatus.NO_ERROR);
                    }
                    else if(((string)item["result"]).ToString().Equals("REQUEST_OTP"))
                    {
                        // Nothing is stored for REQUEST_OTP; only the status tells the caller.
                        e.Result = new NetResult(Protocol.AUTH, NetStatus.CHECK_OTP);
                    }
                    else if (((string)item["result"]).ToString().Equals("CHANGE_PASSWORD"))
                    {
                        // The server's message and login_url are kept for the caller, which
                        // receives CHECK_PASS.
                        _lasterror = ((string)item["message"]).ToString();
                        _loginUrl = ((string)item["login_url"]).ToString();
                        e.Result = new NetResult(Protocol.AUTH, NetStatus.CHECK_PASS);
                    }
                    else
                    {
                        JToken message = item["message"];

                        string error = item["error"] != null ? ((string)item["error"]).ToString() : null;

                        // Error code E303 gives ERROR_OTP with the server's message in LastError.
                        if (error != null && error.Equals("E303"))
                        {
                            _lasterror = message.ToString();
                            e.Result = new NetResult(Protocol.AUTH, NetStatus.ERROR_OTP);
                        }
                        else
                        {
                            if (message != null)
                            {
                                string displayMessage = ((string)message).ToString();
                                // Unknown domain, wrong password and unknown user all show the
                                // same login error text. "CHANGE PASSWORD" gets its own text, and
                                // any other message is shown as the server sent it.
                                if (((string)message).ToString().Equals("NOT EXIST DOMAIN") || ((string)message).ToString().Equals("INVALID PASSWORD") || ((string)message).ToString().Equals("NOT FOUND USER_ID") || ((string)message).ToString().Equals("NOT FOUND USER INFO"))
                                {
                                    displayMessage = string.Format("{0}", (string)Application.Current.FindResource("STR_LOGINERROR_ERROR"));
                                }
                                else if (((string)message).ToString().Equals("CHANGE PASSWORD"))
                                {
                                    displayMessage = Application.Current.FindResource("STR_CHANGEPASS_ERROR").ToString();
                                }

                                throw new JsonReaderException(displayMessage);
                            }
                            else
                            {
                                // "(1)": the reply was neither TRUE nor a handled follow-up and
                                // carried no message.
                                throw new JsonReaderException(Application.Current.FindResource("STR_AUTHKEY_ERROR").ToString() + "(1)");
                            }
                        }
                    }
                }
                else
                {
                    // "(2)": data was missing or not an array.
                    throw new JsonReaderException(Application.Current.FindResource("STR_AUTHKEY_ERROR").ToString() + "(2)");
                }
            }
            catch (ApplicationException ex)
            {
                // Transport and HTTP failures show only the key-error text with "(3)"; the details
                // go to the log.
                _lasterror = Application.Current.FindResource("STR_AUTHKEY_ERROR").ToString() + "(3)";
                Logger.Error(ex.Message);
                e.Result = new NetResult(Protocol.AUTH, NetStatus.ERROR);
            }
            catch (JsonReaderException ex)
            {
                _lasterror = ex.Message;
                Logger.Error(ex.Message);
                e.Result = new NetResult(Protocol.AUTH, NetStatus.ERROR);
            }
        }

        public bool IsEnclosedType
        {
            get
            {
                return _isEnclosedType;
            }

            set
            {
                _isEnclosedType = value;
            }
        }

        public bool IsInmail
        {
            get
            {
                return _isInmail;
            }

            set
            {
                _isInmail = value;
            }
        }

        public bool Ishid
        {
            get { return _ishid; }
            set { _ishid = value; }
        }

        public string Id
        {
            get
            {
                return _id;
            }

            set
            {
                _id = value;
            }
        }

        public string OnlyId
        {
            get
            {
                return _onlyid;
            }

            set
            {
                _onlyid = value;
            }
        }

        public string Password
        {
            get
            {
                return _password;
            }

            set
            {
                _password = value;
            }
        }

        public string Domain
        {
            get
            {
                return _domain;
            }

            set
            {
                _domain = value;
            }
        }

        /// <summary>
        /// AlarmList sends this in its Authorization header and GetTempToken as access_token; it
        /// stays null until a login succeeds.
        /// </summary>
        public string Authkey
        {
            get
            {
                return _authkey;
            }

            set
            {
                _authkey = value;
            }
        }

        public string LastError
        {
            get
            {
                return _lasterror;
            }

            set
            {
                _lasterror = value;
            }
        }
        
        public string LoginUrl
        {
            get
            {
                return _loginUrl;
            }

            set
            {
                _loginUrl = value;
            }
        }


        public string UserSeq
        {
            get
            {
                return _userSeq;
            }

            set
            {
                _userSeq = value;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                _name = value;
            }
        }

        public bool IsIncludeOffice
        {
            get
            {
                return _isIncludeOffice;
            }

            set
            {
                _isIncludeOffice = value;
            }
        }

        public string SocketId
        {
            get
            {
                return _socketId;
            }

            set
            {
                _socketId = value;
            }
        }

        /// <summary>
        /// Returns the shared instance kept by Singleton&lt;Auth&gt;.
        /// </summary>
        public static Auth Instance()
        {
            return Singleton<Auth>.Instance;
        }
    }
}

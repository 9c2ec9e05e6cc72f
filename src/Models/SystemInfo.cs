/*
 * Reports the machine's Windows version, service pack, bitness, .NET version and Internet Explorer
 * version to the server once per GetData call, without telling the caller the outcome. GetData
 * starts a BackgroundWorker with no completion handler. DoWork builds the JSON parameters, logs a
 * copy without the access token, posts them and logs either the server's message or the error.
 * IsWindows10 and RegistryRead decide the reported OS version from the registry product name.
 */
using Messenger.Commons;


using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using RestSharp;

using System;
using System.ComponentModel;
using System.Net;


namespace Messenger.Models
{
    public class SystemInfo
    {
        public SystemInfo()
        {

        }

        public void GetData()
        {
            BackgroundWorker work = new BackgroundWorker();
            work.DoWork += new DoWorkEventHandler(DoWork);
            work.RunWorkerAsync();
        }

        private void DoWork(object sender, DoWorkEventArgs e)
        {
            string endpoint = Prefix.Instance().GetData("msgrpclink");
            string url = Prefix.Instance().GetData("systeminfo");

            var client = new RestClient(endpoint);
            var request = new RestRequest(url, Method.POST);
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded");

            JObject reqObj = new JObject
            {
                new JProperty("userSeq", Auth.Instance().UserSeq),
                new JProperty("access_token", Auth.Instance().Authkey)
            };

            // When ProductName starts with "Windows 10", the version is fixed at "10.0"; otherwise
            // the full Environment.OSVersion version string is sent.
            if (IsWindows10())
                reqObj.Add("osversion", "10.0");
            else
                reqObj.Add("osversion", Environment.OSVersion.Version.ToString());    

            // "Service Pack 1" becomes "1", and a machine without a service pack sends an empty
            // string.
            reqObj.Add("servicepack", Environment.OSVersion.ServicePack.Replace("Service Pack ", ""));
            reqObj.Add("bit", SystemInfoCheck.Is64Bit() ? "64" : "32");
            reqObj.Add("dotnetversion", SystemInfoCheck.NETInstalled.ToString());
            reqObj.Add("ieversion", SystemInfoCheck.GetInternetExplorerMajorVersion());

            request.AddParameter("params", reqObj);

            // The token is removed from a deep clone, so reqObj itself keeps it and only the
            // logged copy loses it.
            JObject logObj = (JObject)reqObj.DeepClone();
            logObj.Remove("access_token");
            Logger.Debug("SetSystemInfo : {0}", logObj.ToString());

            try
            {
                var restResponse = client.Execute(request);
                // Failures are thrown and caught within this method, so they end as an error log
                // line and nothing reaches the caller.
                if (restResponse.ResponseStatus != ResponseStatus.Completed ||
                    restResponse.StatusCode != HttpStatusCode.OK ||
                    restResponse.ErrorException != null)
                {
                    string message = string.Format("[RestStatus] ResponseStatus : {0}, StatusCode : {1}",
                                                   restResponse.ResponseStatus, restResponse.StatusCode);
                    throw new System.ApplicationException(message, restResponse.ErrorException);
                }

                string resContent = restResponse.Content;
                JObject resObj = JObject.Parse(resContent);
                string code = (resObj["code"]).ToString();
                string mesg = (resObj["mesg"]).ToString();
                Logger.Debug("SetSystemInfo : {0}", mesg);
            }
            catch (System.ApplicationException wfe)
            {
                Logger.Error(wfe.Message);
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex.Message);
            }
        }

        private Boolean IsWindows10()
        {
            // A missing ProductName yields the empty default, which does not start with "Windows
            // 10", so the check returns false. The prefix match ignores case, so "Windows 10 Pro"
            // returns true.
            string productName = (string)RegistryRead(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName", "");

            if (productName.StartsWith("Windows 10", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return false;

        }


        /// <summary>
        /// Reads one string value from a full registry path that begins with its hive name. The
        /// first segment, upper-cased, picks the hive, and the remaining segments are joined back
        /// with backslashes. For example, "HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows
        /// NT\CurrentVersion" opens "SOFTWARE\Microsoft\Windows NT\CurrentVersion" under
        /// LocalMachine.
        /// </summary>
        object RegistryRead(String RegistryPath, String Field, String DefaultValue)
        {
            String Result = "";
            String pt = "";
            String path = "";
            Microsoft.Win32.RegistryKey Key = null;

            String[] SubPath = RegistryPath.Split('\\');
            if (SubPath.Length > 0)
            {
                SubPath[0] = SubPath[0].ToUpper();
                if (SubPath[0] == "HKEY_CLASSES_ROOT") Key = Microsoft.Win32.Registry.ClassesRoot;
                else if (SubPath[0] == "HKEY_CURRENT_USER") Key = Microsoft.Win32.Registry.CurrentUser;
                else if (SubPath[0] == "HKEY_LOCAL_MACHINE") Key = Microsoft.Win32.Registry.LocalMachine;
                else if (SubPath[0] == "HKEY_USERS") Key = Microsoft.Win32.Registry.Users;
                else if (SubPath[0] == "HKEY_CURRENT_CONFIG") Key = Microsoft.Win32.Registry.CurrentConfig;
                // An unrecognised hive name, or a path with nothing after the hive, leaves Result
                // as the empty string rather than DefaultValue.
                if (Key != null)
                {
                    for (int i = 1; i < SubPath.Length; i++)
                    {
                        path = path + pt + SubPath[i];
                        pt = "\\";
                    }
                    if (path != "")
                    {
                        Key = Key.OpenSubKey(path);
                        // DefaultValue comes back from GetValue only when the subkey opens but has
                        // no value named Field.
                        Result = (string)Key.GetValue(Field, DefaultValue);
                        Key.Close();
                    }
                }
            }
            return Result;
        }
    }
}

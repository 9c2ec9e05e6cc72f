/*
 * Fetches a domain's configuration from the messenger server and keeps it as a key/value table for
 * later lookups. GetData(domain, handler) starts a BackgroundWorker whose DoWork posts the
 * encrypted domain and parses the returned XML into the shared _datas dictionary. DoWork then adds
 * a computed link and a set of fixed link entries, and stores a NetResult for the caller's
 * completion handler. GetData(key), GetType and GetTypeLink read that dictionary and return null
 * for unknown keys. One shared instance is used through Instance, and entries are added with
 * Dictionary.Add, so InitPrefix must clear the table before another fetch.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Windows;
using System.Xml.Linq;

using Messenger.Commons;
using Messenger.Networks;

using RestSharp;

namespace Messenger.Models
{
    /// <summary>
    /// One table entry. Data holds a path, an address or a plain value. Type is set only for
    /// entries from the urls section and stays null for all others.
    /// </summary>
    public class PrefixViewCode
    {
        public String Data { get; set; }
        public String Type { get; set; }
    }

    /// <summary>
    /// 서버로 부터 가져온 도메인 정보를 담는 클래스
    /// </summary>
    public class Prefix
    {
        /// <summary>
        /// Becomes true only when the fetched domain equals the fixed groupware domain checked in
        /// DoWork.
        /// </summary>
        private bool _isGroup = false;
        public bool IsGroup {
            get { return _isGroup; }
            set { _isGroup = value; }
        }

        /// <summary>
        /// Keys are the viewcode for urls entries and the element's local name for other domaininfo
        /// children. The computed link and the fixed entries added at the end of DoWork are stored
        /// here too.
        /// </summary>
        private Dictionary<String, PrefixViewCode> _datas = new Dictionary<String, PrefixViewCode>();

        private const String _uri = "http://messenger.example/";

        public String wpfUri
        {
            get { return _uri; }
        }

        /// <summary>
        /// Private, so the only instance is the one Singleton builds through reflection.
        /// </summary>
        private Prefix()
        {
            IsGroup = false;
        }

        /// <summary>
        /// Clears both the group flag and the table. Call it before fetching again: DoWork re-adds
        /// the same keys, and Dictionary.Add throws on a duplicate, which ends in an error result.
        /// </summary>
        public void InitPrefix()
        {
            IsGroup = false;
            _datas.Clear();
        }

        /// <summary>
        /// 사용자 도메인에 대한 정보 를 서버로 부터 가져온다.
        /// </summary>
        /// <param name="domain"></param>
        /// <param name="handler"></param>
        public void GetData(String domain, RunWorkerCompletedEventHandler handler)
        {
            // The caller's handler is attached to RunWorkerCompleted and receives the NetResult
            // that DoWork puts in e.Result. The domain reaches DoWork as the worker argument.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += DoWork;
            worker.RunWorkerCompleted += handler;
            worker.RunWorkerAsync(domain);
        }

        /// <summary>
        /// 도메인에 대한 정보를 Key 값에 맞게 데이터를 반환
        /// </summary>
        /// <param name="key">key값</param>
        /// <returns>domain 정보</returns>
        public String GetData(String key)
        {
            // Returns null for any key that was never loaded, which includes every key before the
            // first fetch completes.
            if (_datas.ContainsKey(key))
            {
                return _datas[key].Data;
            }
            return null;
        }

        /// <summary>
        /// 도메인 정보 의 메뉴 타입
        /// </summary>
        /// <param name="key">key 값</param>
        /// <returns>메뉴타입 정보</returns>
        public String GetType(String key)
        {
            // Type is null for every entry that did not come from the urls section.
            if (_datas.ContainsKey(key))
            {
                return _datas[key].Type;
            }
            return null;
        }

        /// <summary>
        /// 도메인 정보 의 메뉴 링크
        /// </summary>
        /// <param name="key">key 값</param>
        /// <returns>메뉴 타입별 링크 정보</returns>
        public String GetTypeLink(String key)
        {
            if (_datas.ContainsKey(key))
            {
                // An entry of type "M" resolves to the fixed base link. Any other type, including
                // null, resolves to the domain-specific "link" entry that DoWork computes.
                if (_datas[key].Type == "M")
                {
                    return _datas["baselink"].Data;
                }
                return _datas["link"].Data;
            }
            return null;
        }

        /// <summary>
        /// GetData에서 백그라운드 형식으로 도메인 정보를 가져올 때, 실행되는 함수이다.
        /// </summary>
        /// <param name="sender">BackgroundWorker</param>
        /// <param name="e">도메인 정보</param>
        private void DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread, so the table and IsGroup are filled off the calling
            // thread. Lookups should happen after the completion handler has run.
            string domain = e.Argument as String;

            RestClient client = new RestClient(_uri);
            RestRequest req = new RestRequest("wpf/gateway/getinfo_new", Method.POST);

            Cryptor cryptor = new Cryptor();

            // A value from CreateIV(32) is sent as the "key" parameter with key_type "v2",
            // alongside the domain encrypted by Encrypt256.
            String iv = cryptor.CreateIV(32);
            String enc_domain = cryptor.Encrypt256(domain);

            req.AddParameter("key_type", "v2");
            req.AddParameter("key", iv);
            req.AddParameter("domain", enc_domain);

            try
            {
                IRestResponse response = client.Execute(req);

                // A transport failure, a non-200 status or a recorded exception is logged and
                // rethrown as ApplicationException, so it reaches the error result below.
                if (response.ResponseStatus != ResponseStatus.Completed ||
                    response.StatusCode != HttpStatusCode.OK ||
                    response.ErrorException != null)
                {
                    String log = String.Format("[RestStatus] ResponseStatus : {0}, StatusCode : {1}", response.ResponseStatus, response.StatusCode);
                    Logger.Error(response.Content);
                    Logger.Error(response.ErrorMessage);
                    Logger.Error(response.ErrorException);
                    throw new ApplicationException(log, response.ErrorException);
                }

                // The raw response bytes are parsed as XML with a domaininfo root. A missing root
                // makes Element return null, and the following call throws into the catch blocks.
                Stream stream = new MemoryStream(response.RawBytes);

                var reader = System.Xml.XmlReader.Create(stream);
                var doc = XDocument.Load(reader);

                var nodes = doc.Element("domaininfo").Elements();

                foreach (var node in nodes)
                {

                    // The urls element holds one child per view code, each with viewcode, path and
                    // type sub-elements. The viewcode text becomes the key, and a missing
                    // sub-element throws.
                    if (node.Name == "urls")
                    {
                        var viewcodes = node.Elements();
                        foreach (var viewcode in viewcodes)
                        {
                            PrefixViewCode data = new PrefixViewCode();
                            data.Data = viewcode.Element("path").Value;
                            data.Type = viewcode.Element("type").Value;
                            _datas.Add(viewcode.Element("viewcode").Value, data);
                        }
                        continue;
                    }

                    // Every other child is stored under its local name with its text as Data. This
                    // is where the "domain" and "prefix" entries used below come from.
                    PrefixViewCode dom_data = new PrefixViewCode();
                    dom_data.Data = node.Value;
                    _datas.Add(node.Name.LocalName, dom_data);
                }

                //link 정보는 그룹웨어의 경우 소속+도메인 형식으로 설정
                String data_link;
                // The link is chosen in order. First, the fixed groupware domain maps to the fixed
                // messenger address and sets IsGroup. Second, a non-empty prefix is placed before
                // the domain with a dot, so prefix "abc" puts "abc." ahead of the domain.
                // Otherwise the bare domain is used. A missing "domain" or "prefix" entry throws
                // and ends as an error result.
                if (_datas["domain"].Data.Equals("groupware.example"))
                {
                    data_link = "http://messenger.example";
                    IsGroup = true;
                }
                else if (_datas["prefix"].Data.Length > 0)
                {
                    data_link = String.Format("http://{0}.{1}", _datas["prefix"].Data, _datas["domain"].Data);
                }
                else
                {
                    data_link = String.Format("http://{0}", _datas["domain"].Data);
                }
                PrefixViewCode link= new PrefixViewCode();
                link.Data = data_link;
                _datas.Add("link", link);

                // The remaining entries are constants. baselink and msgrpclink are full addresses;
                // the others are paths without a host. Callers look them up by these exact key
                // strings, including "serachlink".
                PrefixViewCode baselink = new PrefixViewCode();
                baselink.Data = "http://messenger.example";
                _datas.Add("baselink", baselink);

                PrefixViewCode msgrpclink = new PrefixViewCode();
                msgrpclink.Data = "https://msgrpc.example";
                _datas.Add("msgrpclink", msgrpclink);

                PrefixViewCode mobilelist = new PrefixViewCode();
                mobilelist.Data = "/message/msgrpc/DeviceList"; 
                _datas.Add("mobilelist", mobilelist);

                PrefixViewCode systeminfo = new PrefixViewCode();
                systeminfo.Data = "/message/msgrpc/SystemInfo";
                _datas.Add("systeminfo", systeminfo);

                PrefixViewCode favoriteslist = new PrefixViewCode();
                favoriteslist.Data = "/favorites/List";
                _datas.Add("favoriteslist", favoriteslist);

                PrefixViewCode serachlink = new PrefixViewCode();
                serachlink.Data = "/message/msgrpc/Search";
                _datas.Add("serachlink", serachlink);


                PrefixViewCode zookeeperlink = new PrefixViewCode();
                zookeeperlink.Data = "/GetServerInfo";
                _datas.Add("zookeeperlink", zookeeperlink);

                // Success is reported only after every entry has been added.
                e.Result = new NetResult(Protocol.PREFIX, NetStatus.NO_ERROR, null);
            }
            catch (ApplicationException ae)
            {
                Logger.Error(ae.Message);
                // Both catch blocks give the same error result. Entries added before the failure
                // stay in the table until InitPrefix clears it.
                e.Result = new NetResult(Protocol.PREFIX, NetStatus.ERROR, null);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                e.Result = new NetResult(Protocol.PREFIX, NetStatus.ERROR, null);
            }
        }

        
        
        //인스턴스
        static public Prefix Instance()
        {
            // The single shared instance, created on first use through the private constructor.
            return Singleton<Prefix>.Instance;
        }

    }
}

/*
 * Tests of the memo client against the REST gateway, each built the same way: set the shared
 * sign-in state, stand up a fake server that records requests and returns a canned JSON envelope,
 * call PaperService (or the read-receipts view model) once or several times, then assert on the
 * recorded fields and on what was parsed from the reply. SignedIn must run before any call,
 * because the requests are built from the Auth singleton. Fields merges query string and form, so
 * GET, PUT, POST and DELETE requests are all checked the same way. AttachmentServer replaces the
 * process-wide default web proxy, and its using block is the only span in which that change holds.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using Messenger.Commons;
using Messenger.Models;
using Messenger.ViewModels;
using Messenger.Views;
using Newtonsoft.Json.Linq;
using Xunit;
using SearchOption = Messenger.ViewModels.SearchOption;

namespace Messenger.Tests
{
    /// <summary>
    /// Papers (memos) against the REST gateway http://messenger.example/. PaperViewModel and
    /// PaperBackupViewModel hold Visibility fields, SendingPaperViewModel and ReadPaperViewModel a
    /// window or that view model, so none of them loads under Mono: the tests call PaperService the
    /// way those view models do (the values they pass are named at each call). Only the read
    /// receipts' view model loads, and its test goes through it. The backup file download
    /// (download.zenvoza.co.kr) is left out.
    /// </summary>
    public class PaperTests
    {
        /// <summary>
        /// Writes the shared Auth singleton that every request's encrypted credentials come from.
        /// With ishid true the login counts as a group login, and the credentials test expects the
        /// group field to carry an encrypted root group id.
        /// </summary>
        private static void SignedIn(bool ishid = false)
        {
            Auth.Instance().Authkey = "session-key";
            Auth.Instance().OnlyId = "kim";
            Auth.Instance().Domain = "company.example";
            Auth.Instance().Ishid = ishid;
        }

        /// <summary>The request's fields: the query string of a GET or DELETE, the form of a body.</summary>
        private static NameValueCollection Fields(FakeRequest request)
        {
            // HttpUtility.ParseQueryString on an empty query returns an empty collection, so a
            // request that has only a body still gets a collection to which its form can be added.
            NameValueCollection fields = HttpUtility.ParseQueryString(request.Url.Query);
            // The form is read only when there is a body. A GET with only a query string therefore
            // yields just its query fields.
            if (!String.IsNullOrEmpty(request.Body))
                fields.Add(request.Form);
            return fields;
        }

        private static void AssertCall(FakeRequest request, string method, string path)
        {
            Assert.Equal(method, request.Method);
            // GetLeftPart(Path) drops the query, so for example GET memo?page=2&page_size=15
            // matches the path "memo".
            Assert.Equal("http://messenger.example/" + path, request.Url.GetLeftPart(UriPartial.Path));
        }

        private static string Success(string result)
        {
            // The result is inserted as raw JSON text, not quoted. For example Success("{}") gives
            // {"resultCode":"SUCCESS","message":"success","result":{}}.
            return "{\"resultCode\":\"SUCCESS\",\"message\":\"success\",\"result\":" + result + "}";
        }

        /// <summary>Records every request and answers it with answer(request).</summary>
        private static FakeServer Server(List<FakeRequest> requests, Func<FakeRequest, string> answer)
        {
            return new FakeServer(request =>
            {
                // The server's handler can run on a different thread from the test, so adds are
                // locked. The test reads the list only after disposing the server.
                lock (requests)
                    requests.Add(request);
                return answer(request);
            });
        }

        [Fact]
        public void Paper_box_page_sends_box_page_filter_order_and_search_and_reads_the_counts()
        {
            // Called before the service is created so that the credentials are in place when the
            // request is built.
            SignedIn();
            var requests = new List<FakeRequest>();
            PaperResult page;
            using (Server(requests, request => Success("{\"total_cnt\":31,\"new_cnt\":4,\"data\":[{\"no\":\"901\",\"mc_no\":\"77\","
                + "\"mu_no\":\"78\",\"subject\":\"Budget\",\"sender_name\":\"Lee\",\"sender_no\":\"7003\",\"receiver_name\":\"Kim,Park\","
                + "\"memo_box_name\":\"S\",\"is_read\":\"N\",\"important\":\"Y\",\"is_attach\":\"Y\",\"send_date\":\"2024-05-02 09:30:00\"}]}")))
            {
                // Received notes, page 2 at 15 a page, unread only, by subject ascending, "budget" in the titles.
                page = new PaperService().GetPaperListAsync(new SearchOption
                {
                    PaperType = PaperType.Receive, PageNumber = 2, PageSize = 15, PaperSearchType = PaperSearchType.Title,
                    PaperFilterType = PaperFilterType.IsNew, OrderColType = OrderColType.Subject, OrderBy = OrderBy.Asc, SearchText = "budget"
                }).Result;
            }

            // Single also proves that one page request makes exactly one HTTP call.
            AssertCall(requests.Single(), "GET", "memo");
            NameValueCollection fields = Fields(requests[0]);
            // PaperType.Receive is sent as "R". The next test shows All as "T" and Send as "S".
            Assert.Equal("R", fields["memo_box_name"]);
            Assert.Equal("2", fields["page"]);
            Assert.Equal("15", fields["page_size"]);
            Assert.Equal("Y", fields["reset"]);
            Assert.Equal("is_new", fields["searchtype"]);
            Assert.Equal("subject", fields["orderby_col"]);
            Assert.Equal("asc", fields["orderby_type"]);
            // A search in one field sends "and". The every-field search in the next test sends
            // "or".
            Assert.Equal("and", fields["like_type"]);
            Assert.Equal("budget", fields["searchTitle"]);
            // Only the title is searched, so the content field is left out entirely rather than
            // sent empty.
            Assert.Null(fields["searchContent"]);

            // The counts come from total_cnt and new_cnt, not from the data array: the array here
            // holds one paper, yet the total is 31.
            Assert.Equal(31, page.TotalCount);
            Assert.Equal(4, page.NewCount);
            Paper paper = page.Papers.Single();
            Assert.Equal("901", paper.No);
            Assert.Equal("77", paper.McNo);
            // The reply's "N" and "Y" flags become booleans: is_read "N" gives false, important
            // and is_attach "Y" give true.
            Assert.False(paper.IsRead);
            Assert.True(paper.IsImportant);
            Assert.True(paper.IsAttach);
        }

        [Fact]
        public void Search_in_every_field_or_in_each_field_of_the_detailed_form()
        {
            SignedIn();
            var requests = new List<FakeRequest>();
            using (Server(requests, request => Success("{\"total_cnt\":0,\"new_cnt\":0,\"data\":[]}")))
            {
                PaperService service = new PaperService();
                // The normal search in every field (PaperViewModel's default PaperSearchType.All), the first box.
                service.GetPaperListAsync(new SearchOption { PaperType = PaperType.All, PageNumber = 1, PageSize = 10,
                    PaperSearchType = PaperSearchType.All, SearchText = "plan" }).Wait();
                // The detailed form: its four texts, blank ones left out, and no plain text.
                service.GetPaperListAsync(new SearchOption { PaperType = PaperType.Send, PageNumber = 1, PageSize = 10,
                    PaperSearchType = PaperSearchType.All, SearchText = "",
                    CombineSearch = new Dictionary<PaperSearchType, string> { { PaperSearchType.Sender, "Lee" },
                        { PaperSearchType.Receiver, "" }, { PaperSearchType.Title, "plan" }, { PaperSearchType.Content, " " } } }).Wait();
            }

            // Both searches are waited on in turn, so the request at index 0 is the every-field
            // search and the one at index 1 is the detailed form.
            NameValueCollection every = Fields(requests[0]);
            Assert.Equal("T", every["memo_box_name"]);
            Assert.Equal("or", every["like_type"]);
            foreach (string field in new[] { "searchSender", "searchReceiver", "searchTitle", "searchContent" })
                Assert.Equal("plan", every[field]);
            // No filter and no order leave their fields out.
            Assert.Null(every["searchtype"]);
            // With no OrderColType or OrderBy set, neither order field is sent, just as the filter
            // field is missing.
            Assert.Null(every["orderby_col"]);
            Assert.Null(every["orderby_type"]);

            NameValueCollection detail = Fields(requests[1]);
            Assert.Equal("S", detail["memo_box_name"]);
            // The detailed form sends no like_type at all.
            Assert.Null(detail["like_type"]);
            Assert.Equal("Lee", detail["searchSender"]);
            Assert.Equal("plan", detail["searchTitle"]);
            // The receiver text was "" and the content text " ". Both are dropped, so an entry
            // made only of spaces counts as blank.
            Assert.Null(detail["searchReceiver"]);
            Assert.Null(detail["searchContent"]);
        }

        [Fact]
        public void A_refused_or_failed_list_gives_no_page()
        {
            SignedIn();
            var option = new SearchOption { PaperType = PaperType.All, PageNumber = 1, PageSize = 10 };
            // A FAIL envelope produces a null page rather than an exception, so callers must test
            // the result for null.
            using (new FakeServer(request => "{\"resultCode\":\"FAIL\",\"message\":\"expired\",\"result\":null}"))
                Assert.Null(new PaperService().GetPaperListAsync(option).Result);
            // The handler throws FakeStatusException with 500, and the list still comes back null
            // instead of faulting the task.
            using (new FakeServer(request => { throw new FakeStatusException(500, "down"); }))
                Assert.Null(new PaperService().GetPaperListAsync(option).Result);
        }

        /// <summary>
        /// key_type=v2, a fresh key, and auth_key, user_id and domain encrypted with it; group is
        /// empty, or the selected group encrypted for a group (Ishid) login. The RestSharp calls
        /// (Paper.FillDefaultParams) and the hand-built DELETE bodies carry the same.
        /// </summary>
        [Fact]
        public void Every_call_carries_the_encrypted_credentials()
        {
            var requests = new List<FakeRequest>();
            UiThread.Run(() => Messenger.Networks.Transport.Instance());   // Office makes Transport, whose timer belongs to the UI thread
            // Office is a singleton shared with other tests, so its root group map is saved here
            // and put back in finally.
            Dictionary<int, string> roots = Office.Instance().RootGroupIdDic;
            try
            {
                using (Server(requests, request => Success("{\"total_cnt\":0,\"new_cnt\":0,\"data\":[]}")))
                {
                    SignedIn();
                    new PaperService().GetPaperListAsync(new SearchOption { PaperType = PaperType.All, PageNumber = 1, PageSize = 10 }).Wait();
                    new PaperService().DeletePapersAsync(new[] { "901" });
                    // The first two calls run as a plain login and the last two as a group login.
                    // The loop's i < 2 split below depends on this order.
                    SignedIn(ishid: true);
                    // A group login reads the root group at key 0, so "grp-hq" is the value the
                    // group field must decrypt to.
                    Office.Instance().RootGroupIdDic = new Dictionary<int, string> { { 0, "grp-hq" } };
                    new PaperService().DeletePapersAsync(new[] { "902" });
                    new PaperService().GetPaperListAsync(new SearchOption { PaperType = PaperType.All, PageNumber = 1, PageSize = 10 }).Wait();
                }
            }
            finally
            {
                // Restoring the map and a plain login keeps this test's group login from leaking
                // into later tests that use the same singletons.
                Office.Instance().RootGroupIdDic = roots;
                SignedIn();
            }

            Cryptor cryptor = new Cryptor();
            for (int i = 0; i < requests.Count; i++)
            {
                NameValueCollection fields = Fields(requests[i]);
                string key = fields["key"];
                Assert.Equal("v2", fields["key_type"]);
                // Each request carries its own 32-character key, and every encrypted field of that
                // request decrypts with it.
                Assert.Equal(32, key.Length);
                Assert.Equal("session-key", cryptor.Decrypt256(fields["auth_key"], key));
                Assert.Equal("kim", cryptor.Decrypt256(fields["user_id"], key));
                Assert.Equal("company.example", cryptor.Decrypt256(fields["domain"], key));
                // Under a plain login the group field is sent as an empty string, not encrypted.
                // Under a group login it is encrypted with the same per-request key as the other
                // fields.
                if (i < 2)
                    Assert.Equal("", fields["group"]);
                else
                    Assert.Equal("grp-hq", cryptor.Decrypt256(fields["group"], key));
            }
            // The method order confirms the split used above: GET and DELETE were sent before the
            // switch to a group login, DELETE and GET after it.
            Assert.Equal(new[] { "GET", "DELETE", "DELETE", "GET" }, requests.Select(r => r.Method));
        }

        [Fact]
        public void Checked_papers_are_marked_read_starred_and_deleted()
        {
            SignedIn();
            var requests = new List<FakeRequest>();
            using (Server(requests, request => Success("{}")))
            {
                PaperService service = new PaperService();
                service.ReadPapersAsync(new[] { "901", "902" });
                // The star goes on ("Y") for a paper that has none; anything but Y or N sends nothing.
                service.StampImportantPaperAsync("901", "y");
                // "maybe" is neither Y nor N, so this call produces no request. The count of 3
                // below depends on that.
                service.StampImportantPaperAsync("901", "maybe");
                service.DeletePapersAsync(new[] { "901", "902" });
            }

            // Three requests: the read, the one valid star, and the delete.
            Assert.Equal(3, requests.Count);
            AssertCall(requests[0], "PUT", "memo");
            Assert.Equal("901,902", Fields(requests[0])["memo_nos"]);
            AssertCall(requests[1], "PUT", "memo/901");
            // The lowercase "y" arrives as uppercase "Y".
            Assert.Equal("Y", Fields(requests[1])["star"]);
            AssertCall(requests[2], "DELETE", "memo");
            Assert.Equal("901,902", Fields(requests[2])["memo_nos"]);
        }

        [Fact]
        public void Opening_a_paper_reads_its_detail_and_forwarding_gets_its_files_serial()
        {
            SignedIn();
            var requests = new List<FakeRequest>();
            Paper paper;
            UploadInfo forward;
            // The handler routes on the path: /memo/901 gets the detail reply, and any other path
            // gets the forward-serial reply.
            using (Server(requests, request => request.Url.AbsolutePath == "/memo/901"
                ? Success("{\"no\":\"901\",\"mc_no\":\"77\",\"mu_no\":\"78\",\"subject\":\"Budget\",\"content\":\"Line 1\\nLine 2\","
                    + "\"sender_name\":\"Lee\",\"sender_no\":\"7003\",\"receiver_name\":\"Kim\",\"receiver_no\":\"7001\",\"is_read\":\"Y\","
                    + "\"file_list\":[{\"no\":\"5\",\"file_name\":\"plan.xlsx\",\"file_size\":\"2048\",\"attach_no\":3}]}")
                : Success("{\"upload_serial\":\"SER-9\",\"files\":[{\"no\":\"5\",\"file_name\":\"plan.xlsx\",\"file_size\":\"2048\"}],"
                    + "\"attach_file_total_size\":2048,\"attach_file_total_cnt\":1}")))
            {
                paper = new PaperService().DetailPaperAsync("901").Result;
                // ReadPaperViewModel's forward: the serial for the paper's mc_no.
                forward = new PaperService().GetSerialNumberForTossAsync(paper.McNo).Result;
            }

            AssertCall(requests[0], "GET", "memo/901");
            Assert.Equal("Budget", paper.Subject);
            // The JSON escape \n in the reply becomes a real newline in Content.
            Assert.Equal("Line 1\nLine 2", paper.Content);
            Assert.Equal("7003", paper.SenderNo);
            Assert.Equal("78", paper.MuNo);
            AttachedFile file = paper.FileList.Single();
            Assert.Equal("5", file.No);
            // The reply's file_size is the string "2048" and is parsed into the number 2048.
            Assert.Equal(2048, file.FileSize);

            // The forward path is built from the paper's mc_no (77), not from its no (901).
            AssertCall(requests[1], "GET", "memo/77/forward");
            Assert.Equal("SER-9", forward.UploadSerial);
            Assert.Equal("plan.xlsx", forward.AttachFiles.Single().FileName);
        }

        [Fact]
        public void Attachment_downloads_one_file_or_all_as_a_zip()
        {
            SignedIn();
            FileParameter one;
            FileParameter all;
            // The quoted, percent-encoded file name goes with the is_utf8_filename=1 flag that the
            // request sends, which the name assertion below checks.
            using (AttachmentServer server = new AttachmentServer("attachment; filename=\"%ED%9A%8C%EC%9D%98%20plan.xlsx\"", "PK-bytes"))
            {
                one = new PaperService().DownLoadAttachFileAsync("77", "5", false).Result;
                // Because the request passes through a proxy, its request line carries the
                // absolute URL, so the full URL can be compared.
                Assert.Equal("POST http://messenger.example/web/memo/filedown", server.RequestLine);
                Assert.Equal("77", server.Part("memo_no"));
                Assert.Equal("5", server.Part("file_no"));
                Assert.Equal("1", server.Part("is_utf8_filename"));
                // auth_key decrypts with the key sent in the same multipart form.
                Assert.Equal("session-key", new Cryptor().Decrypt256(server.Part("auth_key"), server.Part("key")));
            }
            // Each AttachmentServer answers a single connection, so the second download needs a
            // new instance.
            using (AttachmentServer server = new AttachmentServer("attachment; filename=\"all.zip\"", "ZIP"))
            {
                // ReadPaperViewModel passes the whole list as one zip: file_no is a single space.
                all = new PaperService().DownLoadAttachFileAsync("77", "5", true).Result;
                // The zip download uses a different endpoint from the single-file download.
                Assert.Equal("POST http://messenger.example/web/memo/zip_filedown", server.RequestLine);
                Assert.Equal(" ", server.Part("file_no"));
            }

            // The name is URL-decoded (is_utf8_filename) and unquoted.
            Assert.Equal("회의 plan.xlsx", one.FileName);
            // The file bytes are exactly the body the proxy sent after its headers.
            Assert.Equal("PK-bytes", Encoding.UTF8.GetString(one.File));
            Assert.Equal("all.zip", all.FileName);
        }

        [Fact]
        public void Read_receipts_list_each_receiver_and_when_they_read()
        {
            SignedIn();
            var requests = new List<FakeRequest>();
            PaperUnreadUsersDetailViewModel receipts;
            using (Server(requests, request => "{\"resultCode\":\"SUCCESS\",\"message\":\"\",\"result\":["
                + "{\"receiver_no\":\"7001\",\"receiver_name\":\"Kim\",\"read_date\":\"2024-05-02 10:00:00\"},"
                + "{\"receiver_no\":\"7002\",\"receiver_name\":\"Park\",\"read_date\":\"\"}]}"))
            {
                // What PaperWindow's read-date click opens for a paper sent to several people (its mc_no).
                receipts = new PaperUnreadUsersDetailViewModel("77");
            }

            // The view model's constructor alone makes exactly one request; nothing further is
            // called on it.
            AssertCall(requests.Single(), "GET", "memo/77/read-receipts");
            Assert.Equal(new[] { "Kim", "Park" }, receipts.UserPaperReadTimes.Select(x => x.ReceiverName));
            Assert.Equal("2024-05-02 10:00:00", receipts.UserPaperReadTimes[0].ReadDate);
            // A receiver who has not read the memo keeps an empty string, not null.
            Assert.Equal("", receipts.UserPaperReadTimes[1].ReadDate);
        }

        /// <summary>
        /// The calls with which SendingPaperViewModel sends a note (that view model cannot load under
        /// Mono, so the order of the calls is its own and is followed through the code): a file goes up
        /// under the note's serial, a removed one is cancelled under it, and the note carries the serial
        /// and its receivers.
        /// </summary>
        [Fact]
        public void Paper_files_go_up_under_the_serial_that_the_note_carries()
        {
            SignedIn();
            var requests = new List<FakeRequest>();
            JObject sent;
            using (Server(requests, request =>
            {
                // The method and path together form the route key, because the same path
                // (/memo/file) is used by POST for upload and by DELETE for cancel.
                string path = request.Method + " " + request.Url.AbsolutePath;
                if (path == "GET /memo/upload_serial")
                    return Success("{\"upload_serial\":\"SER-1\"}");
                if (path == "POST /memo/file")
                    return Success("{\"attach_no\":\"11\"}");
                if (path == "POST /memo")
                    return Success("{\"sender_memo_user_content_no\":\"950\"}");
                return Success("{}");
            }))
            {
                PaperService service = new PaperService();
                // The service returns the raw reply text, so the serial is read from
                // result.upload_serial of the parsed envelope.
                string serial = (string)JObject.Parse(service.GetSerialNumberForFileAsync().Result)["result"]["upload_serial"];
                string attached = (string)JObject.Parse(service.RequestAttachFileAsync(Encoding.UTF8.GetBytes("alpha"), serial, "a.txt").Result)["result"]["attach_no"];
                // Cancels attachment 11, which was just returned as attach_no. The assertions
                // below expect DELETE /memo/file/11 carrying the serial.
                service.CancelFileAttachAsync(serial, attached, 5);
                sent = service.SendPaperAsync("Plan", "See the file", serial, new[] { "7002", "7003" }).Result;
            }

            // Finds the one request with this method and path. Single fails if there are none or
            // several.
            Func<string, FakeRequest> call = path => requests.Single(r => r.Method + " " + r.Url.AbsolutePath == path);
            // In the multipart body the part named upload_serial is followed by a blank line and
            // then its value.
            Assert.Contains("name=\"upload_serial\"\r\n\r\nSER-1", call("POST /memo/file").Body);
            Assert.Contains("filename=\"a.txt\"", call("POST /memo/file").Body);
            Assert.Contains("alpha", call("POST /memo/file").Body);
            Assert.Equal("SER-1", Fields(call("DELETE /memo/file/11"))["upload_serial"]);
            NameValueCollection note = Fields(call("POST /memo"));
            Assert.Equal("Plan", note["subject"]);
            Assert.Equal("See the file", note["content"]);
            // The receivers are sent as one comma-joined field.
            Assert.Equal("7002,7003", note["receiver_no"]);
            Assert.Equal("SER-1", note["upload_serial"]);
            Assert.Equal("950", (string)sent["result"]["sender_memo_user_content_no"]);
        }

        /// <summary>
        /// PaperBackupViewModel: the backup's state (CheckBackupStatus), the request for a chosen
        /// period (BackupDownloadDowork), its files, and the expiry of a backup (CheckAndDeleteBackup).
        /// </summary>
        [Fact]
        public void Backup_is_requested_by_mail_and_period_then_listed_and_expired()
        {
            SignedIn();
            var requests = new List<FakeRequest>();
            JObject state;
            List<BackupFileInfo> files;
            JObject expired;
            using (Server(requests, request =>
            {
                string path = request.Method + " " + request.Url.AbsolutePath;
                // The status check and the file list differ only by the trailing slash:
                // /memo/backup/ here, /memo/backup below.
                if (path == "GET /memo/backup/")
                    return "{\"resultCode\":\"RUN\",\"message\":\"running\",\"result\":{\"data\":[{\"backup_info_no\":\"31\"}]}}";
                if (path == "GET /memo/backup")
                    return Success("{\"data\":[{\"no\":\"1\",\"backup_info_no\":\"31\",\"download_key\":\"DK-31\","
                        + "\"real_file_name\":\"memo.zip\",\"store_file_name\":\"memo_31.zip\",\"file_size\":\"4096\"}]}");
                return Success("{}");
            }))
            {
                PaperService service = new PaperService();
                // A RUN envelope is returned as parsed JSON, not as null, so the caller can read
                // the backup's state from resultCode.
                state = service.CheckPaperBackup("", PaperType.Receive).Result;
                // A Select period sends all "N" with both dates. true becomes modify_basic_email
                // "T".
                service.RequestBackup("kim", "mail.example", PaperType.Receive, true, BackupPeriodType.Select, "2024-01-01", "2024-03-31").Wait();
                // An All period sends all "Y" and no dates. false becomes "N".
                service.RequestBackup("kim", "mail.example", PaperType.All, false, BackupPeriodType.All, "2024-01-01", "2024-03-31").Wait();
                files = service.GetBackupFileInfo(PaperType.Receive);
                expired = service.ExpireBackup("31");
                // A number that is not one sends nothing.
                Assert.Null(service.ExpireBackup("31x"));
            }

            Assert.Equal("R", Fields(requests[0])["c_type"]);
            Assert.Equal("RUN", (string)state["resultCode"]);

            AssertCall(requests[1], "POST", "memo/backup");
            NameValueCollection chosen = Fields(requests[1]);
            Assert.Equal("kim", chosen["user_email_id"]);
            Assert.Equal("mail.example", chosen["user_email_domain"]);
            Assert.Equal("R", chosen["c_type"]);
            Assert.Equal("T", chosen["modify_basic_email"]);
            Assert.Equal("N", chosen["all"]);
            Assert.Equal("2024-01-01", chosen["start_date"]);
            Assert.Equal("2024-03-31", chosen["end_date"]);
            NameValueCollection whole = Fields(requests[2]);
            Assert.Equal("T", whole["c_type"]);
            Assert.Equal("N", whole["modify_basic_email"]);
            Assert.Equal("Y", whole["all"]);
            // With the whole period, start_date (and end_date) are left out.
            Assert.Null(whole["start_date"]);

            AssertCall(requests[3], "GET", "memo/backup");
            BackupFileInfo file = files.Single();
            Assert.Equal("DK-31", file.DownloadKey);
            Assert.Equal("memo_31.zip", file.StoreFileName);
            Assert.Equal("4096", file.FileSize);

            // The backup number appears both in the path and as the backup_info_no field.
            AssertCall(requests[4], "DELETE", "memo/backup/31");
            Assert.Equal("31", Fields(requests[4])["backup_info_no"]);
            Assert.Equal("SUCCESS", (string)expired["resultCode"]);
            // Five requests: the state check, two backup requests, the file list and one expiry.
            // "31x" added none.
            Assert.Equal(5, requests.Count);
        }

        /// <summary>
        /// The attachment download reads the file name from Content-Disposition, which FakeServer does
        /// not send: this loopback proxy answers one multipart POST with that header and the file.
        /// </summary>
        private sealed class AttachmentServer : IDisposable
        {
            /// <summary>
            /// Port 0 lets the operating system pick a free port, which is then read back from
            /// LocalEndpoint.
            /// </summary>
            private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
            /// <summary>
            /// Captured when the object is created, so that Dispose can put back whatever proxy was
            /// in place before.
            /// </summary>
            private readonly IWebProxy _previousProxy = WebRequest.DefaultWebProxy;
            private readonly Thread _thread;
            /// <summary>
            /// Written by the background thread and read by Part only after Join has returned.
            /// </summary>
            private string _body;

            public AttachmentServer(string disposition, string file)
            {
                _listener.Start();
                // The process-wide default proxy now points at this listener, so the client's
                // request for messenger.example arrives here.
                WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", ((IPEndPoint)_listener.LocalEndpoint).Port);
                // A background thread, so a test that never sends a request does not keep the
                // process alive.
                _thread = new Thread(() => Answer(disposition, file)) { IsBackground = true };
                _thread.Start();
            }

            /// <summary>
            /// Set before the response is written, so it is ready by the time the client has its
            /// reply.
            /// </summary>
            public string RequestLine { get; private set; }

            /// <summary>The value of the form part with this name.</summary>
            public string Part(string name)
            {
                // Waits up to 20 seconds for the one request to be read and answered, and fails
                // with "no request" if it is not.
                Assert.True(_thread.Join(TimeSpan.FromSeconds(20)), "no request");
                string start = "name=\"" + name + "\"\r\n\r\n";
                // The value starts after name="x" and the blank line, and runs until the next
                // "\r\n--" boundary. For example, file_no followed by a single space yields " ".
                int from = _body.IndexOf(start, StringComparison.Ordinal) + start.Length;
                return _body.Substring(from, _body.IndexOf("\r\n--", from, StringComparison.Ordinal) - from);
            }

            private void Answer(string disposition, string file)
            {
                // Accepts exactly one connection. After that the thread ends and later connections
                // are never answered.
                using (TcpClient client = _listener.AcceptTcpClient())
                using (Stream stream = client.GetStream())
                {
                    var headers = new List<string>();
                    // Header lines are read until the blank line that ends them. The request line
                    // is headers[0].
                    for (string line = ReadLine(stream); line != ""; line = ReadLine(stream))
                        headers.Add(line);
                    string[] request = headers[0].Split(' ');
                    // "Content-Length:" is 15 characters long, so Substring(15) leaves the number,
                    // which Trim cleans of spaces.
                    int length = Int32.Parse(headers.First(h => h.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)).Substring(15).Trim());
                    // A client that sends Expect: 100-continue waits before sending its body. The
                    // interim 100 reply lets it go on.
                    if (headers.Any(h => h.Equals("Expect: 100-continue", StringComparison.OrdinalIgnoreCase)))
                        Write(stream, Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
                    byte[] body = new byte[length];
                    // Read can return fewer bytes than asked for, so the loop repeats until all
                    // Content-Length bytes are in.
                    for (int read = 0; read < length;)
                        read += stream.Read(body, read, length - read);
                    _body = Encoding.UTF8.GetString(body);
                    RequestLine = request[0] + " " + request[1];

                    byte[] content = Encoding.UTF8.GetBytes(file);
                    // The exact Content-Length together with Connection: close tells the client
                    // where the file ends.
                    Write(stream, Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/octet-stream\r\nContent-Disposition: "
                        + disposition + "\r\nContent-Length: " + content.Length + "\r\nConnection: close\r\n\r\n"));
                    Write(stream, content);
                }
            }

            private static void Write(Stream stream, byte[] bytes)
            {
                stream.Write(bytes, 0, bytes.Length);
            }

            /// <summary>
            /// Reads one byte at a time so that no body bytes after the headers are consumed into a
            /// buffer. It drops \r and stops at \n or at end of stream.
            /// </summary>
            private static string ReadLine(Stream stream)
            {
                var line = new StringBuilder();
                for (int b = stream.ReadByte(); b >= 0 && b != '\n'; b = stream.ReadByte())
                    if (b != '\r')
                        line.Append((char)b);
                return line.ToString();
            }

            public void Dispose()
            {
                // The proxy is put back before the listener stops, so later requests do not go to
                // a closed port.
                WebRequest.DefaultWebProxy = _previousProxy;
                _listener.Stop();
            }
        }
    }
}

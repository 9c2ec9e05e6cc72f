/*
 * Hosts one web page in a popup window for a given mode (message box, read, send, SMS, user info
 * or a plain link) and keeps that popup's position across runs. The constructor sets the title,
 * restores a saved position from the registry and starts a five-second timer. One of the Call...
 * methods then builds the page address and navigates, sending encrypted fields either as a form
 * POST or in a query string. The window stays hidden until SetWindowSize runs, which happens when
 * the page calls JSCallbacks, when the timer fallback fires, or from CallLink. Closing ends in
 * Window_Closing, which saves the position and raises CloseWebBrowserEvent with the window key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Text;
using Messenger.Models;
using Messenger.Commons;
using Messenger.Commons.Utils;
using RestSharp;
using System.Runtime.Serialization.Json;
using System.Diagnostics;

namespace Messenger.Views
{
    public partial class WebBrowserWindow : Window
    {
        #region 변수
        /// <summary>
        /// Fallback timer: if nothing has sized and shown the window within five seconds of
        /// construction, Load_Tick does it with fixed sizes. SetWindowSize and both close paths
        /// stop it.
        /// </summary>
        public DispatcherTimer _LoadTimer;
        /// <summary>
        /// Raised from CallClose with a WebBrowserWindowArgs whose Key is _winKey.
        /// </summary>
        public EventHandler CloseWebBrowserEvent = null;
        private MainWindow _parent;
        /// <summary>
        /// Identifies what the window shows. It is a fixed key for the message box, "ReadMsgWin" or
        /// "SendPaperWin" plus the message number, a time stamp for SMS, the user number for user
        /// info, or the full address for a plain link. It is encrypted into the page request and
        /// returned in the close event.
        /// </summary>
        private string _winKey;
        /// <summary>
        /// Mode set at construction. It picks the title, the registry value names, the size
        /// adjustments in SetWindowSize and what CallClose saves. SetWindowSize overwrites it with
        /// the mode passed in.
        /// </summary>
        private string _mode;
        /// <summary>
        /// Extra request headers for the POST navigations. The form-urlencoded type matches the
        /// body that MakeParameter builds.
        /// </summary>
        const string _header = "CACHE-CONTROL: NO-CACHE\r\nContent-Type: application/x-www-form-urlencoded\r\n";
        #endregion

        #region 생성자
        public WebBrowserWindow(MainWindow parent, String mode)
        {
            _parent = parent;
            _mode = mode;

            InitializeComponent();


            // 웹브라우저창 캡션 셋팅
            string _left = "default";
            string _top = "default";
            // Modes not listed here, such as the one used for a plain link, keep both "default"
            // markers. They therefore get no title here and start centred.
            if (mode.CompareTo("MsgBox") == 0)
            {
                TitleText.Text = (string)FindResource("STR_TITLE_PAPERBOX");
                this.Title = (string)FindResource("STR_TITLE_PAPERBOX");

                _left = Messenger.Models.Setting.Instance().LoadRegistry("SETTINGS", "MsgBoxLeft") as string;
                _top = Messenger.Models.Setting.Instance().LoadRegistry("SETTINGS", "MsgBoxTop") as string;
            }
            else if (mode.CompareTo("ReadMsg") == 0)
            {
                TitleText.Text = (string)FindResource("STR_TITLE_READPAPER");
                this.Title = (string)FindResource("STR_TITLE_READPAPER");
                _left = Messenger.Models.Setting.Instance().LoadRegistry("SETTINGS", "ReadMsgLeft") as string;
                _top = Messenger.Models.Setting.Instance().LoadRegistry("SETTINGS", "ReadMsgTop") as string;
            }
            else if (mode.CompareTo("SendMsg") == 0)
            {
                TitleText.Text = (string)FindResource("STR_TITLE_SENDPAPER");
                this.Title = (string)FindResource("STR_TITLE_SENDPAPER");
                _left = Messenger.Models.Setting.Instance().LoadRegistry("SETTINGS", "SendMsgLeft") as string;
                _top = Messenger.Models.Setting.Instance().LoadRegistry("SETTINGS", "SendMsgTop") as string;
            }
            else if (mode.CompareTo("SMS") == 0)
            {
                TitleText.Text = (string)FindResource("STR_TITLE_SMS");
                this.Title = (string)FindResource("STR_TITLE_SMS");
                _left = Messenger.Models.Setting.Instance().LoadRegistry("SETTINGS", "SMSLeft") as string;
                _top = Messenger.Models.Setting.Instance().LoadRegistry("SETTINGS", "SMSTop") as string;
            }
            else if (mode.CompareTo("UserInfo") == 0)
            {
                TitleText.Text = (string)FindResource("STR_TITLE_USERINFO");
                this.Title = (string)FindResource("STR_TITLE_USERINFO");
                _left = Messenger.Models.Setting.Instance().LoadRegistry("SETTINGS", "UserInfoLeft") as string;
                _top = Messenger.Models.Setting.Instance().LoadRegistry("SETTINGS", "UserInfoTop") as string;
            }

            // 창 셋팅
            if (_left == "default" || _top == "default")
            {
                // If either half of the position is still "default", the window is centred.
                // Otherwise both saved strings are parsed as doubles; for example, "120" and "80"
                // place the window at 120,80.
                this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            }
            else
            {
                this.Left = Convert.ToDouble(_left);
                this.Top = Convert.ToDouble(_top);
            }

            // Gives the page's script access to a JSCallbacks that holds both this window and the
            // main window.
            myBrowser.ObjectForScripting = new Messenger.Views.JSCallbacks(this, parent);

            // The timer starts before any page has been requested. The window is not shown until
            // SetWindowSize runs.
            _LoadTimer = new DispatcherTimer();
            _LoadTimer.Tick += Load_Tick;
            _LoadTimer.Interval = TimeSpan.FromSeconds(5);
            _LoadTimer.Start();
        }
        #endregion

        #region 이벤트 처리
        private void Load_Tick(Object sender, EventArgs e)
        {
            // Only the three message modes have a fallback size. For SMS, UserInfo or other modes
            // the tick does nothing, and the timer keeps firing every five seconds until
            // SetWindowSize or a close stops it. These sizes skip TransfromSize, unlike the sizes
            // sent by the page through CB_WindowSize.
            if (_mode.Equals("MsgBox") == true)
            {
                SetWindowSize(_mode, "portal.example", 778, 519);
            }
            else if (_mode.Equals("ReadMsg") == true)
            {
                SetWindowSize(_mode, "portal.example", 441, 520);
            }
            else if (_mode.Equals("SendMsg") == true)
            {
                SetWindowSize(_mode, "portal.example", 448, 488);
            }
        }

        public void Flash()
        {
            // Takes the Win32 handle of this WPF window and passes it to
            // NativeMethods.FlashWindow. WindowInteropHelper only has a non-zero handle once the
            // window's source exists.
            WindowInteropHelper wih = new WindowInteropHelper(this);
            IntPtr hWnd = wih.Handle;
            HwndSource source = HwndSource.FromHwnd(hWnd);
            NativeMethods.FlashWindow(source.Handle, true);
        }

        #endregion

        #region 창 처리

        private void OnKeyHandle(object sender, KeyEventArgs e)
        {
            // ESC 키 입력 시 Pop Up 창 닫기
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                // Setting Handled stops the Escape key from reaching further handlers once closing
                // has started.
                CloseWebBrowserWindow();
                e.Handled = true;
            }
        }

        public void CloseWebBrowserWindow()
        {
            // Stops the timer first so that Load_Tick cannot show a closing window. Window_Closing
            // stops it again, because Alt+F4 or the system menu close the window without coming
            // through here.
            if (_LoadTimer.IsEnabled == true)
            {
                _LoadTimer.Stop();
            }

            this.Close();
        }
        #endregion 

        #region 메시지박스,쪽지, 송신확인,사용자정보
        private System.Uri GetLinkUri(string viewcode, string param)
        {
            // Builds the address in one of three ways. For an inmail account it uses the "link"
            // prefix. When Ishid is set, it uses a fixed office host plus the selected group id.
            // Otherwise it uses that host plus the account domain. In every case the page path
            // comes from Prefix by viewcode, and the finished parameter string follows "?". With
            // RelativeOrAbsolute, a bad prefix gives a relative Uri instead of an exception, and
            // callers check for that.
            if (Auth.Instance().IsInmail)
            {
                return new System.Uri(Prefix.Instance().GetData("link") + Prefix.Instance().GetData(viewcode) + "?" + param, UriKind.RelativeOrAbsolute);
            }
            else if (Auth.Instance().Ishid)
            {
                return new System.Uri("https://office.example/" + Office.Instance().SelectedGroupId() + Prefix.Instance().GetData(viewcode) + "?" + param, UriKind.RelativeOrAbsolute);
            }
            else
            {
                    return new System.Uri("https://office.example/" + Auth.Instance().Domain + Prefix.Instance().GetData(viewcode) + "?" + param, UriKind.RelativeOrAbsolute);
            }
        }

        /// <summary>
        /// Joins the entries into "k1=v1&amp;k2=v2" in enumeration order; an empty dictionary gives
        /// "". Values are escaped (the Base64 of the encrypted ones holds '+', '/' and '='); keys
        /// are written as they are.
        /// </summary>
        private string MakeParameter(Dictionary<string, string> data)
        {

            int i = 0;
            StringBuilder result = new StringBuilder();
            foreach (var items in data)
            {
                result.AppendFormat("{0}={1}", items.Key, Uri.EscapeDataString(items.Value));

                // The counter adds "&" after every entry except the last. For example, key_type=v2
                // and windowkey=abc give "key_type=v2&windowkey=abc", with no trailing separator.
                if (i < data.Count - 1)
                {
                    result.Append("&");
                }
                i++;
            }
            return result.ToString();
        }


        // 쪽지함 web page 조립
        public void CallTotalPaperBox()
        {
            string SUrl, param;
            System.Uri uri;

            // Appserver Prefix 받아옴
           
            SUrl = Prefix.Instance().GetTypeLink("memo_list") + Prefix.Instance().GetData("memo_list");
            // The address is the type link for memo_list joined to its page path. If the joined
            // string is not an absolute URI, an error box is shown over the main window and
            // nothing is loaded.
            uri = new System.Uri(SUrl, UriKind.RelativeOrAbsolute);

            if (uri.IsAbsoluteUri == false)
            {
                ConfirmBoxWindow.Show((Window)_parent, (string)FindResource("STR_ERROR_ALARM"), (string)FindResource("STR_WEB_ERROR"), true, false);
                return;
            }

            // Fixed key, so every message-box request carries the same windowkey value.
            _winKey = "portal.example";
            Dictionary<string, string> dic = new Dictionary<string, string>();
            Messenger.Commons.Cryptor cryptor = new Messenger.Commons.Cryptor();
            // Each call uses a new Cryptor. The 'key' field holds a new CreateIV(32) value
            // unencrypted, key_type "v2" is also sent as plain text, and every other field goes
            // through Encrypt256.
            dic["key"] = cryptor.CreateIV(32);
            dic["auth_key"] = cryptor.Encrypt256(Messenger.Models.Auth.Instance().Authkey);
            dic["windowkey"] = cryptor.Encrypt256(_winKey);
            dic["user_id"] = cryptor.Encrypt256(Messenger.Models.Auth.Instance().OnlyId);
            dic["domain"] = cryptor.Encrypt256(Messenger.Models.Auth.Instance().Domain);
            dic["key_type"] = "v2";
            // The group field is added only when Ishid is set, taken from the group currently
            // selected in Office.
            if (Messenger.Models.Auth.Instance().Ishid)
            {
                dic["group"] = cryptor.Encrypt256(Messenger.Models.Office.Instance().SelectedGroupId());
            }
            param = MakeParameter(dic);
            // ASCII is enough for the body because MakeParameter escapes every value and every key
            // here is an ASCII literal. Posting with _header sends the fields as a form body
            // rather than in the address.
            byte[] postDataBytes = Encoding.ASCII.GetBytes(param);
            myBrowser.Navigate(uri, null, postDataBytes, _header);
        }
        // 쪽지 읽기 웹페이지 조립
        public void CallReadPaper(string no, string group)
        {
            string SUrl, param;
            System.Uri uri;

            // Appserver Prefix 받아옴
           
            SUrl = Prefix.Instance().GetTypeLink("memo_view") + Prefix.Instance().GetData("memo_view");
            uri = new System.Uri(SUrl, UriKind.RelativeOrAbsolute);
            
            if (uri.IsAbsoluteUri == false)
            {
                ConfirmBoxWindow.Show((Window)_parent, (string)FindResource("STR_ERROR_ALARM"), (string)FindResource("STR_WEB_ERROR"), true, false);
                return;
            }

            // Keyed by message number; for example, no "57" gives "ReadMsgWin57", so each message
            // read gets its own key, which is also sent encrypted as 'no'.
            _winKey = "ReadMsgWin" + no;
            Dictionary<string, string> dic = new Dictionary<string, string>();
            Messenger.Commons.Cryptor cryptor = new Messenger.Commons.Cryptor();
            dic["key"] = cryptor.CreateIV(32);
            dic["auth_key"] = cryptor.Encrypt256(Messenger.Models.Auth.Instance().Authkey);
            dic["no"] = cryptor.Encrypt256(no);
            dic["windowkey"] = cryptor.Encrypt256(_winKey);
            dic["user_id"] = cryptor.Encrypt256(Messenger.Models.Auth.Instance().OnlyId);
            dic["domain"] = cryptor.Encrypt256(Messenger.Models.Auth.Instance().Domain);
            dic["key_type"] = "v2";
            if (Messenger.Models.Auth.Instance().Ishid)
            {
                dic["group"] = cryptor.Encrypt256(Messenger.Models.Office.Instance().SelectedGroupId());
            }
            param = MakeParameter(dic);
            byte[] postDataBytes = Encoding.ASCII.GetBytes(param);
            myBrowser.Navigate(uri, null, postDataBytes, _header);
        }


        // 쪽지 보내기 웹페이지 조립
        public void CallSendPaper(string userSeq, string msgNo, string msgType, string group)
        {
            string SUrl, param;
            System.Uri uri;

            // Appserver Prefix 받아옴
            SUrl = Prefix.Instance().GetTypeLink("memo_sent_view") + Prefix.Instance().GetData("memo_sent_view");
           
            uri = new System.Uri(SUrl, UriKind.RelativeOrAbsolute);

            if (uri.IsAbsoluteUri == false)
            {
                ConfirmBoxWindow.Show((Window)_parent, (string)FindResource("STR_ERROR_ALARM"), (string)FindResource("STR_WEB_ERROR"), true, false);
                return;
            }

            // Keyed by msgNo; for example, "SendPaperWin57". The form also carries the message
            // type, the message number and the user sequence, each encrypted separately.
            _winKey = "SendPaperWin" + msgNo;
            Dictionary<string, string> dic = new Dictionary<string, string>();

            Messenger.Commons.Cryptor cryptor = new Messenger.Commons.Cryptor();
            dic["key"] = cryptor.CreateIV(32);
            dic["auth_key"] = cryptor.Encrypt256(Messenger.Models.Auth.Instance().Authkey);
            dic["type"] = cryptor.Encrypt256(msgType);
            dic["no"] = cryptor.Encrypt256(msgNo);
            dic["fk_user_info_no"] = cryptor.Encrypt256(userSeq);
            dic["windowkey"] = cryptor.Encrypt256(_winKey);
            dic["user_id"] = cryptor.Encrypt256(Messenger.Models.Auth.Instance().OnlyId);
            dic["domain"] = cryptor.Encrypt256(Messenger.Models.Auth.Instance().Domain);
            dic["key_type"] = "v2";
            if (Messenger.Models.Auth.Instance().Ishid)
            {
                dic["group"] = cryptor.Encrypt256(Messenger.Models.Office.Instance().SelectedGroupId());
            }
            param = MakeParameter(dic);
            byte[] postDataBytes = Encoding.ASCII.GetBytes(param);
            myBrowser.Navigate(uri, null, postDataBytes, _header);
        }
        #endregion

        #region Mobile
        // 사용자 SMS 보내기
        public void CallSendSMS(string phone, string groupNo)
        {
            // The key is the current time as hhmmssffff: a 12-hour clock down to ten-thousandths
            // of a second. For example, 14:05:09.1234 gives "0205091234".
            _winKey = String.Format("{0:hhmmssffff}", DateTime.Now);
            Dictionary<string, string> dic = new Dictionary<string, string>();

            Cryptor cryptor = new Cryptor();
            dic["key"] = cryptor.CreateIV(32);
            dic["auth_key"] = cryptor.Encrypt256(Auth.Instance().Authkey);
            dic["page_gubun"] = cryptor.Encrypt256("smspopup");
            dic["windowkey"] = cryptor.Encrypt256(_winKey);
            dic["key_type"] = "v2";
            // user_no is sent only when the phone is non-empty. With "", the page receives no
            // number.
            if (phone.CompareTo("") != 0)
            {
                dic["user_no"] = cryptor.Encrypt256(phone);
            }
            // Unlike the message pages, this builds a GET address through GetLinkUri with the
            // parameters in the query string, and navigates without a body or extra headers.
            System.Uri uri = GetLinkUri("link_key", this.MakeParameter(dic));
            if (uri.IsAbsoluteUri == false)
            {
                ConfirmBoxWindow.Show((Window)_parent, (string)FindResource("STR_ERROR_ALARM"), (string)FindResource("STR_WEB_ERROR"), true, false);
                return;
            }
            myBrowser.Navigate(uri);
        }

         // 사용자 정보
        public void CallUserInfo(string userNo, string groupSeq)
        {
            // The user number itself is the window key, so it is sent twice: once as
            // fk_user_info_no and once as windowkey, each encrypted separately.
            _winKey = userNo;
            Dictionary<string, string> dic = new Dictionary<string, string>();
            Cryptor cryptor = new Cryptor();
            dic["key"] = cryptor.CreateIV(32);
            dic["auth_key"] = cryptor.Encrypt256(Auth.Instance().Authkey);
            dic["fk_user_info_no"] = cryptor.Encrypt256(userNo);
            dic["windowkey"] = cryptor.Encrypt256(_winKey);
            dic["key_type"] = "v2";
            System.Uri uri = GetLinkUri("memberview", this.MakeParameter(dic));
            if (uri.IsAbsoluteUri == false)
            {
                ConfirmBoxWindow.Show((Window)_parent, (string)FindResource("STR_ERROR_ALARM"), (string)FindResource("STR_WEB_ERROR"), true, false);
                return;
            }

            myBrowser.Navigate(uri);
        }

        // 일반 링크
        /// <summary>
        /// Any other page (MainWindow.WebLinkOpen, WebHardOpen): it opens at once at a fixed size,
        /// centred, and its place is not saved.
        /// </summary>
        public void CallLink(System.Uri uri)
        {
            // The whole absolute address becomes the key, while the title shows only its host.
            // Sizing right after Navigate shows the window at 1024 by 700 before the page finishes
            // loading, and also stops the load timer.
            _winKey = uri.AbsoluteUri;
            TitleText.Text = uri.Host;
            this.Title = uri.Host;
            myBrowser.Navigate(uri);
            SetWindowSize(_mode, _winKey, 1024, 700);
        }

        #endregion

        #region 창 위치 처리
        // 웹브라우저창 사이즈 조절
        public void SetWindowSize(string mode, string winKey, double width, double height)
        {
            // Any explicit sizing replaces the five-second fallback, so the timer is stopped
            // first.
            if (_LoadTimer.IsEnabled == true)
            {
                _LoadTimer.Stop();
            }

            Logger.Debug("SetWindowSize Start");

            // The mode passed in replaces the stored one, and CallClose later uses it to choose
            // which registry values to save.
            _mode = mode;
            double captionHeight = System.Windows.SystemParameters.CaptionHeight;
            double fixedFrameHorizontalBorderHeight = System.Windows.SystemParameters.FixedFrameHorizontalBorderHeight;
            double resizeFrameHorizontalBorderHeight = System.Windows.SystemParameters.ResizeFrameHorizontalBorderHeight;
            // Converts page size to window size. With, say, CaptionHeight 23,
            // FixedFrameHorizontalBorderHeight 3 and ResizeFrameHorizontalBorderHeight 4,
            // minusWidth = 3*2 + 4 - 1 = 9 and plusHeight = 23 + 6 + 4 + 10 = 43. A 441 by 520
            // page then gives a 450 by 563 window.
            double minusWidth = fixedFrameHorizontalBorderHeight * 2 + resizeFrameHorizontalBorderHeight - 1;
            double plusHeight = captionHeight + fixedFrameHorizontalBorderHeight * 2 + resizeFrameHorizontalBorderHeight + 10;    

            // The message modes use the size as given. SMS is made 15 narrower and 60 taller, so
            // 448 by 488 becomes 433 by 548 before the frame is added. UserInfo is made 6 wider.
            if (mode.CompareTo("MsgBox") == 0 || mode.CompareTo("ReadMsg") == 0 || mode.CompareTo("SendMsg") == 0)
            {
            }
            else if (mode.CompareTo("SMS") == 0)
            {
                width = width - 15;
                height = height + 60;
            }
            else if (mode.CompareTo("UserInfo") == 0)
            {
                width = width + 6;
            }
            // Convert.ToInt16 rounds to the nearest whole number (halves to even) and throws
            // OverflowException above 32767. The outer border gets the same size as the window.
            this.Height = Convert.ToInt16(height + plusHeight);
            this.Width = Convert.ToInt16(width + minusWidth); ;

            MainBorder.Height = Convert.ToInt16(height + plusHeight);
            MainBorder.Width = Convert.ToInt16(width + minusWidth);

            System.Windows.Size desktopSize = GlobalFunc.GetWindowsSize();
            // A left edge at or left of 0 snaps to 0. A left edge within 50 of the desktop's right
            // side is moved so the window ends at that side; for example, a 1920-wide desktop with
            // Left 1880 and Width 450 gives Left 1470. Top works the same way with a 200 margin.
            if (this.Left <= 0)
            {
                this.Left = 0;
            }
            else if (this.Left >= desktopSize.Width - 50)
            {
                this.Left = desktopSize.Width - this.Width;
            }
            if (this.Top <= 0)
            {
                this.Top = 0;
            }
            else if (this.Top >= desktopSize.Height - 200)
            {
                this.Top = desktopSize.Height - this.Height;
            }

            // The constructor and the Call... methods do not show the window themselves. It
            // becomes visible and takes focus here.
            this.Visibility = System.Windows.Visibility.Visible;
            Show();
            this.Focus();

            Logger.Debug("SetWindowSize End");
        }
        public void CallClose()
        {
            // A null or empty mode skips saving but still raises the close event below.
            if (_mode != "" && _mode != null)
            {
                // 설정 저장
                if (_mode.CompareTo("MsgBox") == 0)
                {
                    // Each mode saves its own pair of registry values, which the constructor reads
                    // back next time. Left is raised to the primary screen's working-area left
                    // edge if it lies further left. A Top below the working-area bottom is saved
                    // as that bottom minus 100; for example, bottom 1040 and Top 1100 store 940.
                    // Other positions are saved as they are.
                    if (Left < System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Left)
                    {
                        Messenger.Models.Setting.Instance().SaveRegistry("SETTINGS", "MsgBoxLeft", System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Left);
                    }
                    else
                    {
                        Messenger.Models.Setting.Instance().SaveRegistry("SETTINGS", "MsgBoxLeft", Left);
                    }

                    if (Top > System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Bottom)
                    {
                        Messenger.Models.Setting.Instance().SaveRegistry("SETTINGS", "MsgBoxTop", System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Bottom - 100);
                    }
                    else
                    {
                        Messenger.Models.Setting.Instance().SaveRegistry("SETTINGS", "MsgBoxTop", Top);
                    }
                }
                else if (_mode.CompareTo("ReadMsg") == 0)
                {
                    if (Left < System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Left) 
                    {
                        Messenger.Models.Setting.Instance().SaveRegistry("SETTINGS", "ReadMsgLeft", System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Left);
                    }
                    else
                    {
                        Messenger.Models.Setting.Instance().SaveRegistry("SETTINGS", "ReadMsgLeft", Left);
                    }
                    
                    if (Top > System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Bottom)
                    {
                        Messenger.Models.Setting.Instance().SaveRegistry("SETTINGS", "ReadMsgTop", System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Bottom - 100);
                    }
                    else
                    {
                        Messenger.Models.Setting.Instance().SaveRegistry("SETTINGS", "ReadMsgTop", Top);
                    }
                }
                else if (_mode.CompareTo("SendMsg") == 0)
                {
                    if (Left < System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Left)
                    {
                        Messenger.Models.Setting.Instance().SaveRegistry("SETTINGS", "SendMsgLeft", System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Left);
                    }
                    else
                    {
                        Messenger.Models.Setting.Instance().SaveRegistry("SETTINGS", "SendMsgLeft", Left);
                    }
                    
                    if (Top > System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Bottom)
                    {
                        Messenger.Models.Setting.Instance().SaveRegistry("SETTINGS", "SendMsgTop", System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Bottom - 100);
                    }
                    else
                    {
                        Messenger.Models.Setting.Instance().SaveRegistry("SETTINGS", "SendMsgTop", Top);
                    }
                }
                else if (_mode.CompareTo("SMS") == 0)
                {
                    if (Left < System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Left)
                    {
                        Messenger.Models.Setting.Instance().SaveRegistry("SETTINGS", "SMSLeft", System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Left);
                    }
                    else
                    {
                        Messenger.Models.Setting.Instance().SaveRegistry("SETTINGS", "SMSLeft", Left);
                    }
                   
                    if (Top > System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Bottom)
                    {
                        Messenger.Models.Setting.Instance().SaveRegistry("SETTINGS", "SMSTop", System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Bottom - 100);
                    }
                    else
                    {
                        Messenger.Models.Setting.Instance().SaveRegistry("SETTINGS", "SMSTop", Top);
                    }
                }
                else if (_mode.CompareTo("UserInfo") == 0)
                {
                    if (Left < System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Left)
                    {
                        Messenger.Models.Setting.Instance().SaveRegistry("SETTINGS", "UserInfoLeft", System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Left);
                    }
                    else
                    {
                        Messenger.Models.Setting.Instance().SaveRegistry("SETTINGS", "UserInfoLeft", Left);
                    }

                    if (Top > System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Bottom)
                    {
                        Messenger.Models.Setting.Instance().SaveRegistry("SETTINGS", "UserInfoTop", System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Bottom - 100);
                    }
                    else
                    {
                        Messenger.Models.Setting.Instance().SaveRegistry("SETTINGS", "UserInfoTop", Top);
                    }
                }
            }
            // Two full collections around WaitForPendingFinalizers let the second pass reclaim
            // objects that were released by finalizers run after the first.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            // CloseWebBrowserEvent is invoked directly, so a handler must be attached before the
            // window closes. Its Key tells the handler which popup closed.
            Messenger.Models.WebBrowserWindowArgs arg = new Models.WebBrowserWindowArgs();
            arg.Key = _winKey;
            this.CloseWebBrowserEvent(this, arg);
        }
        #endregion

        #region 기타 이벤트 처리

        private void OnCloseBtn_Click(object sender, RoutedEventArgs e)
        {
            CloseWebBrowserWindow();
        }

        /// <summary>
        /// Dragging by the status bar moves the window. DragMove needs the left button to be down,
        /// which this event guarantees.
        /// </summary>
        private void StatusBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Every close ends here, including the Close call in CloseWebBrowserWindow, so the
            // position is saved and the event raised on each close.
            if (_LoadTimer.IsEnabled == true)
            {
                _LoadTimer.Stop();
            }
            this.CallClose();
        }

        private void wb_LoadCompleted(object sender, NavigationEventArgs e)
        {
            // After each load, turns off scrolling on the document root through the browser's
            // execScript, so the page is clipped to the size set by SetWindowSize.
            String script = "document.documentElement.style.overflow ='hidden'";            
            WebBrowser wb = (WebBrowser)sender;
            wb.InvokeScript("execScript", new Object[] { script, "JavaScript" });
        }

        private void OnMinWindowBtn_click(object sender, RoutedEventArgs e)
        {
              WindowState = WindowState.Minimized;
        }

        #endregion
    }
}

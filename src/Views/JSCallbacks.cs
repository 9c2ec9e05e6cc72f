/*
 * Exposes methods that script in the hosted page can call, and passes each one on to either the
 * popup that holds the page or the main messenger window. Arguments arrive as script values and
 * are turned into strings or doubles before they are passed on. Every callback returns true to the
 * page.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using Messenger.Models;
using Messenger.Commons;

namespace Messenger.Views
{
    /// <summary>
    /// ComVisible is required because the WPF WebBrowser only accepts a COM-visible object as
    /// ObjectForScripting, and the page reaches that object through window.external.
    /// </summary>
    [ComVisible(true)]
    [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
    public class JSCallbacks
    {
        #region 변수
        private MainWindow _mainWin;
        private WebBrowserWindow _webBrowserWin;
        #endregion

        #region 생성자
        public JSCallbacks(WebBrowserWindow webWin, MainWindow mainWin)
        {
            _webBrowserWin = webWin;
            _mainWin = mainWin;
        }
        #endregion

        #region 자바스크립트 콜백
        /// <summary>
        /// Returns true unconditionally, so a page can call it to learn that it is running inside
        /// this window.
        /// </summary>
        public bool CB_IsOurCustomBrowser()
        {
            return true;
        }

        public bool CB_WindowSize(object mode, object winKey, object width, object height)
        {
            Logger.Debug("CB_WindowSize");
            // Width and height go through TransfromSize with the hosting window before
            // SetWindowSize adds the frame size. SetWindowSize also stops the fallback load timer
            // and shows the window.
            double tWidth = Commons.Utils.GlobalFunc.TransfromSize(_webBrowserWin, Convert.ToDouble(width));
            double tHeight = Commons.Utils.GlobalFunc.TransfromSize(_webBrowserWin, Convert.ToDouble(height));

            Logger.Debug("CB_WindowSize w:{0}, h:{1}", tWidth, tHeight);
            _webBrowserWin.SetWindowSize(mode.ToString(), winKey.ToString(), tWidth, tHeight);

            return true;
        }

        public bool CB_ReadMsg(object msgNo, object group)
        {
            Logger.Debug("CB_ReadMsg");
            _mainWin.CallReadPaper(msgNo.ToString(), group.ToString(), false, true);
            return true;
        }

        public bool CB_SendMsg(object userSeq, object msgNo, object msgType, object group)
        {
            Logger.Debug("CB_SendMsg");
            _mainWin.CallSendPaper(userSeq.ToString(), msgNo.ToString(), msgType.ToString(), group.ToString());
            return true;
        }



        public bool CB_Chatting(string sUserAccount)
        {
            _mainWin.CallChatting(sUserAccount);
            return true;
        }

        public bool CB_Sendmail(string sUserAccount)
        {
            _mainWin.WebLinkOpen("mailsend", false, sUserAccount);
            return true;
        }

        public bool CB_SendSMS(string sUserAccount, string sHpNumber, string sGroup)
        {
            _mainWin.CallSendSMS(sHpNumber, sGroup);
            return true;
        }


        /// <summary>
        /// Both arguments are ignored. Closing goes through CloseWebBrowserWindow, so the position
        /// is saved and the close event is raised, exactly as with the Esc key.
        /// </summary>
        public bool CB_Close(object winMode, object winkey)
        {
            _webBrowserWin.CloseWebBrowserWindow();
            return true;
        }
        #endregion
    }
}

/*
 * Holds the messenger's user settings as public fields and persists them as string values under a
 * fixed per-user registry path, with one sub-key per section such as GENERAL, USER, ALERT, MULTI,
 * MESSAGECHAT and SETTINGS. SaveRegistry, LoadRegistry, LoadRegistryNames and DeleteRegistry all
 * prepend the same base path, so callers pass only the section name. AllLoadRegistry fills the
 * fields in one pass. For most entries it reads the stored value and, when that value is absent,
 * writes a default back so the next run finds it. Booleans are stored as "1"/"0" text and numbers
 * as their ToString text. The shared instance comes from Instance, which reaches the private
 * constructor through Singleton.
 */
using System;
using System.Windows;
using System.IO;
using System.Windows.Threading;
using System.Configuration;

using Microsoft.Win32;

using Messenger.Commons;
using Messenger.Commons.Utils;


namespace Messenger.Models
{
    public class Setting
    {
        //General
        public String SetSystemInfoTime;
        public String LastLoginID; //마지막으로 로그인한 ID
        public String UserID;     //아이디
        public String UserPassword;  //패스워드
        public bool UserIDSave;    //아이디 저장여부
        public String LogoutTime;
        /// <summary>
        /// Filled from GENERAL/SESSION_ENDING_TIME. It becomes DateTime.MinValue when that value is
        /// absent or unparsable.
        /// </summary>
        public DateTime SessionEndingTime; // 세션 종료 시간.
        public bool SessionEndingStatus;   // 세션 상태. ( 도큐먼트에서 꺼지기 직전에 수정될 수 있다. )
        public String TreeStyle;
        public String FontFamilyName;		 //글꼴
        public String FontColor;		     //색깔
        public String FontSize;				  //크기
        public String FontWeight;            //볼드체
        public String FontStyle;             //기울임꼴
        public String Underline;             //Underline
        public String Strikethrough;       //Strikethrough
        public bool AutoWin;					//자동실행 여부
        public bool AutoLogin;				    //자동로그인 여부
        public bool AutoOut;					//부재중 자동설정 여부
        public bool WebHardLink;				//웹하드 on/off
        public bool ChatSave;					//자동메시지 채팅저장여부 
        public String ChatSavePath;			//대화내용 자동 저장경로
        public String FileSavePath;			//파일 자동 수신경로
        /// <summary>
        /// Set to 0 when CHATTINGMODE is absent. A stored value is parsed as an integer.
        /// </summary>
        public int ChatUI;					//채팅표시방식 
        public String AutoAbsenttime;			//자동 부재중 전환
        public String DefaultGroup;				//창 시작 기본 상태
        public bool NoticeChat;         //대화 수신 알림
        public bool NoticeUser;					//사용자 상태 알림
        public bool NoticeChatViewRun;			//대화시작 알림시 자동실행 여부
        public bool FlashStatusBar;				//메시지 수신시 작업표시줄 알림
        public bool NoticePaperViewRun;			//메시지 수신 알림시 자동실행 여부
        public int NoticePaperViewSet;			//메시지창 미리보기 설정
        /// <summary>
        /// Kept as text. AllLoadRegistry replaces any stored value of 5 or less with "3".
        /// </summary>
        public string ScrollSeconds;				//READ화면 필드 세로 스크롤 보여지는 주기가 기본 3초이지만 사용자가 설정할 수 있는 옵션
        public bool NoticeSound;				//알림 소리여부
        public bool NoticeMobileAlarm;			//모바일 PUSH알림 수신 여부

        //MUlti
        public int OtherLinkBrowser;			//기타 링크 클릭시 브라우저 선택
        public int SelectLanguage;				//언어 선택
        /// <summary>
        /// The four menu slots each pair a menu key with an image path. Only the first two ever
        /// receive defaults from AllLoadRegistry.
        /// </summary>
        public String FirstMenu;
        public String FirstMenuImage;
        public String SecondMenu;
        public String SecondMenuImage;
        public String ThirdMenu;
        public String ThirdMenuImage;
        public String FourthMenu;
        public String FourthMenuImage;

        //SETTINGS
        //MainForm
        public String MainWidth;
        public String MainHeight;
        public String MainLeft;
        public String MainTop;
        public String MainState;
        //ConverSation
        public String ConverSationState;
        public String ConverSationWidth;
        public String ConverSationHeight;
        public String ConverSationLeft;
        public String ConverSationTop;
        //MsgBox
        public String MsgBoxTop;
        public String MsgBoxLeft;
        //ReadMsg
        public String ReadMsgTop;
        public String ReadMsgLeft;
        //SendMsg
        public String SendMsgTop;
        public String SendMsgLeft;
        //SMSWindow
        public String SMSTop;
        public String SMSLeft;
        //UserInfo
        public String UserInfoTop;
        public String UserInfoLeft;
        //ImagePreview
        public String ImagePreviewState;
        public String ImagePreviewLeft;
        public String ImagePreviewTop;
        public String ImagePreviewWidth;
        public String ImagePreviewHeight;

        /// <summary>
        /// The horizontal start point from GlobalFunc as last saved. AllLoadRegistry compares it
        /// with the current one to decide whether saved window positions are still valid.
        /// </summary>
        public String WidthStartPosition;



        /// <summary>
        /// Private, so the object is created only through Instance(), which invokes this
        /// constructor by reflection.
        /// </summary>
        private Setting() {
            
        }


        /// <summary>
        /// Only the exact text "1" gives true. Null, "0", "true" or any other text gives false,
        /// which matches the "1"/"0" that SaveRegistry writes for bools.
        /// </summary>
        private bool StringToBool(String str) {
            if (str != null && str.CompareTo("1") == 0) {
                return true;
            } else {
                return false;
            }
        }

        /// <summary>
        /// Current User 영역에 객체를 저장
        /// </summary>
        /// <param name="subKey">HKCU 하위 레지스트리 Path</param>
        /// <param name="name">저장될 attribute 명</param>
        /// <param name="objectData">저장할 data, bool, int, double, string 과 같은 primitive data type 만 지원한다.</param>
        /// <returns></returns>
        public Object  SaveRegistry(String subKey, String name, Object objectData) {
            // Converts objectData to the text written: a bool becomes "1"/"0", a String is used as
            // is, and Int32 or Double go through ToString. Any other type, or null, is written as
            // an empty string.
            String data = "";

            if (objectData is bool) {
                if (!((bool)objectData)) {
                    data = "0";
                } else {
                    data = "1";
                }
            } else if(objectData is String) {
                data = objectData as String;
            } else if(objectData is Int32 || objectData is Double) {
                data = objectData.ToString();
            }

            // Every helper prepends this same base path, so a section such as "GENERAL" lands in a
            // sub-key of that name under the Setting key of HKEY_CURRENT_USER.
            subKey = "Software\\Zenvoza\\Messenger\\Setting\\" + subKey;

            // Opened writable, and created when it doesn't exist yet, so saving never depends on
            // an earlier load.
            RegistryKey key = Registry.CurrentUser.OpenSubKey(subKey, true);

            if (key == null) {
                key = Registry.CurrentUser.CreateSubKey(subKey);
            } 

            // Always written as a string value, so LoadRegistry later returns it as a String.
            key.SetValue(name, data);

            // Returns objectData itself, not the converted text. This lets AllLoadRegistry save a
            // default and assign it in one expression: SaveRegistry("GENERAL", "AUTOABSENTTIME",
            // "10") as String yields "10".
            return objectData;
        }

        /// <summary>
        /// Current User 영역에서 restore data를 불러옴
        /// </summary>
        /// <param name="subKey">HKCU 하위 레지스트리 Path</param>
        /// <param name="name">불러올 attribute 명</param>
        /// <returns></returns>
        public Object LoadRegistry(String subKey, String name) {
            // Returns null both when the sub-key is missing and when the value name is absent.
            // AllLoadRegistry treats null as "use the default".
            subKey = "Software\\Zenvoza\\Messenger\\Setting\\" + subKey; 

            RegistryKey key  =  Registry.CurrentUser.OpenSubKey(subKey, true);

            // A missing sub-key is created empty as a side effect, and null is returned without
            // reading anything.
            if(key == null) {
                Registry.CurrentUser.CreateSubKey(subKey);
                return null;
            }

            // Returns the raw registry object. Values written by SaveRegistry are strings, which
            // is why callers cast with "as String".
            return key.GetValue(name);
        }

        /// <summary>
        /// Current User 영역에서 subKey 에 저장된 attribute 명 목록을 불러옴
        /// </summary>
        /// <param name="subKey">HKCU 하위 레지스트리 Path</param>
        /// <returns></returns>
        public String[] LoadRegistryNames(String subKey) {
            // Gives an empty array rather than null when the sub-key doesn't exist. Unlike
            // LoadRegistry, it does not create the key.
            subKey = "Software\\Zenvoza\\Messenger\\Setting\\" + subKey;

            RegistryKey key = Registry.CurrentUser.OpenSubKey(subKey, true);

            if(key == null) {
                return new String[0];
            }

            return key.GetValueNames();
        }

        /// <summary>
        /// Current User에 데이터 를 삭제한다.
        /// </summary>
        /// <param name="subKey">HKCU 하위 레지스트리 Path</param>
        /// <param name="name">삭제할 attribute 명</param>
        public void DeleteRegistry(String subKey, String name)
        {
            // A missing sub-key returns quietly. A missing value name makes DeleteValue throw,
            // which is caught and logged, so such errors never reach the caller.
            try
            {
                subKey = "Software\\Zenvoza\\Messenger\\Setting\\" + subKey;
                RegistryKey key = Registry.CurrentUser.OpenSubKey(subKey, true);
                if (key == null) { return; }
                key.DeleteValue(name);
            }
            catch(Exception e)
            {
                Logger.Error(e);
            }
        }

        /// <summary>
        /// 설정값 load
        /// registry 를 통해 값이 없으면 기본값으로 세팅하고,
        /// 있다면 값을 읽는 형태.
        /// </summary>
        public void AllLoadRegistry() {

            // The current start point is compared with the stored one. When they differ, or the
            // stored text is not a number, bWSP_Change is set. The flag later forces every saved
            // Left/Top window position back to "default", while sizes and window states are kept.
            System.Windows.Point mainPoint = GlobalFunc.GetStartPoint();

            WidthStartPosition = LoadRegistry("SETTINGS", "WidthStartPoint") as String;
            if (WidthStartPosition == null)
            {
                WidthStartPosition = SaveRegistry("SETTINGS", "WidthStartPoint", mainPoint.X) as String;
            }
            bool bWSP_Change = false;
            double storedStartX;
            // Example: a stored "0" and a current X of 1920 differ, so the flag is set. Equal
            // values leave it false and the saved positions are used.
            if(!Double.TryParse(WidthStartPosition, out storedStartX) || mainPoint.X != storedStartX)
            {
                bWSP_Change = true;
                WidthStartPosition = SaveRegistry("SETTINGS", "WidthStartPoint", mainPoint.X) as String;
            }

            //General
            SetSystemInfoTime = LoadRegistry("GENERAL", "SETSYSTEMINFOTIME") as String;
            if (SetSystemInfoTime == null) {
                SetSystemInfoTime = "";
            }

            LastLoginID = LoadRegistry("USER", "LastLoginID") as String;
            if (LastLoginID == null) {
                LastLoginID = "";
            }

            UserID = LoadRegistry("USER", "Account") as String;
            if (UserID == null) {
                UserID = "";
            }

            LogoutTime = LoadRegistry("GENERAL", "LOGOUTTIME") as String;
            if (LogoutTime == null) {
                LogoutTime = "";
            }

            // An empty or missing tree style is replaced with OrganizationTreeViewItem and saved.
            TreeStyle = LoadRegistry("GENERAL", "TREESTYLE") as String;
            if (TreeStyle == "" || TreeStyle == null) {
                TreeStyle = SaveRegistry("GENERAL", "TREESTYLE", "OrganizationTreeViewItem") as String;
            }

            // Flags read straight through StringToBool are false when absent and are not written
            // back.
            AutoWin = StringToBool(LoadRegistry("GENERAL", "AUTORUN") as String);
            AutoLogin = StringToBool(LoadRegistry("GENERAL", "AUTOLOGIN") as String);
            // The stored password is read only while auto-login is on. Otherwise the stored
            // password is overwritten with an empty string and UserPassword becomes "".
            if (AutoLogin) {
                UserPassword = LoadRegistry("USER", "Password") as String;
                if (UserPassword == null) {
                    UserPassword = "";
                }
            } else {
                UserPassword = (Setting.Instance().SaveRegistry("USER", "Password", "") as String);
            }
            AutoOut = StringToBool(LoadRegistry("GENERAL", "AUTOABSENT") as String);
            WebHardLink = StringToBool(LoadRegistry("GENERAL", "WEBHARDWEB") as String);
            ChatSave = StringToBool(LoadRegistry("GENERAL", "AUTOMSGCHATSAVE") as String);

            // Both folders default to a subfolder of the user's Documents folder, named by a
            // localized application resource, and are created when missing. Any failure here, such
            // as an unknown resource key or a folder that cannot be created, blanks both paths,
            // even if only the second step failed.
            try
            {
                ChatSavePath = LoadRegistry("GENERAL", "CHATSAVEFOLDER") as String;
                if (ChatSavePath == "" || ChatSavePath == null)
                {
                    ChatSavePath = SaveRegistry("GENERAL", "CHATSAVEFOLDER",
                      System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal)
                      + "\\" + System.Windows.Application.Current.FindResource("STR_FOLDER_CHATTING")) as String;
                }


                // Creating the folder here means the saved path points to an existing directory
                // whenever this block completes.
                DirectoryInfo di = new DirectoryInfo(ChatSavePath);
                if (!di.Exists)
                {
                    di.Create();
                }

                FileSavePath = LoadRegistry("GENERAL", "SAVEFOLDER") as String;
                if (FileSavePath == "" || FileSavePath == null)
                {
                    FileSavePath = SaveRegistry("GENERAL", "SAVEFOLDER",
                        System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal)
                        + "\\" + System.Windows.Application.Current.FindResource("STR_FOLDER_FILE")) as String;
                }

                di = new DirectoryInfo(FileSavePath);
                if (!di.Exists)
                {
                    di.Create();
                }
            }
            catch(Exception ae)
            {
                Logger.Error(ae.Message.ToString());
                this.ChatSavePath = "";
                this.FileSavePath = "";
            }



            // An absent value means mode 0. A stored value goes through Convert.ToInt32, which
            // throws on non-numeric text.
            if (LoadRegistry("GENERAL", "CHATTINGMODE") == null)
            {
                ChatUI = 0; // 기본값.
            }
            else {
                ChatUI = Convert.ToInt32(LoadRegistry("GENERAL", "CHATTINGMODE") as String);
            }

            AutoAbsenttime = LoadRegistry("GENERAL", "AUTOABSENTTIME") as String;
            if (AutoAbsenttime == "" || AutoAbsenttime == null)
            {
                // The auto-absent time defaults to "10" and is saved.
                AutoAbsenttime = SaveRegistry("GENERAL", "AUTOABSENTTIME", "10") as String;
            }

            DefaultGroup = LoadRegistry("GENERAL", "DEFAULTGROUP") as String;
            if (DefaultGroup == "" || DefaultGroup == null)
            {
                // DEFAULTGROUP is saved as "" when missing. Later loads find it present but still
                // empty, so it is saved again.
                DefaultGroup = SaveRegistry("GENERAL", "DEFAULTGROUP", "") as String;
            }

            //Alert
            if (LoadRegistry("ALERT", "CHATNOTI") == null) {
                NoticeChat = StringToBool(SaveRegistry("ALERT", "CHATNOTI", "1") as String);
            }
            else {
                NoticeChat = StringToBool(LoadRegistry("ALERT", "CHATNOTI") as String);
            }

            NoticeUser = StringToBool(LoadRegistry("ALERT", "LOGINNOTI") as String);
            NoticeChatViewRun = StringToBool(LoadRegistry("ALERT", "QUICKSHOW") as String);
            
            if (LoadRegistry("ALERT", "FLASHSTATUSBAR") == null) {
                // The taskbar flash defaults to off ("0").
                FlashStatusBar = StringToBool(SaveRegistry("ALERT", "FLASHSTATUSBAR", "0") as String);
            } else {
                FlashStatusBar = StringToBool(LoadRegistry("ALERT", "FLASHSTATUSBAR") as String);
            }
            FlashStatusBar = StringToBool(LoadRegistry("ALERT", "FLASHSTATUSBAR") as String);
            
            // Auto-showing a received message defaults to on ("1").
            if (LoadRegistry("ALERT", "MSGRECVRUN") == null) {
                NoticePaperViewRun = StringToBool(SaveRegistry("ALERT", "MSGRECVRUN", "1") as String);
            } else {
                NoticePaperViewRun = StringToBool(LoadRegistry("ALERT", "MSGRECVRUN") as String);
            }
           
            // Convert.ToInt32 on a null string returns 0, so an absent MSGQUICKSHOW gives 0 and no
            // default is saved.
            NoticePaperViewSet = Convert.ToInt32(LoadRegistry("ALERT", "MSGQUICKSHOW") as String);

            // A missing value, or any stored value of 5 or less, is replaced and saved as "3". For
            // example, a stored "4" becomes "3", while a stored "8" is kept.
            if (LoadRegistry("ALERT", "POPUPTIME") == null || Convert.ToInt32(LoadRegistry("ALERT", "POPUPTIME") as String) <= 5) {
                ScrollSeconds = SaveRegistry("ALERT", "POPUPTIME", "3") as String;
            } else {
                ScrollSeconds = LoadRegistry("ALERT", "POPUPTIME") as String;
            }

            // The notification sound defaults to on.
            if (LoadRegistry("ALERT", "SOUNDNOTI") == null) {
                NoticeSound = StringToBool(SaveRegistry("ALERT", "SOUNDNOTI", "1") as String);
            } else {
                NoticeSound = StringToBool(LoadRegistry("ALERT", "SOUNDNOTI") as String);
            }
            // Mobile push receiving is false unless it has been saved as "1".
            NoticeMobileAlarm = StringToBool(LoadRegistry("ALERT", "MobileAppReceive") as String);

            //Multi
            if (LoadRegistry("MULTI", "BROWSERDEFAULT") == null) {
                OtherLinkBrowser = Convert.ToInt32(SaveRegistry("MULTI", "BROWSERDEFAULT", "1") as String);
            } else {
                OtherLinkBrowser = Convert.ToInt32(LoadRegistry("MULTI", "BROWSERDEFAULT") as String);
            }

            // The language index is 0 when absent and is not saved.
            if (LoadRegistry("MULTI", "SELECTLANGUAGE") == null) {
                SelectLanguage = 0;
            } else {
                SelectLanguage = Convert.ToInt32(LoadRegistry("MULTI", "SELECTLANGUAGE") as String);
            }
            // The chosen language is applied during loading, before the default chat font below is
            // read from application resources.
            App.languageChange(SelectLanguage);

            FirstMenu = LoadRegistry("MULTI", "FIRSTMENU") as String;
            FirstMenuImage = LoadRegistry("MULTI", "FIRSTMENUIMAGE") as String;
            SecondMenu = LoadRegistry("MULTI", "SECONDMENU") as String;
            SecondMenuImage = LoadRegistry("MULTI", "SECONDMENUIMAGE") as String;
            ThirdMenu = LoadRegistry("MULTI", "THIRDMENU") as String;
            ThirdMenuImage = LoadRegistry("MULTI", "THIRDMENUIMAGE") as String;
            FourthMenu = LoadRegistry("MULTI", "FOURTHMENU") as String;
            FourthMenuImage = LoadRegistry("MULTI", "FOURTHMENUIMAGE") as String;

            // Defaults are written only when the first two slots are both unset: the mail link and
            // the paper menu, each with its image. The third and fourth slots stay null until they
            // are saved elsewhere.
            if (FirstMenu == null && SecondMenu == null)
            {
                FirstMenu = SaveRegistry("MULTI", "FIRSTMENU", "maillink") as String;
                FirstMenuImage = SaveRegistry("MULTI", "FIRSTMENUIMAGE", "/Resources/Images/favorites_mail.png") as String;
                SecondMenu = SaveRegistry("MULTI", "SECONDMENU", "paper") as String;
                SecondMenuImage = SaveRegistry("MULTI", "SECONDMENUIMAGE", "/Resources/Images/favorites_paper.png") as String;

            }
            //Chatting
            if (LoadRegistry("MESSAGECHAT", "FontFamilyName") == null) {
                // Chat font defaults: the font name comes from the STR_DEFAULT_FONT resource, the
                // colour is "0" and the size is "13".
                FontFamilyName = SaveRegistry("MESSAGECHAT", "FontFamilyName", System.Windows.Application.Current.FindResource("STR_DEFAULT_FONT").ToString()) as String;
            } else {
                FontFamilyName = LoadRegistry("MESSAGECHAT", "FontFamilyName") as String;
            }

            if (LoadRegistry("MESSAGECHAT", "Color") == null) {
                FontColor = SaveRegistry("MESSAGECHAT", "Color", "0") as String;
            } else {
                FontColor = LoadRegistry("MESSAGECHAT", "Color") as String;
            }

            if (LoadRegistry("MESSAGECHAT", "FontSize") == null) {
                FontSize = SaveRegistry("MESSAGECHAT", "FontSize", "13") as String;
            } else {
                FontSize = LoadRegistry("MESSAGECHAT", "FontSize") as String;
            }
            
            // The value name is spelled "FontWeigth" in the registry. Renaming it here would stop
            // existing saved weights from being found, and they would fall back to "Normal".
            if (LoadRegistry("MESSAGECHAT", "FontWeigth") == null) {
                FontWeight = SaveRegistry("MESSAGECHAT", "FontWeigth", "Normal") as String;
            } else {
                FontWeight = LoadRegistry("MESSAGECHAT", "FontWeigth") as String;
            }

            if (LoadRegistry("MESSAGECHAT", "FontStyle") == null) {
                FontStyle = SaveRegistry("MESSAGECHAT", "FontStyle", "Normal") as String;
            } else {
                FontStyle = LoadRegistry("MESSAGECHAT", "FontStyle") as String;
            }

            // Underline and strikethrough are kept as "0"/"1" text rather than converted to bools.
            if (LoadRegistry("MESSAGECHAT", "Underline") == null) {
                Underline = SaveRegistry("MESSAGECHAT", "Underline", "0") as String;
            } else {
                Underline = LoadRegistry("MESSAGECHAT", "Underline") as String;
            }

            if (LoadRegistry("MESSAGECHAT", "Strikethrough") == null) {
                Strikethrough = SaveRegistry("MESSAGECHAT", "Strikethrough", "0") as String;
            } else {
                Strikethrough = LoadRegistry("MESSAGECHAT", "Strikethrough") as String;
            }

            //MainForm
            if (LoadRegistry("SETTINGS", "MainWidth") == null) {
                MainWidth = SaveRegistry("SETTINGS", "MainWidth", "350") as String;
            } else {
                MainWidth = LoadRegistry("SETTINGS", "MainWidth") as String;
            }

            if (LoadRegistry("SETTINGS", "MainHeight") == null) {
                MainHeight = SaveRegistry("SETTINGS", "MainHeight", "730") as String;
            } else {
                MainHeight = LoadRegistry("SETTINGS", "MainHeight") as String;
            }

            // The single "|" evaluates both sides, so the registry is read even when bWSP_Change
            // is already true. Either a missing value or the flag stores "default".
            if (LoadRegistry("SETTINGS", "MainLeft") == null | bWSP_Change) {
                MainLeft = SaveRegistry("SETTINGS", "MainLeft", "default") as String;
            } else {
                MainLeft = LoadRegistry("SETTINGS", "MainLeft") as String;
            }

            if (LoadRegistry("SETTINGS", "MainTop") == null | bWSP_Change) {
                MainTop = SaveRegistry("SETTINGS", "MainTop", "default") as String;
            } else {
                MainTop = LoadRegistry("SETTINGS", "MainTop") as String;
            }

            // The main window state defaults to "Normal".
            if (LoadRegistry("SETTINGS", "MainState") == null) {
                MainState = SaveRegistry("SETTINGS", "MainState", "Normal") as String;
            } else {
                MainState = LoadRegistry("SETTINGS", "MainState") as String;
            }

            //ConverSation
            if (LoadRegistry("SETTINGS", "ConverSationState") == null) {
                ConverSationState = SaveRegistry("SETTINGS", "ConverSationState", "Normal") as String;
            } else {
                ConverSationState = LoadRegistry("SETTINGS", "ConverSationState") as String;
            }

            if (LoadRegistry("SETTINGS", "ConverSationWidth") == null) {
                ConverSationWidth = SaveRegistry("SETTINGS", "ConverSationWidth", "350") as String;
            } else {
                ConverSationWidth = LoadRegistry("SETTINGS", "ConverSationWidth") as String;
            }

            if (LoadRegistry("SETTINGS", "ConverSationHeight") == null) {
                ConverSationHeight = SaveRegistry("SETTINGS", "ConverSationHeight", "500") as String;
            } else {
                ConverSationHeight = LoadRegistry("SETTINGS", "ConverSationHeight") as String;
            }

            if (LoadRegistry("SETTINGS", "ConverSationLeft") == null | bWSP_Change) {
                ConverSationLeft = SaveRegistry("SETTINGS", "ConverSationLeft", "default") as String;
            } else {
                ConverSationLeft = LoadRegistry("SETTINGS", "ConverSationLeft") as String;
            }

            if (LoadRegistry("SETTINGS", "ConverSationTop") == null | bWSP_Change) {
                ConverSationTop = SaveRegistry("SETTINGS", "ConverSationTop", "default") as String;
            } else {
                ConverSationTop = LoadRegistry("SETTINGS", "ConverSationTop") as String;
            }

            //ImgPreView
            if (LoadRegistry("SETTINGS", "ImagePreviewState") == null) {
                ImagePreviewState = SaveRegistry("SETTINGS", "ImagePreviewState", "Normal") as String;
            } else {
                ImagePreviewState = LoadRegistry("SETTINGS", "ImagePreviewState") as String;
            }

            if (LoadRegistry("SETTINGS", "ImagePreviewLeft") == null | bWSP_Change) {
                ImagePreviewLeft = SaveRegistry("SETTINGS", "ImagePreviewLeft", "default") as String;
            } else {
                ImagePreviewLeft = LoadRegistry("SETTINGS", "ImagePreviewLeft") as String;
            }

            if (LoadRegistry("SETTINGS", "ImagePreviewTop") == null | bWSP_Change) {
                ImagePreviewTop = SaveRegistry("SETTINGS", "ImagePreviewTop", "default") as String;
            } else {
                ImagePreviewTop = LoadRegistry("SETTINGS", "ImagePreviewTop") as String;
            }

            if (LoadRegistry("SETTINGS", "ImagePreviewWidth") == null) {
                ImagePreviewWidth = SaveRegistry("SETTINGS", "ImagePreviewWidth", "default") as String;
            } else {
                ImagePreviewWidth = LoadRegistry("SETTINGS", "ImagePreviewWidth") as String;
            }

            if (LoadRegistry("SETTINGS", "ImagePreviewHeight") == null) {
                ImagePreviewHeight = SaveRegistry("SETTINGS", "ImagePreviewHeight", "default") as String;
            } else {
                ImagePreviewHeight = LoadRegistry("SETTINGS", "ImagePreviewHeight") as String;
            }

            //MsgBox
            if (LoadRegistry("SETTINGS", "MsgBoxTop") == null | bWSP_Change) {
                MsgBoxTop = SaveRegistry("SETTINGS", "MsgBoxTop", "default") as String;
            } else {
                MsgBoxTop = LoadRegistry("SETTINGS", "MsgBoxTop") as String;
            }

            if (LoadRegistry("SETTINGS", "MsgBoxLeft") == null | bWSP_Change) {
                MsgBoxLeft = SaveRegistry("SETTINGS", "MsgBoxLeft", "default") as String;
            } else {
                MsgBoxLeft = LoadRegistry("SETTINGS", "MsgBoxLeft") as String;
            }

            //ReadMsg
            if (LoadRegistry("SETTINGS", "ReadMsgTop") == null | bWSP_Change) {
                ReadMsgTop = SaveRegistry("SETTINGS", "ReadMsgTop", "default") as String;
            } else {
                ReadMsgTop = LoadRegistry("SETTINGS", "ReadMsgTop") as String;
            }

            if (LoadRegistry("SETTINGS", "ReadMsgLeft") == null | bWSP_Change) {
                ReadMsgLeft = SaveRegistry("SETTINGS", "ReadMsgLeft", "default") as String;
            } else {
                ReadMsgLeft = LoadRegistry("SETTINGS", "ReadMsgLeft") as String;
            }

            //SendMsg
            if (LoadRegistry("SETTINGS", "SendMsgTop") == null | bWSP_Change) {
                SendMsgTop = SaveRegistry("SETTINGS", "SendMsgTop", "default") as String;
            } else {
                SendMsgTop = LoadRegistry("SETTINGS", "SendMsgTop") as String;
            }
            if (LoadRegistry("SETTINGS", "SendMsgLeft") == null | bWSP_Change) {
                SendMsgLeft = SaveRegistry("SETTINGS", "SendMsgLeft", "default") as String;
            } else {
                SendMsgLeft = LoadRegistry("SETTINGS", "SendMsgLeft") as String;
            }

            //SMSWindow
            if (LoadRegistry("SETTINGS", "SMSTop") == null | bWSP_Change) {
                SMSTop = SaveRegistry("SETTINGS", "SMSTop", "default") as String;
            } else {
                SMSTop = LoadRegistry("SETTINGS", "SMSTop") as String;
            }

            if (LoadRegistry("SETTINGS", "SMSLeft") == null | bWSP_Change) {
                SMSLeft = SaveRegistry("SETTINGS", "SMSLeft", "default") as String;
            } else {
                SMSLeft = LoadRegistry("SETTINGS", "SMSLeft") as String;
            }

            //UserInfo
            if (LoadRegistry("SETTINGS", "UserInfoTop") == null | bWSP_Change) {
                UserInfoTop = SaveRegistry("SETTINGS", "UserInfoTop", "default") as String;
            } else {
                UserInfoTop = LoadRegistry("SETTINGS", "UserInfoTop") as String;
            }

            if (LoadRegistry("SETTINGS", "UserInfoLeft") == null | bWSP_Change) {
                UserInfoLeft = SaveRegistry("SETTINGS", "UserInfoLeft", "default") as String;
            } else {
                UserInfoLeft = LoadRegistry("SETTINGS", "UserInfoLeft") as String;
            }

            // An absent or unparsable end time becomes DateTime.MinValue.
            String endTime = LoadRegistry("GENERAL", "SESSION_ENDING_TIME") as String;
            DateTime time;
            if(!DateTime.TryParse(endTime, out time)) {
                time =  DateTime.MinValue;
            }
            SessionEndingTime = time;
            
            // Null, empty or whitespace gives false. Otherwise only the exact text "1" gives true.
            if(String.IsNullOrWhiteSpace(LoadRegistry("GENERAL", "SESSION_ENDING_STATUS") as String)) {
                SessionEndingStatus = false;
            } else {
                SessionEndingStatus = (LoadRegistry("GENERAL", "SESSION_ENDING_STATUS") as String) == "1" ? true : false;
            }
        }

        #region 싱글톤
        //인스턴스
        static public Setting Instance()
        {
            // The shared instance, created lazily by Singleton through the private constructor.
            return Singleton<Setting>.Instance;
        }

        #endregion


    }
}

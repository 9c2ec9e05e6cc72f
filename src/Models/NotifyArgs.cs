using System;

namespace Messenger.Models
{
    /// <summary>
    /// 새로운 메세지 notification 정보 전달
    /// </summary>
   public class NotifyArgs : EventArgs
   {

       /// <summary>
       /// Every identifier here is a string, so compare them as text rather than numbers.
       /// </summary>
       private string _roomSeq;
       private string _roomType;
       private string _msgSeq;
       private string _Message;
       private string _senderName;
       private string _userSeq;
       private ChatMessage _notifyMsg;
       /// <summary>
       /// Holds a numeric code as text: "0" none, "1" emoticon, "2" file, "3" image.
       /// </summary>
       private string _attachType;
       /// <summary>
       /// Only filled for chats between linked profiles; otherwise expect null and fall back to
       /// SenderName.
       /// </summary>
       private string _wSettingName;
       private string _wPhotoUrl;
       /// <summary>
       /// Defaults to false, which leaves the tray icon still unless a sender opts in.
       /// </summary>
       private bool _useFlash;

       /// <summary>
       /// Notification에서 보여주기 위한 메세지 타입
        /// 0 : NON, 1 : Emoticon, 2 : File, 3 : Image
       /// </summary>
       public string AttachType
       {
           get{return _attachType;}
           set{_attachType = value;}
       }

         /// <summary>
         /// Zenvoza와 연동된 끼리 채팅하였을시에 플래시시키는 Profile Name
         /// </summary>
       public string WSettingName
       {
           get { return _wSettingName; }
           set { _wSettingName = value; }
       }

       /// <summary>
       /// Zenvoza와 연동된 끼리 채팅하였을시에 플래시시키는 Profile Image
       /// </summary>
       public string WPhotoUrl
       {
           get{return _wPhotoUrl;}
           set{_wPhotoUrl = value;}
       }


       /// <summary>
       /// 메시지 보낸 직원 번호
       /// </summary>
       public string UserSeq
       {
           get{return _userSeq;}
           set{_userSeq = value;}
       }


       /// <summary>
       /// 메시지 보낸 직원 이름
       /// </summary>
       public string SenderName
       {
           get{return _senderName;}
           set{_senderName = value;}
       }

       /// <summary>
       /// 채팅 메시지 객체
       /// </summary>
       public ChatMessage ChatMessage
       {
           // The property is named ChatMessage, so inside this class that name means the property,
           // not the type.
           get{return _notifyMsg;}
           set{_notifyMsg = value;}
       }

       /// <summary>
       /// 메신져 방번호
       /// </summary>
       public string RoomSeq
       {
           get{return _roomSeq;}
           set{_roomSeq = value;}
       }

       /// <summary>
       /// 메신져 방 타입
       /// </summary>
       public string RoomType
       {
           get{return _roomType;}
           set{_roomType = value;}
       }


       /// <summary>
       /// 메시지 번호
       /// </summary>
       public string MsgSeq
       {
           get{return _msgSeq;}
           set{_msgSeq = value;}
       }


       /// <summary>
       /// 보낸 메시지 내용
       /// </summary>
       public string Message
       {
           get{return _Message;}
           set{_Message = value;}
       }


       /// <summary>
       /// 트레이 아이콘 Flash on/off
       /// </summary>
       public bool UseFlash
       {
           get{return _useFlash;}
           set{_useFlash = value;}
       }
   }
}

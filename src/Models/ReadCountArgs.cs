using System;

namespace Messenger.Models
{
    /// <summary>
    /// 읽지않은 사람수 업데이트를 위한 값 전달 객체
    /// </summary>
   public class ReadCountArgs : EventArgs
   {
       /// <summary>
       /// All four values are strings; the read range runs from BeforeReadMsgSeq to ReadMsgSeq in
       /// one room.
       /// </summary>
       private string _userSeq;
       private string _readMsgSeq;
       /// <summary>
       /// Paired with ReadMsgSeq, it bounds which messages need their unread count lowered.
       /// </summary>
       private string _beforeReadMsgSeq;
       private string _roomSeq;

       /// <summary>
       /// 읽은 직원 번호
       /// </summary>
       public string UserSeq
       {
           get { return _userSeq; }
           set { _userSeq = value; }
       }

       /// <summary>
       /// 읽은 메시지 번호
       /// </summary>
       public string ReadMsgSeq
       {
           get { return _readMsgSeq; }
           set { _readMsgSeq = value; }
       }


       /// <summary>
       /// 이전 읽은 메시지 번호
       /// </summary>
       public string BeforeReadMsgSeq
       {
           get { return _beforeReadMsgSeq; }
           set { _beforeReadMsgSeq = value; }
       }

       /// <summary>
       /// 메시지가 올 방번호
       /// </summary>
       public string RoomSeq
       {
           get { return _roomSeq; }
           set { _roomSeq = value; }
       }
   }
}

using System;

namespace Messenger.Models
{
    /// <summary>
    /// 직원 상태변경 Notification에 대한 값 전달 객체
    /// </summary>
   public class LoginUserNotiArgs : EventArgs
   {
       /// <summary>
       /// Status is a string code, compared as text by receivers.
       /// </summary>
       private string _userSeq;
       private string _status;

       /// <summary>
       /// 상태값
       /// </summary>
       public string Status
       {
           get { return _status; }
           set { _status = value; }
       }

       /// <summary>
       /// 직원번호
       /// </summary>
       public string UserSeq
       {
           get { return _userSeq; }
           set { _userSeq = value; }
       }
   }
}

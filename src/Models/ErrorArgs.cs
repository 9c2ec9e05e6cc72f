using System;

namespace Messenger.Models
{
    /// <summary>
    /// 에러 처리를 위한 값 객체
    /// </summary>
   public class ErrorArgs : EventArgs
   {
       /// <summary>
       /// Holds a category as a string such as "AUT" or "MSG", not a numeric code.
       /// </summary>
       private string _errorCode;
       /// <summary>
       /// Names the API method that failed, for logging and routing.
       /// </summary>
       private string _errorTypeName;

       /// <summary>
       /// 에러코드
       /// <para>AUT, MSG</para>
       /// </summary>
       public string ErrorCode
       {
           get { return _errorCode; }
           set { _errorCode = value; }
       }

       /// <summary>
       /// Messenger API중 에러가 발생한 메서드 이름
       /// </summary>
       public string ErrorTypeName
       {
           get { return _errorTypeName; }
           set { _errorTypeName = value; }
       }
    
   }
}

using System;
using System.Collections.Generic;

namespace Messenger.Models
{
    /// <summary>
    /// 최근파일 리스트 값 전달을 위한 값 객체
    /// </summary>
   public class FileLIstArgs : EventArgs
   {
       /// <summary>
       /// Null until assigned; handlers should treat null as an empty list.
       /// </summary>
       private List<FileItem> _fileList;

       /// <summary>
       /// 최근파일 리스트
       /// </summary>
       public List<FileItem> FileList
       {
           get { return _fileList; }
           set { _fileList = value; }
       }
   }
}

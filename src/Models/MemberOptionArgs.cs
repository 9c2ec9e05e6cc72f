using System;

namespace Messenger.Models
{
    /// <summary>
    /// 단체 메신져 참여시에 상태값
    /// </summary>
    public class MemberOptionArgs : EventArgs
    {
        /// <summary>
        /// "Y" means joined, "N" awaiting acceptance; anything else matches neither.
        /// </summary>
        private string _receive;

        /// <summary>
        /// Y : 참여, N : 수락대기 
        /// </summary>
        public string Receive
        {
            get { return _receive; }
            set{ _receive = value;}
        }
    }
}

/*
 * Carries Name, Code, MsgSeq and Dummy as strings in an EventArgs payload; each property only
 * reads or writes its own field.
 */
using System;

namespace Messenger.Models
{
    public class MsgSeqArgs : EventArgs
    {
        /// <summary>
        /// All four fields start null, and nothing here checks them or relates one to another.
        /// </summary>
        private string _name;
        private string _code;
        private string _msgSeq;
        private string _dummy;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string Dummy
        {
            get { return _dummy; }
            set { _dummy = value; }
        }

        public string MsgSeq
        {
            get { return _msgSeq; }
            set { _msgSeq = value; }
        }

        public string Code
        {
            get { return _code; }
            set { _code = value; }
        }

    }
}

/*
 * Carries a set of room and message values as event data: six read-write properties, each a plain
 * pass-through to its own private field with no checks. The strings therefore start as null and
 * BCreate as false until a caller sets them.
 */
using System;
using System.Windows;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Messenger.Commons;
using Messenger.Networks;

namespace Messenger.Models
{
    /// <summary>
    /// Because it derives from System.EventArgs, an instance can be handed to any standard event
    /// handler, and its setters store null or empty strings exactly as given.
    /// </summary>
    public class RoomSeqArgs : System.EventArgs
    {
        private bool _bCreate;
        private string _roomSeq;
        private string _roomType;
        private string _msgSeq;
        private string _message;
        private string _dummy;

        public bool BCreate
        {
            get
            {
                return _bCreate;
            }
            set
            {
                _bCreate = value;
            }
        }
        public string RoomSeq
        {
            get
            {
                return _roomSeq;
            }
            set
            {
                _roomSeq = value;
            }
        }

        public string RoomType
        {
            get
            {
                return _roomType;
            }
            set
            {
                _roomType = value;
            }
        }
        public string MsgSeq
        {
            get
            {
                return _msgSeq;
            }
            set
            {
                _msgSeq = value;
            }
        }
        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                _message = value;
            }
        }
        public string Dummy
        {
            get
            {
                return _dummy;
            }
            set
            {
                _dummy = value;
            }
        }
    }

}

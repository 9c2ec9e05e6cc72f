/*
 * Holds one alarm entry as plain string fields, each exposed through a public get/set property, in
 * a data model derived from BaseModel that has no logic beyond storing values and, for a few
 * properties, calling ViewModelPropertyChange.
 */
using System;
using System.Windows;
using Messenger.Commons;
using Messenger.Networks;
using RestSharp;
using Newtonsoft.Json.Linq;

namespace Messenger.Models
{
    public class Alarm : BaseModel
    {
        /// <summary>
        /// Every backing field starts as null, so any property read before it is set returns null.
        /// </summary>
        private string _type;
        private string _link;
        private string _date;
        private string _header;
        private string _message;
        private string _tail;
        private string _buddyNo;
        private string _rootGroup;
        private string _solutionName;
        private string _solutionImageUrl;
        private string _solutionDefaultUrl;

        private string _id;
        private string _objectUid;
        private string _alarmType;
        private string _photoType;
        private string _photoUrl;
        private string _from;
        private string _read;

        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string ObjectUid
        {
            get { return _objectUid; }
            set { _objectUid = value; }
        }

        public string AlarmType
        {
            get { return _alarmType; }
            set { _alarmType = value; }
        }

        public string PhotoType
        {
            get { return _photoType; }
            set { _photoType = value; }
        }

        public string PhotoUrl
        {
            get { return _photoUrl; }
            set { _photoUrl = value; }
        }

        
        public string From
        {
            get { return _from; }
            set { _from = value; }
        }

        /// <summary>
        /// Read is kept as a string rather than a bool, so whatever value is assigned is stored as
        /// is, with nothing parsing or checking it.
        /// </summary>
        public string Read
        {
            get { return _read; }
            set { _read = value; ViewModelPropertyChange("Read"); }
        }

        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public string Link
        {
            get { return _link; }
            set { _link = value; }
        }

        /// <summary>
        /// Date is a raw string too; no parsing or format check happens here.
        /// </summary>
        public string Date
        {
            get { return _date; }
            set { _date = value; }
        }

        /// <summary>
        /// Only Read, Header, Message, Tail and RootGroup call ViewModelPropertyChange in their
        /// setters, each passing its own property name. Every other setter just stores the value,
        /// so changing Date or PhotoUrl, for example, makes no such call.
        /// </summary>
        public string Header
        {
            get { return _header; }
            set { _header = value; ViewModelPropertyChange("Header"); }
        }

        public string Message
        {
            get { return _message; }
            set { _message = value; ViewModelPropertyChange("Message"); }
        }

        public string Tail
        {
            get { return _tail; }
            set { _tail = value; ViewModelPropertyChange("Tail"); }
        }

        public string BuddyNo
        {
            get { return _buddyNo; }
            set { _buddyNo = value; }
        }

        public string RootGroup
        {
            get { return _rootGroup; }
            set { _rootGroup = value; ViewModelPropertyChange("RootGroup"); }
        }

        public string SolutionName
        {
            get { return _solutionName; }
            set { _solutionName = value; }
        }

        public string SolutionImageUrl
        {
            get { return _solutionImageUrl; }
            set { _solutionImageUrl = value; }
        }
        
        public string SolutionDefaultUrl
        {
            get { return _solutionDefaultUrl; }
            set { _solutionDefaultUrl = value; }
        }

    }
}

/*
 * Passes a list of User objects as an EventArgs payload; the list is null until assigned.
 */
using System;
using System.Collections.Generic;

namespace Messenger.Models
{
   public class ReqBuddyAlarmArgs : EventArgs
   {
       public List<User> ReqBuddyList { get; set; }
   }
}

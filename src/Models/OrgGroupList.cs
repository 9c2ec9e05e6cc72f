using System;
using System.ComponentModel;

namespace Messenger.Models
{
    /// <summary>
    /// Singleton that loads the organization groups the user belongs to during sign-in.
    /// </summary>
    public class OrgGroupList
    {
        private OrgGroupList() { }

        public static OrgGroupList Instance()
        {
            return Singleton<OrgGroupList>.Instance;
        }

        /// <summary>
        /// Forgets the loaded groups (sign-out).
        /// </summary>
        public void InitOrgGroupList()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Loads the groups on a BackgroundWorker; the handler gets a NetResult with
        /// Protocol.ORGGROUP in e.Result.
        /// </summary>
        public void GetData(RunWorkerCompletedEventHandler handler)
        {
            throw new NotImplementedException();
        }
    }
}

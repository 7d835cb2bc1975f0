/*
 * Holds directory details for an account: portal and account IDs, a service level string and an
 * active start and end time. Strings start empty and both times start at the value of
 * Utility.DefaultDate().
 */
using System;

using GalraNo.Erx.Objects;

namespace GalraNo.Engine.Erx.SureScripts._8_1E
{
	public class DirectoryInformation
    {
        public DateTime ActiveEndTime { get; set; }

        public DateTime ActiveStartTime { get; set; }

        public string ServiceLevel { get; set; }

        public string AccountID { get; set; }

        public string PortalID { get; set; }

        public DirectoryInformation()
        {
            PortalID = string.Empty;
            AccountID = string.Empty;
            ServiceLevel = string.Empty;
            ActiveStartTime = Utility.DefaultDate();
            ActiveEndTime = Utility.DefaultDate();
        }
    }
}

/*
 * Request for a pharmacy directory download, holding a routing header, version, partner account
 * and report date.
 */
namespace GalraNo.Engine.Erx.SureScripts._10_6
{
    using System;
    
    public class PharmacyDownloadRequest
    {
        private RoutingInfo mcHeader;
        private string msVersionID;
        private string msPartnerAccountID;
        private DateTime mdtReportDate;

        public RoutingInfo Header
        {
            get { return mcHeader; } 
            set { mcHeader = value; }
        }
        public DateTime ReportDate
        {
            get { return  mdtReportDate;  }
            set { mdtReportDate = value; }
        }
        public string PartnerAccountID
        {
            get { return msPartnerAccountID;  }
            set { msPartnerAccountID = value; }
        }
        public string VersionID
        {
            get { return msVersionID;  }
            set { msVersionID = value; }
        }
        /// <summary>
        /// Both header mail types are set to dp, overriding the RoutingInfo defaults. ReportDate
        /// defaults to the local time at construction (DateTime.Now, not UTC), and the version and
        /// partner account start empty.
        /// </summary>
        public PharmacyDownloadRequest()
        {
            mcHeader = new RoutingInfo();
            msVersionID = string.Empty;
            msPartnerAccountID = string.Empty;
            mdtReportDate = System.DateTime.Now;
            mcHeader.ToMailType = enumERxMailType.dp;
            mcHeader.FromMainType = enumERxMailType.dp;            
        }
    }
}

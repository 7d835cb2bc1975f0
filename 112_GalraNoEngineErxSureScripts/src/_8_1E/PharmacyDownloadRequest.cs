/*
 * Carries the parameters of a pharmacy download request: routing header, version ID, partner
 * account ID and report date. The constructor sets both header mail types to dp, replacing
 * RoutingInfo's spi-to-ncpdp defaults. It also stamps the report date with the local current time.
 */
using System;
using Erx = GalraNo.Engine.Erx.SureScripts._8_1E;

namespace GalraNo.Engine.Erx.SureScripts._8_1E
{
	public class PharmacyDownloadRequest
	{
		private RoutingInfo mcHeader;
		private string msVersionID;
		private string msPartnerAccountID;
		private DateTime mdtReportDate;

		public PharmacyDownloadRequest()
		{
			mcHeader=new RoutingInfo();
			msVersionID=string.Empty;
			msPartnerAccountID=string.Empty;
			mdtReportDate=DateTime.Now;

            this.mcHeader.ToMailType = enumERxMailType.dp;
            this.mcHeader.FromMainType = enumERxMailType.dp;
	    }

        /// <summary>
        /// Assigning a new header drops the dp mail types unless the new header sets them itself.
        /// </summary>
        public RoutingInfo Header
        {
          	get{return mcHeader;}
            set{mcHeader=value;}
        }

        public DateTime ReportDate
        {
          	get{return mdtReportDate;}
            set{mdtReportDate=value;}
        }

        public string  PartnerAccountID
        {
          	get{return msPartnerAccountID;}
            set{msPartnerAccountID=value;}
        }

        public string  VersionID
        {
          	get{return msVersionID;}
            set{msVersionID=value;}
        }
	}
}

using System;
using GalraNo.Contract.Erx.Beans;

namespace GalraNo.Engine.Erx.SureScripts._4_20
{
    /// <summary>
    /// Subscriber Working Eligibility
    /// </summary>
	public class SubscriberEligibility
	{
        /// <summary>
        /// Default constructor
        /// </summary>
		public SubscriberEligibility()
		{
            // ServiceDate starts at the default date from Utility; RequestType starts empty.
            this.ServiceDate = Utility.DefaultDate();
            this.RequestType = string.Empty;
		}

        /// <summary>
        /// Request type
        /// </summary>
        public string RequestType { get; set; }

        /// <summary>
        /// ServiceDate
        /// </summary>
        public DateTime ServiceDate { get; set; }
    }
}

/*
 * Holds a request type and a service date, both seeded in the constructor so neither starts unset.
 */
using System;

namespace GalraNo.Engine.Erx.SureScripts._10_6
{
    public class SubscriberEligibility
    {
        public SubscriberEligibility()
        {
            // The date comes from Utility.DefaultDate rather than being left at default(DateTime).
            ServiceDate = Utility.DefaultDate();
            RequestType = string.Empty;
        }
        public string RequestType
        {
            get;
            set;
        }
        public DateTime ServiceDate
        {
            get;
            set;
        }


    }
}

using System;
using GalraNo.Engine.Erx.SureScripts._8_1E;

namespace GalraNo.Engine.Erx.SureScripts._8_1E
{
    /// <summary>
    /// Both identifiers start empty, not null, which IsEmpty depends on.
    /// </summary>
    public class SecurityEntity
    {
        public SecurityEntity()
        {
            SecondaryIdentification = string.Empty;
            TertiaryIdentification = string.Empty;
        }

        public string TertiaryIdentification { get; set; }

        public string SecondaryIdentification { get; set; }

        /// <summary>
        /// checks secondary and tertiary identification.  Because they are alwayse set to empty, the getter needs to trim empty strings
        /// to reliably determine if both identifications are empty
        /// </summary>
        public bool IsEmpty
        {
            // Trim would throw if either identifier were set to null; whitespace-only values count
            // as empty.
            get { return (string.IsNullOrEmpty((SecondaryIdentification.Trim() + TertiaryIdentification.Trim()))); }
        }
    }
    public class SubscriberEligibility
    {
        public SubscriberEligibility()
        {
            // Service date starts at the shared default date rather than DateTime.MinValue.
            ServiceDate = Utility.DefaultDate();
            RequestType = String.Empty;
        }

        public string RequestType { get; set; }
        public DateTime ServiceDate { get; set; }
    }
}

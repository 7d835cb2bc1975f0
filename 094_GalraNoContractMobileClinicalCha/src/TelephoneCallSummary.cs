/*
 * Wraps telephone call rows and confirmation messages for one response. IExtensibleDataObject
 * keeps unrecognized members across a round trip.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.ClinicalChart
{
    [DataContract(Name = "TelephoneCallSummary", Namespace = "GalraNo.Contract.Mobile.ClinicalChart")]
    public class TelephoneCallSummary : IExtensibleDataObject
    {
        #region IExtensibleDataObject Members
        public ExtensionDataObject ExtensionData { get; set; }
        #endregion

        [DataMember]
        public IEnumerable<TelephoneCallListing> TelephoneCallListings { get; set; }

        [DataMember]
        public IEnumerable<ConfirmationMessage> ConfirmationMessages { get; set; }

        /// <summary>
        /// Defaults to false when unset, so the summary reads as not read-only unless this is set.
        /// </summary>
        [DataMember]
        public Boolean ReadOnly { get; set; }
    }
}

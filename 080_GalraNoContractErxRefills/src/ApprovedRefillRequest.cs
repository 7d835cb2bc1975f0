/*
 * Carries a refill approval to the service: the original request, a refill count, a note and two
 * medication identifiers. ExtensionData keeps members this class doesn't know, so a newer sender's
 * fields survive a round trip.
 */
using System;
using System.Runtime.Serialization;

namespace GalraNo.Contract.ErxRefills
{
    [DataContract(Name = "ApprovedRefillRequest", Namespace = "GalraNo.Contract.ErxRefills")]
    public class ApprovedRefillRequest : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// These defaults apply only to objects built in code. DataContractSerializer skips
        /// constructors, so a deserialized instance without Request leaves it null.
        /// </summary>
        public ApprovedRefillRequest()
        {
            Request = new RefillRequest();
            Refills = 0;
            Note = string.Empty;
            MedicationUniqueIdToRenew = Guid.Empty;
            MedicationDurAuditId = Guid.Empty;
        }

        [DataMember]
        public RefillRequest Request { get; set; }

        [DataMember]
        public int Refills { get; set; }

        [DataMember]
        public string Note { get; set; }

        [DataMember]
        public Guid MedicationUniqueIdToRenew { get; set; }

        [DataMember]
        public Guid MedicationDurAuditId { get; set; }
    }
}

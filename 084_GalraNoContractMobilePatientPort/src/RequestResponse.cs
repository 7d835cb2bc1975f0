/*
 * Reply to a prescription request, passed to RespondToRequest. It names the request and patient by
 * Guid and lists approved medication ids as strings. It may carry a GaldaRelNote and holds an
 * IsForwarded flag beside the AssignedTo id, name and type strings. Its four nullable timestamps
 * mirror those of PrescriptionDetail.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.PatientPortal
{
    [DataContract(Name="RequestResponse", Namespace="GalraNo.Contract.Mobile.PatientPortal")]
    public class RequestResponse : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }
        [DataMember]
        public Guid RequestId { get; set; }
        [DataMember]
        public Guid PatientId { get; set; }
        [DataMember]
        public string RequestReason { get; set; }
        [DataMember]
        public string RenewalResponse { get; set; }
        [DataMember]
        public DateTime? RequestDate { get; set; }
        [DataMember]
        public DateTime? ResponseDate { get; set; }
        [DataMember]
        public DateTime? ReadWhen { get; set; }
        [DataMember]
        public DateTime? HandledWhen { get; set; }
        /// <summary>
        /// A null list and an empty list are distinct values on the wire, and this class does not
        /// merge them.
        /// </summary>
        [DataMember]
        public List<string> ApprovedMedRequestIds { get; set; }
        [DataMember]
        public GaldaRelNote ResponseNote { get; set; }
        [DataMember]
        public bool AddToChart { get; set; }
        /// <summary>
        /// EncounterId, ProviderId and LocationId arrive as Guid.Empty when the caller leaves them
        /// unset.
        /// </summary>
        [DataMember]
        public Guid EncounterId { get; set; }
        [DataMember]
        public bool IsForwarded { get; set; }
        [DataMember]
        public string AssignedToId { get; set; }
        [DataMember]
        public string AssignedToName { get; set; }
        [DataMember]
        public string AssignedToType { get; set; }
        [DataMember]
        public Guid ProviderId { get; set; }
        [DataMember]
        public Guid LocationId { get; set; }
    }
}

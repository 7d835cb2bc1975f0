/*
 * One row of a prescription folder inside PrescriptionsSummary: a trimmed PrescriptionDetail with
 * the patient name split in two. RequestDate is a string here but a nullable DateTime in
 * PrescriptionDetail and RequestResponse, so moving the date between these shapes needs parsing or
 * formatting.
 */
using System;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.PatientPortal
{
    [DataContract(Name="PrescriptionListing", Namespace="GalraNo.Contract.Mobile.PatientPortal")]
    public class PrescriptionListing : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }
        [DataMember]
        public Guid Id { get; set; }
        [DataMember]
        public string PatientId { get; set; }
        [DataMember]
        public string PatientFirstName { get; set; }
        [DataMember]
        public string PatientLastName { get; set; }
        [DataMember]
        public string PatientDOB { get; set; }
        [DataMember]
        public string Category { get; set; }
        [DataMember]
        public string RecipientName { get; set; }
        [DataMember]
        public string RequestReason { get; set; }
        [DataMember]
        public string RequestDate { get; set; }
        /// <summary>
        /// The three times stay null when the element is absent.
        /// </summary>
        [DataMember]
        public DateTime? ResponseDate { get; set; }
        [DataMember]
        public DateTime? ReadWhen { get; set; }
        [DataMember]
        public DateTime? HandledWhen { get; set; }
    }
}

/*
 * One medication line inside PrescriptionDetail, carrying its renewal Status.
 */
using System;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.PatientPortal
{
    [DataContract(Name="MedicationRequest", Namespace="GalraNo.Contract.Mobile.PatientPortal")]
    public class MedicationRequest : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }
        [DataMember]
        public string Id { get; set; }
        [DataMember]
        public string MedicationName { get; set; }
        [DataMember]
        public string Dose{ get; set; }
        /// <summary>
        /// StartDate and Refills are strings, unlike the nullable StopDate, so the serializer
        /// checks no date or number format.
        /// </summary>
        [DataMember]
        public string StartDate { get; set; }
        [DataMember]
        public string PrescribingProvider { get; set; }
        [DataMember]
        public string Refills { get; set; }
        /// <summary>
        /// The enum has no DataContract attribute, so Status travels as the member name, and a
        /// value outside its five members fails serialization.
        /// </summary>
        [DataMember]
        public MedicationRenewalStatus Status { get; set; }
        [DataMember]
        public bool IsDeleted { get; set; }
        [DataMember]
        public DateTime? StopDate { get; set; }
    }
}

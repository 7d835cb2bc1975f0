/*
 * Holds two contracts. PrescriptionDetail is the full view of one prescription request, returned
 * by GetPrescriptionDetail. PPCommAttachmentType is the attachment kind used by Attachment and
 * GetAttachments. PrescriptionDetail flattens patient and pharmacy contact data into display
 * strings. It also holds the request and response text, four nullable timestamps and the list of
 * MedicationRequest lines a response can act on.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.PatientPortal
{
    [DataContract(Name = "PrescriptionDetail", Namespace = "GalraNo.Contract.Mobile.PatientPortal")]
    public class PrescriptionDetail : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }
        [DataMember]
        public Guid Id { get; set; }
        [DataMember]
        public string PatientId { get; set; }
        [DataMember]
        public string PatientName { get; set; }
        /// <summary>
        /// PatientDOB is a preformatted string, not a DateTime, so it keeps whatever format the
        /// service produced.
        /// </summary>
        [DataMember]
        public string PatientDOB { get; set; }
        [DataMember]
        public string PatientAddress { get; set; }
        [DataMember]
        public string PatientCityStateZip { get; set; }
        [DataMember]
        public string PatientHomePhone { get; set; }
        [DataMember]
        public string PatientWorkPhone { get; set; }
        [DataMember]
        public string PharmacyId { get; set; }
        [DataMember]
        public string PharmacyName { get; set; }
        [DataMember]
        public string PharmacyAddress { get; set; }
        [DataMember]
        public string PharmacyCityStateZip { get; set; }
        [DataMember]
        public string PharmacyPhone { get; set; }
        [DataMember]
        public string PharmacyAlternatePhone { get; set; }
        [DataMember]
        public string Category { get; set; }
        [DataMember]
        public string RecipientName { get; set; }
        [DataMember]
        public string RequestReason { get; set; }
        [DataMember]
        public string RenewalResponse { get; set; }
        /// <summary>
        /// The four timestamps are nullable, so each stays null until that step has happened or
        /// been reported.
        /// </summary>
        [DataMember]
        public DateTime? RequestDate { get; set; }
        [DataMember]
        public DateTime? ResponseDate { get; set; }
        [DataMember]
        public DateTime? ReadWhen { get; set; }
        [DataMember]
        public DateTime? HandledWhen { get; set; }
        [DataMember]
        public string Comments { get; set; }
        /// <summary>
        /// MedicationRequests is null rather than empty when the element is absent.
        /// </summary>
        [DataMember]
        public List<MedicationRequest> MedicationRequests { get; set; }
        [DataMember]
        public string TaskDescription { get; set; }
        [DataMember]
        public string TaskCategoryId { get; set; }
        [DataMember]
        public bool IsDeleted { get; set; }
    }

    /// <summary>
    /// Because the enum carries DataContract, only members marked EnumMember are serialized. The
    /// wire carries member names rather than the numbers, so a value outside these nine fails
    /// serialization.
    /// </summary>
    [DataContract(Name = "PPCommAttachmentType", Namespace = "GalraNo.Contract.Mobile.PatientPortal")]
    public enum PPCommAttachmentType
    {
        [EnumMember]
        GaldaRelTemplate = 0,
        [EnumMember]
        IMHForm = 1,
        [EnumMember]
        FileAttachment = 2,
        [EnumMember]
        Document = 3,
        [EnumMember]
        EMRImage = 4,
        [EnumMember]
        EMRCrystalReport = 5,
        [EnumMember]
        PatientEmail = 6,
        [EnumMember]
        ICSImages = 7,
        [EnumMember]
        PatientEducation = 8
    }
}

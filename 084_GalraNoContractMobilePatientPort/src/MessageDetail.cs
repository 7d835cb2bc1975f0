/*
 * Full view of one message, returned by GetMessageDetail. It repeats every MessageListing field
 * and adds body, notification, task, patient and encounter members. Recipients appear both as the
 * ToList of GaldaRelUser entries and as the ToListDisplay string. These are separate members, and
 * this class does not keep them in sync. The three timestamps are nullable, so an absent time
 * stays null rather than becoming DateTime.MinValue.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.PatientPortal
{
    [DataContract(Name="MessageDetail", Namespace="GalraNo.Contract.Mobile.PatientPortal")]
    public class MessageDetail : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }
        [DataMember]
        public Guid UniqueId { get; set; }
        [DataMember]
        public string EncounterId { get; set; }
        [DataMember]
        public string PracticeId { get; set; }
        [DataMember]
        public string SenderId { get; set; }
        [DataMember]
        public string SenderDisplayName { get; set; }
        [DataMember]
        public string SenderType { get; set; }
        [DataMember]
        public string RecipientName{ get; set; }
        [DataMember]
        public List<GaldaRelUser> ToList{ get; set; }
        [DataMember]
        public string ToListDisplay{ get; set; }
        [DataMember]
        public string Subject{ get; set; }
        [DataMember]
        public string Body{ get; set; }
        [DataMember]
        public bool HighPriority{ get; set; }
        [DataMember]
        public bool HasBeenRead{ get; set; }
        [DataMember]
        public bool ReadReceiptRequested { get; set; }
        [DataMember]
        public bool UnreadNotificationRequested{ get; set; }
        /// <summary>
        /// A plain int with no unit stated here; it defaults to 0 when the element is absent.
        /// </summary>
        [DataMember]
        public int UnreadNotificationInterval{ get; set; }
        [DataMember]
        public DateTime? ReceivedWhen{ get; set; }
        [DataMember]
        public DateTime? SentWhen{ get; set; }
        [DataMember]
        public DateTime? DeliveryDate{ get; set; }
        /// <summary>
        /// Attachments and ToList stay null, not empty, when the sender omits them, because the
        /// serializer leaves missing members at their defaults, so check them before iterating.
        /// </summary>
        [DataMember]
        public List<Attachment> Attachments { get; set; }
        [DataMember]
        public string TaskCategoryId { get; set; }
        [DataMember]
        public bool IsDeleted{ get; set; }
        [DataMember]
        public string PatientId { get; set; }
        [DataMember]
        public bool ClinicallyRelevant { get; set; }
        [DataMember]
        public int ApplicationId { get; set; }
        [DataMember]
        public string CommunicationCategory { get; set; }
    }
}

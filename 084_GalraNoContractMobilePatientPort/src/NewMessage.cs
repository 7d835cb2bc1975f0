/*
 * Outgoing message passed to SendMessage. Alongside content fields shared with MessageDetail, it
 * carries independent bool flags: IsReply, IsForward, IsDraft, IsScheduled, SendNow, Completed and
 * AddToChart. This class does not check that these flags agree with each other, so any combination
 * can reach the service. Unlike MessageDetail, its EncounterId and PatientId are Guids, and it has
 * no sent or delivery time.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.PatientPortal
{
    [DataContract(Name="NewMessage", Namespace="GalraNo.Contract.Mobile.PatientPortal")]
    public class NewMessage : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }
        [DataMember]
        public Guid UniqueId { get; set; }
        /// <summary>
        /// Guid members left unset arrive as Guid.Empty, which the service cannot tell apart from
        /// an id deliberately set to empty.
        /// </summary>
        [DataMember]
        public Guid EncounterId { get; set; }
        [DataMember]
        public string ProviderId { get; set; }
        [DataMember]
        public string LocationId { get; set; }
        [DataMember]
        public string SenderId { get; set; }
        [DataMember]
        public string SenderDisplayName { get; set; }
        [DataMember]
        public string SenderType { get; set; }
        [DataMember]
        public List<GaldaRelUser> ToList{ get; set; }
        [DataMember]
        public string Subject{ get; set; }
        [DataMember]
        public string Body{ get; set; }
        [DataMember]
        public bool HighPriority{ get; set; }
        [DataMember]
        public bool HasBeenRead{ get; set; }
        [DataMember]
        public bool Completed { get; set; }
        [DataMember]
        public bool ReadReceiptRequested{ get; set; }
        [DataMember]
        public bool UnreadNotificationRequested{ get; set; }
        /// <summary>
        /// Defaults to 0 when omitted, whatever UnreadNotificationRequested says.
        /// </summary>
        [DataMember]
        public int UnreadNotificationInterval{ get; set; }
        [DataMember]
        public bool AddToChart { get; set; }
        [DataMember]
        public bool IsReply { get; set; }
        [DataMember]
        public bool IsForward { get; set; }
        [DataMember]
        public bool IsDraft { get; set; }
        [DataMember]
        public bool IsScheduled { get; set; }
        [DataMember]
        public bool SendNow { get; set; }
        [DataMember]
        public string ParentId { get; set; }
        [DataMember]
        public Guid PatientId { get; set; }
        [DataMember]
        public List<Attachment> Attachments { get; set; }
        [DataMember]
        public bool ClinicallyRelevant { get; set; }
        [DataMember]
        public string CommunicationCategory { get; set; }
    }
}

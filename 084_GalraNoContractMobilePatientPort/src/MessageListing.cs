/*
 * One row of a message folder, a subset of MessageDetail returned inside MessagesSummary. It
 * carries sender, recipients, subject, read and priority flags and three nullable times, but no
 * body or attachments, so showing a full message needs a separate GetMessageDetail call with its
 * id.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.PatientPortal
{
    [DataContract(Name="MessageListing", Namespace="GalraNo.Contract.Mobile.PatientPortal")]
    public class MessageListing : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }
        [DataMember]
        public Guid UniqueId { get; set; }
        [DataMember]
        public string SenderId { get; set; }
        [DataMember]
        public string SenderDisplayName { get; set; }
        [DataMember]
        public string RecipientName{ get; set; }
        [DataMember]
        public List<GaldaRelUser> ToList{ get; set; }
        [DataMember]
        public string Subject{ get; set; }
        [DataMember]
        public bool HighPriority{ get; set; }
        [DataMember]
        public bool HasBeenRead{ get; set; }
        /// <summary>
        /// Each of the three times stays null when the element is absent.
        /// </summary>
        [DataMember]
        public DateTime? ReceivedWhen{ get; set; }
        [DataMember]
        public DateTime? SentWhen{ get; set; }
        [DataMember]
        public DateTime? DeliveryDate{ get; set; }
        [DataMember]
        public string CommunicationCategory { get; set; }
    }
}

/*
 * Data contract for one attachment record, serialized by WCF under the fixed name and namespace
 * above. It is returned in lists by GetAttachments and carried inside MessageDetail and
 * NewMessage.
 */
using System;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.PatientPortal
{
    [DataContract(Name = "Attachment", Namespace = "GalraNo.Contract.Mobile.PatientPortal")]
    public class Attachment : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }
        [DataMember]
        public string Id { get; set; }
        [DataMember]
        public string AttachmentId { get; set; }
        [DataMember]
        public string AttachmentName { get; set; }
        [DataMember]
        public PPCommAttachmentType AttachmentType { get; set; }
        [DataMember]
        public string EncounterId { get; set; }
        /// <summary>
        /// EncounterTimestamp is a non-nullable DateTime, so a missing value arrives as
        /// DateTime.MinValue rather than null.
        /// </summary>
        [DataMember]
        public DateTime EncounterTimestamp { get; set; }
        [DataMember]
        public string PatientId { get; set; }
        [DataMember]
        public bool IsDeleted { get; set; }
    }
}

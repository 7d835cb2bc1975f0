/*
 * Represents a comment on a sign-off as a plain WCF data contract. Unlike the row types, none of
 * its properties carries a Column attribute.
 */
using System;
using System.Runtime.Serialization;

namespace GalraNo.Contract.ProviderApprovalQueue
{
    [DataContract(Name = "SignOffComment", Namespace = "GalraNo.Contract.ProviderApprovalQueue")]
    public class SignOffComment : IExtensibleDataObject
    {
        #region IExtensibleDataObject Members

        public ExtensionDataObject ExtensionData { get; set; }

        #endregion

        [DataMember]
        public string AuthorName { get; set; }

        [DataMember]
        public DateTime CreatedDateTime { get; set; }

        [DataMember]
        public string CreateDateTimeZoneAbbreviation { get; set; }

        [DataMember]
        public string NoteText { get; set; }

        /// <summary>
        /// Set independently of NoteText; nothing in this type keeps the two in step.
        /// </summary>
        [DataMember]
        public int NoteTextLength { get; set; }

        [DataMember]
        public Guid ProviderId { get; set; }

        [DataMember]
        public bool DelegateIndicator { get; set; }
    }
}

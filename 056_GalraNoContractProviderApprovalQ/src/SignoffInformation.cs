/*
 * Bundles what a sign-off call needs about one item, its people and its encounter as a WCF data
 * contract with no column mapping. ItemType travels as the enum itself rather than as a character
 * code.
 */
using System;
using System.Runtime.Serialization;

namespace GalraNo.Contract.ProviderApprovalQueue
{
    [DataContract(Name = "SignoffInformation", Namespace = "GalraNo.Contract.ProviderApprovalQueue")]
    public class SignoffInformation : IExtensibleDataObject
    {
        #region IExtensibleDataObject Members

        public ExtensionDataObject ExtensionData { get; set; }

        #endregion

        [DataMember]
        public Guid ItemId { get; set; }

        [DataMember]
        public ItemType ItemType { get; set; }

        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public Guid ProviderId { get; set; }

        [DataMember]
        public Guid PersonId { get; set; }

        /// <summary>
        /// Like the other Guid members, this reads Guid.Empty unless a caller sets it, and the type
        /// does not require it to be set.
        /// </summary>
        [DataMember]
        public Guid ReassignedProviderId { get; set; }

        [DataMember]
        public string ReassignedToProviderName { get; set; }

        [DataMember]
        public Guid EncounterId { get; set; }

        [DataMember]
        public string ItemName { get; set; }

        [DataMember]
        public string ItemFile { get; set; }

        [DataMember]
        public string ItemFormat { get; set; }

        [DataMember]
        public string AppCreatedBy { get; set; }
    }
}

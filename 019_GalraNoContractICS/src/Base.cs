/*
 * Shared audit and state fields that Batch, DocumentMaster, IndexValue and DataFile inherit,
 * serialized under the data contract name System. The flags, the create and modify timestamps with
 * their short time-zone fields, and the user IDs and names all travel as data members.
 * ExtensionData keeps members the contract does not know, so they survive a round trip.
 */
namespace GalraNo.Contract.ICS
{
    using System;
    using System.Runtime.Serialization;

    [DataContract(Namespace = "GalraNo.Contract.ICS", Name = "System")]
    public abstract class Base : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// Nothing in this class sets it; in the shown code only Batch's tracked setters raise it.
        /// Because it is a data member, a receiver sees the flag the sender had.
        /// </summary>
        [DataMember]
        public bool IsDirty { get; set; }

        [DataMember]
        public bool IsDeleted { get; set; }

        [DataMember]
        public DateTime CreateTimestamp { get; set; }

        [DataMember]
        public short CreateTimestampTz { get; set; }

        [DataMember]
        public DateTime ModifiedTimestamp { get; set; }

        [DataMember]
        public short ModifyTimestampTz { get; set; }

        [DataMember]
        public int CreatedByUserID { get; set; }

        [DataMember]
        public int ModifiedByUserID { get; set; }

        [DataMember]
        public string CreatedBy { get; set; }

        [DataMember]
        public string ModifiedBy { get; set; }
    }
}

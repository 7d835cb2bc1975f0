/*
 * Holds a saved comment text for a user and practice as a WCF data contract with column-mapped
 * properties.
 */
using System;
using System.Runtime.Serialization;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.Contract.ProviderApprovalQueue
{
    [DataContract(Name = "QuickComment", Namespace = "GalraNo.Contract.ProviderApprovalQueue")]
    public class QuickComment : IExtensibleDataObject
    {
        #region IExtensibleDataObject Members

        /// <summary>
        /// Carries undeclared data members through serialization round trips.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        #endregion

        [DataMember]
        [Column("unique_id")]
        public Guid UniqueId { get; set; }

        [DataMember]
        [Column("user_id")]
        public int UserId { get; set; }

        [DataMember]
        [Column("practice_id")]
        public string PracticeId { get; set; }

        /// <summary>
        /// Unlike in CustomRule, event_type and item_type are kept as raw strings with no
        /// CustomConverter. Their stored text passes through unchanged and is not checked against
        /// EventType or ItemType.
        /// </summary>
        [DataMember]
        [Column("event_type")]
        public string EventType { get; set; }

        [DataMember]
        [Column("item_type")]
        public string ItemType { get; set; }

        [DataMember]
        [Column("comment_text")]
        public string CommentText { get; set; }

        [DataMember]
        [Column("created_by")]
        public int CreatedBy { get; set; }

        [DataMember]
        [Column("modified_by")]
        public int ModifiedBy { get; set; }

        [DataMember]
        [Column("create_timestamp")]
        public DateTime CreateTimestamp { get; set; }

        [DataMember]
        [Column("modify_timestamp")]
        public DateTime ModifyTimestamp { get; set; }
    }
}

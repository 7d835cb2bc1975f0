/*
 * Carries one favorite group record, pairing each property with a column name through [Column] and
 * marking it [DataMember] so the same object can be loaded from stored data and serialized.
 */
using System;
using System.Runtime.Serialization;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.Contract.Mobile.FavoriteMedicationSearch
{
    /// <summary>
    /// The contract namespace becomes part of the serialized form, so changing it breaks
    /// compatibility with clients that use the current one.
    /// </summary>
    [DataContract(Namespace = "GalraNo.Contract.Mobile.FavoriteMedicationSearch")]
    public class FavoriteGroup
    {
        /// <summary>
        /// The column is order_group_id, not a name derived from the property.
        /// </summary>
        [Column("order_group_id")]
        [DataMember]
        public Guid FavoriteGroupId { get; set; }

        [DataMember]
        [Column("provider_id")]
        public Guid ProviderId { get; set; }

        [Column("private_group_ind")]
        [DataMember]
        public bool IsPrivateGroup { get; set; }

        [Column("group_name")]
        [DataMember]
        public string FavoriteGroupName { get; set; }

        [Column("seq_num")]
        [DataMember]
        public int SequenceNumber { get; set; }

        [Column("default_ind")]
        [DataMember]
        public bool IsDefault { get; set; }
    }
}

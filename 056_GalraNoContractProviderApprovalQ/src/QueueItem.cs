/*
 * Carries one row of the provider approval queue as a WCF data contract. Each property is bound by
 * its Column attribute to a result column, and some of those names contain spaces, such as "Item
 * Type" and "Unique ID". The item kind is stored as one character, which the private ToItemType
 * helper decodes; PaqExtensionMethods.ToChar performs the reverse mapping.
 */
using System;
using System.Runtime.Serialization;
using GalraNo.Core;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.Contract.ProviderApprovalQueue
{
    [DataContract(Name = "QueueItem", Namespace = "GalraNo.Contract.ProviderApprovalQueue")]
    public class QueueItem : IExtensibleDataObject
    {
        #region IExtensibleDataObject Members
        /// <summary>
        /// Preserves data members not declared here across a deserialize-serialize round trip.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        #endregion

        /// <summary>
        /// Reads the value as a single character: 'D' gives Document and 'S' gives IcsImage. Only
        /// the four characters produced by ItemType.ToChar are accepted. Anything else, including
        /// codes for other item kinds, throws ArgumentException with the raw value in the message.
        /// </summary>
        private static ItemType ToItemType(NGValue value)
        {
            switch (value.GetChar())
            {
                case 'D':
                    return ItemType.Document;
                case 'I':
                    return ItemType.Image;
                case 'S':
                    return ItemType.IcsImage;
                case 'L':
                    return ItemType.LabResult;
                default:
                    throw new ArgumentException("Invalid item type character '" + value + "'");
            }
        }

        /// <summary>
        /// CustomConverter marks this column for conversion from the stored character, which
        /// ToItemType above decodes.
        /// </summary>
        [DataMember]
        [Column("Item Type", CustomConverter = true)]
        public ItemType ItemType { get; set; }

        /// <summary>
        /// PersonId and EncounterId link the queued item to a person and an encounter. Either reads
        /// Guid.Empty when no value has been set.
        /// </summary>
        [DataMember]
        [Column("person_id")]
        public Guid PersonId { get; set; }

        [DataMember]
        [Column("enc_id")]
        public Guid EncounterId { get; set; }

        [DataMember]
        [Column("enc_timestamp")]
        public DateTime EncounterTimeStamp { get; set; }

        [DataMember]
        [Column("Unique ID")]
        public Guid UniqueId { get; set; }

        [DataMember]
        [Column("Item Name")]
        public string ItemName { get; set; }

        [DataMember]
        [Column("Item Desc")]
        public string ItemDescription { get; set; }

        [DataMember]
        [Column("Item File")]
        public string ItemFile { get; set; }

        [DataMember]
        [Column("Format")]
        public string Format { get; set; }

        [DataMember]
        [Column("created_by")]
        public int CreatedBy { get; set; }

        [DataMember]
        [Column("create_timestamp")]
        public DateTime CreateTimeStamp { get; set; }

        [DataMember]
        [Column("modified_by")]
        public int ModifiedBy { get; set; }

        [DataMember]
        [Column("modify_timestamp")]
        public DateTime ModifyTimeStamp { get; set; }

        [DataMember]
        [Column("app_created_by")]
        public string ApplicationCreatedBy { get; set; }

        /// <summary>
        /// Holds the time-zone value for CreateTimeStamp as a separate int next to the DateTime
        /// rather than inside it.
        /// </summary>
        [DataMember]
        [Column("create_timestamp_tz")]
        public int CreateTimeStampTimeZone { get; set; }

        [DataMember]
        [Column("modify_timestamp_tz")]
        public int ModifyTimeStampTimeZone { get; set; }

        [DataMember]
        [Column("enc_timestamp_tz")]
        public int EncounterTimeStampTimeZone { get; set; }

        [DataMember]
        [Column("perm_pos")]
        public int PermPos { get; set; }

        [DataMember]
        [Column("Secondary ID")]
        public Guid SecondaryId { get; set; }

        [DataMember]
        [Column("last_name")]
        public string LastName { get; set; }

        [DataMember]
        [Column("first_name")]
        public string FirstName { get; set; }

        [DataMember]
        [Column("middle_name")]
        public string MiddleName { get; set; }
    }
}

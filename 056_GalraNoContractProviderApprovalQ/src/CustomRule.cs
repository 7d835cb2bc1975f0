/*
 * Describes a per-user rule row as a WCF data contract, with each serialized property tied to a
 * database column through its Column attribute. The event, item and action columns are flagged for
 * custom conversion. Three private static helpers map stored text labels onto the matching enums:
 * unknown item or action text falls back to Unknown, while unknown event text throws.
 */
using System;
using System.Runtime.Serialization;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.Contract.ProviderApprovalQueue
{
    [DataContract(Name = "CustomRule", Namespace = "GalraNo.Contract.ProviderApprovalQueue")]
    public class CustomRule : IExtensibleDataObject
    {
        #region IExtensibleDataObject Members

        /// <summary>
        /// Keeps data members that the serializer receives but this type does not declare, so they
        /// are written back out when the object is serialized again.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        #endregion

        /// <summary>
        /// Matches the exact, case-sensitive label text. Both "EHR Images" and "EMR Images" give
        /// ItemType.Image, and any other text, such as "Radiology", gives ItemType.Unknown instead
        /// of failing. Calling ToString on a null value throws NullReferenceException.
        /// </summary>
        private static ItemType ToItemType(object value)
        {
            switch (value.ToString())
            {
                case "EHR Documents":
                    return ItemType.Document;
                case "EHR Images":
                case "EMR Images":
                    return ItemType.Image;
                case "DM Images":
                    return ItemType.IcsImage;
                case "Labs":
                    return ItemType.LabResult;
                case "Orders":
                    return ItemType.Order;
                case "Template Notes":
                    return ItemType.PatientNote;
                case "HIE":
                    return ItemType.HIE;
                default:
                    return ItemType.Unknown;
            }
        }

        /// <summary>
        /// Uses Convert.ToString, so a null value does not throw here but falls to the default
        /// branch. "Accept" and "Sign-off" both yield EventType.Accept. Any other text throws
        /// ArgumentException, because EventType has no Unknown member to fall back on.
        /// </summary>
        private static EventType ToEventType(object value)
        {
            switch (Convert.ToString(value))
            {
                case "Accept":
                    return EventType.Accept;
                case "Sign-off":
                    return EventType.Accept;
                case "Reject":
                    return EventType.Reject;
                case "Reassign":
                    return EventType.Reassign;
                default:
                    throw new ArgumentException("Invalid event type: '" + value + "'");
            }
        }

        /// <summary>
        /// Follows the same pattern as ToItemType: "Send To Patient Portal" gives
        /// ActionType.SendToPatientPortal, and unmatched text gives ActionType.Unknown rather than
        /// an exception.
        /// </summary>
        private static ActionType ToActionType(object value)
        {
            switch (value.ToString())
            {
                case "Create ToDo Task":
                    return ActionType.CreateToDoTask;
                case "Launch Template":
                    return ActionType.LaunchTemplate;
                case "Launch Document":
                    return ActionType.LaunchDocument;
                case "Launch Image":
                    return ActionType.LaunchImage;
                case "Lock Encounter":
                    return ActionType.LockEncounter;
                case "Send To GaldaRel":
                    return ActionType.SendToGaldaRel;
                case "Send To Patient Portal":
                    return ActionType.SendToPatientPortal;
                default:
                    return ActionType.Unknown;
            }
        }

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
        /// CustomConverter marks this column, like item_type and action_type, for conversion
        /// instead of a direct read. ToEventType above maps the label text to this enum.
        /// </summary>
        [DataMember]
        [Column("event_type", CustomConverter = true)]
        public EventType EventType { get; set; }

        [DataMember]
        [Column("item_type", CustomConverter = true)]
        public ItemType ItemType { get; set; }

        [DataMember]
        [Column("item_desc")]
        public string ItemDesc { get; set; }

        [DataMember]
        [Column("action_type", CustomConverter = true)]
        public ActionType ActionType { get; set; }

        [DataMember]
        [Column("encounter_type")]
        public string EncounterType { get; set; }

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

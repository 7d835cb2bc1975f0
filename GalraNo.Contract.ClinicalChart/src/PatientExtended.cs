/*
 * Holds one patient's per-practice template record as a flat data contract: identity keys, twelve
 * emergency-contact strings, blood type, the no-allergies answer and create and modify stamps.
 * Each data member also names its column through Column. Because DataMember sets no Name, the
 * property name is the serialized name, so renaming a property changes the wire format even though
 * the column stays the same.
 */
using System;
using System.Runtime.Serialization;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// The patient template data of one practice: emergency contact, blood type and the no-known-
    /// allergies answer.
    /// </summary>
    [DataContract(Name = "PatientExtended", Namespace = "GalraNo.Contract.ClinicalChart")]
    public class PatientExtended : IExtensibleDataObject
    {
        /// <summary>
        /// Through IExtensibleDataObject the serializer keeps members that this contract does not
        /// know here, so extra fields from a newer sender survive being read and written back by
        /// this version.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember, Column("enterprise_id")]
        public string EnterpriseId { get; set; }

        [DataMember, Column("practice_id")]
        public string PracticeId { get; set; }

        [DataMember, Column("person_id")]
        public Guid PersonId { get; set; }

        [DataMember, Column("emer_relation")]
        public string EmergencyRelation { get; set; }

        [DataMember, Column("emer_last")]
        public string EmergencyLastName { get; set; }

        [DataMember, Column("emer_first")]
        public string EmergencyFirstName { get; set; }

        [DataMember, Column("emer_mi")]
        public string EmergencyMiddleInitial { get; set; }

        [DataMember, Column("emer_addr1")]
        public string EmergencyAddress1 { get; set; }

        [DataMember, Column("emer_addr2")]
        public string EmergencyAddress2 { get; set; }

        [DataMember, Column("emer_city")]
        public string EmergencyCity { get; set; }

        [DataMember, Column("emer_state")]
        public string EmergencyState { get; set; }

        [DataMember, Column("emer_zip")]
        public string EmergencyZip { get; set; }

        [DataMember, Column("emer_phone")]
        public string EmergencyPhone { get; set; }

        [DataMember, Column("emer_altphone")]
        public string EmergencyAlternatePhone { get; set; }

        [DataMember, Column("emer_altdesc")]
        public string EmergencyAlternateDescription { get; set; }

        [DataMember, Column("blood_type")]
        public string BloodType { get; set; }

        /// <summary>
        /// NoAllergies is a string rather than a bool, so besides the stored answer text it can
        /// also be null when unanswered.
        /// </summary>
        [DataMember, Column("NoAllergies")]
        public string NoAllergies { get; set; }

        [DataMember, Column("created_by")]
        public int CreatedBy { get; set; }

        /// <summary>
        /// These timestamps are DateTime and not nullable, so a missing timestamp reads as
        /// DateTime.MinValue.
        /// </summary>
        [DataMember, Column("create_timestamp")]
        public DateTime CreateTimestamp { get; set; }

        [DataMember, Column("modified_by")]
        public int ModifiedBy { get; set; }

        [DataMember, Column("modify_timestamp")]
        public DateTime ModifyTimestamp { get; set; }
    }
}

/*
 * Data contract for an outgoing telephone call record. It shares OtherCall's encounter, contact
 * and tasking fields but has its own status column. It has six actions, each a chk_action_n flag
 * paired with a txt_actions_n text, with no third flag per action. Properties through OtherAction
 * carry Column names; CallReason, Comments and the contact, assignment and settings objects do
 * not. The class does not implement IExtensibleDataObject, so undeclared members are dropped on
 * read.
 */
using GalraNo.Contract.ClinicalTasking;
using GalraNo.iFX.Data.Entity;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.ClinicalChart
{
    /// <summary>
    /// No DataMember sets an Order, so DataContractSerializer writes members alphabetically.
    /// Rearranging these declarations does not change the wire format.
    /// </summary>
    [DataContract(Name = "OutgoingCall", Namespace = "GalraNo.Contract.ClinicalChart")]
    public class OutgoingCall
    {
        /// <summary>
        /// If the sender omits EncounterId it becomes Guid.Empty, which is serialized like any
        /// other identifier.
        /// </summary>
        [DataMember]
        [Column("enc_id")]
        public Guid EncounterId { get; set; }
        [DataMember]
        [Column("enc_timestamp")]
        public DateTime EncTimestamp { get; set; }

        [DataMember]
        [Column("enc_timestamp_tz")]
        public String EncTimestampTz { get; set; }

        [Column("location_id")]
        [DataMember]
        public Guid LocationId { get; set; }

        [DataMember]
        [Column("txt_contact_type")]
        public String ContactType { get; set; }

        [DataMember]
        [Column("txt_call_Date")]
        public String CallDate { get; set; }

        [DataMember]
        [Column("txt_call_time")]
        public String CallTime { get; set; }

        [DataMember]
        [Column("chk_patient")]
        public String ChkPatient { get; set; }

        [DataMember]
        [Column("txt_name")]
        public String Name { get; set; }

        [DataMember]
        [Column("txt_relationship")]
        public String Relationship { get; set; }

        [Column("txt_urgency")]
        [DataMember]
        public String Urgency { get; set; }

        [DataMember]
        [Column("opt_preferred_contact")]
        public int OptPreferredContact { get; set; }

        [DataMember]
        [Column("txt_phone_other")]
        public string PhoneOther { get; set; }

        [Column("txt_phone_other_ext")]
        [DataMember]
        public string PhoneOtherExt { get; set; }

        [DataMember]
        [Column("txt_task_priority")]
        public string TaskPriority { get; set; }

        [DataMember]
        [Column("txt_tasked_to")]
        public string TaskedTo { get; set; }

        /// <summary>
        /// ChkOutgoingCallStatus is tagged opt_outgoingcall_status, so it does not line up with
        /// OtherCall's opt_other_status when the two records are handled together.
        /// </summary>
        [DataMember]
        [Column("opt_outgoingcall_status")]
        public int ChkOutgoingCallStatus { get; set; }

        /// <summary>
        /// Actions 1 to 6 follow. The numeric suffix in each Column value, not the property name,
        /// pairs a flag with its text.
        /// </summary>
        [DataMember]
        [Column("chk_action_1")]
        public String ChkPatientContacted { get; set; }

        [DataMember]
        [Column("txt_actions_1")]
        public String PatientContacted { get; set; }

        [DataMember]
        [Column("chk_action_2")]
        public String ChkApptScheduled { get; set; }

        [DataMember]
        [Column("txt_actions_2")]
        public String ApptScheduled { get; set; }

        [DataMember]
        [Column("chk_action_3")]
        public String ChkLeftMessage { get; set; }

        [DataMember]
        [Column("txt_actions_3")]
        public String LeftMessage { get; set; }

        [DataMember]
        [Column("chk_action_4")]
        public String ChkTestResults { get; set; }

        [DataMember]
        [Column("txt_actions_4")]
        public String TestResults { get; set; }

        [DataMember]
        [Column("chk_action_5")]
        public String ChkGuardianContacted { get; set; }

        [DataMember]
        [Column("txt_actions_5")]
        public String GuardianContacted { get; set; }

        [DataMember]
        [Column("chk_action_6")]
        public String ChkOtherAction { get; set; }

        [DataMember]
        [Column("txt_actions_6")]
        public String OtherAction { get; set; }

        /// <summary>
        /// CallReason has no counterpart in OtherCall and carries no Column tag.
        /// </summary>
        [DataMember]
        public string CallReason { get; set; }

        [DataMember]
        public string Comments { get; set; }
        [DataMember]
        public ContactInformation ContactInfo { get; set; }

        [DataMember]
        public IEnumerable<ContactDetail> ContactDetails { get; set; }

        [DataMember]
        public List<SimpleUser> AssignedUsers { get; set; }

        [DataMember]
        public List<TaskWorkgroup> AssignedGroups { get; set; }

        [DataMember]
        public TelephoneCallSettings Settings { get; set; }
    }
}

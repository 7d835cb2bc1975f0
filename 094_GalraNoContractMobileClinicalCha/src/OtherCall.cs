/*
 * Data contract for a telephone call record. Its properties from EncounterId through ChkComOther
 * each carry a Column name. The remaining properties hold comments, contact details, assigned
 * users and workgroups, and call settings. Seven numbered actions are each spread over three
 * properties: a chk_action_n flag, a txt_actions_n text and a chk_com_actn flag. Most contracts in
 * this document implement IExtensibleDataObject, but this class does not, so any member it does
 * not declare is dropped when a payload is read.
 */
using GalraNo.Contract.ClinicalTasking;
using GalraNo.iFX.Data.Entity;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.ClinicalChart
{
    /// <summary>
    /// The contract namespace is GalraNo.Contract.ClinicalChart, which differs from the C#
    /// namespace. Clients must use that XML namespace for this type to match on the wire.
    /// </summary>
    [DataContract(Name = "OtherCall", Namespace = "GalraNo.Contract.ClinicalChart")]
    public class OtherCall
    {
        [DataMember]
        [Column("enc_id")]
        public Guid EncounterId { get; set; }

        [Column("enc_timestamp")]
        [DataMember]
        public DateTime EncTimestamp { get; set; }

        [Column("enc_timestamp_tz")]
        [DataMember]
        public String EncTimestampTz { get; set; }

        [DataMember]
        [Column("location_id")]
        public Guid LocationId { get; set; }

        [DataMember]
        [Column("txt_contact_type")]
        public String ContactType { get; set; }

        /// <summary>
        /// CallDate and CallTime are plain strings, so no date parsing or validation happens during
        /// serialization. Whatever text the sender supplies passes through unchanged.
        /// </summary>
        [DataMember]
        [Column("txt_call_Date")]
        public String CallDate { get; set; }

        [DataMember]
        [Column("txt_call_time")]
        public String CallTime { get; set; }

        [Column("chk_patient")]
        [DataMember]
        public String ChkPatient { get; set; }

        [Column("txt_name")]
        [DataMember]
        public String Name { get; set; }

        [Column("txt_relationship")]
        [DataMember]
        public String Relationship { get; set; }

        [Column("txt_urgency")]
        [DataMember]
        public String Urgency { get; set; }

        /// <summary>
        /// Integer members default to 0 when they are absent. DataContractSerializer writes them
        /// even if they were never assigned.
        /// </summary>
        [DataMember]
        [Column("opt_preferred_contact")]
        public int OptPreferredContact { get; set; }

        [Column("txt_phone_other")]
        [DataMember]
        public string PhoneOther { get; set; }

        [DataMember]
        [Column("txt_phone_other_ext")]
        public string PhoneOtherExt { get; set; }

        [Column("txt_task_priority")]
        [DataMember]
        public string TaskPriority { get; set; }

        [DataMember]
        [Column("txt_tasked_to")]
        public string TaskedTo { get; set; }

        /// <summary>
        /// ChkOtherCallStatus is tagged opt_other_status. When tracing this field, search by the
        /// column name rather than the property name.
        /// </summary>
        [DataMember]
        [Column("opt_other_status")]
        public int ChkOtherCallStatus { get; set; }

        /// <summary>
        /// This starts the seven action triples. Property names differ from one action to the next,
        /// so the numeric suffix in each Column value is what pairs a flag with its text and its
        /// chk_com flag.
        /// </summary>
        [Column("chk_action_1")]
        [DataMember]
        public String ChkSchedAppt { get; set; }

        [Column("txt_actions_1")]
        [DataMember]
        public String ApptWhen { get; set; }

        [Column("chk_com_act1")]
        [DataMember]
        public String ChkComAppt { get; set; }

        [DataMember]
        [Column("chk_action_2")]
        public String ChkReferral { get; set; }

        [DataMember]
        [Column("txt_actions_2")]
        public String SendRef { get; set; }

        [DataMember]
        [Column("chk_com_act2")]
        public String ChkComReferral { get; set; }

        [DataMember]
        [Column("chk_action_3")]
        public String ChkNewMed { get; set; }

        [DataMember]
        [Column("txt_actions_3")]
        public String NewMed { get; set; }

        [Column("chk_com_act3")]
        [DataMember]
        public String ChkComNewMed { get; set; }

        [Column("chk_action_4")]
        [DataMember]
        public String ChkAdjustMed { get; set; }

        [DataMember]
        [Column("txt_actions_4")]
        public String AdjustMed { get; set; }

        [DataMember]
        [Column("chk_com_act4")]
        public String ChkComAdjust { get; set; }

        [Column("chk_action_5")]
        [DataMember]
        public String ChkSendResults { get; set; }

        [DataMember]
        [Column("txt_actions_5")]
        public String TestResul { get; set; }

        [DataMember]
        [Column("chk_com_act5")]
        public String ChkComSendRes { get; set; }

        [DataMember]
        [Column("chk_action_6")]
        public String ChkCounselPt { get; set; }

        [DataMember]
        [Column("txt_actions_6")]
        public String CounselPt { get; set; }

        [DataMember]
        [Column("chk_com_act6")]
        public String ChkComCounsel { get; set; }

        [DataMember]
        [Column("chk_action_7")]
        public String ChkOtherAction { get; set; }

        [DataMember]
        [Column("txt_actions_7")]
        public String OtherAction { get; set; }

        [DataMember]
        [Column("chk_com_act7")]
        public String ChkComOther { get; set; }

        /// <summary>
        /// From here on the properties carry no Column name. Comments and the contact, assignment
        /// and settings objects are serialized but not tagged with a column.
        /// </summary>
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

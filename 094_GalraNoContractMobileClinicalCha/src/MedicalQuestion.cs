/*
 * Defines the serializable record for a medical-question call, sent under the shared ClinicalChart
 * wire namespace. Each Column-tagged property pairs a source column name with a DataMember, so the
 * column name and the wire name can differ. The untagged members at the end carry related data
 * alongside the record: free-text concern, duration and comments, contact information and history,
 * assigned users and groups, and call settings. Most action columns come in triples: a chk_ flag,
 * a txt_ detail, and a chk_com_ flag.
 */
using GalraNo.Contract.ClinicalTasking;
using GalraNo.iFX.Data.Entity;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.ClinicalChart
{
    /// <summary>
    /// The wire namespace is GalraNo.Contract.ClinicalChart rather than the Mobile C# namespace,
    /// like ContactDetail. Clients match on these attribute values, so changing Name or Namespace
    /// breaks them.
    /// </summary>
    [DataContract(Name = "MedicalQuestion", Namespace = "GalraNo.Contract.ClinicalChart")]
    public class MedicalQuestion
    {
        [Column("enc_id")]
        [DataMember]
        public Guid EncounterId { get; set; }

        /// <summary>
        /// The timestamp is a plain DateTime, and its zone is kept as text in EncTimestampTz. Keep
        /// the two together when reading or writing, because the DateTime alone does not say which
        /// zone it was recorded in.
        /// </summary>
        [Column("enc_timestamp")]
        [DataMember]
        public DateTime EncTimestamp { get; set; }

        [Column("enc_timestamp_tz")]
        [DataMember]
        public string EncTimestampTz { get; set; }

        [Column("location_id")]
        [DataMember]
        public Guid LocationId { get; set; }

        [Column("txt_contact_type")]
        [DataMember]
        public string ContactType { get; set; }

        [Column("txt_call_Date")]
        [DataMember]
        public string CallDate { get; set; }

        [Column("txt_call_time")]
        [DataMember]
        public string CallTime { get; set; }

        /// <summary>
        /// The chk_ columns in this class are strings, not ints. A checked or unchecked state
        /// therefore arrives as whatever text the source holds, and an unset value is null.
        /// </summary>
        [Column("chk_patient")]
        [DataMember]
        public string ChkPatient { get; set; }

        [Column("txt_name")]
        [DataMember]
        public string Name { get; set; }

        [Column("txt_relationship")]
        [DataMember]
        public string Relationship { get; set; }

        [Column("txt_urgency")]
        [DataMember]
        public string Urgency { get; set; }

        /// <summary>
        /// The opt_ columns are ints, so an unset value reads as 0 rather than null. Zero cannot be
        /// told apart from a stored 0.
        /// </summary>
        [Column("opt_preferred_contact")]
        [DataMember]
        public int OptPreferredContact { get; set; }

        [Column("txt_phone_other")]
        [DataMember]
        public string PhoneOther { get; set; }

        [Column("txt_phone_other_ext")]
        [DataMember]
        public string PhoneOtherExt { get; set; }

        [Column("txt_task_priority")]
        [DataMember]
        public string TaskPriority { get; set; }

        [Column("txt_tasked_to")]
        [DataMember]
        public string TaskedTo { get; set; }

        [Column("opt_medquest_status")]
        [DataMember]
        public int ChkMedQuestStatus { get; set; }

        /// <summary>
        /// This starts the action triples: chk_sched_appt, txt_appt_when and chk_com_appt. The
        /// referral, new-medication, adjust-medication, send-results, counsel and other-action
        /// blocks below repeat the same flag, text and flag pattern.
        /// </summary>
        [Column("chk_sched_appt")]
        [DataMember]
        public string ChkSchedAppt { get; set; }

        [Column("txt_appt_when")]
        [DataMember]
        public string ApptWhen { get; set; }

        [Column("chk_com_appt")]
        [DataMember]
        public string ChkComAppt { get; set; }

        [Column("chk_referral")]
        [DataMember]
        public string ChkReferral { get; set; }

        [Column("txt_send_ref")]
        [DataMember]
        public string SendRef { get; set; }

        [Column("chk_com_referral")]
        [DataMember]
        public string ChkComReferral { get; set; }

        [Column("chk_new_med")]
        [DataMember]
        public string ChkNewMed { get; set; }

        [Column("txt_new_med")]
        [DataMember]
        public string NewMed { get; set; }

        [Column("chk_com_new_med")]
        [DataMember]
        public string ChkComNewMed { get; set; }

        [Column("chk_adjust_med")]
        [DataMember]
        public string ChkAdjustMed { get; set; }

        [Column("txt_adjust_med")]
        [DataMember]
        public string AdjustMed { get; set; }

        [Column("chk_com_adjust")]
        [DataMember]
        public string ChkComAdjust { get; set; }

        [Column("chk_send_results")]
        [DataMember]
        public string ChkSendResults { get; set; }

        [Column("txt_test_resul")]
        [DataMember]
        public string TestResul { get; set; }

        [Column("chk_com_send_res")]
        [DataMember]
        public string ChkComSendRes { get; set; }

        [Column("chk_counsel_pt")]
        [DataMember]
        public string ChkCounselPt { get; set; }

        [Column("txt_counsel_pt")]
        [DataMember]
        public string CounselPt { get; set; }

        [Column("chk_com_counsel")]
        [DataMember]
        public string ChkComCounsel { get; set; }

        [Column("chk_other_action")]
        [DataMember]
        public string ChkOtherAction { get; set; }

        [Column("txt_other")]
        [DataMember]
        public string OtherAction { get; set; }

        [Column("chk_com_other")]
        [DataMember]
        public string ChkComOther { get; set; }

        /// <summary>
        /// From here on, members have no Column attribute, so no source column name is declared for
        /// them here. DataMember has no Name either, so the property name is the wire name, and
        /// renaming the property renames the field for clients.
        /// </summary>
        [DataMember]
        public string Concern { get; set; }

        [DataMember]
        public string Duration { get; set; }

        [DataMember]
        public string Comments { get; set; }

        [DataMember]
        public ContactInformation ContactInfo { get; set; }

        /// <summary>
        /// No initializer is given, so these collections are null until someone assigns them.
        /// Callers should handle null as well as empty.
        /// </summary>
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

/*
 * Defines the serializable record for a medication-management call under the shared ClinicalChart
 * wire namespace. It pairs source column names with DataMember properties for the encounter, the
 * caller, notification and return-call details, two pharmacies, and six fixed medication slots.
 * Each slot has name, strength, sig and comment text plus seven int flags. The untagged members at
 * the end carry comments, contact information and history, assigned users and groups, and
 * MedicationManagementSettings. Medications are held as numbered properties rather than a
 * collection, so the slot count is fixed at six by the class shape.
 */
using GalraNo.Contract.ClinicalTasking;
using GalraNo.iFX.Data.Entity;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.ClinicalChart
{
    /// <summary>
    /// The wire namespace is the non-mobile ClinicalChart one, the same one MedicalQuestion and
    /// ContactDetail use. Clients match on it, so keep it unchanged.
    /// </summary>
    [DataContract(Name = "MedicationManagement", Namespace = "GalraNo.Contract.ClinicalChart")]
    public class MedicationManagement
    {
        /// <summary>
        /// Guid fields default to Guid.Empty and the DateTime defaults to DateTime.MinValue when
        /// they are not set. Those values, not null, mark a missing encounter or location.
        /// </summary>
        [Column("enc_id")]
        [DataMember]
        public Guid EncounterId { get; set; }

        /// <summary>
        /// The zone for this DateTime is kept separately as text in EncTimestampTz, so read the two
        /// values together.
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
        /// ChkPatient is a string here, as it is in MedicalQuestion. The other chk_ fields in this
        /// class are ints, so an unset flag below reads as 0, not null.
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

        [Column("txt_task_priority")]
        [DataMember]
        public string TaskPriority { get; set; }

        [Column("txt_tasked_to")]
        [DataMember]
        public string TaskedTo { get; set; }

        /// <summary>
        /// These status, pharmacy and notification selectors are ints and default to 0 when the
        /// source supplies nothing.
        /// </summary>
        [Column("opt_medmngt_status")]
        [DataMember]
        public int ChkMedMngtStatus { get; set; }

        [Column("RxRefill_PharSelect")]
        [DataMember]
        public int SelectedPharmacy { get; set; }

        [Column("chk_req_notification")]
        [DataMember]
        public int ChkRequestNotification { get; set; }

        [Column("txt_notification")]
        [DataMember]
        public string Notification { get; set; }

        [Column("txt_return_call")]
        [DataMember]
        public string ReturnCall { get; set; }

        [Column("txt_ext")]
        [DataMember]
        public string ReturnCallExt { get; set; }

        [Column("txt_email")]
        [DataMember]
        public string Email { get; set; }

        /// <summary>
        /// The two pharmacy blocks each hold name, phone and fax. The phone columns use an
        /// underscore and a number (pharm_phone1), while the fax columns do not (pharm1Fax).
        /// </summary>
        [Column("pharm_1")]
        [DataMember]
        public string Pharmacy1 { get; set; }

        [Column("pharm_phone1")]
        [DataMember]
        public string Pharmacy1Phone { get; set; }

        [Column("pharm1Fax")]
        [DataMember]
        public string Pharmacy1Fax { get; set; }

        [Column("pharm_2")]
        [DataMember]
        public string Pharmacy2 { get; set; }

        [Column("pharm_phone2")]
        [DataMember]
        public string Pharmacy2Phone { get; set; }

        [Column("pharm2Fax")]
        [DataMember]
        public string Pharmacy2Fax { get; set; }

        /// <summary>
        /// Slot 1 starts here. Its txt_med column and all seven of its chk_ columns have no numeric
        /// suffix, while its strength, sig and comment columns end in 1. Slots 2 to 6 add the slot
        /// number to every column, so copy this block's column names with care.
        /// </summary>
        [Column("txt_med")]
        [DataMember]
        public string Medication1 { get; set; }

        [Column("txt_strength1")]
        [DataMember]
        public string Med1Strength { get; set; }

        [Column("txt_sig_desc1")]
        [DataMember]
        public string Med1SigDesc { get; set; }

        [Column("txt_com_qu_ref1")]
        [DataMember]
        public string Med1Comments { get; set; }

        /// <summary>
        /// Each slot has seven int flags in the same order: approved, not approved, appointment
        /// scheduled, called, e-Rx, faxed and printed. These are independent ints, and nothing in
        /// this class stops two of them from being set together.
        /// </summary>
        [Column("chk_approved")]
        [DataMember]
        public int ChkMed1Approved { get; set; }

        [Column("chk_not_approved")]
        [DataMember]
        public int ChkMed1NotApproved { get; set; }

        [Column("chk_appt_sched")]
        [DataMember]
        public int ChkMed1ApptSched { get; set; }

        [Column("chk_call")]
        [DataMember]
        public int ChkMed1Called { get; set; }

        [Column("chk_e_rx")]
        [DataMember]
        public int ChkMed1eRx { get; set; }

        [Column("chk_fax")]
        [DataMember]
        public int ChkMed1Faxed { get; set; }

        [Column("chk_printed")]
        [DataMember]
        public int ChkMed1Printed { get; set; }

        /// <summary>
        /// Slot 2 repeats slot 1's eleven properties, with 2 appended to the property numbers and
        /// to the column names.
        /// </summary>
        [Column("txt_med2")]
        [DataMember]
        public string Medication2 { get; set; }

        [Column("txt_strength2")]
        [DataMember]
        public string Med2Strength { get; set; }

        [Column("txt_sig_desc2")]
        [DataMember]
        public string Med2SigDesc { get; set; }

        [Column("txt_com_qu_ref2")]
        [DataMember]
        public string Med2Comments { get; set; }

        [Column("chk_approved2")]
        [DataMember]
        public int ChkMed2Approved { get; set; }

        [Column("chk_not_approved2")]
        [DataMember]
        public int ChkMed2NotApproved { get; set; }

        [Column("chk_appt_sched2")]
        [DataMember]
        public int ChkMed2ApptSched { get; set; }

        [Column("chk_call2")]
        [DataMember]
        public int ChkMed2Called { get; set; }

        [Column("chk_e_rx2")]
        [DataMember]
        public int ChkMed2eRx { get; set; }

        [Column("chk_fax2")]
        [DataMember]
        public int ChkMed2Faxed { get; set; }

        [Column("chk_printed2")]
        [DataMember]
        public int ChkMed2Printed { get; set; }

        [Column("txt_med3")]
        [DataMember]
        public string Medication3 { get; set; }

        [Column("txt_strength3")]
        [DataMember]
        public string Med3Strength { get; set; }

        [Column("txt_sig_desc3")]
        [DataMember]
        public string Med3SigDesc { get; set; }

        [Column("txt_com_qu_ref3")]
        [DataMember]
        public string Med3Comments { get; set; }

        [Column("chk_approved3")]
        [DataMember]
        public int ChkMed3Approved { get; set; }

        [Column("chk_not_approved3")]
        [DataMember]
        public int ChkMed3NotApproved { get; set; }

        [Column("chk_appt_sched3")]
        [DataMember]
        public int ChkMed3ApptSched { get; set; }

        [Column("chk_call3")]
        [DataMember]
        public int ChkMed3Called { get; set; }

        [Column("chk_e_rx3")]
        [DataMember]
        public int ChkMed3eRx { get; set; }

        [Column("chk_fax3")]
        [DataMember]
        public int ChkMed3Faxed { get; set; }

        [Column("chk_printed3")]
        [DataMember]
        public int ChkMed3Printed { get; set; }

        [Column("txt_med4")]
        [DataMember]
        public string Medication4 { get; set; }

        [Column("txt_strength4")]
        [DataMember]
        public string Med4Strength { get; set; }

        [Column("txt_sig_desc5")]
        [DataMember]
        public string Med4SigDesc { get; set; }

        [Column("txt_com_qu_ref4")]
        [DataMember]
        public string Med4Comments { get; set; }

        [Column("chk_approved4")]
        [DataMember]
        public int ChkMed4Approved { get; set; }

        [Column("chk_not_approved4")]
        [DataMember]
        public int ChkMed4NotApproved { get; set; }

        [Column("chk_appt_sched4")]
        [DataMember]
        public int ChkMed4ApptSched { get; set; }

        [Column("chk_call4")]
        [DataMember]
        public int ChkMed4Called { get; set; }

        [Column("chk_e_rx4")]
        [DataMember]
        public int ChkMed4eRx { get; set; }

        [Column("chk_fax4")]
        [DataMember]
        public int ChkMed4Faxed { get; set; }

        [Column("chk_printed4")]
        [DataMember]
        public int ChkMed4Printed { get; set; }

        [Column("txt_med5")]
        [DataMember]
        public string Medication5 { get; set; }

        [Column("txt_strength5")]
        [DataMember]
        public string Med5Strength { get; set; }

        [Column("txt_sig_desc6")]
        [DataMember]
        public string Med5SigDesc { get; set; }

        [Column("txt_com_qu_ref5")]
        [DataMember]
        public string Med5Comments { get; set; }

        [Column("chk_approved5")]
        [DataMember]
        public int ChkMed5Approved { get; set; }

        [Column("chk_not_approved5")]
        [DataMember]
        public int ChkMed5NotApproved { get; set; }

        [Column("chk_appt_sched5")]
        [DataMember]
        public int ChkMed5ApptSched { get; set; }

        [Column("chk_call5")]
        [DataMember]
        public int ChkMed5Called { get; set; }

        [Column("chk_e_rx5")]
        [DataMember]
        public int ChkMed5eRx { get; set; }

        [Column("chk_fax5")]
        [DataMember]
        public int ChkMed5Faxed { get; set; }

        [Column("chk_printed5")]
        [DataMember]
        public int ChkMed5Printed { get; set; }

        /// <summary>
        /// Slot 6 is the last one. Supporting another medication would mean adding eleven more
        /// properties with their own Column and DataMember attributes.
        /// </summary>
        [Column("txt_med6")]
        [DataMember]
        public string Medication6 { get; set; }

        [Column("txt_strength6")]
        [DataMember]
        public string Med6Strength { get; set; }

        [Column("txt_sig_desc7")]
        [DataMember]
        public string Med6SigDesc { get; set; }

        [Column("txt_com_qu_ref6")]
        [DataMember]
        public string Med6Comments { get; set; }

        [Column("chk_approved6")]
        [DataMember]
        public int ChkMed6Approved { get; set; }

        [Column("chk_not_approved6")]
        [DataMember]
        public int ChkMed6NotApproved { get; set; }

        [Column("chk_appt_sched6")]
        [DataMember]
        public int ChkMed6ApptSched { get; set; }

        [Column("chk_call6")]
        [DataMember]
        public int ChkMed6Called { get; set; }

        [Column("chk_e_rx6")]
        [DataMember]
        public int ChkMed6eRx { get; set; }

        [Column("chk_fax6")]
        [DataMember]
        public int ChkMed6Faxed { get; set; }

        [Column("chk_printed6")]
        [DataMember]
        public int ChkMed6Printed { get; set; }

        /// <summary>
        /// The members from here on have no Column attribute. They also have no DataMember Name, so
        /// each property name is its wire name, and a rename breaks clients.
        /// </summary>
        [DataMember]
        public string Comments { get; set; }

        [DataMember]
        public ContactInformation ContactInfo { get; set; }

        [DataMember]
        public IEnumerable<ContactDetail> ContactDetails { get; set; }

        /// <summary>
        /// These lists have no initializer and stay null until assigned, so callers must handle
        /// null as well as empty.
        /// </summary>
        [DataMember]
        public List<SimpleUser> AssignedUsers { get; set; }

        [DataMember]
        public List<TaskWorkgroup> AssignedGroups { get; set; }

        /// <summary>
        /// This Settings member is a MedicationManagementSettings, while MedicalQuestion uses
        /// TelephoneCallSettings under the same member name. Code that handles both records cannot
        /// treat Settings as one type.
        /// </summary>
        [DataMember]
        public MedicationManagementSettings Settings { get; set; }
    }
}

/*
 * Maps a patient encounter row to a data contract. Properties with a Column attribute name their
 * column, while TimeZoneAbbreviation, FacilityLocationId, PrintStatementIndicator,
 * SimEmrPromptIndicator, the two billing statuses and the vital signs carry none. The encounter is
 * tied to a person, practice and site, to other encounters through the parent and group ids, and
 * to the guarantor and the cob1 payer. Unset Guids read as Guid.Empty and unset DateTimes as
 * DateTime.MinValue, while the onset, admit and discharge dates are strings.
 */
using System;
using System.Runtime.Serialization;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// A patient encounter (a row of patient_encounter).
    /// </summary>
    [DataContract(Name = "PatientEncounter", Namespace = "GalraNo.Contract.ClinicalChart")]
    public class PatientEncounter : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember, Column("enc_id")]
        public Guid EncounterId { get; set; }

        [DataMember, Column("enterprise_id")]
        public string EnterpriseId { get; set; }

        [DataMember, Column("practice_id")]
        public string PracticeId { get; set; }

        [DataMember, Column("person_id")]
        public Guid PersonId { get; set; }

        [DataMember, Column("site_id")]
        public string SiteId { get; set; }

        /// <summary>
        /// EncounterNumber is an int from enc_nbr, separate from the Guid EncounterId.
        /// </summary>
        [DataMember, Column("enc_nbr")]
        public int EncounterNumber { get; set; }

        [DataMember, Column("enc_status")]
        public string EncounterStatus { get; set; }

        /// <summary>
        /// EncounterTimestamp holds the time; the int time zone and the abbreviation text are kept
        /// beside it, and this class does no conversion.
        /// </summary>
        [DataMember, Column("enc_timestamp")]
        public DateTime EncounterTimestamp { get; set; }

        [DataMember, Column("enc_timestamp_tz")]
        public int EncounterTimestampTimeZone { get; set; }

        /// <summary>
        /// The abbreviation of the time zone EncounterTimestamp is shown in.
        /// </summary>
        [DataMember]
        public string TimeZoneAbbreviation { get; set; }

        /// <summary>
        /// The case as Guid text.
        /// </summary>
        [DataMember, Column("case_id")]
        public string CaseId { get; set; }

        /// <summary>
        /// CaseManagementId is a real Guid, while CaseId keeps its case as text; the two come from
        /// different columns.
        /// </summary>
        [DataMember, Column("casemgt_case_id")]
        public Guid CaseManagementId { get; set; }

        /// <summary>
        /// ParentEncounterId and GroupEncounterId are Guid.Empty when the encounter has no parent
        /// or group set.
        /// </summary>
        [DataMember, Column("parent_enc_id")]
        public Guid ParentEncounterId { get; set; }

        [DataMember, Column("group_enc_id")]
        public Guid GroupEncounterId { get; set; }

        [DataMember, Column("rendering_provider_id")]
        public Guid RenderingProviderId { get; set; }

        [DataMember, Column("location_id")]
        public Guid LocationId { get; set; }

        [DataMember]
        public Guid FacilityLocationId { get; set; }

        /// <summary>
        /// The clinical, billable, optical and lock flags are bools read from _ind columns, unlike
        /// the string indicators on Patient and PatientDiagnosis.
        /// </summary>
        [DataMember, Column("clinical_ind")]
        public bool ClinicalIndicator { get; set; }

        [DataMember, Column("billable_ind")]
        public bool BillableIndicator { get; set; }

        [DataMember, Column("optical_ind")]
        public bool OpticalIndicator { get; set; }

        /// <summary>
        /// LockTimestamp is kept apart from LockedIndicator, and this class does not clear one when
        /// the other changes.
        /// </summary>
        [DataMember, Column("lock_ind")]
        public bool LockedIndicator { get; set; }

        [DataMember, Column("lock_timestamp")]
        public DateTime LockTimestamp { get; set; }

        [DataMember, Column("billable_timestamp")]
        public DateTime BillableTimestamp { get; set; }

        [DataMember, Column("billable_timestamp_tz")]
        public int BillableTimestampTimeZone { get; set; }

        [DataMember, Column("remarks")]
        public string Remarks { get; set; }

        [DataMember, Column("source_product_id")]
        public string SourceProductId { get; set; }

        [DataMember, Column("guar_id")]
        public Guid GuarId { get; set; }

        [DataMember, Column("guar_type")]
        public string GuarType { get; set; }

        /// <summary>
        /// The cob1 payer, insured person and person payer ids are three separate Guids, and no
        /// link between them is checked here.
        /// </summary>
        [DataMember, Column("cob1_payer_id")]
        public Guid Cob1PayerId { get; set; }

        [DataMember, Column("cob1_insured_person_id")]
        public Guid Cob1InsuredPersonId { get; set; }

        [DataMember, Column("cob1_person_payer_id")]
        public Guid Cob1PersonPayerId { get; set; }

        [DataMember, Column("onset_date")]
        public string OnsetDate { get; set; }

        [DataMember, Column("onset_time")]
        public string OnsetTime { get; set; }

        [DataMember, Column("admit_date")]
        public string AdmitDate { get; set; }

        [DataMember, Column("discharge_date")]
        public string DischargeDate { get; set; }

        [DataMember, Column("refer_provider_name")]
        public string ReferProviderName { get; set; }

        [DataMember, Column("refer_provider_id")]
        public Guid ReferProviderId { get; set; }

        [DataMember]
        public bool PrintStatementIndicator { get; set; }

        [DataMember]
        public bool SimEmrPromptIndicator { get; set; }

        [DataMember]
        public string PrimErBillingStatus { get; set; }

        [DataMember]
        public string SecErBillingStatus { get; set; }

        /// <summary>
        /// The vital signs are ints that default to 0, so a zero cannot be told apart from a
        /// reading that was never filled.
        /// </summary>
        [DataMember]
        public int BpSystolic { get; set; }

        [DataMember]
        public int BpDiastolic { get; set; }

        [DataMember]
        public int Pulse { get; set; }

        /// <summary>
        /// The create and modify timestamps have no _tz companion mapped here, unlike on Patient
        /// and PatientDiagnosis.
        /// </summary>
        [DataMember, Column("created_by")]
        public int CreatedBy { get; set; }

        [DataMember, Column("create_timestamp")]
        public DateTime CreateTimestamp { get; set; }

        [DataMember, Column("modified_by")]
        public int ModifiedBy { get; set; }

        [DataMember, Column("modify_timestamp")]
        public DateTime ModifyTimestamp { get; set; }
    }
}

/*
 * Maps a diagnosis row, joined with its ICD code, to a data contract. Members with a Column
 * attribute carry their column name. ProviderName, LocationName, DiagnosisCodeLibId,
 * RecordedElsewhereInd, SnomedConceptId and the two HCC ids have no Column attribute, so none of
 * them names a column. Two descriptions are kept apart: Description holds the ICD code's text and
 * UserDescription holds the text entered for this diagnosis.
 */
using System;
using System.Runtime.Serialization;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// A diagnosis on a patient's chart (a row of patient_diagnosis with its ICD code). Dates are
    /// DateTime.MinValue when not set.
    /// </summary>
    [DataContract(Name = "PatientDiagnosis", Namespace = "GalraNo.Contract.ClinicalChart")]
    public class PatientDiagnosis : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember, Column("uniq_id")]
        public Guid UniqueId { get; set; }

        [DataMember, Column("enterprise_id")]
        public string EnterpriseId { get; set; }

        [DataMember, Column("practice_id")]
        public string PracticeId { get; set; }

        [DataMember, Column("person_id")]
        public Guid PersonId { get; set; }

        [DataMember, Column("enc_id")]
        public Guid EncounterId { get; set; }

        [DataMember, Column("provider_id")]
        public Guid ProviderId { get; set; }

        [DataMember]
        public string ProviderName { get; set; }

        [DataMember, Column("location_id")]
        public Guid LocationId { get; set; }

        [DataMember]
        public string LocationName { get; set; }

        /// <summary>
        /// DiagnosisCodeId and IcdCodeId are both strings from separate columns, and nothing here
        /// requires them to match.
        /// </summary>
        [DataMember, Column("diagnosis_code_id")]
        public string DiagnosisCodeId { get; set; }

        /// <summary>
        /// DiagnosisCodeLibId has no Column attribute, so it is not tied to a column of the row and
        /// reads Guid.Empty unless set.
        /// </summary>
        [DataMember]
        public Guid DiagnosisCodeLibId { get; set; }

        [DataMember, Column("icd9cm_code_id")]
        public string IcdCodeId { get; set; }

        /// <summary>
        /// The description of the ICD code.
        /// </summary>
        [DataMember, Column("icd9cm_description")]
        public string Description { get; set; }

        /// <summary>
        /// The description entered for this diagnosis.
        /// </summary>
        [DataMember, Column("description")]
        public string UserDescription { get; set; }

        [DataMember, Column("risk_adjust_code_ind")]
        public string RiskAdjustCodeIndicator { get; set; }

        /// <summary>
        /// Status and severity each pair a Guid id with its description; an unset id is Guid.Empty
        /// and its description may be null.
        /// </summary>
        [DataMember, Column("status_id")]
        public Guid StatusId { get; set; }

        [DataMember, Column("status_description")]
        public string StatusDescription { get; set; }

        [DataMember, Column("severity_id")]
        public Guid SeverityId { get; set; }

        [DataMember, Column("severity_description")]
        public string SeverityDescription { get; set; }

        /// <summary>
        /// These are the symptom onset, diagnosis and resolution dates; a DateResolved of
        /// DateTime.MinValue means no resolution date is set.
        /// </summary>
        [DataMember, Column("date_onset_sympt")]
        public DateTime DateOnsetSympt { get; set; }

        [DataMember, Column("date_diagnosed")]
        public DateTime DateDiagnosed { get; set; }

        [DataMember, Column("date_resolved")]
        public DateTime DateResolved { get; set; }

        /// <summary>
        /// When the ICD code became valid.
        /// </summary>
        [DataMember, Column("eff_date")]
        public DateTime EffectiveDate { get; set; }

        /// <summary>
        /// When the ICD code stops being valid.
        /// </summary>
        [DataMember, Column("exp_date")]
        public DateTime ExpiryDate { get; set; }

        [DataMember, Column("note")]
        public string Note { get; set; }

        /// <summary>
        /// DxPriority and EncounterDxPriority come from two columns; no range is set on either
        /// here, and both default to 0.
        /// </summary>
        [DataMember, Column("dx_priority")]
        public int DxPriority { get; set; }

        [DataMember, Column("encounter_dx_priority")]
        public int EncounterDxPriority { get; set; }

        /// <summary>
        /// "Y" for a chronic diagnosis.
        /// </summary>
        [DataMember, Column("chronic_ind")]
        public string ChronicInd { get; set; }

        /// <summary>
        /// Indicators on this contract are strings holding text, as ChronicInd's "Y" shows, rather
        /// than bools.
        /// </summary>
        [DataMember]
        public string RecordedElsewhereInd { get; set; }

        [DataMember]
        public string SnomedConceptId { get; set; }

        [DataMember]
        public string NgHccId { get; set; }

        [DataMember]
        public string NgRxHccId { get; set; }

        [DataMember, Column("source_product_id")]
        public string SourceProductId { get; set; }

        /// <summary>
        /// CreatedBy and ModifiedBy are ints, as they are on Patient, and each timestamp keeps a
        /// separate _tz int.
        /// </summary>
        [DataMember, Column("created_by")]
        public int CreatedBy { get; set; }

        [DataMember, Column("create_timestamp")]
        public DateTime CreateTimestamp { get; set; }

        [DataMember, Column("create_timestamp_tz")]
        public int CreateTimestampTz { get; set; }

        [DataMember, Column("modified_by")]
        public int ModifiedBy { get; set; }

        [DataMember, Column("modify_timestamp")]
        public DateTime ModifyTimestamp { get; set; }

        [DataMember, Column("modify_timestamp_tz")]
        public int ModifyTimestampTz { get; set; }
    }
}

/*
 * Carries one chart medication as a data contract. It holds keys, drug identity codes, dates, sig
 * and prescription text, formulary, prior-authorization and audit data. A few members (strength
 * flag, custom sig, note, renew flag) have no Column tag and travel on the wire without a column
 * name. A copy constructor duplicates an instance by reflection, so every writable property,
 * including any added later, is copied without being listed. Dates are non-nullable DateTime and
 * the indicators are bools, so "not set" shows as MinValue or false.
 */
using System;
using System.Runtime.Serialization;
using GalraNo.Contract.MedicationMaster;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// A medication on a patient's chart (a row of patient_medication with its drug data). Dates
    /// are DateTime.MinValue when not set; indicators are stored as "Y"/"N".
    /// </summary>
    [DataContract(Name = "PatientMedication", Namespace = "GalraNo.Contract.ClinicalChart")]
    public class PatientMedication : IExtensibleDataObject
    {
        /// <summary>
        /// Declaring the copy constructor removes the implicit parameterless one, so this empty
        /// constructor keeps new PatientMedication() and object initializers working.
        /// </summary>
        public PatientMedication()
        {
        }

        /// <summary>
        /// Copies every property of the given medication (its note and custom sig are shared).
        /// </summary>
        public PatientMedication(PatientMedication patientMedication)
        {
            // GetProperties() with no binding flags returns the public properties, all of them
            // instance ones here. Each value is read from the source and written to this object,
            // so value types are copied while reference members, ExtensionData included, end up
            // shared by both objects. A null source makes GetValue throw a TargetException on the
            // first property.
            foreach (var property in typeof(PatientMedication).GetProperties())
            {
                // Properties without a setter are skipped; calling SetValue on them would throw an
                // ArgumentException.
                if (property.CanWrite)
                    property.SetValue(this, property.GetValue(patientMedication, null), null);
            }
        }

        /// <summary>
        /// Holds members from a newer contract version, and because of the reflection copy above, a
        /// copy keeps them too.
        /// </summary>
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

        [DataMember, Column("location_id")]
        public Guid LocationId { get; set; }

        [DataMember, Column("medication_name")]
        public string MedicationName { get; set; }

        /// <summary>
        /// The drug name as shown for the patient.
        /// </summary>
        [DataMember, Column("patient_medication_name")]
        public string PatientMedicationName { get; set; }

        [DataMember, Column("brand_name")]
        public string BrandName { get; set; }

        [DataMember, Column("generic_name")]
        public string GenericName { get; set; }

        /// <summary>
        /// GenericIndicator stays a string while the generic flags further down are bools, so it
        /// carries whatever text is stored.
        /// </summary>
        [DataMember, Column("generic_indicator")]
        public string GenericIndicator { get; set; }

        [DataMember, Column("ndc_id")]
        public string NDC_ID { get; set; }

        /// <summary>
        /// GCN_SeqNo, HICLSeqNo and MedIdFromPatientMedication are ints, so an absent code reads as
        /// 0.
        /// </summary>
        [DataMember, Column("gcn_seqno")]
        public int GCN_SeqNo { get; set; }

        [DataMember, Column("hicl_seqno")]
        public int HICLSeqNo { get; set; }

        [DataMember, Column("medid")]
        public int MedIdFromPatientMedication { get; set; }

        /// <summary>
        /// True when the drug was chosen without a strength.
        /// </summary>
        [DataMember]
        public bool HasUnknownStrength { get; set; }

        /// <summary>
        /// StartDate, StopDate and LastFilledDate cannot be null, so test them against
        /// DateTime.MinValue. For example, a medication with no stop date has StopDate ==
        /// DateTime.MinValue, and the check StopDate &lt; DateTime.Today would then wrongly count
        /// it as stopped.
        /// </summary>
        [DataMember, Column("start_date")]
        public DateTime StartDate { get; set; }

        [DataMember, Column("date_stopped")]
        public DateTime StopDate { get; set; }

        [DataMember, Column("date_last_refilled")]
        public DateTime LastFilledDate { get; set; }

        [DataMember, Column("sig_codes")]
        public string SigCodes { get; set; }

        [DataMember, Column("sig_desc")]
        public string SigDescription { get; set; }

        /// <summary>
        /// Quantity and both refill counts are strings while RefillsLeft is an int, so arithmetic
        /// between them needs parsing first.
        /// </summary>
        [DataMember, Column("rx_quantity")]
        public string RXQuantity { get; set; }

        [DataMember, Column("rx_refills")]
        public string RXRefills { get; set; }

        [DataMember, Column("org_refills")]
        public string OrgRefills { get; set; }

        [DataMember, Column("refills_left")]
        public int RefillsLeft { get; set; }

        /// <summary>
        /// The refill_limit column maps to a bool here. It is paired with RefillLimitDate, which
        /// reads as DateTime.MinValue when no date is set.
        /// </summary>
        [DataMember, Column("refill_limit")]
        public bool RefillLimitIndicator { get; set; }

        [DataMember, Column("refill_limit_date")]
        public DateTime RefillLimitDate { get; set; }

        [DataMember, Column("rx_units")]
        public string RxUnits { get; set; }

        [DataMember, Column("ng_med_rx_unit_code")]
        public string RxUnitCode { get; set; }

        [DataMember, Column("rx_comment")]
        public string RxComment { get; set; }

        [DataMember, Column("rx_special_instruction")]
        public string RxSpecialInstruction { get; set; }

        [DataMember, Column("generic_ok_ind")]
        public bool IsGenericAllowed { get; set; }

        [DataMember, Column("selected_generic_ind")]
        public bool IsGenericSelected { get; set; }

        [DataMember, Column("dispense_as_written_ind")]
        public bool DispenseAsWritten { get; set; }

        [DataMember, Column("samples_ind")]
        public bool IsSample { get; set; }

        [DataMember, Column("lot_number")]
        public string LotNumber { get; set; }

        /// <summary>
        /// ExpirationDate is a string, unlike the other dates, so an unset value is null or empty
        /// text rather than DateTime.MinValue.
        /// </summary>
        [DataMember, Column("expiration_date")]
        public string ExpirationDate { get; set; }

        [DataMember, Column("prescribed_else_ind")]
        public bool IsPrescribedElse { get; set; }

        [DataMember, Column("prescribed_else_location")]
        public string PrescribedElseLocation { get; set; }

        [DataMember, Column("print_spanish_ind")]
        public bool PrintSpanish { get; set; }

        [DataMember, Column("reprndc_ind")]
        public bool ReprintDC_Indicator { get; set; }

        [DataMember, Column("prn_ind")]
        public bool PRNIndicator { get; set; }

        [DataMember, Column("prn_reason")]
        public string PRNReason { get; set; }

        [DataMember, Column("diagnosis_code_id")]
        public string DiagnosisCode { get; set; }

        [DataMember, Column("diagnosis_code_id2")]
        public string SecondaryDiagnosisCode { get; set; }

        [DataMember, Column("diagnosis_code_id3")]
        public string TertiaryDiagnosisCode { get; set; }

        [DataMember, Column("formulary_id")]
        public string FormularyId { get; set; }

        [DataMember, Column("Formu_Override_code")]
        public string FormulaOverrideCode { get; set; }

        [DataMember, Column("Formu_Override_text")]
        public string FormulaOverrideText { get; set; }

        [DataMember, Column("original_rx_ndc")]
        public string OriginalRX_NDC { get; set; }

        [DataMember, Column("formu_status")]
        public string FormuStatus { get; set; }

        [DataMember, Column("formu_data")]
        public string FormularyDrugSpecificData { get; set; }

        [DataMember, Column("formu_summ_data")]
        public string FormuarlySummaryData { get; set; }

        [DataMember, Column("pbm_id")]
        public string PBM_ID { get; set; }

        /// <summary>
        /// The drug utilization review checks that raised warnings.
        /// </summary>
        [DataMember, Column("dur_audit_mask")]
        public int AuditMask { get; set; }

        [DataMember, Column("dur_audit_id")]
        public Guid AuditId { get; set; }

        /// <summary>
        /// How the prescription was last sent.
        /// </summary>
        [DataMember, Column("last_audit_type")]
        public string LastAuditType { get; set; }

        /// <summary>
        /// RenewParentId and OldId are Guids, so an unset link reads as Guid.Empty.
        /// </summary>
        [DataMember, Column("renew_parent_id")]
        public Guid RenewParentId { get; set; }

        [DataMember, Column("old_uniq_id")]
        public Guid OldId { get; set; }

        /// <summary>
        /// The dosage order the sig came from.
        /// </summary>
        [DataMember, Column("poeostrid")]
        public int POEOStrId { get; set; }

        [DataMember, Column("prior_auth_ind")]
        public bool PriorAuthorizationIndicator { get; set; }

        [DataMember, Column("prior_auth_id")]
        public string PriorAuthorizationId { get; set; }

        [DataMember, Column("prior_auth_date")]
        public DateTime PriorAuthorizationDate { get; set; }

        [DataMember, Column("privacy_ind")]
        public bool PrivacyIndicator { get; set; }

        /// <summary>
        /// CustomDosageId refers to an order by Guid, while CustomSig carries the order object
        /// itself; they are separate members and nothing here keeps them in step.
        /// </summary>
        [DataMember, Column("custom_dosage_order_id")]
        public Guid CustomDosageId { get; set; }

        [DataMember, Column("auto_calc_ind")]
        public bool IsAutoCalculated { get; set; }

        [DataMember, Column("source_product_id")]
        public string SourceProductId { get; set; }

        /// <summary>
        /// The custom dosage order the sig was built from.
        /// </summary>
        [DataMember]
        public CustomDosageOrder CustomSig { get; set; }

        /// <summary>
        /// A note to file with the medication.
        /// </summary>
        [DataMember]
        public RxNote Note { get; set; }

        /// <summary>
        /// True when the medication is added by renewing another.
        /// </summary>
        [DataMember]
        public bool isRenewAddRequest { get; set; }

        /// <summary>
        /// Each timestamp is paired with the int zone in the member after it, such as CreatedWhen
        /// with CreatedTimeZone.
        /// </summary>
        [DataMember, Column("create_timestamp")]
        public DateTime CreatedWhen { get; set; }

        [DataMember, Column("create_timestamp_tz")]
        public int CreatedTimeZone { get; set; }

        [DataMember, Column("modified_by")]
        public int ModifiedBy { get; set; }

        [DataMember, Column("modify_timestamp")]
        public DateTime ModifiedWhen { get; set; }

        [DataMember, Column("modify_timestamp_tz")]
        public int ModifiedTimeZone { get; set; }
    }
}

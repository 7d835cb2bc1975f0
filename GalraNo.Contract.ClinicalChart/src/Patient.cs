/*
 * Maps one patient row to a data contract. Each DataMember property carries a Column attribute
 * naming its column, so a property name can differ from its column, as MedRecNumber does from
 * med_rec_nbr. Dates and ids are non-nullable value types, so an unset value shows as
 * DateTime.MinValue or Guid.Empty and never as null. Indicators come in two forms: some are bool,
 * while others, such as no_unresolved_allergies_ind, are strings.
 */
using System;
using System.Runtime.Serialization;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// A person's patient record in one practice (a row of patient). Dates are DateTime.MinValue
    /// and ids Guid.Empty when not set.
    /// </summary>
    [DataContract(Name = "Patient", Namespace = "GalraNo.Contract.ClinicalChart")]
    public class Patient : IExtensibleDataObject
    {
        /// <summary>
        /// Has no DataMember and no Column, so it maps to no column; the serializer puts members
        /// this class does not declare here, so they are written back out on a round trip.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// The person this record belongs to; the record itself is scoped to the practice named by
        /// PracticeId.
        /// </summary>
        [DataMember, Column("person_id")]
        public Guid PersonId { get; set; }

        [DataMember, Column("enterprise_id")]
        public string EnterpriseId { get; set; }

        [DataMember, Column("practice_id")]
        public string PracticeId { get; set; }

        [DataMember, Column("site_id")]
        public string SiteId { get; set; }

        [DataMember, Column("med_rec_nbr")]
        public string MedRecNumber { get; set; }

        /// <summary>
        /// Each office encounter date reads DateTime.MinValue while none is set, so a test for "no
        /// encounter yet" compares with that value rather than with null.
        /// </summary>
        [DataMember, Column("first_office_enc_date")]
        public DateTime FirstOfficeEncounterDate { get; set; }

        [DataMember, Column("last_office_enc_date")]
        public DateTime LastOfficeEncounterDate { get; set; }

        [DataMember, Column("next_office_enc_date")]
        public DateTime NextOfficeEncounterDate { get; set; }

        /// <summary>
        /// The primary pharmacy.
        /// </summary>
        [DataMember, Column("pharmacy_code_1_id")]
        public Guid PharmacyCode1Id { get; set; }

        /// <summary>
        /// The secondary pharmacy.
        /// </summary>
        [DataMember, Column("pharmacy_code_2_id")]
        public Guid PharmacyCode2Id { get; set; }

        /// <summary>
        /// The mail order pharmacy.
        /// </summary>
        [DataMember, Column("pharmacy_code_mo_id")]
        public Guid MailOrderCodeId { get; set; }

        [DataMember, Column("default_location_id")]
        public Guid DefaultLocationId { get; set; }

        [DataMember, Column("privacy_level")]
        public int PrivacyLevel { get; set; }

        [DataMember, Column("suppress_billing_ind")]
        public bool SuppressBillingIndicator { get; set; }

        /// <summary>
        /// This indicator is a string rather than a bool, unlike SuppressBillingIndicator, so a
        /// reader compares its text instead of testing a flag.
        /// </summary>
        [DataMember, Column("no_unresolved_allergies_ind")]
        public string NoUnresolvedAllergiesIndicator { get; set; }

        [DataMember, Column("no_active_problems")]
        public string NoActiveProblems { get; set; }

        [DataMember, Column("preferred_provider_id")]
        public Guid PreferredProviderId { get; set; }

        [DataMember, Column("financial_class")]
        public string FinancialClass { get; set; }

        [DataMember, Column("guar_id")]
        public Guid GuarId { get; set; }

        [DataMember, Column("guar_type")]
        public string GuarType { get; set; }

        [DataMember, Column("contact_person_id")]
        public Guid ContactPersonId { get; set; }

        /// <summary>
        /// Eight user-defined string columns, user_defined1 through user_defined8; this class gives
        /// them no meaning.
        /// </summary>
        [DataMember, Column("user_defined1")]
        public string UserDefined1 { get; set; }

        [DataMember, Column("user_defined2")]
        public string UserDefined2 { get; set; }

        [DataMember, Column("user_defined3")]
        public string UserDefined3 { get; set; }

        [DataMember, Column("user_defined4")]
        public string UserDefined4 { get; set; }

        [DataMember, Column("user_defined5")]
        public string UserDefined5 { get; set; }

        [DataMember, Column("user_defined6")]
        public string UserDefined6 { get; set; }

        [DataMember, Column("user_defined7")]
        public string UserDefined7 { get; set; }

        [DataMember, Column("user_defined8")]
        public string UserDefined8 { get; set; }

        [DataMember, Column("print_stmt_ind")]
        public bool PrintStmtIndicator { get; set; }

        [DataMember, Column("last_letter_date")]
        public DateTime LastLetterDate { get; set; }

        [DataMember, Column("rendering_prov_id")]
        public Guid RenderingProvId { get; set; }

        /// <summary>
        /// The bool flag and the co-managing provider id are separate columns; CoManagedProvId is
        /// Guid.Empty when unset, and this class does not keep it in step with the flag.
        /// </summary>
        [DataMember, Column("co_managed_ind")]
        public bool CoManagedIndicator { get; set; }

        [DataMember, Column("co_managed_prov_id")]
        public Guid CoManagedProvId { get; set; }

        [DataMember, Column("mrkt_plan_id")]
        public Guid MrktPlanId { get; set; }

        [DataMember, Column("mrkt_source_id")]
        public Guid MrktSourceId { get; set; }

        [DataMember, Column("mrkt_source_type")]
        public int MrktSourceType { get; set; }

        [DataMember, Column("mrkt_comments")]
        public string MrktComments { get; set; }

        [DataMember, Column("mrkt_details")]
        public string MrktDetails { get; set; }

        [DataMember, Column("referring_prov_id")]
        public Guid ReferringProvId { get; set; }

        [DataMember, Column("last_print_statement_date")]
        public DateTime LastPrintStatementDate { get; set; }

        [DataMember, Column("privacy_notice_code_id")]
        public Guid PrivacyNoticeCodeId { get; set; }

        /// <summary>
        /// The privacy notice issued and received dates read DateTime.MinValue until set, just as
        /// the other dates do.
        /// </summary>
        [DataMember, Column("privacy_notice_issued")]
        public DateTime PrivacyNoticeIssued { get; set; }

        [DataMember, Column("privacy_notice_received")]
        public DateTime PrivacyNoticeReceived { get; set; }

        [DataMember, Column("privacy_notice_notes")]
        public string PrivacyNoticeNotes { get; set; }

        [DataMember, Column("nxmd_enrollment")]
        public string NxmdEnrollment { get; set; }

        [DataMember, Column("head_of_household_id")]
        public Guid HeadOfHouseholdId { get; set; }

        [DataMember, Column("outsource_exempt_ind")]
        public bool OutsourceExemptIndicator { get; set; }

        /// <summary>
        /// CreatedBy and ModifiedBy are ints here, while PatientAllergy maps the same column names
        /// to strings, so values cannot pass between the two without conversion.
        /// </summary>
        [DataMember, Column("created_by")]
        public int CreatedBy { get; set; }

        [DataMember, Column("create_timestamp")]
        public DateTime CreateTimestamp { get; set; }

        /// <summary>
        /// Each timestamp has a companion _tz int column mapped as a separate property, and this
        /// class does no time zone conversion between them.
        /// </summary>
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

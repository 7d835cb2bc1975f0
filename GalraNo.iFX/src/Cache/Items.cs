/*
 * Declares one plain row class per reference table, each with a public settable property per
 * column and that column's name in its Column attribute; the classes hold no logic. CachedLists in
 * ListCache.cs reads a whole table into a list of one of these classes through
 * CacheData.LoadTable<T>, whose new() constraint means every class here must keep a parameterless
 * constructor. No class holds a reference to another; rows relate by equal values in columns such
 * as provider_id, practice_id, enterprise_id, user_id and group_id. Delete flags are loaded as
 * stored, and their types differ from class to class.
 */
using System;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.iFX.Cache
{
    /// <summary>A row of provider_mstr.</summary>
    public class Provider
    {
        /// <summary>
        /// provider_id is a Guid here and in ErxProvider, ProviderPractice, UserProviderXref and
        /// ProviderLocationXref; Resource reads its phys_id column into a property also named
        /// ProviderId.
        /// </summary>
        [Column("provider_id")] public Guid ProviderId { get; set; }
        [Column("first_name")] public string FirstName { get; set; }
        [Column("last_name")] public string LastName { get; set; }
        [Column("middle_name")] public string MiddleName { get; set; }
        [Column("degree")] public string Degree { get; set; }
        [Column("description")] public string Description { get; set; }
        /// <summary>
        /// Property and column names need not match: Email stands for email_address, as PhoneNumber
        /// stands for phone and ZipCode for zip below.
        /// </summary>
        [Column("email_address")] public string Email { get; set; }
        [Column("national_provider_id")] public string NationalProviderId { get; set; }
        [Column("other_lic_id")] public string OtherLicId { get; set; }
        [Column("other_lic_desc")] public string OtherLicDescription { get; set; }
        [Column("phone")] public string PhoneNumber { get; set; }
        [Column("address_line_1")] public string AddressLine1 { get; set; }
        [Column("address_line_2")] public string AddressLine2 { get; set; }
        [Column("city")] public string City { get; set; }
        [Column("state")] public string State { get; set; }
        [Column("zip")] public string ZipCode { get; set; }
        /// <summary>
        /// Provider's delete flag is a bool, while User, Enterprise and Practice use char and
        /// Pharmacy uses string, so a filter on deleted rows has to be written per class.
        /// </summary>
        [Column("delete_ind")] public bool DeleteInd { get; set; }
    }

    /// <summary>A row of user_mstr.</summary>
    public class User
    {
        /// <summary>
        /// user_id is an int, as in UserGroupXref, UserProviderXref and Resource, and as the userId
        /// that PreferenceHelper passes to its user_pref queries.
        /// </summary>
        [Column("user_id")] public int UserId { get; set; }
        [Column("login_id")] public string LoginId { get; set; }
        [Column("first_name")] public string FirstName { get; set; }
        [Column("last_name")] public string LastName { get; set; }
        [Column("mi")] public string MiddleInitial { get; set; }
        [Column("privacy_level")] public int PrivacyLevel { get; set; }
        /// <summary>
        /// A char flag, so a test compares it with a character rather than a bool or a string;
        /// which character marks a deleted row is not set by this class.
        /// </summary>
        [Column("delete_ind")] public char DeleteIndicator { get; set; }
    }

    /// <summary>A row of erx_provider_mstr.</summary>
    public class ErxProvider
    {
        [Column("provider_id")] public Guid ProviderId { get; set; }
        /// <summary>
        /// PracticeId is a string in every class here that has a practice_id column, matching
        /// Practice.PracticeId and the practiceId strings PreferenceHelper takes.
        /// </summary>
        [Column("practice_id")] public string PracticeId { get; set; }
        [Column("spi_nbr")] public string SpiNbr { get; set; }
        /// <summary>
        /// Kept as a plain int; this class does not interpret its values.
        /// </summary>
        [Column("ss_service_level")] public int SureScriptsServiceLevel { get; set; }
        /// <summary>
        /// Enroll and unenroll dates are non-nullable DateTime, so each loaded row carries a value
        /// for both.
        /// </summary>
        [Column("enroll_date")] public DateTime EnrollDate { get; set; }
        [Column("unenroll_date")] public DateTime UnenrollDate { get; set; }
        [Column("require_supervisor_ind")] public bool RequireSupervisorInd { get; set; }
        /// <summary>
        /// Names another provider by the same Guid key type as ProviderId; being a non-nullable
        /// Guid, it always holds some value.
        /// </summary>
        [Column("supervising_provider_id")] public Guid SupervisingProviderId { get; set; }
        [Column("address_line_1")] public string AddressLine1 { get; set; }
        [Column("address_line_2")] public string AddressLine2 { get; set; }
        [Column("city")] public string City { get; set; }
        [Column("state")] public string State { get; set; }
        [Column("zip")] public string Zip { get; set; }
        [Column("phone")] public string Phone { get; set; }
        [Column("fax")] public string Fax { get; set; }
        /// <summary>
        /// enterprise_id is a string here and in ProviderPractice, Practice, SecurityGroup,
        /// UserProviderXref and Enterprise.
        /// </summary>
        [Column("enterprise_id")] public string EnterpriseId { get; set; }
    }

    /// <summary>A row of provider_practice_mstr.</summary>
    public class ProviderPractice
    {
        /// <summary>
        /// Each row pairs a ProviderId with a PracticeId and carries that pairing's own DEA number
        /// and flags.
        /// </summary>
        [Column("provider_id")] public Guid ProviderId { get; set; }
        [Column("practice_id")] public string PracticeId { get; set; }
        [Column("dea_nbr")] public string DeaNumber { get; set; }
        /// <summary>
        /// Here the delete flag is a bool, unlike the char flag on Practice itself.
        /// </summary>
        [Column("delete_ind")] public bool DeleteIndicator { get; set; }
        [Column("enterprise_id")] public string EnterpriseId { get; set; }
        [Column("attending_ind")] public bool AttendingIndicator { get; set; }
        [Column("enable_paq_ind")] public bool EnablePaqIndicator { get; set; }
    }

    /// <summary>A row of location_mstr.</summary>
    public class Location
    {
        /// <summary>
        /// location_id is a Guid, the same type ProviderLocationXref and PracticeLocationXref hold
        /// in their LocationId.
        /// </summary>
        [Column("location_id")] public Guid LocationId { get; set; }
        [Column("location_name")] public string LocationName { get; set; }
        [Column("address_line_1")] public string AddressLine1 { get; set; }
        [Column("address_line_2")] public string AddressLine2 { get; set; }
        [Column("city")] public string City { get; set; }
        [Column("state")] public string State { get; set; }
        [Column("zip")] public string ZipCode { get; set; }
        [Column("phone")] public string PhoneNumber { get; set; }
        [Column("fax")] public string FaxNumber { get; set; }
        [Column("sim_exception_id")] public Guid SimExceptionId { get; set; }
        [Column("delete_ind")] public bool DeleteIndicator { get; set; }
        [Column("place_of_service")] public string PlaceOfService { get; set; }
    }

    /// <summary>A row of pharmacy_mstr.</summary>
    public class Pharmacy
    {
        [Column("pharmacy_id")] public Guid PharmacyId { get; set; }
        [Column("name")] public string Name { get; set; }
        [Column("ncpdp_id")] public string NcpdpId { get; set; }
        [Column("address_line_1")] public string AddressLine1 { get; set; }
        [Column("address_line_2")] public string AddressLine2 { get; set; }
        [Column("city")] public string City { get; set; }
        [Column("state")] public string State { get; set; }
        [Column("phone")] public string Phone { get; set; }
        [Column("pharmacy_model")] public string PharmacyModel { get; set; }
        /// <summary>
        /// Pharmacy keeps its delete, mail order, fax and active eRx indicators as strings, not
        /// bool or char, so tests on them compare text.
        /// </summary>
        [Column("delete_ind")] public string DeleteInd { get; set; }
        [Column("mail_order_ind")] public string MailOrderInd { get; set; }
        [Column("rx_by_fax_ind")] public string RxByFaxInd { get; set; }
        /// <summary>
        /// Two pairs of enroll and unenroll dates, one pair per network named in the columns, each
        /// a non-nullable DateTime.
        /// </summary>
        [Column("surescripts_enroll_date")] public DateTime SurescriptsEnrollDate { get; set; }
        [Column("surescripts_unenroll_date")] public DateTime SurescriptsUnenrollDate { get; set; }
        [Column("rxhub_enroll_date")] public DateTime RxhubEnrollDate { get; set; }
        [Column("rxhub_unenroll_date")] public DateTime RxhubUnenrollDate { get; set; }
        [Column("zip")] public string Zip { get; set; }
        /// <summary>
        /// AlternatePhone reads alt_phone, beside AltPhoneDesc for alt_phone_desc.
        /// </summary>
        [Column("alt_phone")] public string AlternatePhone { get; set; }
        [Column("alt_phone_desc")] public string AltPhoneDesc { get; set; }
        [Column("fax")] public string Fax { get; set; }
        [Column("chief_pharm_name")] public string ChiefPharmName { get; set; }
        [Column("active_erx_ind")] public string ActiveErxInd { get; set; }
    }

    /// <summary>A row of enterprise.</summary>
    public class Enterprise
    {
        /// <summary>
        /// A string key; every class here with an enterprise_id column holds it as a string too.
        /// </summary>
        [Column("enterprise_id")] public string EnterpriseId { get; set; }
        [Column("enterprise_name")] public string EnterpriseName { get; set; }
        [Column("delete_ind")] public char DeleteIndicator { get; set; }
    }

    /// <summary>A row of diagnosis_code_mstr.</summary>
    public class DiagnosisCode
    {
        /// <summary>
        /// CodeId reads diagnosis_code_id as a string, while CodeLibraryId is a Guid.
        /// </summary>
        [Column("diagnosis_code_id")] public string CodeId { get; set; }
        [Column("diagnosis_code_lib_id")] public Guid CodeLibraryId { get; set; }
        /// <summary>
        /// Same column name and string type as ICD9Code.ICD9CodeId, so a diagnosis code can be
        /// matched to an ICD9Code row by equal values.
        /// </summary>
        [Column("icd9cm_code_id")] public string ICD9CodeId { get; set; }
        [Column("description")] public string Description { get; set; }
    }

    /// <summary>A row of mstr_lists.</summary>
    public class MasterLists
    {
        [Column("mstr_list_item_id")] public Guid MasterListItemId { get; set; }
        [Column("mstr_list_type")] public string MasterListType { get; set; }
        [Column("mstr_list_item_desc")] public string MasterListsItemDescription { get; set; }

        /// <summary>The master list types; a row's MasterListType holds the member name.</summary>
        public enum mstr_list_types
        {
            /// <summary>
            /// A filter on one list compares MasterListType with a member's name; for example
            /// mstr_list_types.Race.ToString() gives "Race", and a comparison with == is case
            /// sensitive.
            /// </summary>
            Ethnicity,
            Language,
            Race,
            Religion,
            /// <summary>
            /// Adding a member gives one more name to compare against but changes no loaded rows,
            /// since the whole table is read regardless.
            /// </summary>
            UdsIHS
        }
    }

    /// <summary>A row of allergy_type_mstr.</summary>
    public class AllergyType
    {
        /// <summary>
        /// An int, the same type DrugAllergy, Allergy and MedicationToIngredient use for their
        /// allergy_type_id.
        /// </summary>
        [Column("allergy_type_id")] public int AllergyTypeId { get; set; }
        [Column("description")] public string Description { get; set; }
        /// <summary>
        /// Legacy id and description sit beside the current ones; both ids are ints.
        /// </summary>
        [Column("legacy_type_id")] public int LegacyTypeId { get; set; }
        [Column("legacy_description")] public string LegacyDescription { get; set; }
    }

    /// <summary>A row of user_provider_relationship.</summary>
    public class UserProviderRelationship
    {
        /// <summary>
        /// A Guid, the same type UserProviderXref holds in its RelationshipId.
        /// </summary>
        [Column("relationship_id")] public Guid RelationshipId { get; set; }
        [Column("relationship_desc")] public string RelationshipDesc { get; set; }
    }

    /// <summary>A row of user_group_xref.</summary>
    public class UserGroupXref
    {
        /// <summary>
        /// Each row links one user to one group by int ids, so a user in several groups has several
        /// rows.
        /// </summary>
        [Column("user_id")] public int UserId { get; set; }
        [Column("group_id")] public int GroupId { get; set; }
    }

    /// <summary>A row of security_groups.</summary>
    public class SecurityGroup
    {
        /// <summary>
        /// GroupId is the int that UserGroupXref and GroupPerm rows also carry; the group's
        /// enterprise and practice are strings.
        /// </summary>
        [Column("group_id")] public int GroupId { get; set; }
        [Column("enterprise_id")] public string EnterpriseId { get; set; }
        [Column("practice_id")] public string PracticeId { get; set; }
    }

    /// <summary>A row of practice.</summary>
    public class Practice
    {
        [Column("practice_id")] public string PracticeId { get; set; }
        [Column("enterprise_id")] public string EnterpriseId { get; set; }
        [Column("practice_name")] public string PracticeName { get; set; }
        [Column("address_line_1")] public string AddressLine1 { get; set; }
        [Column("address_line_2")] public string AddressLine2 { get; set; }
        [Column("city")] public string City { get; set; }
        [Column("state")] public string State { get; set; }
        [Column("zip")] public string ZipCode { get; set; }
        [Column("phone")] public string PhoneNumber { get; set; }
        [Column("fax")] public string FaxNumber { get; set; }
        /// <summary>
        /// Practice uses a char delete flag, like User, Enterprise, CodeTables, AllergyReaction,
        /// Allergy and Modifier.
        /// </summary>
        [Column("delete_ind")] public char DeleteIndicator { get; set; }
    }

    /// <summary>A row of icd9cm_code_mstr.</summary>
    public class ICD9Code
    {
        [Column("icd9cm_code_id")] public string ICD9CodeId { get; set; }
        [Column("description")] public string Description { get; set; }
        /// <summary>
        /// Both bounds are non-nullable DateTime, so every loaded row has an effective and an
        /// expiry date.
        /// </summary>
        [Column("eff_date")] public DateTime EffectiveDate { get; set; }
        [Column("exp_date")] public DateTime ExpiryDate { get; set; }
    }

    /// <summary>A row of user_provider_xref.</summary>
    public class UserProviderXref
    {
        /// <summary>
        /// Each row ties a user to a provider within a practice and enterprise, under a
        /// relationship id, with EffectiveDate and EndDate as non-nullable bounds.
        /// </summary>
        [Column("user_id")] public int UserId { get; set; }
        [Column("provider_id")] public Guid ProviderId { get; set; }
        [Column("practice_id")] public string PracticeId { get; set; }
        [Column("relationship_id")] public Guid RelationshipId { get; set; }
        [Column("enterprise_id")] public string EnterpriseId { get; set; }
        [Column("effective_date")] public DateTime EffectiveDate { get; set; }
        [Column("end_date")] public DateTime EndDate { get; set; }
    }

    /// <summary>A row of timezone_xref.</summary>
    public class TimezoneXref
    {
        /// <summary>
        /// Pairs a zone_name with the name in windows_zone_name; TimeZoneLocation uses the same
        /// zone_name column alongside a country code.
        /// </summary>
        [Column("zone_name")] public string ZoneName { get; set; }
        [Column("windows_zone_name")] public string WindowsZoneName { get; set; }
    }

    /// <summary>A row of zip_code_mstr.</summary>
    public class ZipCode
    {
        [Column("zip")] public string Zip { get; set; }
        [Column("city")] public string City { get; set; }
        [Column("state")] public string State { get; set; }
        [Column("latitude")] public double Latitude { get; set; }
        /// <summary>
        /// Declared in lower case as longitude, unlike Latitude, so code must use that exact name;
        /// both are double.
        /// </summary>
        [Column("longitude")] public double longitude { get; set; }
    }

    /// <summary>A row of timezone_location.</summary>
    public class TimeZoneLocation
    {
        [Column("zone_name")] public string ZoneName { get; set; }
        [Column("country_code")] public string CountryCode { get; set; }
    }

    /// <summary>A row of resources.</summary>
    public class Resource
    {
        [Column("resource_id")] public Guid ResourceId { get; set; }
        [Column("practice_id")] public string PracticeId { get; set; }
        [Column("description")] public string Description { get; set; }
        [Column("details")] public string Details { get; set; }
        [Column("resource_type")] public string ResourceType { get; set; }
        /// <summary>
        /// The phys_id column is read into ProviderId, a Guid like Provider.ProviderId.
        /// </summary>
        [Column("phys_id")] public Guid ProviderId { get; set; }
        [Column("user_id")] public int UserId { get; set; }
        [Column("interval")] public int Interval { get; set; }
        [Column("avail_holiday_ind")] public bool AvailHolidayInd { get; set; }
        [Column("daily_template_ind")] public bool DailyTemplateInd { get; set; }
        [Column("delete_ind")] public bool DeleteInd { get; set; }
    }

    /// <summary>A row of provider_location_xref.</summary>
    public class ProviderLocationXref
    {
        [Column("provider_id")] public Guid ProviderId { get; set; }
        [Column("location_id")] public Guid LocationId { get; set; }
    }

    /// <summary>A row of local_site.</summary>
    public class LocalSiteInfo
    {
        /// <summary>
        /// Holds only the site_id column, as a string.
        /// </summary>
        [Column("site_id")] public string SiteId { get; set; }
    }

    /// <summary>A row of ingredient_list_xref.</summary>
    public class IngredientToListEntry
    {
        [Column("list_seqno")] public int ListSequenceNumber { get; set; }
        /// <summary>
        /// An int of the same type as IngredientCode.SequenceNumber, which reads the seqno column
        /// of ingredient_code_mstr.
        /// </summary>
        [Column("ingredient_code_seqno")] public int IngredientCodeSequenceNumber { get; set; }
    }

    /// <summary>A row of ingredient_code_mstr.</summary>
    public class IngredientCode
    {
        [Column("seqno")] public int SequenceNumber { get; set; }
        [Column("description")] public string Description { get; set; }
        [Column("ingredient_code_root")] public int IngredientCodeRoot { get; set; }
    }

    /// <summary>A row of drug_allergy_mstr.</summary>
    public class DrugAllergy
    {
        [Column("drug_allergy_id")] public int DrugAllergyId { get; set; }
        [Column("allergy_type_id")] public int AllergyTypeId { get; set; }
        [Column("description")] public string Description { get; set; }
    }

    /// <summary>A row of config_options.</summary>
    public class ConfigurationOption
    {
        /// <summary>
        /// App, instance and key names are all strings, and OptionValue is kept as text with no
        /// conversion in this class.
        /// </summary>
        [Column("app_name")] public string AppName { get; set; }
        [Column("instance_name")] public string InstanceName { get; set; }
        [Column("key_name")] public string KeyName { get; set; }
        [Column("option_value")] public string OptionValue { get; set; }
    }

    /// <summary>A row of code_tables.</summary>
    public class CodeTables
    {
        /// <summary>
        /// CodeTypes.ASEV.ToString() gives "ASEV", the text a filter compares with CodeType.
        /// </summary>
        [Column("code_type")] public string CodeType { get; set; }
        [Column("code")] public string Code { get; set; }
        [Column("description")] public string Description { get; set; }
        [Column("delete_ind")] public char DeleteIndicator { get; set; }
        [Column("attribute_1")] public string Attribute1 { get; set; }

        /// <summary>Code types of the code table rows; a row's CodeType holds the member name.</summary>
        public enum CodeTypes
        {
            /// <summary>Allergy severities.</summary>
            ASEV
        }
    }

    /// <summary>A row of allergy_reaction_mstr.</summary>
    public class AllergyReaction
    {
        [Column("description")] public string Description { get; set; }
        [Column("snomed_code")] public string SnomedCode { get; set; }
        [Column("delete_ind")] public char DeleteIndicator { get; set; }
        /// <summary>
        /// reaction_id is read into a property named just Id.
        /// </summary>
        [Column("reaction_id")] public Guid Id { get; set; }
        /// <summary>
        /// A char, like the DeleteIndicator beside it.
        /// </summary>
        [Column("common_flag")] public char CommonFlag { get; set; }
    }

    /// <summary>A row of allergy_mstr.</summary>
    public class Allergy
    {
        /// <summary>
        /// AllergyId is a string here, while DrugAllergy.DrugAllergyId is an int.
        /// </summary>
        [Column("allergy_id")] public string AllergyId { get; set; }
        [Column("allergy_type_id")] public int AllergyTypeId { get; set; }
        [Column("description")] public string Description { get; set; }
        [Column("delete_ind")] public char DeleteIndicator { get; set; }
    }

    /// <summary>A row of practice_location_xref.</summary>
    public class PracticeLocationXref
    {
        [Column("practice_id")] public string PracticeId { get; set; }
        /// <summary>
        /// Links a practice by its string id to a location by its Guid id.
        /// </summary>
        [Column("location_id")] public Guid LocationId { get; set; }
    }

    /// <summary>A row of payer_mstr.</summary>
    public class Payer
    {
        [Column("payer_id")] public Guid PayerId { get; set; }
        [Column("payer_name")] public string PayerName { get; set; }
    }

    /// <summary>A row of modifier_mstr.</summary>
    public class Modifier
    {
        /// <summary>
        /// ModifierId is a string key, with a char delete flag.
        /// </summary>
        [Column("modifier_id")] public string ModifierId { get; set; }
        [Column("description")] public string Description { get; set; }
        [Column("delete_ind")] public char DeleteIndicator { get; set; }
    }

    /// <summary>A row of medication_ingredient_xref.</summary>
    public class MedicationToIngredient
    {
        /// <summary>
        /// ConceptId, AllergyTypeId and HicListSequenceNumber are all ints.
        /// </summary>
        [Column("concept_id")] public int ConceptId { get; set; }
        [Column("allergy_type_id")] public int AllergyTypeId { get; set; }
        [Column("hic_list_seqno")] public int HicListSequenceNumber { get; set; }
    }

    /// <summary>A row of group_perms.</summary>
    public class GroupPerm
    {
        [Column("group_id")] public int GroupId { get; set; }
        /// <summary>
        /// SeqNo is an int and Info holds text; neither is interpreted here.
        /// </summary>
        [Column("seq_no")] public int SeqNo { get; set; }
        [Column("info")] public string Info { get; set; }
    }

    /// <summary>A row of diagnosis_status_mstr.</summary>
    public class DiagnosisStatus
    {
        [Column("description")] public string Description { get; set; }
        /// <summary>
        /// DiagnosisStatus and DiagnosisSeverity share one shape: a bool delete flag, a Guid id and
        /// a note.
        /// </summary>
        [Column("delete_ind")] public bool DeleteIndicator { get; set; }
        [Column("status_id")] public Guid StatusId { get; set; }
        [Column("note")] public string Note { get; set; }
    }

    /// <summary>A row of diagnosis_severity_mstr.</summary>
    public class DiagnosisSeverity
    {
        [Column("description")] public string Description { get; set; }
        [Column("delete_ind")] public bool DeleteIndicator { get; set; }
        [Column("severity_id")] public Guid SeverityId { get; set; }
        [Column("note")] public string Note { get; set; }
    }

    /// <summary>A row of country_code_mstr.</summary>
    public class CountryCode
    {
        /// <summary>
        /// Code and DisplayName are both strings; this class has no delete flag.
        /// </summary>
        [Column("code")] public string Code { get; set; }
        [Column("display_name")] public string DisplayName { get; set; }
    }
}

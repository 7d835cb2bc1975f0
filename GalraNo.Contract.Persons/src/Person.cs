/*
 * Holds one person row as a DataContract, with MultipleRaceId the only property lacking a Column
 * attribute. Many list items come as an id and text pair (country, county, race, ethnicity,
 * language, religion, church, contact preference, providers), while most Uds items carry only an
 * id; nothing in the type keeps a pair in step. Indicators, ids and dates are non-nullable, so
 * unset values read as false, Guid.Empty or DateTime.MinValue. The copy constructor reflects over
 * Person's properties, so a property added with a setter is copied without further code.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.Contract.Persons
{
    /// <summary>
    /// A person row (patient or not): names, demographics, addresses, phones and list items.
    /// </summary>
    [DataContract(Name = "Person", Namespace = "GalraNo.Contract.Persons")]
    public class Person
    {
        /// <summary>
        /// Declared because writing the copy constructor removes the implicit parameterless one. It
        /// leaves every property at its default: null strings and list, Guid.Empty, false, 0 and
        /// DateTime.MinValue.
        /// </summary>
        public Person()
        {
        }

        /// <summary>Copies every property of the given person (the race list is shared).</summary>
        public Person(Person person)
        {
            // Reads the property list from typeof(Person), not from the argument's runtime type,
            // so when a derived instance is passed only the properties Person exposes are copied.
            // The argument must not be null, because GetValue on an instance property throws for a
            // null target.
            foreach (var property in typeof(Person).GetProperties())
            {
                // Every property of the class has a public setter, so all are copied. The check
                // only matters for a read-only property, which would make SetValue throw.
                if (property.CanWrite)
                    property.SetValue(this, property.GetValue(person, null), null);
            }
        }

        /// <summary>
        /// The copy keeps this key as well, so a Person made by the copy constructor has the same
        /// key as its source, not a new one.
        /// </summary>
        [DataMember, Column("person_id")]
        public Guid PersonId { get; set; }

        [DataMember, Column("enterprise_id")]
        public string EnterpriseId { get; set; }

        [DataMember, Column("practice_id")]
        public string PracticeId { get; set; }

        [DataMember, Column("site_id")]
        public string SiteId { get; set; }

        /// <summary>
        /// Person number, other id, external id, SSN, phones and zips are strings, so leading zeros
        /// and punctuation are kept as given, and no numeric check happens in this type.
        /// </summary>
        [DataMember, Column("person_nbr")]
        public string PersonNbr { get; set; }

        [DataMember, Column("other_id_number")]
        public string OtherIdNumber { get; set; }

        [DataMember, Column("external_id")]
        public string ExternalId { get; set; }

        [DataMember, Column("last_name")]
        public string LastName { get; set; }

        [DataMember, Column("first_name")]
        public string FirstName { get; set; }

        [DataMember, Column("middle_name")]
        public string MiddleName { get; set; }

        [DataMember, Column("prefix")]
        public string Prefix { get; set; }

        [DataMember, Column("suffix")]
        public string Suffix { get; set; }

        [DataMember, Column("prior_last_name")]
        public string PriorLastName { get; set; }

        [DataMember, Column("nickname")]
        public string Nickname { get; set; }

        [DataMember, Column("mothers_maiden_name")]
        public string MothersMaidenName { get; set; }

        /// <summary>
        /// An unknown birth date cannot be null here; it shows up as DateTime.MinValue, which
        /// callers must treat as missing themselves.
        /// </summary>
        [DataMember, Column("date_of_birth")]
        public DateTime DateOfBirth { get; set; }

        [DataMember, Column("sex")]
        public string Sex { get; set; }

        [DataMember, Column("ssn")]
        public string Ssn { get; set; }

        [DataMember, Column("marital_status")]
        public string MaritalStatus { get; set; }

        /// <summary>
        /// ExpiredInd and ExpiredDate are independent: nothing stops a date being set while the
        /// indicator is false, or the reverse.
        /// </summary>
        [DataMember, Column("expired_ind")]
        public bool ExpiredInd { get; set; }

        [DataMember, Column("expired_date")]
        public DateTime ExpiredDate { get; set; }

        [DataMember, Column("smoker_ind")]
        public bool SmokerInd { get; set; }

        [DataMember, Column("veteran_ind")]
        public bool VeteranInd { get; set; }

        [DataMember, Column("student_status")]
        public string StudentStatus { get; set; }

        [DataMember, Column("address_line_1")]
        public string AddressLine1 { get; set; }

        [DataMember, Column("address_line_2")]
        public string AddressLine2 { get; set; }

        [DataMember, Column("city")]
        public string City { get; set; }

        [DataMember, Column("state")]
        public string State { get; set; }

        [DataMember, Column("zip")]
        public string Zip { get; set; }

        /// <summary>
        /// Country text and CountryId are set separately, so changing one leaves the other
        /// untouched; the county pair below works the same way.
        /// </summary>
        [DataMember, Column("country")]
        public string Country { get; set; }

        [DataMember, Column("country_id")]
        public Guid CountryId { get; set; }

        [DataMember, Column("county")]
        public string County { get; set; }

        [DataMember, Column("county_id")]
        public Guid CountyId { get; set; }

        /// <summary>
        /// The secondary address repeats the primary set item for item, each under a sec_ column,
        /// with its own country and county id and text.
        /// </summary>
        [DataMember, Column("sec_address_line_1")]
        public string SecondaryAddressLine1 { get; set; }

        [DataMember, Column("sec_address_line_2")]
        public string SecondaryAddressLine2 { get; set; }

        [DataMember, Column("sec_city")]
        public string SecondaryCity { get; set; }

        [DataMember, Column("sec_state")]
        public string SecondaryState { get; set; }

        [DataMember, Column("sec_zip")]
        public string SecondaryZip { get; set; }

        [DataMember, Column("sec_country")]
        public string SecondaryCountry { get; set; }

        [DataMember, Column("sec_country_id")]
        public Guid SecondaryCountryId { get; set; }

        [DataMember, Column("sec_county")]
        public string SecondaryCounty { get; set; }

        [DataMember, Column("sec_county_id")]
        public Guid SecondaryCountyId { get; set; }

        /// <summary>
        /// The home, secondary home, day, alternate and cell phones each carry a comment property,
        /// but the international ones do not. Only the day and alternate phones have an extension,
        /// and only the alternate one has a description.
        /// </summary>
        [DataMember, Column("home_phone")]
        public string HomePhone { get; set; }

        [DataMember, Column("home_phone_comment")]
        public string HomePhoneComment { get; set; }

        [DataMember, Column("sec_home_phone")]
        public string SecondaryHomePhone { get; set; }

        [DataMember, Column("sec_home_phone_comment")]
        public string SecondaryHomePhoneComment { get; set; }

        [DataMember, Column("day_phone")]
        public string DayPhone { get; set; }

        [DataMember, Column("day_phone_ext")]
        public string DayPhoneExt { get; set; }

        [DataMember, Column("day_phone_comment")]
        public string DayPhoneComment { get; set; }

        [DataMember, Column("alt_phone")]
        public string AltPhone { get; set; }

        [DataMember, Column("alt_phone_ext")]
        public string AltPhoneExt { get; set; }

        [DataMember, Column("alt_phone_desc")]
        public string AltPhoneDescription { get; set; }

        [DataMember, Column("alt_phone_comment")]
        public string AltPhoneComment { get; set; }

        [DataMember, Column("cell_phone")]
        public string CellPhone { get; set; }

        [DataMember, Column("cell_phone_comment")]
        public string CellPhoneComment { get; set; }

        /// <summary>
        /// International phones and zip sit beside HomePhone and Zip rather than replacing them, so
        /// the type can hold both sets at once.
        /// </summary>
        [DataMember, Column("int_home_phone")]
        public string InternationalHomePhone { get; set; }

        [DataMember, Column("int_work_phone")]
        public string InternationalWorkPhone { get; set; }

        [DataMember, Column("int_zip")]
        public string InternationalZip { get; set; }

        [DataMember, Column("email_address")]
        public string Email { get; set; }

        [DataMember, Column("email_address_comment")]
        public string EmailComment { get; set; }

        [DataMember, Column("contact_seq")]
        public string ContactSeq { get; set; }

        /// <summary>
        /// The contact preference id and its description are separate properties, and
        /// ContactAlertInd is an independent flag.
        /// </summary>
        [DataMember, Column("contact_pref_id")]
        public Guid ContactPrefId { get; set; }

        [DataMember, Column("contact_pref_desc")]
        public string ContactPrefDescription { get; set; }

        [DataMember, Column("contact_alert_ind")]
        public bool ContactAlertInd { get; set; }

        /// <summary>Race item of this row; a person with several races has one row per race.</summary>
        [DataMember, Column("race_id")]
        public Guid RaceId { get; set; }

        /// <summary>
        /// The race text belongs to the same row as RaceId and holds one race, even when
        /// MultipleRaceId lists several.
        /// </summary>
        [DataMember, Column("race")]
        public string Race { get; set; }

        [DataMember, Column("ethnicity_id")]
        public Guid EthnicityId { get; set; }

        [DataMember, Column("ethnicity")]
        public string Ethnicity { get; set; }

        [DataMember, Column("language_id")]
        public Guid LanguageId { get; set; }

        [DataMember, Column("language")]
        public string Language { get; set; }

        [DataMember, Column("religion_id")]
        public Guid ReligionId { get; set; }

        [DataMember, Column("religion")]
        public string Religion { get; set; }

        [DataMember, Column("church_id")]
        public Guid ChurchId { get; set; }

        [DataMember, Column("church")]
        public string Church { get; set; }

        [DataMember, Column("community_code_id")]
        public Guid CommunityCodeId { get; set; }

        /// <summary>
        /// Provider ids and names are separate properties: setting PrimaryCareProviderId does not
        /// fill PrimaryCareProviderName, and the same holds for the dental pair.
        /// </summary>
        [DataMember, Column("primarycare_prov_id")]
        public Guid PrimaryCareProviderId { get; set; }

        [DataMember, Column("primarycare_prov_name")]
        public string PrimaryCareProviderName { get; set; }

        [DataMember, Column("primary_dental_prov_id")]
        public Guid PrimaryDentalProviderId { get; set; }

        [DataMember, Column("primary_dental_prov_name")]
        public string PrimaryDentalProviderName { get; set; }

        [DataMember, Column("image_id")]
        public Guid ImageId { get; set; }

        [DataMember, Column("self_pay_ind")]
        public bool SelfPayInd { get; set; }

        [DataMember, Column("uds_homeless_status_id")]
        public Guid UdsHomelessStatusId { get; set; }

        [DataMember, Column("uds_migrant_worker_status_id")]
        public Guid UdsMigrantWorkerStatusId { get; set; }

        [DataMember, Column("uds_language_barrier_id")]
        public Guid UdsLanguageBarrierId { get; set; }

        [DataMember, Column("uds_primary_med_coverage_id")]
        public Guid UdsPrimaryMedCoverageId { get; set; }

        [DataMember, Column("uds_pub_hsng_pri_care_id")]
        public Guid UdsPubHsngPriCareId { get; set; }

        [DataMember, Column("uds_school_hlth_ctr_id")]
        public Guid UdsSchoolHlthCtrId { get; set; }

        /// <summary>
        /// UdsRaceId and UdsEthnicityId are apart from RaceId and EthnicityId; nothing here copies
        /// one into the other.
        /// </summary>
        [DataMember, Column("uds_race_id")]
        public Guid UdsRaceId { get; set; }

        [DataMember, Column("uds_ethnicity_id")]
        public Guid UdsEthnicityId { get; set; }

        [DataMember, Column("uds_tribal_affiliation_id")]
        public Guid UdsTribalAffiliationId { get; set; }

        [DataMember, Column("uds_blood_quantum_id")]
        public Guid UdsBloodQuantumId { get; set; }

        /// <summary>
        /// A string, unlike the bool VeteranInd above; the two are not linked.
        /// </summary>
        [DataMember, Column("uds_veteran_status")]
        public string UdsVeteranStatus { get; set; }

        /// <summary>
        /// Like the expired pair, the consent indicator and its date are set independently, and an
        /// unset date reads as DateTime.MinValue.
        /// </summary>
        [DataMember, Column("uds_consent_to_treat_ind")]
        public bool UdsConsentToTreatInd { get; set; }

        [DataMember, Column("uds_consent_to_treat_date")]
        public DateTime UdsConsentToTreatDate { get; set; }

        [DataMember, Column("uds_ihs_elig_status_id")]
        public Guid UdsIhsEligStatusId { get; set; }

        [DataMember, Column("uds_tribal_class_id")]
        public Guid UdsTribalClassId { get; set; }

        [DataMember, Column("uds_decendancy_id")]
        public Guid UdsDecendancyId { get; set; }

        /// <summary>Time zone reference of the creation time.</summary>
        [DataMember, Column("create_timestamp_tz")]
        public int CreateTimestampTimeZone { get; set; }

        /// <summary>Time zone reference of the last change.</summary>
        [DataMember, Column("modify_timestamp_tz")]
        public int ModifyTimestampTimeZone { get; set; }

        /// <summary>All race items of the person, in row order; filled after the rows are read.</summary>
        [DataMember]
        public IList<Guid> MultipleRaceId { get; set; }
    }
}

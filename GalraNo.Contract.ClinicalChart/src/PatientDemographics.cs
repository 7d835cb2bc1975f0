/*
 * Gathers what is shown about a patient: names and identifiers, age, address and phones, care
 * provider, office dates, pharmacies, emergency contact and obstetric figures. Unlike Patient,
 * none of its properties carries a Column attribute, so none names a column, and its values are
 * whatever the code that fills it sets. Dates and ids are value types, so unset ones read as
 * DateTime.MinValue and Guid.Empty, while the strings and PharmacyList can be null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using GalraNo.Contract.Pharmacies;

namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// The demographics shown with a patient's chart: the person, the patient record of the
    /// practice, the emergency contact and, for women, the obstetric history.
    /// </summary>
    [DataContract(Name = "PatientDemographics", Namespace = "GalraNo.Contract.ClinicalChart")]
    public class PatientDemographics : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember]
        public Guid PersonId { get; set; }

        [DataMember]
        public string PersonNumber { get; set; }

        [DataMember]
        public string OtherId { get; set; }

        [DataMember]
        public string LastName { get; set; }

        [DataMember]
        public string FirstName { get; set; }

        [DataMember]
        public string MiddleName { get; set; }

        [DataMember]
        public DateTime DateOfBirth { get; set; }

        /// <summary>
        /// AgeInYears, AgeInDays, AgeDisplayString and IsPediatricPatient are stored values rather
        /// than being computed from DateOfBirth in this class, so they can disagree with it if only
        /// one is set.
        /// </summary>
        [DataMember]
        public int AgeInYears { get; set; }

        [DataMember]
        public int AgeInDays { get; set; }

        [DataMember]
        public string AgeDisplayString { get; set; }

        [DataMember]
        public bool IsPediatricPatient { get; set; }

        [DataMember]
        public string Sex { get; set; }

        [DataMember]
        public string SSN { get; set; }

        [DataMember]
        public string MaritalStatus { get; set; }

        [DataMember]
        public string Race { get; set; }

        [DataMember]
        public Guid ImageId { get; set; }

        [DataMember]
        public string AddressLine1 { get; set; }

        [DataMember]
        public string AddressLine2 { get; set; }

        [DataMember]
        public string City { get; set; }

        [DataMember]
        public string State { get; set; }

        [DataMember]
        public string Zip { get; set; }

        [DataMember]
        public string Country { get; set; }

        [DataMember]
        public string HomePhone { get; set; }

        [DataMember]
        public string SecondaryHomePhone { get; set; }

        /// <summary>
        /// Only the day and alternate phones keep a separate extension; HomePhone,
        /// SecondaryHomePhone and CellPhone have none.
        /// </summary>
        [DataMember]
        public string DayPhone { get; set; }

        [DataMember]
        public string DayPhoneExt { get; set; }

        [DataMember]
        public string AltPhone { get; set; }

        [DataMember]
        public string AltPhoneExt { get; set; }

        [DataMember]
        public string CellPhone { get; set; }

        [DataMember]
        public string EmailAddress { get; set; }

        [DataMember]
        public string ContactSeq { get; set; }

        /// <summary>
        /// The provider's id and display name are separate members, and this class does not keep
        /// them in step.
        /// </summary>
        [DataMember]
        public Guid PrimaryCareProviderId { get; set; }

        [DataMember]
        public string PrimaryCareProvider { get; set; }

        [DataMember]
        public DateTime FirstOfficeDate { get; set; }

        [DataMember]
        public DateTime LastOfficeDate { get; set; }

        [DataMember]
        public DateTime NextOfficeDate { get; set; }

        /// <summary>
        /// The primary and secondary pharmacy ids are Guids held apart from PharmacyList, and this
        /// class does not require the list to contain them.
        /// </summary>
        [DataMember]
        public Guid PrimaryPharmacyId { get; set; }

        [DataMember]
        public Guid SecondaryPharmacyId { get; set; }

        [DataMember]
        public List<Pharmacy> PharmacyList { get; set; }

        [DataMember]
        public string BloodType { get; set; }

        /// <summary>
        /// This is a string, not a bool, like the indicator strings on Patient.
        /// </summary>
        [DataMember]
        public string NoKnownAllergies { get; set; }

        [DataMember]
        public string EmergencyContactLastName { get; set; }

        [DataMember]
        public string EmergencyContactFirstName { get; set; }

        [DataMember]
        public string EmergencyContactRelation { get; set; }

        [DataMember]
        public string EmergencyContactAddressLine1 { get; set; }

        [DataMember]
        public string EmergencyContactAddressLine2 { get; set; }

        [DataMember]
        public string EmergencyContactCity { get; set; }

        [DataMember]
        public string EmergencyContactState { get; set; }

        [DataMember]
        public string EmergencyContactZip { get; set; }

        [DataMember]
        public string EmergencyContactPhone { get; set; }

        [DataMember]
        public string EmergencyContactAltPhone { get; set; }

        [DataMember]
        public string EmergencyContactAltPhoneDesc { get; set; }

        /// <summary>
        /// The obstetric members are plain values, and this class does no check on Sex before they
        /// are set.
        /// </summary>
        [DataMember]
        public PregnancyStatus PregnancyStatus { get; set; }

        [DataMember]
        public DateTime PregnancyEncounterDate { get; set; }

        /// <summary>
        /// Gravid, Parity and LivingChildren are ints that default to 0, so a zero cannot be told
        /// apart from a value that was never filled.
        /// </summary>
        [DataMember]
        public int Gravid { get; set; }

        [DataMember]
        public int Parity { get; set; }

        [DataMember]
        public int LivingChildren { get; set; }

        [DataMember]
        public string Menopausal { get; set; }

        [DataMember]
        public string UdsIhsEligStatus { get; set; }

        [DataMember]
        public string UdsPrimaryMedCoverage { get; set; }
    }
}

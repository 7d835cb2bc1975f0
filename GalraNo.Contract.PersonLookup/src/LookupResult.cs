/*
 * Shapes one row of a person search as a DataContract, with every property carrying a Column
 * attribute that names its source column. DuplicateCheckResult derives from it without adding
 * members. Search hits and duplicate matches therefore share exactly these fields, and any member
 * added here reaches both.
 */
using System;
using System.Runtime.Serialization;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.Contract.PersonLookup
{
    /// <summary>
    /// One person found by a search (or matched by a duplicate check), read from the person row.
    /// </summary>
    [DataContract(Name = "LookupResult", Namespace = "GalraNo.Contract.PersonLookup")]
    public class LookupResult
    {
        [DataMember, Column("person_id")]
        public Guid PersonId { get; set; }

        /// <summary>Person id of the patient chart; empty when the person is no patient.</summary>
        [DataMember, Column("patient_person_id")]
        public Guid PatientPersonId { get; set; }

        [DataMember, Column("enterprise_chart_ind")]
        public bool EnterpriseChart { get; set; }

        [DataMember, Column("last_name")]
        public string LastName { get; set; }

        [DataMember, Column("first_name")]
        public string FirstName { get; set; }

        [DataMember, Column("middle_name")]
        public string MiddleName { get; set; }

        [DataMember, Column("address_line_1")]
        public string AddressLine1 { get; set; }

        [DataMember, Column("address_line_2")]
        public string AddressLine2 { get; set; }

        [DataMember, Column("city")]
        public string City { get; set; }

        [DataMember, Column("state")]
        public string State { get; set; }

        /// <summary>
        /// Mapped from the zip column, which Person exposes under the name Zip.
        /// </summary>
        [DataMember, Column("zip")]
        public string ZipCode { get; set; }

        [DataMember, Column("sex")]
        public string Sex { get; set; }

        /// <summary>
        /// Not nullable, so an unset birth date reads as DateTime.MinValue, not null.
        /// </summary>
        [DataMember, Column("date_of_birth")]
        public DateTime DateOfBirth { get; set; }

        [DataMember, Column("home_phone")]
        public string HomePhone { get; set; }

        /// <summary>
        /// Text column with the same name that Person.Ssn uses.
        /// </summary>
        [DataMember, Column("ssn")]
        public string SSN { get; set; }
    }
}

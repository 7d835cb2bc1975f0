using System;
using System.Runtime.Serialization;

namespace GalraNo.Contract.PersonLookup
{
    /// <summary>
    /// Criteria of a person search, with the searching user's privacy level and lookup permissions.
    /// </summary>
    [DataContract(Name = "FilterCriteria", Namespace = "GalraNo.Contract.PersonLookup")]
    public class FilterCriteria
    {
        [DataMember]
        public string LastName { get; set; }

        [DataMember]
        public string FirstName { get; set; }

        [DataMember]
        public string MiddleName { get; set; }

        [DataMember]
        public DateTime DateOfBirth { get; set; }

        [DataMember]
        public string HomePhone { get; set; }

        [DataMember]
        public string SSN { get; set; }

        /// <summary>True to find patients only, false to find any person.</summary>
        [DataMember]
        public bool ReturnPatientsOnly { get; set; }

        /// <summary>Privacy level of the searching user.</summary>
        [DataMember]
        public int PrivacyLevel { get; set; }

        [DataMember]
        public bool HasSecureLookupPermission { get; set; }

        [DataMember]
        public bool HasAdd2InclusionPermission { get; set; }

        /// <summary>Null means persons of any enrollment status.</summary>
        [DataMember]
        public GaldaRelEnrollmentStatus? EnrollmentStatus { get; set; }
    }
}

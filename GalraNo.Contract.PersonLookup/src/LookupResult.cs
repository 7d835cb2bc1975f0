using System;
using System.Runtime.Serialization;

namespace GalraNo.Contract.PersonLookup
{
    /// <summary>
    /// One person found by a search.
    /// </summary>
    [DataContract(Name = "LookupResult", Namespace = "GalraNo.Contract.PersonLookup")]
    public class LookupResult
    {
        [DataMember]
        public Guid PersonId { get; set; }

        /// <summary>Person id of the patient chart; empty when the person is no patient.</summary>
        [DataMember]
        public Guid PatientPersonId { get; set; }

        [DataMember]
        public bool EnterpriseChart { get; set; }

        [DataMember]
        public string LastName { get; set; }

        [DataMember]
        public string FirstName { get; set; }

        [DataMember]
        public string MiddleName { get; set; }

        [DataMember]
        public string AddressLine1 { get; set; }

        [DataMember]
        public string AddressLine2 { get; set; }

        [DataMember]
        public string City { get; set; }

        [DataMember]
        public string State { get; set; }

        [DataMember]
        public string ZipCode { get; set; }

        [DataMember]
        public string Sex { get; set; }

        [DataMember]
        public DateTime DateOfBirth { get; set; }

        [DataMember]
        public string HomePhone { get; set; }

        [DataMember]
        public string SSN { get; set; }
    }
}

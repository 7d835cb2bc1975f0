/*
 * Carries one person found by a mobile search to the client as an immutable data contract: every
 * value comes in through the constructor, and each property has a private setter, so a result
 * cannot be changed once built.
 */
using System;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.PersonLookup
{
    /// <summary>
    /// One person found by a mobile search; EnterpriseChart is set only when the enterprise also
    /// has patient matching turned on.
    /// </summary>
    [DataContract(Name = "LookupResult", Namespace = "GalraNo.Contract.Mobile.PersonLookup")]
    public class LookupResult
    {
        /// <summary>
        /// Takes all fifteen values by position, with many adjacent strings; swapping two of them,
        /// such as firstName and lastName or city and state, still compiles but fills the wrong
        /// property, so callers must keep this exact order.
        /// </summary>
        public LookupResult(Guid personId, Guid patientPersonId, bool enterpriseChart, string lastName, string firstName,
            string middleName, string addressLine1, string addressLine2, string city, string state, string zipCode,
            string sex, DateTime dateOfBirth, string homePhone, string ssn)
        {
            PersonId = personId;
            PatientPersonId = patientPersonId;
            EnterpriseChart = enterpriseChart;
            LastName = lastName;
            FirstName = firstName;
            MiddleName = middleName;
            AddressLine1 = addressLine1;
            AddressLine2 = addressLine2;
            City = city;
            State = state;
            ZipCode = zipCode;
            Sex = sex;
            DateOfBirth = dateOfBirth;
            HomePhone = homePhone;
            SSN = ssn;
        }

        [DataMember]
        public Guid PersonId { get; private set; }

        [DataMember]
        public Guid PatientPersonId { get; private set; }

        [DataMember]
        public bool EnterpriseChart { get; private set; }

        [DataMember]
        public string LastName { get; private set; }

        [DataMember]
        public string FirstName { get; private set; }

        [DataMember]
        public string MiddleName { get; private set; }

        [DataMember]
        public string AddressLine1 { get; private set; }

        [DataMember]
        public string AddressLine2 { get; private set; }

        [DataMember]
        public string City { get; private set; }

        [DataMember]
        public string State { get; private set; }

        [DataMember]
        public string ZipCode { get; private set; }

        [DataMember]
        public string Sex { get; private set; }

        [DataMember]
        public DateTime DateOfBirth { get; private set; }

        [DataMember]
        public string HomePhone { get; private set; }

        /// <summary>
        /// The private setters do not stop the data contract serializer on the receiving side,
        /// because it fills marked members directly rather than through this constructor.
        /// </summary>
        [DataMember]
        public string SSN { get; private set; }
    }
}

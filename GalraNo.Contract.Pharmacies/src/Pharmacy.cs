using System;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Pharmacies
{
    /// <summary>
    /// A pharmacy a prescription can be sent or faxed to.
    /// </summary>
    [DataContract(Name = "Pharmacy", Namespace = "GalraNo.Contract.Pharmacies")]
    public class Pharmacy
    {
        [DataMember]
        public Guid PharmacyId { get; set; }

        [DataMember]
        public string Name { get; set; }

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
        public string PhoneNumber { get; set; }

        [DataMember]
        public string AlternatePhoneNumber { get; set; }

        [DataMember]
        public string AlternatePhoneNumberDescription { get; set; }

        [DataMember]
        public string Fax { get; set; }

        /// <summary>The pharmacy's NCPDP id, needed to send electronically.</summary>
        [DataMember]
        public string NcpdpId { get; set; }

        [DataMember]
        public string ChiefPharmName { get; set; }

        /// <summary>"Y" when the pharmacy takes prescriptions by fax.</summary>
        [DataMember]
        public string RxByFaxInd { get; set; }

        [DataMember]
        public string ActiveErxInd { get; set; }

        [DataMember]
        public DateTime SurescriptsEnrollDate { get; set; }

        [DataMember]
        public DateTime SurescriptsUnenrollDate { get; set; }

        /// <summary>Place in the patient's defaults: 1 first, 2 second, 3 mail order, 0 none.</summary>
        [DataMember]
        public int PharmacyType { get; set; }

        /// <summary>Distance from the searched point, for radius searches.</summary>
        [DataMember]
        public decimal Distance { get; set; }
    }
}

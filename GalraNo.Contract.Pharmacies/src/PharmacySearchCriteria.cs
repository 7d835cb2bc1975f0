using System.Runtime.Serialization;

namespace GalraNo.Contract.Pharmacies
{
    /// <summary>
    /// A pharmacy search: by name and address parts, or (Radius above zero) within Radius of a zip
    /// code or of a city's centre.
    /// </summary>
    [DataContract(Name = "PharmacySearchCriteria", Namespace = "GalraNo.Contract.Pharmacies")]
    public class PharmacySearchCriteria
    {
        /// <summary>"Retail" for retail pharmacies; anything else searches mail order ones.</summary>
        [DataMember]
        public string SearchType { get; set; }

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
        public string ZipCode { get; set; }

        [DataMember]
        public string PhoneNumber { get; set; }

        [DataMember]
        public int Radius { get; set; }

        [DataMember]
        public double Latitude { get; set; }

        [DataMember]
        public double longitude { get; set; }
    }
}

using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Pharmacies
{
    /// <summary>
    /// Pharmacies found, or the reasons the criteria were refused.
    /// </summary>
    [DataContract(Name = "PharmacySearchResult", Namespace = "GalraNo.Contract.Pharmacies")]
    public class PharmacySearchResult
    {
        [DataMember]
        public bool Succeeded { get; set; }

        [DataMember]
        public IEnumerable<string> Errors { get; set; }

        [DataMember]
        public IEnumerable<Pharmacy> Pharmacies { get; set; }
    }
}

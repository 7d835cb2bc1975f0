using System;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.PersonLookup
{
    /// <summary>
    /// What the mobile client searches persons by; the manager needs at least one name, the birth
    /// date, the home phone or the SSN.
    /// </summary>
    [DataContract(Name = "LookupFilter", Namespace = "GalraNo.Contract.Mobile.PersonLookup")]
    public class LookupFilter
    {
        [DataMember]
        public string LastName { get; set; }

        [DataMember]
        public string FirstName { get; set; }

        [DataMember]
        public string MiddleName { get; set; }

        /// <summary>Default (zero ticks) means not searched by.</summary>
        [DataMember]
        public DateTime DateOfBirth { get; set; }

        [DataMember]
        public string HomePhone { get; set; }

        [DataMember]
        public string SSN { get; set; }

        /// <summary>Limits the search to persons included in the patient portal.</summary>
        [DataMember]
        public bool IsGaldaRelEnabled { get; set; }
    }
}

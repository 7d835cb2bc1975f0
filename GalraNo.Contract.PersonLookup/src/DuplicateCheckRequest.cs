using System;
using System.Runtime.Serialization;

namespace GalraNo.Contract.PersonLookup
{
    /// <summary>
    /// What a new person is checked against before it is added: by demographics (last name, sex,
    /// birth date) and/or by SSN, as the practice preferences enable.
    /// </summary>
    [DataContract(Name = "DuplicateCheckRequest", Namespace = "GalraNo.Contract.PersonLookup")]
    public class DuplicateCheckRequest
    {
        [DataMember]
        public string EnterpriseId { get; set; }

        [DataMember]
        public string PracticeId { get; set; }

        [DataMember]
        public bool CheckDupeDemo { get; set; }

        [DataMember]
        public string LastName { get; set; }

        [DataMember]
        public string Sex { get; set; }

        [DataMember]
        public DateTime DateOfBirth { get; set; }

        [DataMember]
        public bool CheckDupeSsn { get; set; }

        [DataMember]
        public string Ssn { get; set; }

        /// <summary>From the practice's DisableDupeSSNOnAll preference; when set, ExcludeSsn is not used.</summary>
        [DataMember]
        public bool ExcludeAllSsn { get; set; }

        /// <summary>SSN values the practice excludes from the check.</summary>
        [DataMember]
        public string ExcludeSsn { get; set; }
    }
}

using System.Runtime.Serialization;

namespace GalraNo.Contract.Audit.Common
{
    /// <summary>
    /// One field of an audited change: where it is, which field, its value before and after.
    /// </summary>
    [DataContract(Name = "DataTrail", Namespace = "GalraNo.Contract.Audit.Common")]
    public class DataTrail
    {
        /// <summary>Screen or area the field belongs to.</summary>
        [DataMember]
        public string Location { get; set; }

        [DataMember]
        public string Field { get; set; }

        [DataMember]
        public string OldValue { get; set; }

        [DataMember]
        public string NewValue { get; set; }

        [DataMember]
        public string Description { get; set; }
    }
}

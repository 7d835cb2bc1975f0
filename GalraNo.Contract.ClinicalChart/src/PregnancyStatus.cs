using System.Runtime.Serialization;

namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// Whether the patient is pregnant now, as answered in the history template (stored by name).
    /// </summary>
    [DataContract(Name = "PregnancyStatus", Namespace = "GalraNo.Contract.ClinicalChart")]
    public enum PregnancyStatus
    {
        /// <summary>
        /// Not answered.
        /// </summary>
        [EnumMember]
        Unknown = 0,
        [EnumMember]
        Yes,
        [EnumMember]
        No
    }
}

using System.Runtime.Serialization;

namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// Tobacco use as answered in the social history; the values are the stored answer characters.
    /// </summary>
    [DataContract(Name = "TobaccoUsage", Namespace = "GalraNo.Contract.ClinicalChart")]
    public enum TobaccoUsage
    {
        /// <summary>
        /// Not answered, or an answer character with no member.
        /// </summary>
        [EnumMember]
        Unknown = 0,
        [EnumMember]
        Yes = 'Y',
        [EnumMember]
        No = 'N'
    }
}

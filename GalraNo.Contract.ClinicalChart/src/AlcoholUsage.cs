using System.Runtime.Serialization;

namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// Alcohol use as answered in the social history; the values are the stored answer characters.
    /// </summary>
    [DataContract(Name = "AlcoholUsage", Namespace = "GalraNo.Contract.ClinicalChart")]
    public enum AlcoholUsage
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

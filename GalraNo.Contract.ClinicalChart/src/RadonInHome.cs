using System.Runtime.Serialization;

namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// Whether the home was tested for radon, as answered in the social history; the values are the
    /// stored answer characters.
    /// </summary>
    [DataContract(Name = "RadonInHome", Namespace = "GalraNo.Contract.ClinicalChart")]
    public enum RadonInHome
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

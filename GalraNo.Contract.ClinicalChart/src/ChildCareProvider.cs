using System.Runtime.Serialization;

namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// Who looks after a child; the pediatric social history stores the name (compared case-
    /// insensitively).
    /// </summary>
    [DataContract(Name = "ChildCareProvider", Namespace = "GalraNo.Contract.ClinicalChart")]
    public enum ChildCareProvider
    {
        [EnumMember]
        Mother = 0,
        [EnumMember]
        Father,
        [EnumMember]
        Grandparent,
        [EnumMember]
        Sibling,
        [EnumMember]
        Nanny,
        [EnumMember]
        Daycare,
        [EnumMember]
        Sitter
    }
}

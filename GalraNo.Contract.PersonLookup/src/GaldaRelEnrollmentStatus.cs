using System.Runtime.Serialization;

namespace GalraNo.Contract.PersonLookup
{
    /// <summary>
    /// Patient portal enrollment a person search can be limited to.
    /// </summary>
    [DataContract(Name = "GaldaRelEnrollmentStatus", Namespace = "GalraNo.Contract.PersonLookup")]
    public enum GaldaRelEnrollmentStatus
    {
        [EnumMember]
        Included
    }
}

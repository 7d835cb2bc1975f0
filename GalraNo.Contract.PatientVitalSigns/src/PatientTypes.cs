using System.Runtime.Serialization;

namespace GalraNo.Contract.PatientVitalSigns
{
    /// <summary>
    /// Age group whose vital sign ranges apply: infant up to 2 years, child up to the pediatric age.
    /// </summary>
    [DataContract(Name = "PatientTypes", Namespace = "GalraNo.Contract.PatientVitalSigns")]
    public enum PatientTypes
    {
        [EnumMember]
        Infant,

        [EnumMember]
        Child,

        [EnumMember]
        Adult
    }
}

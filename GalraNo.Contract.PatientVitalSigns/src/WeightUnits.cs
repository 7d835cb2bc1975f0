using System.Runtime.Serialization;

namespace GalraNo.Contract.PatientVitalSigns
{
    /// <summary>
    /// Unit a patient weight is given in.
    /// </summary>
    [DataContract(Name = "WeightUnits", Namespace = "GalraNo.Contract.PatientVitalSigns")]
    public enum WeightUnits
    {
        [EnumMember]
        Pounds,

        [EnumMember]
        Kilograms
    }
}

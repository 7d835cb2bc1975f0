using System.Runtime.Serialization;

namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// The abnormal flag of a lab result (HL7 OBX-8); Orders.Convert maps it to and from the flag
    /// codes, its display colour and its severity index.
    /// </summary>
    [DataContract(Name = "AbnormalResultFlags", Namespace = "GalraNo.Contract.ClinicalChart")]
    public enum AbnormalResultFlags
    {
        /// <summary>
        /// A flag code that is not recognised.
        /// </summary>
        [EnumMember]
        Unknown = 0,
        [EnumMember]
        Normal,
        [EnumMember]
        AbnormalHigh,
        [EnumMember]
        PanicHigh,
        [EnumMember]
        HighDilution,
        [EnumMember]
        AbnormalLow,
        [EnumMember]
        PanicLow,
        [EnumMember]
        LowDilution,
        [EnumMember]
        Abnormal,
        [EnumMember]
        PanicAbnormal,
        [EnumMember]
        UnexpectedAbnormal,
        [EnumMember]
        SignificantAbnormalChange,
        [EnumMember]
        BorderlineAbnormal,
        [EnumMember]
        External,
        [EnumMember]
        Resistant,
        [EnumMember]
        Intermediate,
        [EnumMember]
        Sensitive,
        [EnumMember]
        MoreSensitive,
        [EnumMember]
        VerySensitive
    }
}

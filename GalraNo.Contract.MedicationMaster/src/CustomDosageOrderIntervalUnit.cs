using System.Runtime.Serialization;

namespace GalraNo.Contract.MedicationMaster
{
    /// <summary>
    /// Interval or duration unit of a custom dosage order; the lower-case name is what is saved.
    /// </summary>
    [DataContract(Name = "CustomDosageOrderIntervalUnit", Namespace = "GalraNo.Contract.MedicationMaster")]
    public enum CustomDosageOrderIntervalUnit
    {
        [EnumMember]
        HOUR,

        [EnumMember]
        MIN,

        [EnumMember]
        DAY,

        [EnumMember]
        WEEK,

        [EnumMember]
        MONTH,

        /// <summary>At bedtime.</summary>
        [EnumMember]
        QHS,

        /// <summary>In the morning.</summary>
        [EnumMember]
        QAM,

        /// <summary>In the evening.</summary>
        [EnumMember]
        QPM
    }
}

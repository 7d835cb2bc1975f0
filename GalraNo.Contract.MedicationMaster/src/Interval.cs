using System.Runtime.Serialization;

namespace GalraNo.Contract.MedicationMaster
{
    /// <summary>
    /// How the number of a custom dosage order's Interval reads: times per unit, or every so many units.
    /// </summary>
    [DataContract(Name = "Interval", Namespace = "GalraNo.Contract.MedicationMaster")]
    public enum Interval
    {
        /// <summary>So many times per interval unit.</summary>
        [EnumMember]
        Frequency,

        /// <summary>Every so many interval units.</summary>
        [EnumMember]
        Interval,

        /// <summary>The name the saved custom order uses for Interval (same value).</summary>
        Custom = Interval
    }
}

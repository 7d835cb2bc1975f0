using System.Runtime.Serialization;

namespace GalraNo.Contract.MedicationMaster
{
    /// <summary>
    /// Where a sig in a sig list came from.
    /// </summary>
    [DataContract(Name = "SigType", Namespace = "GalraNo.Contract.MedicationMaster")]
    public enum SigType
    {
        /// <summary>The drug's default directions.</summary>
        [EnumMember]
        PDDefault,

        /// <summary>Other directions listed for the drug.</summary>
        [EnumMember]
        UserDefault,

        /// <summary>The provider's most used directions.</summary>
        [EnumMember]
        MostUsed,

        /// <summary>Directions a provider wrote.</summary>
        [EnumMember]
        CustomDosage,

        /// <summary>A practice's simple sig.</summary>
        [EnumMember]
        BasicPDDefault
    }
}

/*
 * Gives each warning kind its own bit from 0x1 through 0x800, plus None as 0, each marked
 * EnumMember so it is serialized by name.
 */
using System.Runtime.Serialization;

namespace GalraNo.Contract.DrugUtilizationReview
{
    #region WarningType
    [DataContract(Name = "WarningType", Namespace = "GalraNo.Contract.DrugUtilizationReview")]
    public enum WarningType
    {
        [EnumMember]
        None = 0x00000000,
        /// <summary>
        /// The values are distinct bits, but the enum has no Flags attribute. A combination such as
        /// DrugDrug | DrugAllergy (3) is not a member, so the serializer rejects it.
        /// </summary>
        [EnumMember]
        DrugDrug = 0x00000001,
        [EnumMember]
        DrugAllergy = 0x00000002,
        [EnumMember]
        DrugDuplicate = 0x00000004,
        [EnumMember]
        DrugCondition = 0x00000008,
        [EnumMember]
        RefillLimit = 0x00000010,
        [EnumMember]
        UDMAlert = 0x00000020,
        [EnumMember]
        DrugLab = 0x00000040,
        /// <summary>
        /// Unknown takes bit 0x80 in the middle of the sequence, and EventType has no member of
        /// that name.
        /// </summary>
        [EnumMember]
        Unknown = 0x00000080,
        [EnumMember]
        UDAAlert = 0x00000100,
        [EnumMember]
        IneffectiveMedAlert = 0x00000200,
        [EnumMember]
        PediatricPrecaution = 0x00000400,
        [EnumMember]
        GeriatricPrecaution = 0x00000800
    }
    #endregion
}

/*
 * Numbers the kinds of review event with consecutive codes from 0 to 12 (0x0C), each marked
 * EnumMember so it is serialized by name.
 */
using System.Runtime.Serialization;

namespace GalraNo.Contract.DrugUtilizationReview
{
    #region EventType
    [DataContract(Name = "EventType", Namespace = "GalraNo.Contract.DrugUtilizationReview")]
    public enum EventType
    {
        [EnumMember]
        None = 0x00000000,
        /// <summary>
        /// These codes are not bit flags: DrugDrug | DrugAllergy gives 3, which is DrugDuplicate,
        /// not a pair of events.
        /// </summary>
        [EnumMember]
        DrugDrug = 0x00000001,
        [EnumMember]
        DrugAllergy = 0x00000002,
        [EnumMember]
        DrugDuplicate = 0x00000003,
        [EnumMember]
        DrugCondition = 0x00000004,
        [EnumMember]
        RefillLimit = 0x00000005,
        [EnumMember]
        UDMAlert = 0x00000006,
        [EnumMember]
        DrugLab = 0x00000007,
        [EnumMember]
        UDAAlert = 0x00000008,
        [EnumMember]
        IneffectiveMedAlert = 0x00000009,
        [EnumMember]
        DURCancelled = 0x0000000A,
        [EnumMember]
        PediatricPrecaution = 0x0000000B,
        /// <summary>
        /// A value outside 0 to 12 matches no EnumMember, and the serializer refuses to write it.
        /// </summary>
        [EnumMember]
        GeriatricPrecaution = 0x0000000C
    }
    #endregion
}

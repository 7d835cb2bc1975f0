using System.Runtime.Serialization;

namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// The kind of a patient order; Orders.Convert maps it to and from the stored one-letter code.
    /// </summary>
    [DataContract(Name = "OrderType", Namespace = "GalraNo.Contract.ClinicalChart")]
    public enum OrderType
    {
        [EnumMember]
        Laboratory = 0,
        [EnumMember]
        Referral,
        [EnumMember]
        Radiology,
        [EnumMember]
        Surgical,
        [EnumMember]
        Physician,
        [EnumMember]
        History,
        [EnumMember]
        Other,
        /// <summary>
        /// Same value as Laboratory: the default of an order whose type is not stored.
        /// </summary>
        Lab = Laboratory
    }
}

using System.Runtime.Serialization;

namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// The status of a patient order; Orders.Convert maps it to and from the stored status text.
    /// </summary>
    [DataContract(Name = "OrderStatus", Namespace = "GalraNo.Contract.ClinicalChart")]
    public enum OrderStatus
    {
        [EnumMember]
        New = 0,
        [EnumMember]
        Ordered,
        [EnumMember]
        Sent,
        [EnumMember]
        SentFailed,
        [EnumMember]
        Complete,
        [EnumMember]
        SignedOff,
        [EnumMember]
        Canceled,
        [EnumMember]
        Deleted,
        [EnumMember]
        Other
    }
}

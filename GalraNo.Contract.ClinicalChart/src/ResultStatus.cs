using System.Runtime.Serialization;

namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// The status of a lab result or panel (HL7 result and order status codes); Orders.Convert maps
    /// the codes and their display text.
    /// </summary>
    [DataContract(Name = "ResultStatus", Namespace = "GalraNo.Contract.ClinicalChart")]
    public enum ResultStatus
    {
        /// <summary>
        /// No status or an unrecognised one; also what a panel without a status keeps.
        /// </summary>
        [EnumMember]
        Unknown = 0,
        [EnumMember]
        Preliminary,
        [EnumMember]
        Final,
        [EnumMember]
        Correction,
        [EnumMember]
        Partial,
        [EnumMember]
        Incomplete,
        [EnumMember]
        IncompleteNoSpecimen,
        [EnumMember]
        InProgressScheduled,
        [EnumMember]
        InProgressUnspecified,
        [EnumMember]
        Pending,
        [EnumMember]
        Complete,
        [EnumMember]
        Cancelled,
        [EnumMember]
        CancelledByLab,
        [EnumMember]
        PracticeCancelled,
        [EnumMember]
        Discontinued,
        [EnumMember]
        Hold,
        [EnumMember]
        Replaced,
        [EnumMember]
        Error
    }
}

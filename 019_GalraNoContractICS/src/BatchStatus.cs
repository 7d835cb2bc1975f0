/*
 * Values for Batch.Status, matching the six counts in BatchSummary. Each EnumMember value is fixed
 * text, so renaming a member in code keeps the wire value. Changing a Value string, however,
 * breaks peers that still send the old text.
 */
namespace GalraNo.Contract.ICS
{
    using System.Runtime.Serialization;

    [DataContract(Namespace = "GalraNo.Contract.ICS", Name = "BatchStatus")]
    public enum BatchStatus
    {
        [EnumMember(Value = "New")]
        New = 0,

        [EnumMember(Value = "Scanned")]
        Scanned = 1,

        [EnumMember(Value = "Filing")]
        Filing = 2,

        [EnumMember(Value = "Append")]
        Append = 3,

        [EnumMember(Value = "Cancelled")]
        Cancelled = 4,
        
        [EnumMember(Value = "Closed")]
        Closed = 5
    }
}

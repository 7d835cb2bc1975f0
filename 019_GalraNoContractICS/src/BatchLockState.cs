/*
 * Lock state of a Batch relative to the caller. Each EnumMember value equals the member name, so
 * the wire carries these names rather than 0, 1 or 2.
 */
namespace GalraNo.Contract.ICS
{
    using System.Runtime.Serialization;

    [DataContract(Namespace = "GalraNo.Contract.ICS", Name = "BatchLockState")]
    public enum BatchLockState
    {
        [EnumMember(Value = "NotLocked")]
        NotLocked = 0,

        [EnumMember(Value = "LockedByCurrentUser")]
        LockedByCurrentUser = 1,

        [EnumMember(Value = "LockedByOtherUser")]
        LockedByOtherUser = 2
    }
}

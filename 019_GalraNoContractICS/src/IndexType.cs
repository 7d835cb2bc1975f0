/*
 * Category used by IndexValue.Type. UserDefined is 0, so it is what Type holds when nothing sets
 * it.
 */
namespace GalraNo.Contract.ICS
{
    using System.Runtime.Serialization;

    [DataContract(Namespace = "GalraNo.Contract.ICS", Name = "IndexType")]
    public enum IndexType
    {
        [EnumMember(Value = "UserDefined")]
        UserDefined = 0,

        [EnumMember(Value = "Key")]
        Key = 1,

        [EnumMember(Value = "System")]
        System = 2
    }
}

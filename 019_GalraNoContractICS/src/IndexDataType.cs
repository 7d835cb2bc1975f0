/*
 * Kinds of data an IndexValue holds. FreeText is 0, so it is the value of any IndexValue whose
 * IndexDataType is never set.
 */
namespace GalraNo.Contract.ICS
{
    using System.Runtime.Serialization;

    [DataContract(Namespace = "GalraNo.Contract.ICS", Name = "IndexDataType")]
    public enum IndexDataType
    {
        [EnumMember(Value = "FreeText")]
        FreeText = 0,

        [EnumMember(Value = "PickList")]
        PickList = 1,

        [EnumMember(Value = "DateTime")]
        DateTime = 2
    }
}

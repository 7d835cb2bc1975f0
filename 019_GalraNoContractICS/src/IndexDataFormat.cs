/*
 * Format choices for IndexValue.FieldFormat. None is 4, not 0, so an IndexValue whose FieldFormat
 * is never set reports SSN.
 */
namespace GalraNo.Contract.ICS
{
    using System.Runtime.Serialization;

    [DataContract(Namespace = "GalraNo.Contract.ICS", Name = "IndexDataFormat")]
    public enum IndexDataFormat
    {
        [EnumMember(Value = "SSN")]
        SSN = 0,

        [EnumMember(Value = "ZipCode5")]
        ZipCode5 = 1,

        [EnumMember(Value = "ZipCode9")]
        ZipCode9 = 2,

        [EnumMember(Value = "PhoneNbr")]
        PhoneNbr = 3,

        [EnumMember(Value = "None")]
        None = 4
    }
}

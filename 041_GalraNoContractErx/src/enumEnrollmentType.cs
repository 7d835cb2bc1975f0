using System.Runtime.Serialization;

namespace GalraNo.Contract.Erx
{
    /// <summary>
    /// Used for communicating which type of ERx enrollment service
    /// should be used.
    /// </summary>
    [DataContract(Name = "enumEnrollmentType", Namespace = "GalraNo.Contract.Erx")]
    public enum enumEnrollmentType
    {
        /// <summary>
        /// Later members take implicit consecutive values (SureScripts = 1, SafeMed = 2), so
        /// inserting or reordering members changes them.
        /// </summary>
        [EnumMember]
        RxHub = 0,

        [EnumMember]
        SureScripts,

        [EnumMember]
        SafeMed,

        [EnumMember]
        Interface,
        PharmacyDirect
    } // enum
}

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
        PharmacyDirect,

        // The providers the message classes of each SCRIPT version name (appended, so the values
        // above keep their numbers); their other spellings of SureScripts are the same value.
        Veradigm,
        CompleRx,
        ePrescriber,
        eERX,
        eTransmitter,
        eOutbound,
        AUREP,
        ncpdp,
        NEWCROP,
        Direct,
        Portal,
        SPA,
        MibeTro,
        eSURESCRIPTS = SureScripts,
        sureScripts = SureScripts,
        Surescripts = SureScripts
    } // enum
}

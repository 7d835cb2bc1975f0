/*
 * Communication number types: eCELL is 0 and eUNKNOWN is 9, with each member one above the
 * previous.
 */
namespace GalraNo.Engine.Erx.SureScripts._8_1E
{
    /// <summary>
    /// A <c>CommunicationNumber.Type</c> in the Identification/Credentials.
    /// </summary>
    public enum enumSureScriptsCNType
    {
        eCELL,

        ePAGER,

        eFAX,

        eHOME_PHONE,

        eNIGHT_PHONE,

        eWORK_PHONE,

        eTELEPHONE,

        ePRIMARY_CONTACT,

        eEMAIL,

        eUNKNOWN
    }
}

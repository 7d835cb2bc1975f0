/*
 * Communication number types numbered by declaration order, eCELL as 0 through eUNKNOWN as 9, so
 * inserting a member renumbers every later one.
 */
namespace GalraNo.Engine.Erx.SureScripts._10_6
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

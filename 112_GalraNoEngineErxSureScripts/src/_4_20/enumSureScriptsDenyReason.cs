/*
 * Refill deny reasons numbered 0 to 8, eNONE last; the other two formats keep these nine at the
 * same values.
 */
namespace GalraNo.Engine.Erx.SureScripts._4_20
{
    /// <summary>
    /// The deny reason of a <c>RefillResponse</c>.
    /// </summary>
    public enum enumSureScriptsDenyReason
    {
        ePERSON_UNKNOWN,

        ePERSON_NOT_PATIENT,

        ePERSON_NO_LONGER_PATIENT,

        eREFILL_TOO_SOON,

        eMED_NOT_PRESCRIBED,

        ePATIENT_CONTACT_PRESCRIBER,

        eREFILL_NOT_APPROPRIATE,

        eDENY_NEWRX_TO_FOLLOW,

        eNONE
    }
}

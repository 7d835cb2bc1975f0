/*
 * Refill deny reasons numbered from 0 by declaration order; the first nine match _4_20's list
 * value for value.
 */
namespace GalraNo.Engine.Erx.SureScripts._10_6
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

        /// <summary>
        /// eNONE stays at 8, so the reasons that follow take 9 to 16 and the older nine keep their
        /// numbers.
        /// </summary>
        eNONE,

        ePATIENT_PICKED_UP_PRESCRIPTION,

        ePATIENT_PICKED_UP_PARTIAL,

        eDRUG_RETURNED_TO_STOCK,

        eCHANGE_NOT_APPROPRIATE,

        ePATIENT_NEEDS_APPOINTMENT,

        ePRESCRIBER_NOT_ASSOCIATED,

        eNO_ATTEMPT_FOR_PRIOR_AUTHORIZATION,

        eALREADY_RESPONDED_TO
    }
}

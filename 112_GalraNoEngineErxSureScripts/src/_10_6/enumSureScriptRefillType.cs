/*
 * Refill kinds numbered 0 to 3; _4_20 has only the first two.
 */
namespace GalraNo.Engine.Erx.SureScripts._10_6
{
    public enum enumSureScriptRefillType
    {
        eNUMBER_OF_REFILLS,

        eAS_NEEDED,

        eADDITIONAL_REFILLS_AUTHORIZED,

        ePHARMACY_REQUESTED_REFILLS
    }
}

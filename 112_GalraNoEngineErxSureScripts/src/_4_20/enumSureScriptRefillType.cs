/*
 * Refill kinds for this format: 0 a count, 1 as needed.
 */
namespace GalraNo.Engine.Erx.SureScripts._4_20
{
    public enum enumSureScriptRefillType
    {
        eNUMBER_OF_REFILLS,

        eAS_NEEDED
    }
}

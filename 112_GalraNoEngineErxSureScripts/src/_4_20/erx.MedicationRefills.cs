/*
 * Holds a refill count and how that count is expressed, and maps the kind to a text code through
 * RefillTypeXmlStr.
 */
namespace GalraNo.Engine.Erx.SureScripts._4_20
{
    /// <summary>
    /// Description of MedicationRefills.
    /// </summary>
    public class MedicationRefills
    {
        /// <summary>
        /// Starts as zero refills counted by number, so RefillTypeXmlStr is "R". Quantity is text,
        /// so no numeric range is enforced.
        /// </summary>
        public MedicationRefills()
        {
            Quantity = "0";
            RefillType = enumSureScriptRefillType.eNUMBER_OF_REFILLS;
        }

        public string Quantity { get; set; }
        public enumSureScriptRefillType RefillType { get; set;}
        public string RefillTypeXmlStr
        {
            get
            {
                string Str;

                switch (RefillType)
                {
                    // Listed first, but taken only for values other than the two cases below; it
                    // gives an empty string.
                    default:
                        Str = "";
                        break;
                    case enumSureScriptRefillType.eAS_NEEDED:
                        Str = "PRN";
                        break;
                    case enumSureScriptRefillType.eNUMBER_OF_REFILLS:
                        Str = "R";
                        break;
                }
                return Str;
            }
        }
    }
}

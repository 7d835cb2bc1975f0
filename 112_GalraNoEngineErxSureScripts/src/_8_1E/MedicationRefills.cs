/*
 * Holds a refill count, kept as a string, and the kind of count it is. A new object has Quantity
 * "0" of type eNUMBER_OF_REFILLS.
 */
namespace GalraNo.Engine.Erx.SureScripts._8_1E
{
    public class MedicationRefills
    {
        #region Constructors
       
        public MedicationRefills()
        {
            this.Quantity = "0";
            this.RefillType = enumSureScriptRefillType.eNUMBER_OF_REFILLS;
        }

        #endregion

        #region Properties
     
        public string Quantity { get; set; }

        public enumSureScriptRefillType RefillType { get; set; }

        /// <summary>
        /// eAS_NEEDED gives "PRN", eNUMBER_OF_REFILLS gives "R", eADDITIONAL_REFILLS_AUTHORIZED
        /// gives "A" and ePHARMACY_REQUESTED_REFILLS gives "P". Any other value gives an empty
        /// string. A new object therefore yields "R" with Quantity "0".
        /// </summary>
        public string RefillTypeXmlStr
        {
            get
            {
                string xmlStr;
                switch (this.RefillType)
                {
                    case enumSureScriptRefillType.eAS_NEEDED:
                        xmlStr = "PRN";
                        break;
                    case enumSureScriptRefillType.eNUMBER_OF_REFILLS:
                        xmlStr = "R";
                        break;
                    case enumSureScriptRefillType.eADDITIONAL_REFILLS_AUTHORIZED:
                        xmlStr = "A";
                        break;
                    case enumSureScriptRefillType.ePHARMACY_REQUESTED_REFILLS:
                        xmlStr = "P";
                        break;
                    default:
                        xmlStr = "";
                        break;
                }

                return xmlStr;
            }
        }
        #endregion
    }
}

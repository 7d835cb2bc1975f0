/*
 * Holds a refill quantity as a string plus how that quantity is to be read, and gives the short
 * code for that kind.
 */
namespace GalraNo.Engine.Erx.SureScripts._10_6
{
	public class MedicationRefills
	{
		public MedicationRefills()
		{
			Quantity = "0";
			RefillType = enumSureScriptRefillType.eNUMBER_OF_REFILLS; //default, since its optional
		}
		public string Quantity
		{
			get;
			set;
		}
		public enumSureScriptRefillType RefillType
		{
			get;
			set;
		}
		/// <summary>
		/// Four kinds map to "PRN", "R", "A" and "P", and any other value gives an empty string. A
		/// new object gives "R" with quantity "0".
		/// </summary>
		public string RefillTypeXmlStr
		{
			get
			{
				string refillTypeStr;

				switch (RefillType)
				{
					case enumSureScriptRefillType.eAS_NEEDED:
						refillTypeStr = "PRN";
						break;
					case enumSureScriptRefillType.eNUMBER_OF_REFILLS:
						refillTypeStr = "R";
						break;
					case enumSureScriptRefillType.eADDITIONAL_REFILLS_AUTHORIZED:
						refillTypeStr = "A";
						break;
					case enumSureScriptRefillType.ePHARMACY_REQUESTED_REFILLS:
						refillTypeStr = "P";
						break;
					default:
						refillTypeStr = "";
						break;

				}
				return refillTypeStr;
			}
		}
	}
}

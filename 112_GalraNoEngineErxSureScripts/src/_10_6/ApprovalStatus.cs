/*
 * Records an approval decision for a refill, with a note and a deny reason, and maps that reason
 * to a two-letter code.
 */
namespace GalraNo.Engine.Erx.SureScripts._10_6
{
	public class ApprovalStatus
	{
		/// <summary>
		/// A new status is a denial with no deny reason, so DenyString stays empty until DenyReason
		/// is set. Approved and Response are separate fields, and setting one does not change the
		/// other.
		/// </summary>
		public ApprovalStatus()
		{
			ReasonCode = string.Empty;
			Approved = false;
			Note = string.Empty;
			Response = enumSureScriptsRefillStatus.eDENIED;
			DenyReason = enumSureScriptsDenyReason.eNONE;
		}

		public string ReasonCode
		{
			get;
			set;
		}
		public bool Approved
		{
			get;
			set;
		}
		public string Note
		{
			get;
			set;
		}
		public enumSureScriptsRefillStatus Response
		{
			get;
			set;
		}
		public enumSureScriptsDenyReason DenyReason
		{
			get;
			set;
		}
		/// <summary>
		/// Seven reasons map to the codes AA through AG in the order listed. eNONE and any value
		/// not listed return an empty string rather than throwing.
		/// </summary>
		public string DenyString
		{
			get
			{
				switch (DenyReason)
				{
					case enumSureScriptsDenyReason.ePERSON_UNKNOWN:
						return "AA";

					case enumSureScriptsDenyReason.ePERSON_NOT_PATIENT:
						return "AB";

					case enumSureScriptsDenyReason.ePERSON_NO_LONGER_PATIENT:
						return "AC";

					case enumSureScriptsDenyReason.eREFILL_TOO_SOON:
						return "AD";

					case enumSureScriptsDenyReason.eMED_NOT_PRESCRIBED:
						return "AE";

					case enumSureScriptsDenyReason.ePATIENT_CONTACT_PRESCRIBER:
						return "AF";

					case enumSureScriptsDenyReason.eREFILL_NOT_APPROPRIATE:
						return "AG";

					default:
						return string.Empty;

				}
			}
		}
	}
}

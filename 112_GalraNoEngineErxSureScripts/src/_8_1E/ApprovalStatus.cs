/*
 * Records a reply to a refill request: an approval flag, reason code, note, response status and
 * deny reason. DenyString turns the deny reason into a two-letter code.
 */
using GalraNo.Contract.Erx;

namespace GalraNo.Engine.Erx.SureScripts._8_1E
{
	public class ApprovalStatus
	{
		/// <summary>
		/// A new object describes a denial with no reason given: Response is eDENIED while
		/// DenyReason is eNONE, so DenyString is empty until a reason is set.
		/// </summary>
		public ApprovalStatus()
		{
			this.ReasonCode = string.Empty;
			this.Approved = false;
			this.Note = string.Empty;
			this.Response = enumSureScriptsRefillStatus.eDENIED;
			this.DenyReason = enumSureScriptsDenyReason.eNONE;
		}

		public string ReasonCode { get; set; }

		public bool Approved { get; set; }

		public string Note { get; set; }

		public enumSureScriptsRefillStatus Response { get; set; }

		public enumSureScriptsDenyReason DenyReason { get; set; }

		/// <summary>
		/// Reads only DenyReason and ignores Approved and Response. eNONE, and any value outside
		/// the listed cases, gives an empty string.
		/// </summary>
		public string DenyString
		{
			get
			{
				switch (this.DenyReason)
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
					case enumSureScriptsDenyReason.eNONE:
					default:
						return string.Empty;
				}
			}
		}
	}
}

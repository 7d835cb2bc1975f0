/*
 * Carries a reply to a refill request: an approved flag, a response status, a note, a reason code,
 * and a deny reason that DenyString turns into a two-letter code.
 */
using System;

namespace GalraNo.Engine.Erx.SureScripts._4_20
{
    public class ApprovalStatus
    {
        /// <summary>
        /// A new instance defaults to a denied response with no deny reason, so its DenyString is
        /// empty. Approved and Response are separate properties, and this class does not keep them
        /// in step.
        /// </summary>
        public ApprovalStatus()
        {
            ReasonCode = String.Empty;
            Approved = false;
            Note = String.Empty;
            Response = enumSureScriptsRefillStatus.eDENIED;
            DenyReason = enumSureScriptsDenyReason.eNONE;
        }
        public string ReasonCode { get; set; }
        public bool Approved { get; set; }
        public string Note { get; set; }
        public enumSureScriptsRefillStatus Response { get; set; }
        public enumSureScriptsDenyReason DenyReason { get; set; }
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

                    // eNONE and any value not listed above give an empty string rather than a
                    // code.
                    case enumSureScriptsDenyReason.eNONE:
                    default:
                        return String.Empty;
                }
            }
        }
	}
}

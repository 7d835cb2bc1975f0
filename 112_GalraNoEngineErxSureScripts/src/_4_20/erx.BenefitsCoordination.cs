/*
 * Holds one coverage record (payer, cardholder, group, member ID, consent, and effective and
 * expiration dates) with no behavior of its own.
 */
using System;

namespace GalraNo.Engine.Erx.SureScripts._4_20
{
    public class BenefitsCoordination
    {
        public string Consent { get; set; }
        public string PBMMemberID { get; set; }
        public DateTime ExpirationDate { get; set; }
        public DateTime EffectiveDate { get; set; }
        public string GroupID { get; set; }
        public string CardholderName { get; set; }
        public IdentificationCollection PayerIDs { get; set; }
        public string CardholderID { get; set; }
        public string PayerName { get; set; }

        /// <summary>
        /// Every string starts empty, both dates start at Utility.DefaultDate(), and PayerIDs
        /// starts as an empty collection. Readers need no null checks unless a setter assigns null.
        /// </summary>
        public BenefitsCoordination()
        {
            Consent = String.Empty;
            PayerIDs = new IdentificationCollection();
            PayerName = String.Empty;
            CardholderID = String.Empty;
            CardholderName = String.Empty;
            GroupID = String.Empty;
            EffectiveDate = Utility.DefaultDate();
            ExpirationDate = Utility.DefaultDate();
            PBMMemberID = String.Empty;
		}
     }
}

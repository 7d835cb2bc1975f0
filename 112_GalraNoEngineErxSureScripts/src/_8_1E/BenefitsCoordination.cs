/*
 * Holds one payer's coverage details: payer name and identifiers, cardholder and group data, a
 * member ID and an effective and expiration date. Strings start empty and both dates start at the
 * value of Utility.DefaultDate().
 */
using System;

namespace GalraNo.Engine.Erx.SureScripts._8_1E
{
	public class BenefitsCoordination
	{
		public BenefitsCoordination()
		{
			Consent = string.Empty;
			// Created here so callers can add payer IDs at once without a null check. Assigning
			// null to the property later removes that guarantee.
			PayerIDs = new IdentificationCollection();
			PayerName = string.Empty;
			CardholderID = string.Empty;
			CardholderName = string.Empty;
			GroupID = string.Empty;
			EffectiveDate = Utility.DefaultDate();
			ExpirationDate = Utility.DefaultDate();
			PBMMemberID = string.Empty;
		}

		public string Consent { get; set; }

		public string PBMMemberID { get; set; }

		public DateTime ExpirationDate { get; set; }

		public DateTime EffectiveDate { get; set; }

		public string GroupID { get; set; }

		public string CardholderName { get; set; }

		public IdentificationCollection PayerIDs { get; set; }

		public string CardholderID { get; set; }

		public string PayerName { get; set; }
	}
}

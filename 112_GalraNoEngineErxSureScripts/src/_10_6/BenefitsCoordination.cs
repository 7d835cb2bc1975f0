/*
 * Holds coverage details for a cardholder: payer, group, member and cardholder identifiers, a
 * consent string and an effective-to-expiration date range.
 */
namespace GalraNo.Engine.Erx.SureScripts._10_6
{
	using System;

	public class BenefitsCoordination
	{
		#region Public Property
		public string Consent
		{
			get;
			set;
		}
		public string PBMMemberID
		{
			get;
			set;
		}
		public DateTime ExpirationDate
		{
			get;
			set;
		}
		public DateTime EffectiveDate
		{
			get;
			set;
		}
		public string GroupID
		{
			get;
			set;
		}
		public string CardholderName
		{
			get;
			set;
		}
		public IdentificationCollection PayerIDs
		{
			get;
			set;
		}
		public string CardholderID
		{
			get;
			set;
		}
		public string PayerName
		{
			get;
			set;
		}
		#endregion

		/// <summary>
		/// Every string starts empty and PayerIDs starts as an empty collection, so callers can add
		/// IDs without a null check. Both dates start at Utility.DefaultDate() rather than at
		/// DateTime's own default.
		/// </summary>
		public BenefitsCoordination()
		{
			Consent = string.Empty;
			PayerIDs = new IdentificationCollection();
			PayerName = string.Empty;
			CardholderID = string.Empty;
			CardholderName = string.Empty;
			GroupID = string.Empty;
			EffectiveDate = Utility.DefaultDate();
			ExpirationDate = Utility.DefaultDate();
			PBMMemberID = string.Empty;
		}
	}
}

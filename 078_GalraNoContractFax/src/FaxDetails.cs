using System.Runtime.Serialization;

namespace GalraNo.Contract.Fax
{
	/// <summary>
	/// Contains the fax details.
	/// </summary>
	public class FaxDetails : IExtensibleDataObject
	{
		/// <summary>
		/// Obtains or sets the extended data.
		/// </summary>
		public ExtensionDataObject ExtensionData { get; set; }

		/// <summary>
		/// Gets or sets the Pharmacy Id.
		/// </summary>
		[DataMember]
		public string PharmacyId { get; set; }

		/// <summary>
		/// Gets or sets the Pharmacy Name.
		/// </summary>
		[DataMember]
		public string PharmacyName { get; set; }

		/// <summary>
		/// Gets or sets the Pharmacy Address Line 1.
		/// </summary>
		[DataMember]
		public string PharmacyAddressLine1 { get; set; }

		/// <summary>
		/// Gets or sets the Pharmacy Address Line 2.
		/// </summary>
		[DataMember]
		public string PharmacyAddressLine2 { get; set; }

		/// <summary>
		/// Gets or sets the Pharmacy City.
		/// </summary>
		[DataMember]
		public string PharmacyCity { get; set; }

		/// <summary>
		/// Gets or sets the Pharmacy State.
		/// </summary>
		[DataMember]
		public string PharmacyState { get; set; }

		/// <summary>
		/// Gets or sets the Pharmacy ZIP.
		/// </summary>
		[DataMember]
		public string PharmacyZip { get; set; }

		/// <summary>
		/// Gets or sets the Pharmacy Phone.
		/// </summary>
		[DataMember]
		public string PharmacyPhone { get; set; }

		/// <summary>
		/// Gets or sets the Pharmacy Chief Name.
		/// </summary>
		[DataMember]
		public string PharmacyChiefName { get; set; }

		/// <summary>
		/// Gets or sets the fax number destined for.
		/// </summary>
		[DataMember]
		public string DestinationFaxNo { get; set; }

		/// <summary>
		/// Gets or sets the user who sent the fax.
		/// </summary>
		[DataMember]
		public string FromUserId { get; set; }

		/// <summary>
		/// Gets or sets the user (pharmacy/enterprise user or prescriber) name of the user who sent the fax.
		/// </summary>
		[DataMember]
		public string FromName { get; set; }

		/// <summary>
		/// Gets or sets the enterprise name of the user who sent the fax.
		/// This is populated only for pharmacy or enterprise users.
		/// </summary>
		[DataMember]
		public string FromEnterprise { get; set; }

		/// <summary>
		/// Gets or sets whether 1 should be prefixed for long-distance numbers.
		/// </summary>
		[DataMember]
		public bool Prefix1ForFax { get; set; }

		/// <summary>
		/// Gets or sets whether to use area code rules.
		/// </summary>
		[DataMember]
		public bool UseAreaCodeRules { get; set; }

		/// <summary>
		/// Gets or sets whether fax cover page is requested.
		/// </summary>
		[DataMember]
		public bool IncludeCoverPage { get; set; }

		/// <summary>
		/// Gets or sets the cover page content.
		/// </summary>
		[DataMember]
		public string CoverPage { get; set; }
	}
}

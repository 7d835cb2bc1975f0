/*
 * Holds a postal address as six strings, each starting empty so no property is null until a caller
 * assigns one, and formats it for display. ToString leaves out any null or empty part, and
 * PlaceLocationQualifier never appears in the text.
 */
using System.Text;

namespace GalraNo.Engine.Erx.SureScripts._8_1E
{
	/// <summary>
	/// Summary description for Address.
	/// </summary>
	public class Address
	{
		#region Constructors

		public Address()
		{
			this.AddressLine1 = string.Empty;
			this.AddressLine2 = string.Empty;
			this.City = string.Empty;
			this.State = string.Empty;
			this.Zip = string.Empty;
            this.PlaceLocationQualifier = string.Empty;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Address line 1
		/// </summary>
		public string AddressLine1 { get; set; }

		/// <summary>
		/// Address line 2
		/// </summary>
		public string AddressLine2 { get; set; }

		/// <summary>
		/// City
		/// </summary>
		public string City { get; set; }

		/// <summary>
		/// State
		/// </summary>
		public string State { get; set; }

		/// <summary>
		/// Zip code
		/// </summary>
		public string Zip { get; set; }

        /// <summary>
        /// Place location qualifier
        /// </summary>
        public string PlaceLocationQualifier { get; set; }

		#endregion

		#region Methods
		/// <summary>
		/// Street lines each end in "\n", then city, state and zip share one line. For example, "1
		/// Main St", "Austin", "TX" and "78701" give "1 Main St\nAustin, TX 78701", while City
		/// "Austin" alone gives "Austin, " with its trailing separator.
		/// </summary>
		public override string ToString()
		{
            StringBuilder sbAddressText = new StringBuilder();

            if (!string.IsNullOrEmpty(this.AddressLine1))
				sbAddressText.AppendFormat("{0}\n", this.AddressLine1);

            if (!string.IsNullOrEmpty(this.AddressLine2))
				sbAddressText.AppendFormat("{0}\n", this.AddressLine2);

            if (!string.IsNullOrEmpty(this.City))
				sbAddressText.AppendFormat("{0}, ", this.City);

            if (!string.IsNullOrEmpty(this.State))
				sbAddressText.AppendFormat("{0} ", this.State);

            if (!string.IsNullOrEmpty(this.Zip))
				sbAddressText.Append(this.Zip);

            return sbAddressText.ToString();
		}
		#endregion

	}

}

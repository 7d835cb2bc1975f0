using System;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.Appointments
{
	/// <summary>
	/// Represents an instane of a practice provider
	/// </summary>
	[DataContract( Namespace = "GalraNo.Contract.Mobile.PracticeProvider", Name = "PracticeProvider" )]
	public class PracticeProvider : IExtensibleDataObject
	{
		/// <summary>
		/// Gets or sets extension data
		/// </summary>
		public ExtensionDataObject ExtensionData { get; set; }

		/// <summary>
		/// Gets or sets the unique identifier
		/// </summary>
		[DataMember]
		public Guid ProviderId { get; set; }

		/// <summary>
		/// Gets or sets the last name
		/// </summary>
		[DataMember]
		public string LastName { get; set; }

		/// <summary>
		/// Gets or sets the first name
		/// </summary>
		[DataMember]
		public string FirstName { get; set; }

		/// <summary>
		/// Gets or sets the middle name
		/// </summary>
		[DataMember]
		public string MiddleName { get; set; }

		/// <summary>
		/// Gets or sets the degree
		/// </summary>
		[DataMember]
		public string Degree { get; set; }

		/// <summary>
		/// Gets or sets the resource unique identifier
		/// </summary>
		[DataMember]
		public Guid ResourceId { get; set; }

		/// <summary>
		/// Gets or sets the description
		/// </summary>
		[DataMember]
		public string Description { get; set; }
	}
}

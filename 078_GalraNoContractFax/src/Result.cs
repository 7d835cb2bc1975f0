using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Fax
{
	/// <summary>
	/// Represents a fax result.
	/// </summary>
	[DataContract(Name = "Result", Namespace = "GalraNo.Contract.Erx")]
    public class Result : IExtensibleDataObject
	{
		/// <summary>
		/// Obtains or sets the extended data.
		/// </summary>
		public ExtensionDataObject ExtensionData { get; set; }

		/// <summary>
		/// Gets or sets whether the fax was successfully delivered.
		/// </summary>
		[DataMember]
		public bool Succeeded { get; set; }

		/// <summary>
		/// Gets or sets the list of errors that occurred while attempting to send the fax.
		/// </summary>
		[DataMember]
		public IEnumerable<string> Errors { get; set; }
	}
}

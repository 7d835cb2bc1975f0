/*
 * Reports the outcome of Delete as a success flag plus error message text.
 */
using System.Runtime.Serialization;

using GalraNo.iFX.Contract;

namespace GalraNo.Contract.Appointments
{
	[DataContract( Namespace = "GalraNo.Contract.Appointments", Name = "Result" )]
	public class Result : IExtensibleDataObject
	{
		public ExtensionDataObject ExtensionData { get; set; }

		[DataMember]
		public bool Succeeded { get; set; }

		[DataMember]
		public string ErrorMessage { get; set; }
	}
}

/*
 * Pairs an appointment status text with a color string. Settings return these as a list, and
 * UpdateStatusColors takes a list back.
 */
using System.Runtime.Serialization;

using GalraNo.iFX.Contract;

namespace GalraNo.Contract.Appointments
{
	[DataContract( Namespace = "GalraNo.Contract.Appointments", Name = "StatusColor" )]
	public class StatusColor : IExtensibleDataObject
	{
		public ExtensionDataObject ExtensionData { get; set; }

		[DataMember]
		public string Status { get; set; }

		[DataMember]
		public string Color { get; set; }
	}
}

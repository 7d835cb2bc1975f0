/*
 * Bundles the appointment view's flags, refresh interval, length limits and permission switches
 * with the resource, appointment and status-color lists into the single object that GetSettings
 * returns.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using GalraNo.iFX.Contract;

namespace GalraNo.Contract.Appointments
{
	[DataContract( Namespace = "GalraNo.Contract.Appointments", Name = "AppointmentsSettings" )]
	public class AppointmentsSettings : IExtensibleDataObject
	{
		public ExtensionDataObject ExtensionData { get; set; }

		[DataMember]
		public bool ShowCancelled { get; set; }

		[DataMember]
		public int RefreshInterval { get; set; }

		[DataMember]
		public bool CanViewAppointments { get; set; }

		[DataMember]
		public bool CanAddStatusColor { get; set; }

		[DataMember]
		public bool CanUpdateStatusColor { get; set; }

		[DataMember]
		public bool CanDeleteStatusColor { get; set; }

		[DataMember]
		public int ApptRoomMaxLength { get; set; }

		[DataMember]
		public int ApptStatusMaxLength { get; set; }

		/// <summary>
		/// The lists are declared as IEnumerable, so the serializer writes whichever concrete
		/// collection is assigned. A null list is sent as null.
		/// </summary>
		[DataMember]
		public IEnumerable<Resource> Resources { get; set; }

		[DataMember]
		public IEnumerable<Appointment> Appointments { get; set; }

		[DataMember]
		public IEnumerable<StatusColor> StatusColors { get; set; }
	}
}

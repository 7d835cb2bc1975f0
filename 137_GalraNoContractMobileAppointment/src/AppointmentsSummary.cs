using System.Collections.Generic;
using System.Runtime.Serialization;
using GalraNo.Contract.Appointments;

namespace GalraNo.Contract.Mobile.Appointments
{
	/// <summary>
	/// Represents an instance of the appointment summary type
	/// </summary>
	[DataContract]
	public class AppointmentsSummary
	{
		/// <summary>
		/// Gets or set a value indictating whether the view is allowed
		/// </summary>
		[DataMember]
		public bool ViewAllowed { get; set; }

		/// <summary>
		/// Gets or sets the appointments
		/// </summary>
		[DataMember]
		public IEnumerable<Appointment> Appointments { get; set; }

		/// <summary>
		/// Returns the current provider
		/// </summary>
		[DataMember]
		public PracticeProvider CurrentProvider { get; set; }
	}
}

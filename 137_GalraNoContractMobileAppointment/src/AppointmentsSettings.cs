using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.Appointments
{
	/// <summary>
	/// Mobile appointments settings
	/// </summary>
	[DataContract( Namespace = "GalraNo.Contract.Mobile.Appointments", Name = "AppointmentsSettings" )]
	public class AppointmentsSettings : IExtensibleDataObject
	{
		/// <summary>
		/// Gets or sets extension data
		/// </summary>
		public ExtensionDataObject ExtensionData { get; set; }


		/// <summary>
		/// Gets or sets a value that indicates whether the user can view appointments
		/// </summary>
		[DataMember]
		public bool CanViewAppointments { get; set; }


		/// <summary>
		/// Gets or sets a value that indicates whether appointments are viewed by resource
		/// </summary>
		[DataMember]
		public bool ViewByResources { get; set; }


		/// <summary>
		/// The Settings on the mobile server tell you whether to show all appointments or only current provider's appointments.
		/// This property tells the app whether Current Provider filter should be disabled.
		/// </summary>
		[DataMember]
		public bool OnlyForCurrentProvider { get; set; }


		/// <summary>
		/// The Settings on the mobile server tell you whether to show cancelled appointments or not.
		/// This property tells the app whether Show Cancelled filter should be disabled.
		/// </summary>
		[DataMember]
		public bool ShowCancelled { get; set; }
	}
}

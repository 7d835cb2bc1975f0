using System;
using System.Runtime.Serialization;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.Contract.Mobile.Appointments
{
	/// <summary>
	/// Represents the type of appointment for a provider
	/// </summary>
	[DataContract( Namespace = "GalraNo.Contract.Mobile.Appointments", Name = "ProviderAppointment" )]
	public class ProviderAppointment : IExtensibleDataObject
	{
		/// <summary>
		/// Gets or sets extension data
		/// </summary>
		public ExtensionDataObject ExtensionData { get; set; }

		/// <summary>
		/// Gets or sets the unique indetifier
		/// </summary>
		[DataMember]
		[Column( "pat_apt_hist_id" )]
		public Guid UniqueId { get; set; }

		/// <summary>
		/// Gets or sets the person id
		/// </summary>
		[DataMember]
		[Column( "person_id" )]
		public Guid PersonId { get; set; }

		/// <summary>
		/// Gets or sets the apn date
		/// </summary>
		[DataMember]
		[Column( "appointment_date" )]
		public DateTime ApptDate { get; set; }

		/// <summary>
		/// Gets or sets the person last name
		/// </summary>
		[DataMember]
		[Column( "person_last_name" )]
		public string PersonLastName { get; set; }

		/// <summary>
		/// Gets or sets the person first name
		/// </summary>
		[DataMember]
		[Column( "person_first_name" )]
		public string PersonFirstName { get; set; }

		/// <summary>
		/// Gets or sets the person middle name
		/// </summary>
		[DataMember]
		[Column( "person_middle_name" )]
		public string PersonMiddleName { get; set; }

		/// <summary>
		/// Gets or sets the person date of birth
		/// </summary>
		[DataMember]
		[Column( "person_date_of_birth" )]
		public string PersonDateOfBirth { get; set; }

		/// <summary>
		/// Gets or sets the reason for the meeting
		/// </summary>
		[DataMember]
		[Column( "reason" )]
		public string Reason { get; set; }

		/// <summary>
		/// Gets or sets the apppointment subject
		/// </summary>
		[DataMember]
		[Column( "appt_subject" )]
		public string Subject { get; set; }

		/// <summary>
		/// Gets or sets the room
		/// </summary>
		[DataMember]
		[Column( "room" )]
		public string Room { get; set; }

		/// <summary>
		/// Gets or sets the status of the appointment
		/// </summary>
		[DataMember]
		[Column( "status" )]
		public string Status { get; set; }

		/// <summary>
		/// Gets or sets the cancelled date
		/// </summary>
		[DataMember]
		[Column( "date_cancelled" )]
		public DateTime DateCancelled { get; set; }

		/// <summary>
		/// Gets or sets the privacy level
		/// </summary>
		[DataMember]
		[Column( "privacy_level" )]
		public int PrivacyLevel { get; set; }

		/// <summary>
		/// Gets or sets the include indication
		/// </summary>
		[DataMember]
		[Column( "incl_ind" )]
		public string IncludeInd { get; set; }

		/// <summary>
		/// Gets or sets the exclude indication
		/// </summary>
		[DataMember]
		[Column( "excl_ind" )]
		public string ExcludeInd { get; set; }

		/// <summary>
		/// Gets or sets the provider description
		/// </summary>
		[DataMember]
		[Column( "provider_description" )]
		public string ProviderDescription { get; set; }

		/// <summary>
		/// Gets or sets the location id
		/// </summary>
		[DataMember]
		[Column( "location_id" )]
		public Guid LocationId { get; set; }

		/// <summary>
		/// Gets or sets the location name
		/// </summary>
		[DataMember]
		[Column( "location_name" )]
		public string Location { get; set; }

		/// <summary>
		/// Gets or sets the person gender
		/// </summary>
		[DataMember]
		[Column( "person_gender" )]
		public string PersonGender { get; set; }
	}
}

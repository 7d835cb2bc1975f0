/*
 * Defines the appointment record exchanged by the appointments service as one flat data contract.
 * It combines the booking with person, address, phone, image, provider, location and resource
 * fields. Most properties pair a DataMember, which puts them on the wire, with a Column attribute
 * naming a source field. The class implements IExtensibleDataObject, so members it does not
 * declare are kept in ExtensionData and survive a round trip.
 */
using System;
using System.Runtime.Serialization;

using GalraNo.iFX.Contract;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.Contract.Appointments
{
	/// <summary>
	/// The explicit Namespace and Name fix the serialized contract, so renaming the class or its C#
	/// namespace does not change what clients see.
	/// </summary>
	[DataContract( Namespace = "GalraNo.Contract.Appointments", Name = "Appointment" )]
	public class Appointment : IExtensibleDataObject
	{
		/// <summary>
		/// DataContractSerializer does not run property initializers when it deserializes, so an
		/// absent member keeps the type default. For the Guid, int and bool initializers in this
		/// class, that default is the same value.
		/// </summary>
		[Column( "appt_id" )]
		[DataMember]
		public Guid UniqueId { get; set; } = Guid.Empty;

		[Column( "event_id" )]
		[DataMember]
		public Guid EventId { get; set; } = Guid.Empty;

		/// <summary>
		/// The date and the begin and end times are carried as strings here. ApptDate further down
		/// is the DateTime member, and it has no Column attribute.
		/// </summary>
		[Column( "appt_date" )]
		[DataMember]
		public string ApptDateShort { get; set; }

		[Column( "begintime" )]
		[DataMember]
		public string BeginTime { get; set; }

		[Column( "endtime" )]
		[DataMember]
		public string EndTime { get; set; }

		[Column( "duration" )]
		[DataMember]
		public int Duration { get; set; } = 0;

		[Column( "details" )]
		[DataMember]
		public string Reason { get; set; }

		[Column( "event" )]
		[DataMember]
		public string Subject { get; set; }

		[Column( "workflow_room" )]
		[DataMember]
		public string Room { get; set; }

		[Column( "workflow_status" )]
		[DataMember]
		public string Status { get; set; }

		[Column( "cancel_ind" )]
		[DataMember]
		public bool Cancelled { get; set; } = false;

		#region Person

		[Column( "person_id" )]
		[DataMember]
		public Guid PersonId { get; set; }

		[Column( "last_name" )]
		[DataMember]
		public string PersonLastName { get; set; }

		[Column( "first_name" )]
		[DataMember]
		public string PersonFirstName { get; set; }

		[Column( "middle_name" )]
		[DataMember]
		public string PersonMiddleName { get; set; }

		[Column( "date_of_birth" )]
		[DataMember]
		public string PersonDateOfBirth { get; set; }

		#endregion

		#region Address

		[Column( "address_line_1" )]
		[DataMember]
		public string AddressLine1 { get; set; }

		[Column( "address_line_2" )]
		[DataMember]
		public string AddressLine2 { get; set; }

		[Column( "city" )]
		[DataMember]
		public string City { get; set; }

		[Column( "state" )]
		[DataMember]
		public string State { get; set; }

		[Column( "zip" )]
		[DataMember]
		public string Zip { get; set; }

		#endregion

		#region phone

		[Column( "home_phone" )]
		[DataMember]
		public string HomePhone { get; set; }

		[Column( "day_phone" )]
		[DataMember]
		public string DayPhone { get; set; }

		#endregion

		#region Image

		[Column( "image_id" )]
		[DataMember]
		public Guid ImageId { get; set; }

		/// <summary>
		/// Unlike ImageId, ImageData has no Column attribute, yet it is still a DataMember and
		/// travels as a byte array in the message.
		/// </summary>
		[DataMember]
		public byte[] ImageData { get; set; }

		#endregion

		[Column( "rendering_provider_id" )]
		[DataMember]
		public Guid ProviderId { get; set; }

		#region Resource

		[Column( "location_id" )]
		[DataMember]
		public Guid LocationId { get; set; } = Guid.Empty;

		#endregion

		[Column( "resource_id" )]
		[DataMember]
		public Guid ResourceId { get; set; } = Guid.Empty;

		[Column( "description" )]
		[DataMember]
		public string ResourceDescription { get; set; }

		[Column( "privacy_level" )]
		[DataMember]
		public int PrivacyLevel { get; set; } = 0;

		[Column( "incl_ind" )]
		[DataMember]
		public string IncludeInd { get; set; }

		[Column( "excl_ind" )]
		[DataMember]
		public string ExcludeInd { get; set; }

		/// <summary>
		/// ApptDate, DisplayColorString and Restricted are serialized but carry no Column
		/// attribute, unlike the members above them.
		/// </summary>
		[DataMember]
		public DateTime ApptDate { get; set; }

		[DataMember]
		public string DisplayColorString { get; set; }

		[DataMember]
		public bool Restricted { get; set; }

		[Column("location_name")]
		[DataMember]
		public string Location { get; set; }

		public ExtensionDataObject ExtensionData { get; set; }
	}
}

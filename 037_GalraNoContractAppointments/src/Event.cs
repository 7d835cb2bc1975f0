/*
 * Describes an event type with its name, abbreviation, default duration, details and a set of
 * indicator flags. Each member is tied to a field through a Column attribute and is serialized as
 * a data contract.
 */
using System;
using System.Runtime.Serialization;

using GalraNo.iFX.Contract;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.Contract.Appointments
{
	[DataContract( Namespace = "GalraNo.Contract.Appointments", Name = "Event" )]
	public class Event : IExtensibleDataObject
	{
		public ExtensionDataObject ExtensionData { get; set; }

		/// <summary>
		/// Appointment uses the same event_id and event column names for its EventId and Subject
		/// members.
		/// </summary>
		[Column( "event_id" )]
		[DataMember]
		public Guid EventId { get; set; }
		
		[Column("event")]
		[DataMember]
		public string Name { get; set; }
		
		[Column("event_short")]
		[DataMember]
		public string Abbreviation { get; set; }
		
		[Column("duration")]
		[DataMember]
		public int Duration { get; set; }
		
		[Column("details")]
		[DataMember]
		public string Details { get; set; }
		
		/// <summary>
		/// SuccessorEvent is a non-nullable Guid, so an event with no successor value holds
		/// Guid.Empty.
		/// </summary>
		[Column("suc_event_id")]
		[DataMember]
		public Guid SuccessorEvent { get; set; }
		
		[Column("suppress_appt_reminder_ind")]
		[DataMember]
		public bool SuppressApptReminderInd { get; set; }
		
		[Column("def_class_id")]
		[DataMember]
		public Guid DefaultClassId { get; set; }
		
		[Column("require_linked_appt_ind")]
		[DataMember]
		public bool RequireLinkedApptInd { get; set; }
		
		[Column("print_og_ind")]
		[DataMember]
		public bool PrintOutguideInd { get; set; }
		
		[Column("delete_ind")]
		[DataMember]
		public bool DeleteInd { get; set; }
		
		[Column("req_note_template_ind")]
		[DataMember]
		public bool RequireNoteTemplateInd { get; set; }
		
		[Column("req_marketing_data")]
		[DataMember]
		public bool RequireMarketingDataInd { get; set; }
		
		/// <summary>
		/// Both colors are held as int values here, whereas StatusColor.Color is a string.
		/// </summary>
		[Column("color_code")]
		[DataMember]
		public int BackgroundColor { get; set; }
		
		[Column("text_color")]
		[DataMember]
		public int ForegroundColor { get; set; }
	}
}

/*
 * Describes a bookable resource, typed by ResourceType, with its provider, user, template and
 * holiday flags and an interval. Unlike Event and Appointment, none of its members carry Column
 * attributes.
 */
using System;
using System.Runtime.Serialization;

using GalraNo.iFX.Contract;

namespace GalraNo.Contract.Appointments
{
	[DataContract( Namespace = "GalraNo.Contract.Appointments", Name = "Resource" )]
	public class Resource : IExtensibleDataObject
	{
		public ExtensionDataObject ExtensionData { get; set; }

		[DataMember]
		public Guid ResourceId { get; set; }
		[DataMember]
		public string Description { get; set; }
		/// <summary>
		/// The value is serialized by enum member name.
		/// </summary>
		[DataMember]
		public ResourceType ResourceType { get; set; }
		[DataMember]
		public string Details { get; set; }
		[DataMember]
		public Guid ProviderId { get; set; }
		[DataMember]
		public int UserId { get; set; }
		[DataMember]
		public bool DailyTemplateInd { get; set; }
		[DataMember]
		public bool DeleteInd { get; set; }
		[DataMember]
		public bool AvailHolidayInd { get; set; }
		[DataMember]
		public int Interval { get; set; }
	}
}

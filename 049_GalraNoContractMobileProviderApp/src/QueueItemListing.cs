/*
 * Describes one queue item as sent to the mobile client: its ids, patient names, signing provider,
 * display time, file details, lab priority and status.
 */
using System;
using System.Runtime.Serialization;

using GalraNo.Contract.ProviderApprovalQueue;

namespace GalraNo.Contract.Mobile.ProviderApprovalQueue
{
	[DataContract(Name = "QueueItemListing", Namespace = "GalraNo.Contract.Mobile.ProviderApprovalQueue")]
	public class QueueItemListing : IExtensibleDataObject
	{
		public ExtensionDataObject ExtensionData { get; set; }

		[DataMember]
		public Guid UniqueId { get; set; }

		[DataMember]
		public ItemType ItemType { get; set; }

		/// <summary>
		/// Sent with each listing, so a client can check viewing per item rather than per queue.
		/// </summary>
		[DataMember]
		public bool ViewAllowed { get; set; }

		[DataMember]
		public Guid EncounterId { get; set; }

		[DataMember]
		public Guid PersonId { get; set; }

		[DataMember]
		public string PatientFirstName { get; set; }

		[DataMember]
		public string PatientMiddleName { get; set; }

		[DataMember]
		public string PatientLastName { get; set; }

		[DataMember]
		public Guid SignoffProviderId { get; set; }

		[DataMember]
		public DateTime DisplayTimestamp { get; set; }

		/// <summary>
		/// A separate string sent alongside DisplayTimestamp, which has no zone name of its own.
		/// </summary>
		[DataMember]
		public string DisplayTimestampTimeZoneAbbreviation { get; set; }

		[DataMember]
		public string ItemName { get; set; }

		[DataMember]
		public string ItemFile { get; set; }

		[DataMember]
		public string ItemDescription { get; set; }

		[DataMember]
		public string Format { get; set; }

		[DataMember]
		public LabPriority LabPriority { get; set; }

		[DataMember]
		public int PermPos { get; set; }

		[DataMember]
		public string AppCreatedBy { get; set; }

		[DataMember]
		public QueueItemStatus Status { get; set; }

		/// <summary>
		/// Not a DataMember, so it is never serialized and is worked out on each read from
		/// ItemType: LabResult and IcsLabResult show ItemFile, and any other type shows
		/// ItemDescription, so a Document shows its description.
		/// </summary>
		public string DisplayString
		{
			get { return ItemType != ItemType.LabResult && ItemType != ItemType.IcsLabResult ? ItemDescription : ItemFile; }
		}
	}
}

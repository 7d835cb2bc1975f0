/*
 * Holds the listings that GetQueueItemSummary returns, split into pending, rejected and abnormal
 * lists.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.ProviderApprovalQueue
{
	[DataContract(Name = "QueueItemSummary", Namespace = "GalraNo.Contract.Mobile.ProviderApprovalQueue")]
	public class QueueItemSummary : IExtensibleDataObject
	{
		public ExtensionDataObject ExtensionData { get; set; }

		/// <summary>
		/// Any of the three lists stays null if it is left unset, so check before enumerating.
		/// </summary>
		[DataMember]
		public IEnumerable<QueueItemListing> PendingQueueListings { get; set; }

		[DataMember]
		public IEnumerable<QueueItemListing> RejectedQueueListings { get; set; }

		[DataMember]
		public IEnumerable<QueueItemListing> AbnormalQueueListings { get; set; }
	}
}

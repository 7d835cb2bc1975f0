/*
 * Carries the item, its type, the provider, patient and encounter ids, and the file details.
 * AcceptDocument, RejectDocument and ReassignDocument all take this type.
 */
using System;
using System.Runtime.Serialization;

using GalraNo.Contract.ProviderApprovalQueue;

namespace GalraNo.Contract.Mobile.ProviderApprovalQueue
{
	[DataContract(Name = "SignoffInformation", Namespace = "GalraNo.Contract.Mobile.ProviderApprovalQueue")]
	public class SignoffInformation : IExtensibleDataObject
	{
		public ExtensionDataObject ExtensionData { get; set; }

		[DataMember]
		public Guid ItemId { get; set; }

		[DataMember]
		public ItemType ItemType { get; set; }

		[DataMember]
		public Guid ProviderId { get; set; }

		[DataMember]
		public Guid PersonId { get; set; }

		/// <summary>
		/// All three calls take this type, so this field is sent on accept and reject as well,
		/// holding whatever value the caller left in it.
		/// </summary>
		[DataMember]
		public Guid ReassignedProviderId { get; set; }

		[DataMember]
		public Guid EncounterId { get; set; }

		[DataMember]
		public string ItemName { get; set; }

		[DataMember]
		public string ItemFile { get; set; }

		[DataMember]
		public string ItemFormat { get; set; }

		[DataMember]
		public string AppCreatedBy { get; set; }
	}
}

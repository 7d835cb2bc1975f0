/*
 * Pairs a provider's Guid with a name for display; GetReassignmentUsers returns a list of these.
 */
using System;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.ProviderApprovalQueue
{
	[DataContract(Name = "ReassignmentUser", Namespace = "GalraNo.Contract.Mobile.ProviderApprovalQueue")]
	public class ReassignmentUser : IExtensibleDataObject
	{
		public ExtensionDataObject ExtensionData { get; set; }

		[DataMember]
		public Guid ProviderId { get; set; }

		[DataMember]
		public string DisplayName { get; set; }
	}
}

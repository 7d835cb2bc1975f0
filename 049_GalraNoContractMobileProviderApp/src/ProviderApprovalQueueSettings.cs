/*
 * Defines what GetSettings returns: a flag, an access check, quick comments, custom rules, and
 * maps per item type saying whether accept, reject and reassign are allowed. AccessInformation
 * says whether access is granted and, if not, why, using an enum whose extra names fold the
 * engines' reasons onto six mobile values.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using GalraNo.Contract.ProviderApprovalQueue;

namespace GalraNo.Contract.Mobile.ProviderApprovalQueue
{
	[DataContract(Name = "ProviderApprovalQueueSettings", Namespace = "GalraNo.Contract.Mobile.ProviderApprovalQueue")]
	public class ProviderApprovalQueueSettings : IExtensibleDataObject
	{
		/// <summary>
		/// Used by the DataContractSerializer so that members this version does not know are kept
		/// through a round trip.
		/// </summary>
		public ExtensionDataObject ExtensionData { get; set; }

		[DataMember]
		public bool ShowTestDescription { get; set; }

		[DataMember]
		public AccessInformation AccessInformation { get; set; }

		[DataMember]
		public IEnumerable<QuickComment> QuickComments { get; set; }

		[DataMember]
		public IEnumerable<CustomRule> CustomRules { get; set; }

		/// <summary>
		/// The three maps are keyed by item type, and the indexer throws for a type missing from a
		/// map, so TryGetValue is the way to read one that may be absent.
		/// </summary>
		[DataMember]
		public Dictionary<ItemType, bool> AcceptAllowed { get; set; }

		[DataMember]
		public Dictionary<ItemType, bool> RejectAllowed { get; set; }

		[DataMember]
		public Dictionary<ItemType, bool> ReassignAllowed { get; set; }
	}


	[DataContract(Name = "AccessInformation", Namespace = "GalraNo.Contract.Mobile.ProviderApprovalQueue")]
	public class AccessInformation : IExtensibleDataObject
	{
		public ExtensionDataObject ExtensionData { get; set; }

		[DataMember]
		public bool AccessAllowed { get; set; }

		[DataMember]
		public ReasonDeniedType ReasonDenied { get; set; }

		public enum ReasonDeniedType
		{
			/// <summary>
			/// The six distinct values run 0 to 5 in this order, and every later name is an alias
			/// of one of them, so UserLinkHasExpired == ProviderLinkExpired is true.
			/// </summary>
			PaqUseNotAllowed,
			UserNotLinkedToProvider,
			ProviderLinkExpired,
			ProviderLinkNotYetActive,
			ProviderLinkedDisabled,
			PaqDisabledForLinkedProvider,

			// The engines' names for the same reasons.
			ProviderApprovalQueueIsNotAllowed = PaqUseNotAllowed,
			QueueSystemPreferenceSwitchDisabled = PaqUseNotAllowed,
			UserHasNoProviderLink = UserNotLinkedToProvider,
			UserLinkedToProvider = UserNotLinkedToProvider,
			UserProviderLinkEndDateExceeded = ProviderLinkExpired,
			UserLinkHasExpired = ProviderLinkExpired,
			UserProviderLinkEffectiveDateExceeded = ProviderLinkNotYetActive,
			UserLinkNotYetEffective = ProviderLinkNotYetActive,
			UserProviderLinkDeleted = ProviderLinkedDisabled,
			ProviderIsDeleted = ProviderLinkedDisabled,
			UserProviderPracticeEnablePaqNotEnabled = PaqDisabledForLinkedProvider,
			EnablePaqIndicatorOffForPractice = PaqDisabledForLinkedProvider
		}
	}
}

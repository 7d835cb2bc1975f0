using System;
using System.Collections.Generic;
using System.ServiceModel;

using GalraNo.Contract.ProviderApprovalQueue;
using GalraNo.iFX.Contract;

namespace GalraNo.Contract.Mobile.ProviderApprovalQueue
{
	/// <summary>
	/// The service and this mobile DTO share the name SignOffComment with the
	/// GalraNo.Contract.ProviderApprovalQueue type, so GetSignoffComments spells out the full name
	/// to return that type, while AddSignOffComment takes the mobile one.
	/// </summary>
	[ServiceContract(Namespace = "http://www.services.example")]
	public interface IProviderApprovalQueueManager : IService
	{
		/// <summary>
		/// Gets all need information so a user can see the settings that are relevant to them depending on the type of item
		/// </summary>
		[OperationContract]
		ProviderApprovalQueueSettings GetSettings();

		/// <summary>
		/// Gets a list of all listings network safe for all queue items based on permissions
		/// </summary>
		[OperationContract]
		QueueItemSummary GetQueueItemSummary(QueueItemType queueItemType);

		/// <summary>
		/// Sign off on a document
		/// </summary>
		[OperationContract]
		void AcceptDocument(SignoffInformation signoffInformation);

		/// <summary>
		/// Takes the same SignoffInformation as AcceptDocument; callers check RejectAllowed for the
		/// item type first.
		/// </summary>
		[OperationContract]
		void RejectDocument(SignoffInformation signoffInformation);

		/// <summary>
		/// Expects ReassignedProviderId to be set, normally from a GetReassignmentUsers entry.
		/// </summary>
		[OperationContract]
		void ReassignDocument(SignoffInformation signoffInformation);

		/// <summary>
		/// Get a list of sign off comments for the itemId provided
		/// </summary>
		/// <param name="queueItemId">The id of the item to get comments for.</param>
		/// <returns>Returns a list of comments.</returns>
		[OperationContract]
		IEnumerable<GalraNo.Contract.ProviderApprovalQueue.SignOffComment> GetSignoffComments(Guid queueItemId);

		/// <summary>
		/// Adds a sign off comment to an item 
		/// </summary>
		/// <param name="itemId">Id of the item we are trying to add the comment to.</param>
		/// <param name="signOffComment">The comment that should be added to the item</param>
		/// <param name="itemType">The type of item we are trying to add the comment to.</param>
		/// <returns>Returns the id of the sign off note</returns>
		[OperationContract]
		int AddSignOffComment(Guid itemId, SignOffComment signOffComment, ItemType itemType);

		/// <summary>
		/// Providers an item may be handed to via ReassignDocument.
		/// </summary>
		[OperationContract]
		IEnumerable<ReassignmentUser> GetReassignmentUsers();
	}
}

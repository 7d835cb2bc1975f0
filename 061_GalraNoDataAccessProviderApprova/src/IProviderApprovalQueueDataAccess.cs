/*
 * Declares a WCF service contract for a provider approval queue covering reading queue items,
 * rules and comments, acting on items, and updating stored documents. Each method is a remote
 * operation.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace GalraNo.DataAccess.ProviderApprovalQueue
{
    /// <summary>
    /// WCF uses this namespace to name the service and its messages, so clients must use the same
    /// value.
    /// </summary>
    [ServiceContract(Namespace="http://services.example")]
    public interface IProviderApprovalQueueDataAccess : GalraNo.iFX.Contract.IService
    {
        
        [OperationContract]
        IEnumerable<Contract.ProviderApprovalQueue.QueueItem>GetItems(string enterpriseId, string practiceId, Guid providerId, int userId, char signOffStatus);

        [OperationContract]
        IEnumerable<Contract.ProviderApprovalQueue.CustomRule>GetCustomRules(string practiceId, int userId);

        [OperationContract]
        IEnumerable<Contract.ProviderApprovalQueue.QuickComment>GetQuickComments(string practiceId, int userId);

        /// <summary>
        /// Accept, reject and reassign take the same SignoffInformation and differ only by which
        /// operation is called.
        /// </summary>
        [OperationContract]
        void AcceptItem(Contract.ProviderApprovalQueue.SignoffInformation signoffInformation);

        [OperationContract]
        void RejectItem(Contract.ProviderApprovalQueue.SignoffInformation signoffInformation);

        [OperationContract]
        void ReassignItem(Contract.ProviderApprovalQueue.SignoffInformation signoffInformation);

        [OperationContract]
        IEnumerable<Contract.ProviderApprovalQueue.SignOffComment> GetSignoffComments(Guid queueItemId);

        /// <summary>
        /// Adding a comment also takes the item's type, which reading comments does not.
        /// </summary>
        [OperationContract]
        void AddSignOffComment(Guid itemId, Contract.ProviderApprovalQueue.SignOffComment signOffComment, Contract.ProviderApprovalQueue.ItemType itemType);

        [OperationContract]
        string GetEmrPref(string prefName, int userId);

        /// <summary>
        /// The document content travels in the message as a raw byte array.
        /// </summary>
        [OperationContract]
        void ArchivePreviousDocument(Guid documentId, byte[] documentData);

        [OperationContract]
        void UpdateDocumentFormat(Guid documentId, string formatString);
    }
}

using System;
using System.ServiceModel;
using GalraNo.Contract.Mobile.ProviderApprovalQueue;
using GalraNo.iFX.Contract;

namespace GalraNo.Contract.Tablet.ProviderApprovalQueue
{
    /// <summary>
    /// The tablet's sign-off queue: the listings of a provider's queue and the document view check.
    /// </summary>
    [ServiceContract(Namespace = "http://www.galrano.example")]
    public interface IProviderApprovalQueueManager : IService
    {
        /// <summary>
        /// The pending, rejected and abnormal listings of the provider's queue, each with ViewAllowed
        /// set for the signed-in user.
        /// </summary>
        [OperationContract]
        QueueItemSummary GetQueueItemSummary(Guid providerId, QueueItemType queueItemType);

        /// <summary>
        /// Whether the signed-in user may view a document with this permission position, created by
        /// the named application.
        /// </summary>
        [OperationContract]
        bool GetDocumentPermission(int docPermPos, string appName);
    }
}

/*
 * Declares a WCF service contract that returns queue item listings of a given item type as
 * pending, rejected or abnormal sets, plus access information.
 */
namespace GalraNo.Engine.Mobile.ProviderApprovalQueue
{
    using System.Collections.Generic;
    using System.ServiceModel;

    using GalraNo.iFX.Contract;

    /// <summary>
    /// The Namespace value becomes the XML namespace in the WSDL and messages, so clients built
    /// against it break if it changes.
    /// </summary>
    [ServiceContract(Namespace = "http://www.galrano.example")]
    public interface IProviderApprovalQueueEngine: IService
    {
        /// <summary>
        /// Only methods marked OperationContract are exposed to clients.
        /// </summary>
        [OperationContract]
        IEnumerable<GalraNo.Contract.Mobile.ProviderApprovalQueue.QueueItemListing> GetPendingItemsLimit(GalraNo.Contract.Mobile.ProviderApprovalQueue.QueueItemType queueItemType, int limit);

        [OperationContract]
        IEnumerable<GalraNo.Contract.Mobile.ProviderApprovalQueue.QueueItemListing> GetRejectedItemsLimit(GalraNo.Contract.Mobile.ProviderApprovalQueue.QueueItemType queueItemType, int limit);

        [OperationContract]
        IEnumerable<GalraNo.Contract.Mobile.ProviderApprovalQueue.QueueItemListing> GetAbnormalItemsLimit(GalraNo.Contract.Mobile.ProviderApprovalQueue.QueueItemType queueItemType, int limit);

        [OperationContract]
        GalraNo.Contract.Mobile.ProviderApprovalQueue.AccessInformation GetAccessInformation();
    }
}

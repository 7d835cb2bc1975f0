/*
 * Declares a WCF service contract with three queries that return queue item listings for a
 * provider and item type, and one call that returns access information with no arguments.
 */
using GalraNo.Contract.Mobile.ProviderApprovalQueue;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace GalraNo.Engine.Tablet.ProviderApprovalQueue
{
    /// <summary>
    /// WCF uses this namespace to qualify the contract's messages, so changing it breaks clients
    /// built against the current value.
    /// </summary>
    [ServiceContract(Namespace = "http://www.galrano.example")]
    public interface IProviderApprovalQueueEngine : GalraNo.iFX.Contract.IService
    {
        /// <summary>
        /// Only members marked OperationContract are exposed by the service, so any new method
        /// needs this attribute.
        /// </summary>
        [OperationContract]
        IEnumerable<QueueItemListing> GetPendingItems(Guid providerId, QueueItemType queueItemType);
        [OperationContract]
        IEnumerable<QueueItemListing> GetRejectedItems(Guid providerId, QueueItemType queueItemType);
        [OperationContract]
        IEnumerable<QueueItemListing> GetAbnormalItems(Guid providerId, QueueItemType queueItemType);
        [OperationContract]
        AccessInformation GetAccessInformation();
    }
}

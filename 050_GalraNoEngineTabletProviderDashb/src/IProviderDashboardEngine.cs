/*
 * Declares the service contract for turning provider approval queue listings and clinical to-do
 * tasks into one combined sequence of tablet dashboard action items.
 */
using System.Collections.Generic;
using GalraNo.iFX.Contract;
using System.ServiceModel;

using ActionItem = GalraNo.Contract.Tablet.ProviderDashboard.ActionItem;
using ActionItemType = GalraNo.Contract.Tablet.ProviderDashboard.ActionItemType;

using QueueItemListing = GalraNo.Contract.Mobile.ProviderApprovalQueue.QueueItemListing;
using ToDoTask = GalraNo.Contract.ClinicalTasking.ToDoTask;

namespace GalraNo.Engine.Tablet.ProviderDashboard
{
  [ServiceContract(Namespace = "http://www.galrano.com")]
  public interface IProviderDashboardEngine : IService
  {
    /// <summary>
    /// Exposes the single conversion as a service operation. Callers pass both source collections
    /// together and get back one merged result.
    /// </summary>
    [OperationContract]
    IEnumerable<ActionItem> CreateActionItems(IEnumerable<QueueItemListing> queueItemListings, IEnumerable<ToDoTask> clinicalTasks);
  }
}

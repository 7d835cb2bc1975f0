/*
 * Merges two kinds of pending work for a provider into a single list of dashboard action items.
 * Queue listings and to-do tasks are each projected into the common item shape, and each source
 * fills the timestamp from its own field. The two projections are joined and sorted newest first
 * by that timestamp. A private mapper turns each queue item type into a dashboard type and fails
 * on any type it does not know. The engine keeps no state between calls.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using RenvoVo.Server;
using System.ServiceModel;
using GalraNo.iFX.Contract;
using GalraNo.iFX.Formatter;

using ToDoTask                           = GalraNo.Contract.ClinicalTasking.ToDoTask;

using ActionItem                         = GalraNo.Contract.Tablet.ProviderDashboard.ActionItem;
using ActionItemType                     = GalraNo.Contract.Tablet.ProviderDashboard.ActionItemType;
using PaqItemType                        = GalraNo.Contract.ProviderApprovalQueue.ItemType;

using QueueItemListing                   = GalraNo.Contract.Mobile.ProviderApprovalQueue.QueueItemListing;

namespace GalraNo.Engine.Tablet.ProviderDashboard
{
  [IxlaTra]
  [InProcServiceBehavior]
  public class ProviderDashboardEngine : InProcServiceBase, IProviderDashboardEngine
  {
    public void Dispose()
    {
    }

    #region IProviderDashboardEngine Members

    /// <summary>
    /// Both projections call ToArray, so the inputs are fully enumerated before this returns. A
    /// null input throws ArgumentNullException from Select, and an unmapped queue type throws from
    /// here rather than later.
    /// </summary>
    [OperationBehavior(TransactionScopeRequired = false)]
    public IEnumerable<ActionItem> CreateActionItems(IEnumerable<QueueItemListing> queueItemListings, IEnumerable<ToDoTask> clinicalTasks)
    {
      // For each queue listing, the dashboard type comes from GetPaqItemType, and the listing's
      // display timestamp becomes the sort key.
      ActionItem[] actionItemsFromQueueItems =
        queueItemListings.Select(qi => new ActionItem
                                       {
                                         ItemId                 = qi.UniqueId,
                                         ActionItemType         = GetPaqItemType(qi.ItemType),
                                         ListingDateTime        = qi.DisplayTimestamp,
                                         Description            = qi.DisplayString,
                                         AssociatedPatientName  = Formatter.ToFullName(qi.PatientLastName,
                                                                                       qi.PatientFirstName,
                                                                                       qi.PatientMiddleName),
                                         AssociatedPersonId     = qi.PersonId
                                       }).ToArray();

      ActionItem[] actionItemsFromToDos =
        clinicalTasks.Select(ct => new ActionItem
                                   {
                                     ItemId                = ct.UniqueId,
                                     ActionItemType        = ActionItemType.Todo,
                                     ListingDateTime       = ct.DueDate,
                                     Description           = ct.Description,
                                     AssociatedPatientName = Formatter.ToFullName(ct.AttachedPersonLastName,
                                                                                  ct.AttachedPersonFirstName,
                                                                                  ct.AttachedPersonMiddleName),
                                     AssociatedPersonId    = ct.AttachedPersonId   ?? Guid.Empty,
                                     HasAttachment         = !string.IsNullOrWhiteSpace(ct.AttachedItemId)
                                   }).ToArray();

      // OrderByDescending is a stable sort, so equal timestamps keep the Concat order. For
      // example, a queue item and a to-do both at 10:00 list the queue item first.
      ActionItem[] actionItems = actionItemsFromQueueItems.Concat(actionItemsFromToDos).OrderByDescending(ai => ai.ListingDateTime).ToArray();

      return actionItems;
    }

    /// <summary>
    /// Translates a queue item type into its dashboard type. Both drug/medication kinds collapse
    /// into MedicationAdministration.
    /// </summary>
    private static ActionItemType GetPaqItemType(PaqItemType paqItemType)
    {
      switch (paqItemType)
      {
        case PaqItemType.OrderDrugMed:
        case PaqItemType.PatientReportedDrugMed:
          return ActionItemType.MedicationAdministration;

        case PaqItemType.LabResult:
          return ActionItemType.LabResult;

        case PaqItemType.Observation:
          return ActionItemType.OrderObservation;

        case PaqItemType.OrderClinical:
          return ActionItemType.OrderClinical;

        case PaqItemType.Radiology:
          return ActionItemType.Radiology;

        case PaqItemType.OrderLab:
          return ActionItemType.OrderLab;

        // Any queue type not listed above aborts the whole CreateActionItems call with an
        // ArgumentException naming that type.
        default:
          throw new ArgumentException(string.Format("Unexpected item type '{0}'", paqItemType));
      }
    }

    #endregion
  }
}

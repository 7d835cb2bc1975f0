/*
 * Builds a provider's approval queue summary for the tablet by fetching pending, rejected and
 * abnormal listings from the queue engine. It then overwrites each listing's ViewAllowed flag from
 * the session user's permissions. Documents are checked one by one through GetDocumentPermission,
 * which picks a permission from the creating application's name or from the document's own
 * permission position. Images and lab results share permissions checked once per call.
 */
using System;
using System.Linq;
using GalraNo.Contract.Mobile.ProviderApprovalQueue;
using GalraNo.Contract.Tablet.ProviderApprovalQueue;
using GalraNo.Engine.Tablet.ProviderApprovalQueue;
using GalraNo.iFX.Contract;
using GalraNo.iFX.Core;
using GalraNo.iFX.PermissionSets;
using RenvoVo.Server;
using IProviderApprovalQueueManager = GalraNo.Contract.Tablet.ProviderApprovalQueue.IProviderApprovalQueueManager;

namespace GalraNo.Manager.Tablet.ProviderApprovalQueue
{
    [IntranetServiceBehavior]
    public class ProviderApprovalQueueManager : ServiceBase, IProviderApprovalQueueManager
    {
        
        /// <summary>
        /// Position permission ids used by GetDocumentPermission for documents from particular
        /// applications or with no document permission of their own.
        /// </summary>
        private const int IDDMR_DOCUMENTS_ROSETTA = 664;
        private const int IDDMR_DOCUMENTS_RTF = 662;
        private const int IDDMR_DOCUMENTS_UNASSIGNED = 663;

        public QueueItemSummary GetQueueItemSummary(Guid providerId, QueueItemType queueItemType)
        {
            QueueItemSummary result = null;
            // ToArray forces each engine query to run inside the using block, before the engine is
            // disposed.
            using (var engine = CreateService<IProviderApprovalQueueEngine>())
            {
                result = new QueueItemSummary
                {
                    PendingQueueListings = engine.GetPendingItems(providerId, queueItemType).ToArray(),
                    RejectedQueueListings = engine.GetRejectedItems(providerId, queueItemType).ToArray(),
                    AbnormalQueueListings = engine.GetAbnormalItems(providerId, queueItemType).ToArray(),
                };
            }

            // Both flags are read once per call and captured by the lambda, instead of being
            // checked again for every listing.
            bool imagesViewAllowed = Session.User.HasPermission(PermissionType.Credentials, PermissionTokenType.Position, PermPos.ShowOpenClinicalViewNx);
            bool labOrdersViewAllowed = Session.User.HasPermission(PermissionType.Credentials, PermissionTokenType.Position, PermPos.ModDFLabs);
            // Item types other than Document, Image1, Image2 and LabResult keep whatever ViewAllowed
            // the engine returned.
            Action<QueueItemListing> setAllowViewAccordingToItemType = (l =>
            {
                // Each branch returns early, so a listing gets at most one rule.
                if (l.ItemType == GalraNo.Contract.ProviderApprovalQueue.ItemType.Document)
                {
                    l.ViewAllowed = GetDocumentPermission(l.PermPos, l.AppCreatedBy);
                    return;
                }

                if (l.ItemType == GalraNo.Contract.ProviderApprovalQueue.ItemType.Image1 || l.ItemType == GalraNo.Contract.ProviderApprovalQueue.ItemType.Image2)
                {
                    l.ViewAllowed = imagesViewAllowed;    
                    return;
                }

                if (l.ItemType == GalraNo.Contract.ProviderApprovalQueue.ItemType.LabResult)
                {
                    l.ViewAllowed = labOrdersViewAllowed;
                }
            });

            // The same rule is handed to all three lists, so every list is judged the same way.
            result.PendingQueueListings.Update(setAllowViewAccordingToItemType);
            result.RejectedQueueListings.Update(setAllowViewAccordingToItemType);
            result.AbnormalQueueListings.Update(setAllowViewAccordingToItemType);

            return result;
        }

        public bool GetDocumentPermission(int docPermPos, string appName)
        {
            // The comparisons below ignore case, so this uppercasing does not change which branch
            // is taken.
            if (!String.IsNullOrEmpty(appName))
            {
                appName = appName.ToUpper();
            }

            // A null appName compares unequal to every name here, so it falls through to the
            // docPermPos check.
            if (String.Compare(appName, "ROSETTA", true) == 0)
            {
                return Session.User.HasPermission(PermissionType.Credentials, PermissionTokenType.Position,
                    IDDMR_DOCUMENTS_ROSETTA);
            }

            // For example, appName "docmon" matches here and is checked against position
            // permission 662.
            if (String.Compare(appName, "FILEMON", true) == 0 || String.Compare(appName, "DOCMON", true) == 0)
            {
                return Session.User.HasPermission(PermissionType.Credentials, PermissionTokenType.Position,
                    IDDMR_DOCUMENTS_RTF);

            }

            // A positive docPermPos is checked as a Document token, so 15 checks document
            // permission 15. Zero or a negative value counts as unassigned and checks position
            // permission 663.
            return docPermPos > 0 ? Session.User.HasPermission(PermissionType.Credentials, PermissionTokenType.Document, docPermPos) : Session.User.HasPermission(PermissionType.Credentials, PermissionTokenType.Position, IDDMR_DOCUMENTS_UNASSIGNED);
        }
    }
}

/*
 * Declares the WCF service contract for mobile notification lookups: provider approval queue
 * items, inbox messages, prescription renewal inbox entries, to-do tasks and pending pharmacy
 * refill requests. Each operation takes practice, user, enterprise or provider identifiers and
 * returns a sequence of contract objects, and implementers must also provide Dispose.
 */
using GalraNo.Contract.ClinicalTasking;
using GalraNo.Contract.Mobile.Notifications;
using GalraNo.Contract.Mobile.PatientPortal;
using GalraNo.Contract.ProviderApprovalQueue;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace GalraNo.DataAccess.Mobile.Notifications
{
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface INotificationsDataAccess : IDisposable
    {
        [OperationContract]
        IEnumerable<QueueItem> GetProviderApprovalQueueItems(string enterpriseId, string practiceId, Guid providerId, bool viewImagesAllowed, bool viewLabOrdersAllowed);

        [OperationContract]
        IEnumerable<MessageListing> GetInboxItems(string practiceId, string userId);

        [OperationContract]
        IEnumerable<PrescriptionListing> GetPrescriptionInboxItems(string practiceId, string userId);

        [OperationContract]
        IEnumerable<ToDoTask> GetTaskItems(string enterpriseId, string practiceId, int userId);

        [OperationContract]
        IEnumerable<PharmacyRefillRequest> GetPharmacyRefillRequests(Guid providerId);
    }
}

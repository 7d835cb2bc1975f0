/*
 * Declares two WCF service contracts for patient portal data access, one for portal messaging and
 * one for prescription requests. Both extend IDisposable, so a caller can release an
 * implementation or client in a using block.
 */
using System.ServiceModel;
using GalraNo.Contract.Mobile.PatientPortal;
using System;
using System.Collections.Generic;

namespace GalraNo.DataAccess.PatientPortal
{
    [ServiceContract(Namespace = "http://www.vendor.example")]
    public interface ICommunicationsDataAccess : IDisposable
    {
        [OperationContract]
        Summary GetPatientPortalSummary();

        /// <summary>
        /// Each folder query takes the same practice and user pair and returns a MessagesSummary,
        /// so the folder is chosen by which operation is called.
        /// </summary>
        [OperationContract]
        MessagesSummary GetInboxItems(string practiceId, string userId);

        [OperationContract]
        MessagesSummary GetOutboxItems(string practiceId, string userId);

        [OperationContract]
        MessagesSummary GetDraftItems(string practiceId, string userId);

        [OperationContract]
        MessagesSummary GetDeletedItems(string practiceId, string userId);

        [OperationContract]
        MessagesSummary GetScheduledItems(string practiceId, string userId);

        /// <summary>
        /// Only the message id is passed, with no practice or user scope.
        /// </summary>
        [OperationContract]
        MessageDetail GetMessageDetail(string messageId);

        [OperationContract]
        bool SendMessage(NewMessage msgItem);

        /// <summary>
        /// Unlike the folder queries, attachments are looked up by patient id and narrowed by the
        /// attachment type.
        /// </summary>
        [OperationContract]
        List<Attachment> GetAttachments(string practiceId, string patientId, PPCommAttachmentType attachmentType);

        [OperationContract]
        List<GaldaRelUser> GetSenderList(string practiceId, string userId);

        [OperationContract]
        List<DefaultResponse> GetDefaultResponses();

        [OperationContract]
        SearchUsersResult GetUsers(string searchText);

        [OperationContract]
        PatientInfo GetPatientInfoFromEncounterId(string encounterId);
    }

    /// <summary>
    /// Prescription folders follow the message folder pattern, keyed by practice and user.
    /// </summary>
    [ServiceContract(Namespace = "http://www.vendor.example")]
    public interface IPrescriptionsDataAccess : IDisposable
    {
        [OperationContract]
        PrescriptionsSummary GetPrescriptionInboxItems(string practiceId, string userId);

        [OperationContract]
        PrescriptionsSummary GetPrescriptionOutboxItems(string practiceId, string userId);

        [OperationContract]
        PrescriptionsSummary GetPrescriptionDeletedItems(string practiceId, string userId);

        [OperationContract]
        PrescriptionDetail GetPrescriptionDetail(string prescriptionId);

        /// <summary>
        /// Outcome is reported only as a bool.
        /// </summary>
        [OperationContract]
        bool AddNote(GaldaRelNote note);

        [OperationContract]
        bool RespondToRequest(RequestResponse requestResponse);
    }
}

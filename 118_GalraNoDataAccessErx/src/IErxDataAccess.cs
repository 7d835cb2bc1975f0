/*
 * Declares a WCF service contract for e-prescribing data work: recording message history and
 * exports, auditing sent medications, reading, matching and renewing refill requests, and updating
 * request and workflow-task status. It holds only signatures and no state, so behaviour and any
 * needed call order come from the implementing class.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ServiceModel;

using GalraNo.iFX.Data;
using GalraNo.Contract.Erx;
using RenvoVo.Server;
using GalraNo.Contract.ClinicalChart;
using GalraNo.Contract.ErxRefills;
using GalraNo.iFX.Contract;

namespace GalraNo.DataAccess.Erx
{
    /// <summary>
    /// The namespace becomes part of each message's XML names, so changing it breaks existing
    /// clients of this contract.
    /// </summary>
    [ServiceContract(Namespace = "http://www.vendor.example")]
    public interface IErxDataAccess : IService
    {
        /// <summary>
        /// Void operations here are still request-reply because none sets IsOneWay, so callers wait
        /// for completion and receive faults.
        /// </summary>
        [OperationContract]
        void AddToErxHistory(string erxType, string messageType, string requestMessage, Guid messageId, Guid pharmacyId, Guid providerId, Guid personId, Guid medicationId);

        [OperationContract]
        void AddToSureScriptsMsgExport(string messageText, string messageType, Guid messageId, string messageStatus);

        [OperationContract]
        Guid AuditSentMedication(PatientMedication medication, Guid destinationId, string destinationName,Guid exportId);

        [OperationContract]
        string GetUserProviderRelationship(Guid providerId);

        [OperationContract]
        bool CheckProviderERxSubscription(Guid providerId);

        [OperationContract]
        int GetPendingRefillsCount(Guid personId, Guid providerId);

        [OperationContract]
        IEnumerable<RefillRequest> GetPendingRefills(Guid personId, Guid providerId);

        [OperationContract]
        RequestMessage GetRequestMessage(Guid messageId);

        [OperationContract]
        ErxRefillDetails GetErxRefillDetails(Guid requestId);

        [OperationContract]
        Guid GetRefillMedicationUniqueId(Guid personId, string ndcId, string practiceId);

        /// <summary>
        /// Parameters travel by name in declared order; adding, renaming or reordering them changes
        /// this operation's message shape for clients.
        /// </summary>
        [OperationContract]
        Guid RenewMedication(Guid medicationIdToRenew,
                             int refills,
                             Guid encounterId,
                             Guid durAuditId,
                             string requestedAmount,
                             Guid providerId);

        [OperationContract]
        void UpdateErxHistory(Guid messageId, string responseType, string responseMessage);

        [OperationContract]
        void UpdateErxRefillRequest(Guid requestId, Guid messageId);

        [OperationContract]
        bool IsWorkflowTaskAccepted(Guid workflowTaskId);

        [OperationContract]
        void CompleteErxRefillRequestWorkflowTask(Guid workflowTaskId);

        [OperationContract]
        void UpdateErxRefillRequestStatus(Guid requestId, Guid emailId, string status);

        [OperationContract]
        void AddPatientEmail(ErxPatientEmail patientEmail);

        /// <summary>
        /// The wire operation name comes from the method name, so renaming this lower-case method
        /// changes the contract clients call.
        /// </summary>
        [OperationContract]
        IList<RefillRequest> getUnMatchedRefills(Guid ProviderId);

        [OperationContract]
        string GetMedIdByNdCId(string ndcId);

        [OperationContract]
        string MatchRefillRequest(Guid PersonId,Guid RequestId,string NDCId);

        [OperationContract]
        Guid GetWorkFlowTaskId(Guid RequestId);

        [OperationContract]
        void UpdateErxUnMatchedRefillRequestStatus(Guid requestId, Guid emailId, string status);

        [OperationContract]
        IList<string> GetCustomDenialReasons();
                         
    }
}

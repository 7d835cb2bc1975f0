/*
 * WCF service contract for the mobile patient portal, and every operation exchanges data contracts
 * of this namespace. The five message folder reads all return MessagesSummary listings, and
 * GetMessageDetail fetches one full message by id. The prescription folders follow the same
 * pattern with PrescriptionsSummary and GetPrescriptionDetail. The writes AddPrescriptionNote,
 * RespondToRequest and SendMessage report only a bool. Most reads take no arguments, so whose data
 * they return is not stated by the contract.
 */
using System.Collections.Generic;
using System.ServiceModel;
using GalraNo.iFX.Contract;

namespace GalraNo.Contract.Mobile.PatientPortal
{
    //Logical contract
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface IPatientPortalManager : IService
    {
        [OperationContract]
        Summary GetPatientPortalSummary();

        [OperationContract]
        MessagesSummary GetInboxItems();

        [OperationContract]
        MessagesSummary GetOutboxItems();

        [OperationContract]
        MessagesSummary GetDraftItems();

        [OperationContract]
        MessagesSummary GetDeletedItems();

        [OperationContract]
        MessagesSummary GetScheduledItems();

        [OperationContract]
        MessageDetail GetMessageDetail(string messageId);
        
        [OperationContract]
        PrescriptionsSummary GetPrescriptionInboxItems();

        [OperationContract]
        PrescriptionsSummary GetPrescriptionOutboxItems();

        [OperationContract]
        PrescriptionsSummary GetPrescriptionDeletedItems();

        [OperationContract]
        PrescriptionDetail GetPrescriptionDetail(string prescriptionId);

        [OperationContract]
        bool AddPrescriptionNote(GaldaRelNote pNote);

        [OperationContract]
        bool RespondToRequest(RequestResponse requestResponse);

       [OperationContract]
        bool SendMessage(NewMessage msgItem);

       [OperationContract]
       List<Attachment> GetAttachments(string patientId, PPCommAttachmentType attachmentType);

	   [OperationContract]
	   List<GaldaRelUser> GetSenderList();

       [OperationContract]
       List<DefaultResponse> GetDefaultResponses();

       /// <summary>
       /// Matches come back split into users, task groups and security groups in one
       /// SearchUsersResult.
       /// </summary>
       [OperationContract]
       SearchUsersResult GetUsers(string searchText);

       [OperationContract]
       PatientInfo GetPatientInfoFromEncounterId(string encounterId);
    }    
}

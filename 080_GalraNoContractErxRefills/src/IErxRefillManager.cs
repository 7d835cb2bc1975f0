/*
 * Defines the service operations for pending electronic refill requests: counting and listing
 * them, loading details, running a drug utilization review and then approving or denying. A second
 * group covers unmatched requests: listing them, matching one to a person and NDC, and detailing
 * or denying it. WCF takes operation names from the method names, so renaming a method breaks
 * existing callers, even when only its mixed casing changes.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using GalraNo.Contract.DrugUtilizationReview;
using GalraNo.Contract.MedicationMaster;
using GalraNo.Contract.Mobile.ClinicalChart;
using GalraNo.Contract.Persons;

namespace GalraNo.Contract.ErxRefills
{
    [ServiceContract(Namespace = "http://www.galrano.example")]
    public interface IErxRefillManager : iFX.Contract.IService
    {
        [OperationContract]
        int GetPendingRefillsCount();

        [OperationContract]
        IEnumerable<RefillRequest> GetPendingRefills();

        [OperationContract]
        DetailedRefillRequest GetDetailedRefillRequest(RefillRequest refill);

        [OperationContract]
        PatientMedicationMobile GetMedicationToDurFromRefillRequest(RefillRequest refill);

        /// <summary>
        /// Review runs in two calls: this one returns the problems found, and
        /// SubmitDrugUtilizationReview takes that list back and returns a Guid.
        /// </summary>
        [OperationContract]
        IEnumerable<DrugInteractionProblem> PerformDrugUtilizationReview(DURCriteria durCriteria);

        [OperationContract]
        Guid SubmitDrugUtilizationReview(IEnumerable<DrugInteractionProblem> problemList);

        [OperationContract]
        IEnumerable<string> GetAuditOverrideList();

        /// <summary>
        /// Callers read the outcome from RefillResult.Succeeded. Errors may be null, because
        /// RefillResult sets no default.
        /// </summary>
        [OperationContract]
        RefillResult Approve(ApprovedRefillRequest approvedRefillRequest);

        [OperationContract]
        RefillResult Deny(DeniedRefillRequest deniedRefillRequest);

        [OperationContract]
        IList<RefillRequest> getUnMatchedRefills();

        [OperationContract]
        Person GetPerson();

        [OperationContract]
        bool CheckMedicationInChart(string ndcId);

        [OperationContract]
        MedicationMaster.MedicationMaster getMedicationByNDCId(string ndcId);

        [OperationContract]
        string GetMedIdByNdCId(string ndcId);

        [OperationContract]
        string MatchRefillRequest(Guid PersonId, Guid RequestId, string NDCId);

        [OperationContract]
        Guid GetWorkFlowTaskId(Guid RequestId);

        [OperationContract]
        RefillResult DenyUnMatchedRefill(DeniedRefillRequest deniedRefillRequest);

        [OperationContract]
        DetailedRefillRequest GetDetailedUnRefillRequest(RefillRequest refill);

        [OperationContract]
        IList<string> GetCustomDenialReasons();
    }
}

using System;
using System.ServiceModel;
using GalraNo.Contract.ClinicalChart;
using GalraNo.Contract.ErxRefills;

namespace GalraNo.Engine.Erx
{
    /// <summary>
    /// WCF contract for refill handling. Unlike IErxEngine, it does not extend IService; callers
    /// dispose it like the other engines.
    /// </summary>
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface IRefillEngine : IDisposable
    {
        [OperationContract]
        DetailedRefillRequest GetDetailedRefillRequest(Guid requestId);

        [OperationContract]
        PatientMedication GetPatientMedicationToRenewFromRefillRequestMessageId(Guid messageId);

        /// <summary>
        /// The encounterId ties the approval to a chart encounter.
        /// </summary>
        [OperationContract]
        RefillResult Approve(ApprovedRefillRequest approvedRefillRequest, Guid encounterId);

        /// <summary>
        /// The deny operation takes the same encounter context as Approve.
        /// </summary>
        [OperationContract]
        RefillResult Deny(DeniedRefillRequest deniedRefillRequest, Guid encounterId);

        [OperationContract]
        DetailedRefillRequest GetDetailedUnRefillRequest(Guid requestId);
    }
}

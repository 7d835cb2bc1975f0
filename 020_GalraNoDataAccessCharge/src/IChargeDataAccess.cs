using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;

using RenvoVo.Server;
using GalraNo.Contract.Mobile.ClinicalChart;

namespace GalraNo.DataAccess.Charge
{

    /// <summary>
    /// This class defines the contract of the webservice that is used to interact with the charge
    /// </summary>
    [ServiceContract(Namespace = "http://www.healthservices.example")]
    public interface IChargeDataAccess
    {

        /// <summary>
        ///  Add a pending charge
        /// </summary>
        /// <param name="pendingCharge">Pending charge</param>
        /// <param name="transactionId">Transaction ID</param>
        /// <returns>flag indicating whether the procedure has been added or not</returns>
        [OperationContract]
        bool AddPendingCharge(PendingCharge pendingCharge, Guid transactionId);

        /// <summary>
        ///  Delete a pending charge
        /// </summary>
        /// <param name="procedureUniqueId">Unique id for the procedure</param>
        /// <param name="transactionId">Transaction ID</param>
        /// <returns>flag indicating whether the procedure has been deleted or not</returns>
        [OperationContract]
        bool DeletePendingCharge(Guid procedureUniqueId, Guid transactionId);

        /// <summary>
        /// Gets all the patient procedures for a person
        /// </summary>
        /// <param name="personId">Person ID</param>
        /// <returns>Patient procedure records - list</returns>
        [OperationContract]
        IEnumerable<PatientProcedureListing> GetPatientProcedureListing(Guid personId);
    }
}

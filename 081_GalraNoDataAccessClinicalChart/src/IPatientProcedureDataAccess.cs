/*
 * WCF contract for a person's procedures. It reads all of them keyed by Guid or one by unique id,
 * and adds, updates and deletes them, with every operation carrying a smartTransactionId.
 */
using GalraNo.Contract.ClinicalChart;
using System.Collections.Generic;
using System.ServiceModel;
using System;
using GalraNo.iFX.Contract;

namespace GalraNo.DataAccess.ClinicalChart
{
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface IPatientProcedureDataAccess : IService
    {

        [OperationContract]
        Dictionary<Guid, PatientProcedure> Get(Guid personId, bool enterpriseChart, Guid smartTransactionId);

        [OperationContract]
        PatientProcedure GetByUniqueId(Guid patientProcedureId, Guid smartTransactionId);

        [OperationContract]
        void Add(PatientProcedure procedure, Guid smartTransactionId);

        [OperationContract]
        void Update(PatientProcedure procedure, Guid smartTransactionId);

        /// <summary>
        /// Delete names both the person and the procedure unique id.
        /// </summary>
        [OperationContract]
        void Delete(Guid personId, Guid procedureUniqId, Guid smartTransactionId);
    }

}

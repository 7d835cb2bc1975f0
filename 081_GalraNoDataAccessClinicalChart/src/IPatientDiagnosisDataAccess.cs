/*
 * WCF contract for a person's diagnoses. It reads all of them keyed by Guid or one by unique id,
 * and adds, updates and deletes them, each under a smartTransactionId.
 */
using GalraNo.Contract.ClinicalChart;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using GalraNo.iFX.Contract;

namespace GalraNo.DataAccess.ClinicalChart
{
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface IPatientDiagnosisDataAccess : IService
    {

         [OperationContract]
        Dictionary<Guid, PatientDiagnosis> Get (Guid personId, bool enterpriseChart, Guid smartTransactionId);

        [OperationContract]
        PatientDiagnosis GetByUniqueId(Guid patientDiagnosisIds, Guid smartTransactionId);

        [OperationContract]
        void Update(PatientDiagnosis diagnosis, Guid smartTransactionId);

        [OperationContract]
        void Add(PatientDiagnosis diagnosis, Guid smartTransactionId);

        [OperationContract]
        void Delete(Guid personId, Guid patientDiagnosisId, Guid smartTransactionId);

        /// <summary>
        /// GetExpiryDates takes its diagnosis ids as a single string, not a list of Guids, and it
        /// is the only operation here without a transaction id.
        /// </summary>
        [OperationContract]
        IEnumerable<PatientDiagnosis> GetExpiryDates(string diagIds);
    }

}

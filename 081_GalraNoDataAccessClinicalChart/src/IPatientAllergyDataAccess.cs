/*
 * WCF contract for a person's allergies. It reads all of them keyed by Guid or one by unique id,
 * adds one or many, updates, deletes, and marks a set as reviewed. It also reads and adds deletion
 * reasons per provider.
 */
using GalraNo.Contract.ClinicalChart;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using GalraNo.iFX.Contract;

namespace GalraNo.DataAccess.ClinicalChart
{
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface IPatientAllergyDataAccess : IService
    {

        [OperationContract]
        Dictionary<Guid, PatientAllergy> Get(Guid personId, bool enterpriseChart, Guid smartTransactionId);

        [OperationContract]
        PatientAllergy GetByUniqueId(Guid uniqueId, Guid smartTransactionId);

        [OperationContract]
        void Update(PatientAllergy allergy, Guid smartTransactionId );

        [OperationContract]
        void Add(PatientAllergy allergy, Guid smartTransactionId);

        [OperationContract]
        void AddAllergies(IEnumerable<PatientAllergy> allergies, Guid smartTransactionId );

        [OperationContract]
        void Delete(Guid personId, Guid allergyUniqId, Guid smartTransactionId);

        /// <summary>
        /// ReviewAll and the two reason operations are the only ones here without a
        /// smartTransactionId.
        /// </summary>
        [OperationContract]
        bool ReviewAll(IEnumerable<Guid> uniqueIds);

       /// <summary>
       /// These two operations take a provider id rather than a person id.
       /// </summary>
       [OperationContract]
       IEnumerable<string> GetReasonsByProviderId(Guid providerId);

       [OperationContract]
       void AddAllergyDeletionReason(Guid providerId, string reason);
    }

}

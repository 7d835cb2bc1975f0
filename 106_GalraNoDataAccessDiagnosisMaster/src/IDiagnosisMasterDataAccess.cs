/*
 * Declares the WCF service contract for diagnosis data access: seven operations returning
 * diagnosis categories, the user's favorite lists, and diagnosis lists found by phrase, favorite,
 * category or patient.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using GalraNo.Contract.DiagnosisMaster;
using GalraNo.iFX.Contract;

namespace GalraNo.DataAccess.DiagnosisMaster
{
    using DiagnosisMaster = global::GalraNo.Contract.DiagnosisMaster.DiagnosisMaster;

    /// <summary>
    /// Extends IService. The patient lookups take the patient id as a string, while favorite,
    /// category and provider ids are Guids.
    /// </summary>
    [ServiceContract(Namespace = "http://www.vendor.example")]
    public interface IDiagnosisMasterDataAccess : IService
    {
        [OperationContract]
        IEnumerable<DiagnosisCategory> GetDiagnosisCategories(Guid providerId);

        [OperationContract]
        IEnumerable<DiagnosisFavorite> GetDiagnosisFavorites();

        [OperationContract]
        IEnumerable<DiagnosisMaster> SearchDiagnoses(string searchPhrase);

        [OperationContract]
        IEnumerable<DiagnosisMaster> GetFavoriteDiagnoses(Guid favoriteId);

        [OperationContract]
        IEnumerable<DiagnosisMaster> GetCategoryDiagnoses(Guid categoryId, Guid providerId);

        [OperationContract]
        IEnumerable<DiagnosisMaster> GetChronicDiagnoses(string patientId);

        [OperationContract]
        IEnumerable<DiagnosisMaster> GetPatientDiagnoses(string patientId);
    }
}

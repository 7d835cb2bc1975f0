using GalraNo.Contract.DiagnosisMaster;
using GalraNo.Contract.DrugUtilizationReview;
using GalraNo.iFX.Contract;
using GalraNo.iFX.Core;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace GalraNo.Contract.Mobile.ClinicalChart
{
    /// <summary>
    /// The PatientDiagnosis Manager exposes operations that deal with a Patient's Diagnosis.
    /// </summary>
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface IPatientDiagnosisManager : IService
    {
        #region Patient Diagnosis Tab
        ///<summary>
        ///Retrieves Clinical Chart Settings info 
        ///</summary>
        [OperationContract]
        PatientDiagnosisSettings GetSettings();


        /// <summary>
        /// Retrieves a list of patient diagnosis
        /// </summary>
        /// <returns>list of patient diagnosis</returns> 
        [OperationContract]
        PatientDiagnosisSummary GetSummary();


        /// <summary>
        /// Retrieves a list of diagnosis.
        /// </summary>
        /// <returns>list of diagnosis</returns> 
        [OperationContract]
        DiagnosisGroups GetGroups();

        /// <summary>
        /// Retrieves the patient diagnosis details
        /// </summary>
        /// <param name="uniqueId">the patient diagnosis unique id.</param>
        /// <returns>patient diagnosis details</returns> 
        [OperationContract]
        PatientDiagnosisDetail GetDetail(Guid uniqueId);

        /// <summary>
        /// Adds a new patient diagnosis
        /// </summary>
        /// <param name="patientDiagnosisAddRequest">the patient diagnosis to add.</param>
        [FaultContract(typeof(PatientSafetyException))]
        [OperationContract]
        IEnumerable<DrugInteractionProblem> Add(PatientDiagnosisAddRequest patientDiagnosisAddRequest);

        /// <summary>
        /// Deletes a patient diagnosis
        /// </summary>
        /// <param name="patientDiagnosisId">the patient diagnosis id to delete.</param>
        [OperationContract]
        [FaultContract(typeof(PatientSafetyException))]
        void Delete(Guid peronsId, Guid patientDiagnosisId);

        /// <summary>
        /// Updates a patient diagnosis
        /// </summary>
        /// <param name="patientDiagnosis"> the patient diagnosis to update.</param>
        [FaultContract(typeof(PatientSafetyException))]
        [OperationContract]
        void Update(PatientDiagnosisMobile patientDiagnosis);

        /// <summary>
        /// Creates an ICD Audit entry.
        /// </summary>
        [OperationContract]
        Guid CreateDURDiagnosisCancelAudit(string icd9Code, string reasonText);

        /// <summary>
        /// Creates Diagnosis Audit entry.
        /// </summary>
        [OperationContract]
        DURAuditInformation CreateDURAudit(IEnumerable<DrugInteractionProblem> problemList);

        /// <summary>
        /// GetAuditOverrideList returns list of overriden reasons.
        /// </summary>
        [OperationContract]
        IEnumerable<String> GetAuditOverrideList();

        /// <summary>
        /// GetDiagnosisByCategory
        /// </summary>
        [OperationContract]
        IEnumerable<DiagnosisMaster.DiagnosisMaster> GetDiagnosisByCategory(Guid categoryId);

        /// <summary>
        /// diagIds is a single string holding several diagnosis ids; the returned expiry data feeds
        /// the DiagnosisNExpired flags on procedure listings.
        /// </summary>
        [OperationContract]
        IEnumerable<GalraNo.Contract.ClinicalChart.PatientDiagnosis> GetExpiryDates(string diagIds);
        #endregion
    }
}

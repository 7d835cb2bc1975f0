using GalraNo.Contract.DrugUtilizationReview;
using GalraNo.iFX.Contract;
using GalraNo.iFX.Core;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace GalraNo.Contract.Mobile.ClinicalChart
{
    /// <summary>
    /// The PatientAllergy Manager exposes operations that deal with a Patient Allergies.
    /// </summary>
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface IPatientAllergyManager : IService
    {
        #region Patient Allergy Tab
        ///<summary>
        /// Retrieves Clinical Chart Settings info 
        ///</summary>
        [OperationContract]
        PatientAllergySettings GetSettings();
        
        /// <summary>
        /// Retrieves a list of patient allergies 
        /// </summary>
        /// <returns>list of patient allergies</returns> 
        [OperationContract]
        PatientAllergySummaryMobile GetSummary();
        
        /// <summary>
        /// Retrieves the details of an AllergyId.
        /// </summary>
        [OperationContract]
        PatientAllergyMobile GetDetail(Guid uniqueId);

        /// <summary>
        /// Adds a new patient allergy.
        /// </summary>
        /// <param name="patientAllergyAddRequest">Patient Allergy Request</param>
        /// <returns>newly created patient Allergy</returns>
        [FaultContract(typeof(PatientSafetyException))]
        [OperationContract]
        PatientAllergyAddResultMobile Add(PatientAllergyAddRequest patientAllergyAddRequest);

        /// <summary>
        /// Deletes a patient allergy.
        /// </summary>
        /// <param name="patientAllergyId">the allergy id to delete.</param>
        [FaultContract(typeof(PatientSafetyException))]
        [OperationContract]
        void Delete(Guid patientAllergyId, string reason);

        /// <summary>
        /// Updates a patient allergy.
        /// </summary>
        [FaultContract(typeof(PatientSafetyException))]
        [OperationContract]
        void Update(PatientAllergyMobile patientAllergy);

        /// <summary>
        /// Reviews all unreviewed allergies for a patient.
        /// </summary>
        [OperationContract]
        void ReviewAll(IEnumerable<Guid> uniqueIds);

        /// <summary>
        /// Creates an allergy audit entry.
        /// </summary>
        [OperationContract]
        Guid CreateDURAllergyCancelAudit(string allergyId, string reasonText);

        /// <summary>
        /// Creates the Entry in audit table to signify the overrider is using this selected drugs
        /// </summary>
        [OperationContract]
        DURAuditInformation CreateDURAudit(IEnumerable<DrugInteractionProblem> problemList);

        /// <summary>
        /// Return a List of Overridden reason List
        /// </summary>
        [OperationContract]
        IEnumerable<String> GetAuditOverrideList();

        /// <summary>
        /// GetReasonsByProviderId gets call by Provider, this will be used on the Allergies Screen
        /// </summary>
        [OperationContract]
        PatientAllergyDeleteReasonResultMobile GetReasonsByProviderId();

        /// <summary>
        /// AddAllergyDeletionReason adds a deletion reason from the UI
        /// </summary>
        [OperationContract]
        void AddAllergyDeletionReason(string reason);
        #endregion
    }
}

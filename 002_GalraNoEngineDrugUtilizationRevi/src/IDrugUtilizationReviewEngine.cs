using System;
using System.Collections.Generic;
using System.ServiceModel;
using GalraNo.Contract.ClinicalChart;
using GalraNo.Contract.DrugUtilizationReview;
using GalraNo.iFX.Contract;
namespace GalraNo.Engine.DrugUtilizationReview
{

    /// <summary>
    /// The interface defining the DrugUtilizationReview engine.
    /// </summary>
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface IDrugUtilizationReviewEngine : IService
    {

        /// <summary>
        /// Perform the Duplicate Medication Check.
        /// </summary>
        /// <param name="criteria">DURCriteria</param>
        /// <param name="prefs">DURPreferences</param>
        /// <returns>IEnumerable.(Of DrugInteractionProblem)</returns>
        [OperationContract]
        IEnumerable<DrugInteractionProblem> PerformDuplicateMedicationCheck(DURCriteria criteria, DURPreferences prefs);


        /// <summary>
        /// Perform the UDM Check.
        /// </summary>
        /// <param name="criteria">DURCriteria</param>
        /// <param name="prefs">DURPreferences</param>
        /// <returns>IEnumerable.(Of DrugInteractionProblem)</returns>
        [OperationContract]
        IEnumerable<DrugInteractionProblem> PerformUDMCheck(DURCriteria criteria, DURPreferences prefs);


        /// <summary>
        /// Perform the UDA Check.
        /// </summary>
        /// <param name="criteria">DURCriteria</param>
        /// <returns>IEnumerable.(Of DrugInteractionProblem)</returns>
        [OperationContract]
        IEnumerable<DrugInteractionProblem> PerformUDACheck(DURCriteria criteria);


        /// <summary>
        /// Perform the Ineffective Check.
        /// </summary>
        /// <param name="criteria">DURCriteria</param>
        /// <param name="prefs">DURPreferences</param>
        /// <returns>IEnumerable.(Of DrugInteractionProblem)</returns>
        [OperationContract]
        IEnumerable<DrugInteractionProblem> PerformIneffectiveCheck(DURCriteria criteria, DURPreferences prefs);

        /// <summary>
        /// Perform the New Rx UDM Check.
        /// </summary>
        /// <param name="criteria">DURCriteria</param>
        /// <param name="prefs">DURPreferences</param>
        /// <returns>IEnumerable.(Of DrugInteractionProblem)</returns>
        [OperationContract]
        IEnumerable<DrugInteractionProblem> PerformNewMedUDMCheck(DURCriteria criteria, DURPreferences prefs);


        /// <summary>
        /// Perform the Pediatric Precautions Check.
        /// </summary>
        /// <param name="criteria">DURCriteria</param>
        /// <param name="prefs">DURPreferences</param>
        /// <returns>IEnumerable.(Of DrugInteractionProblem)</returns>
        [OperationContract]
        IEnumerable<DrugInteractionProblem> PerformPediatricPrecautionsCheck(DURCriteria criteria, DURPreferences prefs);


        /// <summary>
        /// Perform the Geriatric Check.
        /// </summary>
        /// <param name="criteria">DURCriteria</param>
        /// <param name="prefs">DURPreferences</param>
        /// <returns>IEnumerable.(Of DrugInteractionProblem)</returns>
        [OperationContract]
        IEnumerable<DrugInteractionProblem> PerformGeriatricPrecautionsCheck(DURCriteria criteria, DURPreferences prefs);

        /// <summary>
        /// Return the list of a provider's DUR overrides.
        /// </summary>
        /// <param name="providerId">Guid.  The provider's id.</param>
        /// <returns>IEnumerable.(Of String)</returns>
        [OperationContract]
        IEnumerable<string> GetAuditOverrideList(Guid providerId);


        /// <summary>
        /// Create a DUR audit record when the user overrides a pop-up from adding a med.
        /// </summary>
        /// <param name="criteria">DURCriteria</param>
        /// <param name="reasonText">String.  User entered text when overriding a pop-up.</param>
        /// <param name="transactionId">Guid.</param>
        /// <returns>Guid.</returns>
        [OperationContract]
        Guid CreateDURCancelAudit(DURCriteria criteria, string reasonText, Guid transactionId);


        /// <summary>
        /// Create DUR audit record when user overrides the allergy pop-up.
        /// </summary>
        /// <param name="personId">Guid</param>
        /// <param name="allergyId">String</param>
        /// <param name="reasonText">String</param>
        /// <param name="transactionId">Guid.</param>
        /// <returns>Guid</returns>
        [OperationContract]
        Guid CreateDURAllergyCancelAudit(Guid personId, string allergyId, string reasonText, Guid transactionId);


        /// <summary>
        /// Create DUR audit record when user overrides the diagnosis check pop-up.
        /// </summary>
        /// <param name="personId">Guid</param>
        /// <param name="icd9Code">String.</param>
        /// <param name="reasonText">String.</param>
        /// <param name="transactionId">Guid</param>
        /// <returns>Guid.</returns>
        [OperationContract]
        Guid CreateDURDiagnosisCancelAudit(Guid personId, string icd9Code, string reasonText, Guid transactionId);


        /// <summary>
        /// Create audit records for DUR.
        /// </summary>
        /// <param name="problemList">IEnumerable.(Of DrugInteractionProblem)</param>
        /// <param name="transactionId">Guid.</param>
        /// <returns>DURAuditInformation.</returns>
        [OperationContract]
        DURAuditInformation CreateDURAudit(IEnumerable<DrugInteractionProblem> problemList, Guid transactionId);

        /// <summary>
        /// Returns the DUR preferences.
        /// </summary>
        [OperationContract]
        DURPreferences GetDURPreferences();

        /// <summary>
        /// Perform the Drug to Allergy Check.
        /// </summary>
        /// <param name="criteria">DURCriteria</param>
        /// <param name="prefs">DURPreferences</param>
        /// <returns>IEnumerable.(Of DrugInteractionProblem)</returns>
        [OperationContract]
        IEnumerable<DrugInteractionProblem> PerformDrugToAllergyCheck(DURCriteria criteria, DURPreferences prefs);

        /// <summary>
        /// Performs the AllergyToDrug medication check.
        /// </summary>
        /// <param name="criteria">IEnumerable.(Of DURAllergyCriteria)</param>
        /// <param name="prefs">DURPreferences</param>
        /// <returns>IEnumerable.(Of DrugInteractionProblem)</returns>
        [OperationContract]
        IEnumerable<DrugInteractionProblem> PerformAllergyToDrugCheck(IEnumerable<DURAllergyCriteria> criteria, DURPreferences prefs);

        /// <summary>
        /// Perform the Drug to Drug Check.
        /// </summary>
        /// <param name="criteria">DURCriteria</param>
        /// <param name="prefs">DURPreferences</param>
        /// <returns>IEnumerable.(Of DrugInteractionProblem)</returns>
        [OperationContract]
        IEnumerable<DrugInteractionProblem> PerformDrugToDrugCheck(DURCriteria criteria, DURPreferences prefs);


        /// <summary>
        /// Perform the Contraindications Check.
        /// </summary>
        /// <param name="criteria">DURCriteria</param>
        /// <param name="prefs">DURPreferences</param>
        /// <returns>IEnumerable.(Of DrugInteractionProblem)</returns>
        [OperationContract]
        IEnumerable<DrugInteractionProblem> PerformContraindicationsCheck(DURCriteria criteria, DURPreferences prefs);

        /// <summary>
        /// Performs the Contraindications Check of a diagnosis against all medications.
        /// </summary>
        /// <param name="patientDiagnosis">PatientDiagnosis</param>
        /// <param name="prefs">DURPreferences</param>
        /// <returns>IEnumerable.(Of DrugInteractionProblem)</returns>
        [OperationContract]
        IEnumerable<DrugInteractionProblem> PerformContraindicationsCheckForAllMeds(PatientDiagnosis patientDiagnosis, DURPreferences prefs);

        /// <summary>
        /// Performs the allergy drug check
        /// </summary>
        /// <param name="durCriteria">DURAllergyCriteria</param>
        /// <returns>IEnumerable.(Of DrugInteractionProblem)</returns>
        [OperationContract]
        IEnumerable<DrugInteractionProblem> PerformAllergyToDrugInteractionsCheck(DURAllergyCriteria durCriteria);

        /// <summary>
        /// Performs the contraindication check for a new diagnosis.
        /// </summary>
        /// <param name="patientDiagnosis">The new PatientDiagnosis being added.</param>
        /// <returns>A list of DrugInteractionProblem.</returns>
        [OperationContract]
        IEnumerable<DrugInteractionProblem> PerformContraindicationsCheckForNewDiagnosis(PatientDiagnosis patientDiagnosis);

        /// <summary>
        /// Performs a Drug Utilization review.
        /// </summary>
        /// <param name="durCriteria">Drug specific criteria data</param>
        /// <returns>A DUR summary of the results</returns>
        [OperationContract]
        IEnumerable<DrugInteractionProblem> PerformDrugUtilizationReview(DURCriteria durCriteria);
    }


}

using System;
using System.Collections.Generic;
using System.ServiceModel;
using GalraNo.Contract.ClinicalChart;
using GalraNo.Contract.DrugUtilizationReview;
using GalraNo.Contract.PatientProblems;
using GalraNo.iFX.Contract;

namespace GalraNo.Contract.Mobile.PatientProblems
{
    /// <summary>
    /// Contract for all functions related to Problems
    /// </summary>
    [ServiceContract(Namespace = "http://contracts.example")]
    public interface IPatientProblemsManager : IService
    {
        /// <summary>
        /// Search Problems on Snomed given search phrase neglecting Medication related terms from US extensions
        /// </summary>
        /// <param name="searchPhrase">Phrase to search string</param>
        /// <returns>All Problems those Display or SNOMED CT FSN matches search phrase</returns>
        [OperationContract]
        IEnumerable<Snomed> Search(string searchPhrase);

        /// <summary>
        /// Gets the patient problem summary along with confirmation messages.
        /// </summary>
        /// <returns>Summary of the patient problems</returns>
        [OperationContract]
        PatientProblemSummaryMobile GetSummary();

        /// <summary>
        /// Adds a record for PatientProblem
        /// </summary>
        /// <param name="concept"></param>
        [OperationContract]
        void Add(PatientProblemRecord concept);

        /// <summary>
        /// Updates a record
        /// </summary>
        /// <param name="concept"></param>
        [OperationContract]
        void Update(PatientProblemRecord concept);

        /// <summary>
        /// Deletes the record
        /// </summary>
        /// <param name="snomedId"></param>
        [OperationContract]
        void Delete(Guid snomedId);

        /// <summary>
        /// Resolves the Patient Problem with the reason provided
        /// </summary>
        /// <param name="snomedDataId"></param>
        /// <param name="reason"></param>
        [OperationContract]
        void Resolve(Guid snomedDataId, string reason);

        /// <summary>
        /// Returns status pairs keyed by string; callers look up statuses by key, so both key and
        /// value are strings.
        /// </summary>
        [OperationContract]
        Dictionary<string, string> GetSnomedStatuses();

        /// <summary>
        /// Adds or Removes the problem to TrackedProblems
        /// </summary>
        /// <param name="problemId">Problem Id to change</param>
        [OperationContract]
        void ManageTrackedProblems(Guid problemId);

        /// <summary>
        /// Returns the notes belonging to the given problem id.
        /// </summary>
        [OperationContract]
        IEnumerable<PatientProblemNote> GetNotes(Guid problemId);

        /// <summary>
        /// The int result is returned to the caller; the contract does not say whether it is a row
        /// count or an id.
        /// </summary>
        [OperationContract]
        int AddPatientProblemNote(PatientProblemNote note);

        [OperationContract]
        int UpdatePatientProblemNote(PatientProblemNote note);

        /// <summary>
        /// Takes the note's Guid rather than the note object, unlike add and update.
        /// </summary>
        [OperationContract]
        int DeletePatientProblemNote(Guid noteId);

        /// <summary>
        /// Replaces the coded concept of an existing problem, passing the new concept id, display
        /// text and fully specified name together with the problem id.
        /// </summary>
        [OperationContract]
        int ReCodePatientProblem(string conceptId, string description, string fullySpecifiedName, Guid problemId);

        /// <summary>
        /// Method to map snomed to icd10 codes
        /// </summary>
        /// <param name="conceptId">ConceptId to map</param>
        /// <param name="encounterDate">Encounter Date of the patient to check the conditional Icd10 Map</param>
        /// <returns>IEnumerable<ICDCode></returns>
        [OperationContract]
        IEnumerable<ICDCode> MapSnomedToICD(string conceptId, string encounterDate);

        /// <summary>
        /// Saves the diagnosis mapped through MapSnomedToICD and returns the drug interaction
        /// problems found for it.
        /// </summary>
        [OperationContract]
        IEnumerable<DrugInteractionProblem> SaveMappedSnomedToICD(PatientDiagnosis patientDiagnosis);

        /// <summary>
        /// Returns the confirmation messages of the last change and clears them, so each is shown once.
        /// </summary>
        [OperationContract]
        IEnumerable<ConfirmationMessage> GetConfirmationMessages();
    }
}

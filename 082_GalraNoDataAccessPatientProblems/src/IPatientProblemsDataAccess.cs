/*
 * Declares a WCF service contract for reading, creating, updating and deleting patient problems
 * and their notes, for searching SNOMED concepts, and for mapping a SNOMED concept to ICD codes.
 * Every method carries OperationContract, so each is exposed to service clients. The interface
 * holds no state and sets no order of calls. Methods that change data return an int whose meaning
 * the implementation defines.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using GalraNo.Contract.ClinicalChart;
using GalraNo.Contract.PatientProblems;

namespace GalraNo.DataAccess.PatientProblems
{
    /// <summary>
    /// The contract namespace is part of the WCF wire format, so changing it breaks clients built
    /// against the current value.
    /// </summary>
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface IPatientProblemsDataAccess
    {
        #region Read
        [OperationContract]
        IEnumerable<PatientProblemRecord> GetPatientProblems(Guid patientId, bool enterpriseChart);

        [OperationContract]
        IEnumerable<Snomed> SearchProblems(string searchText);

        #endregion
        #region Create
        [OperationContract]
        int AddPatientProblem(PatientProblemRecord patientProblem);
        #endregion

        #region Update
        [OperationContract]
        int UpdatePatientProblem(PatientProblemRecord patientProblem);
        #endregion
       
        #region Delete
        [OperationContract]
        int DeletePatientProblem(Guid problemId);
        #endregion

        #region Utilities

        [OperationContract]
        int ResolvePatientProblem(Guid problemId, int userId, string reason);

        [OperationContract]
        Dictionary<string, string> GetSnomedStatuses();

        [OperationContract]
        int ManageTrackedProblems(int userId, Guid problemId);

        #endregion

        #region Notes

        [OperationContract]
        IEnumerable<PatientProblemNote> GetNotes(Guid problemId);

        [OperationContract]
        int AddPatientProblemNote(PatientProblemNote note);

        [OperationContract]
        int UpdatePatientProblemNote(PatientProblemNote note);

        [OperationContract]
        int DeletePatientProblemNote(Guid noteId);

        #endregion

        #region Custom Snomed Reclass
        /// <summary>
        /// Identifies the problem by both problem id and patient id, and supplies the new concept
        /// id, description and fully specified name.
        /// </summary>
        [OperationContract]
        int ReCodePatientProblem(string conceptId, string description, string fullySpecifiedName, Guid problemId, Guid patientId);
        #endregion


        #region "Map Snomed to ICD"

        /// <summary>
        /// The encounter date is a string, so callers must match whatever format the implementation
        /// parses.
        /// </summary>
        [OperationContract]
        IEnumerable<ICDCode> MapSnomedToICD(string conceptId, string encounterDate);

        [OperationContract]
        int SaveMappedSnomedToICD(PatientDiagnosis patientDiagnosis, Guid smartTransactionId);

        #endregion
    }
}

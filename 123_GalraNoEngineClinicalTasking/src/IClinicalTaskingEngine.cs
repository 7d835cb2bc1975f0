using System;
using System.Collections.Generic;
using GalraNo.Contract.ClinicalTasking;
using System.ServiceModel;

namespace GalraNo.Engine.ClinicalTasking
{
    /// <summary>
    /// Interface for clinical tasking engine.
    /// </summary>
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface IClinicalTaskingEngine : GalraNo.iFX.Contract.IService
    {
        /// <summary>
        /// Add a task.
        /// </summary>
        /// <param name="task">Task to be added.</param>
        /// <returns>Updated task details.</returns>
        [OperationContract]
        ClinicalTask Add(ClinicalTask task);

        /// <summary>
        /// Update a task.
        /// </summary>
        /// <param name="task">Task to be updated.</param>
        [OperationContract]
        void Update(ToDoTask task);

        /// <summary>
        /// Update task details.
        /// </summary>
        /// <param name="task">Task to be updated.</param>
        [OperationContract]
        void UpdateTaskDetails(ClinicalTask task);

        /// <summary>
        /// Accept a task.
        /// </summary>
        /// <param name="taskId">Task Id to be accepted.</param>
        /// <param name="taskOwnerId">Current task owner Id.</param>
        [OperationContract]
        void Accept(Guid taskId, int taskOwnerId);

        /// <summary>
        /// Reject a task.
        /// </summary>
        /// <param name="taskId">Task Id to be rejected.</param>
        /// <param name="taskOwnerId">Current task owner Id.</param>
        [OperationContract]
        void Reject(Guid taskId, int taskOwnerId);

        /// <summary>
        /// Get details about a task.
        /// </summary>
        /// <param name="task">Partial task details used for reference.</param>
        /// <returns>Full Clinical task details.</returns>
        [OperationContract]
        ClinicalTask GetDetails(ToDoTask task);

        /// <summary>
        /// Get Task Tabs.
        /// </summary>
        /// <returns>Returns IEnumerable<TaskTab />.</returns>
        [OperationContract]
        IEnumerable<TaskTab> GetTabs();

        /// <summary>
        /// Get a tabs category Ids.
        /// </summary>
        /// <param name="allTabs">All task tabs.</param>
        /// <param name="selectedTab">Selected task tab id.</param>
        /// <returns>Guid of category Ids associated with a given tab.</returns>
        [OperationContract]
        IEnumerable<Guid> GetCategoriesByTab(IEnumerable<TaskTab> allTabs, Guid selectedTab);

        /// <summary>
        /// Checks a patient's privacy level against this user's privacy access and returns whether or not the patient is restricted.
        /// </summary>
        /// <param name="privacyLevel">The sensitivity code indicating whether or not the patient is restricted</param> 
        /// <param name="includeInd">String encoding a list of all privacy levels that can see sensitive records</param>
        /// <param name="excludeInd">String encoding a list of all privacy levels that cannot see sensitive records</param>
        /// <returns>True if the patient's information cannot be accessed.</returns>
        [OperationContract]
        bool IsPatientRestricted(int privacyLevel, string includeInd, string excludeInd);

        /// <summary>
        /// Gets user search results.
        /// </summary>
        /// <param name="byPractice">Flag for searching by practice.</param>
        /// <param name="search">Search string.</param>
        /// <returns>Enumerable of simple user.</returns>
        [OperationContract]
        IEnumerable<SimpleUser> SearchUsers(bool byPractice, string search);

        /// <summary>
        /// Reviews clinical task re-assigns the assigned owner to given.
        /// provider.
        /// </summary>
        /// <param name="taskDetail">Task object with a new owner id.</param>
        [OperationContract]
        void ReAssignTaskDetail(ClinicalTask taskDetail);
    }
}

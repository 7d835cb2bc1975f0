/*
 * Declares the WCF service contract for clinical tasking. It covers settings and lookup lists,
 * filtered task queries, create, read and update, delete, destroy and restore, accept and reject,
 * and reassignment and completion. It also covers response lookups, user search, per-person
 * attachment summaries, delegate lists and updates to the stored display options. Tasks are
 * identified by Guid, and users and groups by int. Operations that return void are still
 * request-reply, since none sets IsOneWay, so callers wait for completion and receive any fault.
 */
using System;
using ServiceModel = System.ServiceModel;
using System.Collections.Generic;

namespace GalraNo.Contract.ClinicalTasking
{
    [ServiceModel::ServiceContract(Namespace="http://www.galrano.example")]
    public interface IClinicalTaskingManager : GalraNo.iFX.Contract.IService
    {
        [ServiceModel::OperationContract()]
        ClinicalTaskingSettings GetSettings();

        // main
        [ServiceModel::OperationContract()]
        IEnumerable<ClinicalTask> GetAllTasks(bool showCompleted, bool showDeleted, bool showAssignedToOthers);
        [ServiceModel::OperationContract()]
        IEnumerable<ClinicalTask> GetTasks(DateTime startDate, DateTime endDate, bool showCompleted, bool showDeleted, bool showAssignedToOthers);
        [ServiceModel::OperationContract()]
        IEnumerable<ClinicalTask> GetAllTasksByTab(bool showCompleted, bool showDeleted, bool showAssignedToOthers, Guid selectedTab);
        [ServiceModel::OperationContract()]
        IEnumerable<ClinicalTask> GetTasksByTab(DateTime startDate, DateTime endDate, bool showCompleted, bool showDeleted, bool showAssignedToOthers, Guid selectedTab);

        // task CRUD
        [ServiceModel::OperationContract()]
        ClinicalTask Add(ClinicalTask task);
        [ServiceModel::OperationContract()]
        ClinicalTask Get(Guid taskId);
        [ServiceModel::OperationContract()]
        void Update(ClinicalTask task);

        // delete/destroy/restore
        [ServiceModel::OperationContract()]
        void Delete(Guid taskId);
        [ServiceModel::OperationContract()]
        void Destroy(Guid taskId);
        [ServiceModel::OperationContract()]
        void Restore(Guid taskId);

        // tokens
        [ServiceModel::OperationContract()]
        void Accept(Guid taskId);
        [ServiceModel::OperationContract()]
        void Reject(Guid taskId);

        // admin
        [ServiceModel::OperationContract()]
        void Reassign(Guid taskId, IEnumerable<int> assignedUsers, IEnumerable<int> assignedGroups);
        /// <summary>
        /// The bool lets the same operation both set and clear completion.
        /// </summary>
        [ServiceModel::OperationContract()]
        void Complete(Guid taskId, bool complete);

        // details
        [ServiceModel::OperationContract()]
        ClinicalTask GetDetails(Guid taskId);

        // lists
        [ServiceModel::OperationContract()]
        IEnumerable<TaskPriority> GetPriorities();
        [ServiceModel::OperationContract()]
        IEnumerable<PatientItemType> GetAttachmentTypes();
        [ServiceModel::OperationContract()]
        IEnumerable<TaskCategory> GetCategories();
        [ServiceModel::OperationContract()]
        IEnumerable<TaskWorkgroup> GetWorkgroups();
        [ServiceModel::OperationContract()]
        IEnumerable<TaskFavorite> GetFavorites();

        //Responses
        [ServiceModel::OperationContract()]
        IEnumerable<UserResponse> GetUserResponses(Guid taskId);
        [ServiceModel::OperationContract()]
        IEnumerable<GroupResponse> GetGroupResponses(Guid taskId);

        // search
        [ServiceModel::OperationContract()]
        IEnumerable<SimpleUser> SearchUsers(string search);

        // documents
        [ServiceModel::OperationContract()]
        TaskDocumentSummary GetDocumentSummary(Guid personId);

        // images
        [ServiceModel::OperationContract()]
        TaskImageSummary GetImageSummary(Guid personId);

        // ICSImage
        [ServiceModel::OperationContract()]
        TaskICSSummary GetICSSummary(Guid personId);

        // delegates
        [ServiceModel::OperationContract()]
        IEnumerable<UserDelegateAuthorizer> GetTaskDelegateAuthorizers();

        // miscellaneous
        [ServiceModel::OperationContract()]
        void UpdateShowCompleted(bool showCompleted);
        [ServiceModel::OperationContract()]
        void UpdateShowDeleted(bool showDeleted);
        [ServiceModel::OperationContract()]
        void UpdateShowAssignedToOthers(bool showAssignedToOthers);
        /// <summary>
        /// Sets both refresh options in one call, matching RefreshOnOpen and RefreshTimeout in the
        /// settings reply.
        /// </summary>
        [ServiceModel::OperationContract()]
        void UpdateRefreshDisplay(bool refreshOnOpen, int refreshTimeout);
    }
}

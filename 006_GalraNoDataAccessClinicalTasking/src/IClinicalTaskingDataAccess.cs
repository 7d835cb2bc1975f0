/*
 * Declares the WCF service contract for clinical task data. It covers listing, fetching, adding
 * and updating tasks; setting their deleted, accepted, completed, rejected and read flags; and
 * reading or changing recipients, categories, favorites, tabs, workgroups and user or group
 * responses.
 */
namespace GalraNo.DataAccess.ClinicalTasking
{
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using GalraNo.Contract.ClinicalTasking;
    using iFX.Contract;

    /// <summary>
    /// Uses the same namespace URI as IDelegateDataAccess, so both contracts' messages share one
    /// XML namespace.
    /// </summary>
    [ServiceContract(Namespace = "http://tasking.example")]
    public interface IClinicalTaskingDataAccess : IService
    {
        /// <summary>
        /// WCF needs a distinct name for each operation, so the overload below is exposed as
        /// GetOpenTasks while this one keeps the name GetTasks.
        /// </summary>
        [OperationContract]
        IEnumerable<ToDoTask> GetTasks(DateTime? startDate, DateTime? endDate, bool showCompleted, bool showDeleted, bool showAssignedToOthers, IEnumerable<Guid> categories, int limitTasks);

        /// <summary>The user's tasks with no date or category limit (the tablet dashboard's call).</summary>
        [OperationContract(Name = "GetOpenTasks")]
        IEnumerable<ToDoTask> GetTasks(bool isCompleted, bool isDismissed, bool isForMeOrUnassigned);

        [OperationContract]
        void Add(ClinicalTask task);

        [OperationContract]
        ToDoTask Get(Guid taskId);

        [OperationContract]
        void Update(ToDoTask task);

        /// <summary>
        /// User IDs and group IDs are passed as separate int lists; Reassign below takes the same
        /// pair.
        /// </summary>
        [OperationContract]
        void UpdateRecipients(Guid taskId, IEnumerable<int> assignedUsers, IEnumerable<int> assignedGroups);

        [OperationContract]
        void SetDeletedFlag(Guid taskId, bool deleteTask);

        [OperationContract]
        void Destroy(Guid taskId);

        [OperationContract]
        void Reassign(Guid taskId, IEnumerable<int> assignedUsers, IEnumerable<int> assignedGroups);

        /// <summary>
        /// Takes the task owner's ID along with the task ID, as UpdateGroupResponses does.
        /// </summary>
        [OperationContract]
        void SetAcceptedFlag(Guid taskId, int taskOwnerId, bool acceptTask);

        [OperationContract]
        void SetCompletedFlag(Guid taskId, bool completeTask);

        [OperationContract]
        void SetAllRejectedFlag(Guid taskId);

        [OperationContract]
        void SetReadFlag(Guid taskId);

        [OperationContract]
        IEnumerable<TaskFavorite> GetFavorites(IEnumerable<TaskWorkgroup> groups);
        
        [OperationContract]
        IEnumerable<TaskCategory> GetCategoriesMaster();

        [OperationContract]
        IEnumerable<Guid> GetCategoriesByTask(Guid taskId);

        [OperationContract]
        void UpdateCategories(Guid taskId, List<Guid> categories);

        [OperationContract]
        IEnumerable<TaskTab> GetTabs();
        
        [OperationContract]
        IEnumerable<TaskWorkgroup> GetWorkgroups();

        [OperationContract]
        IEnumerable<UserResponse> GetUserResponses(Guid taskId);

        [OperationContract]
        IEnumerable<GroupResponse> GetGroupResponses(Guid taskId);

        [OperationContract]
        void UpdateGroupResponses(Guid taskId, IEnumerable<GroupResponse> groupResponses, int taskOwnerId);
    }
}

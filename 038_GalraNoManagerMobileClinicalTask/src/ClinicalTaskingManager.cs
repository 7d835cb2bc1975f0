using GalraNo.Contract.ClinicalTasking;
using GalraNo.Contract.Mobile.ClinicalTasking;
using GalraNo.DataAccess.ClinicalTasking;
using GalraNo.Engine.ClinicalTasking;
using GalraNo.iFX.Cache;
using GalraNo.iFX.PermissionSets;
using RenvoVo.Server;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using ClinicalTaskingSettings = GalraNo.Contract.Mobile.ClinicalTasking.ClinicalTaskingSettings;
using IClinicalTaskingManager = GalraNo.Contract.Mobile.ClinicalTasking.IClinicalTaskingManager;

namespace GalraNo.Manager.Mobile.ClinicalTasking
{
    [IntranetServiceBehavior]
    public class ClinicalTaskingManager : ServiceBase, IClinicalTaskingManager
    {
        [OperationBehavior(TransactionScopeRequired = false)]
        public override void Dispose()
        {
            // The Disposed check keeps a second Dispose call from reaching the base class again.
            if (!Disposed)
            {
                base.Dispose();
            }
        }

        /// <summary>
        /// Gets the Clinical Tasking settings for this user
        /// </summary>
        /// <returns>The settings for the user</returns>
        public ClinicalTaskingSettings GetSettings()
        {
            // Data access is used first for the static and stored settings, then the engine for
            // tabs; the two services are never open together.
            var result = new ClinicalTaskingSettings();

            using (var dataAccess = CreateService<IClinicalTaskingDataAccess>())
            {
                // Populate the list of possible priorities
                result.Priorities = new List<TaskPriority>
                {
                    TaskPriority.Critical,
                    TaskPriority.Standard,
                    TaskPriority.High
                };

                // Get the list of workgroups
                result.Workgroups = dataAccess.GetWorkgroups();

                // Get the list of favorites
                result.Favorites = dataAccess.GetFavorites(result.Workgroups);

                // Figure out if we're including completed tasks by default
                result.ShowCompleted = PreferenceHelper.GetUserPreference(true, "Show Completed Tasks", Session.User.UserId);

                // The well-known id of the All Tasks tab
                result.AllTasksTabId = ClinicalTaskingEngine.AllTasksTabId;

                // Whether controls related to attachments are viewable
                result.ViewAttachmentsAllowed = Session.User.HasPermission(PermissionType.Application,
                    PermissionTokenType.ClinicalTasking, PermPos.ViewAttachedItemContent);
            }

            using (var engine = CreateService<IClinicalTaskingEngine>())
            {
                // Get the list of user-customizable tabs
                result.Tabs = engine.GetTabs();
            }

            // Return the settings
            return result;
        }

        /// <summary>
        /// Gets all tasks for the user
        /// </summary>
        /// <param name="startDate">The start date of the tasks</param>
        /// <param name="endDate">The end date of the tasks</param>
        /// <param name="showCompleted">User preference for including completed tasks</param>
        /// <returns>All tasks for the user</returns>
        public IEnumerable<ToDoTask> GetAllTasks(DateTime startDate, DateTime endDate, bool showCompleted)
        {
            // Passing null tabs and Guid.Empty asks the engine for the categories of the All Tasks
            // view, and 0 means no limit on the number of tasks.
            return GetTasks(startDate, endDate, showCompleted, null, Guid.Empty, 0);
        }

        /// <summary>
        /// Gets the tasks by tab for the user
        /// </summary>
        /// <param name="startDate">The start date of the tasks</param>
        /// <param name="endDate">The end date of the tasks</param>
        /// <param name="showCompleted">User preference for including completed tasks</param>
        /// <param name="selectedTab">The tab that is currently selected</param>
        /// <returns>Tasks for the user by the specific tab</returns>
        public IEnumerable<ToDoTask> GetTasksByTab(DateTime startDate, DateTime endDate, bool showCompleted, Guid selectedTab)
        {
            using (var engine = CreateService<IClinicalTaskingEngine>())
            {
                var allTabs = engine.GetTabs();
                // The full tab list is passed along with the selected id so the engine can resolve
                // which categories that tab covers.
                return GetTasks(startDate, endDate, showCompleted, allTabs, selectedTab, 0);
            }
        }

        /// <summary>
        /// Gets the Top N (determined by system or preference setting) non-completed 
        /// tasks for the logged in user (By All Tab) for the current day
        /// </summary>
        /// <param name="startDate">Start date</param>
        /// <param name="endDate">End date</param>
        /// <param name="limitTasks">Limit number of tasks to return</param>
        /// <returns>Top limitTasks for All tab</returns>
        public IEnumerable<ToDoTask> GetLimitedTasksByTab(DateTime startDate, DateTime endDate, int limitTasks)
        {
            using (var engine = CreateService<IClinicalTaskingEngine>())
            {
                var allTabs = engine.GetTabs().ToList();
                // The first tab returned by the engine is treated as the All tab; First() throws
                // if the engine returns no tabs.
                var selectedTab = allTabs.First().UniqueId;

                // Completed tasks are always left out here, whatever the user's "Show Completed
                // Tasks" preference says.
                return GetTasks(startDate, endDate, false, allTabs, selectedTab, limitTasks);
            }
        }

        /// <summary>
        /// Adds a new task
        /// </summary>
        /// <param name="task">The new task</param>
        /// <returns>The new task</returns>
        public ClinicalTask Add(ClinicalTask task)
        {
            using (var engine = CreateService<IClinicalTaskingEngine>())
            {
                // If there are no assigned groups and no assigned users, then assign it to myself
                if (task.AssignedGroups.Count == 0 &&
                    task.AssignedUsers.Count == 0)
                {
                    // Only UserId is filled in on this user.
                    task.AssignedUsers.Add(new SimpleUser { UserId = Session.User.UserId });
                }

                return engine.Add(task);
            }
        }

        /// <summary>
        /// Updates an existing task
        /// </summary>
        /// <param name="task">The task</param>
        /// <remarks>Currently this method doesn't allow the updating of the assigned groups/users</remarks>
        public void Update(ClinicalTask task)
        {
            using (var engine = CreateService<IClinicalTaskingEngine>())
            {
                engine.Update(task);
            }
        }

        /// <summary>
        /// Accepts an assignment to a task
        /// </summary>
        /// <param name="taskId">The unique id of the task</param>
        public void Accept(Guid taskId)
        {
            using (var engine = CreateService<IClinicalTaskingEngine>())
            {
                // The acting user always comes from the session, never from the caller.
                int userId = Session.User.UserId;
                engine.Accept(taskId, userId);
            }
        }

        /// <summary>
        /// Rejects an assignment to a task
        /// </summary>
        /// <param name="taskId">The unique id of the task</param>
        public void Reject(Guid taskId)
        {
            using (var engine = CreateService<IClinicalTaskingEngine>())
            {
                int userId = Session.User.UserId;
                engine.Reject(taskId, userId);
            }
        }

        /// <summary>
        /// Sets the completed flag for a task
        /// </summary>
        /// <param name="taskId">The unique id of the task</param>
        public void Complete(Guid taskId)
        {
            using (var dataAccess = CreateService<IClinicalTaskingDataAccess>())
            {
                // This goes straight to data access and sets the completed flag without passing
                // through the engine.
                dataAccess.SetCompletedFlag(taskId, true);
            }
        }

        /// <summary>
        /// Gets the details of a task
        /// </summary>
        /// <param name="taskId">The unique id of the task</param>
        /// <returns>The details of a task</returns>
        public ClinicalTask GetDetails(Guid taskId)
        {
            ToDoTask task;
            using (var dataAccess = CreateService<IClinicalTaskingDataAccess>())
            {
                // The task is loaded and its data access service disposed before the engine is
                // created, so only one of the two services is open at a time.
                task = dataAccess.Get(taskId);
            }

            using (var engine = CreateService<IClinicalTaskingEngine>())
            {
                return engine.GetDetails(task);
            }
        }

        /// <summary>
        /// Finds all the users matching a search criteria
        /// </summary>
        /// <param name="search">The search criteria</param>
        /// <returns>A list of users that match the search</returns>
        public IEnumerable<SimpleUser> SearchUsers(string search)
        {
            // This universal preference is off by default, so the search covers all users unless
            // it is turned on.
            bool providersOnly = PreferenceHelper.GetUniversalPreference(false, UniversalPreferenceKey.ClinicalTaskingSearchProvidersOnly);
            using (var engine = CreateService<IClinicalTaskingEngine>())
            {
                return engine.SearchUsers(providersOnly, search);
            }
        }

        public void ReAssignTaskDetail(ClinicalTask taskDetail)
        {
            using (var engine = CreateService<IClinicalTaskingEngine>())
            {
                engine.ReAssignTaskDetail(taskDetail);
            }
        }

        #region Helpers
        /// <summary>
        /// Gets the tasks for the user. Everything calls this method.
        /// </summary>
        /// <param name="startDate">The start date of the tasks</param>
        /// <param name="endDate">The end date of the tasks</param>
        /// <param name="showCompleted">User preference for including completed tasks</param>
        /// <param name="allTabs">All the tabs for this user (optional, if this is 'All Tasks')</param>
        /// <param name="selectedTab">The tab that is currently selected (optional, if this is 'All Tasks')</param>
        /// <param name="limitTasks">Limit number of tasks to return. Default is 0 (no limit). </param>
        /// <returns>All the tasks for the user</returns>
        private IEnumerable<ToDoTask> GetTasks(DateTime startDate, DateTime endDate, bool showCompleted,
            IEnumerable<TaskTab> allTabs, Guid selectedTab, int limitTasks)
        {
            using (var engine = CreateService<IClinicalTaskingEngine>())
            {
                // Categories are resolved before the data access service is opened; they filter
                // the task query that follows.
                var categories = engine.GetCategoriesByTab(allTabs, selectedTab);
                using (var dataAccess = CreateService<IClinicalTaskingDataAccess>())
                {
                    // User preference for including Deleted tasks
                    var deleted = PreferenceHelper.GetUserPreference(false, "Show Deleted Tasks", Session.User.UserId);

                    // User preference for including tasks that are assigned to someone else
                    var assignedToOthers = PreferenceHelper.GetUserPreference(true, "Show Tasks Assigned To Others", Session.User.UserId);

                    // Get the tasks
                    var tasks = dataAccess.GetTasks(startDate,
                        endDate, showCompleted, deleted, assignedToOthers, categories, limitTasks).ToList();

                    // Let the client know whether the current user can view each respective patient and is part of a different practice
                    foreach (var task in tasks)
                    {
                        // A task counts as attached to a patient only when AttachedPersonId is set
                        // and is not Guid.Empty; both null and the empty Guid mean no patient.
                        bool attachedPersonIsPatient = task.AttachedPersonId.HasValue && task.AttachedPersonId != Guid.Empty;
                        
                        // For tasks with no attached patient, "Y" is passed in place of the task's
                        // own IncludeInd, so only the privacy level and exclude indicator from the
                        // task reach the restriction check.
                        task.IsRestricted = engine.IsPatientRestricted(
                            task.PrivacyLevel, 
                            attachedPersonIsPatient ? task.IncludeInd : "Y",
                            task.ExcludeInd);

                        // This compares against the session user's practice, so a task whose
                        // PracticeId differs is flagged even when the user can still see it.
                        task.IsFromDiffPractice = task.PracticeId != Session.User.PracticeId;
                    }

                    // Return the tasks
                    return tasks;
                }
            }
        }
        #endregion
    }
}

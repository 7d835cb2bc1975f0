/*
 * Validates, stamps and stores clinical tasks through a data-access service that each method
 * creates with CreateService and disposes itself. It also builds per-user views of those tasks.
 * Add and ReAssignTaskDetail follow the same path: check assigned users against the cached user
 * list, check assigned groups against the workgroups from the data layer, then copy names from
 * those lists onto the assignees before saving. Accept and Reject record one user's response. They
 * then read the task's user and group responses to decide whether group responses or a task-wide
 * rejection must also be written. GetDetails turns a stored task into a ClinicalTask whose flags
 * say which actions the session user may take, while the tab and restriction helpers read cached
 * lists and the session's enterprise, practice and user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using GalraNo.Contract.ClinicalTasking;
using GalraNo.DataAccess.ClinicalTasking;
using GalraNo.DataAccess.UserPreferences;
using GalraNo.iFX.Cache;
using GalraNo.iFX.Core;
using RenvoVo.Server;

namespace GalraNo.Engine.ClinicalTasking
{
    [InProcServiceBehaviorAttribute]
    [IxlaTra]
    public class ClinicalTaskingEngine: InProcServiceBase, IClinicalTaskingEngine
    {
		/// <summary>
		/// Message database ID representing all messages
		/// </summary>
        public static Guid AllTasksTabId = new Guid("11111111-1111-1111-1111-111111111111");

        /// <summary>
        /// Folder name for all messages
        /// </summary>
        public static string AllTasksTabName = Resources.AllTasksTabName;

	    /// <summary>
	    /// Length limits enforced by ValidateTodoTask. A null or empty value skips the check, so
	    /// only non-empty text over the limit is refused; a 31-character subject throws, while a
	    /// 30-character one passes.
	    /// </summary>
	    public const int TaskSubjectMaxLength = 30;
	    public const int TaskDescriptionMaxLength = 1000;
	    public const int TaskPatientItemDescriptionMaxLength = 40;


        #region IDisposable Members

        /// <summary>
        /// Holds nothing to release, since every method opens and disposes its own data-access
        /// service in a using block.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion

		/// <summary>
		/// Add a new task and return with database id
		/// </summary>
		/// <param name="task"></param>
		/// <returns></returns>
		[OperationBehavior(TransactionScopeRequired = false)]
	    public ClinicalTask Add(ClinicalTask task)
		{
			// Validation runs first, so an invalid task throws before any field is overwritten or
			// anything is stored. ValidateAssignedGroups also returns the workgroup list, which is
			// reused below to fill in group details without a second query.
			ValidateTodoTask(task, true);
			ValidateAssignedUsers(task.AssignedUsers, true);
			var workgroups = ValidateAssignedGroups(task.AssignedGroups, true);

            // Server-side values replace whatever the caller sent: a fresh ID, the session's
            // enterprise, practice and user, and a not-completed, not-deleted state. The creator's
            // own copy starts as read and not rejected.
            task.UniqueId = Guid.NewGuid();
            task.EnterpriseId = this.Session.EnterpriseId;
            task.PracticeId = this.Session.PracticeId;
            task.UserId = Session.UserId;
            task.CreatedBy = Session.UserId;
            task.ModifiedBy = Session.UserId;
            task.IsCompleted = false;
            task.IsDeleted = false;

            task.IsRead = true;
            task.IsRejected = false;

            // Set creator attributes from user list
            var creator = ListCache.Lists.Users.SingleOrDefault(u => u.UserId == task.UserId);
            // If the session user is missing from the cached list, Creator keeps whatever value
            // the caller sent.
            if (creator != null)
            {
                task.Creator = new SimpleUser
                {
                    UserId = task.UserId,
                    LastName = creator.LastName,
                    FirstName = creator.FirstName,
                    MiddleInitial = creator.MiddleInitial
                };
            }
		    
            // Set the status
            var now = DateTime.Now;
	        task.CreateTimestamp = now;
	        task.ModifyTimestamp = now;
	        var usersAssigned = (task.AssignedUsers != null) && (task.AssignedUsers.Count() > 0);
            var groupsAssigned = (task.AssignedGroups != null) && (task.AssignedGroups.Count() > 0);
            if (usersAssigned || groupsAssigned)
            {
                task.Status = TaskStatus.Assigned;
            }
            else
            {
                task.Status = TaskStatus.ToDo;
            }

            // Set names from database on assigned users and groups in case they cannot be serialized over WCF.
            if (usersAssigned)
                task.AssignedUsers.ForEach(u =>
                {
                    // SingleOrDefault throws if the cache holds two users with the same ID.
                    // ValidateAssignedUsers has already ensured each ID exists, so names are
                    // normally filled for every assignee.
                    var usr = ListCache.Lists.Users.SingleOrDefault(x => x.UserId == u.UserId);
                    if (usr != null)
                    {
                        u.LastName = usr.LastName;
                        u.FirstName = usr.FirstName;
                        u.MiddleInitial = usr.MiddleInitial;
                    }                    
                });

			if (groupsAssigned)
                task.AssignedGroups.ForEach(g =>
                {
                    // workgroups is the full list returned by ValidateAssignedGroups, not just the
                    // assigned groups, so after validation every assigned group ID finds exactly
                    // one entry when IDs are unique.
                    var wg = workgroups.SingleOrDefault(grp => grp.GroupId == g.GroupId);
                    if (wg != null)
                    {
                        g.Name = wg.Name;
                        g.Description = wg.Description;
						g.Users = wg.Users.CopyMany().ToList();
                    }
                });

            // The task is stored only after every field is set, and the same object is returned,
            // now carrying its new UniqueId, timestamps and status.
            using (var engine = CreateService<IClinicalTaskingDataAccess>())
            {
                engine.Add(task);
			}

			return task;
		}



        /// <summary>
        /// Update a ToDoTask
        /// </summary>
        /// <param name="task"></param>
        [OperationBehavior(TransactionScopeRequired = false)]
        public void Update(ToDoTask task)
        {
			ValidateTodoTask(task, false);
		
            // This check comes after ValidateTodoTask, so a null task throws
            // NullReferenceException before UniqueId is read.
            if (task.UniqueId == Guid.Empty)
                throw new ArgumentException(string.Format(Resources.InvalidTaskId, task.UniqueId));

            using (var engine = CreateService<IClinicalTaskingDataAccess>())
            {
                engine.Update(task);
            }
        }

		/// <summary>
		/// Update a ClinicalTask, including assignment and category details
		/// </summary>
		/// <param name="task"></param>
        [OperationBehavior(TransactionScopeRequired = false)]
        public void UpdateTaskDetails(ClinicalTask task)
        {
            ValidateTodoTask(task, false);

            if (task.UniqueId == Guid.Empty)
                throw new ArgumentException(string.Format(Resources.InvalidTaskId, task.UniqueId));

            var errorMsg = Resources.UpdatingTaskError;
            // Unlike Add, which takes these from the session, an update requires the caller to
            // supply enterprise and practice IDs.
            if (string.IsNullOrEmpty(task.EnterpriseId))
                throw new ArgumentException(Resources.EnterpriseIdRequired + errorMsg);
            if (string.IsNullOrEmpty(task.PracticeId))
                throw new ArgumentException(Resources.PracticeIdRequired + errorMsg);

            using (var engine = CreateService<IClinicalTaskingDataAccess>())
            {
                var t = task.MapUp<ClinicalTask, ToDoTask>();

                engine.Update(t);
                engine.UpdateCategories(task.UniqueId, task.Categories);

				// A null assignment list becomes an empty ID list, so recipients are still
				// updated. For example, null users with groups 3 and 5 sends no user IDs and group
				// IDs 3 and 5.
				var userIds = task.AssignedUsers == null ? new List<int>() : task.AssignedUsers.Select(u => u.UserId);
				var groupIds = task.AssignedGroups == null ? new List<int>() : task.AssignedGroups.Select(g => g.GroupId);
				engine.UpdateRecipients(task.UniqueId, userIds, groupIds);
            }
        }
        
		/// <summary>
        /// Accept responsibility for a task. Fails if task has already been accepted by another user.
        /// </summary>
        /// <param name="taskId"></param>
        /// <param name="taskOwnerId"></param>
        [OperationBehavior(TransactionScopeRequired = false)]
        public void Accept(Guid taskId, int taskOwnerId)
        {
            using (var engine = CreateService<IClinicalTaskingDataAccess>())
            {
				// A missing task, or one whose ID is empty, is reported as an invalid ID before
				// anything is written.
				var task = engine.Get(taskId);
			    if ((task == null) || (task.UniqueId == Guid.Empty))
			        throw new ArgumentException(string.Format(Resources.InvalidTaskId, taskId));

                // Group responses and workgroups are read before SetAcceptedFlag, so the group
                // step at the end works from the responses as they stood before this acceptance.
                var groupResponses = engine.GetGroupResponses(taskId).ToList();
                var workgroups = engine.GetWorkgroups();

				// If the task already has a different owner, make sure that owner has not accepted it
				if (task.OwnerId != null && task.OwnerId != taskOwnerId)
				{
					// First check the owner's individual response
					var userResponses = engine.GetUserResponses(taskId).ToList();
					// Only a Yes from the current owner blocks another user. Yes answers from
					// other users, or an owner who has not answered, let acceptance continue. For
					// example, with owner 7 holding a Yes, user 9 accepting gets an exception
					// naming owner 7 and the date of that response.
					var acceptedUserResponse = userResponses.Where(u => u.Response == TaskResponse.Yes && u.UserId == task.OwnerId)
						.FirstOrDefault();

					if (acceptedUserResponse != null)
					{
						// name is null when the owner is not in the cached list, and string.Format
						// then inserts empty text.
						var name = ListCache.Lists.Users.Where(u => u.UserId == acceptedUserResponse.UserId).Select(u => u.LastName + ", " + u.FirstName).FirstOrDefault();
						throw new ApplicationException(string.Format(Resources.TaskAlreadyAccepted, name, acceptedUserResponse.Date));
					}

					// Then check whether the owner accepted it within an accepted group
					var acceptedGroup = groupResponses.Where(g => g.Response == TaskResponse.Yes);
					// Searches for the owner's Yes inside any group whose own response is Yes.
					// SingleOrDefault throws InvalidOperationException if the owner said Yes in
					// two such groups.
					var acceptedGroupResponse = acceptedGroup.Select(g => new
						{
							g,
							ur = g.UserResponses.Where(u =>
								u.Response == TaskResponse.Yes &&
								u.UserId == task.OwnerId).FirstOrDefault()
						})
						.Where(g => g.ur != null)
						.Select(g => g.ur)
						.SingleOrDefault();

					if (acceptedGroupResponse != null)
					{
						var name = ListCache.Lists.Users.Where(u => u.UserId == acceptedGroupResponse.UserId).Select(u => u.LastName + ", " + u.FirstName).FirstOrDefault();
						throw new ApplicationException(string.Format(Resources.TaskAlreadyAccepted, name, acceptedGroupResponse.Date));
					}
				}
                
				// Record the response
				engine.SetAcceptedFlag(taskId, taskOwnerId, true);

                // If it was assigned to any groups, check for a Group response
                var acceptedGroups = (
                    from g in groupResponses
                    where g.Response == TaskResponse.None
                    join w in workgroups on g.GroupId equals w.GroupId into temp
                    from t in temp.DefaultIfEmpty()
                    select new {g, t}).Where(g => g.t != null && g.t.Users.Any(u => u.UserId == taskOwnerId))
                                        .Select(g => g.g).ToList();
				// acceptedGroups holds the group responses still at None whose workgroup contains
				// the accepting user. The left join with DefaultIfEmpty plus the null check drops
				// groups missing from the workgroup list. For example, if user 9 is in groups 3
				// and 5, group 3 is still pending and group 5 has already answered, only group 3
				// is passed on.
				if (acceptedGroups.Count() != 0)
				{
					// Receives the accepting user's ID along with the matching group responses.
					engine.UpdateGroupResponses(taskId, acceptedGroups, taskOwnerId);
				}
            }
        }

		/// <summary>
        /// Reject responsiblity for a task. Only changes task status and group/user responses when
        /// the user is responding individually or the last user of his assigned group rejects the task.
        /// </summary>
        /// <param name="taskId"></param>
        /// <param name="taskOwnerId"></param>
        [OperationBehavior(TransactionScopeRequired = false)]
        public void Reject(Guid taskId, int taskOwnerId)
        {
            using (var engine = CreateService<IClinicalTaskingDataAccess>())
            {
                // Same existence check as Accept, done before the response is recorded.
                var task = engine.Get(taskId);
                if (task == null || task.UniqueId == Guid.Empty)
                    throw new ArgumentException(string.Format(Resources.InvalidTaskId, taskId));

                // Record the response
                engine.SetAcceptedFlag(taskId, taskOwnerId, false);
                
                // If the rejecting user is individually assigned, if there's no other individual responsiblity left, 
                // reject the task. If it is a group assignment and it is the 
                // last user to reject it, reject the task. 
                if (task.IsAssigned)
                {
                    // The rejection is always recorded. A task-wide rejection follows only when
                    // nobody who could still answer remains, and unassigned tasks stop after
                    // recording the flag.
                    var userResponses = engine.GetUserResponses(taskId);
                    // True when some individual user response is still None with no date, meaning
                    // someone has not answered yet. In that case the task stays open and the
                    // method returns.
                    var yesIndividualResponsesExist =
                        userResponses.Where(
                            u => u.Response == TaskResponse.None && (u.Date.HasValue == false)).Count() > 0;
                    if (yesIndividualResponsesExist) 
                        return;

                    var groupResponses = engine.GetGroupResponses(taskId).ToList();
                    // Once every individual user has answered and no groups are assigned, the task
                    // as a whole is marked rejected.
                    if (groupResponses.Count() == 0)
                    {
                        engine.SetAllRejectedFlag(taskId);
                        return;
                    }

                    // The count of responses that are rejections is calculated by 
                    // summing the number of users in each group that have not responded
                    // then subtracting out the creator if present because it is the original owner and they 
                    // did not respond.
                    var groupResponsesRemaining = groupResponses.Select(g =>
                        g.UserResponses.Where(
                            u =>
                                (u.Response == TaskResponse.None && (u.Date.HasValue == false) &&
                                 (u.UserId != task.CreatedBy))).Count()).Sum();

                    // Counts group members still at None with no date, leaving out the creator.
                    // For example, group A has members 4 and 6, with 6 as creator, and group B's
                    // member 8 has answered: member 4 pending gives 1, so nothing changes; once 4
                    // answers the sum is 0 and the task is marked rejected.
                    if (groupResponsesRemaining == 0)
                    {
                        engine.SetAllRejectedFlag(taskId);
                    }
                }
            }
        }
        
        /// <summary>
        /// Get the details of a task
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public ClinicalTask GetDetails(ToDoTask task)
        {
            // A null task is reported as a NullReferenceException carrying the GetDetails error
            // text.
            if (task == null)
                throw new NullReferenceException(Resources.TaskIsNull + Resources.GetDetailsError);

            var result = task.MapDown<ToDoTask, ClinicalTask>();

            // Set creator attributes from user list
            var creator = ListCache.Lists.Users.SingleOrDefault(u => u.UserId == task.UserId);
            if (creator != null)
            {
                result.Creator = new SimpleUser
                {
                    UserId = task.UserId,
                    LastName = creator.LastName,
                    FirstName = creator.FirstName,
                    MiddleInitial = creator.MiddleInitial
                };
            }

            using (var engine = CreateService<IClinicalTaskingDataAccess>())
			{
				// Set as read I if I haven't read it before
				if (!task.IsRead)
				{
					// The read flag is written to the store only when the incoming task is still
					// unread. task.IsRead is then set on the input object.
					engine.SetReadFlag(task.UniqueId);
					task.IsRead = true;
				}

                // Determine who owns it
				result.IsCreator = task.UserId == Session.UserId;
				// IsAssignedTo is true only for an assigned task that the session user created and
				// that someone else owns. IsAssignedBy is its opposite among assigned tasks. For
				// example, with creator 2 as the session user and owner 7, IsAssignedTo is true
				// and IsAssignedBy is false.
				result.IsAssignedTo = task.IsAssigned && result.IsCreator && task.OwnerId != Session.UserId;
				result.IsAssignedBy = task.IsAssigned && !result.IsAssignedTo;

				var userResponses = engine.GetUserResponses(task.UniqueId).ToList();
				var groupResponses = engine.GetGroupResponses(task.UniqueId).ToList();
				result.UserResponses = userResponses;
				result.GroupResponses = groupResponses;

                // Set which functions can be performed with it
                var taskCompletedOrRejected = task.Status == TaskStatus.Accepted ||
                                              task.Status == TaskStatus.Rejected ||
                                              task.Status == TaskStatus.Completed;
                // These two values check whether the session user answered No, first directly and
                // then within any group. The group check runs only when no direct No was found.
                var rejectedIndividually =
					userResponses.Any(
						u => (u.UserId == Session.UserId) && (u.Response == TaskResponse.No));
                bool alreadyRejectedByGroup = false;
                if (!rejectedIndividually)
                {
                    alreadyRejectedByGroup = groupResponses
                        .Select(g => new
                        {
                            g,
                            ur = g.UserResponses.Where(u =>
                                u.Response == TaskResponse.No &&
                                u.UserId == Session.UserId).FirstOrDefault()
                        })
                        .Where(g => g.ur != null)
                        .Select(g => g.ur)
                        .Any();
                }

                // Accept and reject are offered together, only for an assigned task where
                // IsAssignedTo is false. The status must not be Accepted, Rejected or Completed,
                // and this user must not already have refused it.
                result.CanAccept = result.CanReject = 
						task.IsAssigned && !result.IsAssignedTo && !taskCompletedOrRejected && !rejectedIndividually && !alreadyRejectedByGroup;

                // A refill request additionally requires an attached Rx item.
                result.CanRefillRequest = result.CanAccept && task.AttachedItemType == PatientItemType.Rx;

                // For an assigned task, completion first needs Accepted status and IsAssignedTo
                // false; for an unassigned task, any status but Completed. The next line widens
                // this so any user with an individual response may complete a task that is not
                // Completed.
                result.CanComplete = task.IsAssigned ?
                                    !result.IsAssignedTo && task.Status == TaskStatus.Accepted :
                                    task.Status != TaskStatus.Completed;
                result.CanComplete = (userResponses.Exists(z => z.UserId == Session.UserId) && task.Status != TaskStatus.Completed) || result.CanComplete;
                result.CanReassign = false;
                // The creator can reassign while the task is Assigned or Rejected, and anyone else
                // only once it is Accepted. This reads result.Status, the mapped copy.
                result.CanReassign = 
					result.IsCreator ?
					result.Status == TaskStatus.Assigned || result.Status == TaskStatus.Rejected :
					result.Status == TaskStatus.Accepted;

                // Map ownership of assigned users and groups
                result.AssignedUsers = userResponses.Join(ListCache.Lists.Users, ur => ur.UserId, um => um.UserId, (ur, um) =>
                        new SimpleUser
                        {
                            UserId = um.UserId,
                            LastName = um.LastName,
                            FirstName = um.FirstName,
                            MiddleInitial = um.MiddleInitial
                        }
                    ).ToList();

                // Assignees are rebuilt from stored responses rather than taken from the input.
                // The inner joins drop a user response with no cached user and a group response
                // with no matching workgroup.
                var workgroups = engine.GetWorkgroups();
                result.AssignedGroups = groupResponses.Join(workgroups, gr => gr.GroupId, wg => wg.GroupId, (gr, wg) =>
                      new TaskWorkgroup
                      {
                          GroupId = wg.GroupId,
                          Name = wg.Name,
                          Description = wg.Description,
                          Users = wg.Users.ToList()
                      }
                      ).ToList();

                // Map Categories
			    result.Categories = engine.GetCategoriesByTask(task.UniqueId).ToList();
            }

            return result;
        }

        /// <summary>
        /// Get the task tabs. Returns an empty set if the user has no tabs configured. The first tab should be selected
        /// </summary>
        /// <returns></returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<TaskTab> GetTabs()
        {
            using (var engine = CreateService<IClinicalTaskingDataAccess>())
            {
                var tabs = engine.GetTabs().ToList();
                // When no tabs are stored, a single all-tasks tab with the fixed ID is returned,
                // so the caller never receives an empty list.
                if (tabs.Count() == 0)
                    return new List<TaskTab>
                    {
                        new TaskTab {UniqueId = AllTasksTabId, Name = AllTasksTabName}
                    };
                return tabs;
            }
        }

        /// <summary>
		/// Get the categories for the selected tab. Returns an empty set if all tasks are selected
		/// </summary>
        /// <returns></returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<Guid> GetCategoriesByTab(IEnumerable<TaskTab> allTabs, Guid selectedTab)
        {
            // The all-tasks ID, an empty ID or a null tab list yield an empty category list. An ID
            // not found among allTabs does the same.
            if (selectedTab == AllTasksTabId || selectedTab == Guid.Empty || allTabs == null)
                return new List<Guid>();

            var item = allTabs.FirstOrDefault(t => t.UniqueId == selectedTab);
            if (item != null)
                return item.Categories.Select(cat => cat.UniqueId).ToList();
            return new List<Guid>();
        }

        /// <summary>
        /// Check to see if user is allowed to create tasks for patient with the specified demographics. 
        /// (Must have same or higher privilege level plus comply with 'All, My Patients, and Physician Patients' settings) 
        /// </summary>
        /// <param name="privacyLevel"></param>
        /// <param name="includeInd"></param>
        /// <param name="excludeInd"></param>
        /// <returns></returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public bool IsPatientRestricted(int privacyLevel, string includeInd, string excludeInd)
        {
            // First check user's privilege level
            var currentUser = ListCache.Lists.Users.Where(u => u.UserId == Session.UserId).SingleOrDefault();
            // The privacy level is checked first: a patient level above the user's own means
            // restricted. A user missing from the cache skips this check.
            if (currentUser != null && privacyLevel > currentUser.PrivacyLevel)
                return true;

            // Both indicators count only when exactly "Y"; any other value, including null, counts
            // as not set.
            var exclusive = excludeInd == "Y";

            switch (UserFilterHelper.GetPatientShareType(Session.EnterpriseId, Session.PracticeId, Session.UserId))
            {
                // For personal-only or overview sharing, a patient is restricted when excluded or
                // not included; include "Y" with exclude "N" returns false. For all-patients
                // sharing, only exclusion restricts, and other share types fall through to false.
                case PatientShareType.PersonalPatientsOnly:
                case PatientShareType.OverviewDisplay:
                    return exclusive || includeInd != "Y";
                case PatientShareType.AllPatients:
                    return exclusive;
            }

            // No cache, so allow user to proceed with task creation. At the time the task is
            // created, we can reject it with a suitable message if the restriction can be checked.
            return false;
        }

		/// <summary>
		/// Get a collection of users matching the search string. 
		/// </summary>
		/// <returns></returns>
		[OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<SimpleUser> SearchUsers(bool byPractice, string search)
        {
            // Joins security groups to user cross-references and then to users. It keeps users
            // with non-negative IDs, DeleteIndicator 'N' and a last or first name matching search,
            // sorted by last then first name. At this stage a user in several groups appears once
            // per group.
            var users = ListCache.Lists.SecurityGroups.Join(ListCache.Lists.UserGroupXrefs, grp => grp.GroupId, ugXref => ugXref.GroupId,
                    (grp, ugXref) => new {grp, ugXref})
                    .Join(ListCache.Lists.Users, g => g.ugXref.UserId, usr => usr.UserId,
                        (g, usr) => new {g, usr})
                    .Where(
                        g =>
                            ((g.usr.UserId >= 0) &&
                             ((g.usr.DeleteIndicator == 'N') &&
                              (((g.usr.LastName.ContainsCaseInsensitive(search))) ||
                               ((g.usr.FirstName.ContainsCaseInsensitive(search)))))) )
                    .OrderBy(g => g.usr.LastName).ThenBy(g => g.usr.FirstName)
                    .Select(g => new {g.g.grp.EnterpriseId, g.g.grp.PracticeId, g.usr.UserId});

            // Narrows results to groups in the session's enterprise and practice, so a user
            // matches if any one of their groups does.
            if (byPractice)
                users = users.Where(u => u.EnterpriseId == Session.EnterpriseId && u.PracticeId == Session.PracticeId);


            // Distinct removes the repeated IDs from multiple groups. The final join against the
            // cached users then builds one SimpleUser per remaining ID.
            var ids = users.Select(usr => usr.UserId).Distinct();
            return ids.Join(ListCache.Lists.Users, id => id, usr => usr.UserId, (id, usr) =>
                new SimpleUser
                {
                    UserId = usr.UserId,
                    LastName = usr.LastName,
                    FirstName = usr.FirstName,
                    MiddleInitial = usr.MiddleInitial
                })
                .ToList();
        }

        /// <summary>
        /// Reset a task so that new assignments can occur
        /// </summary>
        /// <param name="taskDetail"></param>
        [OperationBehavior(TransactionScopeRequired = false)]
        public void ReAssignTaskDetail(ClinicalTask taskDetail)
        {
			// Errors carry the updating-task text. Unlike Add, this method sets no status,
			// timestamps or session fields itself and sends only recipient IDs to Reassign.
			ValidateAssignedUsers(taskDetail.AssignedUsers, false);
			var workgroups = ValidateAssignedGroups(taskDetail.AssignedGroups, false);

			var usersAssigned = (taskDetail.AssignedUsers != null) && (taskDetail.AssignedUsers.Count() > 0);
			var groupsAssigned = (taskDetail.AssignedGroups != null) && (taskDetail.AssignedGroups.Count() > 0);

            // Names are copied onto taskDetail in place, while only IDs reach the data layer, so
            // the copied names are visible only to code still holding taskDetail.
            if (usersAssigned)
                taskDetail.AssignedUsers.ForEach(u =>
                {
                    var usr = ListCache.Lists.Users.SingleOrDefault(x => x.UserId == u.UserId);
                    if (usr != null)
                    {
                        u.LastName = usr.LastName;
                        u.FirstName = usr.FirstName;
                        u.MiddleInitial = usr.MiddleInitial;
                    }                    
                });
            if (groupsAssigned)
                taskDetail.AssignedGroups.ForEach(g =>
                {
                    var wg = workgroups.SingleOrDefault(grp => grp.GroupId == g.GroupId);
                    if (wg != null)
                    {
                        g.Name = wg.Name;
                        g.Description = wg.Description;
						g.Users = wg.Users.CopyMany().ToList();
                    }
                });

            using (var engine = CreateService<IClinicalTaskingDataAccess>())
            {
                // Null assignment lists become empty ID lists, as in UpdateTaskDetails.
                var userIds = taskDetail.AssignedUsers == null ? new List<int>() : taskDetail.AssignedUsers.Select(u => u.UserId);
				var groupIds = taskDetail.AssignedGroups == null ? new List<int>() : taskDetail.AssignedGroups.Select(g => g.GroupId);
				engine.Reassign(taskDetail.UniqueId, userIds, groupIds);
			}
        }
        
        /// <summary>
        /// Throws on the first rule that fails, in this order: null task, due date, attached-item
        /// fields, then text lengths. adding only chooses which error text is appended to each
        /// message.
        /// </summary>
        private void ValidateTodoTask(ToDoTask task, bool adding)
		{
			var errorMsg = adding ? Resources.AddingTaskError : Resources.UpdatingTaskError;

			if (task == null)
				throw new NullReferenceException(Resources.TaskIsNull + errorMsg);

			// A due date left at DateTime.MinValue or DateTime.MaxValue counts as not set.
			if (task.DueDate == DateTime.MinValue || task.DueDate == DateTime.MaxValue)
				throw new ArgumentException(Resources.TaskDueDateRequired + errorMsg);

			// Message, LabOrder, Patient and Document items require an item ID, a description and
			// a person ID, and all but Patient also need an encounter. Other types, such as Rx,
			// skip these checks.
			Predicate<PatientItemType> patientItemIsSet = type =>
				type == PatientItemType.Message ||
				type == PatientItemType.LabOrder ||
				type == PatientItemType.Patient ||
				type == PatientItemType.Document;

			if (patientItemIsSet(task.AttachedItemType))
			{
				if (string.IsNullOrEmpty(task.AttachedItemId))
					throw new ArgumentException(Resources.ItemIdRequired + errorMsg);
				if (string.IsNullOrEmpty(task.AttachedItemDescription))
					throw new ArgumentException(Resources.ItemDescriptionRequired + errorMsg);
				if (task.AttachedPersonId == null || task.AttachedPersonId == Guid.Empty)
					throw new ArgumentException(Resources.PersonIdRequired + errorMsg);
				// The unbraced if that follows is this if's only statement, so the encounter check
				// runs only for non-Patient items.
				if (task.AttachedItemType != PatientItemType.Patient)
				if (task.AttachedEncounterId == null || task.AttachedEncounterId == Guid.Empty)
					throw new ArgumentException(Resources.EncounterIdRequired + errorMsg);
			}
			if (!string.IsNullOrEmpty(task.Subject) && task.Subject.Length > TaskSubjectMaxLength)
				throw new ArgumentException(Resources.TaskSubjectTooLong + errorMsg);

			if (!string.IsNullOrEmpty(task.Description) && task.Description.Length > TaskDescriptionMaxLength)
				throw new ArgumentException(Resources.TaskDescriptionTooLong + errorMsg);

			if (!string.IsNullOrEmpty(task.AttachedItemDescription) && task.AttachedItemDescription.Length > TaskPatientItemDescriptionMaxLength)
				throw new ArgumentException(Resources.TaskPatientItemDescriptionTooLong + errorMsg);
		}

		/// <summary>
		/// Each assigned user ID must exist in the cached user list, and the first missing ID
		/// throws with that ID in the message. A null list passes.
		/// </summary>
		private void ValidateAssignedUsers(IEnumerable<SimpleUser> assignedUsers, bool adding)
		{
			if (assignedUsers != null)
				foreach (var user in assignedUsers)
					if (!ListCache.Lists.Users.Any(u => u.UserId == user.UserId))
						throw new ArgumentException(string.Format(Resources.ValidUsersRequired, user.UserId, adding ? Resources.AddingTaskError : Resources.UpdatingTaskError));
		}

		/// <summary>
		/// A null list returns an empty list without opening a data-access service. Otherwise,
		/// including for an empty list, it returns every workgroup rather than only the assigned
		/// ones, so callers can look up group details.
		/// </summary>
		private IEnumerable<TaskWorkgroup> ValidateAssignedGroups(IEnumerable<TaskWorkgroup> assignedGroups, bool adding)
		{
			if (assignedGroups != null)
				using (var engine = CreateService<IClinicalTaskingDataAccess>())
				{
					var workgroups = engine.GetWorkgroups().ToList();

					foreach (var group in assignedGroups)
						if (!workgroups.Any(g => g.GroupId == group.GroupId))
							throw new ArgumentException(string.Format(Resources.ValidGroupsRequired, group.GroupId, adding ? Resources.AddingTaskError : Resources.UpdatingTaskError));

					return workgroups;
				}
			else
				return new List<TaskWorkgroup>();
		}
    }
}

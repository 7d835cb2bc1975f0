namespace GalraNo.DataAccess.ClinicalTasking
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.ServiceModel;
    using GalraNo.Core;
    using GalraNo.Data;
    using static GalraNo.Data.DBCommand;
    using GalraNo.Contract.ClinicalChart;
    using GalraNo.Contract.ClinicalTasking;
    using GalraNo.iFX.Cache;
    using GalraNo.iFX.Core;
    using GalraNo.iFX.Data.Entity;
    using RenvoVo.Server;
    
    /// <summary>
    /// Provides data access functionality for the Clinical Tasking service.
    /// </summary>
    [IxlaTra]
    [InProcServiceBehavior]
    public class ClinicalTaskingDataAccess : InProcServiceBase, IClinicalTaskingDataAccess
    {
        #region Tasks

        /// <summary>
        /// Gets the current user's tasks, whatever their date or category; isForMeOrUnassigned leaves
        /// out the tasks assigned to others.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<ToDoTask> GetTasks(bool isCompleted, bool isDismissed, bool isForMeOrUnassigned)
        {
            // Calls the full overload with no date range, no category filter and a limit of zero,
            // which means no limit. The flag is inverted: isForMeOrUnassigned true becomes
            // showAssignedToOthers false. That keeps only the user's own tasks whose task_assgn is
            // null or empty, plus the tasks matched through task_owner; false lifts that
            // restriction.
            return GetTasks(null, null, isCompleted, isDismissed, !isForMeOrUnassigned, null, 0);
        }

        /// <summary>
        /// Gets a list of To Do tasks for the current user.
        /// </summary>
        /// <param name="startDate">Queries start date (nullable).</param>
        /// <param name="endDate">Queries end date (nullable).</param>
        /// <param name="showCompleted">Whether to return completed tasks or not.</param>
        /// <param name="showDeleted">Whether to return deleted tasks or not.</param>
        /// <param name="showAssignedToOthers">Whether to return tasks assigned to others or not.</param>
        /// <param name="categories">The categories (including "unassigned" for tasks with no category).</param>
        /// <param name="limitTasks">How many tasks to return. Pass zero to not limit the results. Excluding showing assigned to others, will return slightly more than this number of tasks.</param>
        /// <returns>A list of To Do tasks.</returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<ToDoTask> GetTasks(DateTime? startDate, DateTime? endDate, bool showCompleted, bool showDeleted, bool showAssignedToOthers, IEnumerable<Guid> categories, int limitTasks)
        {
            // The preference is read with a default of false. When it is true, both halves of the
            // union are confined to the session's enterprise and practice by the clauses appended
            // further down.
            bool enableMultiTenancy = PreferenceHelper.GetUniversalPreference<bool>(false, UniversalPreferenceKey.MultiTenancyEnabled);
            // privacy is true for every share type except UnlimitedShare. It decides whether
            // user_person_filter X is joined, whether incl_ind and excl_ind are selected, whether
            // the filter parameters are added, and whether FillTaskFromReader reads those columns.
            bool privacy = UserFilterHelper.GetPatientShareType(Session.EnterpriseId, Session.PracticeId, Session.UserId) != PatientShareType.UnlimitedShare;
            
            var tasks = new List<ToDoTask>();

            // Both halves of the union use this column list. P and PA supply the attached person's
            // names, privacy level and patient_id, and X supplies the include and exclude
            // indicators.
            string select = GetTaskSelectSql(privacy, "P", "PA", "X");
            string categs = string.Empty;

            // A null categories argument counts as zero, so no category join is emitted and tasks
            // of every category, including those with none, come back. Count() enumerates the
            // sequence once here, and the loop below enumerates it again.
            int categoryCount = categories != null ? categories.Count() : 0;
            bool anyCategory = categoryCount > 0;
            if (anyCategory)
            {
                // The INNER JOIN keeps only tasks linked to at least one listed category. A task
                // linked to two of them yields two joined rows, which the UNION folds into one
                // when they are identical. Each Guid goes into the IN list as a quoted literal,
                // not as a parameter.
                categs = "INNER JOIN todo_categ_xref tcx WITH (NOLOCK) ON tcx.task_id = U.task_id INNER JOIN todo_categ_list tcl WITH (NOLOCK) ON tcl.categ_id = tcx.categ_id AND tcl.categ_id IN (";

                int catCount = 0;
                foreach (Guid guid in categories)
                {
                    categs += "'" + guid + "'";
                    // A separator follows every Guid except the last. With three Guids, catCount
                    // runs 0, 1, 2, and the comma is skipped only when catCount + 1 reaches 3.
                    // Once the list is closed this gives IN (g1, g2, g3), each Guid quoted.
                    if (catCount + 1 != categoryCount)
                    {
                        categs += ", ";
                    }

                    catCount++;
                }

                categs += ") ";
            }

            // This is the first half of the union: tasks held by the current user through user_id,
            // or matched through task_owner. The opening parenthesis groups the task table with
            // the category and person joins, and it closes before the patient join.
            StringBuilder from1 = new StringBuilder(" FROM (user_todo_list U WITH (NOLOCK) ");

            if (anyCategory)
            {
                from1.Append(categs);
            }

            // Both outer joins keep tasks that have no attached person. The patient row is matched
            // only within the session's enterprise and practice, so a person with no patient row
            // there leaves privacy_level and patient_id null.
            from1.Append("LEFT OUTER JOIN person P WITH (NOLOCK) ON U.pat_acct_id = P.person_id) LEFT OUTER JOIN patient PA WITH (NOLOCK) ON (PA.person_id = P.person_id AND PA.enterprise_id = @privacy_enterprise_id1 AND PA.practice_id = @privacy_practice_id1) ");

            if (privacy)
            {
                // X is joined only when privacy applies. It holds the current user's filter entry
                // for the attached person in this enterprise and practice; if there is no entry,
                // incl_ind and excl_ind are null.
                from1.Append("LEFT OUTER JOIN user_person_filter X WITH (NOLOCK) ON (X.person_id = P.person_id AND X.user_id = @filter_user_id1 AND X.enterprise_id = @filter_enterprise_id1 AND X.practice_id = @filter_practice_id1) ");
            }

            // Two parentheses open here. The inner one wraps the user_id test and the optional
            // unassigned test; the outer one closes after the owner branch. The clause reads
            // ((user_id = me [AND unassigned]) OR (owner = me AND task_assgn = Assigned)).
            from1.Append("WHERE ((U.user_id = @simple_user_id");
            if (!showAssignedToOthers)
            {
                // With this clause, only tasks with no assignment code qualify on the user_id
                // side. Without it, the user's tasks carrying any task_assgn code appear too. The
                // owner branch does not depend on the flag.
                from1.Append(" AND (U.task_assgn Is Null OR U.task_assgn = '') ");
            }

            from1.Append(string.Format(") OR (U.task_owner = @owner_user_id AND U.task_assgn = '{0}'))", TaskAssigned.Assigned));

            StringBuilder from2 = new StringBuilder(" FROM (user_todo_list U WITH (NOLOCK) ");

            if (anyCategory)
            {
                from2.Append(categs);
            }

            // A is limited to the current user's own assignment row. T is limited to group
            // assignments with no group response yet, and R to the current user's response to the
            // task. All of these are outer joins, so the WHERE clause decides which combinations
            // survive.
            from2.Append("LEFT OUTER JOIN person P WITH (NOLOCK) ON U.pat_acct_id = P.person_id) LEFT OUTER JOIN patient PA WITH (NOLOCK) ON (PA.person_id = P.person_id AND PA.enterprise_id = @privacy_enterprise_id2 AND PA.practice_id = @privacy_practice_id2) LEFT OUTER JOIN todo_assign A WITH (NOLOCK) ON (U.task_id = A.task_id AND A.assigned_to = @assigned_to_user_id) LEFT OUTER JOIN group_assign T WITH (NOLOCK) ON (U.task_id = T.task_id AND T.response IS NULL) LEFT OUTER JOIN user_response R WITH (NOLOCK) ON (R.task_id = T.task_id AND R.user_id = @user_response_user_id) ");

            // G resolves T's group to its workgroup. M is non-null only when the current user
            // belongs to that workgroup. A task assigned to several groups can produce several
            // rows here.
            from2.Append("LEFT OUTER JOIN task_workgroup_mstr G WITH (NOLOCK) ON T.group_id = G.workgroup_id LEFT OUTER JOIN task_workgroup_user_xref M WITH (NOLOCK) ON (M.workgroup_id = G.workgroup_id AND M.user_id = @workgroup_user_id) ");

            if (privacy)
            {
                from2.Append("LEFT OUTER JOIN user_person_filter X WITH (NOLOCK) ON (X.person_id = P.person_id AND X.user_id = @filter_user_id2 AND X.enterprise_id = @filter_enterprise_id2 AND X.practice_id = @filter_practice_id2) ");
            }

            // The user_id <> current user test keeps this half apart from the first, which already
            // covers those tasks. Participation is required through M or A, and task_assgn must be
            // one of three codes. The direct response must be absent or the accepting code, and
            // the user response must be absent or its accepting code.
            from2.Append(string.Format("WHERE U.user_id <> @complex_user_id AND (M.user_id Is Not Null OR A.assigned_to Is Not Null) AND (U.task_assgn = '{0}' OR U.task_assgn = '{1}' OR U.task_assgn = '{2}') AND (A.responce_flag IS NULL OR A.responce_flag = '{3}') AND (R.response IS NULL OR R.response = '{4}')", TaskAssigned.Group, TaskAssigned.Yes, TaskAssigned.Assigned, TaskEnumConverter.ToChar(TaskResponse.Accept, false), TaskEnumConverter.ToChar(TaskResponse.Accept, true)));

            // Each optional filter below is appended to both halves, so the union applies the same
            // conditions to every row.
            if (!showCompleted)
            {
                string query = string.Format(" AND U.task_completed = '{0}'", TaskEnumConverter.ToChar(false));
                from1.Append(query);
                from2.Append(query);
            }

            if (!showDeleted)
            {
                // A task counts as not deleted when task_deleted holds the false indicator, is
                // NULL, or is '0'.
                string query = string.Format(" AND (U.task_deleted = '{0}' OR U.task_deleted Is NULL OR U.task_deleted = '0')", TaskEnumConverter.ToIndicator(false));
                from1.Append(query);
                from2.Append(query);
            }

            if (enableMultiTenancy)
            {
                // Each half carries its own parameter names. Every placeholder gets a separate
                // SmartParam added below under the same condition.
                from1.Append(" AND (U.enterprise_id = @current_enterprise_id1 AND U.practice_id = @current_practice_id1)");
                from2.Append(" AND (U.enterprise_id = @current_enterprise_id2 AND U.practice_id = @current_practice_id2)");
            }

            // The range applies only when both ends are given; a start without an end, or the
            // reverse, returns tasks of every due date. Both bounds are inclusive.
            if (startDate.HasValue && endDate.HasValue)
            {
                from1.Append(" AND (U.task_due_date >= @date_start1 AND U.task_due_date <= @date_end1)");
                from2.Append(" AND (U.task_due_date >= @date_start2 AND U.task_due_date <= @date_end2)");
            }

            StringBuilder sql = new StringBuilder("SELECT ");
            // With a positive limit, the whole union becomes a derived table and TOP n applies
            // after the final ORDER BY. For example, 25 yields SELECT TOP 25 <columns> FROM
            // (SELECT … UNION SELECT DISTINCT …) AS U ORDER BY …. Zero or a negative value leaves
            // the union unwrapped and unlimited.
            if (limitTasks > 0)
            {
                string innerSelect = GetTaskSelectSql(privacy, "U", "U", "U"); // the outer select reads every column from the derived table aliased U
                sql.Append(string.Format("TOP {0} {1} FROM (SELECT ", limitTasks, innerSelect));
            }

            sql.Append(select);
            sql.Append(from1);
            // UNION removes duplicate rows, both across the halves and within them. DISTINCT on
            // the second half also collapses the repeated rows its group joins can produce.
            sql.Append(" UNION SELECT DISTINCT ");
            sql.Append(select);
            sql.Append(from2);
            if (limitTasks > 0)
            {
                sql.Append(") AS U"); // the derived table requires an alias
            }

            // U names the task table when the union is unwrapped and the derived table when it is
            // wrapped, so one ORDER BY fits both. The newest due date comes first, then the
            // completed flag, priority and creation time.
            sql.Append(" ORDER BY U.task_due_date DESC, U.task_completed, U.task_priority, U.create_timestamp");

            // Each placeholder in the SQL gets one parameter here, added under the same condition
            // that emitted it. Parameters whose clauses were not appended are not added.
            List<SmartParam> parameters = new List<SmartParam>()
                                              {
                                                  new SmartParam("@privacy_enterprise_id1", Session.EnterpriseId), new SmartParam("@privacy_practice_id1", Session.PracticeId)
                                              };

            if (privacy)
            {
                parameters.Add(new SmartParam("@filter_user_id1", Session.UserId));
                parameters.Add(new SmartParam("@filter_enterprise_id1", Session.EnterpriseId));
                parameters.Add(new SmartParam("@filter_practice_id1", Session.PracticeId));
            }

            parameters.Add(new SmartParam("@simple_user_id", Session.UserId));
            parameters.Add(new SmartParam("@owner_user_id", Session.UserId));
            parameters.Add(new SmartParam("@privacy_enterprise_id2", Session.EnterpriseId));
            parameters.Add(new SmartParam("@privacy_practice_id2", Session.PracticeId));
            parameters.Add(new SmartParam("@assigned_to_user_id", Session.UserId));
            parameters.Add(new SmartParam("@user_response_user_id", Session.UserId));
            parameters.Add(new SmartParam("@workgroup_user_id", Session.UserId));
            if (privacy)
            {
                parameters.Add(new SmartParam("@filter_user_id2", Session.UserId));
                parameters.Add(new SmartParam("@filter_enterprise_id2", Session.EnterpriseId));
                parameters.Add(new SmartParam("@filter_practice_id2", Session.PracticeId));
            }

            parameters.Add(new SmartParam("@complex_user_id", Session.UserId));
            if (enableMultiTenancy)
            {
                parameters.Add(new SmartParam("@current_enterprise_id1", Session.EnterpriseId));
                parameters.Add(new SmartParam("@current_practice_id1", Session.PracticeId));
                parameters.Add(new SmartParam("@current_enterprise_id2", Session.EnterpriseId));
                parameters.Add(new SmartParam("@current_practice_id2", Session.PracticeId));
            }

            // This is the same test that added the date clauses, so the four date parameters exist
            // exactly when their placeholders do.
            if (startDate.HasValue && endDate.HasValue)
            {
                parameters.Add(new SmartParam("@date_start1", startDate));
                parameters.Add(new SmartParam("@date_end1", endDate));
                parameters.Add(new SmartParam("@date_start2", startDate));
                parameters.Add(new SmartParam("@date_end2", endDate));
            }

            // The same client serves the main query and any template lookups FillTaskFromReader
            // issues for each row. It is disposed only after every row has been mapped.
            using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                using (SmartDataTable reader = new SmartDataTable(sql.ToString(), dbClient, parameters.ToArray()))
                {
                    foreach (SmartRow row in reader)
                    {
                        var task = new ToDoTask();
                        // privacy tells the mapper whether the row carries incl_ind and excl_ind.
                        FillTaskFromReader(task, row, privacy, dbClient);
                        tasks.Add(task);
                    }
                }
            }

            return tasks;
        }

        /// <summary>
        /// Inserts a new task.
        /// </summary>
        /// <param name="task">The task to insert.</param>
        [OperationBehavior(TransactionScopeRequired = false)]
        public void Add(ClinicalTask task)
        {
            // Every statement below runs separately on this one client, and no transaction is
            // opened here. The task row is written first, then the user assignment, group
            // assignment and category rows.
            using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                // Null recipient lists are treated as empty, so they contribute zero to the count
                // in GetAssignedStatus.
                IEnumerable<int> users = task.AssignedUsers == null ? new List<int>() : task.AssignedUsers.Select(u => u.UserId);
                IEnumerable<int> groups = task.AssignedGroups == null ? new List<int>() : task.AssignedGroups.Select(g => g.GroupId);
                string assigned = string.Empty;
                // When the task's user is among the assigned users, task_assgn stays an empty
                // string. Otherwise it comes from the combined count: one user and no groups gives
                // TaskAssigned.Yes, two users and one group give TaskAssigned.Group, and no
                // recipients give a space, stored as " ".
                if (!users.Contains(task.UserId))
                {
                    assigned = Convert.ToString(GetAssignedStatus(users, groups));
                }

                // created_by and modified_by both take task.UserId, and both timestamps come from
                // the task, not the database clock. task_deleted, task_owner and rejected_ind are
                // not in the column list.
                string sql = "INSERT INTO user_todo_list (enterprise_id, practice_id, user_id, task_id, task_priority, task_due_date, task_subj, task_desc, task_assgn, task_completed, read_flag, pat_acct_id, pat_enc_id, pat_item_type, pat_item_id, pat_item_desc, created_by, modified_by, create_timestamp, modify_timestamp) VALUES (@enterprise_id, @practice_id, @user_id, @task_id, @task_priority, @task_due_date, @task_subj, @task_desc, @task_assgn, @task_completed, @read_flag, @pat_acct_id, @pat_enc_id, @pat_item_type, @pat_item_id, @pat_item_desc, @created_by, @modified_by, @create_timestamp, @modify_timestamp)";

                // Null subject, description, item id and item description are stored as empty
                // strings. The attached person and encounter ids are passed with an explicit GUID
                // type, and the completed flag is passed as a bool.
                dbClient.ExecuteNonQuery(
                    sql,
                    new SmartParam("@enterprise_id", task.EnterpriseId),
                    new SmartParam("@practice_id", task.PracticeId),
                    new SmartParam("@user_id", task.UserId),
                    new SmartParam("@task_id", task.UniqueId),
                    new SmartParam("@task_priority", TaskEnumConverter.ToInt(task.Priority)),
                    new SmartParam("@task_due_date", task.DueDate),
                    new SmartParam("@task_subj", task.Subject ?? string.Empty),
                    new SmartParam("@task_desc", task.Description ?? string.Empty),
                    new SmartParam("@task_assgn", assigned),
                    new SmartParam("@task_completed", task.IsCompleted),
                    new SmartParam("@read_flag", TaskEnumConverter.ToIndicator(task.IsRead)),
                    new SmartParam("@pat_acct_id", task.AttachedPersonId, DbDataTypes.GUID, ParameterDirection.Input),
                    new SmartParam("@pat_enc_id", task.AttachedEncounterId, DbDataTypes.GUID, ParameterDirection.Input),
                    new SmartParam("@pat_item_type", TaskEnumConverter.ToChar(task.AttachedItemType)),
                    new SmartParam("@pat_item_id", task.AttachedItemId ?? string.Empty),
                    new SmartParam("@pat_item_desc", task.AttachedItemDescription ?? string.Empty),
                    new SmartParam("@created_by", task.UserId),
                    new SmartParam("@modified_by", task.UserId),
                    new SmartParam("@create_timestamp", task.CreateTimestamp),
                    new SmartParam("@modify_timestamp", task.ModifyTimestamp));

                if (task.AssignedUsers != null)
                {
                    sql = "INSERT INTO todo_assign (task_id, assigned_to) VALUES (@task_id, @assigned_to)";
                    foreach (SimpleUser assignedUser in task.AssignedUsers)
                    {
                        dbClient.ExecuteNonQuery(
                            sql,
                            new SmartParam("@task_id", task.UniqueId),
                            new SmartParam("@assigned_to", assignedUser.UserId));
                    }
                }

                // Each group gets one group_assign row with no group response, which is what the T
                // join in GetTasks requires. Members then see the task through
                // task_workgroup_user_xref.
                if (task.AssignedGroups != null)
                {
                    sql = "INSERT INTO group_assign (task_id, group_id, created_by, modified_by, create_timestamp, modify_timestamp) VALUES (@task_id, @group_id, @created_by, @modified_by, @create_timestamp, @modify_timestamp)";
                    foreach (var assignedGroup in task.AssignedGroups)
                    {
                        dbClient.ExecuteNonQuery(
                            sql,
                            new SmartParam("@task_id", task.UniqueId),
                            new SmartParam("@group_id", assignedGroup.GroupId),
                            new SmartParam("@created_by", task.UserId),
                            new SmartParam("@modified_by", task.UserId),
                            new SmartParam("@create_timestamp", task.CreateTimestamp),
                            new SmartParam("@modify_timestamp", task.ModifyTimestamp));
                    }
                }

                // Category Guids are stored as given, so duplicates in task.Categories produce
                // duplicate xref rows.
                if (task.Categories != null)
                {
                    sql = "INSERT INTO todo_categ_xref (categ_id, task_id) VALUES (@categ_id, @task_id)";
                    foreach (var category in task.Categories)
                    {
                        dbClient.ExecuteNonQuery(
                            sql,
                            new SmartParam("@categ_id", category),
                            new SmartParam("@task_id", task.UniqueId));
                    }
                }
            }
        }

        /// <summary>
        /// Gets a single task.
        /// </summary>
        /// <param name="taskId">The unique task id.</param>
        /// <returns>The task; an empty task when it does not exist.</returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public ToDoTask Get(Guid taskId)
        {
            // This uses the same privacy rule as GetTasks, so the selected columns and the
            // mapper's reading of incl_ind and excl_ind agree.
            bool privacy = UserFilterHelper.GetPatientShareType(Session.EnterpriseId, Session.PracticeId, Session.UserId) != PatientShareType.UnlimitedShare;

            var task = new ToDoTask();

            StringBuilder sql = new StringBuilder("SELECT ");
            sql.Append(GetTaskSelectSql(privacy, "P", "PA", "X"));
            // The joins match the first half of GetTasks, but without NOLOCK hints and without any
            // user, assignment, deleted or tenancy filter. Only the task id selects the row.
            sql.Append(" FROM (user_todo_list U ");
            sql.Append("LEFT OUTER JOIN person P ON U.pat_acct_id = P.person_id) LEFT OUTER JOIN patient PA ON (PA.person_id = P.person_id AND PA.enterprise_id = @privacy_enterprise_id AND PA.practice_id = @privacy_practice_id) ");
            if (privacy)
            {
                sql.Append("LEFT OUTER JOIN user_person_filter X ON (X.person_id = P.person_id AND X.user_id = @filter_user_id AND X.enterprise_id = @filter_enterprise_id AND X.practice_id = @filter_practice_id) ");
            }

            sql.Append("WHERE task_id = @task_id ");

            List<SmartParam> parameters = new List<SmartParam>()
                                              {
                                                  new SmartParam("@privacy_enterprise_id", Session.EnterpriseId), new SmartParam("@privacy_practice_id", Session.PracticeId)
                                              };

            if (privacy)
            {
                parameters.Add(new SmartParam("@filter_user_id", Session.UserId));
                parameters.Add(new SmartParam("@filter_enterprise_id", Session.EnterpriseId));
                parameters.Add(new SmartParam("@filter_practice_id", Session.PracticeId));
            }

            parameters.Add(new SmartParam("@task_id", taskId));

            using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                using (SmartDataTable reader = new SmartDataTable(sql.ToString(), dbClient, parameters.ToArray()))
                {
                    if (reader.Count > 0)
                    {
                        FillTaskFromReader(task, reader[0], privacy, dbClient);
                    }
                }
            }

            return task;
        }
        
        /// <summary>
        /// Updates an existing task.
        /// </summary>
        /// <param name="task">The task to update.</param>
        [OperationBehavior(TransactionScopeRequired = false)]
        public void Update(ToDoTask task)
        {
            // Only the editable fields are written. task_assgn, user_id, owner, the completed,
            // deleted, read and rejected flags, and categories stay unchanged. modify_timestamp
            // comes from getdate(), and modified_by from task.UserId, not the session.
            using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                const string Query = "UPDATE user_todo_list SET enterprise_id = @enterprise_id, practice_id = @practice_id, task_priority = @task_priority, task_due_date = @task_due_date, task_subj = @task_subj, task_desc = @task_desc, pat_acct_id = @pat_acct_id, pat_enc_id = @pat_enc_id, pat_item_id = @pat_item_id, pat_item_type = @pat_item_type, pat_item_desc = @pat_item_desc, modified_by = @modified_by, modify_timestamp = getdate() WHERE task_id = @task_id ";

                dbClient.ExecuteNonQuery(
                    Query,
                    new SmartParam("@enterprise_id", task.EnterpriseId),
                    new SmartParam("@practice_id", task.PracticeId),
                    new SmartParam("@task_priority", TaskEnumConverter.ToInt(task.Priority)),
                    new SmartParam("@task_due_date", task.DueDate),
                    new SmartParam("@task_subj", task.Subject ?? string.Empty),
                    new SmartParam("@task_desc", task.Description ?? string.Empty),
                    new SmartParam("@pat_acct_id", task.AttachedPersonId, DbDataTypes.GUID, ParameterDirection.Input),
                    new SmartParam("@pat_enc_id", task.AttachedEncounterId, DbDataTypes.GUID, ParameterDirection.Input),
                    new SmartParam("@pat_item_id", task.AttachedItemId ?? string.Empty),
                    new SmartParam("@pat_item_type", TaskEnumConverter.ToChar(task.AttachedItemType)),
                    new SmartParam("@pat_item_desc", task.AttachedItemDescription ?? string.Empty),
                    new SmartParam("@modified_by", task.UserId),
                    new SmartParam("@task_id", task.UniqueId));
            }
        }

        /// <summary>
        /// Updates the recipients of a task.
        /// </summary>
        /// <param name="taskId">The task id.</param>
        /// <param name="assignedUsers">The user recipients.</param>
        /// <param name="assignedGroups">The group recipients.</param>
        [OperationBehavior(TransactionScopeRequired = false)]
        public void UpdateRecipients(Guid taskId, IEnumerable<int> assignedUsers, IEnumerable<int> assignedGroups)
        {
            using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                // The status is recomputed from the new lists alone. Unlike Add, this method does
                // not check whether the task's user is among the recipients.
                char assigned = GetAssignedStatus(assignedUsers, assignedGroups);

                string query = "UPDATE user_todo_list SET task_assgn = @task_assgn, modified_by = @modified_by, modify_timestamp = getdate() WHERE task_id = @task_id ";
                dbClient.ExecuteNonQuery(
                    query,
                    new SmartParam("@task_assgn", assigned),
                    new SmartParam("@modified_by", Session.UserId),
                    new SmartParam("@task_id", taskId));

                // Direct assignments are replaced wholesale. Deleting first drops every earlier
                // responce_flag and responce_date, so each reinserted user starts with no
                // response. A null list leaves the task with no direct assignments.
                query = "DELETE FROM todo_assign WHERE task_id = @task_id ";
                dbClient.ExecuteNonQuery(
                    query,
                    new SmartParam("@task_id", taskId));
                if (assignedUsers != null)
                {
                    query = "INSERT INTO todo_assign (task_id, assigned_to) VALUES (@task_id, @assigned_to)";
                    foreach (int assignedUser in assignedUsers)
                    {
                        dbClient.ExecuteNonQuery(
                            query,
                            new SmartParam("@task_id", taskId),
                            new SmartParam("@assigned_to", assignedUser));
                    }
                }

                // Group assignments are replaced the same way, which clears earlier group
                // responses. Rows in user_response for the task are kept.
                query = "DELETE FROM group_assign WHERE task_id = @task_id ";
                dbClient.ExecuteNonQuery(
                    query,
                    new SmartParam("@task_id", taskId));
                if (assignedGroups != null)
                {
                    // Reinserted group rows get database timestamps and have the session user as
                    // creator and modifier.
                    query = "INSERT INTO group_assign (task_id, group_id, created_by, modified_by, create_timestamp, modify_timestamp) VALUES (@task_id, @group_id, @created_by, @modified_by, getdate(), getdate())";
                    foreach (int assignedGroup in assignedGroups)
                    {
                        dbClient.ExecuteNonQuery(
                            query,
                            new SmartParam("@task_id", taskId),
                            new SmartParam("@group_id", assignedGroup),
                            new SmartParam("@created_by", Session.UserId),
                            new SmartParam("@modified_by", Session.UserId));
                    }
                }
            }
        }
        
        /// <summary>
        /// Updates the deleted flag of a task.
        /// </summary>
        /// <param name="taskId">The unique task id.</param>
        /// <param name="deleteTask">Value of the deleted flag.</param>
        [OperationBehavior(TransactionScopeRequired = false)]
        public void SetDeletedFlag(Guid taskId, bool deleteTask)
        {
            using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                // The row stays in place. GetTasks hides it unless showDeleted is set, and only
                // Destroy removes it. The flag is written as the literal "Y" or "N".
                const string Query = "UPDATE user_todo_list SET task_deleted = @task_deleted, modified_by = @modified_by, modify_timestamp = getdate() WHERE task_id = @task_id ";

                dbClient.ExecuteNonQuery(
                    Query,
                    new SmartParam("@task_deleted", deleteTask ? "Y" : "N"),
                    new SmartParam("@modified_by", Session.UserId),
                    new SmartParam("@task_id", taskId));
            }
        }

        /// <summary>
        /// Permanently deletes a task together with its assignments, responses and categories.
        /// </summary>
        /// <param name="taskId">The unique task id.</param>
        [OperationBehavior(TransactionScopeRequired = false)]
        public void Destroy(Guid taskId)
        {
            using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                string query = "DELETE FROM todo_assign WHERE task_id = @task_id ";
                dbClient.ExecuteNonQuery(
                    query,
                    new SmartParam("@task_id", taskId));

                query = "DELETE FROM group_assign WHERE task_id = @task_id ";
                dbClient.ExecuteNonQuery(
                    query,
                    new SmartParam("@task_id", taskId));

                query = "DELETE FROM user_response WHERE task_id = @task_id ";
                dbClient.ExecuteNonQuery(
                    query,
                    new SmartParam("@task_id", taskId));

                query = "DELETE FROM todo_categ_xref WHERE task_id = @task_id ";
                dbClient.ExecuteNonQuery(
                    query,
                    new SmartParam("@task_id", taskId));

                query = "DELETE FROM user_todo_list WHERE task_id = @task_id ";
                dbClient.ExecuteNonQuery(
                    query,
                    new SmartParam("@task_id", taskId));
            }
        }

        /// <summary>
        /// Reassigns the task to the current user.
        /// </summary>
        /// <param name="taskId">The task id.</param>
        /// <param name="assignedUsers">The new user recipients.</param>
        /// <param name="assignedGroups">The new group recipients.</param>
        [OperationBehavior(TransactionScopeRequired = false)]
        public void Reassign(Guid taskId, IEnumerable<int> assignedUsers, IEnumerable<int> assignedGroups)
        {
            using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                // All assignments and every user response are removed first, so no earlier accept
                // or reject carries over to the new recipients.
                string query = "DELETE FROM todo_assign WHERE task_id = @task_id ";
                dbClient.ExecuteNonQuery(
                    query,
                    new SmartParam("@task_id", taskId));

                query = "DELETE FROM group_assign WHERE task_id = @task_id ";
                dbClient.ExecuteNonQuery(
                    query,
                    new SmartParam("@task_id", taskId));

                query = "DELETE FROM user_response WHERE task_id = @task_id ";
                dbClient.ExecuteNonQuery(
                    query,
                    new SmartParam("@task_id", taskId));

                // The task moves to the session user as its holder. The owner is cleared,
                // task_completed is reset to '0' and rejected_ind to 'N'. task_assgn comes from
                // the new recipient counts, without the self-assignment check that Add makes.
                char assigned = GetAssignedStatus(assignedUsers, assignedGroups);
                query = "UPDATE user_todo_list SET user_id = @user_id, task_assgn = @task_assgn, task_owner = NULL, task_completed = '0', modified_by = @modified_by, modify_timestamp = getdate(), rejected_ind = 'N' WHERE task_id = @task_id ";
                dbClient.ExecuteNonQuery(
                    query,
                    new SmartParam("@user_id", Session.UserId),
                    new SmartParam("@task_assgn", assigned),
                    new SmartParam("@modified_by", Session.UserId),
                    new SmartParam("@task_id", taskId));

                // New recipients are inserted after the task row is updated, in the same form
                // UpdateRecipients uses.
                if (assignedUsers != null)
                {
                    query = "INSERT INTO todo_assign (task_id, assigned_to) VALUES (@task_id, @assigned_to)";
                    foreach (int assignedUser in assignedUsers)
                    {
                        dbClient.ExecuteNonQuery(
                            query,
                            new SmartParam("@task_id", taskId),
                            new SmartParam("@assigned_to", assignedUser));
                    }
                }

                if (assignedGroups != null)
                {
                    query = "INSERT INTO group_assign (task_id, group_id, created_by, modified_by, create_timestamp, modify_timestamp) VALUES (@task_id, @group_id, @created_by, @modified_by, getdate(), getdate())";
                    foreach (int assignedGroup in assignedGroups)
                    {
                        dbClient.ExecuteNonQuery(
                            query,
                            new SmartParam("@task_id", taskId),
                            new SmartParam("@group_id", assignedGroup),
                            new SmartParam("@created_by", Session.UserId),
                            new SmartParam("@modified_by", Session.UserId));
                    }
                }
            }
        }
        
        /// <summary>
        /// Updates the accepted flag of a task.
        /// </summary>
        /// <param name="taskId">The unique task id.</param>
        /// <param name="taskOwnerId">The id of the assignee responding to the task.</param>
        /// <param name="acceptTask">Value for the accepted flag.</param>
        [OperationBehavior(TransactionScopeRequired = false)]
        public void SetAcceptedFlag(Guid taskId, int taskOwnerId, bool acceptTask)
        {
            using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                // The count of group_assign rows shows whether the task was assigned to any group.
                // Any such row counts, even when this assignee also has a direct assignment.
                string query = "SELECT COUNT(*) FROM group_assign WHERE task_id = @task_id ";
                SmartValue count = dbClient.ExecuteSmartValue(
                    query,
                    new SmartParam("@task_id", taskId));
                bool groupAssigned = count.GetInt32() > 0;
                if (groupAssigned && !acceptTask)
                {
                    // This assignee is a member of a group that was assigned the task. 
                    // When they deny a task, set their rejected flag to prevent them from
                    // saving their user response later.
                    query = "INSERT INTO user_response (task_id, user_id, response, created_by, modified_by, create_timestamp, modify_timestamp) VALUES (@task_id, @user_id, @response, @created_by, @modified_by, getdate(), getdate())";
                    dbClient.ExecuteNonQuery(
                        query,
                        new SmartParam("@task_id", taskId),
                        new SmartParam("@user_id", taskOwnerId),
                        new SmartParam("@response", TaskEnumConverter.ToChar(TaskResponse.Reject, true)),
                        new SmartParam("@created_by", Session.UserId),
                        new SmartParam("@modified_by", Session.UserId));
                }

                if (acceptTask)
                {
                    // Update all other assignees to set their response flag. This should only
                    // happen once, on the first instance of a "blank" response flag.
                    query = "UPDATE todo_assign SET responce_flag = @response WHERE task_id = @task_id AND responce_flag Is NULL ";
                    dbClient.ExecuteNonQuery(
                        query,
                        new SmartParam("@response", TaskEnumConverter.ToChar(TaskResponse.Reject, false)),
                        new SmartParam("@task_id", taskId));
                }
                
                // Update this task to reflect the new owner and status. 
                query = "UPDATE todo_assign SET responce_flag = @responce_flag, responce_date = getdate() WHERE task_id = @task_id AND assigned_to = @assigned_to ";
                // The same flag picks the code for this assignee's row. On rejection only this row
                // changes, and other assignees keep their responses.
                var response = acceptTask ? TaskResponse.Accept : TaskResponse.Reject;
                dbClient.ExecuteNonQuery(
                    query,
                    new SmartParam("@responce_flag", TaskEnumConverter.ToChar(response, true)),
                    new SmartParam("@task_id", taskId),
                    new SmartParam("@assigned_to", taskOwnerId));
                
                // Only acceptance changes the task row. The assignee becomes task_owner, which the
                // first half of GetTasks compares against the current user, and task_assgn takes
                // ToChar(TaskResponse.Accept, false).
                if (acceptTask)
                {
                    query = "UPDATE user_todo_list SET task_owner = @task_owner, task_assgn = @task_assgn, modified_by = @modified_by, modify_timestamp = getdate() WHERE task_id = @task_id ";
                    dbClient.ExecuteNonQuery(
                        query,
                        new SmartParam("@task_owner", taskOwnerId),
                        new SmartParam("@task_assgn", TaskEnumConverter.ToChar(TaskResponse.Accept, false)),
                        new SmartParam("@modified_by", Session.UserId),
                        new SmartParam("@task_id", taskId));
                }
            }
        }
        
        /// <summary>
        /// Updates the completed flag of a task.
        /// </summary>
        /// <param name="taskId">The unique task id.</param>
        /// <param name="completeTask">Value of the completed flag.</param>
        [OperationBehavior(TransactionScopeRequired = false)]
        public void SetCompletedFlag(Guid taskId, bool completeTask)
        {
            using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                // The bool is passed straight through as the parameter, as in Add. GetTasks hides
                // rows whose task_completed differs from TaskEnumConverter.ToChar(false) unless
                // showCompleted is set.
                const string Query = "UPDATE user_todo_list SET task_completed = @task_completed, modified_by = @modified_by, modify_timestamp = getdate() WHERE task_id = @task_id ";

                dbClient.ExecuteNonQuery(
                    Query,
                    new SmartParam("@task_completed", completeTask),
                    new SmartParam("@modified_by", Session.UserId),
                    new SmartParam("@task_id", taskId));
            }
        }

        /// <summary>
        /// Updates the rejected flag of a task.
        /// </summary>
        /// <param name="taskId">The unique task id.</param>
        [OperationBehavior(TransactionScopeRequired = false)]
        public void SetAllRejectedFlag(Guid taskId)
        {
            using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                // This marks the whole task rejected, not a single assignee. FillTaskFromReader
                // passes the flag into TaskEnumConverter.ToStatus, and Reassign resets it to 'N'.
                const string Query = "UPDATE user_todo_list SET rejected_ind = @rejected_ind, modified_by = @modified_by, modify_timestamp = getdate() WHERE task_id = @task_id ";

                dbClient.ExecuteNonQuery(
                    Query,
                    new SmartParam("@rejected_ind", TaskEnumConverter.ToIndicator(true)),
                    new SmartParam("@modified_by", Session.UserId),
                    new SmartParam("@task_id", taskId));
            }
        }

        /// <summary>
        /// Sets a flag for the read status of a task, designating whether the task has been read or not.
        /// </summary>
        /// <param name="taskId">The unique task id.</param>
        [OperationBehavior(TransactionScopeRequired = false)]
        public void SetReadFlag(Guid taskId)
        {
            using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                // This only ever sets the flag to read. Nothing else in this class sets an
                // existing task back to unread.
                const string Query = "UPDATE user_todo_list SET read_flag = @read_flag, modified_by = @modified_by, modify_timestamp = getdate() WHERE task_id = @task_id ";

                dbClient.ExecuteNonQuery(
                    Query,
                    new SmartParam("@read_flag", TaskEnumConverter.ToIndicator(true)),
                    new SmartParam("@modified_by", Session.UserId),
                    new SmartParam("@task_id", taskId));
            }
        }

        /// <summary>
        /// Gets a master list of favorite task recipients.
        /// </summary>
        /// <param name="groups">The workgroups used to resolve group favorite names.</param>
        /// <returns>A list of task favorites.</returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<TaskFavorite> GetFavorites(IEnumerable<TaskWorkgroup> groups)
        {
            // Each stored preference string holds space-separated tokens. A token is 'G' followed
            // by a workgroup id, or any other first character followed by a user id.
            IEnumerable<string> favorites = PreferenceHelper.GetUserPreferences<string>("TaskRecipFavorites", Session.EnterpriseId, Session.PracticeId, Session.UserId);
            var favCollection = new List<TaskFavorite>();

            foreach (string favorite in favorites)
            {
                // Tokens shorter than two characters are skipped. Everything after the first
                // character goes through Convert.ToInt32, which throws on non-numeric text.
                // Example: "G12 34" gives group 12, named from groups, and user 34, named "Last,
                // First" from the user cache. An id with no match leaves Name null.
                favCollection.AddRange(from f in favorite.Split(' ').Where((line) => !string.IsNullOrEmpty(line) && line.Length > 1).Select((line) => new { line, isGroup = line[0] == 'G' }).Select((g) => new { g, id = Convert.ToInt32(g.line.Substring(1, g.line.Length - 1)) }) select new TaskFavorite { FavoriteId = f.id, Name = f.g.isGroup ? groups.Where((grp) => grp.GroupId == f.id).Select((grp) => grp.Name).FirstOrDefault() : ListCache.Lists.Users.Where((user) => user.UserId == f.id).Select((user) => user.LastName + ", " + user.FirstName).FirstOrDefault(), IsGroup = f.g.isGroup });
            }
            
            return favCollection;
        }
        #endregion
        #region Categories

        /// <summary>
        /// Returns a master list of task categories.
        /// </summary>
        /// <returns>A list of task categories.</returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<TaskCategory> GetCategoriesMaster()
        {
            using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                // Only categories with delete_ind 'N' are returned, in name order. The result is
                // built from the reader by EntityHelper inside both using blocks.
                const string Sql = "SELECT categ_id, categ_name FROM todo_categ_list WHERE delete_ind = 'N' ORDER BY categ_name ";

                using (SmartDataTable reader = new SmartDataTable(Sql, dbClient))
                {
                    return new EntityHelper<TaskCategory>(reader);
                }
            }
        }

        /// <summary>
        /// Returns a list of categories associated with a specific task.
        /// </summary>
        /// <param name="taskId">The unique id of the task.</param>
        /// <returns>A list of task categories.</returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<Guid> GetCategoriesByTask(Guid taskId)
        {
            using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                // Returns only the category ids linked to the task; no names are joined in.
                const string Sql = "SELECT categ_id FROM todo_categ_xref WHERE task_id = @task_id ";

                var categories = new List<Guid>();
                using (SmartDataTable reader = new SmartDataTable(Sql, dbClient, new SmartParam("@task_id", taskId)))
                {
                    foreach (SmartRow row in reader)
                    {
                        Guid guid = row["categ_id"].GetSysGuid();
                        categories.Add(guid);
                    }
                }
                
                return categories;
            }
        }

        /// <summary>
        /// Updates the categories of a task.
        /// </summary>
        /// <param name="taskId">The unique id of the task.</param>
        /// <param name="categories">A list of task categories.</param>
        [OperationBehavior(TransactionScopeRequired = false)]
        public void UpdateCategories(Guid taskId, List<Guid> categories)
        {
            using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                // Every category link is deleted, then each given Guid is inserted. A null or
                // empty list leaves the task with no categories.
                string query = "DELETE FROM todo_categ_xref WHERE task_id = @task_id ";
                dbClient.ExecuteNonQuery(
                    query,
                    new SmartParam("@task_id", taskId));
                if (categories != null)
                {
                    query = "INSERT INTO todo_categ_xref (categ_id, task_id) VALUES (@categ_id, @task_id)";
                    foreach (var category in categories)
                    {
                        dbClient.ExecuteNonQuery(
                            query,
                            new SmartParam("@categ_id", category),
                            new SmartParam("@task_id", taskId));
                    }
                }
            }
        }
        #endregion
        #region Tabs
        /// <summary>
        /// Gets the clinical tasking tabs for the current user.
        /// </summary>
        /// <returns>A list of tasking tabs.</returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<TaskTab> GetTabs()
        {
            using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                // The outer joins yield one row per tab and category, or a single row with null
                // category columns for a tab that has none. Tabs belong to the session user and
                // arrive in tab_order.
                const string Sql = "SELECT t.tab_id, t.tab_name, x.categ_id, c.categ_name FROM todo_tabs t LEFT OUTER JOIN todo_tab_xref x ON t.tab_id = x.tab_id LEFT OUTER JOIN todo_categ_list c ON x.categ_id = c.categ_id WHERE t.user_id = @user_id ORDER BY t.tab_order ";

                var tabs = new List<TaskTab>();
                using (SmartDataTable reader = new SmartDataTable(Sql, dbClient, new SmartParam("@user_id", Session.UserId)))
                {
                    foreach (SmartRow row in reader)
                    {
                        var tabId = row["tab_id"].GetSysGuid();
                        // Rows are grouped by tab_id with a linear search, so a tab seen again is
                        // extended, not duplicated. Example: tab T with categories C1 and C2
                        // arrives as two rows and ends as one TaskTab holding two categories.
                        var tab = tabs.Find((t) => t.UniqueId == tabId);
                        bool tabExists = tab != null;
                        if (!tabExists)
                        {
                            tab = new TaskTab() { UniqueId = tabId, Name = row["tab_name"].GetString(), Categories = new List<TaskCategory>() };
                        }
                        
                        // The null check gives a tab with no categories an empty list instead of a
                        // blank category.
                        if (!row["categ_id"].IsNull)
                        {
                            var category = new TaskCategory() { UniqueId = row["categ_id"].GetSysGuid(), Name = row["categ_name"].GetString() };
                            // The cast succeeds because every tab built above starts with a
                            // List<TaskCategory>.
                            List<TaskCategory> cats = tab.Categories as List<TaskCategory>;
                            if (cats != null)
                            {
                                cats.Add(category);
                            }
                        }

                        // Adding a tab only on first sight keeps tabs in the order of their first
                        // row, which follows tab_order.
                        if (!tabExists)
                        {
                            tabs.Add(tab);
                        }
                    }
                }

                return tabs;
            }
        }
        #endregion
        #region Groups

        /// <summary>
        /// Gets a list of workgroups that the user can assign recipients to for a task.
        /// </summary>
        /// <returns>A collection of task workgroups.</returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<TaskWorkgroup> GetWorkgroups()
        {
            using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                // Only non-deleted groups of the session's enterprise and practice are returned,
                // with id zero or above and type null or 1. The deleted-user test sits in the join
                // condition, so a group whose members are all deleted still appears with a null
                // user_id. Rows come ordered by group name, id and member last name.
                const string Sql = "SELECT G.workgroup_id, G.workgroup_name, G.workgroup_desc, P.user_id FROM task_workgroup_mstr G LEFT OUTER JOIN task_workgroup_user_xref X ON G.workgroup_id = X.workgroup_id LEFT OUTER JOIN user_mstr P ON X.user_id = P.user_id AND P.delete_ind = 'N' WHERE G.delete_ind = 'N' AND (G.enterprise_id = @enterprise_id AND G.practice_id = @practice_id) AND G.workgroup_id >= 0 AND (G.workgroup_type IS NULL OR G.workgroup_type = 1) ORDER BY G.workgroup_name, G.workgroup_id, P.last_name";

                var groups = new List<TaskWorkgroup>();
                using (SmartDataTable reader = new SmartDataTable(Sql, dbClient, new SmartParam("@enterprise_id", Session.EnterpriseId), new SmartParam("@practice_id", Session.PracticeId)))
                {
                    foreach (SmartRow row in reader)
                    {
                        var groupId = row["workgroup_id"].GetInt32();
                        // Groups are assembled by workgroup_id the same way GetTabs assembles
                        // tabs, so each group appears once with its members in last-name order.
                        var group = groups.Find((g) => g.GroupId == groupId);
                        bool groupExists = group != null;
                        if (!groupExists)
                        {
                            group = new TaskWorkgroup() { GroupId = groupId, Name = row["workgroup_name"].GetString(), Description = row["workgroup_desc"].GetString(), Users = new List<SimpleUser>() };
                        }

                        if (!row["user_id"].IsNull)
                        {
                            var user = row["user_id"].GetInt32();
                            // Member details come from the user cache, not from user_mstr. A user
                            // missing from the cache is skipped, and SingleOrDefault throws if the
                            // cache holds two entries with the same id.
                            var u = ListCache.Lists.Users.SingleOrDefault((x) => x.UserId == user);
                            if (u != null)
                            {
                                List<SimpleUser> users = group.Users as List<SimpleUser>;
                                if (users != null)
                                {
                                    users.Add(new SimpleUser() { UserId = u.UserId, LastName = u.LastName, FirstName = u.FirstName, MiddleInitial = u.MiddleInitial });
                                }
                            }
                        }

                        if (!groupExists)
                        {
                            groups.Add(group);
                        }
                    }
                }

                return groups;
            }
        }
        #endregion
        #region User Responses and Group Responses

        /// <summary>
        /// Gets a list of user responses for a specific task.
        /// </summary>
        /// <param name="taskId">The unique task id.</param>
        /// <returns>A list of responses.</returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<UserResponse> GetUserResponses(Guid taskId)
        {
            using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                const string Sql = "SELECT assigned_to, responce_flag, responce_date FROM todo_assign WHERE task_id = @task_id ";

                var actions = new List<UserResponse>();
                using (SmartDataTable reader = new SmartDataTable(Sql, dbClient, new SmartParam("@task_id", taskId)))
                {
                    foreach (SmartRow row in reader)
                    {
                        var userId = row["assigned_to"].GetInt32();
                        // A null flag maps to TaskResponse.None and a null date to null. Non-null
                        // flags are decoded with the same true argument that SetAcceptedFlag uses
                        // when writing this column.
                        var response = !row["responce_flag"].IsNull ? TaskEnumConverter.ToResponse(row["responce_flag"].GetChar(), true) : TaskResponse.None;
                        DateTime? date = row["responce_date"].IsNull ? null : new DateTime?(row["responce_date"].GetDateTime());
                        var userRes = new UserResponse() { UserId = userId, Response = response, Date = date };
                        actions.Add(userRes);
                    }
                }

                return actions;
            }
        }

        /// <summary>
        /// Gets a list of group responses for a specific task.
        /// </summary>
        /// <param name="taskId">The unique task id.</param>
        /// <returns>A list of responses.</returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<GroupResponse> GetGroupResponses(Guid taskId)
        {
            using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                // The inner joins keep only non-deleted groups whose members exist in user_mstr,
                // with one row per member per assigned group. The left join adds each member's
                // response, if there is one. Rows are ordered by user, so members of different
                // groups arrive interleaved.
                const string Sql = "SELECT A.group_id, A.response AS group_response, P.user_id, R.response AS user_response, R.create_timestamp FROM group_assign A INNER JOIN task_workgroup_mstr G ON G.workgroup_id = A.group_id AND G.delete_ind = 'N' INNER JOIN task_workgroup_user_xref M ON M.workgroup_id = G.workgroup_id INNER JOIN user_mstr P ON P.user_id = M.user_id LEFT OUTER JOIN user_response R ON A.task_id = R.task_id AND P.user_id = R.user_id WHERE A.task_id = @task_id ORDER by P.user_id, R.response DESC ";

                var actions = new List<GroupResponse>();
                using (SmartDataTable reader = new SmartDataTable(Sql, dbClient, new SmartParam("@task_id", taskId)))
                {
                    foreach (SmartRow row in reader)
                    {
                        var groupId = row["group_id"].GetInt32();
                        // Because of that ordering, each group is found by id in the list built so
                        // far rather than by watching for a change of group_id. Example: rows
                        // (g1,u1), (g2,u1), (g1,u2) give g1 with u1 and u2, and g2 with u1.
                        var groupRes = actions.Find((g) => g.GroupId == groupId);
                        bool groupResExists = groupRes != null;
                        if (!groupResExists)
                        {
                            // The group's own response is taken from its first row. The group code
                            // is decoded with false and the user code with true, matching the
                            // arguments the writers use.
                            groupRes = new GroupResponse() { GroupId = groupId, Response = !row["group_response"].IsNull ? TaskEnumConverter.ToResponse(row["group_response"].GetChar(), false) : TaskResponse.None, UserResponses = new List<UserResponse>() };
                        }

                        var userRes = new UserResponse();
                        userRes.UserId = row["user_id"].GetInt32();
                        userRes.Response = !row["user_response"].IsNull ? TaskEnumConverter.ToResponse(row["user_response"].GetChar(), true) : TaskResponse.None;
                        // The date is the response row's create_timestamp. A member who has not
                        // responded gets None and a null date.
                        userRes.Date = row["create_timestamp"].IsNull ? (DateTime?)null : row["create_timestamp"].GetDateTime();

                        List<UserResponse> userResponses = groupRes.UserResponses as List<UserResponse>;
                        if (userResponses != null)
                        {
                            userResponses.Add(userRes);
                        }

                        if (!groupResExists)
                        {
                            actions.Add(groupRes);
                        }
                    }
                }

                return actions;
            }
        }

        /// <summary>
        /// Updates the group responses for a group assigned task.
        /// </summary>
        /// <param name="taskId">The unique task id.</param>
        /// <param name="groupResponses">Updated group responses.</param>
        /// <param name="taskOwnerId">The id of the current task owner.</param>
        [OperationBehavior(TransactionScopeRequired = false)]
        public void UpdateGroupResponses(Guid taskId, IEnumerable<GroupResponse> groupResponses, int taskOwnerId)
        {
            using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                // An accepting user_response row is recorded for taskOwnerId before any group rows
                // change.
                string query = "INSERT INTO user_response (task_id, user_id, response, created_by, modified_by, create_timestamp, modify_timestamp) VALUES (@task_id, @user_id, @response, @created_by, @modified_by, getdate(), getdate())";
                dbClient.ExecuteNonQuery(
                    query,
                    new SmartParam("@task_id", taskId),
                    new SmartParam("@user_id", taskOwnerId),
                    new SmartParam("@response", TaskEnumConverter.ToChar(TaskResponse.Accept, true)),
                    new SmartParam("@created_by", Session.UserId),
                    new SmartParam("@modified_by", Session.UserId));

                // Every group assignment of the task is first set to the reject code, and the
                // listed groups are then overwritten with the accept code. Example: groups 3, 7
                // and 9 are assigned and groupResponses holds 3 and 7; group 9 ends rejected.
                query = "UPDATE group_assign SET response = @response WHERE task_id = @task_id ";
                dbClient.ExecuteNonQuery(
                    query,
                    new SmartParam("@response", TaskEnumConverter.ToChar(TaskResponse.Reject, false)),
                    new SmartParam("@task_id", taskId));

                // Only GroupId is read from each element. The ids are formatted with the invariant
                // culture and joined with commas, so 3 and 7 give "3,7". The IN list needs at
                // least one id to be valid SQL.
                string groups = String.Join(",", groupResponses.Select((x) => x.GroupId.ToString(CultureInfo.InvariantCulture)).ToArray());
                query = string.Format("UPDATE group_assign SET response = @response, modified_by = @modified_by, modify_timestamp = getdate() WHERE task_id = @task_id AND group_id IN ( {0} ) ", groups);
                dbClient.ExecuteNonQuery(
                    query,
                    new SmartParam("@response", TaskEnumConverter.ToChar(TaskResponse.Accept, false)),
                    new SmartParam("@modified_by", Session.UserId),
                    new SmartParam("@task_id", taskId));
            }
        }
        #endregion
        #region Private Methods

        /// <summary>
        /// Gets a list of fields from todo tables used for creating the task select query.
        /// </summary>
        /// <param name="share">Whether the patient share filter columns are included.</param>
        /// <param name="personAlias">The alias of the person table.</param>
        /// <param name="privacyAlias">The alias of the patient table.</param>
        /// <param name="exclusionAlias">The alias of the user person filter table.</param>
        /// <returns>A created select query.</returns>
        private static string GetTaskSelectSql(bool share, string personAlias, string privacyAlias, string exclusionAlias)
        {
            // {0} is the person alias for the name columns, and {1} the patient alias for
            // privacy_level and patient_id. With P and PA this yields P.last_name …
            // PA.privacy_level, PA.person_id as patient_id. With U for both it yields U.person_id
            // as patient_id until the rename below.
            string fields = String.Format("U.enterprise_id, U.practice_id, U.user_id, U.task_id, U.task_priority, U.task_completed, U.task_due_date, U.task_subj, U.task_desc, U.task_assgn, U.task_owner, U.task_deleted, U.read_flag, U.rejected_ind, U.pat_acct_id, U.pat_enc_id, U.pat_item_type, U.pat_item_id, U.pat_item_desc, {0}.last_name, {0}.first_name, {0}.middle_name, U.created_by, U.modified_by, U.create_timestamp, U.modify_timestamp, {1}.privacy_level, {1}.person_id as patient_id", personAlias, privacyAlias);

            // The derived table of a limited query already exposes the patient_id column
            if (privacyAlias != null && privacyAlias == "U")
            {
                // This turns "U.person_id as patient_id" into "U.patient_id", because the derived
                // table only has patient_id. Only the U alias triggers the rename.
                fields = fields.Replace("U.person_id as patient_id", "U.patient_id");
            }

            if (share)
            {
                // The indicators are appended only when share is true, so the row holds them
                // exactly when FillTaskFromReader is told to read them.
                fields += String.Format(", {0}.incl_ind, {0}.excl_ind", exclusionAlias);
            }

            return fields;
        }
        
        /// <summary>
        /// Fills a task from a row.
        /// </summary>
        /// <param name="task">The task to fill.</param>
        /// <param name="row">The row to read.</param>
        /// <param name="share">Whether the patient share filter columns are present.</param>
        /// <param name="dbClient">The database client used for additional lookups.</param>
        private void FillTaskFromReader(ToDoTask task, SmartRow row, bool share, DatabaseClient dbClient)
        {
            // The mapper reads only columns that GetTaskSelectSql emits. incl_ind and excl_ind
            // exist only when share is true, so they are read only under that flag.
            task.EnterpriseId = row["enterprise_id"].GetString();
            task.PracticeId = row["practice_id"].GetString();
            // A null user_id maps to 0 and a null task_owner to null. The created_by, modified_by,
            // priority and date columns are read without a null check.
            task.UserId = !row["user_id"].IsNull ? row["user_id"].GetInt32() : 0;
            task.UniqueId = row["task_id"].GetSysGuid();
            task.Priority = TaskEnumConverter.ToPriority(row["task_priority"].GetInt32());
            // The flag columns are strings, each decoded by TaskEnumConverter.ToBool.
            task.IsCompleted = TaskEnumConverter.ToBool(row["task_completed"].GetString());
            task.DueDate = row["task_due_date"].GetDateTime();
            task.Subject = row["task_subj"].GetString();
            task.Description = row["task_desc"].GetString();
            task.OwnerId = row["task_owner"].IsNull ? (int?)null : row["task_owner"].GetInt32();
            task.IsDeleted = TaskEnumConverter.ToBool(row["task_deleted"].GetString());
            task.IsRead = TaskEnumConverter.ToBool(row["read_flag"].GetString());
            task.IsRejected = TaskEnumConverter.ToBool(row["rejected_ind"].GetString());
            task.AttachedPersonId = row["pat_acct_id"].IsNull ? (Guid?)null : row["pat_acct_id"].GetSysGuid();
            task.AttachedEncounterId = row["pat_enc_id"].IsNull ? (Guid?)null : row["pat_enc_id"].GetSysGuid();
            // A null item type maps to PatientItemType.None, which also means the template lookup
            // below is skipped.
            task.AttachedItemType = !row["pat_item_type"].IsNull ? TaskEnumConverter.ToItemType(row["pat_item_type"].GetChar()) : PatientItemType.None;
            task.AttachedItemId = row["pat_item_id"].GetString();
            task.AttachedItemDescription = row["pat_item_desc"].GetString();
            task.AttachedPersonLastName = row["last_name"].GetString();
            task.AttachedPersonFirstName = row["first_name"].GetString();
            task.AttachedPersonMiddleName = row["middle_name"].GetString();
            task.CreatedBy = row["created_by"].GetInt32();
            task.CreateTimestamp = row["create_timestamp"].GetDateTime();
            task.ModifiedBy = row["modified_by"].GetInt32();
            task.ModifyTimestamp = row["modify_timestamp"].GetDateTime();
            // patient_id is non-null only when the attached person has a patient row in the
            // session's enterprise and practice. A person without one does not count as an
            // assigned patient.
            task.IsAssignedToPatient = !row["patient_id"].IsNull;

            // A null task_assgn means not assigned and no status. Otherwise the code character
            // sets IsAssigned and, together with the rejected and completed flags read above, the
            // Status; those two flags must therefore be set first.
            if (row["task_assgn"].IsNull)
            {
                task.IsAssigned = false;
                task.Status = TaskStatus.None;
            }
            else
            {
                char assigned = row["task_assgn"].GetChar();
                task.IsAssigned = TaskEnumConverter.IsAssigned(assigned);
                task.Status = TaskEnumConverter.ToStatus(assigned, task.IsRejected, task.IsCompleted);
            }

            // A null privacy_level, as when no patient row matched, becomes 0.
            task.PrivacyLevel = !row["privacy_level"].IsNull ? row["privacy_level"].GetInt32() : 0;
            if (share)
            {
                // The indicators are read only under share and only when a non-empty person id is
                // attached. Otherwise IncludeInd and ExcludeInd keep their initial values.
                if (task.AttachedPersonId.HasValue)
                {
                    // Tasks that are assigned to the patient will have a personId; otherwise, they will not and the privacy logic does not apply.
                    if (task.AttachedPersonId != null && task.AttachedPersonId != Guid.Empty)
                    {
                        task.IncludeInd = row["incl_ind"].GetString();
                        task.ExcludeInd = row["excl_ind"].GetString();
                    }
                }
            }
            // A template item costs one extra query per task on the caller's client. GetTasks
            // keeps that client open while it iterates its rows.
            if (task.AttachedItemType == PatientItemType.Template)
            {
                task.AttachedTemplateType = TemplateType.None;
                List<SmartParam> parameters = new List<SmartParam>();
                // The string AttachedItemId is passed as the template id parameter.
                parameters.Add(new SmartParam("@templateId", task.AttachedItemId, ParameterDirection.Input));
                string templateName = string.Empty;
                using (SmartDataTable reader = new SmartDataTable("SELECT template_name FROM templates where template_id = @templateId", dbClient, parameters.ToArray()))
                {
                    // A missing template leaves the name empty. An empty name matches none of the
                    // names below, so the type stays TemplateType.None.
                    if (reader.Count > 0)
                        templateName = reader[0]["template_name"].ToString().Trim().ToLower();

                    // The name is trimmed and lowercased first, so the stored name's case and
                    // padding do not affect the match. Any unlisted name keeps TemplateType.None.
                    if (templateName == "telephone_med_quest")
                        task.AttachedTemplateType = TemplateType.QuestionTemplate;
                    else if (templateName == "telephone_med_mngt")
                        task.AttachedTemplateType = TemplateType.MedManagementTemplate;
                    else if (templateName == "telephone_outgoing")
                        task.AttachedTemplateType = TemplateType.OutgoingNotesTemplate;
                    else if (templateName == "telephoneother")
                        task.AttachedTemplateType = TemplateType.OtherTemplate;
                }
            }
            else
                task.AttachedTemplateType = TemplateType.None;
        }

        /// <summary>
        /// Returns an assigned status code.
        /// </summary>
        /// <param name="assignedUsers">A list of users.</param>
        /// <param name="assignedGroups">A list of groups.</param>
        /// <returns>An assigned status code.</returns>
        private static char GetAssignedStatus(IEnumerable<int> assignedUsers, IEnumerable<int> assignedGroups)
        {
            // Users and groups are counted together, and a null list counts as zero. Exactly one
            // recipient gives TaskAssigned.Yes, for example one group and no users. Two or more in
            // any mix give TaskAssigned.Group, and none gives a space character.
            int count = (assignedUsers != null ? assignedUsers.Count() : 0) + (assignedGroups != null ? assignedGroups.Count() : 0);
            if (count == 1)
            {
                return TaskAssigned.Yes;
            }
            
            if (count > 1)
            {
                return TaskAssigned.Group;
            }

            return ' ';
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Disposes of any unmanaged resources.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion
    }
}

/*
 * Implements the notification contract by querying the main database, with each method opening its
 * own DatabaseClient from the shared settings and closing it before returning. The approval queue
 * method first reads the practice's signoff_map to choose the lab flag and provider type, then
 * runs the ng_provider_approval_queue stored procedure with extra parameters that the schema
 * validator says the procedure has. Inbox and prescription listings go through GaldaRel collection
 * types over a ClientDatabaseConnection, while tasks and refill requests run SQL text and map each
 * row by hand. The class declares no fields, so calls do not depend on each other's order.
 */
using GalraNo.Contract.ClinicalTasking;
using GalraNo.Contract.Mobile.Notifications;
using GalraNo.Contract.Mobile.PatientPortal;
using GalraNo.Contract.ProviderApprovalQueue;
using GalraNo.Core;
using GalraNo.Data;
using GalraNo.DataAccess.ClinicalTasking;
using GalraNo.iFX.Data.Entity;
using GalraNo.iFX.Data.Schema;
using GalraNo.GaldaRel.Communications;
using RenvoVo.Server;
using GalraNo.GaldaRel.Data;
using GalraNo.GaldaRel.Medications;
using GalraNo.GaldaRel.Practice;
using System;
using System.Collections.Generic;
using System.Linq;
using SettingStore = GalraNo.iFX.Core.Settings;

namespace GalraNo.DataAccess.Mobile.Notifications
{
    [IxlaTra]
    [InProcServiceBehavior]
    public class NotificationsDataAccess : InProcServiceBase, INotificationsDataAccess
    {
        /// <summary>
        /// Builds the pending sign-off queue for one provider in one practice. It reads the
        /// practice's signoff_map to set the lab flag and provider type, combines them with the
        /// caller's permissions, and passes them to ng_provider_approval_queue. The procedure's
        /// parameter list is extended with whichever optional names that procedure declares in this
        /// database.
        /// </summary>
        public IEnumerable<QueueItem> GetProviderApprovalQueueItems(string enterpriseId, string practiceId, Guid providerId, bool viewImagesAllowed, bool viewLabOrdersAllowed)
        {
            using (var db = new DatabaseClient(InstanceMgr.ProcessInstance, SettingStore.MainDbDriver, SettingStore.MainDbConnectionString))
            {
                // These defaults are used when signoff_map has no row of type 'L' in first place:
                // lab sign-off stays off and the provider type stays 'E'.
                bool enableEncounterNotesSignOff = false;
                var encounterNotesMode = 'E';
                // Sorting by item_type ascending puts an 'L' row ahead of a 'P' row, and the index
                // checks below depend on that order.
                var sql = "SELECT item_type, item_name FROM signoff_map WHERE (item_type = 'L' OR item_type = 'P') and practice_id = @practiceId ORDER BY item_type ASC";

                using (var smd = new SmartDataTable(sql, db, new SmartParam("@practiceId", practiceId)))
                {
                    // Lab sign-off is turned on only when the first row is 'L'. For example, rows
                    // ('L', x) and ('P', 'O') give true and 'O'. A practice with only a 'P' row
                    // gets false and keeps 'E', because that row is at index 0 and the mode is
                    // never read.
                    if (smd.Count > 0 && string.CompareOrdinal(smd[0]["item_type"].GetString(), "L")==0)
                    {
                        enableEncounterNotesSignOff = true;
                        if (smd.Count > 1)
                        {
                            string encNotesMode = smd[1]["item_name"].GetString();
                            // Only "E" or "*" in the second row's item_name maps to 'E'. Any other
                            // value maps to 'O'.
                            encounterNotesMode = encNotesMode == "E" || encNotesMode == "*" ? 'E' : 'O';
                        }
                    }
                }

                // These parameter names have no '@' and match the right-hand tokens in the EXEC
                // text below. Sign-off status is fixed to 'P', documents and notes are always
                // requested, and images and ICS both follow viewImagesAllowed. Labs need both
                // viewLabOrdersAllowed and the practice's lab sign-off, and allPracticesFlag is
                // always false.
                SmartParam[] parameters =
                {
                    new SmartParam("enterpriseId", enterpriseId),
                    new SmartParam("practiceId", practiceId),
                    new SmartParam("providerId", providerId),
                    new SmartParam("signoffStatus", 'P'),
                    new SmartParam("useDocumentsFlag", true),
                    new SmartParam("useNotesFlag", true),
                    new SmartParam("useImagesFlag", viewImagesAllowed),
                    new SmartParam("useIcsFlag", viewImagesAllowed),
                    new SmartParam("useLabsFlag", viewLabOrdersAllowed && enableEncounterNotesSignOff),
                    new SmartParam("providerType", encounterNotesMode),
                    new SmartParam("allPracticesFlag", false)
                };

                var schemaValidator = new DatabaseSchemaValidator();

                const string BASE_PROVIDER_APPROVALQUEUE_QUERY = @"EXEC ng_provider_approval_queue @pi_enterprise_id = enterpriseId, 
                                                      @pi_practice_id = practiceId, 
                                                      @pi_provider_id = providerId, 
                                                      @pi_all_practices_flag = allPracticesFlag, 
                                                      @pi_signoff_status = signoffStatus, 
                                                      @pi_use_documents_flag = useDocumentsFlag, 
                                                      @pi_use_notes_flag = useNotesFlag, 
                                                      @pi_use_images_flag = useImagesFlag, 
                                                      @pi_use_ics_flag = useIcsFlag, 
                                                      @pi_use_labs_flag = useLabsFlag,
                                                      @pi_provider_type = providerType";

                // Each of the four optional names is appended with a literal 0 only if
                // ValidateStoredProcSchema returns true for it on ng_provider_approval_queue, so
                // the same text runs whether or not the procedure declares them. For example, if
                // only @pi_use_reports_flag and @pi_use_hie_flag pass, the text ends with ",
                // @pi_use_reports_flag = 0, @pi_use_hie_flag = 0". If none pass, the base text is
                // used unchanged. The array order sets the order of the appended names.
                string parameterizedSql =
                    new[] {"@pi_include_exclude_flag", "@pi_current_user_id", "@pi_use_reports_flag", "@pi_use_hie_flag" }
                        .Where(p => schemaValidator.ValidateStoredProcSchema("ng_provider_approval_queue", p))
                        .Aggregate(BASE_PROVIDER_APPROVALQUEUE_QUERY, (current, param) => $"{current}, {param} = 0");

                using (var smd = new SmartDataTable(parameterizedSql, db, parameters))
                {
                    return new EntityHelper<QueueItem>(smd);
                }
            }
        }

        /// <summary>
        /// Lists the user's messages in the practice, leaving out those flagged deleted and putting
        /// the newest ReceivedWhen first. Only the fields a listing shows are copied into each
        /// MessageListing.
        /// </summary>
        public IEnumerable<MessageListing> GetInboxItems(string practiceId, string userId)
        {
            using (var mainDb = new DatabaseClient(InstanceMgr.ProcessInstance, SettingStore.MainDbDriver, SettingStore.MainDbConnectionString))
            using (var clientDb = new ClientDatabaseConnection(mainDb, false))
            using (var messages = GaldaRelCommunicationsCollection.GetEmrPracticeItemsLightWeight(clientDb, practiceId, userId, false, false, false))
            {
                // The result is materialized before the using blocks dispose the collection and
                // the connections. Guid.Parse throws when a message Id is not a GUID.
                return messages.Where(m => !m.IsDeleted).OrderByDescending(m => m.ReceivedWhen)
                    .Select(m => new MessageListing
                    {
                        UniqueId = Guid.Parse(m.Id),
                        SenderId = m.SenderID,
                        Subject = m.Subject,
                        HighPriority = m.HighPriority,
                        ReceivedWhen = m.ReceivedWhen
                    }).ToList();
            }
        }

        /// <summary>
        /// Lists the prescription renewal requests routed to the user, newest RequestDate first.
        /// The practice built from practiceId supplies practice.Id to the next two constructors.
        /// The routing rules for the Prescription category feed the renewal collection, so the
        /// constructors must run in the order shown. A null or DateTime.MinValue date of birth or
        /// request date becomes an empty string. Otherwise the date of birth becomes a short date
        /// and the request date a full date-time, both in the current culture.
        /// </summary>
        public IEnumerable<PrescriptionListing> GetPrescriptionInboxItems(string practiceId, string userId)
        {
            using (var mainDb = new DatabaseClient(InstanceMgr.ProcessInstance, SettingStore.MainDbDriver,
                                                    SettingStore.MainDbConnectionString))
            {
                // These are declared outside the try so the finally block can dispose whatever was
                // created, even when a later constructor throws. The null-conditional calls skip
                // any object that was never assigned.
                ClientDatabaseConnection clientDb = null;
                GaldaRelPractice practice = null;
                UserRoutingRulesCollection rules = null;
                MedRenewalTransCollection items = null;

                try
                {
                    clientDb = new ClientDatabaseConnection(mainDb, false);
                    practice = new GaldaRelPractice(clientDb, practiceId);
                    rules = new UserRoutingRulesCollection(clientDb, userId, practice.Id, MessageCategories.Prescription);
                    items = new MedRenewalTransCollection(clientDb, userId, practice.Id, rules, false, false);

                    // The projection is materialized before the finally block below has run.
                    return items.OrderByDescending(m => m.RequestDate)
                                .Select(m => new PrescriptionListing
                                {
                                    Id = Guid.Parse(m.Id),
                                    PatientId = m.PatientId,
                                    PatientFirstName = m.PatientFirstName,
                                    PatientLastName = m.PatientLastName,
                                    PatientDOB = m.PatientDOB.HasValue && m.PatientDOB != DateTime.MinValue ? m.PatientDOB.Value.ToShortDateString() : string.Empty,
                                    RequestDate = m.RequestDate.HasValue && m.RequestDate != DateTime.MinValue ? m.RequestDate.Value.ToString() : string.Empty
                                }).ToList();
                }
                finally
                {
                    clientDb?.Dispose();
                    practice?.Dispose();
                    rules?.Dispose();
                    items?.Dispose();
                }
            }
        }

        public IEnumerable<ToDoTask> GetTaskItems(string enterpriseId, string practiceId, int userId)
        {
            var sql =
@"select u.enterprise_id, u.practice_id, u.user_id, u.task_id, u.task_priority, u.task_completed, u.task_due_date, u.task_subj, u.task_desc,
                            u.task_assgn, u.task_owner, u.task_deleted, u.read_flag, u.rejected_ind, u.pat_acct_id, u.pat_enc_id, u.pat_item_type, u.pat_item_id,
                            u.pat_item_desc, p.last_name, p.first_name, p.middle_name, u.created_by, u.modified_by, u.create_timestamp, u.modify_timestamp,
                            pa.privacy_level, pa.person_id as patient_id, x.incl_ind, x.excl_ind
                        from (user_todo_list u with (nolock) left outer join person p with (nolock) on u.pat_acct_id = p.person_id)
                        left outer join patient pa with (nolock) on (pa.person_id = p.person_id and pa.enterprise_id = @enterprise_id and pa.practice_id = @practice_id)
                        left outer join user_person_filter x with (nolock) on  (x.person_id = p.person_id and x.user_id = @user_id and x.enterprise_id = @enterprise_id and x.practice_id = @practice_id)
                        where ((u.user_id = @user_id and (u.task_assgn is null or u.task_assgn = '')) or
                        	   (u.task_owner = @user_id and u.task_assgn = 'A')) and
                        	  (u.task_deleted is null or u.task_deleted = 'N' or u.task_deleted = '0') and
                        	  u.task_completed = '0'
                        union select distinct u.enterprise_id, u.practice_id, u.user_id, u.task_id, u.task_priority, u.task_completed, u.task_due_date, u.task_subj,
                            u.task_desc, u.task_assgn, u.task_owner, u.task_deleted, u.read_flag, u.rejected_ind, u.pat_acct_id, u.pat_enc_id, u.pat_item_type,
                            u.pat_item_id, u.pat_item_desc, p.last_name, p.first_name, p.middle_name, u.created_by, u.modified_by, u.create_timestamp,
                            u.modify_timestamp, pa.privacy_level, pa.person_id as patient_id, x.incl_ind, x.excl_ind
                        from (user_todo_list u with (nolock) left outer join person p with (nolock) on u.pat_acct_id = p.person_id)
                        left outer join patient pa with (nolock) on (pa.person_id = p.person_id and pa.enterprise_id = @enterprise_id and pa.practice_id = @practice_id)
                        left outer join todo_assign a with (nolock) on (u.task_id = a.task_id and a.assigned_to = @user_id)
                        left outer join group_assign t with (nolock) on (u.task_id = t.task_id and t.response is null)
                        left outer join user_response r with (nolock) on (r.task_id = t.task_id and r.user_id = @user_id)
                        left outer join task_workgroup_mstr g with (nolock) on t.group_id = g.workgroup_id
                        left outer join task_workgroup_user_xref m with (nolock) on (m.workgroup_id = g.workgroup_id and m.user_id = @user_id)
                        left outer join user_person_filter x with (nolock) on (x.person_id = p.person_id and x.user_id = @user_id and x.enterprise_id = @enterprise_id and x.practice_id = @practice_id)
                        where (m.user_id is not null or a.assigned_to is not null) and
                        	  (u.task_assgn = 'G' or u.task_assgn = 'Y' or u.task_assgn = 'A') and
                        	  (a.responce_flag is null or a.responce_flag = 'A') and
                        	  (r.response is null or r.response = 'A') and 
                        	  (u.task_deleted is null or u.task_deleted = 'N' or u.task_deleted = '0') and
                        	  u.task_completed = '0' and u.user_id <> @user_id
                        order by u.task_due_date desc, u.task_completed, u.task_priority, u.create_timestamp";

            // These names keep the '@' prefix used in the SQL text, and @user_id is bound as an
            // int for every user comparison.
            SmartParam[] parameters =
            {
                new SmartParam("@enterprise_id", enterpriseId),
                new SmartParam("@practice_id", practiceId),
                new SmartParam("@user_id", userId)
            };

            using (var db = new DatabaseClient(InstanceMgr.ProcessInstance, SettingStore.MainDbDriver, SettingStore.MainDbConnectionString))
            using (var smd = new SmartDataTable(sql, db, parameters))
            {
                // The row projection is materialized before smd and db are disposed.
                return smd.Select(row =>
                {
                    // Only some columns are null-checked. A null user_id, pat_item_type or
                    // privacy_level becomes 0, and a null task_owner, pat_acct_id or pat_enc_id
                    // becomes null. The other columns are read directly. IsAssignedToPatient is
                    // true only when the patient join matched, meaning the attached person is a
                    // patient in the same enterprise and practice.
                    var item = new ToDoTask
                    {
                        EnterpriseId = row["enterprise_id"].GetString(),
                        PracticeId = row["practice_id"].GetString(),
                        UserId = row["user_id"].IsNull ? 0 : row["user_id"].GetInt32(),
                        Priority = TaskEnumConverter.ToPriority(row["task_priority"].GetInt32()),
                        IsCompleted = TaskEnumConverter.ToBool(row["task_completed"].GetString()),
                        DueDate = row["task_due_date"].GetDateTime(),
                        Subject = row["task_subj"].GetString(),
                        Description = row["task_desc"].GetString(),
                        OwnerId = row["task_owner"].IsNull ? null : (int?)row["task_owner"].GetInt32(),
                        IsDeleted = TaskEnumConverter.ToBool(row["task_deleted"].GetString()),
                        IsRead = TaskEnumConverter.ToBool(row["read_flag"].GetString()),
                        IsRejected = TaskEnumConverter.ToBool(row["rejected_ind"].GetString()),
                        AttachedPersonId = row["pat_acct_id"].IsNull ? null : (Guid?)row["pat_acct_id"].GetSysGuid(),
                        AttachedEncounterId = row["pat_enc_id"].IsNull ? (Guid?)null : row["pat_enc_id"].GetSysGuid(), 
                        AttachedItemType = row["pat_item_type"].IsNull ? 0 : (PatientItemType)TaskEnumConverter.ToItemType(row["pat_item_type"].GetChar()),
                        AttachedItemId = row["pat_item_id"].GetString(),
                        AttachedItemDescription = row["pat_item_desc"].GetString(),
                        AttachedPersonLastName = row["last_name"].GetString(),
                        AttachedPersonFirstName = row["first_name"].GetString(),
                        AttachedPersonMiddleName = row["middle_name"].GetString(),
                        CreatedBy = row["created_by"].GetInt32(),
                        CreateTimestamp = row["create_timestamp"].GetDateTime(),
                        ModifiedBy = row["modified_by"].GetInt32(),
                        ModifyTimestamp = row["modify_timestamp"].GetDateTime(),
                        IsAssignedToPatient = !row["patient_id"].IsNull,
                        PrivacyLevel = !row["privacy_level"].IsNull ? row["privacy_level"].GetInt32() : 0,
                        IncludeInd = row["incl_ind"].GetString(),
                        ExcludeInd = row["excl_ind"].GetString()
                    };

                    // A null assignment code means the task is treated as unassigned with no
                    // status, and no converter is called for it.
                    if (row["task_assgn"].IsNull)
                    {
                        item.IsAssigned = false;
                        item.Status = TaskStatus.None;
                    }
                    else
                    {
                        // ToStatus also depends on IsRejected and IsCompleted, which the
                        // initializer above has already set, so this step must stay after it.
                        var character = row["task_assgn"].GetChar();
                        item.IsAssigned = TaskEnumConverter.IsAssigned(character);
                        item.Status = TaskEnumConverter.ToStatus(character, item.IsRejected, item.IsCompleted);
                    }

                    return item;
                }).ToList();
            }
        }

        /// <summary>
        /// Returns the provider's refill requests that have no response and whose workflow task is
        /// still open: not completed, item type 'R' or 'U', and not deleted. The WHERE clause tests
        /// columns of t, so a request with no matching user_todo_list row is dropped even though
        /// the join is a left join.
        /// </summary>
        public IEnumerable<PharmacyRefillRequest> GetPharmacyRefillRequests(Guid providerId)
        {
            var sql = @"select r.request_id, r.workflow_task_id, r.create_timestamp
                        from rx_refill_request r
                        left join user_todo_list t on t.task_id = r.workflow_task_id
                        where r.refill_response is null and t.task_completed = 0 and (t.pat_item_type = 'R' or t.pat_item_type = 'U') and (t.task_deleted is null or t.task_deleted = 'N' or t.task_deleted = '0') and r.provider_id = @providerId";

            using (var db = new DatabaseClient(InstanceMgr.ProcessInstance, SettingStore.MainDbDriver, SettingStore.MainDbConnectionString))
            using (var smd = new SmartDataTable(sql, db, new SmartParam("@providerId", providerId)))
            {
                // The projection is materialized before the connection is disposed.
                return smd.Select(row => new PharmacyRefillRequest
                {
                    RequestId = row["request_id"].GetSysGuid(),
                    WorkflowTaskId = row["workflow_task_id"].IsNull ? (Guid?)null : row["workflow_task_id"].GetSysGuid(),
                    CreateTimestamp = row["create_timestamp"].GetDateTime()
                }).ToList();
            }
        }

        /// <summary>
        /// Nothing needs releasing here, because every method opens and disposes its own
        /// connections and collections.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

/*
 * Reads and updates a provider sign-off queue of documents, images, ICS images and lab orders
 * against the main database from the shared driver and connection string settings, with every
 * database step opening its own DatabaseClient. Queue items come from a stored procedure whose
 * command text is assembled from the database version and the procedure's declared parameters;
 * custom rules, quick comments, preferences and sign-off comments come from plain queries. Accept,
 * reject and reassign first rewrite the status on the item's own table through UpdateItem and then
 * insert a row into paq_signoff_history. The enterprise, practice, user and time zone given to a
 * constructor feed the audit columns and server timestamps of those writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.ServiceModel;
using System.Text.RegularExpressions;
using GalraNo.Contract.ProviderApprovalQueue;
using GalraNo.Data;
using GalraNo.iFX.Data;
using GalraNo.iFX.Data.Schema;
using GalraNo.Core;
using GalraNo.iFX.Core;
using GalraNo.iFX.Data.Entity;
using GalraNo.DataAccess.ApplicationInfo;
using StructureMap;
using RenvoVo.Server;

namespace GalraNo.DataAccess.ProviderApprovalQueue
{
	/// <summary>
	/// Contains data access routines encapsulated as operations.
	/// </summary>
    [InProcServiceBehavior]
    [IxlaTra]
	public class ProviderApprovalQueueDataAccess : InProcServiceBase, IProviderApprovalQueueDataAccess
	{
        /// <summary>
        /// Single-character sign-off codes. UpdateItem receives one of the first three and writes
        /// it to the item's table. AddHistoryRecord uses E in place of the enum's own character
        /// when it records a reassignment.
        /// </summary>
        private const char AcceptedStatus = 'A';
        private const char RejectedStatus = 'R';
        private const char PendingStatus = 'P';
        private const char HistoryPendingStatus = 'E';

	    /// <summary>
	    /// Context set only by the constructors and left as empty strings by the parameterless one.
	    /// _userId becomes the modified_by, created_by and signoff_user_id values. Enterprise and
	    /// practice go only into history rows, and _timezone is handed to every ServerDateTime.
	    /// </summary>
	    private string _enterpriseId = String.Empty;
	    private string _practiceId = String.Empty;
	    private string _userId = String.Empty;
        private string _timezone = string.Empty;

        /// <summary>
        /// The container uses this constructor, so every context field stays empty. Writes then
        /// carry empty audit values, and AddSignOffComment cannot parse the empty user id.
        /// </summary>
        [DefaultConstructor]
        public ProviderApprovalQueueDataAccess()
        {
        }

        /// <summary>
        /// Sets the context without a time zone, so ServerDateTime is built with an empty
        /// _timezone.
        /// </summary>
        public ProviderApprovalQueueDataAccess(string enterpriseId, string practiceId, string userId)
        {
            _enterpriseId = enterpriseId;
            _practiceId = practiceId;
            _userId = userId;
        }

        public ProviderApprovalQueueDataAccess(string enterpriseId, string practiceId, string userId, string timezone)
        {
            _enterpriseId = enterpriseId;
            _practiceId = practiceId;
            _userId = userId;
            _timezone = timezone;
        }

        /// <summary>
        /// Returns true only when INFORMATION_SCHEMA.PARAMETERS lists parameterName for a routine
        /// whose SPECIFIC_NAME equals tableName. Callers therefore pass a stored procedure name and
        /// a parameter name that includes its @ prefix.
        /// </summary>
        private bool ValidateParameters(string tableName, string parameterName)
        {
            decimal count = 0;
            const string schemaQuery = "SELECT 1 FROM INFORMATION_SCHEMA.PARAMETERS WHERE SPECIFIC_NAME = @tableName AND PARAMETER_NAME = @parameterName";

            using (var db = new DatabaseClient(Core.InstanceMgr.ProcessInstance, iFX.Core.Settings.MainDbDriver,
                                              iFX.Core.Settings.MainDbConnectionString))
            {
                // A matching schema row yields the literal 1. Any other scalar result makes the
                // method return false.
                count = db.ExecuteScalar(schemaQuery, new[]
                {
                    new SmartParam("@tableName", tableName),
                    new SmartParam("@parameterName", parameterName)
                });
            }

            if (count != 1)
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Retrieve the items in the signoff queue for the specified enterprise/practice/provider/userName and signoff status.
        /// </summary>
        /// <param name="enterpriseId">The enterprise id.</param>
        /// <param name="practiceId">The practice id.</param>
        /// <param name="providerId">The provider id.</param>
        /// <param name="userId">The user id.</param>
        /// <param name="signOffStatus">The sign off status.</param>
        /// <returns>The collection of items in the signoff queue.</returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<QueueItem> GetItems(string enterpriseId, string practiceId, Guid providerId, int userId, char signOffStatus)
        {
            // UseLabs runs first. Its lab flag and provider type ('E' by default, 'O' for some
            // mappings) are bound to the procedure below.
            char providerType;
            var useLabs = UseLabs(practiceId, out providerType);

            // Optional procedure arguments. Each is appended as '= 0' only when the schema
            // validator reports that ng_provider_approval_queue declares it, so a schema without
            // these parameters is not sent unknown arguments.
            var defaultParams = new[] {"@pi_use_reports_flag", "@pi_use_hie_flag"};

            var schemaValidator = new DatabaseSchemaValidator();

            // Each right-hand name in the EXEC text matches a SmartParam name in usp_params below,
            // and that match is how the values are bound.
            var cmdText = "EXEC ng_provider_approval_queue @pi_enterprise_id = enterpriseId, " +
                                "@pi_practice_id = practiceId, " + 
                                "@pi_provider_id = providerId, " +  
                                "@pi_signoff_status = signoffStatus, " +  
                                "@pi_use_documents_flag = useDocumentsFlag, " +  
                                "@pi_use_notes_flag = useNotesFlag, " +  
                                "@pi_use_images_flag = useImagesFlag, " +  
                                "@pi_use_ics_flag = useIcsFlag, " + 
                                "@pi_use_labs_flag = useLabsFlag," +
                                "@pi_provider_type = providerType ";

            // Aggregate starts from the base text and appends ' ,name = 0' for each optional
            // parameter that passes the check. For example, if only @pi_use_hie_flag exists, the
            // text ends with 'providerType  ,@pi_use_hie_flag = 0'.
            cmdText = defaultParams.Where(p => schemaValidator.ValidateStoredProcSchema("ng_provider_approval_queue", p))
                                  .Aggregate(cmdText, (current, checkParam) => current + String.Format(" ,{0} = 0", checkParam));                                


            using (var helper = new DatabaseClient(Core.InstanceMgr.ProcessInstance, iFX.Core.Settings.MainDbDriver,
                                              iFX.Core.Settings.MainDbConnectionString))
            {
                // The document, notes, image and ICS flags are always true; only the lab flag
                // depends on the practice's signoff_map rows. Both command variants below share
                // these ten values, and each branch adds the extra names its own text refers to.
                var usp_params = new List<SmartParam>
                                {
                                  new SmartParam("enterpriseId", enterpriseId),
                                  new SmartParam("practiceId", practiceId),
                                  new SmartParam("providerId", providerId), 
                                  new SmartParam("signoffStatus", signOffStatus),
                                  new SmartParam("useDocumentsFlag", true),
                                  new SmartParam("useNotesFlag", true),
                                  new SmartParam("useImagesFlag", true),
                                  new SmartParam("useIcsFlag", true), 
                                  new SmartParam("useLabsFlag", useLabs),
                                  new SmartParam("providerType", providerType)
                                };

                // Created through the service base. The using statement on the cast disposes the
                // service only when it implements IDisposable, because a null resource in a using
                // statement is skipped.
                var appInfoDao = CreateService<IApplicationInfoDataAccess>();

                using (appInfoDao as IDisposable)
                {
                    if (new Version(appInfoDao.GetDbVersion()).CompareTo(new Version("5.8.0.0")) >= 0 &&
                            ValidateParameters("ng_provider_approval_queue", "@pi_include_exclude_flag"))
                    {
                        // Rebuilds the whole text from scratch with the all-practices,
                        // include/exclude and current-user arguments, then appends the same
                        // optional flags as before.
                        cmdText = defaultParams.Where(p => schemaValidator.ValidateStoredProcSchema("ng_provider_approval_queue", p))
                                  .Aggregate("EXEC ng_provider_approval_queue @pi_enterprise_id = enterpriseId, " +
                                     "@pi_practice_id = practiceId, " + 
                                     "@pi_provider_id = providerId, " + 
                                     "@pi_all_practices_flag = allPracticesFlag, " +                                 
                                     "@pi_signoff_status = signoffStatus, " +  
                                     "@pi_use_documents_flag = useDocumentsFlag, " +  
                                     "@pi_use_notes_flag = useNotesFlag, " +  
                                     "@pi_use_images_flag = useImagesFlag, " +  
                                     "@pi_use_ics_flag = useIcsFlag, " +  
                                     "@pi_use_labs_flag = useLabsFlag," +
                                     "@pi_provider_type = providerType,"+
                                     "@pi_include_exclude_flag = includeExcludeFlag," + 
                                     "@pi_current_user_id = userId", 
                                     (current, checkParam) => current + String.Format(" ,{0} = 0", checkParam));                                        

                        // These three names are added only in this branch because only this text
                        // refers to includeExcludeFlag and userId. The current user value is the
                        // _userId string set at construction.
                        usp_params.Add(new SmartParam("allPracticesFlag", false));
                        usp_params.Add(new SmartParam("includeExcludeFlag", 0));
                        usp_params.Add(new SmartParam("userId", _userId));
                    }
                    else
                    {
                        // Text for databases below the version or without the parameter. It adds
                        // only the all-practices argument and leaves out include/exclude and
                        // current user.
                        cmdText = defaultParams.Where(p => schemaValidator.ValidateStoredProcSchema("ng_provider_approval_queue", p))
                                    .Aggregate("EXEC ng_provider_approval_queue @pi_enterprise_id = enterpriseId, " +
                                    "@pi_practice_id = practiceId, " + 
                                    "@pi_provider_id = providerId, " + 
                                    "@pi_all_practices_flag = allPracticesFlag, " +                                 
                                    "@pi_signoff_status = signoffStatus, " +  
                                    "@pi_use_documents_flag = useDocumentsFlag, " +  
                                    "@pi_use_notes_flag = useNotesFlag, " +  
                                    "@pi_use_images_flag = useImagesFlag, " +  
                                    "@pi_use_ics_flag = useIcsFlag, " +  
                                    "@pi_use_labs_flag = useLabsFlag," +
                                    "@pi_provider_type = providerType ", 
                                    (current, checkParam) => current + String.Format(" ,{0} = 0", checkParam));

                        usp_params.Add(new SmartParam("allPracticesFlag", false));
                    }
                }

                    // Runs the assembled EXEC with the collected parameters. The entity helper
                    // maps each result row onto a QueueItem.
                    using (var results = new SmartDataTable(cmdText, helper, usp_params.ToArray()))
                    {
                        var queueItems = new EntityHelper<QueueItem>(results);

                        if (results.Count > 0)
                        {
                            //If LAB is in the result set it always appears first therefore can check the first item to 
                            //determine if when the database script returned ItemFile or Item Description for the items name.
                            //This is so we can display both the ItemName and ItemDescription to the user.
                            if (results[0].InnerDataRow.Table.Columns.Contains("Item File"))
                            {
                                // When an 'Item File' column is present, a blank ItemName is
                                // filled from ItemDescription, so every item shows a name.
                                queueItems.Update(
                                    qi =>
                                    {
                                        if (string.IsNullOrEmpty(qi.ItemName))
                                        {
                                            qi.ItemName = qi.ItemDescription;
                                        }
                                    });
                            }
                            else
                            {
                                // Without that column the values are shifted: ItemDescription
                                // moves to ItemFile, then ItemName moves to ItemDescription. The
                                // order matters, because running the second line first would copy
                                // ItemName into both fields.
                                queueItems.Update(
                                    qi =>
                                    {
                                        qi.ItemFile = qi.ItemDescription;
                                        qi.ItemDescription = qi.ItemName;
                                    });
                            }
                        }

                        // The entity helper itself is returned, not an array copied out as in
                        // GetCustomRules and GetQuickComments.
                        return queueItems;
                    }                              
            }            
        }        

        /// <summary>
        /// Gets the user's custom rules.
        /// </summary>
        /// <param name="practiceId">The practice id.</param>
        /// <param name="userId">The user id.</param>
        /// <returns>Custom rules for the provided user and practice.</returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<CustomRule> GetCustomRules(string practiceId, int userId)
        {
            // Only a null or empty practice id is rejected. userId is not checked, so any integer,
            // including zero or a negative value, simply queries for matching rows.
            if (String.IsNullOrEmpty(practiceId))
            {
                throw new ArgumentException("Practice id is required");
            }

            var userParams = new List<SmartParam>
                        {
                            new SmartParam("@practiceId", practiceId),
                            new SmartParam("@userId", userId)
                        };

            using (var helper = new DatabaseClient(Core.InstanceMgr.ProcessInstance, iFX.Core.Settings.MainDbDriver,
                                      iFX.Core.Settings.MainDbConnectionString))
            {
                // Selects every column of the user's rules in this practice. ToArray materializes
                // the mapped entities before the table and the client are disposed.
                using (
                    var results = new SmartDataTable(
                        "SELECT * FROM paq_custom_rules WHERE practice_id = @practiceId AND user_id = @userId", helper, userParams.ToArray()))
                {
                    return (new EntityHelper<CustomRule>(results)).ToArray();
                }
            }
        }

        /// <summary>
        /// Gets the user's quick comments.
        /// </summary>
        /// <param name="practiceId">The practice id.</param>
        /// <param name="userId">The user id.</param>
        /// <returns>Quick comments for the provided user and practice.</returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<QuickComment> GetQuickComments(string practiceId, int userId)
        {
            // Uses the same guard, parameters and materialization as GetCustomRules, but reads
            // paq_quick_comments.
            if (String.IsNullOrEmpty(practiceId))
            {
                throw new ArgumentException("Practice id is required");
            }

            var userParams = new List<SmartParam>
                        {
                            new SmartParam("@practiceId", practiceId),
                            new SmartParam("@userId", userId)
                        };

            using (var helper = new DatabaseClient(Core.InstanceMgr.ProcessInstance, iFX.Core.Settings.MainDbDriver,
                                      iFX.Core.Settings.MainDbConnectionString))
            {
                using (
                    var results = new SmartDataTable(
                        "SELECT * FROM paq_quick_comments WHERE practice_id = @practiceId AND user_id = @userId", helper, userParams.ToArray()))
                {
                    return (new EntityHelper<QuickComment>(results)).ToArray();
                }
            }
        }        

        /// <summary>
        /// Accept an item.
        /// </summary>
        /// <param name="signoffInformation">The signoff information.</param>
        [OperationBehavior(TransactionScopeRequired = false)]
        public void AcceptItem(SignoffInformation signoffInformation)
        {
            // The status update runs before the history insert, and each opens its own connection.
            // If the update throws, for example on an unknown item type, no history row is
            // written. With no transaction scope, a failed history insert leaves the status change
            // in place.
            UpdateItem(signoffInformation, AcceptedStatus);
            AddHistoryRecord(signoffInformation, SignoffStatus.Accepted);
        }

        /// <summary>
        /// Reject an item.
        /// </summary>
        /// <param name="signoffInformation">The signoff information.</param>
        [OperationBehavior(TransactionScopeRequired = false)]
        public void RejectItem(SignoffInformation signoffInformation)
        {
            // For lab items UpdateLabStatus throws on the R status, so a lab rejection stops
            // before any history row is written.
            UpdateItem(signoffInformation, RejectedStatus);
            AddHistoryRecord(signoffInformation, SignoffStatus.Rejected);    
        }

        /// <summary>
        /// Reassign an item.
        /// </summary>
        /// <param name="signoffInformation">The signoff information.</param>
        [OperationBehavior(TransactionScopeRequired = false)]
        public void ReassignItem(SignoffInformation signoffInformation)
        {
            // A reassignment writes the pending status P back to the item. The new provider id is
            // written only when ReassignedProviderId is non-empty, and the history row stores E.
            UpdateItem(signoffInformation, PendingStatus);
            AddHistoryRecord(signoffInformation, SignoffStatus.Reassigned);    
        }

        /// <summary>
        /// Updates the item.
        /// </summary>
        /// <param name="signoffInformation">The signoff information.</param>
        /// <param name="statusChar">The status character.</param>
        private void UpdateItem(SignoffInformation signoffInformation, char statusChar)
        {
            // Routes to the update for the item's own table and key column. Any other ItemType
            // value throws ArgumentException with the type in the message, before any database
            // work.
            switch (signoffInformation.ItemType)
            {
                case ItemType.Doc:
                    UpdateDocumentStatus(signoffInformation, statusChar);
                    break;
                case ItemType.Image:
                    UpdateImageStatus(signoffInformation, statusChar);
                    break;
                case ItemType.Ics:
                    UpdateIcsImageStatus(signoffInformation, statusChar);
                    break;
                case ItemType.Lab:
                    UpdateLabStatus(signoffInformation, statusChar);
                    break;
                default:
                    throw new ArgumentException("Unknown PAQ item type '" + signoffInformation.ItemType + "'");
            }
        }        

        /// <summary>
        /// Retrieve the comments for a specified queue item.
        /// </summary>
        /// <param name="queueItemId">The id of the event queue item.</param>
        /// <returns>The signoff comments.</returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<SignOffComment> GetSignoffComments(Guid queueItemId)
        {
            // Comments come from two sources joined in one query: the packed item_notes text of
            // the signoff_queue row, and the lab_order_signoff rows of a lab order. Both are
            // matched on the same Guid, so for a lab the queue item id also serves as the order
            // id.
            var comments = new List<SignOffComment>();
            // These are shared across rows and passed by ref. Each lab row overwrites them before
            // their values are copied into a new comment object.
            DateTime dateTime = default(DateTime);
            string dateTimeZone = null;
            
            // The first SELECT gives at most the queue row, with a null author and null
            // timestamps. The second gives one row per lab sign-off, with the author formatted as
            // 'Last, First'. UNION drops identical rows, and ORDER BY create_timestamp DESC sorts
            // the lab rows newest first.
            using (var helper = new DatabaseClient(InstanceMgr.ProcessInstance, iFX.Core.Settings.MainDbDriver, iFX.Core.Settings.MainDbConnectionString))
            using (var results = new SmartDataTable("SELECT item_type as item_type, null as comment_author, item_notes as signoff_comment, LEN(item_notes) as comment_length, null as create_timestamp, null as create_timestamp_tz " +
                "FROM signoff_queue " +
                "WHERE item_key = @itemKey " +
                "UNION " +
                "SELECT 'L' as item_type, u.last_name + ', ' + u.first_name as comment_author, l.signoff_comment, LEN(l.signoff_comment) as comment_length, l.create_timestamp, l.create_timestamp_tz " +
                "FROM user_mstr u, lab_order_signoff l " +
                "WHERE l.order_id = @orderId " +
                "AND u.user_id = l.created_by " +
                "ORDER BY create_timestamp DESC",
                helper,
                new SmartParam("@itemKey", queueItemId),
                new SmartParam("@orderId", queueItemId)))
            {
                foreach (var result in results)
                {
                    // Rows tagged 'L' become a single comment each, with a localized time. Every
                    // other row holds a packed notes string that ParseComments splits into many
                    // comments.
                    if (result["item_type"].GetChar() == 'L')
                    {
                        // Converts the stored timestamp and its zone reference into a local time
                        // and a zone abbreviation, returned through the two ref variables.
                        helper.TimeZoneDbHelper.GetLocalizedInfo(result["create_timestamp"].GetDateTimeSafe(), result["create_timestamp_tz"].GetInt32Safe(), ref dateTime, ref dateTimeZone);

                        comments.Add(new SignOffComment
                        {
                            AuthorName = result["comment_author"].GetString(),
                            CreatedDateTime = dateTime,
                            CreateDateTimeZoneAbbreviation = dateTimeZone,
                            NoteText = result["signoff_comment"].GetString(),
                            NoteTextLength = result["comment_length"].GetInt32()
                        });
                    }
                    else
                    {
                        // The length of the whole notes text is passed, so every comment parsed
                        // from this row carries the same NoteTextLength.
                        comments.AddRange(ParseComments(result["signoff_comment"].GetString(), result["comment_length"].GetInt32()));
                    }
                }
            }

            return comments;
        }

        /// <summary>
        /// Adds the sign off comment.
        /// </summary>
        /// <param name="itemId">Id of the item.</param>
        /// <param name="signOffComment">The sign off comment.</param>
        /// <param name="itemType">Type of the item.</param>
        [OperationBehavior(TransactionScopeRequired = false)]
        public void AddSignOffComment(Guid itemId, SignOffComment signOffComment, ItemType itemType)
        {
            // The stored user id must be an integer string. An empty or non-numeric _userId makes
            // int.Parse throw FormatException before any connection is opened.
            var userNameInt = int.Parse(_userId);
            using (var helper = new DatabaseClient(InstanceMgr.ProcessInstance, iFX.Core.Settings.MainDbDriver, iFX.Core.Settings.MainDbConnectionString))
            {
                // Server time is captured once, so the created and modified timestamps of a row
                // match. ReferenceId fills the *_tz columns, and Abbreviation is the text written
                // into notes headers.
                var timeZoneInfo = new ServerDateTime(helper.TimeZoneDbHelper, helper.TimeZoneDbHelper.ServerNow, _timezone);
                if (itemType == ItemType.Lab)
                {
                    // WHERE 1=2 returns no rows but gives the table's columns, so NewRow can build
                    // a row to insert into lab_order_signoff.
                    using (var commentAddition = new SmartDataTable("SELECT * FROM lab_order_signoff WHERE 1=2", helper))
                    {
                        // delegate_ind stores 'Y' when the comment was made as a delegate and 'N'
                        // otherwise.
                        var sqlString = 'N';

                        if (signOffComment.DelegateIndicator)
                        {
                            sqlString = 'Y';
                        }
                        var commentAdd = commentAddition.NewRow();
                        commentAdd["signoff_id"] = new SmartValue(Guid.NewGuid());
                        commentAdd["order_id"] = new SmartValue(itemId);
                        commentAdd["author_name"] = new SmartValue(signOffComment.AuthorName);
                        commentAdd["signoff_comment"] = new SmartValue(signOffComment.NoteText);
                        commentAdd["created_by"] = new SmartValue(userNameInt);
                        commentAdd["create_timestamp"] = new SmartValue(timeZoneInfo.ServerTime);
                        commentAdd["modified_by"] = new SmartValue(userNameInt);
                        commentAdd["modify_timestamp"] = new SmartValue(timeZoneInfo.ServerTime);
                        commentAdd["provider_id"] = new SmartValue(signOffComment.ProviderId);
                        commentAdd["delegate_ind"] = new SmartValue(sqlString);
                        commentAdd["create_timestamp_tz"] = new SmartValue(timeZoneInfo.ReferenceId);
                        commentAdd["modify_timestamp_tz"] = new SmartValue(timeZoneInfo.ReferenceId);
                        commentAddition.Add(commentAdd);
                        // Update runs after Add so that the new row is part of what the table
                        // writes.
                        commentAddition.Update();
                    }
                }
                else
                {
                    // Non-lab comments are packed as text: the author, a tab, the time as
                    // 'MM/dd/yyyy hh:mm tt' (12-hour with AM or PM), a space, the zone
                    // abbreviation, CRLF, then the note. ParseComments reads one header line and
                    // one text line per comment, so this layout must stay in step with it.
                    var newComment = string.Format("{0}\t{1} {2}\r\n{3}", 
                        signOffComment.AuthorName, 
                        timeZoneInfo.ServerTime.ToString("MM/dd/yyyy hh:mm tt"),
                        timeZoneInfo.Abbreviation,
                        signOffComment.NoteText);

                    using (var commentAddition = new SmartDataTable("SELECT * FROM signoff_queue WHERE item_key = @itemKey",
                        helper, new SmartParam("@itemKey", itemId)))
                    {
                        // The first comment for an item creates its signoff_queue row, with the
                        // item type character and the audit fields. Later comments are appended to
                        // item_notes after a CRLF, which keeps the oldest comment first.
                        if (commentAddition.Count == 0)
                        {
                            var commentAdd = commentAddition.NewRow();
                            commentAdd["item_key"] = new SmartValue(itemId);
                            commentAdd["user_id"] = new SmartValue(userNameInt);
                            commentAdd["item_type"] = new SmartValue(itemType.ToChar());
                            commentAdd["created_by"] = new SmartValue(userNameInt);
                            commentAdd["modified_by"] = new SmartValue(userNameInt);
                            commentAdd["create_timestamp"] = new SmartValue(timeZoneInfo.ServerTime);
                            commentAdd["modify_timestamp"] = new SmartValue(timeZoneInfo.ServerTime);
                            commentAdd["item_notes"] = new SmartValue(newComment);
                            commentAddition.Add(commentAdd);
                        }
                        else
                        {
                            // Appending keeps the lines paired: 'H1\r\nT1' becomes
                            // 'H1\r\nT1\r\nH2\r\nT2', which ParseComments splits back into two
                            // comments. Only item_notes is changed on an existing row.
                            commentAddition[0]["item_notes"] = new SmartValue(string.Format("{0}\r\n{1}", commentAddition[0]["item_notes"].GetString(), newComment));
                        }
                        commentAddition.Update();
                    }

                }
            }
        }

        /// <summary>
        /// Gets the EMR pref.
        /// </summary>
        /// <param name="prefName">Name of the pref.</param>
        /// <param name="userId">The user id.</param>
        /// <returns>The preference value, or null if none is set.</returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public string GetEmrPref(string prefName, int userId)
        {
            // Looks up the user's own row and the shared -1 row for the preference. ORDER BY
            // user_id DESC puts a non-negative user's value ahead of the -1 fallback, so the first
            // row wins. For a user id below -1, the -1 row sorts first.
            using (var helper = new DatabaseClient(InstanceMgr.ProcessInstance, iFX.Core.Settings.MainDbDriver, iFX.Core.Settings.MainDbConnectionString))           
            using (
                var resultRecords = new SmartDataTable("SELECT pl.preference_value " +
                "FROM preferences pr, preference_list pl " +
                "WHERE pr.preference_id = pl.preference_id AND (pl.user_id = @userId OR pl.user_id = -1) " +
                "AND pr.preference_name = @prefName " +
                "ORDER BY pl.user_id DESC", helper,
                new SmartParam("@userId", userId), new SmartParam("@prefName", prefName)))
            {
                if (resultRecords.Count != 0)
                {
                    // Only the first row's value is returned. Null is returned only when no row
                    // matches.
                    return Convert.ToString(resultRecords[0]["preference_value"]);
                }
            }

            return null;
        }

        /// <summary>
        /// Archives the previous document.
        /// </summary>
        /// <param name="documentId">The document id.</param>
        /// <param name="documentData">The document data.</param>
        [OperationBehavior(TransactionScopeRequired = false)]
        public void ArchivePreviousDocument(Guid documentId, byte[] documentData)
        {
            // Copies the current patient_documents row into patient_documents_archive under a new
            // archive id, storing the supplied bytes as binarydata. When no document matches the
            // id, the INSERT ... SELECT inserts nothing and raises no error.
            var newArchiveId = Guid.NewGuid();

            var sqlParams = new List<SmartParam>();

            using (var helper = new DatabaseClient(InstanceMgr.ProcessInstance, iFX.Core.Settings.MainDbDriver, iFX.Core.Settings.MainDbConnectionString))
            {
                var dateTimeInfo = new ServerDateTime(helper.TimeZoneDbHelper, helper.TimeZoneDbHelper.ServerNow, _timezone);

                sqlParams.AddRange(new[]
                {
                    new SmartParam("@archive_doc_id", newArchiveId),
                    new SmartParam("@modified_by", _userId),
                    new SmartParam("@modify_timestamp_tz",  Convert.ToString(dateTimeInfo.ReferenceId)),
                    new SmartParam("@document_id", documentId),
                    new SmartParam("@binarydata", documentData)
                });

                // The SELECT maps file_format to document_type and signoff_status to
                // document_status. The document's last modified_by, modify_timestamp and
                // modify_timestamp_tz become the archive's created_by and create values. The
                // current user, getdate() and the ServerDateTime reference id become its modify
                // values, so this timestamp comes from the database clock.
                helper.ExecuteNonQuery("INSERT INTO patient_documents_archive (archive_doc_id, enterprise_id, " +
                    "practice_id, document_id, document_type, document_desc, document_status, " +
                    "created_by, modified_by, create_timestamp, modify_timestamp, create_timestamp_tz, modify_timestamp_tz, " +
                    "binarydata) " +
                    "SELECT @archive_doc_id,  enterprise_id, " +
                    "practice_id, document_id, file_format, " +
                    "document_desc, signoff_status, modified_by, @modified_by, modify_timestamp, getdate(), modify_timestamp_tz, @modify_timestamp_tz, " +
                    "@binarydata " +
                    "FROM patient_documents WHERE document_id = @document_id", sqlParams.ToArray());
            }
        }

        /// <summary>
        /// Updates the document format.
        /// </summary>
        /// <param name="documentId">The document id.</param>
        /// <param name="formatString">The format string.</param>
        [OperationBehavior(TransactionScopeRequired = false)]
        public void UpdateDocumentFormat(Guid documentId, string formatString)
        {
            var sqlParams = new List<SmartParam>();

            using (var helper = new DatabaseClient(InstanceMgr.ProcessInstance, iFX.Core.Settings.MainDbDriver, iFX.Core.Settings.MainDbConnectionString))
            {
                sqlParams.AddRange(new[]
                {
                    new SmartParam("@file_format", formatString),
                    new SmartParam("@document_id", documentId)
                });

                // Overwrites only file_format for one document. No modified_by or modify timestamp
                // is set.
                helper.ExecuteNonQuery("UPDATE patient_documents SET file_format = @file_format WHERE document_id = @document_id",
                    sqlParams.ToArray());
            }
        }

        /// <summary>
        /// Parses the comments.
        /// </summary>
        /// <param name="commentsString">The comments string.</param>
        /// <param name="commentLength">Length of the comment.</param>
        /// <returns>A collection of comments.</returns>
        private static IEnumerable<SignOffComment> ParseComments(string commentsString, int commentLength)
        {
            // Reverses the packing done by AddSignOffComment. Splitting on CRLF yields header,
            // text, header, text and so on, so the loop steps by two and stops before an unpaired
            // last line. With five pieces, for example, it reads pairs 0-1 and 2-3 and ignores
            // piece 4.
            var comments = new List<SignOffComment>();

            if (!String.IsNullOrEmpty(commentsString))
            {
                var commentsArray = Regex.Split(commentsString, "\r\n");

                for (var commentIndex = 0; commentIndex < commentsArray.Length - 1; commentIndex += 2)
                {
                    var headerString = commentsArray[commentIndex];
                    // The header splits on its tab into author and time text. A header line
                    // without a tab has only one element, so reading parsedHeader[1] throws
                    // IndexOutOfRangeException.
                    var parsedHeader = headerString.Split('\t');
                    var authorName = parsedHeader[0];

                    DateTime createDateTime;
                    var createDateTimezone = string.Empty;

                    // The whole time text usually fails to parse because of the trailing zone
                    // abbreviation. In that case the last whitespace-separated token becomes the
                    // abbreviation, and the rest is rejoined with single spaces and parsed again.
                    // For example, '03:05 PM CST' after the date gives 'CST' and reparses '… 03:05
                    // PM'. A second failure leaves createDateTime at DateTime.MinValue. Parsing
                    // uses the current culture.
                    if (!DateTime.TryParse(parsedHeader[1], out createDateTime)) //Split to ensure CDT doesn't get included in date parse
                    {
                        List<String> parsedTime = Regex.Split(parsedHeader[1], @"\s+").ToList();
                        createDateTimezone = parsedTime[parsedTime.Count - 1];
                        parsedTime.RemoveAt(parsedTime.Count - 1);
                        DateTime.TryParse(parsedTime.Aggregate((t1, t2) => String.Format("{0} {1}", t1, t2)), out createDateTime);
                    }

                    var commentText = commentsArray[commentIndex + 1];

                    var comment = 
                        new SignOffComment
                        {
                            AuthorName = authorName,
                            CreatedDateTime = createDateTime,
                            CreateDateTimeZoneAbbreviation = createDateTimezone,
                            NoteText = commentText,
                            NoteTextLength = commentLength
                        };

                    comments.Add(comment);
                }
            }

            // Reversed so that the comment appended last, the newest, comes first, matching the
            // newest-first order of lab comments. Null or empty text gives an empty list.
            comments.Reverse();

            return comments;
        }

        /// <summary>
        /// Gets whether the practice uses labs, and how.
        /// </summary>
        /// <param name="practiceId">The practice id.</param>
        /// <param name="providerType">Out parameter to determine how the practice's providers are set up.</param>
        /// <returns>Whether the practice uses labs.</returns>
        private static bool UseLabs(string practiceId, out char providerType)
        {
            // Defaults are no labs and provider type 'E'. The query returns the practice's 'L' and
            // 'P' mapping rows sorted ascending, so 'L' rows come before 'P' rows.
            providerType = 'E';
            var useLab = false;

            var cmdText = new StringBuilder();
            cmdText.Append("SELECT item_type, item_name ");
            cmdText.Append("FROM signoff_map ");
            cmdText.Append("WHERE (item_type = 'L' OR item_type = 'P') ");
            cmdText.Append("AND practice_id = @practiceId ");
            cmdText.Append("ORDER BY item_type ASC");

            var queryParams = new List<SmartParam>
                        {
                            new SmartParam("@practiceId", practiceId)
                        };

            using (var helper = new DatabaseClient(InstanceMgr.ProcessInstance, iFX.Core.Settings.MainDbDriver, iFX.Core.Settings.MainDbConnectionString))
            {
                using (var results = new SmartDataTable(cmdText.ToString(), helper, queryParams.ToArray()))
                {
                    // Labs are used only when the first row is an 'L' row. Without an 'L' row, the
                    // method returns false and the provider type stays 'E'.
                    if (results.Count > 0 && string.CompareOrdinal(results[0]["item_type"].GetString(), "L") == 0)
                    {
                        useLab = true;

                        // Only the second row's item_name decides the provider type. 'E' or '*'
                        // keeps 'E', and any other value, for example 'X', gives 'O'. A single 'L'
                        // row leaves the type at 'E'.
                        if (results.Count > 1)
                        {
                            var item2 = results[1]["item_name"].GetString();
                            if (item2 == "E" || item2 == "*")
                            {
                                providerType = 'E';
                            }
                            else
                            {
                                providerType = 'O';
                            }
                        }
                    }
                }
            }

            return useLab;
        }

        /// <summary>
        /// Updates the document status in the data base.
        /// </summary>
        /// <param name="status">The status to update.</param>
        private void UpdateDocumentStatus(SignoffInformation signoffInformation, char status)
        {
            // The status and audit columns are always set. paq_provider_id is added only for a
            // reassignment, meaning a pending status with a non-empty provider id. Each piece
            // starts with a comma and ends with a space, so the WHERE clause stays separated.
            var statement = "UPDATE patient_documents SET signoff_status = @signoffStatus, modified_by = @modifiedBy, modify_timestamp = @modifyTimeStamp ";

            var parameters = new List<SmartParam>();

            if (signoffInformation.ReassignedProviderId != Guid.Empty && status == PendingStatus)
            {
                statement += ", paq_provider_id = @paqProviderId ";
                parameters.Add(new SmartParam("@paqProviderId", signoffInformation.ReassignedProviderId));
            }

            statement += "WHERE document_id = @documentId";

            using (var helper = new DatabaseClient(Core.InstanceMgr.ProcessInstance, iFX.Core.Settings.MainDbDriver, iFX.Core.Settings.MainDbConnectionString))
            {
                // The modify time is the server time converted for the instance's time zone.
                // Document updates store the time but not its zone reference.
                var now = new ServerDateTime(helper.TimeZoneDbHelper, helper.TimeZoneDbHelper.ServerNow, _timezone);

                parameters.AddRange(new[]
                                    {
                                        new SmartParam("@signoffStatus", status),
                                        new SmartParam("@modifiedBy", _userId),
                                        new SmartParam("@modifyTimeStamp", now.ServerTime),
                                        new SmartParam("@documentId", signoffInformation.ItemId)
                                    });

                helper.ExecuteNonQuery(statement, parameters.ToArray());
            }
        }

        /// <summary>
        /// Updates the image status in the data base.
        /// </summary>
        /// <param name="signoffInformation">The signoff information.</param>
        /// <param name="status">The status to update.</param>
        private void UpdateImageStatus(SignoffInformation signoffInformation, char status)
        {
            // Follows the same pattern as the document update, against patient_images keyed by
            // image_id.
            var statement = "UPDATE patient_images SET signoff_status = @signoffStatus, modified_by = @modifiedBy, modify_timestamp = @modifyTimeStamp ";
            
            var parameters = new List<SmartParam>();

            if (signoffInformation.ReassignedProviderId != Guid.Empty && status == PendingStatus)
            {
                statement += ", paq_provider_id = @paqProviderId ";
                parameters.Add(new SmartParam("@paqProviderId", signoffInformation.ReassignedProviderId));
            }

            statement += "WHERE image_id = @imageId";


            using (var helper = new DatabaseClient(Core.InstanceMgr.ProcessInstance, iFX.Core.Settings.MainDbDriver, iFX.Core.Settings.MainDbConnectionString))
            {
                var now = new ServerDateTime(helper.TimeZoneDbHelper, helper.TimeZoneDbHelper.ServerNow, _timezone);

                
                parameters.AddRange(new[]
                                    {
                                        new SmartParam("@signoffStatus", status),
                                        new SmartParam("@modifiedBy", _userId),
                                        new SmartParam("@modifyTimeStamp", now.ServerTime),
                                        new SmartParam("@imageId", signoffInformation.ItemId)
                                    });    

                helper.ExecuteNonQuery(statement, parameters.ToArray());
            }
        }

        /// <summary>
        /// Updates the Ics image status in the data base.
        /// </summary>
        /// <param name="status">The status to update.</param>
        private void UpdateIcsImageStatus(SignoffInformation signoffInformation, char status)
        {
            // ICS images take the reassigned provider in provider_id rather than paq_provider_id,
            // and the ItemId is matched against document_id.
            var statement = "UPDATE patient_ics_images SET signoff_status = @signoffStatus, modified_by = @modifiedBy, modify_timestamp = @modifyTimeStamp ";

            var parameters = new List<SmartParam>();

            if (signoffInformation.ReassignedProviderId != Guid.Empty && status == PendingStatus)
            {
                statement += ", provider_id = @providerId ";
                parameters.Add(new SmartParam("@providerId", signoffInformation.ReassignedProviderId));
            }

            statement += "WHERE document_id = @documentId";

            using (var helper = new DatabaseClient(Core.InstanceMgr.ProcessInstance, iFX.Core.Settings.MainDbDriver, iFX.Core.Settings.MainDbConnectionString))
            {
                var now = new ServerDateTime(helper.TimeZoneDbHelper, helper.TimeZoneDbHelper.ServerNow, _timezone);

                parameters.AddRange(new[]
                                    {
                                        new SmartParam("@signoffStatus", status),
                                        new SmartParam("@modifiedBy", _userId),
                                        new SmartParam("@modifyTimeStamp", now.ServerTime),
                                        new SmartParam("@documentId", signoffInformation.ItemId)
                                    });

                helper.ExecuteNonQuery(statement, parameters.ToArray());
            }
        }

        /// <summary>
        /// Updates the laboratory status in the data base.
        /// </summary>
        /// <param name="signoffInformation">The signoff information.</param>
        /// <param name="status">The status to update.</param>
        private void UpdateLabStatus(SignoffInformation signoffInformation, char status)
        {
            // A lab allows only two outcomes: a reassignment that moves paq_provider_id, or an
            // acceptance that stamps the sign-off fields. A rejection throws here, before any
            // connection opens.
            if (status == RejectedStatus)
            {
                throw new ArgumentException("Lab orders may not be rejected");
            }

            using (var helper = new DatabaseClient(Core.InstanceMgr.ProcessInstance, iFX.Core.Settings.MainDbDriver, iFX.Core.Settings.MainDbConnectionString))
            {
                var timeZoneInfo = new ServerDateTime(helper.TimeZoneDbHelper, helper.TimeZoneDbHelper.ServerNow, _timezone);
                string command;

                var parameters = new List<SmartParam>();

                // A pending status without a reassigned provider fails both tests and reaches the
                // final else, which throws.
                if (signoffInformation.ReassignedProviderId != Guid.Empty && status == PendingStatus)
                {
                    command = @"UPDATE lab_nor SET                             
                               modified_by = @modifiedBy, 
                               modify_timestamp = @modifyDate, 
                               modify_timestamp_tz = @modifyZone, 
                               paq_provider_id = @paqProviderId
                            WHERE order_num = @orderNum";

                    parameters.AddRange(new[]
                                        {
                                            new SmartParam("@modifiedBy", _userId), 
                                            new SmartParam("@modifyDate", timeZoneInfo.ServerTime), 
                                            new SmartParam("@modifyZone", timeZoneInfo.ReferenceId), 
                                            new SmartParam("@paqProviderId", signoffInformation.ReassignedProviderId), 
                                            new SmartParam("@orderNum", signoffInformation.ItemId) 
                                        });
                }
                else if (status == AcceptedStatus)
                {
                    // Acceptance sets ngn_status to 'Signed-Off' and stores the sign-off time,
                    // person and zone reference alongside the modify fields. ItemId is matched
                    // against order_num.
                    command = @"UPDATE lab_nor SET
                               sign_off_date = @signoffDate, 
                               sign_off_person = @signedOffBy, 
                               ngn_status = 'Signed-Off', 
                               sign_off_date_tz = @signOffZone, 
                               modified_by = @modifiedBy, 
                               modify_timestamp = @modifyDate, 
                               modify_timestamp_tz = @modifyZone
                            WHERE order_num = @orderNum";

                    parameters.AddRange(new[]
                                        {
                                            new SmartParam("@signoffDate", timeZoneInfo.ServerTime), 
                                            new SmartParam("@signedOffBy", _userId), 
                                            new SmartParam("@signOffZone", timeZoneInfo.ReferenceId), 
                                            new SmartParam("@modifiedBy", _userId), 
                                            new SmartParam("@modifyDate", timeZoneInfo.ServerTime), 
                                            new SmartParam("@modifyZone", timeZoneInfo.ReferenceId), 
                                            new SmartParam("@orderNum", signoffInformation.ItemId) 
                                        });
                }
                else
                {
                    throw new ArgumentException("Unexpected item status in lab status update '" + status + "'");
                }

                helper.ExecuteNonQuery(command, parameters.ToArray());
            }
        }

        /// <summary>
        /// Adds the history record.
        /// </summary>
        /// <param name="signoffInformation">The signoff information.</param>
        /// <param name="signoffStatus">The signoff status.</param>
        private void AddHistoryRecord(SignoffInformation signoffInformation, SignoffStatus signoffStatus)
        {
            // The history row stores the enum's own character, except for a reassignment, which
            // stores E so the record reads as pending.
            var status = signoffStatus.ToChar();
            string action;
            switch (signoffStatus)
            {
                case SignoffStatus.Accepted:
                case SignoffStatus.Rejected:
                    // Builds the description from the user name, for example 'Accepted by user1'
                    // or 'Rejected by user1'.
                    action = signoffStatus == SignoffStatus.Accepted ? "Accepted by " : "Rejected by ";
                    action += signoffInformation.UserName;
                    break;

                case SignoffStatus.Reassigned:
                    // The description names the new provider, as 'Reassigned to ' followed by
                    // ReassignedToProviderName.
                    action = "Reassigned to " + signoffInformation.ReassignedToProviderName;
                
                    //When reassigning lets ensure the history record is stored back to 
                    //the advice record as pending and not in a signed off state.
                    status = HistoryPendingStatus;
                    break;

                default:
                    // Any other SignoffStatus throws before a connection opens. The item's status
                    // has already been changed by UpdateItem at this point.
                    throw new ArgumentException("Unknown PAQ sign off status");
            }

            // The insert uses the constructor's enterprise and practice ids, not values from
            // signoffInformation. reassigned_provider_id is written for every action, and it holds
            // Guid.Empty when nothing was reassigned.
            using (var helper = new DatabaseClient(InstanceMgr.ProcessInstance, iFX.Core.Settings.MainDbDriver, iFX.Core.Settings.MainDbConnectionString))
            {
                var dateTimeInfo = new ServerDateTime(helper.TimeZoneDbHelper, helper.TimeZoneDbHelper.ServerNow, _timezone);

                helper.ExecuteNonQuery(
                    "INSERT INTO paq_signoff_history (unique_id, enterprise_id, practice_id, provider_id, person_id, enc_id, item_type, item_id, item_name," +
                    "item_file, item_format, signoff_user_id, signoff_action, signoff_desc, reassigned_provider_id, app_created_by, created_by, modified_by, create_timestamp, " +
                    "modify_timestamp, create_timestamp_tz, modify_timestamp_tz) VALUES " +
                    "(@unique_id, @enterprise_id, @practice_id, @provider_id, @person_id, @enc_id, @item_type, @item_id," +
                    "@item_name, @item_file, @item_format, @signoff_user_id, @signoff_action, @signoff_desc, @reassigned_provider_id, " +
                    "@app_created_by, @created_by, @modified_by, @create_timestamp, @modify_timestamp, @createTimestamp_tz, @modifyTimestamp_tz) ",
                    new SmartParam("@unique_id", Guid.NewGuid()),
                        new SmartParam("@enterprise_id", _enterpriseId),
                        new SmartParam("@practice_id", _practiceId),
                        new SmartParam("@provider_id", signoffInformation.ProviderId),
                        new SmartParam("@person_id", signoffInformation.PersonId),
                        new SmartParam("@enc_id", signoffInformation.EncounterId),
                        new SmartParam("@item_type", signoffInformation.ItemType.ToChar()),
                        new SmartParam("@item_id", signoffInformation.ItemId),
                        new SmartParam("@item_name", signoffInformation.ItemName),
                        new SmartParam("@item_file", signoffInformation.ItemFile),
                        new SmartParam("@item_format", signoffInformation.ItemFormat),
                        new SmartParam("@signoff_user_id", _userId),
                        new SmartParam("@signoff_action", status),
                        new SmartParam("@signoff_desc", action),
                        new SmartParam("@reassigned_provider_id", signoffInformation.ReassignedProviderId),
                        new SmartParam("@app_created_by", signoffInformation.AppCreatedBy),
                        new SmartParam("@created_by",  _userId),
                        new SmartParam("@modified_by", _userId),
                        new SmartParam("@create_timestamp",  dateTimeInfo.ServerTime),
                        new SmartParam("@modify_timestamp",  dateTimeInfo.ServerTime),
                        new SmartParam("@createTimestamp_tz", dateTimeInfo.ReferenceId),
                        new SmartParam("@modifyTimestamp_tz", dateTimeInfo.ReferenceId)
                    );
            }
        }
	}
}

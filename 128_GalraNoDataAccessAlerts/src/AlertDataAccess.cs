/*
 * Reads and writes patient alerts in the main database, and every method opens its own
 * DatabaseClient from the main driver and connection settings and binds values as named
 * parameters. The read methods return three things: a patient's non-deleted alerts joined with
 * catalog text and acknowledgements, the alert type and message catalogs, and a second alert list
 * from the ng_get_alert_msgs command whose type codes GetAlertType turns into labels. The
 * InsertAlert, UpdateAlert and RemoveAlert methods each follow the same order: change the
 * patient_alerts_ehr row, ask GetSeqNo for the alert's next history number, then append a snapshot
 * through SaveToAlertsHistory. Acknowledge writes to a separate audit table that Alerts reads
 * back, and practice, enterprise and user ids come from the inherited Session rather than from
 * arguments.
 */
using GalraNo.Contract.Alerts;
using GalraNo.Data;
using GalraNo.Core;
using GalraNo.iFX.Core;
using GalraNo.iFX.Data;
using GalraNo.iFX.Data.Entity;
using RenvoVo.Server;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.ServiceModel;

namespace GalraNo.DataAccess.Alerts
{
    /// <summary>
    /// Serves IAlertDataAccess in process, and most methods read practice, enterprise or user ids
    /// from the inherited Session, so queries and writes are limited to the caller's practice
    /// without those ids being passed in.
    /// </summary>
    [InProcServiceBehavior]
    public class AlertDataAccess : InProcServiceBase, IAlertDataAccess
    {
        /// <summary>
        /// Get all Alerts for a given patient in a practice
        /// </summary>
        /// <param name="personId"></param>
        /// <returns></returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<Alert> Alerts(Guid personId)
        {
            StringBuilder strQuery = new StringBuilder();
            IEnumerable<Alert> retVal = null;

            // The description comes from the catalog text when a matching catalog row exists, and
            // otherwise from the free text stored on the patient alert, which is where InsertAlert
            // puts a custom alert's UserDescription.
            strQuery.Append("SELECT etm.alerttype_description, etm.alerttype_id, pae.message_id, case when eam.description is NULL then ");
            strQuery.Append(" pae.user_description else eam.description end as 'description',comment, pae.alert_id, flag_ind, disruptive_ind,");
            strQuery.Append("pae.delete_ind, pae.acknowledge_by,paea.created_by as 'Acknowledgement_By' FROM patient_alerts_ehr pae ");
            // The catalog join matches on both message id and alert type, so a message id stored
            // under a different type does not pick up that type's text.
            strQuery.Append("left outer join ehr_alerts_mstr eam on (eam.message_id = pae.message_id and eam.alerttype_id = pae.source_type) ");
            // The type join is inner, so an alert whose source_type has no type row is left out.
            // The audit join is outer, so each acknowledgement written by Acknowledge adds its own
            // row for the alert, and an unacknowledged alert appears once with a null
            // Acknowledgement_By.
            strQuery.Append("inner join ehr_alerttypes_mstr etm on etm.alerttype_id = pae.source_type left outer join patient_alerts_ehr_audit paea");
            strQuery.Append(" on pae.alert_id = paea.alert_id WHERE pae.practice_id = @practice_id AND pae.person_id = @person_id");
            // Only rows with delete_ind 'N' are returned, which is how UpdateAlert and RemoveAlert
            // hide an alert by setting 'Y' while the row stays in the table.
            strQuery.Append(" AND pae.delete_ind = 'N' order by etm.alerttype_description,eam.description");

            List<SmartParam> smartParams = new List<SmartParam>();

            // The practice comes from the session and not from the caller, so a person id that
            // belongs to another practice yields an empty list.
            smartParams.Add(new SmartParam("@practice_id", this.Session.PracticeId, ParameterDirection.Input));

            smartParams.Add(new SmartParam("@person_id", personId, ParameterDirection.Input));

            using (DatabaseClient client = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                using (SmartDataTable dt = new SmartDataTable(strQuery.ToString(), client, smartParams.ToArray()))
                {
                    // EntityHelper maps the table's rows onto Alert objects, and ToList on return
                    // builds the list the caller receives.
                    retVal = new EntityHelper<Alert>(dt);
                }
            }

            return retVal.ToList();
        }

        public IEnumerable<EPMAlert> GetEPMAlerts(Guid personId)
        {
            string strName = "ng_get_alert_msgs";
            // Today's local date as an eight-digit year, month, day string, bound to pi_today.
            string dtStr = DateTime.Now.ToString("yyyyMMdd");

            using (var client = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                var result = new List<EPMAlert>();

                var paramList = new List<SmartParam>();

                paramList.Add(new SmartParam("pi_practice_id", this.Session.PracticeId));

                paramList.Add(new SmartParam("pi_src_person_id", personId));

                paramList.Add(new SmartParam("pi_today", dtStr));

                paramList.Add(new SmartParam("pi_view_ind", "C"));

                // Passes the practice's indicator from GetEPMAlertPrefrence, which is "N" when the
                // practice has no active practice_alerts row.
                paramList.Add(new SmartParam("pi_reference_scheduling_ind", GetEPMAlertPrefrence()));

                paramList.Add(new SmartParam("pi_enterprise_id", this.Session.EnterpriseId));

                using (var command = client.CreateDBCommand(strName, paramList.ToArray()))
                {
                    using (var rdr = command.ExecuteReader(CommandBehavior.Default))
                    {
                        // Each row becomes one EPMAlert. Column 0 is a type code that GetAlertType
                        // turns into a label (for example "BP" gives "Account Bad Debt"), and
                        // column 1 is the message text.
                        while (rdr.Read())
                        {
                            EPMAlert alert = new EPMAlert();
                            alert.AlertMessageType = GetAlertType(rdr.GetValue(0).ToString());
                            alert.AlertMessage = rdr.GetValue(1).ToString();
                            result.Add(alert);
                        }
                    }
                }

                // Returned from inside the using block, so the client is disposed as the method
                // exits, after the reader has been read to the end.
                return result;
            }
        }


        /// <summary>
        /// Grabs all active alert types for the alerts popup
        /// </summary>
        /// <returns></returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<AlertType> GetAlertTypes()
        {
            StringBuilder strQuery = new StringBuilder();
            IEnumerable<AlertType> retVal = null;
            // Types whose description begins with "Patient Reg" are excluded by the LIKE prefix,
            // and the rest come back in order_nbr order.
            strQuery.Append("select alerttype_id,alerttype_description from ehr_alerttypes_mstr where ");
            strQuery.Append("alerttype_description not like 'Patient Reg%' order by order_nbr");
            // The query takes no parameters, so an empty array is passed to SmartDataTable.
            List<SmartParam> smartParams = new List<SmartParam>();
            using (DatabaseClient client = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                using (SmartDataTable dt = new SmartDataTable(strQuery.ToString(), client, smartParams.ToArray()))
                {
                    retVal = new EntityHelper<AlertType>(dt);
                }
            }
            return retVal.ToList();
        }

        /// <summary>
        /// Get alert messages for alert popup
        /// </summary>
        /// <returns></returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<AlertMessage> GetAlertMessages()
        {
            // Returns every catalog message with delete_ind 'N' and applies no practice or
            // enterprise filter, so messages added through InsertAlertMessage under any practice
            // are included.
            string query = "select alerttype_id,message_id,description from ehr_alerts_mstr where delete_ind = 'N'";
            IEnumerable<AlertMessage> retVal = null;

            List<SmartParam> smartParams = new List<SmartParam>();
            using (DatabaseClient client = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                using (SmartDataTable dt = new SmartDataTable(query, client, smartParams.ToArray()))
                {
                    retVal = new EntityHelper<AlertMessage>(dt);
                }
            }

            return retVal.ToList();
        }

        /// <summary>
        /// Save custom alert message
        /// </summary>
        /// <param name="message"></param>
        [OperationBehavior(TransactionScopeRequired = false)]
        public void InsertAlertMessage(AlertMessage message)
        {
            // Server-side getdate() sets both timestamps, and the new row starts with delete_ind
            // 'N'.
            string query = "INSERT INTO ehr_alerts_mstr(enterprise_id, practice_id, alerttype_id, message_id, description, delete_ind, create_timestamp, created_by, modify_timestamp,modified_by) VALUES (@p_EnterpriseId,@p_PracticeId,@p_AlertTypeId,@p_MessageId,@p_Description,@p_Deleted,getdate(),@p_CreatedBy,getdate(),@p_ModifiedBy)";

            List<SmartParam> smartParams = new List<SmartParam>();

            smartParams.Add(new SmartParam("@p_EnterpriseId", this.Session.EnterpriseId, ParameterDirection.Input));

            smartParams.Add(new SmartParam("@p_PracticeId", this.Session.PracticeId, ParameterDirection.Input));

            // Only AlertTypeId and MessageDescription are read from the message. Every other
            // column comes from the session or is generated here.
            smartParams.Add(new SmartParam("@p_AlertTypeId", message.AlertTypeId, ParameterDirection.Input));

            // A new message id is generated on every call and is not written back to the message
            // object, so this method does not give the caller the id.
            smartParams.Add(new SmartParam("@p_MessageId", Guid.NewGuid(), ParameterDirection.Input));

            smartParams.Add(new SmartParam("@p_Description", message.MessageDescription, ParameterDirection.Input));

            smartParams.Add(new SmartParam("@p_Deleted", "N", ParameterDirection.Input));

            smartParams.Add(new SmartParam("@p_CreatedBy", this.Session.UserId, ParameterDirection.Input));

            smartParams.Add(new SmartParam("@p_ModifiedBy", this.Session.UserId, ParameterDirection.Input));

            using (DatabaseClient client = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                client.ExecuteNonQuery(query, smartParams.ToArray());
            }
        }

        /// <summary>
        /// Insert user patient alert
        /// </summary>
        /// <param name="alert"></param>
        /// <param name="personId"></param>
        [OperationBehavior(TransactionScopeRequired = false)]
        public void InsertAlert(Alert alert, Guid personId)
        {
            // An empty message id marks a custom alert with no catalog entry, so the flag is set
            // and a new id generated, both on the caller's object. A caller that sets
            // isCustomAlert itself with a non-empty id also gets the user_description column.
            if (alert.MessageId == Guid.Empty)
            {
                alert.isCustomAlert = true;
                alert.MessageId = Guid.NewGuid();
            }

            // The column list and the values list each gain one entry under the same isCustomAlert
            // test, which keeps their counts equal: 19 for a catalog alert and 20 with
            // user_description for a custom one. {fn Now()} is the ODBC escape for the current
            // timestamp.
            string strQuery = "INSERT INTO patient_alerts_ehr(alert_id,practice_id,person_id,comment,delete_ind,source_type,created_by,create_timestamp, modified_by, modify_timestamp, create_timestamp_tz, modify_timestamp_tz, message_id, flag_ind, disruptive_ind, acknowledge_by, code, code_system,subtype_id" + (alert.isCustomAlert ? ",user_description" : string.Empty) + ")VALUES(@p_AlertId, @p_PracticeId, "
                + "@p_PersonId, @p_Comment, @p_Deleted, @p_source, @p_CreatedBy, {fn Now()}, @p_ModifiedBy,"
                + " {fn Now()}, @p_CreateTimeStampTimezone, @p_ModifyTimeStampTimezone, @p_MessageId, @p_FlagInd, @p_DisruptiveInd, @p_AcknowledgeBy, @p_Code, @p_System, @p_SubTypeID" + (alert.isCustomAlert ? ",@p_Description" : string.Empty) + ")";

            using (DatabaseClient client = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                List<SmartParam> smartParams = new List<SmartParam>();

                // The new alert id is set on the caller's object before the insert, so GetSeqNo
                // and SaveToAlertsHistory below, and the caller afterwards, all see it.
                alert.AlertId = Guid.NewGuid();
                // Comment is normalized on the object itself, so the history snapshot also stores
                // an empty string rather than null.
                alert.Comment = alert.Comment ?? string.Empty;
                smartParams.Add(new SmartParam("@p_AlertId", alert.AlertId, ParameterDirection.Input));

                smartParams.Add(new SmartParam("@p_PracticeId", this.Session.PracticeId, ParameterDirection.Input));

                smartParams.Add(new SmartParam("@p_PersonId", personId, ParameterDirection.Input));

                smartParams.Add(new SmartParam("@p_Comment", alert.Comment == null ? string.Empty : alert.Comment, ParameterDirection.Input));

                smartParams.Add(new SmartParam("@p_Deleted", 'N', ParameterDirection.Input));

                smartParams.Add(new SmartParam("@p_source", alert.AlertTypeId, ParameterDirection.Input));

                smartParams.Add(new SmartParam("@p_CreatedBy", this.Session.UserId, ParameterDirection.Input));

                smartParams.Add(new SmartParam("@p_ModifiedBy", this.Session.UserId, ParameterDirection.Input));

                // The timezone columns, code and code system are always written as empty strings
                // and the subtype as the empty GUID, because this method takes no values for them.
                smartParams.Add(new SmartParam("@p_CreateTimeStampTimezone", string.Empty, ParameterDirection.Input));

                smartParams.Add(new SmartParam("@p_ModifyTimeStampTimezone", string.Empty, ParameterDirection.Input));

                smartParams.Add(new SmartParam("@p_MessageId", alert.MessageId, ParameterDirection.Input));

                // Flags are stored as the text "Y" or "N", and ShouldAcknowledge drives
                // disruptive_ind.
                smartParams.Add(new SmartParam("@p_FlagInd", alert.IsFlagged ? "Y": "N", ParameterDirection.Input));

                smartParams.Add(new SmartParam("@p_DisruptiveInd", alert.ShouldAcknowledge ? "Y": "N", ParameterDirection.Input));

                smartParams.Add(new SmartParam("@p_AcknowledgeBy", alert.ShouldAcknowledgedBy, ParameterDirection.Input));

                smartParams.Add(new SmartParam("@p_Code", string.Empty, ParameterDirection.Input));

                smartParams.Add(new SmartParam("@p_System", string.Empty, ParameterDirection.Input));

                smartParams.Add(new SmartParam("@p_SubTypeID", Guid.Empty, ParameterDirection.Input));

                if (alert.isCustomAlert)
                {
                    // Added only for custom alerts, to match the @p_Description placeholder
                    // appended to the statement.
                    smartParams.Add(new SmartParam("@p_Description", alert.UserDescription, ParameterDirection.Input));
                }

                // The sequence number is read from history after the insert. For a brand-new alert
                // id the history table holds no rows, so GetSeqNo returns 0 + 1 = 1 and the first
                // snapshot gets sequence 1.
                client.ExecuteNonQuery(strQuery, smartParams.ToArray());

                int sequenceNo = GetSeqNo(alert.AlertId);

                // save audit info

                SaveToAlertsHistory(alert, personId, sequenceNo);
            }
        }

        [OperationBehavior(TransactionScopeRequired = false)]
        public void UpdateAlert(Alert alert, Guid personId)
        {
            string query = string.Empty;

            List<SmartParam> smartParams = new List<SmartParam>();

            smartParams.Add(new SmartParam("@p_alertId", alert.AlertId, ParameterDirection.Input));

            smartParams.Add(new SmartParam("@p_PracticeId", this.Session.PracticeId, ParameterDirection.Input));

            // delete or update
            if (alert.IsDeleted == 'Y')
            {
                // An IsDeleted value of 'Y' only flips delete_ind and binds just the id and
                // practice parameters, leaving comment, flags and acknowledger untouched. Any
                // other value takes the else branch and rewrites those columns and the modify
                // stamp.
                query = "update patient_alerts_ehr set delete_ind = 'Y' where alert_id=@p_alertId and practice_id = @p_PracticeId";
            }
            else
            {
                // The update also filters on practice id, so an alert id from another practice
                // changes no rows. The affected row count is not checked, so the history snapshot
                // is written either way.
                query = "update patient_alerts_ehr set comment = @p_Comment, modify_timestamp = getdate(), modified_by = @p_ModifiedBy, flag_ind = @p_FlagInd, disruptive_ind = @p_DisruptiveInd, acknowledge_by = @p_AcknowledgementBy where alert_id = @p_alertId and practice_id = @p_PracticeId";

                smartParams.Add(new SmartParam("@p_Comment", alert.Comment ?? string.Empty, ParameterDirection.Input));

                smartParams.Add(new SmartParam("@p_ModifiedBy", this.Session.UserId, ParameterDirection.Input));

                // Flags here are bound as the chars 'Y' and 'N'.
                smartParams.Add(new SmartParam("@p_FlagInd", alert.IsFlagged ? 'Y' : 'N', ParameterDirection.Input));

                smartParams.Add(new SmartParam("@p_DisruptiveInd", alert.ShouldAcknowledge ? 'Y' : 'N', ParameterDirection.Input));

                smartParams.Add(new SmartParam("@p_AcknowledgementBy", alert.ShouldAcknowledgedBy, ParameterDirection.Input));
            }

            using (DatabaseClient client = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                // execute
                client.ExecuteNonQuery(query, smartParams.ToArray());

                // This is the next number after the snapshots already stored for this alert; with
                // snapshots 1 and 2 present, the query yields 3.
                int sequenceNo = GetSeqNo(alert.AlertId);

                // save to audit
                SaveToAlertsHistory(alert, personId, sequenceNo);
            }
        }

        [OperationBehavior(TransactionScopeRequired = false)]
        public void RemoveAlert(Alert alert, Guid personId)
        {
            // A soft delete: the row stays and Alerts stops returning it. Unlike UpdateAlert, this
            // sets 'Y' whatever alert.IsDeleted holds.
            string query = "update patient_alerts_ehr set delete_ind = 'Y' where alert_id =@alertId and practice_id = @practiceId";
            using (DatabaseClient client = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                List<SmartParam> smartParams = new List<SmartParam>();
                smartParams.Add(new SmartParam("@alertId", alert.AlertId, ParameterDirection.Input));
                smartParams.Add(new SmartParam("@practiceId", this.Session.PracticeId, ParameterDirection.Input));
                // The sequence argument is evaluated before SaveToAlertsHistory runs. The
                // snapshot's delete_ind comes from alert.IsDeleted as the caller passed it, not
                // from the value just written.
                client.ExecuteNonQuery(query, smartParams.ToArray());
                // save info
                SaveToAlertsHistory(alert, personId, GetSeqNo(alert.AlertId));
            }
        }

        /// <summary>
        /// Appends one snapshot row per change. seqNo should come from GetSeqNo for the same alert
        /// so snapshots count up from 1. The message column takes alert.Description, and a null
        /// description or comment is stored as an empty string.
        /// </summary>
        public void SaveToAlertsHistory(Alert alert, Guid personId, int seqNo)
        {
            // Both timestamps are set by {fn Now()} at insert time, so each snapshot records when
            // the change was logged.
            string query = "INSERT INTO patient_alerts_ehr_history ( practice_id, alert_id, seq_num, source_type, person_id, message_id, message, comment, flag_ind, delete_ind, disruptive_ind, acknowledge_by, created_by, modified_by, create_timestamp, modify_timestamp) VALUES";
            query += "( @p_PracticeId, @p_AlertId, @p_SeqNum, @p_SourceType, @p_PersonId, @p_MessageId,@p_Description, @p_Comment, @p_FlagInd, @p_DeleteInd,  @p_DisruptiveInd, @p_AcknowledgeBy, @p_CreatedBy, @p_ModifiedBy, {fn Now()}, {fn Now()})";

            // If no stored procedure exist for insert, create parameterized plain query
            using (DatabaseClient client = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                List<SmartParam> smartParams = new List<SmartParam>();

                smartParams.Add(new SmartParam("@p_PracticeId", this.Session.PracticeId, ParameterDirection.Input));

                smartParams.Add(new SmartParam("@p_AlertId", alert.AlertId, ParameterDirection.Input));

                smartParams.Add(new SmartParam("@p_SeqNum", seqNo, ParameterDirection.Input));

                smartParams.Add(new SmartParam("@p_SourceType", alert.AlertTypeId, ParameterDirection.Input));

                smartParams.Add(new SmartParam("@p_PersonId", personId, ParameterDirection.Input));

                smartParams.Add(new SmartParam("@p_MessageId", alert.MessageId, ParameterDirection.Input));

                smartParams.Add(new SmartParam("@p_Description", alert.Description ?? string.Empty, ParameterDirection.Input));

                smartParams.Add(new SmartParam("@p_Comment", alert.Comment ?? string.Empty, ParameterDirection.Input));

                smartParams.Add(new SmartParam("@p_FlagInd", alert.IsFlagged ? 'Y' : 'N', ParameterDirection.Input));

                // IsDeleted is passed through unchanged, so the snapshot records whatever delete
                // state the caller's object carries.
                smartParams.Add(new SmartParam("@p_DeleteInd", alert.IsDeleted, ParameterDirection.Input));

                smartParams.Add(new SmartParam("@p_DisruptiveInd", alert.ShouldAcknowledge ? 'Y' : 'N', ParameterDirection.Input));

                smartParams.Add(new SmartParam("@p_AcknowledgeBy", alert.ShouldAcknowledgedBy, ParameterDirection.Input));

                smartParams.Add(new SmartParam("@p_CreatedBy", this.Session.UserId, ParameterDirection.Input));

                smartParams.Add(new SmartParam("@p_ModifiedBy", this.Session.UserId, ParameterDirection.Input));

                client.ExecuteNonQuery(query, smartParams.ToArray());
            }
        }


        [OperationBehavior(TransactionScopeRequired = false)]
        public string GetUserRelationship()
        {
            string userRelation = string.Empty;

            List<SmartParam> smartParams = new List<SmartParam>();

            StringBuilder strSql = new StringBuilder();

            // Joins user, cross-reference and relationship tables in the WHERE clause for the
            // session user, skipping cross-reference rows that have no relationship id.
            strSql.Append("SELECT r.relationship_desc FROM user_provider_xref x , user_provider_relationship r, user_mstr u  ");

            strSql.Append("WHERE u.user_id = @paramUserId AND x.relationship_id = r.relationship_id AND x.user_id = u.user_id AND x.relationship_id IS NOT NULL");

            smartParams.Add(new SmartParam("@paramUserId", this.Session.UserId));

            using (DatabaseClient client = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                using (SmartDataReader dataReader = new SmartDataReader(strSql.ToString(), client, smartParams.ToArray()))
                {
                    // Only the first row is used, so for a user with several relationships the
                    // result depends on the order the database returns rows in. With no rows the
                    // empty string is returned.
                    if (dataReader.Read())
                    {
                        userRelation = dataReader[0].ToString().Trim();
                    }
                }
            }
            return userRelation;
        }

        [OperationBehavior(TransactionScopeRequired = false)]
        public void Acknowledge(Guid alertId)
        {
            // The INSERT ... SELECT writes an audit row only when the alert exists in the
            // session's practice. For an unknown id or another practice's alert, nothing is
            // inserted and the statement still completes.
            string query = "insert into patient_alerts_ehr_audit (audit_id, alert_id, created_by, modified_by) ";

            query += "select @p_AuditID, alert_id, @p_CreatedBy, @p_ModifiedBy from patient_alerts_ehr where alert_id = @p_AlertId and practice_id = @p_PracticeId";

            List<SmartParam> smartParams = new List<SmartParam>();

            // Each call gets a new audit id, so acknowledging the same alert twice stores two
            // rows, and Alerts then returns that alert once per acknowledgement.
            smartParams.Add(new SmartParam("@p_AuditID", Guid.NewGuid(), ParameterDirection.Input));

            smartParams.Add(new SmartParam("@p_AlertId", alertId, ParameterDirection.Input));

            smartParams.Add(new SmartParam("@p_PracticeId", this.Session.PracticeId, ParameterDirection.Input));

            smartParams.Add(new SmartParam("@p_CreatedBy", this.Session.UserId, ParameterDirection.Input));

            smartParams.Add(new SmartParam("@p_ModifiedBy", this.Session.UserId, ParameterDirection.Input));

            using (DatabaseClient Client = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                Client.ExecuteNonQuery(query, smartParams.ToArray());
            }
        }

        [OperationBehavior(TransactionScopeRequired = false)]
        public bool GetEPMAlertsPreference()
        {
            // default value shows alerts
            bool preference = true;

            using (DatabaseClient db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                string sql = "select show_epm_alerts_ind from patient_info_bar_settings where practice_id = @practiceId";

                List<SmartParam> smartParams = new List<SmartParam>();

                smartParams.Add(new SmartParam("@practiceId", this.Session.PracticeId, ParameterDirection.Input));

                using (var command = db.CreateDBCommand(sql, smartParams.ToArray()))
                {
                    using (var rdr = command.ExecuteReader(CommandBehavior.Default))
                    {
                        if (rdr.Read())
                        {
                            // Only the exact value "N" turns the preference off. Any other value,
                            // and a missing settings row, leave the default of true.
                            preference = rdr.GetString(0) == "N" ? false : true;
                        }
                    }
                }
            }

            return preference;

        }

        private int GetSeqNo(Guid alertId)
        {
            using (DatabaseClient db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                // ISNULL turns the empty MAX for an alert with no history into 0, so the first
                // number is 1. Otherwise the result is one more than the highest stored, for
                // example 4 after 1, 2 and 3.
                string query = "SELECT ISNULL(MAX(seq_num), 0) + 1 from patient_alerts_ehr_history WHERE alert_id = @alertId";

                List<SmartParam> smartParams = new List<SmartParam>();

                smartParams.Add(new SmartParam("@alertId", alertId, ParameterDirection.Input));

                // The scalar is cast straight to int, so the query's result must come back as an
                // int value.
                return (int)db.ExecuteScalar(query, smartParams.ToArray());
            }
        }

        /// <summary>
        /// Maps a type code from the ng_get_alert_msgs result to its display label. Matching is
        /// exact and case-sensitive, so lower-case "a" falls to the default.
        /// </summary>
        private string GetAlertType(string alertType)
        {

            string alert = string.Empty;

            switch (alertType)
            {
                case "A":
                    alert = "Account";
                    break;

                case "C":
                    alert = "Chart";
                    break;

                case "S":
                    alert = "System";
                    break;

                case "PN":
                    alert = "Privacy Notice";
                    break;

                case "CC":
                    alert = "Open Case";
                    break;

                case "AW":
                    alert = "Active Wait List Items";
                    break;

                case "AC":
                    alert = "After Care";
                    break;

                case "AR":
                    alert = "Active Recall Plans";
                    break;

                // Both of these codes produce the same label.
                case "BA":
                case "BP":
                    alert = "Account Bad Debt";
                    break;

                case "CA":
                    alert = "Cancelled/No-Show Appointments";
                    break;

                case "CM":
                    alert = "Patient Co-Managed";
                    break;

                case "FA":
                    alert = "Future Appointments";
                    break;

                case "PE":
                    alert = "Patient Expired";
                    break;

                case "TP":
                    alert = "Tasks";
                    break;

                case "PS":
                    alert = "Patient Status";
                    break;

                case "SF":
                    alert = "Sliding Fee Schedule";
                    break;

                case "PP":
                    alert = "Percent Of Poverty";
                    break;

                case "PR":
                    alert = "Patient Responsibility";
                    break;

                case "PC":
                    alert = "EHR Pending Charges";
                    break;

                case "UP":
                    alert = "Unapplied Payments";
                    break;

                case "OC":
                    alert = "Outsourced Items";
                    break;

                case "CP":
                    alert = "Telephone Numbers & E-mail";
                    break;

                case "PB":
                    alert = "Enterprise Balance";
                    break;

                case "BZ":
                    alert = "Previous Bad Debt - Account";
                    break;

                // Any unlisted code, including an empty string, yields "Unknown Type" rather than
                // an error.
                default:
                    alert = "Unknown Type";
                    break;
            }

            return alert;
        }

        private string GetEPMAlertPrefrence()
        {
            // "N" is kept when the practice has no row with delete_ind 'N'. Otherwise the stored
            // indicator is returned unchanged, and GetEPMAlerts sends it as
            // pi_reference_scheduling_ind.
            string enableEPM = "N";
            using (DatabaseClient db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                string strName = "select alerts_refschedsysalerts_ind from practice_alerts where practice_id = @practiceId and delete_ind='N'";

                List<SmartParam> smartParams = new List<SmartParam>();

                smartParams.Add(new SmartParam("@practiceId", this.Session.PracticeId, ParameterDirection.Input));

                using (var command = db.CreateDBCommand(strName, smartParams.ToArray()))
                {
                    using (var rdr = command.ExecuteReader(CommandBehavior.Default))
                    {
                        if (rdr.Read())
                        {
                            enableEPM = rdr.GetString(0);
                        }
                    }
                }

                return enableEPM;
            }
        }
    }
}

/*
 * Stores and reads the database records behind electronic prescribing and pharmacy refill
 * handling: outgoing message history and the export queue, prescription audits, refill requests
 * and their workflow tasks, patient emails and drug-id lookups. ErxDataAccess is an in-process
 * service whose methods each open their own DatabaseClient, bind named SmartParam values and run
 * inline SQL or stored procedures, with enterprise, practice and user ids taken from Session.
 * Messages are keyed by a caller-supplied message id: AddToErxHistory writes the request row that
 * UpdateErxHistory later fills with the response and GetRequestMessage reads back. For refill
 * requests the methods cover lookup of pending and unmatched requests, matching to a person,
 * accepting and completing the workflow task, renewing the medication and recording the response
 * on rx_refill_request. Nothing is kept on the instance between calls; shared context comes only
 * from the session.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using GalraNo.Contract.ClinicalChart;
using GalraNo.DataAccess.ApplicationInfo;
using RenvoVo.Server;
using GalraNo.Core;
using GalraNo.Data;
using GalraNo.iFX.Core;
using GalraNo.Contract.ErxRefills;
using System.ServiceModel;
using System.Text;
using GalraNo.iFX.Data;
using System.Diagnostics;
using GalraNo.Contract.Erx;

namespace GalraNo.DataAccess.Erx
{
    /// <summary>
    /// Operations marked TransactionScopeRequired = false do not require an ambient transaction,
    /// and the only explicit transaction in the class is the one
    /// CompleteErxRefillRequestWorkflowTask opens on its own client.
    /// </summary>
    [InProcServiceBehavior]
    [IxlaTra]
    public class ErxDataAccess : InProcServiceBase, IErxDataAccess
    {
        /// <summary>
        /// Records an outgoing eRx request under messageId, stamped with the session enterprise,
        /// practice and user as both creator and modifier. erxType and messageType are upper-cased,
        /// so a null in either throws a NullReferenceException before any database work.
        /// GetRequestMessage later parses the stored erx_type into enumEnrollmentType, so erxType
        /// must spell a member name of that enum or the read-back throws.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public void AddToErxHistory(string erxType, string messageType, string requestMessage, Guid messageId, Guid pharmacyId, Guid providerId, Guid personId, Guid medicationId)
        {
            List<SmartParam> parameters = new List<SmartParam>();
            StringBuilder sb = new StringBuilder();
            sb.Append("INSERT INTO erx_message_history ");
            sb.Append("(enterprise_id, practice_id, message_id, erx_type, request_type, request_message, pharmacy_id, provider_id, person_id, medication_id, created_by, modified_by, create_timestamp, modify_timestamp) ");
            sb.Append("VALUES (@pi_enterprise_id, @pi_practice_id, @pi_message_id, @pi_erx_type, @pi_request_type, @pi_request_message, @pi_pharmacy_id, @pi_provider_id, @pi_person_id, @pi_medication_id, @pi_created_id, @pi_modified_id, getdate(), getdate());");
            parameters.Add(new SmartParam("@pi_enterprise_id", Session.EnterpriseId, ParameterDirection.Input));
            parameters.Add(new SmartParam("@pi_practice_id", Session.PracticeId, ParameterDirection.Input));
            parameters.Add(new SmartParam("@pi_message_id", messageId, ParameterDirection.Input));
            // Upper-casing here pairs with the case-insensitive Enum.Parse in GetRequestMessage;
            // requestMessage itself is stored exactly as given.
            parameters.Add(new SmartParam("@pi_erx_type", erxType.ToUpper(), ParameterDirection.Input));
            parameters.Add(new SmartParam("@pi_request_type", messageType.ToUpper(), ParameterDirection.Input));
            parameters.Add(new SmartParam("@pi_request_message", requestMessage, ParameterDirection.Input));
            parameters.Add(new SmartParam("@pi_pharmacy_id", pharmacyId, ParameterDirection.Input));
            parameters.Add(new SmartParam("@pi_provider_id", providerId, ParameterDirection.Input));
            parameters.Add(new SmartParam("@pi_person_id", personId, ParameterDirection.Input));
            parameters.Add(new SmartParam("@pi_medication_id", medicationId, ParameterDirection.Input));
            parameters.Add(new SmartParam("@pi_created_id", Session.UserId, ParameterDirection.Input));
            parameters.Add(new SmartParam("@pi_modified_id", Session.UserId, ParameterDirection.Input));
            using (DatabaseClient db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                // The trace line is written only after ExecuteNonQuery returns, so an insert that
                // throws leaves no trace entry.
                db.ExecuteNonQuery(sb.ToString(), parameters.ToArray());
                StringBuilder traceMsg = new StringBuilder();
                traceMsg.AppendFormat("inserting message_id '{0}' into erx_message_history", messageId);
                Trace.WriteLine(traceMsg.ToString());
            }
        }

        /// <summary>
        /// Completes the history row written by AddToErxHistory by matching message_id and setting
        /// the response fields, the modifier and the modify time. Unlike the insert, responseType
        /// is stored as given and not upper-cased. A message id with no row updates nothing, and no
        /// row count is checked here.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public void UpdateErxHistory(Guid messageId, string responseType, string responseMessage)
        {
            List<SmartParam> parameters = new List<SmartParam>();
            StringBuilder sb = new StringBuilder();

            sb.Append("UPDATE erx_message_history SET response_type = @pi_response_type, response_message = @pi_response_message, modified_by = @pi_user_id, modify_timestamp = getdate() ");
            sb.Append("WHERE message_id = @pi_message_id");

            parameters.Add(new SmartParam("@pi_response_type", responseType, ParameterDirection.Input));
            parameters.Add(new SmartParam("@pi_response_message", responseMessage, ParameterDirection.Input));
            parameters.Add(new SmartParam("@pi_user_id", Session.UserId, ParameterDirection.Input));
            parameters.Add(new SmartParam("@pi_message_id", messageId, ParameterDirection.Input));

            using (DatabaseClient db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                db.ExecuteNonQuery(sb.ToString(), parameters.ToArray());
            }
        }

        /// <summary>
        /// Queues a message in surescripts_msg_export with sent_count 0 and NULL last_sent, error,
        /// response, description, code and data, so the row starts out as never sent. messageType
        /// and messageStatus are upper-cased (a null throws), while messageText is stored
        /// unchanged; the session user fills both created_by and modified_by.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public void AddToSureScriptsMsgExport(string messageText, string messageType, Guid messageId, string messageStatus)
        {
            List<SmartParam> parameters = new List<SmartParam>();
            StringBuilder sb = new StringBuilder();
            sb.Append("INSERT INTO surescripts_msg_export ");
            sb.Append("(message_id, message_type, status, sent_count, last_sent, err_message_id, message, created_by, create_timestamp, response_text, response_status, description, code, data, modified_by, modify_timestamp, row_timestamp) ");
            sb.Append("VALUES (@pi_messageid, @pi_messagetype, @pi_messagestatus, 0, NULL, NULL, @pi_messagetext, @pi_created_id, GetDate(), NULL, NULL, NULL, NULL, NULL, @pi_modified_id, GetDate(), NULL);");
            parameters.Add(new SmartParam("@pi_messageid", messageId, ParameterDirection.Input));
            parameters.Add(new SmartParam("@pi_messagetype", messageType.ToUpper(), ParameterDirection.Input));
            parameters.Add(new SmartParam("@pi_messagestatus", messageStatus.ToUpper(), ParameterDirection.Input));
            parameters.Add(new SmartParam("@pi_messagetext", messageText, ParameterDirection.Input));
            parameters.Add(new SmartParam("@pi_modified_id", Session.UserId, ParameterDirection.Input));
            parameters.Add(new SmartParam("@pi_created_id", Session.UserId, ParameterDirection.Input));
            using (DatabaseClient db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                db.ExecuteNonQuery(sb.ToString(), parameters.ToArray());
                StringBuilder traceMsg = new StringBuilder();
                traceMsg.AppendFormat("inserting message_id '{0}' into surescripts_msg_export", messageId);
                Trace.WriteLine(traceMsg.ToString());
            }
        }

        /// <summary>
        /// Writes one prescription_audit row for an electronic send of a medication to a single
        /// destination, then points that patient_medication row at the new audit and returns the
        /// audit id. Both statements use the same auditGuid, which is what ties the medication to
        /// its latest send. Each step opens its own client and builds its own ServerDateTime, so
        /// the two tz reference values come from separate reads of the server clock.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public Guid AuditSentMedication(PatientMedication medication, Guid destinationId, string destinationName, Guid exportId)
        {
            Guid auditGuid = Guid.NewGuid();
            StringBuilder sb = new StringBuilder();
            List<SmartParam> parameters = new List<SmartParam>();

            using (var db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                // ServerDateTime combines the database server's current time with the session time
                // zone; its ReferenceId fills create_timestamp_tz next to the plain getdate()
                // timestamp.
                ServerDateTime serverDateTime = new ServerDateTime(db.TimeZoneDbHelper, db.TimeZoneDbHelper.ServerNow, Session.TimeZone);
                sb.Append("INSERT INTO prescription_audit ");
                sb.Append("(uniq_id, operation_id, enc_id, medication_uniq_id, operation_type, destination, destination_2, created_by, create_timestamp, gcn, export_id, pres_desc, create_timestamp_tz) ");
                sb.Append("VALUES (@paramAuditId, @paramOperationId, @paramEncId, @paramMedUniqId, @paramOperationType, @paramDest1Id, @paramDest2Id, @paramUserId, getdate(), @paramGcn, @paramExportId, @paramDescription, @paramCreateTZ)");
                parameters.Add(new SmartParam("@paramAuditId", auditGuid)); //ID for the auditing event
                // A fresh id is made on each call, so two sends of the same medication never share
                // an operation id.
                parameters.Add(new SmartParam("@paramOperationId", Guid.NewGuid())); //ID for this 'order' to 1 or more pharmacies
                parameters.Add(new SmartParam("@paramEncId", medication.EncounterId));
                parameters.Add(new SmartParam("@paramMedUniqId", medication.UniqueId));
                parameters.Add(new SmartParam("@paramOperationType", "E")); //P - paper rx, E - Electronic rx
                parameters.Add(new SmartParam("@paramDest1Id", destinationName)); //We need names for the pharmacies, the NCPDP IDs are not helpful
                parameters.Add(new SmartParam("@paramDest2Id", destinationId));
                parameters.Add(new SmartParam("@paramUserId", Session.UserId));
                parameters.Add(new SmartParam("@paramGcn", medication.GCN_SeqNo));
                parameters.Add(new SmartParam("@paramExportId", exportId));
                parameters.Add(new SmartParam("@paramDescription", medication.MedicationName));
                parameters.Add(new SmartParam("@paramCreateTZ", serverDateTime.ReferenceId));
                db.ExecuteNonQuery(sb.ToString(), parameters.ToArray());
            }

            // The locals are reset before reuse, so none of the insert's parameters are carried
            // into the update statement.
            parameters = new List<SmartParam>();
            sb = new StringBuilder();
            using (var db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                ServerDateTime serverDateTime = new ServerDateTime(db.TimeZoneDbHelper, db.TimeZoneDbHelper.ServerNow, Session.TimeZone);
                sb.Append("UPDATE patient_medication ");
                // last_audit_type 'E' matches the operation_type 'E' written on the audit row
                // above.
                sb.Append("SET send_audit_id = @paramAuditId, last_audit_type = 'E', modify_timestamp = getdate(), modified_by = @paramUserId, modify_timestamp_tz = @paramModifyTz ");
                sb.Append("WHERE uniq_id = @paramUniqId");
                parameters.Add(new SmartParam("@paramAuditId", auditGuid));
                parameters.Add(new SmartParam("@paramUserId", Session.UserId));
                parameters.Add(new SmartParam("@paramUniqId", medication.UniqueId));
                parameters.Add(new SmartParam("@paramModifyTz", serverDateTime.ReferenceId));
                db.ExecuteNonQuery(sb.ToString(), parameters.ToArray());
                StringBuilder traceMsg = new StringBuilder();
                // The trace is written only after the update has executed without throwing.
                traceMsg.AppendFormat("updating patient_medication uniq_id '{0}' as sent", medication.UniqueId);
                Trace.WriteLine(traceMsg.ToString());
            }

            return auditGuid;
        }

        /// <summary>
        /// Links a refill request to the outgoing message id that answers it and records the
        /// session user as modifier; a request id with no row updates nothing.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public void UpdateErxRefillRequest(Guid requestId, Guid messageId)
        {
            List<SmartParam> parameters = new List<SmartParam>();
            StringBuilder sb = new StringBuilder();

            sb.Append("UPDATE rx_refill_request SET message_id = @message_id, modified_by = @pi_user_id, modify_timestamp = getdate() WHERE request_id = @request_id");

            parameters.Add(new SmartParam("@message_id", messageId, ParameterDirection.Input));
            parameters.Add(new SmartParam("@pi_user_id", Session.UserId, ParameterDirection.Input));
            parameters.Add(new SmartParam("@request_id", requestId, ParameterDirection.Input));

            using (DatabaseClient db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                db.ExecuteNonQuery(sb.ToString(), parameters.ToArray());
            }
        }

        /// <summary>
        /// Returns the trimmed relationship description between the session user and providerId
        /// within the session enterprise and practice. When no xref row exists the result is an
        /// empty string, and when several match only the first row read is used.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public string GetUserProviderRelationship(Guid providerId)
        {
            string relationship = string.Empty;
            List<SmartParam> parameters = new List<SmartParam>();
            StringBuilder sb = new StringBuilder();

            sb.Append("SELECT r.relationship_desc FROM user_provider_xref x INNER JOIN user_provider_relationship r ON x.relationship_id = r.relationship_id ");
            sb.Append("WHERE enterprise_id= @paramEnterpriseId AND practice_id= @paramPracticeId AND x.user_id = @paramUserId AND x.provider_id = @paramProviderId");

            parameters.Add(new SmartParam("@paramEnterpriseId", Session.EnterpriseId));
            parameters.Add(new SmartParam("@paramPracticeId", Session.PracticeId));
            parameters.Add(new SmartParam("@paramUserId", Session.UserId));
            parameters.Add(new SmartParam("@paramProviderId", providerId));

            using (DatabaseClient db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                using (SmartDataReader sdr = new SmartDataReader(sb.ToString(), db, parameters.ToArray()))
                {
                    if (sdr.Read())
                    {
                        relationship = sdr[0].ToString().Trim();
                    }
                }
            }

            return relationship;
        }

        /// <summary>
        /// Counts refill requests for the provider and matched person that have no response yet and
        /// whose workflow task is open, not deleted and of item type 'R'. Although user_todo_list
        /// is LEFT JOINed, the WHERE conditions on t drop any request without a matching task row,
        /// so only requests with a live task are counted. The filter is the same text as in
        /// GetPendingRefills, and the two must be changed together for the count to agree with the
        /// list.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public int GetPendingRefillsCount(Guid personId, Guid providerId)
        {
            StringBuilder cmdText = new StringBuilder();
            List<SmartParam> parameters = new List<SmartParam>();
            int count = 0;
            cmdText.Append("SELECT count(*) ");
            cmdText.Append("FROM rx_refill_request r ");
            cmdText.Append("LEFT JOIN user_todo_list t ON t.task_id = r.workflow_task_id ");
            cmdText.Append("WHERE provider_id = @providerId AND matched_person_id = @personId AND refill_response is NULL AND t.task_completed = 0 AND t.pat_item_type = 'R' AND t.task_deleted IS NULL");

            parameters.Add(new SmartParam("@personId", personId, ParameterDirection.Input));
            parameters.Add(new SmartParam("@providerId", providerId, ParameterDirection.Input));

            using (DatabaseClient db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                using (SmartDataReader dr = new SmartDataReader(cmdText.ToString(), db, parameters.ToArray()))
                {
                    if (dr.Read())
                    {
                        // count(*) without GROUP BY always yields one row, so count stays 0 only
                        // because no request qualified.
                        count = dr[0].GetInt32();
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Returns the same pending set as GetPendingRefillsCount, with request id, workflow task
        /// id, requested medication text and requested refill quantity for each row, handed to
        /// EntityHelper to produce RefillRequest items.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<RefillRequest> GetPendingRefills(Guid personId, Guid providerId)
        {
            StringBuilder cmdText = new StringBuilder();
            List<SmartParam> parameters = new List<SmartParam>();
            IEnumerable<RefillRequest> rval = null;
            cmdText.Append("SELECT request_id, workflow_task_id, request_med, req_refill_qty ");
            cmdText.Append("FROM rx_refill_request r ");
            cmdText.Append("LEFT JOIN user_todo_list t ON t.task_id = r.workflow_task_id ");
            cmdText.Append("WHERE provider_id = @providerId AND matched_person_id = @personId AND refill_response is NULL AND t.task_completed = 0 AND t.pat_item_type = 'R' AND t.task_deleted IS NULL");

            parameters.Add(new SmartParam("@personId", personId, ParameterDirection.Input));
            parameters.Add(new SmartParam("@providerId", providerId, ParameterDirection.Input));

            using (DatabaseClient db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                using (SmartDataTable sdt = new SmartDataTable(cmdText.ToString(), db, parameters.ToArray()))
                {
                    rval = new GalraNo.iFX.Data.Entity.EntityHelper<RefillRequest>(sdt);
                }
            }

            return rval;
        }

        /// <summary>
        /// Looks up the stored request message and its eRx type by message id and returns null when
        /// there is no row. erx_type is upper-cased and parsed case-insensitively into
        /// enumEnrollmentType; a stored value that names no member makes Enum.Parse throw
        /// ArgumentException.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public RequestMessage GetRequestMessage(Guid messageId)
        {
            StringBuilder cmdText = new StringBuilder();
            List<SmartParam> parameters = new List<SmartParam>();
            RequestMessage rval = null;

            cmdText.Append("SELECT request_message, erx_type FROM erx_message_history ");
            cmdText.Append("WHERE message_id = @messageId");
            parameters.Add(new SmartParam("@messageId", messageId, ParameterDirection.Input));

            using (DatabaseClient db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                using (SmartDataReader dr = new SmartDataReader(cmdText.ToString(), db, parameters.ToArray()))
                {
                    if (dr.Read())
                    {
                        rval = new RequestMessage();
                        rval.Message = dr[0].GetString();
                        rval.Type = (enumEnrollmentType)Enum.Parse(typeof(enumEnrollmentType), dr[1].GetString().ToUpper(), true);
                    }
                }
            }

            return rval;
        }

        public RefillRequest GetRefill(Guid RequestId)
        {
            return new RefillRequest { };
        }

        [OperationBehavior(TransactionScopeRequired = false)]
        public ErxRefillDetails GetErxRefillDetails(Guid requestId)
        {
            StringBuilder cmdText = new StringBuilder();
            List<SmartParam> parameters = new List<SmartParam>();
            ErxRefillDetails refillDetails = null;

            bool useLegacyPharmacyData;
            using (IApplicationInfoDataAccess appDbDomain = CreateService<IApplicationInfoDataAccess>())
            {
                //Is there legacy pharmacy data in the older tables
                Version dbVersion = new Version(appDbDomain.GetDbVersion());
                useLegacyPharmacyData = dbVersion.CompareTo(new Version("5.8.0.0")) < 0 ? true  : false;
            }

            if (useLegacyPharmacyData)
            {
                // In the legacy branch pharmacy_id comes straight from pharmacy_mstr, matched on
                // the requesting NCPDP id.
                cmdText.Append("SELECT r.ndc_id, u.pat_acct_id, r.requesting_ncpdp_id, r.req_refill_qty, r.provider_id, ph.pharmacy_id, ph.name, r.requested_amount, r.workflow_task_id, ");
                cmdText.Append("r.sig, r.days_supply, r.last_fill_date, r.notes, r.rx_request_name, r.create_timestamp, ph.ncpdp_id, ph.address_line_1, ph.city, ph.state, ph.zip, ph.phone, r.request_med, r.dea_class, u.practice_id as task_practice_id ");
                cmdText.Append("FROM rx_refill_request r ");
                cmdText.Append("LEFT OUTER JOIN user_todo_list u ON u.task_id = r.workflow_task_id ");
                cmdText.Append("LEFT OUTER JOIN pharmacy_mstr ph ON ph.ncpdp_id = r.requesting_ncpdp_id ");
                cmdText.Append("WHERE r.request_id = @requestId");
            }
            else
            {
                // This branch selects the same 24 columns in the same order but takes pharmacy_id
                // from erx_pharmacy_xref; the reader below maps by ordinal, so adding or moving a
                // column means changing both branches and the mapping together.
                cmdText.Append("SELECT r.ndc_id, u.pat_acct_id, r.requesting_ncpdp_id, r.req_refill_qty, r.provider_id, px.pharmacy_id, ph.name, r.requested_amount, r.workflow_task_id, ");
                cmdText.Append("r.sig, r.days_supply, r.last_fill_date, r.notes, r.rx_request_name, r.create_timestamp, ph.ncpdp_id, ph.address_line_1, ph.city, ph.state, ph.zip, ph.phone, r.request_med, r.dea_class, u.practice_id as task_practice_id ");
                cmdText.Append("FROM rx_refill_request r ");
                cmdText.Append("LEFT OUTER JOIN user_todo_list u ON u.task_id = r.workflow_task_id ");
                cmdText.Append("LEFT OUTER JOIN erx_pharmacy_mstr ph ON ph.ncpdp_id = r.requesting_ncpdp_id ");
                // If several xref rows share one NCPDP id the join returns several rows, and only
                // the first one read is mapped.
                cmdText.Append("LEFT OUTER JOIN erx_pharmacy_xref px ON px.ncpdp_id = ph.ncpdp_id ");
                cmdText.Append("WHERE r.request_id = @requestId");
            }

            parameters.Add(new SmartParam("@requestId", requestId, ParameterDirection.Input));

            using (DatabaseClient db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                using (SmartDataReader dr = new SmartDataReader(cmdText.ToString(), db, parameters.ToArray()))
                {
                    if (dr.Read())
                    {
                        // Only the first row is mapped; MessageId and RequestId are both set from
                        // requestId.
                        refillDetails = new ErxRefillDetails();
                        refillDetails.MessageId = requestId;
                        refillDetails.RequestId = requestId;
                        refillDetails.NdcId = dr[0].ToString();
                        // PersonId comes from pat_acct_id on the linked task, not from a column of
                        // rx_refill_request.
                        refillDetails.PersonId = dr[1].GetSysGuid();
                        refillDetails.RequestingNcpdpId = dr[2].ToString();
                        refillDetails.RequestedRefillQuantity = dr[3].ToString();
                        refillDetails.ProviderId = dr[4].GetSysGuid();
                        refillDetails.PharmacyId = dr[5].GetSysGuid();
                        refillDetails.PharmacyName = dr[6].ToString();
                        refillDetails.RequestedAmount = dr[7].ToString();
                        refillDetails.WorkflowTaskId = dr[8].GetSysGuid();
                        refillDetails.Sig = dr[9].GetString();
                        refillDetails.DaysSupply = dr[10].GetString();
                        refillDetails.LastFillDate = dr[11].GetString();
                        refillDetails.Notes = dr[12].GetString();
                        refillDetails.RxRequestName = dr[13].GetString();
                        refillDetails.CreateTimestamp = dr[14].GetDateTime();
                        refillDetails.PharmacyNcpdpId = dr[15].GetString();
                        refillDetails.PharmacyAddressLine1 = dr[16].GetString();
                        refillDetails.PharmacyCity = dr[17].GetString();
                        refillDetails.PharmacyState = dr[18].GetString();
                        refillDetails.PharmacyZip = dr[19].GetString();
                        refillDetails.PharmacyPhone = dr[20].GetString();
                        refillDetails.RequestedMed = dr[21].GetString();
                        refillDetails.DeaClass = dr[22].GetString();
                        // PracticeId is the task's practice, selected under the alias
                        // task_practice_id as ordinal 23.
                        refillDetails.PracticeId = dr[23].GetString();
                    }
                }
            }

            return refillDetails;
        }
        
        [OperationBehavior(TransactionScopeRequired = false)]
        public Guid GetRefillMedicationUniqueId(Guid personId, string ndcId, string practiceId)
        {
            Guid medId = Guid.Empty;
            SmartParam resultCode = new SmartParam("po_result_code", DBCommand.DbDataTypes.Integer, ParameterDirection.Output);
            SmartParam resultMessage = new SmartParam("po_result_message", DBCommand.DbDataTypes.String, ParameterDirection.Output);
            SmartParam outmedicationId = new SmartParam("po_medication_id", DBCommand.DbDataTypes.String, ParameterDirection.Output);

            List<SmartParam> parameters = new List<SmartParam>();

            parameters.Add(resultCode);
            parameters.Add(resultMessage);
            parameters.Add(outmedicationId);
            parameters.Add(new SmartParam("pi_person_id", personId, ParameterDirection.Input));
            parameters.Add(new SmartParam("pi_ndc_id", ndcId, ParameterDirection.Input));

            using (var dbDriver = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                // The catalogue count is 1 when the procedure has that parameter and 0 when it
                // does not; both names formatted into the SQL are constants, not caller input.
                var result = (int)dbDriver.ExecuteScalar(string.Format(@"SELECT COUNT(*) ParamCount
                FROM INFORMATION_SCHEMA.PARAMETERS
                where SPECIFIC_NAME = '{0}' and PARAMETER_NAME = '@{1}'", "ng_ss_get_refill_med_id", "pi_practice_id"), new SmartParam[0]);
                var paramPract = result > 0;

                if (paramPract)
                {
                    parameters.Add(new SmartParam("pi_practice_id", practiceId, ParameterDirection.Input));
                }
                dbDriver.ExecuteStoredProcedure("ng_ss_get_refill_med_id", parameters.ToArray());
            }

            // Output values are read from the same SmartParam objects passed to the call; a
            // non-empty id that is not a Guid string makes the Guid constructor throw
            // FormatException.
            if (resultCode.Value.GetInt32() == 0 && !string.IsNullOrEmpty(outmedicationId.Value.GetString()))
            {
                medId = new Guid(outmedicationId.Value.GetString());
            }
            return medId;
        }

        /// <summary>
        /// Renews a patient medication through ng_renew_patient_med and returns the new medication
        /// id, or Guid.Empty when the result code is not 0 or no id comes back. The encounter id is
        /// sent as text in an input-output parameter, pi_can_create_encounter is fixed to "N", and
        /// refills is sent as text, so 3 goes in as "3".
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public Guid RenewMedication(Guid medicationIdToRenew, int refills, Guid encounterId, Guid durAuditId, string requestedAmount, Guid providerId)
        {
            SmartParam outparam2 = new SmartParam("po_result_code", DBCommand.DbDataTypes.Integer, ParameterDirection.Output);
            SmartParam outparam3 = new SmartParam("po_result_message", DBCommand.DbDataTypes.String, ParameterDirection.Output);
            SmartParam outparam4 = new SmartParam("po_new_med_id", DBCommand.DbDataTypes.String, ParameterDirection.Output);
            SmartParam outparam1 = new SmartParam("pio_enc_id", encounterId.ToString(), ParameterDirection.InputOutput);

            using (var dbDriver = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                // This ServerDateTime supplies the reference id bound to pi_modify_timestamp_tz
                // for the renewed row.
                var serverDateTime = new ServerDateTime(dbDriver.TimeZoneDbHelper, dbDriver.TimeZoneDbHelper.ServerNow, Session.TimeZone);
                var spName = "ng_renew_patient_med";
                                
                List<SmartParam> parameters = new List<SmartParam>();
                parameters.Add(outparam2);
                parameters.Add(outparam3);
                parameters.Add(outparam4);
                parameters.Add(outparam1);

                parameters.Add(new SmartParam("pi_can_create_encounter", "N", ParameterDirection.Input));
                parameters.Add(new SmartParam("pi_old_med_id", medicationIdToRenew.ToString(), ParameterDirection.Input));
                parameters.Add(new SmartParam("pi_provider_id", providerId, ParameterDirection.Input));
                parameters.Add(new SmartParam("pi_user_id", Session.UserId, ParameterDirection.Input));
                parameters.Add(new SmartParam("pi_dur_audit_id", durAuditId, ParameterDirection.Input));
                parameters.Add(new SmartParam("pi_rx_refill", refills.ToString(), ParameterDirection.Input));
                parameters.Add(new SmartParam("pi_modify_timestamp_tz", serverDateTime.ReferenceId, ParameterDirection.Input));
                parameters.Add(new SmartParam("pi_rx_quantity", requestedAmount, ParameterDirection.Input));

                dbDriver.ExecuteStoredProcedure(spName, parameters.ToArray());
            }

            Guid newMedId = Guid.Empty;
            // Both conditions must hold: result code 0 with an empty id, or a non-zero code with
            // an id, still returns Guid.Empty.
            if ((outparam2.Value.GetInt32() == 0) && (!string.IsNullOrEmpty(outparam4.Value.GetString())))
            {
                newMedId = new Guid(outparam4.Value.GetString());
            }

            return newMedId;
        }


        /// <summary>
        /// Reports whether a workflow task has been accepted; it is true only when task_assgn,
        /// upper-cased, equals "A", so a lowercase "a" counts too, and a missing task returns
        /// false.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public bool IsWorkflowTaskAccepted(Guid workflowTaskId)
        {
            bool rval = false;

            List<SmartParam> parameters = new List<SmartParam>();
            parameters.Add(new SmartParam("@taskId", workflowTaskId, ParameterDirection.Input));

            //Select the task to worflow
            string selectCommand = "SELECT task_assgn FROM user_todo_list WHERE task_id = @taskId";

            using (DatabaseClient db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                using (SmartDataReader sdr = new SmartDataReader(selectCommand.ToString(), db, parameters.ToArray()))
                {
                    if (sdr.Read())
                    {
                        // Only the first row is read, and the value is compared after ToUpper, so
                        // any other code or an empty value gives false.
                        rval = string.Equals(sdr[0].Value.ToString().ToUpper(), "A");
                    }
                }
            }

            return rval;
        }

        /// <summary>
        /// Accepts and completes a workflow task for the session user inside one database
        /// transaction, so a failing statement rolls back every earlier one and the exception is
        /// rethrown to the caller. All statements share one parameter set whose three user
        /// placeholders carry the same session user id, letting a statement that names the user
        /// several times, such as the user_response insert, use a different placeholder for each
        /// occurrence.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public void CompleteErxRefillRequestWorkflowTask(Guid workflowTaskId)
        {
            List<SmartParam> parms = new List<SmartParam>();
            parms.Add(new SmartParam("@taskId", workflowTaskId, ParameterDirection.Input));
            parms.Add(new SmartParam("@userId1", Session.UserId, ParameterDirection.Input));
            parms.Add(new SmartParam("@userId2", Session.UserId, ParameterDirection.Input));
            parms.Add(new SmartParam("@userId3", Session.UserId, ParameterDirection.Input));

            using (var dbclient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                // The task itself is marked assigned ('A') and owned by the session user before
                // any assignment rows are touched.
                var sqlUpdateUserTodoList = "UPDATE user_todo_list SET task_assgn = 'A', task_owner = @userId1, modified_by = @userId2, modify_timestamp = getdate() WHERE task_id = @taskId";
                // The two notify-all statements mark every assignment that has no response yet,
                // individual or group, with 'X'.
                var sqlUpdateTodoAssignNotifyAll = "UPDATE todo_assign SET responce_flag = 'X' WHERE task_id = @taskId AND responce_flag is NULL";
                var sqlUpdateGroupAssignNotifyAll = "UPDATE group_assign SET response = 'X', modified_by = @userId1, modify_timestamp = getdate() WHERE task_id = @taskId AND response is NULL";

                var sqlUpdateTodoAssignInd = "UPDATE todo_assign SET responce_flag = 'A', responce_date = getdate() WHERE task_id = @taskId AND assigned_to = @userId1";
                var sqlUpdateGroupAssignInd = "UPDATE group_assign SET response = 'A', modified_by = @userId1, modify_timestamp = getdate() WHERE task_id = @taskId AND group_id IN (SELECT workgroup_id FROM task_workgroup_user_xref WHERE user_id = @userId2)";

                // Counts group_assign rows for any workgroup the user belongs to; the query runs
                // on the same client inside the open transaction.
                var sqlCheckGroupAssignInd = "SELECT COUNT(*) AS row_count FROM group_assign WHERE task_id = @taskId AND group_id IN (SELECT workgroup_id FROM task_workgroup_user_xref WHERE user_id = @userId1)";
                var sqlInsertUserResponse = "INSERT INTO user_response (task_id, user_id, response, created_by, create_timestamp, modified_by, modify_timestamp) VALUES (@taskId, @userId1, 'A', @userId2, getdate(), @userId3, getdate())";

                var sqlCompleteWorkflow = "UPDATE user_todo_list SET task_completed = 1, modified_by = @userId1, modify_timestamp = getdate() WHERE task_id = @taskId";

                try
                {
                    dbclient.BeginSmartTransaction();
                    dbclient.ExecuteNonQuery(sqlUpdateUserTodoList, parms.Copy().ToArray());
                    dbclient.ExecuteNonQuery(sqlUpdateTodoAssignNotifyAll, parms.Copy().ToArray());
                    dbclient.ExecuteNonQuery(sqlUpdateGroupAssignNotifyAll, parms.Copy().ToArray());
                    dbclient.ExecuteNonQuery(sqlUpdateTodoAssignInd, parms.Copy().ToArray());
                    dbclient.ExecuteNonQuery(sqlUpdateGroupAssignInd, parms.Copy().ToArray());

                    // Stays false when the count is 0, and in that case no user_response row is
                    // written.
                    bool existsInGroupAssign = false;
                    using (var sdr = new SmartDataReader(sqlCheckGroupAssignInd, dbclient, parms.Copy().ToArray()))
                    {
                        if (sdr.Read())
                        {
                            existsInGroupAssign = sdr[0].GetInt32() > 0;
                        }
                    }

                    if (existsInGroupAssign)
                    {
                        //add a row to indicate the task was repsonsed to by a user in a group that has responses turned on
                        dbclient.ExecuteNonQuery(sqlInsertUserResponse, parms.Copy().ToArray());
                    }

                    // Completion is the last statement before commit, so if any earlier step
                    // throws the task is rolled back and remains open.
                    dbclient.ExecuteNonQuery(sqlCompleteWorkflow, parms.ToArray());
                    dbclient.CommitSmartTransaction();
                }
                catch (Exception)
                {
                    // The rollback runs before the bare throw, which rethrows the original
                    // exception with its stack intact.
                    dbclient.RollbackSmartTransaction();
                    throw;
                }
            }
        }
        
        /// <summary>
        /// Records the final response on a refill request: status goes to refill_response and
        /// emailId to response_id, with the session user as modifier. Once refill_response is
        /// non-null the request no longer appears in GetPendingRefillsCount or GetPendingRefills,
        /// which select only rows where it is null; a null status therefore leaves the request
        /// pending.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public void UpdateErxRefillRequestStatus(Guid requestId, Guid emailId, string status)
        {
            List<SmartParam> parameters = new List<SmartParam>();

            parameters.Add(new SmartParam("@requestId", requestId, ParameterDirection.Input));
            parameters.Add(new SmartParam("@refillResponse", status, ParameterDirection.Input));
            parameters.Add(new SmartParam("@responseId", emailId, ParameterDirection.Input));
            parameters.Add(new SmartParam("@userId", Session.UserId, ParameterDirection.Input));

            string cmdRefill = "UPDATE rx_refill_request SET refill_response = @refillResponse, response_id = @responseId, modified_by = @userId, modify_timestamp = getdate() WHERE request_id = @requestId";

            using (DatabaseClient db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                db.ExecuteNonQuery(cmdRefill, parameters.ToArray());
            }
        }

        /// <summary>
        /// Performs the same update as UpdateErxRefillRequestStatus and additionally sets
        /// unmatched_request_ind to 'N' in the same statement.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public void UpdateErxUnMatchedRefillRequestStatus(Guid requestId, Guid emailId, string status)
        {
            List<SmartParam> parameters = new List<SmartParam>();

            parameters.Add(new SmartParam("@requestId", requestId, ParameterDirection.Input));
            parameters.Add(new SmartParam("@refillResponse", status, ParameterDirection.Input));
            parameters.Add(new SmartParam("@responseId", emailId, ParameterDirection.Input));
            parameters.Add(new SmartParam("@userId", Session.UserId, ParameterDirection.Input));

            string cmdRefill = "UPDATE rx_refill_request SET refill_response = @refillResponse, response_id = @responseId, modified_by = @userId, modify_timestamp = getdate(),unmatched_request_ind='N' WHERE request_id = @requestId";

            using (DatabaseClient db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                db.ExecuteNonQuery(cmdRefill, parameters.ToArray());
            }
        }

        /// <summary>
        /// Saves a renewal-request email: it inserts a patient_email row holding only the file name
        /// and, when StoreAsBlob is set, stores the file's bytes in binarydataemail under the same
        /// EmailId, which links the two rows. The blob step runs on a separate client after the
        /// first client is disposed, so an exception while reading the file or writing the blob
        /// does not undo the patient_email insert made earlier in this method.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public void AddPatientEmail(ErxPatientEmail patientEmail)
        {
            using (DatabaseClient db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                ServerDateTime serverDateTime = new ServerDateTime(db.TimeZoneDbHelper, db.TimeZoneDbHelper.ServerNow, Session.TimeZone);
                List<SmartParam> parameters = new List<SmartParam>();

                parameters.Add(new SmartParam("@enterpriseId", patientEmail.Enterprise, ParameterDirection.Input));
                parameters.Add(new SmartParam("@practiceId", patientEmail.Practice, ParameterDirection.Input));
                parameters.Add(new SmartParam("@personId", patientEmail.PersonId, ParameterDirection.Input));
                parameters.Add(new SmartParam("@encounterId", patientEmail.EncounterId, ParameterDirection.Input));
                parameters.Add(new SmartParam("@emailId", patientEmail.EmailId, ParameterDirection.Input));
                // Path.GetFileName keeps only the last path segment, so a path ending in
                // out\r1.txt is stored as r1.txt.
                parameters.Add(new SmartParam("@emailFile", Path.GetFileName(patientEmail.EmailFilePath), ParameterDirection.Input));
                // Every row written here gets the same fixed description, whatever the email
                // contains.
                parameters.Add(new SmartParam("@emailDesc", "Medication Renewal Request", ParameterDirection.Input));
                parameters.Add(new SmartParam("@createdBy", patientEmail.UserId, ParameterDirection.Input));
                parameters.Add(new SmartParam("@modifiedBy", patientEmail.UserId, ParameterDirection.Input));
                parameters.Add(new SmartParam("@createTz", serverDateTime.ReferenceId, ParameterDirection.Input));
                parameters.Add(new SmartParam("@modifyTz", serverDateTime.ReferenceId, ParameterDirection.Input));

                StringBuilder sb = new StringBuilder();

                sb.Append("INSERT INTO patient_email ");
                sb.Append("(enterprise_id, practice_id, person_id, enc_id, email_id, email_file, email_desc, created_by, create_timestamp, modified_by, modify_timestamp, create_timestamp_tz, modify_timestamp_tz) ");
                sb.Append("VALUES (@enterpriseId, @practiceId, @personId, @encounterId, @emailId, @emailFile, @emailDesc, @createdBy, getdate(), @modifiedBy, getdate(), @createTz, @modifyTz)");

                db.ExecuteNonQuery(sb.ToString(), parameters.ToArray());
            }

            if (patientEmail.StoreAsBlob)
            {
                DatabaseClient binaryDB = null;
                try
                {
                    //Get a database connection from a different client than the UI in case it is a db no supporting pooled connections.
                    //If it is a pooled connection client make sure the conneciton is closed.
                    binaryDB = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString);

                    string userName, password;
                    // When BlobDSN is non-empty, the main client serves only to supply its user
                    // name and password; it is then disposed and replaced by a client on BlobDSN
                    // using those credentials, otherwise the blob is written to the main database.
                    if (patientEmail.BlobDSN != string.Empty)
                    {
                        userName = binaryDB.NGUserName;
                        password = binaryDB.NGPassword;
                        binaryDB.Dispose();
                        binaryDB = new DatabaseClient(InstanceMgr.ProcessInstance, patientEmail.BlobDSN, userName, password);
                    }

                    // The whole file is loaded into memory and bound as a single binary parameter;
                    // a missing or unreadable file throws here.
                    byte[] attachment = File.ReadAllBytes(patientEmail.EmailFilePath);
                    List<SmartParam> parameters = new List<SmartParam>();

                    parameters.Add(new SmartParam("@enterpriseId", patientEmail.Enterprise, ParameterDirection.Input));
                    parameters.Add(new SmartParam("@practiceId", patientEmail.Practice, ParameterDirection.Input));
                    parameters.Add(new SmartParam("@binaryId", patientEmail.EmailId, ParameterDirection.Input));
                    // Binary type "TXT" and description "None" are fixed for every stored email.
                    parameters.Add(new SmartParam("@binaryType", "TXT", ParameterDirection.Input));
                    parameters.Add(new SmartParam("@binaryDescription", "None", ParameterDirection.Input));
                    parameters.Add(new SmartParam("@binaryData", attachment, ParameterDirection.Input));
                    parameters.Add(new SmartParam("@createdBy", patientEmail.UserId, ParameterDirection.Input));
                    parameters.Add(new SmartParam("@modifiedBy", patientEmail.UserId, ParameterDirection.Input));

                    string sqlStatement = "INSERT INTO binarydataemail (enterprise_id, practice_id, binaryid, binarytype, binarydescription, binarydata, created_by, modified_by, create_timestamp, modify_timestamp) VALUES (@enterpriseId, @practiceId, @binaryId, @binaryType, @binaryDescription, @binaryData, @createdBy, @modifiedBy, getdate(), getdate())";

                    binaryDB.ExecuteNonQuery(sqlStatement, parameters.ToArray());
                }
                finally
                {
                    // The finally block disposes whichever client binaryDB holds at that moment,
                    // so the final client is released even when the read or insert throws.
                    if (binaryDB != null)
                    {
                        binaryDB.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Tells whether a provider has an active eRx subscription that covers refills in the
        /// session enterprise and practice. The matching row must have an enroll_date before now,
        /// an unenroll_date after now or NULL, a non-blank spi_nbr and bit 1 set in
        /// ss_service_level. Only the first matching row is checked, and every other outcome,
        /// including no row at all, returns false.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public bool CheckProviderERxSubscription(Guid providerId)
        {
            var parameters = new List<SmartParam>();
            var cmdText = new StringBuilder();

            cmdText.Append("SELECT spi_nbr, ss_service_level FROM erx_provider_mstr ");
            cmdText.Append("WHERE enterprise_id= @paramEnterpriseId AND practice_id= @paramPracticeId AND provider_id = @paramProviderId AND enroll_date < GetDate() AND (unenroll_date > GetDate() OR unenroll_date IS NULL)");

            parameters.Add(new SmartParam("@paramEnterpriseId", Session.EnterpriseId));
            parameters.Add(new SmartParam("@paramPracticeId", Session.PracticeId));
            parameters.Add(new SmartParam("@paramProviderId", providerId));

            using (DatabaseClient db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                using (SmartDataReader sdr = new SmartDataReader(cmdText.ToString(), db, parameters.ToArray()))
                {
                    if (sdr.Read())
                    {
                        var spiNbr = sdr[0].ToString();
                        var ssServiceLevel = sdr[1].GetInt32();
                        var refillServiceLevel = 1;

                        // The mask test passes when bit 1 is set: a service level of 3 gives 3 & 1
                        // = 1 and passes, while 2 gives 2 & 1 = 0 and fails, so any odd level
                        // qualifies.
                        if (!string.IsNullOrWhiteSpace(spiNbr) && ((refillServiceLevel & ssServiceLevel) == refillServiceLevel))
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Lists refill requests not yet matched to a patient, as returned by
        /// ng_ss_get_unmatched_requests for the session user, the given provider and the session
        /// enterprise and practice. The command is built on the client's own connection so each row
        /// can be read by column name and mapped to a RefillRequest, and the list is empty when the
        /// procedure returns no rows.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IList<RefillRequest> getUnMatchedRefills(Guid ProviderId)
        {
            string sp = "ng_ss_get_unmatched_requests";
            List<SmartParam> parameters = new List<SmartParam>();
            IList<RefillRequest> refils = new List<RefillRequest>();

            parameters.Add(new SmartParam("pi_user_id ", Session.UserId, typeof(int), ParameterDirection.Input));
            parameters.Add(new SmartParam("pi_provider_id ", ProviderId.ToString(), typeof(string), ParameterDirection.Input));
            parameters.Add(new SmartParam("pi_enterprise_id", Session.EnterpriseId, typeof(string), ParameterDirection.Input));
            parameters.Add(new SmartParam("pi_practice_id", Session.PracticeId, typeof(string), ParameterDirection.Input));

            SmartParam[] paramsArray = parameters.ToArray();

            using (DatabaseClient db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                using (DBCommand cmd = db.DBDriver.CreateCommand(CommandType.StoredProcedure))
                {
                    cmd.CommandText = sp;
                    cmd.CommandTimeout = db.SmartCommandTimeout;
                    cmd.Connection = db.DBConnection;
                    // Each SmartParam is converted into a provider parameter for this command and
                    // added in list order.
                    IDataParameter[] cmdParams = new IDataParameter[paramsArray.Length];
                    for (int i = 0; i < paramsArray.Length; i++)
                    {
                        System.Data.IDataParameter newparam = (System.Data.IDataParameter)paramsArray[i].GetDataParameter(cmd, db);
                        cmdParams[i] = newparam;
                        cmd.Parameters.Add(newparam);
                    } // end for

                     using (IDataReader dr = cmd.ExecuteReader())
                       {
                           while (dr.Read())
                           {
                               // request_id and workflow_task_id must hold Guid strings; a NULL in
                               // either becomes an empty string and makes the Guid constructor
                               // throw FormatException.
                               var currentrow = new RefillRequest
                               {
                                   RequestId = new Guid(dr["request_id"].ToString()),
                                   WorkflowTaskId = new Guid(dr["workflow_task_id"].ToString()),
                                   MedicationName = dr["request_med"].ToString(),
                                   Sig = dr["sig"].ToString(),
                                   PatientName = dr["rx_request_name"].ToString(),
                                   RefillDate = getDate(dr["written_date"].ToString()),
                                   MatchedPersonId = dr["matched_person_id"] != DBNull.Value ? new Guid(dr["matched_person_id"].ToString()) :Guid.Empty ,
                                   ExclusionList = dr["AccessibleToUser"].ToString()
                               };

                               // A quantity that does not parse as int, such as "2.5" or an empty
                               // value, leaves quantity at 0.
                               int quantity = 0;
                               int.TryParse(dr["req_refill_qty"].ToString(), out quantity);
                               currentrow.RequestedRefillQuantity = quantity;
                               refils.Add(currentrow);
                           } // end while loop
                        }
                } // end using cmd
            }

            return refils;
        }

        /// <summary>
        /// Resolves a medid for an NDC id, trying fdb_med_single first and falling back to
        /// fdb_medication only when the first lookup returns null or empty. The result is an empty
        /// string when neither table has a row.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public string GetMedIdByNdCId(string ndcId)
        {
            string medId = GetMedIdFromNdcIdFromMedSingle(ndcId);

            if (string.IsNullOrEmpty(medId))
            {
                return GetMedIdFromNdcIdFromFFB(ndcId);
            }

            return medId;
        }

        /// <summary>
        /// Returns medid from the first fdb_med_single row for the NDC id, or an empty string when
        /// there is none.
        /// </summary>
        private string GetMedIdFromNdcIdFromMedSingle(string ndcId)
        {
            var parameters = new List<SmartParam>();
            var cmdText = new StringBuilder();
            var medId = string.Empty;

            cmdText.Append("select medid from fdb_med_single where ndc_id = @ndc_id");
            parameters.Add(new SmartParam("@ndc_id", ndcId));

            using (var db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                using (var sdr = new SmartDataReader(cmdText.ToString(), db, parameters.ToArray()))
                {
                    if (sdr.Read())
                    {
                        medId = sdr[0].ToString();
                    }
                }
            }

            return medId;
        }

        /// <summary>
        /// Same shape as the lookup above but against fdb_medication; it is reached only through
        /// the fallback in GetMedIdByNdCId.
        /// </summary>
        private string GetMedIdFromNdcIdFromFFB(string ndcId)
        {
            var parameters = new List<SmartParam>();
            var cmdText = new StringBuilder();
            var medId = string.Empty;

            cmdText.Append("select medid from fdb_medication where ndc_id = @ndc_id");
            parameters.Add(new SmartParam("@ndc_id", ndcId));

            using (var db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                using (var sdr = new SmartDataReader(cmdText.ToString(), db, parameters.ToArray()))
                {
                    if (sdr.Read())
                    {
                        medId = sdr[0].ToString();
                    }
                }
            }

            return medId;
        }



        /// <summary>
        /// Parses a written date in one of two fixed layouts chosen by length: more than eight
        /// characters means the dashed yyyy-MM-dd form, eight or fewer the compact yyyyMMdd form. A
        /// string matching neither, including an empty one or a dashed date with a time appended,
        /// yields the default DateTime (DateTime.MinValue), because TryParseExact sets its output
        /// to that on failure and the result is not checked.
        /// </summary>
        private DateTime getDate(string date)
        {
            DateTime procDate = new DateTime();
            if (date.Length > 8) // new date format
            {
                DateTime.TryParseExact(date, "yyyy-MM-dd", System.Threading.Thread.CurrentThread.CurrentCulture, DateTimeStyles.None, out procDate);
                
            }
            else  // old date format
            {
                DateTime.TryParseExact(date, "yyyyMMdd", System.Threading.Thread.CurrentThread.CurrentCulture, DateTimeStyles.None, out procDate);
                
            }
            return procDate;
        }

        /// <summary>
        /// Matches a refill request to a person through ng_ss_match_refill_item and returns, as a
        /// string, the task id the procedure writes to the output parameter named po_task_id.
        /// </summary>
        public string MatchRefillRequest(Guid PersonId, Guid RequestId, string NDCId)
        {
            List<SmartParam> parameters = new List<SmartParam>();
            SmartParam resultCode = new SmartParam("po_task_id", DBCommand.DbDataTypes.String, ParameterDirection.Output);
            parameters.Add(resultCode);
            parameters.Add(new SmartParam("pi_person_id", PersonId, ParameterDirection.Input));
            parameters.Add(new SmartParam("pi_request_id", RequestId, ParameterDirection.Input));

            string sp = "ng_ss_match_refill_item";

            using (DatabaseClient db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                db.ExecuteStoredProcedure(sp, parameters.ToArray());
            }

            string taskId = resultCode.Value.GetString();
            return taskId;
        }
        /// <summary>
        /// Reads workflow_task_id for a refill request and returns it as a Guid, or Guid.Empty when
        /// no row matches. A non-empty value that is not a Guid string makes the Guid constructor
        /// throw FormatException.
        /// </summary>
        public Guid GetWorkFlowTaskId(Guid RequestId)
        {
            var parameters = new List<SmartParam>();
            var cmdText = new StringBuilder();
            var taskId = string.Empty;

            cmdText.Append("select workflow_task_id from rx_refill_request where request_id = @request_id");
            parameters.Add(new SmartParam("@request_id", RequestId));

            using (var db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                using (var sdr = new SmartDataReader(cmdText.ToString(), db, parameters.ToArray()))
                {
                    if (sdr.Read())
                    {
                        taskId = sdr[0].ToString();
                    }
                }
            }
            if (taskId != String.Empty)
                return new Guid(taskId);
            else
                return Guid.Empty;
        }

        /// <summary>
        /// Returns the custom eRx denial reason texts from mstr_lists, leaving out blank and
        /// deleted items and keeping only those shown in the EMR or cached. Rows are ordered by
        /// list_order and then by description; list_order is selected only so that ORDER BY 2 can
        /// use it, and only the description column goes into the result.
        /// </summary>
        public IList<string> GetCustomDenialReasons()
        {
            string commandText = @"Select mstr_list_item_desc,list_order  from mstr_lists WHERE mstr_list_type = 'erx_custom_denial_reason' AND LEN(RTRIM(mstr_list_item_desc)) > 0 and delete_ind <> 'Y'  AND (show_in_emr_ind = 'Y' or cache_ind = 'Y') Order by 2,1";
            IList<string> result = new List<string>();
            List<SmartParam> parameters = new List<SmartParam>();
            using (DatabaseClient db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                using (SmartDataReader sdr = new SmartDataReader(commandText.ToString(), db, parameters.ToArray()))
                {
                    while (sdr.Read())
                    {
                        result.Add(sdr[0].ToString());
                    }
                }
                
            }
            return result;

        }
        
    }
}

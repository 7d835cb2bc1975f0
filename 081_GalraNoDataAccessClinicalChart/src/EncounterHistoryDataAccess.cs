/*
 * Reads and writes patient encounter rows, and the rows tied to them, in the main database for a
 * service hosted in process. The read methods (history, today's unlocked encounter, a single
 * encounter, group members) each open their own connection per call. Add and Update either run
 * inside a smart transaction of their own or join one the caller already owns, found through
 * SmartTransactionManager when a non-empty transaction id is passed. Delete first runs a long list
 * of dependency counts on a separate connection. It then writes an audit row and deletes inside
 * one transaction, committing only if no step reported an error. Lock and Unlock each write an
 * audit row and change the lock indicator in a transaction of their own.
 */
namespace GalraNo.DataAccess.ClinicalChart
{
    #region Using Directives
    using RenvoVo.Server;

    using GalraNo.Contract;
    using GalraNo.Contract.ClinicalChart;
    using GalraNo.Core;
    using GalraNo.Core.Logging;
    using GalraNo.Data;
    using static GalraNo.Data.DBCommand;
    using GalraNo.iFX.Core;
    using GalraNo.iFX.Data;

    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Reflection;
    using System.ServiceModel;
    using System.Text;
    using System.Threading;

    using GalraNo.iFX.Data.Entity;
    using StructureMap;
    #endregion

    /// <summary>
    /// Implements IEncounterHistoryDataAccess over SQL text run through DatabaseClient. The
    /// enterprise and practice id fields are the only instance state, and only GetHistory reads
    /// them; the other write paths take practice, user and time zone from Session or from the
    /// encounter passed in.
    /// </summary>
    [IxlaTra]
    [InProcServiceBehavior]    
    public class EncounterHistoryDataAccess : InProcServiceBase, IEncounterHistoryDataAccess
    {

        #region Private Fields
        /// <summary>
        /// Enterprise scope for GetHistory. It starts empty, the two-argument constructor sets it,
        /// and GetHistory replaces it from Session whenever a session is present.
        /// </summary>
        private string m_enterpriseId = string.Empty;
        /// <summary>
        /// Practice scope for GetHistory. It drives the practice filter and decides which returned
        /// encounters are flagged locked; it is set the same way as the enterprise id.
        /// </summary>
        private string m_practiceId = string.Empty;
        #endregion

        #region Public Methods

        /// <summary>
        /// Leaves both ids empty, so GetHistory relies on Session to supply them; without a session
        /// the query filters on empty strings.
        /// </summary>
        [DefaultConstructor]
        public EncounterHistoryDataAccess()
        {
        }

        /// <summary>
        /// Seeds the ids for calls made without a Session; a non-null Session in GetHistory
        /// overrides them.
        /// </summary>
        public EncounterHistoryDataAccess(string enterpriseId, string practiceId)
        {
            m_enterpriseId = enterpriseId;
            m_practiceId = practiceId;

        }


        /// <summary>
        /// Get encounter history
        /// </summary>
        /// <param name="personId">The unique identifier of the person.</param>
        /// <param name="enterpriseChart">indicator to determine whether to include encounters from all practices</param>
        /// <returns>A dictionary of PatientEncounter object key by encounter unique identifier.</returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public Dictionary<Guid, PatientEncounter> GetHistory(Guid personId, Boolean enterpriseChart)
        {
            // Trace lines carry the managed thread id so that interleaved calls can be told apart
            // in the log.
            Logger.Trace("Thread " + Thread.CurrentThread.ManagedThreadId + " encounters DB Start");

            // Session values win over constructor values and overwrite the fields, so later calls
            // on the same instance keep the session's ids.
            if (Session != null)
            {
                m_enterpriseId = Session.EnterpriseId;
                m_practiceId = Session.PracticeId;
            }

            List<SmartParam> smartParamList = new List<SmartParam>();

            // The where clause is built as text from fixed column conditions only; every value
            // travels as a parameter.
            string sWhere = "pe.enterprise_id = @enterpriseId";

            smartParamList.Add(new SmartParam("@enterpriseId", m_enterpriseId, ParameterDirection.Input));

            // With enterpriseChart false the query is narrowed to the current practice; with true
            // it returns encounters from every practice in the enterprise. Example: false gives
            // "pe.enterprise_id = @enterpriseId AND pe.practice_id = @practiceId AND pe.person_id
            // = @personId".
            if (enterpriseChart == false)
            {
                sWhere += " AND pe.practice_id = @practiceId";
                smartParamList.Add(new SmartParam("@practiceId", m_practiceId, ParameterDirection.Input));
            }

            sWhere += " AND pe.person_id = @personId";
            smartParamList.Add(new SmartParam("@personId", personId, ParameterDirection.Input));

            // lock_ind is computed by the fn_is_encounter_Locked database function instead of
            // being read from the stored column. The referring provider name comes from
            // provider_mstr when a match exists and otherwise falls back to the name stored on the
            // encounter. Only rows that are clinical, billable or optical are returned, newest
            // first, with ties ordered by parent_enc_id. NOLOCK reads without waiting on row
            // locks, so uncommitted changes can appear.
            var qry = "SELECT pe.enterprise_id, pe.practice_id, pe.person_id , pe.case_id, pe.casemgt_case_id, pe.enc_id, pe.parent_enc_id, pe.group_enc_id " +
                      ", pe.enc_timestamp, pe.enc_timestamp_tz, pe.rendering_provider_id " +
                      ", dbo.fn_is_encounter_Locked(pe.enc_id) AS lock_ind, pe.lock_timestamp " +
                      ", pe.billable_timestamp, pe.billable_timestamp_tz, pe.clinical_ind, pe.billable_ind, pe.optical_ind " +
                      ", pe.location_id, pe.remarks, pe.enc_status, pe.source_product_id " +
                      ", pe.created_by, pe.create_timestamp, pe.modified_by, pe.modify_timestamp " +
                      ", pe.site_id, pe.enc_nbr, pe.guar_id, pe.guar_type " +
                      ", pe.cob1_payer_id, pe.cob1_insured_person_id, pe.cob1_person_payer_id " +
                      ", pe.onset_date, pe.onset_time, pe.admit_date, pe.discharge_date, ISNULL(provider_mstr.description, pe.refer_provider_name) AS refer_provider_name, pe.refer_provider_id " +
                      " FROM patient_encounter pe  WITH (NOLOCK) LEFT JOIN provider_mstr ON " +
                      "provider_mstr.provider_id=pe.refer_provider_id " +
                      " WHERE " + sWhere + " AND ( pe.clinical_ind = 'Y' " +
                      " OR pe.billable_ind = 'Y' OR pe.optical_ind = 'Y' ) " +
                      "ORDER BY pe.enc_timestamp DESC, pe.parent_enc_id";

            IEnumerable<PatientEncounter> encounters;

            // Opens a new connection for each call, using the main database settings; it is
            // disposed before the locking pass below.
            using (var db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                Logger.Trace("Thread " + Thread.CurrentThread.ManagedThreadId + " encounters populate results");
                // SmartDataTable runs the query with the built parameters, and EntityHelper maps
                // its rows to PatientEncounter objects.
                using (var encounterRows = new SmartDataTable(qry, db, smartParamList.ToArray()))
                {
                    encounters = new EntityHelper<PatientEncounter>(encounterRows);
                }
            }

            // Encounters of another practice are flagged locked in memory only, and nothing is
            // written back. With enterpriseChart false every row already belongs to the practice,
            // so nothing changes.
            foreach (var item in encounters)
            {
                if (item.PracticeId != m_practiceId)
                {
                    item.LockedIndicator = true;

                }
            }

            Logger.Trace("Thread " + Thread.CurrentThread.ManagedThreadId + " encounters populate dictionary");
            // ToDictionary throws ArgumentException if two rows share an enc_id. The dictionary is
            // keyed by id and is not meant to carry the query's ordering.
            var result = encounters.ToDictionary(encounter => encounter.EncounterId);




            Logger.Trace("Thread " + Thread.CurrentThread.ManagedThreadId + " encounters data access done");

            return result;
        }

        /// <summary>
        /// Sets timestamps, assigns an encounter number, copies related rows as addSettings asks,
        /// makes sure an account exists and inserts the encounter. Guid.Empty as smartTransactionId
        /// means this call owns a new connection and commits; any other id joins the caller's open
        /// transaction, and the caller must commit or roll back.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public PatientEncounter Add(PatientEncounter encounter, EncounterAddSettings addSettings, Guid smartTransactionId)
        {
            // Captures the namespace and method name for the trace prefix; the same pattern
            // repeats in most methods below.
            MethodBase currMethod = MethodInfo.GetCurrentMethod();
            var procName = "Thread " + Thread.CurrentThread.ManagedThreadId + " " +
                           currMethod.DeclaringType.Namespace +
                           "." + currMethod.Name + " ";
            Logger.Trace(procName + "start");

            if (smartTransactionId == Guid.Empty)
            {
                using (var dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                {
                    // Begin and commit bracket the whole add. An exception from the private Add
                    // skips the commit, and the using block then disposes the client.
                    dbClient.BeginSmartTransaction();
                    encounter = Add(dbClient, encounter, addSettings);
                    dbClient.CommitSmartTransaction();
                }
            }
            else
            {
                //Use inside orders Save transaction
                var dbClient = SmartTransactionManager.GetDatabaseClient(smartTransactionId);
                // No commit here, because the transaction belongs to whoever created the id.
                encounter = Add(dbClient, encounter, addSettings);
            }

            Logger.Trace(procName + " return");

            return encounter;
            
        }

        /// <summary>
        /// Works on an open client inside a transaction, and the order of steps matters. Timestamps
        /// and zone ids are filled before any insert uses them, and the encounter number is set
        /// before the final insert. Payer rows are inserted before SelectEncounterPayer reads them
        /// back. An ApplicationException from the number or account step stops the add before
        /// patient_encounter is written.
        /// </summary>
        private PatientEncounter Add(DatabaseClient dbClient, PatientEncounter encounter, EncounterAddSettings addSettings)
        {
            #region Fill In Values

            // Create a timestamp
            var encDateTime = new ServerDateTime(dbClient.TimeZoneDbHelper, dbClient.TimeZoneDbHelper.ServerNow, Session.TimeZone);

            // The lock, billable, create and modify timestamps all take one server clock reading,
            // so the new row starts with a single consistent time.
            encounter.LockTimestamp = encounter.BillableTimestamp = encounter.CreateTimestamp = encounter.ModifyTimestamp = encDateTime.ServerTime;

            // The encounter time has three cases. An unset value (DateTime.MinValue) becomes
            // server now. A set value with zone 0 is taken as wall time in the session's zone and
            // converted to server time. A set value with a non-zero zone is kept as given.
            if (encounter.EncounterTimestamp == DateTime.MinValue)
                encounter.EncounterTimestamp = encDateTime.ServerTime;
            else if (encounter.EncounterTimestampTimeZone == 0)
            {
                // encDateTime is replaced here so that the reference id assigned below belongs to
                // the converted wall time.
                encDateTime = ServerDateTime.FromWallTime(dbClient.TimeZoneDbHelper, encounter.EncounterTimestamp, Session.TimeZone);
                encounter.EncounterTimestamp = encDateTime.ServerTime;
            }

            // Both zone fields get encDateTime's reference id. In the third case encDateTime is
            // still the server-now reading, so the caller's non-zero zone id is replaced by that
            // reading's id while the caller's timestamp stays.
            encounter.EncounterTimestampTimeZone =
            encounter.BillableTimestampTimeZone = encDateTime.ReferenceId;

            #endregion

            #region Get the next encounter number

            // Get the Next Encounter Number
            GenerateNewEncounterNumber(dbClient, encounter);

            #endregion

            #region Insert Encounter Information

            // With AddPatientEncounterOnlyIndicator true, the only steps that run are the payer
            // copy (when CopyEncounterPayersIndicator is set), the account check and the encounter
            // insert. User-defined fields are copied only when a previous encounter id is given.
            if (addSettings.AddPatientEncounterOnlyIndicator == false)
            {
                if (addSettings.PreviousEncounterId != Guid.Empty)
                    InsertEncounter_UD_Specific(dbClient, encounter, addSettings);

                if (addSettings.DefaultEncounterDiagsIndicator)
                    InsertDefaultEncounterDiags(dbClient, encounter, addSettings);
            }

            // Payers are copied when the caller explicitly asks, or when the add is not
            // encounter-only and default insurance is requested. Example: Copy false,
            // EncounterOnly false, DefaultInsurance true runs the copy; Copy false, EncounterOnly
            // true, DefaultInsurance true skips it.
            if (addSettings.CopyEncounterPayersIndicator || (addSettings.AddPatientEncounterOnlyIndicator == false && addSettings.DefaultEncounterInsuranceIndicator))
            {
                InsertEncounterPayer(dbClient, encounter, addSettings);
                // Reads back the cob 1 payer just inserted to fill the encounter's Cob1 fields.
                // The patient_encounter insert below lists no cob1 columns, so these values reach
                // only the returned object.
                SelectEncounterPayer(dbClient, encounter);
            }
            // Creates the guarantor's account before the encounter row when no account is found.
            InsertAccountRecord(dbClient, encounter);
            // AddEncounter returns the same object it was given, after inserting it.
            encounter = AddEncounter(dbClient, encounter);

            #endregion

            return encounter;
        }

        /// <summary>
        /// Deletes an encounter only if ValidateEncounterDelete finds nothing that references it.
        /// Validation runs on its own connection before the delete transaction starts, so rows
        /// added between the two steps are not checked again. On refusal the validation result is
        /// returned; otherwise Errors holds any failures from the delete statements, and Succeeded
        /// is false after a rollback.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public ClinicalChartResult Delete(Guid personId, Guid encounterId)
        {
            #region Setup this operation
            MethodBase currMethod = MethodInfo.GetCurrentMethod();
            var procName = "Thread " + Thread.CurrentThread.ManagedThreadId + " " +
                           currMethod.DeclaringType.Namespace +
                           "." + currMethod.Name + " ";
            Logger.Trace(procName + "start");

            var result = new ClinicalChartResult();
            var errors = new List<string>();
            result.Errors = errors;
            result.Succeeded = false;

            string sSQL;
            var smartParamList = new List<SmartParam>();
            // One parameter list, with # names, serves every statement below; statements that
            // never reference #practice_id still receive it.
            smartParamList.Add(new SmartParam("#enc_id", encounterId, ParameterDirection.Input));
            // Practice comes from Session rather than from the encounter, so the practice-scoped
            // deletes only touch rows of the caller's current practice.
            smartParamList.Add(new SmartParam("#practice_id", Session.PracticeId, ParameterDirection.Input));

            // The validation result replaces the one built above; when validation passes, its
            // Succeeded is already true.
            result = ValidateEncounterDelete(personId, encounterId);
            if (result.Succeeded == false)
            {
                return result;
            }
            // Points Errors back at the local list so that failures from the delete statements
            // reach the caller.
            result.Errors = errors;


            

            #endregion

            using (var dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                Logger.Trace(procName + " begin delete");
                dbClient.BeginSmartTransaction();


                #region Audit log Inserts
                // The audit row is copied from patient_encounter, so it must be written before
                // that row is deleted; afterwards its SELECT would find nothing.
                EncounterAudit(dbClient, enumEncounterAudit.DELETE, encounterId);
                #endregion

                #region patient_encounter

                sSQL =
                    "DELETE " +
                        "FROM patient_encounter " +
                        "WHERE enc_id = #enc_id ";

                // Only a negative count is an error; deleting zero rows is accepted. Errors
                // accumulate and every statement still runs, and the commit decision is made once
                // at the end.
                if (dbClient.ExecuteNonQuery(sSQL, smartParamList.ToArray()) < 0)
                  errors.Add(Resources.ErrorDeletePatientEncounter);

                #endregion

                #region encounters_ud_specific

                // This table and the next two are scoped by practice; ng_export and the two xref
                // tables are matched by id alone.
                sSQL =
                    "DELETE " +
                        "FROM encounters_ud_specific " +
                        "WHERE practice_id = #practice_id " +
                        "AND enc_id = #enc_id ";

                if (dbClient.ExecuteNonQuery(sSQL, smartParamList.ToArray()) < 0)
                  errors.Add(Resources.ErrorDeleteEncountersUDSpecific);

                #endregion

                #region encounter_ub92_information

                sSQL =
                    "DELETE " +
                        "FROM encounter_ub92_information " +
                        "WHERE practice_id = #practice_id " +
                        "AND enc_id = #enc_id ";

                if (dbClient.ExecuteNonQuery(sSQL, smartParamList.ToArray()) < 0)
                  errors.Add(Resources.ErrorDeleteEncounterUB92Information);

                #endregion

               

                #region enc_sliding_fee_schedules

                sSQL =
                    "DELETE " +
                        "FROM enc_sliding_fee_schedules " +
                        "WHERE practice_id = #practice_id " +
                        "AND enc_id = #enc_id ";

                if (dbClient.ExecuteNonQuery(sSQL, smartParamList.ToArray()) < 0)
                  errors.Add(Resources.ErrorDeleteEncSlidingFeeSchedules);

                #endregion

                #region ng_export

                sSQL =
                    "DELETE " +
                        "FROM ng_export " +
                        "WHERE enc_id = #enc_id ";

                if (dbClient.ExecuteNonQuery(sSQL, smartParamList.ToArray()) < 0)
                    errors.Add(Resources.ErrorDeleteNGExport);

                #endregion

                #region intrf_enc_g_xref

                // The interface xref tables keep the encounter id in guid_id and internal_rec_id
                // rather than in enc_id.
                sSQL =
                    "DELETE " +
                        "FROM intrf_enc_g_xref " +
                        "WHERE guid_id = #enc_id ";

                if (dbClient.ExecuteNonQuery(sSQL, smartParamList.ToArray()) < 0)
                  errors.Add(Resources.ErrorDeleteIntrfEncGXref);

                #endregion

                #region intrf_enc_xref

                sSQL =
                    "DELETE " +
                        "FROM intrf_enc_xref " +
                        "WHERE internal_rec_id = #enc_id ";

                if (dbClient.ExecuteNonQuery(sSQL, smartParamList.ToArray()) < 0)
                  errors.Add(Resources.ErrorDeleteIntrfEncXref);

                #endregion

                #region Remove encounter from appointments

                // Appointments are kept, and only their link to the encounter is cleared. This
                // covers every appointment of the practice for the encounter, including deleted or
                // rescheduled ones that validation ignored.
                sSQL =
                    "UPDATE appointments " +
                        "SET enc_id = NULL " +
                        "WHERE practice_id = #practice_id " +
                        "AND enc_id = #enc_id ";

                if (dbClient.ExecuteNonQuery(sSQL, smartParamList.ToArray()) < 0)
                    errors.Add(Resources.ErrorUpdateAppointments);

                #endregion


                

                // All or nothing: a single reported error rolls back the audit row and every
                // delete.
                if (errors.Count == 0)
                {
                    dbClient.CommitSmartTransaction();
                }
                else
                {
                    dbClient.RollbackSmartTransaction();
                    // Needed because validation left Succeeded set to true.
                    result.Succeeded = false;
                }
                Logger.Trace(procName + " end delete");
            }

           

            Logger.Trace(procName + " return");

            return result;
        }

        /// <summary>
        /// Writes the editable encounter fields. With Guid.Empty it owns a transaction, committing
        /// when UpdatePatientEncouter succeeds and rolling back when it reports errors or throws.
        /// With a caller's transaction id it neither commits nor rolls back, so the caller must
        /// check the result.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public ClinicalChartResult Update(PatientEncounter encounter, Guid smartTransactionId)
        {
            ClinicalChartResult result = null;
            MethodBase currMethod = MethodInfo.GetCurrentMethod();
            var procName = "Thread " + Thread.CurrentThread.ManagedThreadId + " " +
                           currMethod.DeclaringType.Namespace +
                           "." + currMethod.Name + " ";
            Logger.Trace(procName + "start");
            Logger.Trace(procName + " begin DB update");

            if (smartTransactionId == Guid.Empty)
            {
                using (var dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                {
                    try
                    {
                        dbClient.BeginSmartTransaction();
                        result = UpdatePatientEncouter(dbClient, encounter);

                        if (result.Succeeded)
                        {
                            dbClient.CommitSmartTransaction();
                        }
                        else
                        {
                            dbClient.RollbackSmartTransaction();
                        }
                    }
                    catch (Exception ex)
                    {
                        dbClient.RollbackSmartTransaction();
                        // Rethrows as a plain Exception carrying the caught message and the caught
                        // exception's InnerException; the caught exception's own type and stack
                        // are not kept.
                        throw new Exception(ex.Message, ex.InnerException);
                    }
                }
            }
            else
            {

                //Use inside orders Save transaction
                var dbClient = SmartTransactionManager.GetDatabaseClient(smartTransactionId);
                result = UpdatePatientEncouter(dbClient, encounter);
            }


            Logger.Trace(procName + " return");
            return result;
        }

        /// <summary>
        /// Marks one encounter locked for the session's user and practice. It writes an audit row,
        /// then sets lock_ind to 'Y' and refreshes the lock and modify stamps. It commits and
        /// reports success only when exactly one row changed.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public ClinicalChartResult Lock(Guid encounterId, Guid personId)
        {
            #region Initialize operation
            MethodBase currMethod = MethodInfo.GetCurrentMethod();
            var procName = "Thread " + Thread.CurrentThread.ManagedThreadId + " " +
                           currMethod.DeclaringType.Namespace +
                           "." + currMethod.Name + " ";
            Logger.Trace(procName + "start");

            var result = new ClinicalChartResult();
            var errors = new List<string>();
            result.Errors = errors;
            result.Succeeded = false;

            string sSQL;
            var smartParamList = new List<SmartParam>();

            #endregion

            try
            {
                using (var dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                {

                    Logger.Trace(procName + "begin DB lock");
                    //Request DB Server time
                    var encDateTime = new ServerDateTime(dbClient.TimeZoneDbHelper, dbClient.TimeZoneDbHelper.ServerNow, Session.TimeZone);
                    
                    dbClient.BeginSmartTransaction();

                    #region Audit log Inserts
                    // The audit comes before the update, so the audit row records the create and
                    // modify times as they were before locking.
                    EncounterAudit(dbClient, enumEncounterAudit.LOCK, encounterId);
                    #endregion

                    // Parameters here use #name# markers, unlike the @ names used in the read
                    // methods.
                    sSQL =
                        "UPDATE patient_encounter " +
                        "SET locked_by = #locked_by#, lock_ind = 'Y', lock_timestamp  = GetDate(), lock_timestamp_tz = #lock_timestamp_tz#, modified_by = #modified_by#, modify_timestamp = GetDate(), modify_timestamp_tz = #modify_timestamp_tz# ";

                    sSQL += "WHERE practice_id = #practice_id# " +
                            "AND enc_id = #enc_id# ";

                    smartParamList.Add(new SmartParam("#locked_by#", Session.UserId));
                    smartParamList.Add(new SmartParam("#lock_timestamp_tz#", encDateTime.ReferenceId));
                    smartParamList.Add(new SmartParam("#modified_by#", Session.UserId));
                    smartParamList.Add(new SmartParam("#modify_timestamp_tz#", encDateTime.ReferenceId));
                    smartParamList.Add(new SmartParam("#practice_id#", Session.PracticeId));
                    smartParamList.Add(new SmartParam("#enc_id#", encounterId));
                    // Exactly one row must change, so zero rows (wrong practice or id) and more
                    // than one row are both errors. In that case this method runs neither a commit
                    // nor an explicit rollback.
                    if (1 != dbClient.ExecuteNonQuery(sSQL, smartParamList.ToArray()))
                    {
                        errors.Add(string.Format(Resources.ErrorLockEncounter, encounterId.ToString()));
                    }

                    // result.Errors is the same list object as errors, so this count sees any
                    // message added above.
                    if (result.Errors.Count() == 0)
                    {
                        dbClient.CommitSmartTransaction();
                        result.Succeeded = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Same rethrow as in Update: the message and InnerException of the caught
                // exception are kept, its type and stack are not.
                throw new Exception(ex.Message, ex.InnerException);
            }

            Logger.Trace(procName + " return");

            return result;
        }

        /// <summary>
        /// Mirror of Lock: it sets lock_ind to 'U' instead of 'Y' and writes an UNLOCK audit row,
        /// with the same exactly-one-row rule for commit.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public ClinicalChartResult Unlock(Guid encounterId, Guid personId)
        {
            #region Initialize operation_
            MethodBase currMethod = MethodInfo.GetCurrentMethod();
            var procName = "Thread " + Thread.CurrentThread.ManagedThreadId + " " +
                           currMethod.DeclaringType.Namespace +
                           "." + currMethod.Name + " ";
            Logger.Trace(procName + "start");

            var result = new ClinicalChartResult();
            var errors = new List<string>();
            result.Errors = errors;
            result.Succeeded = false;

            string sSQL;
            var smartParamList = new List<SmartParam>();

            #endregion

            try
            {
                using (var dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                {

                    Logger.Trace(procName + " begin DB unlock");

                    //Request DB Server time
                    var encDateTime = new ServerDateTime(dbClient.TimeZoneDbHelper, dbClient.TimeZoneDbHelper.ServerNow, Session.TimeZone);

                    dbClient.BeginSmartTransaction();

                    #region Audit log Inserts
                    EncounterAudit(dbClient, enumEncounterAudit.UNLOCK, encounterId);
                    #endregion

                    // locked_by is still set to the current user on unlock, and lock_timestamp is
                    // refreshed as well.
                    sSQL =
                        "UPDATE patient_encounter " +
                            "SET locked_by = #locked_by#, lock_ind = 'U', lock_timestamp = GetDate(), lock_timestamp_tz = #lock_timestamp_tz#, modified_by = #modified_by#, modify_timestamp = GetDate(), modify_timestamp_tz = #modify_timestamp_tz# " +
                            "WHERE practice_id = #practice_id# " +
                            "AND enc_id = #enc_id# ";

                    smartParamList.Add(new SmartParam("#locked_by#", Session.UserId));
                    smartParamList.Add(new SmartParam("#lock_timestamp_tz#", encDateTime.ReferenceId));
                    smartParamList.Add(new SmartParam("#modified_by#", Session.UserId));
                    smartParamList.Add(new SmartParam("#modify_timestamp_tz#", encDateTime.ReferenceId));
                    smartParamList.Add(new SmartParam("#practice_id#", Session.PracticeId));
                    smartParamList.Add(new SmartParam("#enc_id#", encounterId));
                    if (1 != dbClient.ExecuteNonQuery(sSQL, smartParamList.ToArray()))
                    {
                        errors.Add(string.Format(Resources.ErrorUnlockEncounter, encounterId.ToString()));
                    }

                    if (result.Errors.Count() == 0)
                    {
                        dbClient.CommitSmartTransaction();
                        result.Succeeded = true;
                    }

                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex.InnerException);
            }

            Logger.Trace(procName + "return");


            return result;
        }

        /// <summary>
        /// Returns the person ids of the members of one patient group, in the order the database
        /// returns them; an unknown group gives an empty list. Each id is read as text and parsed,
        /// so a value that is not a Guid string throws FormatException.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public List<Guid> GetGroupsPersonIds(Guid groupId)
        {
            #region Initialize operation
            MethodBase currMethod = MethodInfo.GetCurrentMethod();
            var procName = "Thread " + Thread.CurrentThread.ManagedThreadId + " " +
                           currMethod.DeclaringType.Namespace +
                           "." + currMethod.Name + " ";
            Logger.Trace(procName + "start");

            string sSQL;
            var smartParamList = new List<SmartParam>();
            var result = new List<Guid>();

            sSQL =
                  "SELECT person_id FROM patient_group_members WHERE group_id = #group_id# ";

            smartParamList.Add(new SmartParam("#group_id#", groupId, ParameterDirection.Input));
            #endregion

            using (var dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                Logger.Trace(procName + "populate results");
                using (var persons = new SmartDataTable(sSQL, dbClient, smartParamList.ToArray()))
                {
                    // The Count guard only skips the loop; an empty table yields an empty list
                    // either way.
                    if (persons.Count > 0)
                    {
                        foreach (var p in persons)
                        {
                            result.Add(new Guid(p["person_id"].GetString()));
                        }
                    }
                }
            }

            Logger.Trace(procName + "return");

            return result;
        }        

        /// <summary>
        ///  Checks for the encounter for the patient
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public PatientEncounter GetUnlockedEncounterForToday(Guid personId)
        {
            // Matches unlocked encounters (lock_ind 'N') of the person whose enc_timestamp falls
            // on the database server's current calendar day, comparing day, month and year
            // separately. No practice filter applies, and rows unlocked by Unlock carry 'U', so
            // they do not match. With no ORDER BY, the database decides which of several matches
            // FirstOrDefault returns.
            var sSQL = "SELECT enc_id, enc_timestamp, enc_timestamp_tz, clinical_ind, " +
                 "billable_ind, optical_ind, billable_timestamp, billable_timestamp_tz, onset_date, admit_date, discharge_date, provider_mstr.description AS refer_provider_name, pe.refer_provider_id " +
                    "FROM patient_encounter pe " +
                    "LEFT JOIN provider_mstr ON " +
                    "provider_mstr.provider_id=pe.refer_provider_id " +
                    "WHERE (lock_ind ='N' " +
                    "AND day(enc_timestamp)=day(getdate()) " +
                    "AND month(enc_timestamp)=month(getdate()) " +
                    "AND year(enc_timestamp)=year(getdate())" +
                    " AND person_id = @pi_person_id" +
                    ")";

            var smartParamList = new List<SmartParam>();
            smartParamList.Clear();
            smartParamList.Add(new SmartParam("@pi_person_id", personId, ParameterDirection.Input));

            using (var db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {

                using (var rows = new SmartDataTable(sSQL, db, smartParamList.ToArray()))
                {

                    // The projection is lazy. FirstOrDefault runs it inside the using blocks,
                    // while the table and connection are still open, and yields null when nothing
                    // matched.
                    var result = from local in rows

                                 select new PatientEncounter
                                 {
                                     // Only the fields set below are filled; every other
                                     // PatientEncounter property keeps its default.
                                     EncounterId = local["enc_id"].GetSysGuid(),
                                     EncounterTimestamp = local["enc_timestamp"].GetDateTimeSafe(),
                                     EncounterTimestampTimeZone = local["enc_timestamp_tz"].GetInt32Safe(),
                                     ClinicalIndicator = local["clinical_ind"].GetBoolean(),
                                     BillableIndicator = local["billable_ind"].GetBoolean(),
                                     OpticalIndicator = local["optical_ind"].GetBoolean(),
                                     BillableTimestamp = local["billable_timestamp"].GetDateTimeSafe(),
                                     BillableTimestampTimeZone = local["billable_timestamp_tz"].GetInt32Safe(),
                                     OnsetDate = local["onset_date"].GetString(),
                                     AdmitDate = local["admit_date"].GetString(),
                                     DischargeDate = local["discharge_date"].GetString(),
                                     ReferProviderName = local["refer_provider_name"].GetString(),
                                     ReferProviderId = local["refer_provider_id"].GetSysGuidSafe()

                                 };

                    return result.FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Loads the same subset of columns as GetUnlockedEncounterForToday for one encounter id,
        /// with no practice or lock filter, and returns null when the id is not found. Here the
        /// referring provider name comes only from provider_mstr, whereas GetHistory falls back to
        /// the name stored on the encounter.
        /// </summary>
        public PatientEncounter GetEncounter(Guid encounterId)
        {
            var sSQL = "SELECT enc_id, enc_timestamp, enc_timestamp_tz, clinical_ind, " +
                 "billable_ind, optical_ind, billable_timestamp, billable_timestamp_tz, onset_date, admit_date, discharge_date, provider_mstr.description AS refer_provider_name, pe.refer_provider_id " +
                    "FROM patient_encounter pe " +
                    "LEFT JOIN provider_mstr ON " +
                    "provider_mstr.provider_id=pe.refer_provider_id " +
                    " WHERE enc_id = @pi_enc_id " 
                   ;

            var smartParamList = new List<SmartParam>();
            smartParamList.Clear();
            smartParamList.Add(new SmartParam("@pi_enc_id", encounterId, ParameterDirection.Input));
            using (var db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {

                using (var rows = new SmartDataTable(sSQL, db, smartParamList.ToArray()))
                {

                    var result = from local in rows

                                 select new PatientEncounter
                                 {
                                     EncounterId = local["enc_id"].GetSysGuid(),
                                     EncounterTimestamp = local["enc_timestamp"].GetDateTimeSafe(),
                                     EncounterTimestampTimeZone = local["enc_timestamp_tz"].GetInt32Safe(),
                                     ClinicalIndicator = local["clinical_ind"].GetBoolean(),
                                     BillableIndicator = local["billable_ind"].GetBoolean(),
                                     OpticalIndicator = local["optical_ind"].GetBoolean(),
                                     BillableTimestamp = local["billable_timestamp"].GetDateTimeSafe(),
                                     BillableTimestampTimeZone = local["billable_timestamp_tz"].GetInt32Safe(),
                                     OnsetDate = local["onset_date"].GetString(),
                                     AdmitDate = local["admit_date"].GetString(),
                                     DischargeDate = local["discharge_date"].GetString(),
                                     ReferProviderName = local["refer_provider_name"].GetString(),
                                     ReferProviderId = local["refer_provider_id"].GetSysGuidSafe()

                                 };

                    return result.FirstOrDefault();
                }
            }
        }

        #endregion
        #region Private Methods

        #region Encounter Delete Validation Methods

        /// <summary>
        /// Counts rows in billing (EPM) and clinical (EHR) tables that reference the encounter
        /// within the session's practice, adding one message for each table with a non-zero count.
        /// Every check runs, so the caller gets all reasons at once. An empty encounter or person
        /// id returns at once with a single error. Succeeded is true only when no message was
        /// added.
        /// </summary>
        private ClinicalChartResult ValidateEncounterDelete(Guid personId, Guid encounterId)
        {
            #region Setup this operation
            MethodBase currMethod = MethodInfo.GetCurrentMethod();
            var procName = "Thread " + Thread.CurrentThread.ManagedThreadId + " " +
                           currMethod.DeclaringType.Namespace +
                           "." + currMethod.Name + " ";
            Logger.Trace(procName + "start");

            var result = new ClinicalChartResult();
            var errors = new List<string>();
            result.Errors = errors;
            result.Succeeded = false;

            #endregion
            try
            {
                using (var dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                {
                    #region Setup Base
                    string sSQL = String.Empty;
                    var smartParamList = new List<SmartParam>();

                    // These early returns happen inside the using, so the connection is still
                    // disposed, but the closing trace line is skipped.
                    if (encounterId == Guid.Empty)
                    {
                        errors.Add(Resources.InvalidEncounterID);
                        return result;
                    }

                    if (personId == Guid.Empty)
                    {
                        errors.Add(Resources.InvalidPersonID);
                        return result;
                    }

                    // Three shared parameters feed every count; queries that don't use the person
                    // id still receive it.
                    smartParamList.Add(new SmartParam("#pi_enc_id", encounterId, ParameterDirection.Input));
                    smartParamList.Add(new SmartParam("#pi_practice_id", Session.PracticeId, ParameterDirection.Input));
                    smartParamList.Add(new SmartParam("#pi_person_id", personId, ParameterDirection.Input));
                    #endregion

                    #region EPM Validations

                    Logger.Trace(procName + "begin EPM validations");

                    #region Claims
                    sSQL = "SELECT COUNT(enc_id) "
                         + "FROM claims "
                         + "WHERE enc_id = #pi_enc_id "
                         + "AND practice_id = #pi_practice_id ";

                    // GetInt32Safe turns the scalar COUNT into an int, and any non-zero count
                    // blocks the delete.
                    if (dbClient.ExecuteSmartValue(sSQL, smartParamList.ToArray()).GetInt32Safe() != 0)
                    {
                        errors.Add(Resources.ExistsEncounterClaims);
                    }
                    #endregion

                    #region tasks
                    // A task counts only when its xref row joins a task_mstr row of the same
                    // practice.
                    sSQL = "SELECT COUNT(te.encounter_id) "
                         + "FROM task_encounter_xref te join task_mstr tm on te.task_id = tm.task_id and te.practice_id = tm.practice_id "
                         + "WHERE te.encounter_id = #pi_enc_id "
                         + "AND te.practice_id = #pi_practice_id ";

                    if (dbClient.ExecuteSmartValue(sSQL, smartParamList.ToArray()).GetInt32Safe() != 0)
                    {
                        errors.Add(Resources.ExistsEncounterTasks);
                    }
                    #endregion

                    #region Charges
                    // source_type 'V' limits the charges to those whose source_id holds an
                    // encounter id.
                    sSQL = "SELECT COUNT(source_id) "
                         + "FROM charges "
                         + "WHERE source_id = #pi_enc_id "
                         + "AND source_type = 'V' "
                         + "and practice_id = #pi_practice_id ";

                    if (dbClient.ExecuteSmartValue(sSQL, smartParamList.ToArray()).GetInt32Safe() != 0)
                    {
                        errors.Add(Resources.ExistsEncounterCharges);
                    }
                    #endregion

                    #region Pending Charges
                    sSQL = "SELECT COUNT(enc_id) "
                         + "FROM pending_charge "
                         + "WHERE enc_id = #pi_enc_id "
                         + "and practice_id = #pi_practice_id ";

                    if (dbClient.ExecuteSmartValue(sSQL, smartParamList.ToArray()).GetInt32Safe() != 0)
                    {
                        errors.Add(Resources.ExistsEncounterPendingCharges);
                    }
                    #endregion

                    #region Charges In Holding Tank
                    sSQL = "SELECT COUNT(transaction_id) "
                         + "FROM ext_charge_holding_tank "
                         + "WHERE enc_id = #pi_enc_id "
                         + "AND practice_id = #pi_practice_id";

                    if (dbClient.ExecuteSmartValue(sSQL, smartParamList.ToArray()).GetInt32Safe() != 0)
                    {
                        errors.Add(Resources.ExistsEncounterHoldingTankCharges);
                    }
                    #endregion

                    #region Transactions
                    // Two tables feed one message: a hit in both transactions and trans_detail
                    // adds ExistsEncounterTransactions twice.
                    sSQL = "SELECT COUNT(source_id) "
                         + "FROM transactions "
                         + "WHERE source_id = #pi_enc_id "
                         + "AND source_type = 'V' "
                         + "and practice_id = #pi_practice_id";

                    if (dbClient.ExecuteSmartValue(sSQL, smartParamList.ToArray()).GetInt32Safe() != 0)
                    {
                        errors.Add(Resources.ExistsEncounterTransactions);
                    }

                    sSQL = "SELECT COUNT(source_id) "
                         + "FROM trans_detail "
                         + "WHERE source_id = #pi_enc_id "
                         + "AND practice_id = #pi_practice_id";

                    if (dbClient.ExecuteSmartValue(sSQL, smartParamList.ToArray()).GetInt32Safe() != 0)
                    {
                        errors.Add(Resources.ExistsEncounterTransactions);
                    }
                    #endregion

                    #region Encounter Diags
                    // Any diagnosis row blocks deletion, including rows that
                    // InsertDefaultEncounterDiags copied when the encounter was created.
                    sSQL = "SELECT COUNT(enc_id) "
                         + "FROM encounter_diags "
                         + "WHERE enc_id = #pi_enc_id "
                         + "and practice_id = #pi_practice_id";

                    if (dbClient.ExecuteSmartValue(sSQL, smartParamList.ToArray()).GetInt32Safe()
                        != 0)
                    {
                        errors.Add(Resources.ExistsEncounterDiagnosis);
                    }
                    #endregion

                    #region Encounter Notes
                    // Notes marked deleted are ignored; a delete_ind of 'N' or empty counts as a
                    // live note.
                    sSQL = "SELECT COUNT(enc_id) "
                          + "FROM encounter_notes "
                          + "WHERE enc_id = #pi_enc_id "
                          + "AND (delete_ind = 'N' or delete_ind = '') "
                          + "AND practice_id = #pi_practice_id";

                    if (dbClient.ExecuteSmartValue(sSQL, smartParamList.ToArray()).GetInt32Safe() != 0)
                    {
                        errors.Add(Resources.ExistsEncounterNotes);
                    }
                    #endregion

                    #region Encounter Payers
                    // Payer rows copied at creation by InsertEncounterPayer also block deletion
                    // here.
                    sSQL = "SELECT COUNT(enc_id) "
                         + "FROM encounter_payer "
                         + "WHERE enc_id = #pi_enc_id "
                         + "and practice_id = #pi_practice_id";

                    if (dbClient.ExecuteSmartValue(sSQL, smartParamList.ToArray()).GetInt32Safe() != 0)
                    {
                        errors.Add(Resources.ExistsEncounterInsurances);
                    }
                    #endregion

                    #region Encounter Procedure Codes
                    sSQL = "SELECT COUNT(enc_id) "
                         + "FROM encounters_proc_codes "
                         + "WHERE enc_id = #pi_enc_id "
                         + " and practice_id = #pi_practice_id";

                    if (dbClient.ExecuteSmartValue(sSQL, smartParamList.ToArray()).GetInt32Safe() != 0)
                    {
                        errors.Add(Resources.ExistsEncounterProcedureCodes);
                    }
                    #endregion


                    #region Encounter appointment
                    // The tab before AND is plain whitespace in the SQL. Only appointments that
                    // are neither deleted nor rescheduled are counted.
                    sSQL = "SELECT COUNT(enc_id) "
                         + "FROM appointments "
                         + "WHERE enc_id = #pi_enc_id "
                         + "AND practice_id = #pi_practice_id"
                         + "\tAND delete_ind = 'N' "
                         + "AND resched_ind = 'N'";

                    if (dbClient.ExecuteSmartValue(sSQL, smartParamList.ToArray()).GetInt32Safe() != 0)
                    {
                        errors.Add(Resources.ExistsEncounterAppointment);
                    }
                    #endregion

                    Logger.Trace(procName + "end EPM validations");

                    #endregion

                    #region EHR Validations
                    Logger.Trace(procName + "begin EHR validations");
                    
                    #region Encounter addendums
                    // A child encounter whose parent_enc_id points here blocks deletion of the
                    // parent.
                    sSQL = "SELECT COUNT(*) FROM patient_encounter "
                         + "WHERE parent_enc_id = #pi_enc_id "
                         + "AND practice_id = #pi_practice_id ";

                    if (dbClient.ExecuteSmartValue(sSQL, smartParamList.ToArray()).GetInt32Safe() != 0)
                    {
                        errors.Add(Resources.ExistsEncounterAddendum);
                    }
                    #endregion

                    #region Template audit
                    // From here on, each clinical table is checked by person, encounter and
                    // practice together.
                    sSQL = "SELECT COUNT(*) FROM template_audit "
                         + "WHERE person_id = #pi_person_id "
                        + "AND enc_id = #pi_enc_id "
                         + "AND practice_id = #pi_practice_id ";
                    if (dbClient.ExecuteSmartValue(sSQL, smartParamList.ToArray()).GetInt32Safe() != 0)
                    {
                        errors.Add(Resources.ExistsTemplateAudit);
                    }
                    #endregion

                    #region Patient Allergy
                    sSQL = "SELECT COUNT(*) FROM patient_allergy "
                         + "WHERE person_id = #pi_person_id "
                         + "AND enc_id = #pi_enc_id "
                         + "AND practice_id = #pi_practice_id ";
                    if (dbClient.ExecuteSmartValue(sSQL, smartParamList.ToArray()).GetInt32Safe() != 0)
                    {
                        errors.Add(Resources.ExistsPatientAllergy);
                    }
                    #endregion

                    #region Patient Images
                    sSQL = "SELECT COUNT(*) FROM patient_images "
                         + "WHERE person_id = #pi_person_id "
                         + "AND enc_id = #pi_enc_id "
                         + "AND practice_id = #pi_practice_id ";

                    if (dbClient.ExecuteSmartValue(sSQL, smartParamList.ToArray()).GetInt32Safe() != 0)
                    {
                        errors.Add(Resources.ExistsPatientImages);
                    }
                    #endregion

                    #region Patient Medication
                    sSQL = "SELECT COUNT(*) FROM patient_medication "
                         + "WHERE person_id = #pi_person_id "
                         + "AND enc_id = #pi_enc_id "
                         + "AND practice_id = #pi_practice_id ";

                    if (dbClient.ExecuteSmartValue(sSQL, smartParamList.ToArray()).GetInt32Safe() != 0)
                    {
                        errors.Add(Resources.ExistsPatientMedication);
                    }
                    #endregion

                    #region Patient Procedure
                    sSQL = "SELECT COUNT(*) FROM patient_procedure "
                         + "WHERE person_id = #pi_person_id "
                         + "AND enc_id = #pi_enc_id "
                         + "AND practice_id = #pi_practice_id ";

                    if (dbClient.ExecuteSmartValue(sSQL, smartParamList.ToArray()).GetInt32Safe() != 0)
                    {
                        errors.Add(Resources.ExistsPatientProcedure);
                    }
                    #endregion

                    #region Patient Diagnosis
                    sSQL = "SELECT COUNT(*) FROM  patient_diagnosis "
                        + "WHERE person_id = #pi_person_id "
                        + "AND enc_id = #pi_enc_id "
                        + "AND practice_id = #pi_practice_id ";

                    if (dbClient.ExecuteSmartValue(sSQL, smartParamList.ToArray()).GetInt32Safe() != 0)
                    {
                        errors.Add(Resources.ExistsPatientDiagnosis);
                    }
                    #endregion

                    #region Patient Documents
                    sSQL = "SELECT COUNT(*) FROM  patient_documents "
                        + "WHERE person_id = #pi_person_id "
                        + "AND enc_id = #pi_enc_id "
                        + "AND practice_id = #pi_practice_id ";

                    if (dbClient.ExecuteSmartValue(sSQL, smartParamList.ToArray()).GetInt32Safe() != 0)
                    {
                        errors.Add(Resources.ExistsPatientDocuments);
                    }
                    #endregion

                    #region Patient Notes
                    sSQL = "SELECT COUNT(*) FROM patient_notes "
                        + "WHERE person_id = #pi_person_id "
                        + "AND enc_id = #pi_enc_id "
                        + "AND practice_id = #pi_practice_id ";

                    if (dbClient.ExecuteSmartValue(sSQL, smartParamList.ToArray()).GetInt32Safe() != 0)
                    {
                        errors.Add(Resources.ExistsPatientNotes);
                    }
                    #endregion

                    #region Doc Queue Final
                    sSQL = "SELECT COUNT(*) FROM  doc_queue_final "
                        + "WHERE person_id = #pi_person_id "
                        + "AND enc_id = #pi_enc_id "
                        + "AND practice_id = #pi_practice_id ";

                    if (dbClient.ExecuteSmartValue(sSQL, smartParamList.ToArray()).GetInt32Safe() != 0)
                    {
                        errors.Add(Resources.ExistsDocQueueFinal);
                    }
                    #endregion

                    #region Doc Queue Pend
                    sSQL = "SELECT COUNT(*) FROM doc_queue_pend "
                         + "WHERE person_id = #pi_person_id "
                         + "AND enc_id = #pi_enc_id "
                         + "AND practice_id = #pi_practice_id ";

                    if (dbClient.ExecuteSmartValue(sSQL, smartParamList.ToArray()).GetInt32Safe() != 0)
                    {
                        errors.Add(Resources.ExistsDocQueuePend);
                    }
                    #endregion

                    #region Equipment tests
                    sSQL = "SELECT COUNT(*) FROM equipment_tests "
                         + "WHERE person_id = #pi_person_id "
                         + "AND enc_id = #pi_enc_id "
                         + "AND practice_id = #pi_practice_id ";

                    if (dbClient.ExecuteSmartValue(sSQL, smartParamList.ToArray()).GetInt32Safe() != 0)
                    {
                        errors.Add(Resources.ExistsEquipmentTests);
                    }
                    #endregion

                    #region Lab Nor
                    sSQL = "SELECT COUNT(*) FROM lab_nor "
                        + "WHERE person_id = #pi_person_id "
                        + "AND enc_id = #pi_enc_id "
                        + "AND practice_id = #pi_practice_id ";

                    if (dbClient.ExecuteSmartValue(sSQL, smartParamList.ToArray()).GetInt32Safe() != 0)
                    {
                        errors.Add(Resources.ExistsLabNor);
                    }
                    #endregion

                    #region Patient Audio
                    sSQL = "SELECT COUNT(*) FROM  patient_audio "
                        + "WHERE person_id = #pi_person_id "
                        + "AND enc_id = #pi_enc_id "
                        + "AND practice_id = #pi_practice_id ";

                    if (dbClient.ExecuteSmartValue(sSQL, smartParamList.ToArray()).GetInt32Safe() != 0)
                    {
                        errors.Add(Resources.ExistsPatientAudio);
                    }
                    #endregion

                    #region Patient Email
                    sSQL = "SELECT COUNT(*) FROM  patient_email "
                        + "WHERE person_id = #pi_person_id "
                        + "AND enc_id = #pi_enc_id "
                        + "AND practice_id = #pi_practice_id ";

                    if (dbClient.ExecuteSmartValue(sSQL, smartParamList.ToArray()).GetInt32Safe() != 0)
                    {
                        errors.Add(Resources.ExistsPatientEmail);
                    }
                    #endregion

                    #region Patient Referral
                    sSQL = "SELECT COUNT(*) FROM patient_referral "
                        + "WHERE person_id = #pi_person_id "
                        + "AND enc_id = #pi_enc_id "
                        + "AND practice_id = #pi_practice_id ";

                    if (dbClient.ExecuteSmartValue(sSQL, smartParamList.ToArray()).GetInt32Safe() != 0)
                    {
                        errors.Add(Resources.ExistsPatientReferral);
                    }
                    #endregion

                    #region View History
                    sSQL = "SELECT COUNT(*) FROM view_history "
                        + "WHERE person_id = #pi_person_id "
                        + "AND enc_id = #pi_enc_id "
                        + "AND practice_id = #pi_practice_id ";

                    if (dbClient.ExecuteSmartValue(sSQL, smartParamList.ToArray()).GetInt32Safe() != 0)
                    {
                        errors.Add(Resources.ExistsViewHistory);
                    }
                    #endregion

                    Logger.Trace(procName + "end EHRvalidations");

                    #endregion


                    #region return result
                    // On success the method returns here; with errors it falls through to the
                    // trace line and returns Succeeded false.
                    if (result.Errors.Count() == 0)
                    {
                        result.Succeeded = true;
                        return result;
                    }
                    #endregion

                }

            }
            catch (Exception ex)
            {
                // Rethrown the same way as in the public methods, keeping the message and
                // InnerException.
                throw new Exception(ex.Message, ex.InnerException);
            }

            Logger.Trace(procName + "return");
            return result;
        }

        #endregion

        /// <summary>
        /// Copies the previous encounter's encounters_ud_specific row, with all fifty ud_specific
        /// columns, onto the new encounter id in the same practice, with fresh create and modify
        /// stamps. If the previous encounter has no such row, nothing is inserted and no error is
        /// raised. Both zone columns take the encounter timestamp's zone id set earlier in Add.
        /// </summary>
        private void InsertEncounter_UD_Specific(DatabaseClient dbClient, PatientEncounter encounter, EncounterAddSettings addSettings)
        {
            #region Setup this operation_

            MethodBase currMethod = MethodInfo.GetCurrentMethod();
            var procName = "Thread " + Thread.CurrentThread.ManagedThreadId + " " +
                           currMethod.DeclaringType.Namespace +
                           "." + currMethod.Name + " ";
            Logger.Trace(procName + "start");

            var smartParamList = new List<SmartParam>();

            string sSQL = "INSERT INTO encounters_ud_specific ( " +
                                    "practice_id, enc_id, ud_specific1, ud_specific2, ud_specific3, ud_specific4, ud_specific5, " +
                                    "ud_specific6, ud_specific7, ud_specific8, ud_specific9, ud_specific10, ud_specific11, " +
                                    "ud_specific12, ud_specific13, ud_specific14, ud_specific15, ud_specific16, ud_specific17, " +
                                    "ud_specific18, ud_specific19, ud_specific20, ud_specific21, ud_specific22, ud_specific23, " +
                                    "ud_specific24, ud_specific25, ud_specific26, ud_specific27, ud_specific28, ud_specific29, " +
                                    "ud_specific30, ud_specific31, ud_specific32, ud_specific33, ud_specific34, ud_specific35, " +
                                    "ud_specific36, ud_specific37, ud_specific38, ud_specific39, ud_specific40, ud_specific41, " +
                                    "ud_specific42, ud_specific43, ud_specific44, ud_specific45, ud_specific46, ud_specific47, " +
                                    "ud_specific48, ud_specific49, ud_specific50, " +
                                    "create_timestamp,  created_by, " +
                                    "modify_timestamp, modified_by,  create_timestamp_tz,  modify_timestamp_tz " +
                                ") " +
                                "SELECT " +
                                    " practice_id, @pio_enc_id, ud_specific1, ud_specific2, ud_specific3, ud_specific4, ud_specific5, " +
                                    " ud_specific6, ud_specific7, ud_specific8, ud_specific9, ud_specific10, ud_specific11, " +
                                    " ud_specific12, ud_specific13, ud_specific14, ud_specific15, ud_specific16, ud_specific17, " +
                                    " ud_specific18, ud_specific19, ud_specific20, ud_specific21, ud_specific22, ud_specific23, " +
                                    " ud_specific24, ud_specific25, ud_specific26, ud_specific27, ud_specific28, ud_specific29, " +
                                    " ud_specific30, ud_specific31, ud_specific32, ud_specific33, ud_specific34, ud_specific35, " +
                                    " ud_specific36, ud_specific37, ud_specific38, ud_specific39, ud_specific40, ud_specific41, " +
                                    " ud_specific42, ud_specific43, ud_specific44, ud_specific45, ud_specific46, ud_specific47, " +
                                    " ud_specific48, ud_specific49, ud_specific50, " +
                                    " getdate(),  @pi_created_by, " +
                                    " getdate(),  @pi_modified_by,  @pi_create_timestamp_tz, @pi_modify_timestamp_tz " +
                                    "FROM encounters_ud_specific " +
                                    "WHERE practice_id = @pi_practice_id " +
                                    "AND enc_id = @sPrevEncId ";

            #endregion

            smartParamList.Clear();
            smartParamList.Add(new SmartParam("@pio_enc_id", encounter.EncounterId, ParameterDirection.Input));
            smartParamList.Add(new SmartParam("@pi_created_by", encounter.CreatedBy, ParameterDirection.Input));
            smartParamList.Add(new SmartParam("@pi_modified_by", encounter.ModifiedBy, ParameterDirection.Input));
            smartParamList.Add(new SmartParam("@pi_create_timestamp_tz", encounter.EncounterTimestampTimeZone, ParameterDirection.Input));
            smartParamList.Add(new SmartParam("@pi_modify_timestamp_tz", encounter.EncounterTimestampTimeZone, ParameterDirection.Input));
            smartParamList.Add(new SmartParam("@pi_practice_id", encounter.PracticeId, ParameterDirection.Input));
            smartParamList.Add(new SmartParam("@sPrevEncId", addSettings.PreviousEncounterId, ParameterDirection.Input));

            // The affected row count is not checked.
            dbClient.ExecuteNonQuery(sSQL, smartParamList.ToArray());

            Logger.Trace(procName + "return");

        }

        /// <summary>
        /// Copies every diagnosis row of the previous encounter in the same practice to the new
        /// encounter and its person, keeping code id, description and seq_nbr and stamping new
        /// create and modify values. A previous encounter with no diagnoses inserts nothing.
        /// </summary>
        private void InsertDefaultEncounterDiags(DatabaseClient dbClient, PatientEncounter encounter, EncounterAddSettings addSettings)
        {
            #region Setup this operation_

            MethodBase currMethod = MethodInfo.GetCurrentMethod();
            var procName = "Thread " + Thread.CurrentThread.ManagedThreadId + " " +
                           currMethod.DeclaringType.Namespace +
                           "." + currMethod.Name + " ";
            Logger.Trace(procName + "start");
            var smartParamList = new List<SmartParam>();

            string sSQL = "INSERT INTO encounter_diags ( " +
                            "practice_id, enc_id, person_id, icd9cm_code_id, icd9cm_code_desc, " +
                            "seq_nbr, create_timestamp, " +
                            "created_by, modify_timestamp, modified_by " +
                        ") " +
                        "SELECT " +
                            "practice_id, @pio_enc_id, @pi_person_id, icd9cm_code_id, icd9cm_code_desc, seq_nbr, getdate(), " +
                            "@pi_created_by, getdate(), @pi_modified_by " +
                        "FROM encounter_diags " +
                        "WHERE practice_id = @pi_practice_id " +
                        "AND enc_id = @sPrevEncId ";

            #endregion

            smartParamList.Clear();
            smartParamList.Add(new SmartParam("@pio_enc_id", encounter.EncounterId, ParameterDirection.Input));
            smartParamList.Add(new SmartParam("@pi_person_id", encounter.PersonId, ParameterDirection.Input));
            smartParamList.Add(new SmartParam("@pi_created_by", encounter.CreatedBy, ParameterDirection.Input));
            smartParamList.Add(new SmartParam("@pi_modified_by", encounter.ModifiedBy, ParameterDirection.Input));
            smartParamList.Add(new SmartParam("@pi_practice_id", encounter.PracticeId, ParameterDirection.Input));
            smartParamList.Add(new SmartParam("@sPrevEncId", addSettings.PreviousEncounterId, ParameterDirection.Input));

            dbClient.ExecuteNonQuery(sSQL, smartParamList.ToArray());

            Logger.Trace(procName + "return");
        }

        /// <summary>
        /// Copies payer rows from a previous encounter, keeping only those whose person_payer
        /// record is in force today. Policy dates are compared as yyyymmdd strings (CONVERT style
        /// 112), with null or empty dates treated as open. The person payer must have active_ind
        /// 'Y' and the payer master must not be deleted. A deleted person_payer still passes when
        /// the copied row has an insured_person_id.
        /// </summary>
        private void InsertEncounterPayer(DatabaseClient dbClient, PatientEncounter encounter, EncounterAddSettings addSettings)
        {
            #region Setup this operation_

            MethodBase currMethod = MethodInfo.GetCurrentMethod();
            var procName = "Thread " + Thread.CurrentThread.ManagedThreadId + " " +
                           currMethod.DeclaringType.Namespace +
                           "." + currMethod.Name + " ";
            Logger.Trace(procName + "start");
            var sSQL = new StringBuilder();
            var smartParamList = new List<SmartParam>();

            #endregion

            // Billable encounters copy from PreviousBillableEncounterId and keep precert_nbr,
            // use_rem_enc_auth_ind and auth_code_id. Non-billable encounters copy from
            // PreviousEncounterId and set those three columns to '', 'N' and NULL.
            if (encounter.BillableIndicator == true)
            {
                #region Insert New Payers With Procedure Info

                Logger.Trace(procName + "BillableIndicator set");
                sSQL.Append("INSERT INTO encounter_payer ");
                sSQL.Append("(enterprise_id, practice_id, enc_id, person_payer_id, person_id, ");
                sSQL.Append("insured_person_id, encounter_copay_amt, ins_type, claim_type, ");
                sSQL.Append("payer_id, notify_user_id, verify_date, precert_nbr, cob,  ");
                sSQL.Append("release_of_info, pro_date,  ");
                sSQL.Append("pro_procedure, pro_state, opt_claim_value_1, notify_date, ");
                sSQL.Append("verify_user_id, gabetterhealth_nbr, use_rem_enc_auth_ind, ");
                sSQL.Append("auth_code_id, create_timestamp, created_by, modify_timestamp, modified_by ) ");
                sSQL.Append("SELECT  ");
                sSQL.Append("ep.enterprise_id, ep.practice_id, @pio_enc_id, ep.person_payer_id, ep.person_id, ");
                sSQL.Append("ep.insured_person_id, ep.encounter_copay_amt, ep.ins_type, ep.claim_type, ");
                sSQL.Append("ep.payer_id, ep.notify_user_id, ep.verify_date, ep.precert_nbr, ep.cob,  ");
                sSQL.Append("ep.release_of_info, ep.pro_date,  ");
                sSQL.Append("ep.pro_procedure, ep.pro_state, ep.opt_claim_value_1, ep.notify_date, ");
                sSQL.Append("ep.verify_user_id, ep.gabetterhealth_nbr, ep.use_rem_enc_auth_ind, ");
                sSQL.Append("ep.auth_code_id, getdate(), @pi_created_by, getdate(), @pi_modified_by ");
                sSQL.Append("FROM person_payer pp  ");
                sSQL.Append("LEFT OUTER JOIN payer_mstr pm  ");
                sSQL.Append("ON pp.payer_id = pm.payer_id  ");
                sSQL.Append("LEFT OUTER JOIN encounter_payer ep  ");
                sSQL.Append("ON pp.payer_id = ep.payer_id  ");
                sSQL.Append("AND pp.person_payer_id = ep.person_payer_id  ");
                // The WHERE conditions on ep drop person_payer rows that have no matching
                // encounter_payer row, so only payers present on the previous encounter are
                // copied.
                sSQL.Append("WHERE ep.person_id = @pi_person_id ");
                sSQL.Append("AND ep.practice_id = @pi_practice_id ");
                sSQL.Append("AND ep.enc_id = @sPrevEncId ");
                sSQL.Append("AND (pp.policy_exp_date >= CONVERT(VARCHAR(8), GETDATE(), 112) OR pp.policy_exp_date IS NULL OR pp.policy_exp_date ='')  ");
                sSQL.Append("AND (pp.policy_eff_date <= CONVERT(VARCHAR(8), GETDATE(), 112) OR pp.policy_eff_date IS NULL OR pp.policy_eff_date ='') ");
                sSQL.Append("AND ((pp.delete_ind <> 'Y' OR pp.delete_ind IS NULL) OR ep.insured_person_id IS NOT NULL)  ");
                sSQL.Append("AND pp.active_ind ='Y' AND (pm.delete_ind <> 'Y' or pm.delete_ind IS NULL) ");


                smartParamList.Clear();
                smartParamList.Add(new SmartParam("@pio_enc_id", encounter.EncounterId, ParameterDirection.Input));
                smartParamList.Add(new SmartParam("@pi_created_by", encounter.CreatedBy, ParameterDirection.Input));
                smartParamList.Add(new SmartParam("@pi_modified_by", encounter.ModifiedBy, ParameterDirection.Input));
                smartParamList.Add(new SmartParam("@pi_person_id", encounter.PersonId, ParameterDirection.Input));
                smartParamList.Add(new SmartParam("@pi_practice_id", encounter.PracticeId, ParameterDirection.Input));
                smartParamList.Add(new SmartParam("@sPrevEncId", addSettings.PreviousBillableEncounterId, ParameterDirection.Input));

                dbClient.ExecuteNonQuery(sSQL.ToString(), smartParamList.ToArray());
                Logger.Trace(procName + "after insert encounter_payer");
                #endregion

            }
            else
            {
                #region Insert New Payers Without Procedure Info

                Logger.Trace(procName + "BillableIndicator set");
                sSQL.Append("INSERT INTO encounter_payer ( ");
                sSQL.Append("enterprise_id, practice_id, enc_id, person_payer_id, person_id, ");
                sSQL.Append("insured_person_id, encounter_copay_amt, ins_type, claim_type, ");
                sSQL.Append("payer_id, notify_user_id, verify_date, precert_nbr, cob,  ");
                sSQL.Append("release_of_info, pro_date,  ");
                sSQL.Append("pro_procedure, pro_state, opt_claim_value_1, notify_date, ");
                sSQL.Append("verify_user_id, gabetterhealth_nbr, use_rem_enc_auth_ind, ");
                sSQL.Append("auth_code_id, create_timestamp, created_by, modify_timestamp, modified_by ) ");
                sSQL.Append("SELECT ");
                sSQL.Append("ep.enterprise_id, ep.practice_id, @pio_enc_id, ep.person_payer_id, ep.person_id, ");
                sSQL.Append("ep.insured_person_id, ep.encounter_copay_amt, ep.ins_type, ep.claim_type, ");
                sSQL.Append("ep.payer_id, ep.notify_user_id, ep.verify_date, '', ep.cob,  ");
                sSQL.Append("ep.release_of_info, ep.pro_date,  ");
                sSQL.Append("ep.pro_procedure, ep.pro_state, ep.opt_claim_value_1, ep.notify_date, ");
                sSQL.Append("ep.verify_user_id, ep.gabetterhealth_nbr, 'N', ");
                sSQL.Append("NULL, getdate(), @pi_created_by, getdate(), @pi_modified_by  ");
                sSQL.Append("FROM person_payer pp  ");
                sSQL.Append("LEFT OUTER JOIN payer_mstr pm  ");
                sSQL.Append("ON pp.payer_id = pm.payer_id  ");
                sSQL.Append("LEFT OUTER JOIN encounter_payer ep  ");
                sSQL.Append("ON pp.payer_id = ep.payer_id  ");
                sSQL.Append("AND pp.person_payer_id = ep.person_payer_id  ");
                sSQL.Append("WHERE ep.person_id = @pi_person_id ");
                sSQL.Append("AND ep.practice_id = @pi_practice_id  ");
                sSQL.Append("AND ep.enc_id = @sPrevEncId ");
                sSQL.Append("AND (pp.policy_exp_date >= CONVERT(VARCHAR(8), GETDATE(), 112) OR pp.policy_exp_date IS NULL OR pp.policy_exp_date ='')  ");
                sSQL.Append("AND (pp.policy_eff_date <= CONVERT(VARCHAR(8), GETDATE(), 112) OR pp.policy_eff_date IS NULL OR pp.policy_eff_date ='') ");
                sSQL.Append("AND ((pp.delete_ind <> 'Y' OR pp.delete_ind IS NULL) OR ep.insured_person_id IS NOT NULL)  ");
                sSQL.Append("AND pp.active_ind ='Y' AND (pm.delete_ind <> 'Y' or pm.delete_ind IS NULL) ");


                smartParamList.Clear();
                smartParamList.Add(new SmartParam("@pio_enc_id", encounter.EncounterId, ParameterDirection.Input));
                smartParamList.Add(new SmartParam("@pi_created_by", encounter.CreatedBy, ParameterDirection.Input));
                smartParamList.Add(new SmartParam("@pi_modified_by", encounter.ModifiedBy, ParameterDirection.Input));
                smartParamList.Add(new SmartParam("@pi_person_id", encounter.PersonId, ParameterDirection.Input));
                smartParamList.Add(new SmartParam("@pi_practice_id", encounter.PracticeId, ParameterDirection.Input));
                smartParamList.Add(new SmartParam("@sPrevEncId", addSettings.PreviousEncounterId, ParameterDirection.Input));


                dbClient.ExecuteNonQuery(sSQL.ToString(), smartParamList.ToArray());
                Logger.Trace(procName + "after insert encounter_payer");
                #endregion
            }
            Logger.Trace(procName + "return");
        }

        /// <summary>
        /// Reads the new encounter's cob 1 payer row and copies its payer, insured person and
        /// person payer ids onto the encounter. When no cob 1 row exists the fields are left as
        /// they were; when several exist, the first one returned is used.
        /// </summary>
        private void SelectEncounterPayer(DatabaseClient dbClient, PatientEncounter encounter)
        {
            #region Setup this operation_

            MethodBase currMethod = MethodInfo.GetCurrentMethod();
            var procName = "Thread " + Thread.CurrentThread.ManagedThreadId + " " +
                           currMethod.DeclaringType.Namespace +
                           "." + currMethod.Name + " ";
            Logger.Trace(procName + "start");
            string sSQL = "";
            
            #endregion

            var smartParamList = new List<SmartParam>();

            sSQL = "SELECT payer_id, insured_person_id, person_payer_id " +
                    "FROM encounter_payer ep " +
                    "WHERE practice_id = @pi_practice_id " +
                    "AND enc_id = @pio_enc_id and cob = 1 ";

            smartParamList.Clear();
            smartParamList.Add(new SmartParam("@pi_practice_id", encounter.PracticeId, ParameterDirection.Input));
            smartParamList.Add(new SmartParam("@pio_enc_id", encounter.EncounterId, ParameterDirection.Input));

            using (var rows = new SmartDataTable(sSQL, dbClient, smartParamList.ToArray()))
            {
                if (rows.Count != 0)
                {
                    encounter.Cob1PayerId = rows[0]["payer_id"].GetSysGuid();
                    encounter.Cob1InsuredPersonId = rows[0]["insured_person_id"].GetSysGuid();
                    encounter.Cob1PersonPayerId = rows[0]["person_payer_id"].GetSysGuid();
                }
            }
            Logger.Trace(procName + "return");
        }

        /// <summary>
        /// Gets the next encounter number from the ng_get_system_counter_nbr stored procedure,
        /// using a counter keyed by practice. Example: practice id "0001" uses counter type
        /// "0001encounter". The number is stored on the encounter before the result code is
        /// checked, so when the ApplicationException is thrown the encounter already holds whatever
        /// the output returned.
        /// </summary>
        private void GenerateNewEncounterNumber(DatabaseClient dbClient, PatientEncounter encounter)
        {
            #region Setup this operation_

            MethodBase currMethod = MethodInfo.GetCurrentMethod();
            var procName = "Thread " + Thread.CurrentThread.ManagedThreadId + " " +
                           currMethod.DeclaringType.Namespace +
                           "." + currMethod.Name + " ";
            Logger.Trace(procName + "start");

            string counterType = encounter.PracticeId + "encounter";

            var smartParamList = new List<SmartParam>();


            #endregion
            #region call ng_get_system_counter_nbr procedure

            // Outputs are read back by position: index 0 is the result code, 1 the message and 3
            // the counter. Reordering these adds changes what gets read.
            smartParamList.Add(new SmartParam("po_result_code", DbDataTypes.Int32, ParameterDirection.Output));
            smartParamList.Add(new SmartParam("po_result_message", DbDataTypes.String, ParameterDirection.Output));
            smartParamList.Add(new SmartParam("pi_counter_type", counterType, ParameterDirection.Input));
            smartParamList.Add(new SmartParam("po_counter_nbr", DbDataTypes.Int32, ParameterDirection.Output));

            dbClient.ExecuteStoredProcedure("ng_get_system_counter_nbr", smartParamList.ToArray());

            encounter.EncounterNumber = smartParamList[3].Value.GetInt32Safe();


            if (smartParamList[0].Value.GetInt32Safe() != 0)
            {
                throw new ApplicationException("ng_get_system_counter_nbr returned :"
                                               + smartParamList[1].Value.GetString());
            }
            #endregion

            Logger.Trace(procName + "return");
        }

        /// <summary>
        /// Ensures an account exists for the encounter's guarantor. The existence check filters by
        /// Session.PracticeId, but the creation call passes encounter.PracticeId, so the two must
        /// agree for the check to find accounts this method creates.
        /// </summary>
        private void InsertAccountRecord(DatabaseClient dbClient, PatientEncounter encounter)
        {
            #region Setup this operation_

            MethodBase currMethod = MethodInfo.GetCurrentMethod();
            var procName = "Thread " + Thread.CurrentThread.ManagedThreadId + " " +
                           currMethod.DeclaringType.Namespace +
                           "." + currMethod.Name + " ";

            Logger.Trace(procName + "start");

            var acctCount = 0;

            string sSQL = "SELECT count(*) AS count FROM accounts " +
                "WHERE practice_id = @pi_practice_id " +
                "AND guar_id = @pi_guar_id " +
                "AND guar_type = @pi_guar_type ";
            var smartParamList = new List<SmartParam>();
            smartParamList.Add(new SmartParam("@pi_practice_id", Session.PracticeId, ParameterDirection.Input));
            smartParamList.Add(new SmartParam("@pi_guar_id", encounter.GuarId, ParameterDirection.Input));
            smartParamList.Add(new SmartParam("@pi_guar_type", encounter.GuarType, ParameterDirection.Input));


            using (var rows = new SmartDataTable(sSQL, dbClient, smartParamList.ToArray()))
            {
                // COUNT(*) returns exactly one row, so row 0 is always present.
                acctCount = rows[0]["count"].GetInt32Safe();

                Logger.Trace(procName + "got count " + acctCount);
            }

            #endregion

            if (0 == acctCount)
            {
                var resultCodeParam = new SmartParam("po_result_code", System.DBNull.Value, DbDataTypes.Int32, ParameterDirection.Output);
                var resultMessageParam = new SmartParam("po_result_message", System.DBNull.Value, DbDataTypes.String, ParameterDirection.Output);
                // The account id and number outputs are not read; only the result code and message
                // are checked.
                dbClient.ExecuteStoredProcedure("ng_add_account",
                    resultCodeParam
                    , resultMessageParam
                    , new SmartParam("pi_practice_id", encounter.PracticeId)
                    , new SmartParam("pi_enterprise_id", encounter.EnterpriseId)
                    , new SmartParam("pi_site_id", encounter.SiteId)
                    , new SmartParam("pio_acct_id", System.DBNull.Value, DbDataTypes.String, ParameterDirection.Output)
                    , new SmartParam("po_acct_nbr", System.DBNull.Value, DbDataTypes.Int32, ParameterDirection.Output)
                    , new SmartParam("pi_guar_id", encounter.GuarId)
                    , new SmartParam("pi_guar_type", encounter.GuarType)
                    , new SmartParam("pi_user_id", encounter.CreatedBy)
                );

                // A non-zero result code aborts Add with the procedure's message before the
                // encounter row is inserted.
                if (resultCodeParam.Value.GetInt32Safe() != 0)
                {
                    throw new ApplicationException("ng_add_account returned :"
                                                   + resultMessageParam.Value.GetString());
                }

                Logger.Trace(procName + "called ng_add_account");
            }

            Logger.Trace(procName + "return");
        }

        /// <summary>
        /// Inserts the patient_encounter row from the encounter's properties. The column list and
        /// the VALUES list are built from one array, so they stay aligned. Each value placeholder
        /// is the column name wrapped as param_&lt;name&gt;_param, the same form CreateSmartParam
        /// gives its parameter names. Fewer than one affected row throws.
        /// </summary>
        private PatientEncounter AddEncounter(DatabaseClient dbClient, PatientEncounter encounter)
        {
            #region Setup this operation_

            MethodBase currMethod = MethodInfo.GetCurrentMethod();
            var procName = "Thread " + Thread.CurrentThread.ManagedThreadId + " " +
                           currMethod.DeclaringType.Namespace +
                           "." + currMethod.Name + " ";
            Logger.Trace(procName + "start");


            var smartParamList = new List<SmartParam>();

            // Forty columns, each with exactly one CreateSmartParam call below. A new column needs
            // both an entry here and a parameter; otherwise the statement names a placeholder with
            // no value.
            var fields = new[]
            {
                "enterprise_id"
                    , "practice_id"
                    , "site_id"
                    , "person_id"
                    , "enc_id"
                    , "enc_timestamp"
                    , "enc_timestamp_tz"
                    , "enc_nbr"
                    , "enc_status"
                    , "parent_enc_id"
                    , "case_id"
                    , "billable_ind"
                    , "clinical_ind"
                    , "optical_ind"
                    , "rendering_provider_id"
                    , "location_id"
                    , "lock_ind"
                    , "lock_timestamp"
                    , "lock_timestamp_tz"
                    , "billable_timestamp"
                    , "billable_timestamp_tz"
                    , "remarks"
                    , "casemgt_case_id"
                    , "group_enc_id"
                    , "source_product_id"
                    , "guar_id"
                    , "guar_type"
                    , "created_by"
                    , "create_timestamp"
                    , "create_timestamp_tz"
                    , "modified_by"
                    , "modify_timestamp"
                    , "modify_timestamp_tz"
                    , "print_stmt_ind"
                    , "sim_emr_prompt_ind"
                    , "bp_systolic"
                    , "bp_diastolic"
                    , "pulse"
                    , "prim_er_billing_status"
                    , "sec_er_billing_status"
            };

            var sqlFields = string.Empty;
            var sqlValues = string.Empty;
            // Each pass prepends ", ", so the first two characters are dropped afterwards.
            // Example: fields a and b build ", a , b ", which becomes "a , b ".
            for (var i = 0; i < fields.Count(); i++)
            {
                sqlFields += string.Format(", {0} ", fields[i]);
                sqlValues += string.Format(", {0} ", ObfuscateParameter(fields[i]));
            }
            sqlFields = sqlFields.Substring(2);
            sqlValues = sqlValues.Substring(2);

            var qry = string.Format("INSERT INTO patient_encounter ({0}) VALUES ({1})", sqlFields, sqlValues);

            #endregion

            smartParamList.Clear();
            smartParamList.Add(CreateSmartParam("site_id", encounter.SiteId , DbDataTypes.String));
            smartParamList.Add(CreateSmartParam("enterprise_id", encounter.EnterpriseId, DbDataTypes.String));
            smartParamList.Add(CreateSmartParam("practice_id", encounter.PracticeId, DbDataTypes.String));
            smartParamList.Add(CreateSmartParam("person_id", encounter.PersonId, DbDataTypes.Sysguid));
            smartParamList.Add(CreateSmartParam("enc_id", encounter.EncounterId, DbDataTypes.Sysguid));
            smartParamList.Add(CreateSmartParam("enc_status", encounter.EncounterStatus, DbDataTypes.String));
            smartParamList.Add(CreateSmartParam("enc_timestamp", encounter.EncounterTimestamp, DbDataTypes.DateTime));
            smartParamList.Add(CreateSmartParam("enc_timestamp_tz", encounter.EncounterTimestampTimeZone, DbDataTypes.Int32));
            smartParamList.Add(CreateSmartParam("enc_nbr", encounter.EncounterNumber, DbDataTypes.Int32));
            // Booleans are stored as the characters 'Y' or 'N'.
            smartParamList.Add(CreateSmartParam("clinical_ind", encounter.ClinicalIndicator ? "Y" : "N", DbDataTypes.Char));
            smartParamList.Add(CreateSmartParam("billable_ind", encounter.BillableIndicator ? "Y" : "N", DbDataTypes.Char));
            smartParamList.Add(CreateSmartParam("optical_ind", encounter.OpticalIndicator ? "Y" : "N", DbDataTypes.Char));
            smartParamList.Add(CreateSmartParam("case_id", encounter.CaseId, DbDataTypes.Sysguid));
            smartParamList.Add(CreateSmartParam("rendering_provider_id", encounter.RenderingProviderId, DbDataTypes.Sysguid));
            smartParamList.Add(CreateSmartParam("location_id", encounter.LocationId, DbDataTypes.Sysguid));
            smartParamList.Add(CreateSmartParam("lock_ind", encounter.LockedIndicator ? "Y" : "N", DbDataTypes.Char));
            smartParamList.Add(CreateSmartParam("parent_enc_id", encounter.ParentEncounterId, DbDataTypes.Sysguid));
            smartParamList.Add(CreateSmartParam("billable_timestamp", encounter.BillableTimestamp, DbDataTypes.DateTime));
            smartParamList.Add(CreateSmartParam("billable_timestamp_tz", encounter.BillableTimestampTimeZone, DbDataTypes.Int32));
            smartParamList.Add(CreateSmartParam("remarks", encounter.Remarks, DbDataTypes.String));
            smartParamList.Add(CreateSmartParam("guar_id", encounter.GuarId, DbDataTypes.Sysguid));
            smartParamList.Add(CreateSmartParam("guar_type", encounter.GuarType, DbDataTypes.String));
            smartParamList.Add(CreateSmartParam("print_stmt_ind", encounter.PrintStatementIndicator ? "Y" : "N", DbDataTypes.Char));
            smartParamList.Add(CreateSmartParam("bp_systolic", encounter.BpSystolic, DbDataTypes.Int32));
            smartParamList.Add(CreateSmartParam("bp_diastolic", encounter.BpDiastolic, DbDataTypes.Int32));
            smartParamList.Add(CreateSmartParam("pulse", encounter.Pulse, DbDataTypes.Int32));
            smartParamList.Add(CreateSmartParam("sim_emr_prompt_ind", encounter.SimEmrPromptIndicator ? "Y" : "N", DbDataTypes.Char));
            smartParamList.Add(CreateSmartParam("prim_er_billing_status", encounter.PrimErBillingStatus, DbDataTypes.Char));
            smartParamList.Add(CreateSmartParam("sec_er_billing_status", encounter.SecErBillingStatus, DbDataTypes.Char));
            smartParamList.Add(CreateSmartParam("source_product_id", encounter.SourceProductId, DbDataTypes.String));
            smartParamList.Add(CreateSmartParam("group_enc_id", encounter.GroupEncounterId, DbDataTypes.Sysguid));
            smartParamList.Add(CreateSmartParam("casemgt_case_id", encounter.CaseManagementId, DbDataTypes.Sysguid));
            smartParamList.Add(CreateSmartParam("lock_timestamp", encounter.LockTimestamp, DbDataTypes.DateTime));
            // The lock, create and modify zone columns all take EncounterTimestampTimeZone; only
            // billable_timestamp_tz has its own value.
            smartParamList.Add(CreateSmartParam("lock_timestamp_tz", encounter.EncounterTimestampTimeZone, DbDataTypes.Int32));
            // created_by and modified_by are typed Int32, unlike the Sysguid and String columns
            // above.
            smartParamList.Add(CreateSmartParam("created_by", encounter.CreatedBy, DbDataTypes.Int32));
            smartParamList.Add(CreateSmartParam("create_timestamp", encounter.CreateTimestamp, DbDataTypes.DateTime));
            smartParamList.Add(CreateSmartParam("create_timestamp_tz", encounter.EncounterTimestampTimeZone, DbDataTypes.Int32));
            smartParamList.Add(CreateSmartParam("modified_by", encounter.ModifiedBy, DbDataTypes.Int32));
            smartParamList.Add(CreateSmartParam("modify_timestamp", encounter.ModifyTimestamp, DbDataTypes.DateTime));
            smartParamList.Add(CreateSmartParam("modify_timestamp_tz", encounter.EncounterTimestampTimeZone, DbDataTypes.Int32));


            var ints = dbClient.ExecuteNonQuery(qry, smartParamList.ToArray());

            if (ints < 1)
            {
                throw new ApplicationException("Insert Into patient_encounter returned " + ints);
            }

            Logger.Trace(procName + "return");

            return encounter;
        }

        /// <summary>
        /// Writes one encounter_audit row for each patient_encounter row with that enc_id. Each row
        /// copies enterprise, practice, person and the create and modify times, and adds a NEWID()
        /// key, the session user, GETDATE() and the audit kind. The kind is the enum member's name
        /// from ToString("g"), concatenated into the SQL as a literal. If the encounter row does
        /// not exist, nothing is inserted and no error is raised.
        /// </summary>
        private void EncounterAudit(DatabaseClient dbClient, enumEncounterAudit encAudit, Guid EncounterId)
        {
            #region Setup this operation
            MethodBase currMethod = MethodInfo.GetCurrentMethod();
            var procName = "Thread " + Thread.CurrentThread.ManagedThreadId + " " +
                           currMethod.DeclaringType.Namespace +
                           "." + currMethod.Name + " ";
            Logger.Trace(procName + "start");

            var smartParamList = new List<SmartParam>();

            #endregion

            #region DB: encounter_audit

            var sSQL = "INSERT INTO encounter_audit (enterprise_id, practice_id, uniq_id, person_id, enc_id, " +
                "enc_create_time, enc_modify_time, user_id, audit_type, audit_timestamp, " +
                "enc_create_time_tz, enc_modify_time_tz, audit_timestamp_tz) " +
                "SELECT enterprise_id, practice_id, NEWID(), person_id, enc_id, create_timestamp, " +
                "modify_timestamp, @pi_user_id, '" + encAudit.ToString("g") + "', GETDATE(), " +
                "create_timestamp_tz, modify_timestamp_tz, @pi_audit_timestamp_tz " +
                "FROM patient_encounter " +
                "WHERE enc_id = @pi_enc_id ";

            // Used only for the zone reference id of the audit timestamp.
            var encDateTime = new ServerDateTime(dbClient.TimeZoneDbHelper, dbClient.TimeZoneDbHelper.ServerNow, Session.TimeZone);

            smartParamList.Clear();
            smartParamList.Add(new SmartParam("@pi_enc_id", EncounterId, ParameterDirection.Input));
            smartParamList.Add(new SmartParam("@pi_audit_timestamp_tz", encDateTime.ReferenceId, ParameterDirection.Input));
            smartParamList.Add(new SmartParam("@pi_user_id", Session.UserId, ParameterDirection.Input));

            dbClient.ExecuteNonQuery(sSQL, smartParamList.ToArray());
            #endregion

            Logger.Trace(procName + "return");
        }

        #region Parameter Helpers
        /// <summary>
        /// Wraps a column name as param_&lt;name&gt;_param; CreateSmartParam builds the same form
        /// inline, so the two must change together. Example: enc_id gives param_enc_id_param.
        /// </summary>
        private string ObfuscateParameter(string param)
        {
            return string.Format("param_{0}_param", param);
        }

        /// <summary>
        /// Builds an input parameter under the wrapped name and maps empty values to DBNull: null,
        /// an empty string, Guid.Empty and DateTime.MinValue all become DBNull. A non-empty string
        /// with type Sysguid is parsed to a Guid, which throws FormatException if it is not one.
        /// Other values, such as ints and chars, pass through unchanged, so zero stays zero.
        /// </summary>
        private SmartParam CreateSmartParam(string name, object value, DbDataTypes type)
        {
            if (value == default(System.Object))
                value = System.DBNull.Value;

            // After the null case the value is DBNull, whose type matches none of the branches, so
            // it passes through unchanged.
            var valType = value.GetType();
            if (valType == typeof(string))
            {
                var valString = (string)value;
                if (string.IsNullOrEmpty(valString))
                    value = System.DBNull.Value;
                else if (type == DbDataTypes.Sysguid)
                    value = new Guid(valString);

            }
            else if (valType == typeof(Guid))
            {
                var valGuid = (Guid)value;
                if (valGuid == Guid.Empty)
                    value = System.DBNull.Value;
            }
            else if (valType == typeof(DateTime))
            {
                var valDateTime = (DateTime)value;
                if (valDateTime == DateTime.MinValue)
                    value = System.DBNull.Value;
            }

            var paramName = string.Format("param_{0}_param", name);
            var smartParam = new SmartParam(paramName, value, type, ParameterDirection.Input);
            return smartParam;
        }
        #endregion

        /// <summary>
        /// Updates the clinical, billing and referral fields of one encounter, matched by practice
        /// and id and taken from the encounter object. Only a return of -1 from ExecuteNonQuery
        /// counts as an error, so zero rows updated, as when nothing matches, is reported as
        /// success. Being static, it uses nothing from Session or the instance fields.
        /// </summary>
        private static ClinicalChartResult UpdatePatientEncouter(DatabaseClient dbClient, PatientEncounter encounter)
        {
            var result = new ClinicalChartResult() { Errors = new List<string>(), Succeeded = false };

            List<SmartParam> smartParamList = new List<SmartParam>
            {
                new SmartParam("#pi_enc_id#", encounter.EncounterId, ParameterDirection.Input),
                new SmartParam("#pi_practice_id#", encounter.PracticeId, ParameterDirection.Input)
            };

            string query = "UPDATE patient_encounter ";
            query += "SET ";
            query += "clinical_ind = #pi_clinical_ind# ";
            query += ", billable_ind = #pi_billable_ind# ";
            query += ", optical_ind  = #pi_optical_ind# ";
            query += ", billable_timestamp = #pi_billable_timestamp# ";
            query += ", billable_timestamp_tz = #pi_billable_timestamp_tz# ";
            query += ", onset_date = #pi_onset_date# ";
            query += ", onset_time = #pi_onset_time# ";
            query += ", admit_date = #pi_admit_date# ";
            query += ", discharge_date = #pi_discharge_date# ";
            query += ", refer_provider_name = #pi_refer_provider_name# ";
            query += ", refer_provider_id = #pi_refer_provider_id# ";

            smartParamList.Add(new SmartParam("#pi_clinical_ind#", encounter.ClinicalIndicator ? "Y" : "N"));
            smartParamList.Add(new SmartParam("#pi_billable_ind#", encounter.BillableIndicator ? "Y" : "N"));
            smartParamList.Add(new SmartParam("#pi_optical_ind#", encounter.OpticalIndicator ? "Y" : "N"));
            smartParamList.Add(new SmartParam("#pi_billable_timestamp#", encounter.BillableTimestamp));
            smartParamList.Add(new SmartParam("#pi_billable_timestamp_tz#", encounter.BillableTimestampTimeZone));
            // The date, time and referral fields are passed typed as string.
            smartParamList.Add(new SmartParam("#pi_onset_date#", encounter.OnsetDate, typeof(string), ParameterDirection.Input));
            smartParamList.Add(new SmartParam("#pi_onset_time#", encounter.OnsetTime, typeof(string), ParameterDirection.Input));
            smartParamList.Add(new SmartParam("#pi_admit_date#", encounter.AdmitDate, typeof(string), ParameterDirection.Input));
            smartParamList.Add(new SmartParam("#pi_discharge_date#", encounter.DischargeDate, typeof(string), ParameterDirection.Input));
            smartParamList.Add(new SmartParam("#pi_refer_provider_name#", encounter.ReferProviderName, typeof(string), ParameterDirection.Input));
            // An empty referring provider id is sent as null; any other id is sent as its string
            // form.
            smartParamList.Add(new SmartParam("#pi_refer_provider_id#", (encounter.ReferProviderId == Guid.Empty ? null : encounter.ReferProviderId.ToString()), typeof(string), ParameterDirection.Input));

            query += "WHERE practice_id = #pi_practice_id# AND enc_id = #pi_enc_id# ";

            var errors = new List<string>();

            if (-1 == dbClient.ExecuteNonQuery(query, smartParamList.ToArray()))
            {
                errors.Add(string.Format(Resources.ErrorUpdateEncounter, encounter.EncounterId.ToString()));
            }

            result.Errors = errors;
            result.Succeeded = (errors.Count == 0);

            return result;
        }
        #endregion
    }
}

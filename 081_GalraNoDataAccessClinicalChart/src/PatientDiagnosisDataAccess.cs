/*
 * Reads and writes rows of the patient_diagnosis table for one patient chart. Every public
 * operation except GetExpiryDates takes a smartTransactionId. Guid.Empty makes the operation open
 * and dispose its own DatabaseClient on the main database. Any other value makes it run on the
 * client that SmartTransactionManager returns for that id. Get and GetByUniqueId both read through
 * GetDiagnosis, which adds status, severity and code master descriptions to the rows chosen by the
 * caller's WHERE fragment. GetExpiryDates reads effective and expiry dates straight from the code
 * master, and Add and Update stamp the session user, server time, time zone reference and the
 * practice's default code library onto the row.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.ServiceModel;
using System.Linq;
using GalraNo.Contract.ClinicalChart;
using GalraNo.Core;
using GalraNo.Core.Logging;
using GalraNo.Data;
using static GalraNo.Data.DBCommand;
using GalraNo.iFX.Cache;
using GalraNo.iFX.Contract;
using GalraNo.iFX.Core;
using GalraNo.iFX.Data;
using GalraNo.iFX.Data.Entity;
using RenvoVo;

using StructureMap;
using GalraNo.Contract.Mobile;

using GalraNo.Contract.Mobile.ClinicalChart;
using RenvoVo.Server;

#endregion

namespace GalraNo.DataAccess.ClinicalChart
{
    /// <summary>
    /// In-process data access object for patient diagnoses, serving the chart reads and the add,
    /// update and delete operations below.
    /// </summary>
    [IxlaTra]
    [InProcServiceBehavior]
    public class PatientDiagnosisDataAccess : InProcServiceBase, IPatientDiagnosisDataAccess
    {
        #region 'Constructor Region'

        /// <summary>
        /// These fields set the enterprise and practice scope used by Get. They start empty, the
        /// two-argument constructor sets them, and Get overwrites them with the session's ids
        /// whenever Session is present.
        /// </summary>
        private string m_enterpriseId = string.Empty;

        private string m_practiceId = string.Empty;

        [DefaultConstructor]
        public PatientDiagnosisDataAccess()
        {
        }

        public PatientDiagnosisDataAccess(string enterpriseId, string practiceId)
        {
            m_enterpriseId = enterpriseId;
            m_practiceId = practiceId;
        }

        #endregion

        #region 'Public Method Region'

        /// <summary>
        /// Loads the diagnosis records for a given patient
        /// </summary>
        /// <param name="personId">The id for the patient</param>
        /// <param name="enterpriseChart">If true, the diagnosis for the patient in the practice enterprise will be returned,
        ///          if false, only the objs for the patient in the current practice will be returned</param>
        /// <returns>A list of objs</returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public Dictionary<Guid, PatientDiagnosis> Get(Guid personId, bool enterpriseChart, Guid smartTransactionId)
        {
            // Session ids take precedence over the constructor values. Without a session, the
            // constructor values are used, which are empty strings after the default constructor.
            if (Session != null)
            {
                m_enterpriseId = Session.EnterpriseId;
                m_practiceId = Session.PracticeId;
            }

            // build query params and sql depending on chart type
            List<SmartParam> dbparams = new List<SmartParam>();
            // The fragment uses the pd alias because GetDiagnosis appends it after its own join
            // condition. With enterpriseChart false it grows to "pd.enterprise_id = @enterpriseId
            // AND pd.practice_id = @practiceId AND pd.person_id = @personId ". With true the
            // practice test is left out, so rows from every practice in the enterprise come back.
            string where = "pd.enterprise_id = @enterpriseId";
            dbparams.Add(new SmartParam("@enterpriseId", m_enterpriseId, ParameterDirection.Input));
            if (!enterpriseChart)
            {
                where += " AND pd.practice_id = @practiceId";
                dbparams.Add(new SmartParam("@practiceId", m_practiceId, ParameterDirection.Input));
            }
            where += " AND pd.person_id = @personId ";
            dbparams.Add(new SmartParam("@personId", personId, ParameterDirection.Input));

            // return results
            IEnumerable<PatientDiagnosis> patientDiagnosis;

            // Guid.Empty means there is no smart transaction, so a client is opened for this call
            // and disposed when the using block ends. Otherwise the client registered for the
            // transaction id is used, and it is not disposed here.
            if (smartTransactionId == Guid.Empty)
            {
                using (DatabaseClient dbclient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                {
                    patientDiagnosis = GetDiagnosis(dbclient, where, dbparams);
                }
            }
            else
            {
                patientDiagnosis = GetDiagnosis(SmartTransactionManager.GetDatabaseClient(smartTransactionId), where,
                                                dbparams);
            }
            // The dictionary is keyed by uniq_id. ToDictionary throws ArgumentException if two
            // rows share a UniqueId, and no matching rows gives an empty dictionary.
            return patientDiagnosis.ToDictionary(diagnosis => diagnosis.UniqueId);
        }

        [OperationBehavior(TransactionScopeRequired = false)]
        public PatientDiagnosis GetByUniqueId(Guid patientDiagnosisIds, Guid smartTransactionId)
        {
            List<SmartParam> dbparams = new List<SmartParam>
                                            {
                                                new SmartParam("@pdId",patientDiagnosisIds)
                                            };

            // No enterprise or practice condition is added, so the row is found by its id alone
            // whatever the session's scope.
            const string where = " pd.uniq_id = @pdId";

            if (smartTransactionId == Guid.Empty)
            {
                using (DatabaseClient dbclient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                {
                    // SingleOrDefault returns null when no row matches, which includes a diagnosis
                    // whose code has no master row because GetDiagnosis inner-joins the code
                    // master. It throws if more than one row matches.
                    return GetDiagnosis(dbclient, where, dbparams).SingleOrDefault();
                }
            }
            return GetDiagnosis(SmartTransactionManager.GetDatabaseClient(smartTransactionId), where, dbparams).SingleOrDefault();
        }

        /// <summary>
        /// Retreive list of diagnosis from database
        /// </summary>
        /// <param name="dbClient"></param>
        /// <param name="whereClause"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private IEnumerable<PatientDiagnosis> GetDiagnosis(DatabaseClient dbClient, string whereClause, List<SmartParam> parameters)
        {
            // The NOLOCK table hint is added only for MSSQL clients. Other database types get an
            // empty string, so the query carries no hint.
            string nolock = "";
            if (dbClient.DBType == DatabaseType.MSSQL)
            {
                nolock = " WITH (NOLOCK) ";
            }

            // NOTE: this query references all columns to ensure a data structure change does not involve a single column being added in the middle of the
            // table, resulting in an imcompatible order of column datatypes in the DataTable

            // build sql: return all diagnosis records in priority and creation order
            string sql = "SELECT pd.enterprise_id, pd.practice_id, pd.person_id, pd.uniq_id, pd.enc_id, pd.provider_id, pd.location_id, \r\n" +
                         "                           pd.status_id, dsm.description AS status_description, pd.severity_id, sm.description AS severity_description,  \r\n" +
                         "                           pd.diagnosis_code_id, pd.icd9cm_code_id, icd9cm.description icd9cm_description, pd.description, icd9cm.risk_adjust_code_ind, \r\n" +
                         "                           pd.date_onset_sympt, pd.date_diagnosed, pd.date_resolved, pd.note, pd.dx_priority, pd.encounter_dx_priority, pd.source_product_id, \r\n" +
                         "                           pd.created_by, pd.modified_by, pd.create_timestamp, pd.modify_timestamp, pd.create_timestamp_tz, pd.modify_timestamp_tz, pd.row_timestamp, chronic_ind,icd9cm.eff_date,icd9cm.exp_date \r\n" +
                         "                            FROM patient_diagnosis pd " + nolock +
                         "LEFT OUTER JOIN diagnosis_status_mstr dsm " + nolock + " ON pd.status_id = dsm.status_id " +
                         "LEFT OUTER JOIN diagnosis_severity_mstr sm " + nolock + " ON pd.severity_id = sm.severity_id " +
                         ", icd9cm_code_mstr icd9cm " + nolock +
                         " WHERE pd.icd9cm_code_id = icd9cm.icd9cm_code_id AND " + whereClause +
                         " ORDER BY pd.dx_priority, pd.create_timestamp ";

            // The code master is inner-joined through the WHERE condition, so a diagnosis whose
            // icd9cm_code_id has no master row is left out. The status and severity joins are
            // outer, so their descriptions come back null when no master row exists. The caller's
            // fragment follows "AND", so it must be a complete condition over the pd alias. Rows
            // are sorted by dx_priority and then by create_timestamp.
            using (SmartDataTable dt = new SmartDataTable(sql, dbClient, parameters.ToArray()))
            {
                // The result is the sequence of PatientDiagnosis objects that EntityHelper builds
                // from the table's rows.
                return new EntityHelper<PatientDiagnosis>(dt);
            }
        }

        /// <summary>
        /// Looks up effective date, expiry date and description for a comma-separated list of code
        /// ids. It always opens its own client and takes no transaction id.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<PatientDiagnosis> GetExpiryDates(string diagIds)
        {
            // Split keeps spaces and empty entries. "A,B" gives two ids, "A, B" passes " B" with
            // its leading space, and an empty string gives one empty id. A null string throws
            // NullReferenceException.
            string[] ids = diagIds.Split(',');
            List<SmartParam> dbparams = new List<SmartParam>();
            string[] paramNames = new string[ids.Length];
            for (int index = 0; index < ids.Length; index++)
            {
                // Each id gets its own numbered parameter, so the IN list stays parameterised. For
                // two ids the clause becomes "in (@diagId0,@diagId1)".
                paramNames[index] = "@diagId" + index.ToString(CultureInfo.InvariantCulture);
                dbparams.Add(new SmartParam(paramNames[index], ids[index], ParameterDirection.Input));
            }
            // Only these four columns are selected.
            var sql = "select  icd9cm_code_id,eff_date,exp_date,description from icd9cm_code_mstr where icd9cm_code_id in (" + string.Join(",", paramNames) + ")";
            using (DatabaseClient dbclient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                using (SmartDataTable dt = new SmartDataTable(sql, dbclient, dbparams.ToArray()))
                {
                    return new EntityHelper<PatientDiagnosis>(dt);
                }

            }

        }

        /// <summary>
        /// Save the diagnosis record to the database
        /// </summary>
        /// <param name="diagnosis">The diagnosis record to persist</param>
        [OperationBehavior(TransactionScopeRequired = false)]
        public void Update(PatientDiagnosis diagnosis, Guid smartTransactionId)
        {
            // The transaction choice is the same as in Get: its own disposable client for
            // Guid.Empty, otherwise the transaction's client.
            if (smartTransactionId == Guid.Empty)
            {
                using (DatabaseClient dbclient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                {
                    Update(dbclient, diagnosis);
                }
            }
            else
            {
                Update(SmartTransactionManager.GetDatabaseClient(smartTransactionId), diagnosis);
            }
        }


        /// <summary>
        /// Overwrites the editable fields of the row matched by uniq_id. Description, code ids,
        /// encounter, encounter priority, the person, practice and enterprise ids, and the creation
        /// fields are not in the SET list, so they keep their stored values.
        /// </summary>
        private void Update(DatabaseClient dbClient, PatientDiagnosis diagnosis)
        {
            // Server time comes from the client's time zone helper and is paired with the
            // session's time zone. ServerTime fills modify_timestamp and ReferenceId fills
            // modify_timestamp_tz. Session is read directly here and below, so this path needs a
            // session.
            ServerDateTime serverTime = new ServerDateTime(dbClient.TimeZoneDbHelper, dbClient.TimeZoneDbHelper.ServerNow, Session.TimeZone);

            List<SmartParam> dbparams = new List<SmartParam>();

            // The default diagnosis code library of the session's practice is read from the
            // preference cache. It is written to diagnosis_code_lib_id on every update, replacing
            // whatever library the row held.
            Guid preference = PreferenceCache.Groups.Practice.Where(p => p.PracticeId == Session.PracticeId).SingleOrDefault().Preference<Guid>(PracticePreferenceKey.DefaultDiagnosisCodeLibraryId);
            string sql = "UPDATE patient_diagnosis SET ";
            sql += "diagnosis_code_lib_id=@codeLibId, ";
            sql += "date_onset_sympt=@dateOnsetSympt, date_diagnosed=@dateDiagnosed, note=@note, status_id=@statusId, severity_id=@severityId, ";
            sql += "location_id=@locationId, provider_id=@providerId, ";
            sql += "dx_priority=@dxPriority, date_resolved=@dateResolved, ";
            sql += "modified_by=@modifiedBy, modify_timestamp=@modifyTimestamp, modify_timestamp_tz=@modifyTimeZone, chronic_ind=@chronicInd ";
            sql += "WHERE uniq_id = @uniqId";

            dbparams.Add(new SmartParam("@codeLibId", preference, ParameterDirection.Input));
            // DateTime.MinValue stands for "no date" and is sent as an empty string. Any other
            // date is sent as an eight-character yyyyMMdd string, so the time part is dropped and
            // the parameter value is a string rather than a DateTime.
            dbparams.Add(new SmartParam("@dateOnsetSympt", (diagnosis.DateOnsetSympt == DateTime.MinValue ? "" : diagnosis.DateOnsetSympt.ToString("yyyyMMdd")), ParameterDirection.Input));
            dbparams.Add(new SmartParam("@dateDiagnosed", (diagnosis.DateDiagnosed == DateTime.MinValue ? "" : diagnosis.DateDiagnosed.ToString("yyyyMMdd")), ParameterDirection.Input));
            // A null note is stored as an empty string.
            dbparams.Add(new SmartParam("@note", (diagnosis.Note ?? ""), ParameterDirection.Input));
            dbparams.Add(new SmartParam("@statusId", diagnosis.StatusId, ParameterDirection.Input));
            dbparams.Add(new SmartParam("@severityId", diagnosis.SeverityId, ParameterDirection.Input));
            dbparams.Add(new SmartParam("@chronicInd", diagnosis.ChronicInd, ParameterDirection.Input));
            dbparams.Add(new SmartParam("@locationId", diagnosis.LocationId, ParameterDirection.Input));
            dbparams.Add(new SmartParam("@providerId", diagnosis.ProviderId, ParameterDirection.Input));
            dbparams.Add(new SmartParam("@dxPriority", diagnosis.DxPriority, ParameterDirection.Input));
            dbparams.Add(new SmartParam("@dateResolved", (diagnosis.DateResolved == DateTime.MinValue ? "" : diagnosis.DateResolved.ToString("yyyyMMdd")), ParameterDirection.Input));
            // The modifier is always the session user, not the ModifiedBy value on the incoming
            // object.
            dbparams.Add(new SmartParam("@modifiedBy", Session.UserId, ParameterDirection.Input));
            dbparams.Add(new SmartParam("@modifyTimestamp", serverTime.ServerTime, ParameterDirection.Input));
            dbparams.Add(new SmartParam("@modifyTimeZone", serverTime.ReferenceId, ParameterDirection.Input));
            dbparams.Add(new SmartParam("@uniqId", diagnosis.UniqueId, ParameterDirection.Input));

            // The statement runs once. If no row has this uniq_id, nothing is changed.
            dbClient.ExecuteNonQuery(sql, dbparams.ToArray());
        }
        

        /// <summary>
        /// Save a new diagnosis record
        /// </summary>
        /// <param name="diagnosis">The new diagnosis record to save</param>
        [OperationBehavior(TransactionScopeRequired = false)]
        public void Add(PatientDiagnosis diagnosis, Guid smartTransactionId)
        {
            // The transaction choice is the same as in Update.
            if (smartTransactionId == Guid.Empty)
            {
                using (DatabaseClient dbclient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                {
                    Add(dbclient, diagnosis);
                }
            }
            else
            {
                Add(SmartTransactionManager.GetDatabaseClient(smartTransactionId), diagnosis);
            }
        }

        /// <summary>
        /// Fills the ownership and audit properties on the diagnosis first, then builds every
        /// parameter from the object's properties. The values written are therefore the ones set
        /// here.
        /// </summary>
        private void Add(DatabaseClient dbClient, PatientDiagnosis diagnosis)
        {
            // Create and modify stamps come from this single server time reading, paired with the
            // session's time zone.
            ServerDateTime serverTime = new ServerDateTime(dbClient.TimeZoneDbHelper, dbClient.TimeZoneDbHelper.ServerNow, Session.TimeZone);

            List<SmartParam> dbparams = new List<SmartParam>();

            Guid preference = PreferenceCache.Groups.Practice.Where(p => p.PracticeId == Session.PracticeId).SingleOrDefault().Preference<Guid>(PracticePreferenceKey.DefaultDiagnosisCodeLibraryId);

            diagnosis.PersonId = diagnosis.PersonId;
            // Practice and enterprise always come from the session, never from the incoming
            // object, so the row is inserted under the current session's practice.
            diagnosis.PracticeId = Session.PracticeId;
            diagnosis.EnterpriseId = Session.EnterpriseId;
            diagnosis.LocationId = diagnosis.LocationId;
            diagnosis.ProviderId = diagnosis.ProviderId;

            diagnosis.CreatedBy = Session.UserId;
            diagnosis.CreateTimestamp = serverTime.ServerTime;
            diagnosis.CreateTimestampTz = serverTime.ReferenceId;
            // Creation and modification start equal: the same timestamp, the same user and the
            // same time zone reference.
            diagnosis.ModifyTimestamp = diagnosis.CreateTimestamp;
            diagnosis.ModifiedBy = Session.UserId;
            diagnosis.ModifyTimestampTz = serverTime.ReferenceId;

            string sql = "INSERT INTO patient_diagnosis (";
            sql += "uniq_id, enterprise_id, practice_id, person_id, enc_id, diagnosis_code_id, icd9cm_code_id, diagnosis_code_lib_id, ";
            sql += "description, date_onset_sympt, date_diagnosed, date_resolved, location_id, provider_id, ";
            sql += "note, status_id, severity_id, dx_priority, created_by, create_timestamp, modified_by, ";
            sql += "modify_timestamp, source_product_id, create_timestamp_tz, modify_timestamp_tz, encounter_dx_priority, chronic_ind) ";
            sql += "VALUES (@uniqId, @enterpriseId, @practiceId, @personId, @encounterId, @diagnosisCodeId, @icd9cmCodeId, @codeLibId, ";
            sql += "@userDescription, @dateOnsetSympt, @dateDiagnosed, @dateResolved, @locationId, @providerId, ";
            sql += "@note, @statusId, @severityId, @dxPriority, @createdBy, @createTimestamp, @modifiedBy, ";
            sql += "@modifyTimestamp, @sourceProductId, @createTimeZone, @modifyTimeZone, @encounterDxPriority, @chronicInd)";

            // UniqueId is inserted exactly as supplied, because this method does not generate it.
            // A value already in the table goes to the database unchanged.
            dbparams.Add(new SmartParam("@uniqId", diagnosis.UniqueId, ParameterDirection.Input));
            dbparams.Add(new SmartParam("@enterpriseId", diagnosis.EnterpriseId, ParameterDirection.Input));
            dbparams.Add(new SmartParam("@practiceId", diagnosis.PracticeId, ParameterDirection.Input));
            dbparams.Add(new SmartParam("@personId", diagnosis.PersonId, ParameterDirection.Input));
            dbparams.Add(new SmartParam("@encounterId", diagnosis.EncounterId, ParameterDirection.Input));
            dbparams.Add(new SmartParam("@diagnosisCodeId", diagnosis.DiagnosisCodeId, ParameterDirection.Input));
            dbparams.Add(new SmartParam("@icd9cmCodeId", diagnosis.IcdCodeId, ParameterDirection.Input));
            // The code library is the same practice preference that Update writes.
            dbparams.Add(new SmartParam("@codeLibId", preference, ParameterDirection.Input));
            dbparams.Add(new SmartParam("@chronicInd", diagnosis.ChronicInd, ParameterDirection.Input));
            // The description, note and source product text are bound with an explicit VarChar
            // type. Unlike Update, a null note is passed on as it is instead of being replaced by
            // an empty string.
            dbparams.Add(new SmartParam("@userDescription", diagnosis.UserDescription, DbDataTypes.VarChar, ParameterDirection.Input));
            // The three dates follow the same rule as in Update: MinValue becomes an empty string,
            // anything else becomes yyyyMMdd.
            dbparams.Add(new SmartParam("@dateOnsetSympt", (diagnosis.DateOnsetSympt == DateTime.MinValue ? "" : diagnosis.DateOnsetSympt.ToString("yyyyMMdd")), ParameterDirection.Input));
            dbparams.Add(new SmartParam("@dateDiagnosed", (diagnosis.DateDiagnosed == DateTime.MinValue ? "" : diagnosis.DateDiagnosed.ToString("yyyyMMdd")), ParameterDirection.Input));
            dbparams.Add(new SmartParam("@dateResolved", (diagnosis.DateResolved == DateTime.MinValue ? "" : diagnosis.DateResolved.ToString("yyyyMMdd")), ParameterDirection.Input));
            dbparams.Add(new SmartParam("@locationId", diagnosis.LocationId, ParameterDirection.Input));
            dbparams.Add(new SmartParam("@providerId", diagnosis.ProviderId, ParameterDirection.Input));
            dbparams.Add(new SmartParam("@note", diagnosis.Note, DbDataTypes.VarChar, ParameterDirection.Input));
            dbparams.Add(new SmartParam("@statusId", diagnosis.StatusId, ParameterDirection.Input));
            dbparams.Add(new SmartParam("@severityId", diagnosis.SeverityId, ParameterDirection.Input));
            // Both priority values are bound as Integer.
            dbparams.Add(new SmartParam("@dxPriority", diagnosis.DxPriority, DbDataTypes.Integer, ParameterDirection.Input));
            dbparams.Add(new SmartParam("@createdBy", diagnosis.CreatedBy, ParameterDirection.Input));
            dbparams.Add(new SmartParam("@createTimestamp", diagnosis.CreateTimestamp, ParameterDirection.Input));
            dbparams.Add(new SmartParam("@modifiedBy", diagnosis.ModifiedBy, ParameterDirection.Input));
            dbparams.Add(new SmartParam("@modifyTimestamp", diagnosis.ModifyTimestamp, ParameterDirection.Input));
            dbparams.Add(new SmartParam("@sourceProductId", diagnosis.SourceProductId, DbDataTypes.VarChar, ParameterDirection.Input));
            dbparams.Add(new SmartParam("@createTimeZone", diagnosis.CreateTimestampTz, ParameterDirection.Input));
            dbparams.Add(new SmartParam("@modifyTimeZone", diagnosis.ModifyTimestampTz, ParameterDirection.Input));
            dbparams.Add(new SmartParam("@encounterDxPriority", diagnosis.EncounterDxPriority, DbDataTypes.Integer, ParameterDirection.Input));
            dbClient.ExecuteNonQuery(sql, dbparams.ToArray());
        }

        /// <summary>
        /// Delete the diagnosis record
        /// </summary>
        /// <param name="personId">The person the diagnosis belongs to</param>
        /// <param name="patientDiagnosisId">The internal id for the diagnosis</param>
        [OperationBehavior(TransactionScopeRequired = false)]
        public void Delete(Guid personId, Guid patientDiagnosisId, Guid smartTransactionId)
        {
            // The row is matched on uniq_id alone, with no person, practice or enterprise
            // condition. An id that does not exist deletes nothing.
            List<SmartParam> dbparams = new List<SmartParam>();
            dbparams.Add(new SmartParam("@uniqId", patientDiagnosisId, ParameterDirection.Input));

            // The transaction choice is the same as in the other operations, with its own client
            // only for Guid.Empty.
            if (smartTransactionId == Guid.Empty)
            {
                using (DatabaseClient dbclient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                {
                    dbclient.ExecuteNonQuery("DELETE FROM patient_diagnosis WHERE uniq_id = @uniqId", dbparams.ToArray());
                }
            }
            else
            {
                SmartTransactionManager.GetDatabaseClient(smartTransactionId).ExecuteNonQuery("DELETE FROM patient_diagnosis WHERE uniq_id = @uniqId",
                                                 dbparams.ToArray());
            }
        }


        #endregion
    }
}

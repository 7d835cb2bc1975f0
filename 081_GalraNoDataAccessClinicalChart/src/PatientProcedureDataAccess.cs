/*
 * Reads and writes patient procedure rows stored in patient_procedure, joined to patient_encounter
 * on reads, as a service that takes an optional smart transaction id. Get and GetByUniqueId build
 * a WHERE clause and parameter list, then pass them to GetProcedure, which adds the select list,
 * the two-table FROM and the ordering, maps each row and localizes the encounter timestamp. Add
 * and Update first call FillInWhatsMissing to default ids and user fields, stamp time-zone
 * reference ids, then call BindParams to build the parameters. Each public method runs on a fresh
 * DatabaseClient when the transaction id is Guid.Empty, and otherwise on the client that
 * SmartTransactionManager holds for that id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel;

using GalraNo.Contract.ClinicalChart;
using GalraNo.Core;
using GalraNo.Data;
using static GalraNo.Data.DBCommand;
using GalraNo.iFX.Cache;
using GalraNo.iFX.Core;
using GalraNo.iFX.Data;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.DataAccess.ClinicalChart
{
    /// <summary>
    /// Enterprise and practice scope come from two sources: Get reads the fields below, while
    /// BindParams and FillInWhatsMissing read Session directly.
    /// </summary>
    [RenvoVo.Server.InProcServiceBehavior]
    [RenvoVo.Server.IxlaTraAttribute]
    public class PatientProcedureDataAccess : RenvoVo.Server.InProcServiceBase, IPatientProcedureDataAccess
    {
        /// <summary>
        /// Enterprise filter used by Get. It starts empty, can be set by the two-argument
        /// constructor, and is overwritten from Session whenever Get runs with a session present.
        /// </summary>
        private string m_enterpriseId = string.Empty;
        /// <summary>
        /// Practice filter used by Get only when the chart is not enterprise-wide. It follows the
        /// same rules as m_enterpriseId.
        /// </summary>
        private string m_practiceId = string.Empty;

        /// <summary>
        /// StructureMap builds the service through this constructor, so both scope fields stay
        /// empty until Get copies them from Session; without a session, Get filters on empty
        /// strings.
        /// </summary>
        [StructureMap.DefaultConstructor]
        public PatientProcedureDataAccess()
        {

        }

        /// <summary>
        /// Lets a caller with no session supply the scope that Get filters on.
        /// </summary>
        public PatientProcedureDataAccess(string enterpriseId, string practiceId)
        {
            m_enterpriseId = enterpriseId;
            m_practiceId = practiceId;
        }

        /// <summary>
        /// Returns the patient's procedures that are not soft-deleted, keyed by UniqId, newest
        /// service date first in query order. ToDictionary throws if two mapped rows share a
        /// UniqId.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public Dictionary<Guid, PatientProcedure> Get(Guid personId, bool enterpriseChart, Guid smartTransactionId)
        {
            // Session values win over constructor values, so a session-bound call always filters
            // by the session's enterprise and practice.
            if (Session != null)
            {
                m_enterpriseId = Session.EnterpriseId;
                m_practiceId = Session.PracticeId;
            }


            var paramsList = new List<SmartParam>();

            // Extra filter text spliced into the WHERE clause through string.Format. Only
            // parameter names go into the SQL text; the values travel in paramsList.
            string wrapper = "AND p.enterprise_id = @enterpriseId ";
            paramsList.Add(new SmartParam("@enterpriseId", m_enterpriseId));

            // With enterpriseChart true the query spans every practice in the enterprise. For
            // example, enterpriseChart false yields parameters @enterpriseId, @practiceId and
            // @personId, and a WHERE that also checks p.practice_id.
            if (!enterpriseChart)
            {
                wrapper += "AND p.practice_id = @practiceId ";
                paramsList.Add(new SmartParam("@practiceId", m_practiceId));
            }

            // The p.enc_id = pe.enc_id term supplies the join condition for the comma-separated
            // FROM that GetProcedure builds, so it must stay in every clause passed there. The
            // delete_ind test drops rows marked 'Y' or 'y', and by SQL comparison rules it also
            // drops rows whose delete_ind is NULL.
            string patientProcWhereClause = string.Format("WHERE p.person_id = @personId {0} " +
                                                          " AND p.enc_id = pe.enc_id " +
                                                          "AND (p.delete_ind <> 'Y' AND p.delete_ind <> 'y') ",
                                                          wrapper);
            paramsList.Add(new SmartParam("@personId", personId));
            // Guid.Empty means no ambient transaction: a private connection is opened and disposed
            // around the read. Any other id reads through the transaction's client, so uncommitted
            // writes in that transaction can be seen.
            if (smartTransactionId == Guid.Empty)
            {
                using (var dbConnection = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                {
                    return GetProcedure(dbConnection, patientProcWhereClause, paramsList).ToDictionary(procedure => procedure.UniqId);
                }
            }
            return GetProcedure(SmartTransactionManager.GetDatabaseClient(smartTransactionId), patientProcWhereClause, paramsList)
                   .ToDictionary(procedure => procedure.UniqId);
        }

        /// <summary>
        /// Looks up one procedure by its uniq_id with no enterprise, practice or delete_ind filter,
        /// so rows soft-deleted by Delete are still returned.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public PatientProcedure GetByUniqueId(Guid patientProcedureId, Guid smartTransactionId)
        {
            List<SmartParam> paramsList = new List<SmartParam>();
            paramsList.Add(new SmartParam("@pId", patientProcedureId));

            string whereClause = " WHERE p.uniq_id = @pId AND p.enc_id = pe.enc_id ";

            if (smartTransactionId == Guid.Empty)
            {
                using (var dbConnection = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                {
                    // SingleOrDefault returns null when nothing matches and throws if the joined
                    // query yields more than one row.
                    return GetProcedure(dbConnection, whereClause, paramsList).SingleOrDefault();
                }
            }
            return GetProcedure(SmartTransactionManager.GetDatabaseClient(smartTransactionId), whereClause, paramsList).SingleOrDefault();
        }

        /// <summary>
        /// Inserts a new row. FillInWhatsMissing runs first so that UniqId, ServiceItemLibId and
        /// the suppress-billing flag are set before BindParams reads them.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public void Add(PatientProcedure procedure, Guid smartTransactionId)
        {
            // If UniqId is Guid.Empty a new one is generated here; the caller's object carries it
            // afterwards and can use it to look the row up.
            FillInWhatsMissing(ref procedure);
            var parameters = new List<SmartParam>();
            var query = "INSERT INTO patient_procedure " +
                        "(uniq_id, enterprise_id, practice_id, person_id, enc_id, service_item_lib_id, " +
                        " service_item_id, service_item_desc, service_date, cpt4_code_id, provider_id, location_id, " +
                        " modifier_id_1, modifier_id_2, modifier_id_3, modifier_id_4, diagnosis_code_id_1, " +
                        "diagnosis_code_id_2, diagnosis_code_id_3, diagnosis_code_id_4, " +
                        " diagnosis_code_id_5, diagnosis_code_id_6, diagnosis_code_id_7, diagnosis_code_id_8, " +
                        " diagnosis_code_lib_id_1," +
                        "diagnosis_code_lib_id_2, diagnosis_code_lib_id_3," +
                        "diagnosis_code_lib_id_4, diagnosis_code_lib_id_5," +
                        "diagnosis_code_lib_id_6, diagnosis_code_lib_id_7," +
                        "diagnosis_code_lib_id_8, place_of_service, units, amount, " +
                        "suppress_billing_ind, tooth, surface, quadrant, delete_ind, note, " +
                        " source_product_id, created_by, modified_by, create_timestamp, modify_timestamp, create_timestamp_tz, modify_timestamp_tz) ";

            // create_timestamp and modify_timestamp come from the database clock through
            // GETDATE(), while the matching _tz columns take the reference id computed below. The
            // VALUES list must stay in the same order as the column list above.
            query += "VALUES " +
                     "(@uniq_id, @enterprise_id, @practice_id, @person_id, @enc_id, @service_item_lib_id, " +
                     " @service_item_id, @service_item_desc, @service_date, @cpt4_code_id, @provider_id, @location_id, " +
                     " @modifier_id_1, @modifier_id_2, @modifier_id_3, @modifier_id_4, @diagnosis_code_id_1, " +
                     "@diagnosis_code_id_2, @diagnosis_code_id_3, @diagnosis_code_id_4, " +
                     "@diagnosis_code_id_5, @diagnosis_code_id_6, @diagnosis_code_id_7, @diagnosis_code_id_8, " +
                     "@diagnosis_code_lib_id_1, @diagnosis_code_lib_id_2, @diagnosis_code_lib_id_3, " +
                     "@diagnosis_code_lib_id_4, @diagnosis_code_lib_id_5, @diagnosis_code_lib_id_6, " +
                     "@diagnosis_code_lib_id_7, @diagnosis_code_lib_id_8, @place_of_service, @units, @amount, @suppress_billing_ind, " +
                     "@tooth, @surface, @quadrant, @delete_ind, @note, @source_product_id , @created_by, @modified_by, GETDATE(), GETDATE(), @create_timestamp_tz, @modify_timestamp_tz )";

            // This short-lived connection is used only to read the server's current time and
            // time-zone helper. It is disposed before the insert, which runs on a separate client.
            using (var dbConnection = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                // ReferenceId identifies the session's time zone at server time; the same value
                // goes into both the create and modify _tz columns.
                ServerDateTime svrTimestamp = new ServerDateTime(dbConnection.TimeZoneDbHelper, dbConnection.TimeZoneDbHelper.ServerNow, Session.TimeZone);
                procedure.CreateTimestampTz = svrTimestamp.ReferenceId;
                procedure.ModifyTimestampTz = svrTimestamp.ReferenceId;
                // Session.UserId becomes the creator. BindParams also fills modified_by from
                // Session.UserId, so a new row records the same user in both columns.
                procedure.CreatedBy = Session.UserId;

            }

            // BindParams appends to the list passed by ref. It must run after the timestamp block,
            // or the _tz parameters would carry stale values.
            BindParams(procedure, ref parameters);
            if (smartTransactionId == Guid.Empty)
            {
                using (var db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                {
                    db.ExecuteNonQuery(query, parameters.ToArray());
                }
            }
            else
            {
                // In a transaction the write goes through SmartTransactionManager.DbClients,
                // looked up by the id, rather than GetDatabaseClient as the reads use.
                SmartTransactionManager.DbClients[smartTransactionId].ExecuteNonQuery(query, parameters.ToArray());
            }
        }

        /// <summary>
        /// Overwrites the editable columns of the row whose uniq_id matches. Owner columns
        /// (enterprise, practice, person, encounter) and the creation audit columns keep their
        /// stored values.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public void Update(PatientProcedure procedure, Guid smartTransactionId)
        {
            // If UniqId is Guid.Empty it is replaced with a new id, so the UPDATE then matches no
            // row and changes nothing.
            FillInWhatsMissing(ref procedure);
            var parameters = new List<SmartParam>();
            // delete_ind is forced to 'N', so updating a soft-deleted procedure also restores it
            // to Get results. modify_timestamp comes from GETDATE() and modified_by from the
            // session user.
            var queryWithParams = "UPDATE patient_procedure " +
                                  "SET service_item_lib_id = @service_item_lib_id, " +
                                  "service_item_id = @service_item_id, service_item_desc = @service_item_desc, service_date = @service_date, " +
                                  "cpt4_code_id = @cpt4_code_id, provider_id = @provider_id, location_id = @location_id, " +
                                  "modifier_id_1 = @modifier_id_1, modifier_id_2 = @modifier_id_2, modifier_id_3 = @modifier_id_3, modifier_id_4 = @modifier_id_4, " +
                                  "diagnosis_code_id_1 = @diagnosis_code_id_1, diagnosis_code_lib_id_1 = @diagnosis_code_lib_id_1, diagnosis_code_id_2 = @diagnosis_code_id_2, diagnosis_code_lib_id_2 = @diagnosis_code_lib_id_2," +
                                  " diagnosis_code_id_3 = @diagnosis_code_id_3, diagnosis_code_lib_id_3 = @diagnosis_code_lib_id_3, diagnosis_code_id_4 = @diagnosis_code_id_4, diagnosis_code_lib_id_4 = @diagnosis_code_lib_id_4," +
                                  " diagnosis_code_id_5 = @diagnosis_code_id_5, diagnosis_code_lib_id_5 = @diagnosis_code_lib_id_5, diagnosis_code_id_6 = @diagnosis_code_id_6, diagnosis_code_lib_id_6 = @diagnosis_code_lib_id_6," +
                                  " diagnosis_code_id_7 = @diagnosis_code_id_7, diagnosis_code_lib_id_7 = @diagnosis_code_lib_id_7, diagnosis_code_id_8 = @diagnosis_code_id_8, diagnosis_code_lib_id_8 = @diagnosis_code_lib_id_8, " +
                                  "place_of_service = @place_of_service, units = @units, amount = @amount, suppress_billing_ind = @suppress_billing_ind, tooth = @tooth, " +
                                  "surface = @surface, quadrant = @quadrant, note = @note, modified_by = @modified_by, modify_timestamp = GETDATE(), modify_timestamp_tz = @modify_timestamp_tz, delete_ind = 'N'" +
                                  "WHERE uniq_id = @uniq_id ";

            // Same server-time lookup as in Add. Only ModifyTimestampTz is written by this
            // statement's SET list.
            using (var dbConnection = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                ServerDateTime svrTimestamp = new ServerDateTime(dbConnection.TimeZoneDbHelper, dbConnection.TimeZoneDbHelper.ServerNow, Session.TimeZone);
                procedure.CreateTimestampTz = svrTimestamp.ReferenceId;
                procedure.ModifyTimestampTz = svrTimestamp.ReferenceId;

            }

            // BindParams supplies a parameter for every column of the insert, and the UPDATE text
            // refers to the ones it needs by name.
            BindParams(procedure, ref parameters);
            if (smartTransactionId == Guid.Empty)
            {
                using (var db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                {
                    db.ExecuteNonQuery(queryWithParams, parameters.ToArray());
                }
            }
            else
            {
                SmartTransactionManager.DbClients[smartTransactionId].ExecuteNonQuery(queryWithParams, parameters.ToArray());
            }
        }

        /// <summary>
        /// Soft delete: the row stays in the table with delete_ind 'Y', which Get filters out and
        /// GetByUniqueId does not. The match is by uniq_id alone.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public void Delete(Guid personId, Guid uniqId, Guid smartTransactionId)
        {
            var paramsList = new List<SmartParam>();
            var query = "UPDATE patient_procedure SET delete_ind = 'Y' WHERE uniq_id = @uniq_id";
            paramsList.Add(new SmartParam("@uniq_id", uniqId));

            if (smartTransactionId == Guid.Empty)
            {
                using (var dbConnection = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                {
                    dbConnection.ExecuteNonQuery(query, paramsList.ToArray());
                }
            }
            else
            {
                SmartTransactionManager.DbClients[smartTransactionId].ExecuteNonQuery(query, paramsList.ToArray());
            }
        }

        /// <summary>
        /// Shared read path for both getters. It returns PatientProcedure entities whose encounter
        /// timestamp has been converted to local time with a matching time-zone abbreviation.
        /// </summary>
        private IEnumerable<PatientProcedure> GetProcedure(DatabaseClient dbClient, string whereClause, List<SmartParam> parameters)
        {
            string wrapper = "";
            // The NOLOCK table hint is SQL Server syntax, so it is added only for Mssql clients;
            // other database types get an empty hint.
            if (dbClient.DBType == DatabaseType.Mssql)
                wrapper = " WITH (NOLOCK) ";

            // DISTINCT sits over the procedure columns plus the encounter's case_id and
            // timestamps. The callers' WHERE clauses have to start with WHERE and carry the join
            // condition, because this text adds neither.
            var query = "SELECT DISTINCT p.uniq_id , p.enterprise_id, p.practice_id, p.person_id, pe.case_id, pe.enc_timestamp, pe.enc_timestamp_tz, " +
                        "p.enc_id, p.service_item_lib_id, p.location_id, p.provider_id, p.service_item_id, p.service_item_desc, p.cpt4_code_id, p.units, p.tooth, p.surface, " +
                        "p.quadrant, p.diagnosis_code_id_1, p.diagnosis_code_id_2, p.diagnosis_code_id_3, p.diagnosis_code_id_4, p.diagnosis_code_id_5, p.diagnosis_code_id_6, " +
                        "p.diagnosis_code_id_7, p.diagnosis_code_id_8, p.diagnosis_code_lib_id_1, p.diagnosis_code_lib_id_2, p.diagnosis_code_lib_id_3, p.diagnosis_code_lib_id_4, p.diagnosis_code_lib_id_5, "
                      + "p.diagnosis_code_lib_id_6, p.diagnosis_code_lib_id_7, p.diagnosis_code_lib_id_8, p.modifier_id_1, p.modifier_id_2, p.modifier_id_3, p.modifier_id_4, " +
                        "p.service_date, p.date_resolved, p.suppress_billing_ind, p.amount, p.place_of_service, p.note, p.created_by, p.create_timestamp, p.create_timestamp_tz, p.modified_by, p.modify_timestamp, " +
                        "p.modify_timestamp_tz, p.source_product_id, p.delete_ind, p.row_timestamp ";
            // The comma join relies on the caller's p.enc_id = pe.enc_id term. Without it every
            // procedure would pair with every encounter.
            var fromClause = "FROM patient_encounter pe " + wrapper + ", patient_procedure p " + wrapper;
            var orderByClause = "ORDER BY p.service_date DESC";
            string finalString = query + fromClause + whereClause + orderByClause;
            using (var procedureTable = new SmartDataTable(finalString, dbClient, parameters.ToArray()))
            {
                // Projects only the fields that need the encounter's time zone. Both the timestamp
                // and the abbreviation call GetEncounterTimesZone on the same inputs, so each row
                // is localized twice.
                var encEntities = from vst in procedureTable
                                  select new PatientProcedure
                                  {
                                      UniqId = vst["uniq_id"].GetSysGuid(),
                                      EncounterId = vst["enc_id"].GetSysGuid(),
                                      EncTimestamp = DateTime.Parse(GetEncounterTimesZone(dbClient, vst["enc_timestamp"].GetDateTimeSafe(), vst["enc_timestamp_tz"].GetInt32Safe(), false).ToString()),
                                      EncounterTimeZoneAbbreviation = GetEncounterTimesZone(dbClient, vst["enc_timestamp"].GetDateTimeSafe(), vst["enc_timestamp_tz"].GetInt32Safe(), true).ToString()
                                  };

                // EntityHelper maps the table's columns onto PatientProcedure. The join on UniqId
                // then copies the two localized encounter fields from the projection onto each
                // mapped entity.
                var entityHelper = new EntityHelper<PatientProcedure>(procedureTable);
                var procedures = entityHelper.Join(encEntities, r => r.UniqId, proc => proc.UniqId, (r, proc) => r.Copy(p =>
                {
                    p.EncTimestamp = proc.EncTimestamp;
                    p.EncounterTimeZoneAbbreviation = proc.EncounterTimeZoneAbbreviation;
                    return p;
                }));

                return procedures;
            }

        }

        #region Private

        /// <summary>
        /// Builds the full parameter set for Add and Update. Enterprise, practice and modified_by
        /// come from Session, not from the procedure, so a row is always written under the caller's
        /// session scope whatever the object holds.
        /// </summary>
        private void BindParams(PatientProcedure procedure, ref List<SmartParam> parameters)
        {
            parameters.Add(new SmartParam("@uniq_id", procedure.UniqId, DbDataTypes.GuidType, ParameterDirection.Input));
            parameters.Add(new SmartParam("@enterprise_id", Session.EnterpriseId, DbDataTypes.CharType, ParameterDirection.Input));
            parameters.Add(new SmartParam("@practice_id", Session.PracticeId, DbDataTypes.CharType, ParameterDirection.Input));
            parameters.Add(new SmartParam("@person_id", procedure.PersonId, DbDataTypes.GuidType, ParameterDirection.Input));
            parameters.Add(new SmartParam("@enc_id", procedure.EncounterId, DbDataTypes.GuidType, ParameterDirection.Input));
            parameters.Add(new SmartParam("@service_item_lib_id", procedure.ServiceItemLibId, DbDataTypes.GuidType, ParameterDirection.Input));
            parameters.Add(new SmartParam("@service_item_id", procedure.ServiceItemId, DbDataTypes.CharType, ParameterDirection.Input));
            parameters.Add(new SmartParam("@service_item_desc", procedure.ServiceItemDesc, DbDataTypes.CharType, ParameterDirection.Input));
            // A DateTime.MinValue service date is sent as an empty string, and any other date as
            // digits only: four-digit year, two-digit month, two-digit day. This is the one
            // parameter bound without an explicit DbDataTypes value.
            parameters.Add(new SmartParam("@service_date", procedure.ServiceDate == System.DateTime.MinValue ? "" : procedure.ServiceDate.ToString("yyyyMMdd"), ParameterDirection.Input));
            parameters.Add(new SmartParam("@cpt4_code_id", procedure.Cpt4CodeId, DbDataTypes.CharType, ParameterDirection.Input));
            parameters.Add(new SmartParam("@provider_id", procedure.ProviderId, DbDataTypes.GuidType, ParameterDirection.Input));
            parameters.Add(new SmartParam("@location_id", procedure.LocationId, DbDataTypes.GuidType, ParameterDirection.Input));
            parameters.Add(new SmartParam("@modifier_id_1", procedure.ModifierId1, DbDataTypes.CharType, ParameterDirection.Input));
            parameters.Add(new SmartParam("@modifier_id_2", procedure.ModifierId2, DbDataTypes.CharType, ParameterDirection.Input));
            parameters.Add(new SmartParam("@modifier_id_3", procedure.ModifierId3, DbDataTypes.CharType, ParameterDirection.Input));
            parameters.Add(new SmartParam("@modifier_id_4", procedure.ModifierId4, DbDataTypes.CharType, ParameterDirection.Input));
            parameters.Add(new SmartParam("@diagnosis_code_id_1", procedure.DiagnosisCodeId1, DbDataTypes.CharType, ParameterDirection.Input));
            parameters.Add(new SmartParam("@diagnosis_code_id_2", procedure.DiagnosisCodeId2, DbDataTypes.CharType, ParameterDirection.Input));
            parameters.Add(new SmartParam("@diagnosis_code_id_3", procedure.DiagnosisCodeId3, DbDataTypes.CharType, ParameterDirection.Input));
            parameters.Add(new SmartParam("@diagnosis_code_id_4", procedure.DiagnosisCodeId4, DbDataTypes.CharType, ParameterDirection.Input));
            parameters.Add(new SmartParam("@diagnosis_code_id_5", procedure.DiagnosisCodeId5, DbDataTypes.CharType, ParameterDirection.Input));
            parameters.Add(new SmartParam("@diagnosis_code_id_6", procedure.DiagnosisCodeId6, DbDataTypes.CharType, ParameterDirection.Input));
            parameters.Add(new SmartParam("@diagnosis_code_id_7", procedure.DiagnosisCodeId7, DbDataTypes.CharType, ParameterDirection.Input));
            parameters.Add(new SmartParam("@diagnosis_code_id_8", procedure.DiagnosisCodeId8, DbDataTypes.CharType, ParameterDirection.Input));
            parameters.Add(new SmartParam("@diagnosis_code_lib_id_1", procedure.DiagnosisCodeLibId1, DbDataTypes.GuidType, ParameterDirection.Input));
            parameters.Add(new SmartParam("@diagnosis_code_lib_id_2", procedure.DiagnosisCodeLibId2, DbDataTypes.GuidType, ParameterDirection.Input));
            parameters.Add(new SmartParam("@diagnosis_code_lib_id_3", procedure.DiagnosisCodeLibId3, DbDataTypes.GuidType, ParameterDirection.Input));
            parameters.Add(new SmartParam("@diagnosis_code_lib_id_4", procedure.DiagnosisCodeLibId4, DbDataTypes.GuidType, ParameterDirection.Input));
            parameters.Add(new SmartParam("@diagnosis_code_lib_id_5", procedure.DiagnosisCodeLibId5, DbDataTypes.GuidType, ParameterDirection.Input));
            parameters.Add(new SmartParam("@diagnosis_code_lib_id_6", procedure.DiagnosisCodeLibId6, DbDataTypes.GuidType, ParameterDirection.Input));
            parameters.Add(new SmartParam("@diagnosis_code_lib_id_7", procedure.DiagnosisCodeLibId7, DbDataTypes.GuidType, ParameterDirection.Input));
            parameters.Add(new SmartParam("@diagnosis_code_lib_id_8", procedure.DiagnosisCodeLibId8, DbDataTypes.GuidType, ParameterDirection.Input));
            parameters.Add(new SmartParam("@place_of_service", procedure.PlaceOfService, DbDataTypes.CharType, ParameterDirection.Input));
            parameters.Add(new SmartParam("@units", procedure.Units, DbDataTypes.IntType, ParameterDirection.Input));
            parameters.Add(new SmartParam("@amount", procedure.Amount, DbDataTypes.FloatType, ParameterDirection.Input));
            // A null or empty flag becomes "N". FillInWhatsMissing has already set the same
            // default, so this only matters if the flag changes between those two calls.
            parameters.Add(new SmartParam("@suppress_billing_ind", string.IsNullOrEmpty(procedure.SuppressBillingInd) ? "N" : procedure.SuppressBillingInd, DbDataTypes.CharType, ParameterDirection.Input));
            parameters.Add(new SmartParam("@tooth", procedure.Tooth, DbDataTypes.CharType, ParameterDirection.Input));
            parameters.Add(new SmartParam("@surface", procedure.Surface, DbDataTypes.CharType, ParameterDirection.Input));
            parameters.Add(new SmartParam("@quadrant", procedure.Quadrant, DbDataTypes.CharType, ParameterDirection.Input));
            // Every write binds delete_ind as "N". The insert stores it, and the update hard-codes
            // the same value in its SET list.
            parameters.Add(new SmartParam("@delete_ind", "N", DbDataTypes.CharType, ParameterDirection.Input));
            parameters.Add(new SmartParam("@note", procedure.Note, DbDataTypes.CharType, ParameterDirection.Input));
            parameters.Add(new SmartParam("@source_product_id", procedure.SourceProductId, DbDataTypes.CharType, ParameterDirection.Input));
            // Add sets CreatedBy from the session before this point. For Update, the bound value
            // is not referenced by the SET list.
            parameters.Add(new SmartParam("@created_by", procedure.CreatedBy, DbDataTypes.IntType, ParameterDirection.Input));
            parameters.Add(new SmartParam("@modified_by", Session.UserId, DbDataTypes.IntType, ParameterDirection.Input));
            parameters.Add(new SmartParam("@create_timestamp_tz", procedure.CreateTimestampTz, DbDataTypes.IntType, ParameterDirection.Input));
            parameters.Add(new SmartParam("@modify_timestamp_tz", procedure.ModifyTimestampTz, DbDataTypes.IntType, ParameterDirection.Input));
        }

        /// <summary>
        /// Fills defaults on the caller's object before binding. It throws ArgumentNullException
        /// when no service item library can be found.
        /// </summary>
        private void FillInWhatsMissing(ref PatientProcedure procedure)
        {
            if (NotValued(procedure.ServiceItemLibId))
            {
                // A missing ServiceItemLibId falls back to the practice preference for the
                // session's practice. SingleOrDefault throws if more than one practice group
                // matches that PracticeId.
                procedure.ServiceItemLibId = PreferenceCache.Groups.Practice.SingleOrDefault(p => p.PracticeId == Session.PracticeId).Preference<Guid>(PracticePreferenceKey.Cdt_Feesched_ItemLib_Id);
                if (procedure.ServiceItemLibId.Equals(System.Guid.Empty))
                {
                    // An empty Guid read from the preference counts as missing, so the write stops
                    // before any SQL runs.
                    throw new ArgumentNullException(string.Format(Resources.ExceptionMissingValue, "PatientProcedure.ServiceItemLibId"));
                }
            }
            if (NotValued(procedure.UniqId))
            {
                procedure.UniqId = System.Guid.NewGuid();
            }
            // EnterpriseId and PracticeId are filled from Session only when empty. BindParams
            // binds from Session either way, so these values are not what gets written.
            if (NotValued(procedure.EnterpriseId))
            {
                procedure.EnterpriseId = Session.EnterpriseId;
            }
            if (NotValued(procedure.PracticeId))
            {
                procedure.PracticeId = Session.PracticeId;
            }
            if (NotValued(procedure.SuppressBillingInd))
            {
                procedure.SuppressBillingInd = "N";
            }
            // Both audit user fields are overwritten on every call, whatever the caller set.
            procedure.CreatedBy = Session.UserId;
            procedure.ModifiedBy = Session.UserId;
        }

        /// <summary>
        /// Converts a date object to its string repersentation in the passed in format.
        /// </summary>
        /// <param name="obj">The object to convert.</param>
        /// <param name="format">The format to convert too.</param>
        /// <returns>A string repersentating the object in the given format.</returns>
        private string ConvertToString(DateTime obj, string format)
        {
            try
            {
                return obj.ToString(format);
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// A Guid counts as unset only when it equals Guid.Empty.
        /// </summary>
        private bool NotValued(Guid obj)
        {
            if (obj.Equals(System.Guid.Empty))
                return true;

            return false;
        }

        /// <summary>
        /// Null and "" count as unset; a whitespace string such as " " counts as set.
        /// </summary>
        private bool NotValued(string obj)
        {
            if (obj == null || obj.Equals(""))
                return true;
            return false;
        }

        /// <summary>
        /// DateTime.MinValue is treated as the unset marker for dates.
        /// </summary>
        private bool NotValued(DateTime obj)
        {
            if (obj.Equals(System.DateTime.MinValue))
                return true;
            return false;
        }

        /// <summary>
        /// Returns either the localized timestamp or its time-zone abbreviation, chosen by
        /// isRequireTimeZone, typed as object so one method serves both projection fields. Both
        /// results come from one GetLocalizedInfo call on the stored timestamp and its _tz id.
        /// </summary>
        private object GetEncounterTimesZone(DatabaseClient client, DateTime timestamp, int timestamp_tz, bool isRequireTimeZone)
        {
            DateTime timestampLocalTime;
            string timestampLocalTimeZone;
            client.TimeZoneDbHelper.GetLocalizedInfo(timestamp, timestamp_tz,
                                    out timestampLocalTime, out timestampLocalTimeZone);
            if (isRequireTimeZone)
                return timestampLocalTimeZone;
            return timestampLocalTime;
        }

        #endregion
    }
}

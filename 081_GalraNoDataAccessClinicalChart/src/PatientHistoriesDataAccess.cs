/*
 * Reads one patient's chart history from the main database into dictionaries, with one method per
 * kind of history: obstetric counts, family, medical, tobacco, social, employment and pediatric
 * social. Every method follows the same path. It refreshes the enterprise and practice ids from
 * Session when there is one. It builds a parameterized filter that always matches enterprise and
 * person, and adds the practice only when enterpriseChart is false. It checks the table's columns
 * with DatabaseSchemaValidator, and only then opens a DatabaseClient and runs the query. When the
 * check fails, nothing is queried, a log line is written and an empty dictionary is returned. Rows
 * become objects either by reading each column by hand or through EntityHelper, with an extra pass
 * over the rows for fields that need custom conversion. The two id fields are instance state that
 * each call may overwrite, so an instance keeps the last session's ids for later calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using GalraNo.Contract.ClinicalChart;
using GalraNo.Contract.Mobile.ClinicalChart;
using GalraNo.Core;
using GalraNo.Core.Logging;
using GalraNo.Data;
using GalraNo.iFX.Core;
using GalraNo.iFX.Data.Entity;
using GalraNo.iFX.Data.Schema;
using RenvoVo.Server;
using StructureMap;
using LogManager = GalraNo.Core.Logging.Logger;

namespace GalraNo.DataAccess.ClinicalChart
{
    /// <summary>
    /// Patient History Data Access Class
    /// </summary>
    [InProcServiceBehaviorAttribute]
    [IxlaTra]
    public class PatientHistoriesDataAccess : InProcServiceBase, IPatientHistoriesDataAccess
    {
        #region Constructors

        /// <summary>
        /// Default Constructor
        /// </summary>
        [DefaultConstructor]
        public PatientHistoriesDataAccess() { }

        /// <summary>
        /// Parameterized Constructor
        /// </summary>
        /// <param name="enterpriseId"></param>
        /// <param name="practiceId"></param>
        public PatientHistoriesDataAccess(string enterpriseId, string practiceId)
        {
            // These ids are used only when a method runs without a Session; any call made with a
            // Session replaces them.
            m_enterpriseId = enterpriseId;
            m_practiceId = practiceId;
        }

        #endregion Constructors

        #region Class Members
        private string m_enterpriseId = string.Empty;
        private string m_practiceId = string.Empty;
        #endregion Class Members
        #region Public Methods

        /// <summary>
        /// Get Patient Histories
        /// </summary>
        /// <returns>Dictionary{Guid, PatientHistories}</returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public Dictionary<Guid, PatientHistories> Get(Guid personId, bool enterpriseChart)
        {
            // Returns a person's pregnancy and obstetric history rows as PatientHistories objects
            // keyed by encounter id. The start and done trace lines carry the managed thread id,
            // so that overlapping calls can be told apart in the log.
            LogManager.Trace(string.Concat("Thread ", Thread.CurrentThread.ManagedThreadId.ToString(),
                  " PatientHistories DB Start"));
            // Session ids take precedence over the constructor values; without a session the
            // fields keep whatever they last held.
            if (Session != null)
            {
                m_enterpriseId = Session.EnterpriseId;
                m_practiceId = Session.PracticeId;
            }

            var val = new Dictionary<Guid, PatientHistories>();
            var param = new List<SmartParam>();

            // Columns are qualified with h. because the query joins Histories_ with
            // patient_encounter, and enc_id exists in both tables.
            var where = "h.enterprise_id = @enterpriseId";
            param.Add(new SmartParam("@enterpriseId", m_enterpriseId, ParameterDirection.Input));

            // For a local chart, rows are narrowed to the current practice; for the enterprise
            // chart, rows from every practice of the enterprise are included.
            if (!enterpriseChart)
            {
                where += " AND h.practice_id = @practiceId";
                param.Add(new SmartParam("@practiceId", m_practiceId, ParameterDirection.Input));
            }

            where += " AND h.person_id = @personId";
            where += " AND h.enc_id = pe.enc_id ";
            // The join condition h.enc_id = pe.enc_id is written into the WHERE text, so only
            // history rows that have a matching encounter come back. Its trailing space keeps it
            // apart from the ORDER BY that is concatenated after it.
            param.Add(new SmartParam("@personId", personId, ParameterDirection.Input));

            // The list ends with a space so that FROM can follow directly. pe.enc_timestamp is
            // selected here but is not read into the record below.
            const string columns = "h.enterprise_id, h.practice_id, h.enc_id, h.created_by, h.create_timestamp, "
                + "h.modified_by, h.modify_timestamp, h.create_timestamp_tz, h.modify_timestamp_tz, h.pregnantNow, "
                + "h.gravida, h.living, h.paraLive, h.paraTerm, h.paraPreTerm, h.paraAbortion, h.opt_menopausal_stage, "
                +"pe.enc_timestamp ";

            // Sorting by modify_timestamp descending puts the most recently changed row first. If
            // two rows share an encounter, the Add below meets a key already present and throws
            // rather than keeping either row.
            var sql = "SELECT " + columns + "FROM Histories_ h, patient_encounter pe WHERE " + where + "ORDER BY h.modify_timestamp DESC";

            var tableName = "Histories_";
            // Only the Histories_ columns are passed to the validator; the patient_encounter
            // column is not part of this check.
            var columnNames = new string[]
            {
                "enterprise_id",
                "practice_id",
                "enc_id",
                "created_by",
                "create_timestamp",
                "modified_by",
                "modify_timestamp",
                "create_timestamp_tz",
                "modify_timestamp_tz",
                "pregnantNow",
                "gravida",
                "living",
                "paraLive",
                "paraTerm",
                "paraPreTerm",
                "paraAbortion",
                "opt_menopausal_stage"
            };
            var validator = new DatabaseSchemaValidator();
            // If validation fails, no query runs and the empty dictionary is returned after the
            // else branch logs the table name.
            if (validator.ValidateTableSchema(tableName, columnNames))
            {
                // The client and the data table are disposed when these using blocks end, so every
                // row is copied into a PatientHistories object before they close.
                using (var ds = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                {
                    using (var sd = new SmartDataTable(sql, ds, param.ToArray()))
                    {
                        // With no rows, the loop is skipped and the empty dictionary is returned.
                        if (sd.Count > 0)
                        {
                            foreach (var row in sd)
                            {
                                // Each row is mapped by hand, column by column; the timestamp time
                                // zone fields are read as integers like the count fields.
                                PatientHistories record = new PatientHistories();
                                record.EnterpriseId = row["enterprise_id"].GetString();
                                record.PracticeId = row["practice_id"].GetString();
                                record.EncounterId = row["enc_id"].GetSysGuid();
                                record.CreatedBy = row["created_by"].GetInt32Safe();
                                record.CreateTimestamp = row["create_timestamp"].GetDateTime();
                                record.ModifiedBy = row["modified_by"].GetInt32Safe();
                                record.ModifyTimestamp = row["modify_timestamp"].GetDateTime();
                                record.CreateTimestampTz = row["create_timestamp_tz"].GetInt32Safe();
                                record.ModifyTimestampTz = row["modify_timestamp_tz"].GetInt32Safe();
                                // A null or empty pregnantNow maps to Unknown. Any other text is
                                // parsed by Enum.Parse as a member name or a numeric value, and
                                // text that is neither raises an ArgumentException that leaves
                                // this method.
                                record.PregnancyStatus = row["pregnantNow"].IsNullOrEmpty ? PregnancyStatus.Unknown :
                                    (PregnancyStatus)Enum.Parse(typeof(PregnancyStatus), row["pregnantNow"].GetString());
                                record.Gravid = row["gravida"].GetInt32Safe();
                                record.LivingChildren = row["living"].GetInt32Safe();
                                record.ParaLive = row["paraLive"].GetInt32Safe();
                                record.ParaTerm = row["paraTerm"].GetInt32Safe();
                                record.ParaPreterm = row["paraPreTerm"].GetInt32Safe();
                                record.ParaAbortion = row["paraAbortion"].GetInt32Safe();
                                record.Menopausal = row["opt_menopausal_stage"].GetString();
                                // Keyed by encounter id, so each encounter can contribute at most
                                // one row.
                                val.Add(record.EncounterId, record);
                            }
                        }
                    }
                }
            }
            else
            {
                // This branch is reached only when validation fails, and it logs at trace level
                // that the extended female demographics data will be absent.
                LogManager.Trace(string.Concat("Thread ", Thread.CurrentThread.ManagedThreadId.ToString(),
                " PatientHistories data access - failed to validate " + tableName +
                " template schema, extended female demographics data will not be available"));
            }

            LogManager.Trace(string.Concat("Thread ", Thread.CurrentThread.ManagedThreadId.ToString(),
                " PatientHistories data access done"));
            return val;
        }

        /// <summary>
        /// Get the history of the members of a patient family from database.
        /// </summary>
        /// <param name="personId"></param>
        /// <param name="enterpriseChart">
        /// Flag to indicate if the enterprise chart or local chart to be viewed.
        /// </param>
        public Dictionary<Guid, PatientFamilyHistory> GetFamilyHistory(Guid personId, bool enterpriseChart)
        {
            // Starts empty and is returned unchanged when the schema check fails.
            var result = new Dictionary<Guid, PatientFamilyHistory>();

            LogManager.Trace("Thread " + Thread.CurrentThread.ManagedThreadId.ToString() + " Fetching Patient Family History");
            if (Session != null)
            {
                m_enterpriseId = Session.EnterpriseId;
                m_practiceId = Session.PracticeId;
            }

            // These names serve twice: the validator checks them against the table, and
            // string.Join turns them into the SELECT list, so a column added here is also queried.
            var columnNames = new string[]
            {
                "seq_no", // Need for EntityHelper so we can get the UniqueId
                "practice_id", // This is important so find it needs to be populate by EntityHelper, 
                // even if not map to any properties
                "dx_yes_no",
                "dx_dtl",
                "family_mbr_dtl",
                "family_mbr_name",
                "age_dtl_2",
                "comment2"
            };
            var tableName = "Family_Hx_Dtl_";
            DatabaseSchemaValidator validator = new DatabaseSchemaValidator();

            // The filter and parameters are built only after validation passes; on failure the
            // method goes straight to logging.
            if (validator.ValidateTableSchema(tableName, columnNames))
            {
                var param = new List<SmartParam>();
                // Bare column names are enough here because only one table is queried. Each
                // fragment ends with a space so that the next one can be appended directly.
                var filter = "enterprise_id = @enterpriseId ";
                param.Add(new SmartParam("@enterpriseId", m_enterpriseId, ParameterDirection.Input));

                if (!enterpriseChart)
                {
                    filter += "AND practice_id = @practiceId ";
                    param.Add(new SmartParam("@practiceId", m_practiceId, ParameterDirection.Input));
                }

                filter += "AND  person_id = @personId ";
                param.Add(new SmartParam("@personId", personId, ParameterDirection.Input));

                // The table name is put in brackets, and the ids reach the query only through the
                // @ parameters. Ascending create_timestamp order returns the oldest entries first.
                // Example for a local chart: select seq_no, practice_id, ... from [Family_Hx_Dtl_]
                // where enterprise_id = @enterpriseId AND practice_id = @practiceId AND  person_id
                // = @personId order by create_timestamp.
                string sql = string.Format("select {0} from [{1}] where {2} order by create_timestamp",
                    string.Join(", ", columnNames),
                    tableName,
                    filter);

                IEnumerable<PatientFamilyHistory> records;
                using (var ds = new DatabaseClient(InstanceMgr.ProcessInstance,
                Settings.MainDbDriver,
                Settings.MainDbConnectionString))
                {
                    using (var sd = new SmartDataTable(sql, ds, param.ToArray()))
                    {
                        // EntityHelper builds the PatientFamilyHistory objects from the columns of
                        // the data table.
                        records = new EntityHelper<PatientFamilyHistory>(sd);
                    }
                }

                // Keyed by UniqueId, which depends on seq_no being selected; ToDictionary throws
                // if two records share a key.
                result = records.ToDictionary(p => p.UniqueId);
            }
            else
            {
                LogManager.Trace(
                    string.Format(
                        "Thread {0} Patient Family History data access - failed to validate {1} template schema, "
                            + "patient family history will not be available",
                        Thread.CurrentThread.ManagedThreadId.ToString(),
                        tableName));
            }

            LogManager.Trace("Thread " + Thread.CurrentThread.ManagedThreadId.ToString() + " Patient Family History data access done");

            return result;
        }

        /// <summary>
        /// Get the medical history of a patient from database.
        /// </summary>
        /// <param name="personId">
        /// ID of the patient to get the medical history data for.
        /// </param>
        /// <param name="enterpriseChart">
        /// Flag to indicate if the enterprise chart or local chart to be viewed.
        /// </param>
        public Dictionary<Guid, PatientMedicalHistory> GetMedicalHistory(Guid personId, bool enterpriseChart)
        {
            // Returns the person's medical history rows (diagnoses and procedures with their
            // dates, side, hospital and outcome) keyed by UniqueId.
            LogManager.Trace("Thread " + Thread.CurrentThread.ManagedThreadId.ToString() + " Fetching Patient Medical History");
            if (Session != null)
            {
                m_enterpriseId = Session.EnterpriseId;
                m_practiceId = Session.PracticeId;
            }

            // Unlike the family history method, this filter is built before the schema check, but
            // it is used only if the check passes.
            var param = new List<SmartParam>();
            var filter = "enterprise_id = @enterpriseId ";
            param.Add(new SmartParam("@enterpriseId", m_enterpriseId, ParameterDirection.Input));

            if (!enterpriseChart)
            {
                filter += "AND practice_id = @practiceId ";
                param.Add(new SmartParam("@practiceId", m_practiceId, ParameterDirection.Input));
            }

            filter += "AND  person_id = @personId ";
            param.Add(new SmartParam("@personId", personId, ParameterDirection.Input));

            var result = new Dictionary<Guid, PatientMedicalHistory>();
            // These names are both checked by the validator and joined into the SELECT list;
            // seq_no and practice_id must stay in the list for EntityHelper.
            var columnNames = new string[]
            {
                "seq_no", // Need for EntityHelper so we can get the UniqueId
                "practice_id", // This is important so find it needs to be populate by EntityHelper, 
                // even if not map to any properties
                "Med_System",
                "diseaseNum",
                "disease",
                "diseaseSide",
                "monthNumberDx",
                "year_dx",
                "date_dx",
                "sx_procedure",
                "procedureSide",
                "monthNumberPx",
                "year_px",
                "date_px",
                "hospital",
                "md",
                "md1st",
                "outcome",
                "comment2"
            };

            var tableName = "Histories_Master_";
            var validator = new DatabaseSchemaValidator();
            if (validator.ValidateTableSchema(tableName, columnNames))
            {
                // Newest rows come first because of the descending create_timestamp order.
                string sql = string.Format("select {0} from [{1}] where {2} order by create_timestamp desc",
                    string.Join(", ", columnNames),
                    tableName,
                    filter);
                IEnumerable<PatientMedicalHistory> records;
                using (var ds = new DatabaseClient(
                InstanceMgr.ProcessInstance,
                Settings.MainDbDriver,
                Settings.MainDbConnectionString))
                {
                    using (var sd = new SmartDataTable(sql, ds, param.ToArray()))
                    {
                        // EntityHelper maps the selected columns onto PatientMedicalHistory
                        // objects.
                        records = new EntityHelper<PatientMedicalHistory>(sd);
                    }
                }

                // ToDictionary throws if two records produce the same UniqueId.
                result = records.ToDictionary(p => p.UniqueId);
            }
            else
            {
                LogManager.Trace(
                    string.Format(
                        "Thread {0} Patient Medical History data access - failed to validate {1} template schema, "
                            + "patient medical history will not be available",
                        Thread.CurrentThread.ManagedThreadId.ToString(),
                        tableName));
            }

            LogManager.Trace("Thread " + Thread.CurrentThread.ManagedThreadId.ToString() + " Patient Medical History data access done");

            return result;
        }

        /// <summary>
        /// Get tobacco usage history
        /// </summary>
        /// <param name="personId">ID of the person</param>
        /// <param name="enterpriseChart">flag to determine whether enterprise chart is enabled</param>
        /// <returns>tobacco usage history data</returns>
        public Dictionary<Guid, TobaccoUsageType> GetTobaccoUsgeHistory(Guid personId, bool enterpriseChart)
        {
            // Returns only the tobacco rows of the person's latest encounter, keyed by SeqNo. It
            // runs two queries over one connection: the first finds the newest row, and the second
            // fetches all rows of that row's encounter.
            LogManager.Trace("Thread " + Thread.CurrentThread.ManagedThreadId.ToString() + " Fetching Patient Tobacco Usage History");
            if (Session != null)
            {
                m_enterpriseId = Session.EnterpriseId;
                m_practiceId = Session.PracticeId;
            }

            // The filter starts with a space because it is placed right after "where" in the
            // format string.
            var parameters = new List<SmartParam>();
            var filter = " enterprise_id = @enterpriseId ";
            parameters.Add(new SmartParam("@enterpriseId", m_enterpriseId, ParameterDirection.Input));

            if (!enterpriseChart)
            {
                filter += "AND practice_id = @practiceId ";
                parameters.Add(new SmartParam("@practiceId", m_practiceId, ParameterDirection.Input));
            }

            filter += "AND person_id = @personId ";
            parameters.Add(new SmartParam("@personId", personId, ParameterDirection.Input));

            var result = new Dictionary<Guid, TobaccoUsageType>();
            // enc_id is needed to choose the encounter for the second query, and seq_no supplies
            // the dictionary key.
            var fields = new List<string>() { "enc_id", "seq_no", "create_timestamp",
                "txt_max_tobacco_free_duration", "txt_pack_years", "txt_passive_exposure", "txt_relapse_reason",
                "txt_tobacco_type", "txt_tobacco_use_status", "txt_total_pack_years", "txt_tried_to_quit",
                "txt_units_per_day", "txt_year_quit", "txt_yrs_used" };

            var validator = new DatabaseSchemaValidator();
            var tableName = "tobacco_usage_";
            if (validator.ValidateTableSchema(tableName, fields.ToArray()))
            {
                // Descending create_timestamp order makes the first record the newest one, which
                // the second query depends on.
                string sql = string.Format("select {0} from [{1}] where {2} order by create_timestamp desc",
                    string.Join(", ", fields),
                    tableName,
                    filter);
                using (var ds = new DatabaseClient(
                InstanceMgr.ProcessInstance,
                Settings.MainDbDriver,
                Settings.MainDbConnectionString))
                {
                    IEnumerable<TobaccoUsageType> records;
                    using (var sd = new SmartDataTable(sql, ds, parameters.ToArray()))
                    {
                        records = new EntityHelper<TobaccoUsageType>(sd);

                        //If any rows are returned, only the most recent snapshot
                        //of the data of the latest encounter is retrieved.
                        if (records.Any())
                        {
                            // The parameter list is rebuilt because the second query reuses the
                            // filter text with one more condition, and every placeholder in that
                            // text needs a matching parameter. The practice parameter is added
                            // again only for a local chart, just as the filter contains it only
                            // then.
                            parameters.Clear();
                            parameters.Add(new SmartParam("@enterpriseId", m_enterpriseId, ParameterDirection.Input));

                            if (!enterpriseChart)
                            {
                                parameters.Add(new SmartParam("@practiceId", m_practiceId, ParameterDirection.Input));
                            }

                            parameters.Add(new SmartParam("@personId", personId, ParameterDirection.Input));

                            // Appending to filter keeps the enterprise, practice and person
                            // conditions. Example: rows from encounters E2 (newest), E1 and E2
                            // again lead to a second query that returns both E2 rows and drops E1.
                            filter += "AND enc_id = @newestEncounter ";
                            // ElementAt(0) takes the first record in descending timestamp order,
                            // and its EncounterId selects the encounter to keep.
                            parameters.Add(new SmartParam("@newestEncounter", records.ElementAt(0).EncounterId, ParameterDirection.Input));

                            // This query has no ORDER BY, so the rows of the one encounter come in
                            // whatever order the database returns them.
                            sql = string.Format("select {0} from [{1}] where {2}",
                                string.Join(", ", fields),
                                tableName,
                                filter);

                            // The second data table uses the same open DatabaseClient, and its
                            // records replace those of the first query.
                            using (var recentRecord = new SmartDataTable(sql, ds, parameters.ToArray()))
                            {
                                records = new EntityHelper<TobaccoUsageType>(recentRecord);
                            }
                        }
                    }

                    // Keyed by SeqNo. When the first query returned nothing, records is still the
                    // empty first result, and so the dictionary is empty.
                    result = records.ToDictionary(p => p.SeqNo);
                }
            }
            else
            {
                // This schema failure is logged as an error, whereas Get and the family, medical,
                // employment and peds methods log theirs at trace level.
                LogManager.Error(
                    string.Format(
                        "Thread {0} Patient Tobacco Usage History data access - failed to validate {1} template schema, "
                            + "patient tobacco usage history will not be available",
                        Thread.CurrentThread.ManagedThreadId.ToString(),
                        tableName));
            }

            LogManager.Trace("Thread " + Thread.CurrentThread.ManagedThreadId.ToString() + " Patient Tobacco Usage History data access done");

            return result;
        }

        /// <summary>
        /// Get Social History
        /// </summary>
        /// <param name="personId">Patient Id</param>
        /// <param name="enterpriseChart">Enterprise Chart</param>
        /// <returns>PatientSocialHistory</returns>
        public Dictionary<Guid, PatientSocialHistory> GetSocialHistory(Guid personId, bool enterpriseChart)
        {
            // Returns the person's social history rows, one per encounter keyed by EncounterId,
            // with marital status and religion joined from the person table.
            LogManager.Trace("Thread " + Thread.CurrentThread.ManagedThreadId.ToString() + " Fetching Patient Social History");
            if (Session != null)
            {
                m_enterpriseId = Session.EnterpriseId;
                m_practiceId = Session.PracticeId;
            }

            var param = new List<SmartParam>();
            // Columns are qualified with h. because the query joins social_hx_ with person, and
            // person_id appears in both.
            var filter = " h.enterprise_id = @enterpriseId ";
            param.Add(new SmartParam("@enterpriseId", m_enterpriseId, ParameterDirection.Input));

            if (!enterpriseChart)
            {
                filter += "AND h.practice_id = @practiceId ";
                param.Add(new SmartParam("@practiceId", m_practiceId, ParameterDirection.Input));
            }

            filter += "AND h.person_id = @personId ";
            param.Add(new SmartParam("@personId", personId, ParameterDirection.Input));

            var result = new Dictionary<Guid, PatientSocialHistory>();
            // Bare names are passed to the validator; they get the h. prefix only after validation
            // passes.
            var columns = new List<string>()
            {
                "create_timestamp",
                "create_timestamp_tz",
                "created_by",
                "modify_timestamp",
                "modify_timestamp_tz",
                "modified_by",
                "enterprise_id",
                "practice_id",
                "person_id",
                "enc_id",
                "language_at_home",
                "birthplace",
                "opt_right_left_hnd",
                "education_level",
                "txt_bh_degree",
                "txt_bh_degree_country",
                "hazard1",
                "hazard2",
                "opt_military_experience",
                "txt_military_type",
                "txt_military_branch",
                "txt_military_years_served",
                "txt_military_discharge_type",
                "opt_military_stat_overseas",
                "txt_military_overseas_where",
                "opt_military_noise_exp",
                "opt_military_biohazard_exp",
                "previous_widowed",
                "prev_widow_times",
                "previous_divorce",
                "prev_divorce_times",
                "children",
                "number_sons",
                "number_daughter",
                "txt_support_netwk_comments",
                "txt_suuport_network",
                "txt_primary_res_comments",
                "tobacco_yes",
                "tobacco_type",
                "pack_per_day",
                "txt_unit",
                "Yrs_Smoked",
                "packyears",
                "opt_current_past",
                "tobaccoQuit",
                "tobacco_date_stop",
                "txt_prd_tobac_free",
                "txt_reason_relapse",
                "passiveSmoke",
                "txt_concat",
                "alcohol_yes",
                "caffeine_yes",
                "caffeine_type",
                "caffeine_type2",
                "caffeine_per_day",
                "activity_level",
                "helath_club_mbr",
                "exercise_freq",
                "exerciseHrsWk",
                "exercise_type",
                "exerciseType2",
                "exerciseType3",
                "hobby1",
                "hobby2",
                "hobby3",
                "diet_hx1",
                "diet_hx2",
                "diet_hx3",
                "diet_hx4",
                "diet_hx5",
                "animals",
                "birds",
                "dogs",
                "rodents",
                "reptiles",
                "other",
                "txt_pets_doc_txt",
                "animals_clean",
                "opt_sleep",
                "opt_religious_affillation",
                "opt_practice_religion",
                "opt_spiritual_beliefs",
                "opt_importance_spirituality",
                "smoke_detectors",
                "co_detectors",
                "radon",
                "homeHeating",
                "seat_belts",
                "firearms_yes",
                "transfusion_yes",
                "travelState",
                "txt_travel_out_state",
                "travelCountry",
                "txt_travel_out_counrty",
                "txt_travel_rgn",
                "chk_travelexposure",
                "txt_travel_exposure",
                "dt_directives_reviewed",
                "ADR_none",
                "ADR_refused",
                "ADR_DNR",
                "ADR_livingwill",
                "ADR_life_support",
                "ADR_Attorney",
                "ADR_hcproxy",
                "proxy_name",
                "ADR_incremented",
                "ADR_sum_discussed",
                "comments",
                "etoh_date_stopped",
                "alcoholType",
                "etohfrequency",
                "last_alcoholic_bev",
                "amount_per_day"
            };

            var validator = new DatabaseSchemaValidator();
            if (validator.ValidateTableSchema("social_hx_", columns.ToArray()))
            {
                // Prefixing after validation matters, because the validator is given plain column
                // names and the joined SQL needs qualified ones.
                columns = columns.Select(x => string.Format("h.{0}", x)).ToList();
                // The inner join adds p.marital_status and p.religion, which are not in the
                // validated list, and drops any history row whose person_id has no row in person.
                // Rows are returned newest first.
                string sql = string.Format(@"select {0}, p.marital_status, p.religion from [{1}] h inner join person p
                        on h.person_id = p.person_id
                        where {2} order by h.create_timestamp desc",
                    string.Join(", ", columns),
                    "social_hx_",
                    filter);

                IEnumerable<PatientSocialHistory> records;
                using (var ds = new DatabaseClient(
                    InstanceMgr.ProcessInstance,
                    Settings.MainDbDriver,
                    Settings.MainDbConnectionString))
                {
                    using (var sd = new SmartDataTable(sql, ds, param.ToArray()))
                    {
                        // EntityHelper binds the columns it can; the loop below fills in the enum
                        // and flag fields from the same rows.
                        records = new EntityHelper<PatientSocialHistory>(sd);
                        if (sd.Count > 0)
                        {
                            foreach (var row in sd)// done because entity helper cannot bind travelStates yet.
                            {
                                // The enc_id of each row is read as a Guid so that the row can be
                                // matched to its records.
                                var encId = row["enc_id"].GetSysGuidSafe();
                                var travelState = row["travelState"].GetInt32Safe();
                                var travelCountry = row["travelCountry"].GetInt32Safe();
                                var travelExposure = row["chk_travelexposure"].GetInt32Safe();
                                char tobacccoUsage;
                                // char.TryParse succeeds only for a one-character string. For
                                // null, empty or longer text it returns false and leaves the char
                                // as '\0'. The result is not checked, so '\0' then goes into the
                                // enum test below.
                                char.TryParse(row["tobacco_yes"].GetString(), out tobacccoUsage);
                                char alcoholUsage;
                                char.TryParse(row["alcohol_yes"].GetString(), out alcoholUsage);
                                char radon;
                                char.TryParse(row["radon"].GetString(), out radon);
                                char seatBeltsUsage;
                                char.TryParse(row["seat_belts"].GetString(), out seatBeltsUsage);

                                // The row's values are applied through Update to the records whose
                                // EncounterId equals the row's enc_id.
                                records.Where(r => r.EncounterId == encId).Update(r =>
                                {
                                    // The character code is compared with each numeric value of
                                    // the enum. A match casts the code to the enum; otherwise the
                                    // enum's default is used. Example: a stored 'Y' has code 89
                                    // and becomes a member only if some member has the value 89.
                                    r.TobaccoUsage = Enum.GetValues(typeof(TobaccoUsage)).Cast<int>().ToList()
                                    .Exists(e => e == tobacccoUsage) ? (TobaccoUsage)tobacccoUsage : default(TobaccoUsage);

                                    r.AlcoholUsage = Enum.GetValues(typeof(AlcoholUsage)).Cast<int>().ToList()
                                    .Exists(e => e == alcoholUsage) ? (AlcoholUsage)alcoholUsage : default(AlcoholUsage);

                                    r.RadonInHome = Enum.GetValues(typeof(RadonInHome)).Cast<int>().ToList()
                                        .Exists(e => e == radon) ? (RadonInHome)radon : default(RadonInHome);

                                    r.SeatBeltsUsage = Enum.GetValues(typeof(SeatBeltsUsage)).Cast<int>().ToList()
                                        .Exists(e => e == seatBeltsUsage) ? (SeatBeltsUsage)seatBeltsUsage : default(SeatBeltsUsage);

                                    // Each travel flag is true only when the column's integer
                                    // value is exactly 1; any other value gives false.
                                    r.TravelOutOfState = (travelState == 1);
                                    r.TravelOutOfCountry = (travelCountry == 1);
                                    r.TravelExposure = (travelExposure == 1);
                                });
                            }
                        }
                    }
                }

                // Keyed by EncounterId; two social history rows for one encounter would make
                // ToDictionary throw.
                result = records.ToDictionary(p => p.EncounterId);
            }
            else
            {
                LogManager.Error(
                    string.Format(
                        "Thread {0} Patient Social History data access - failed to validate {1} template schema, "
                            + "patient social history will not be available",
                        Thread.CurrentThread.ManagedThreadId.ToString(),
                        "social_hx_"));
            }

            LogManager.Trace("Thread " + Thread.CurrentThread.ManagedThreadId.ToString() + " Patient Social History data access done");

            return result;
        }

        /// <summary>
        /// Get the employment history of a patient from database.
        /// </summary>
        /// <param name="personId">
        /// ID of the patient to get the employment history data for.
        /// </param>
        /// <param name="enterpriseChart">
        /// Flag to indicate if the enterprise chart or local chart to be viewed.
        /// </param>
        public Dictionary<Guid, PatientEmploymentHistory> GetEmploymentHistory(Guid personId, bool enterpriseChart)
        {
            // Returns the person's employment rows keyed by UniqueId; the column comments below
            // show which property each column supplies.
            LogManager.Trace("Thread " + Thread.CurrentThread.ManagedThreadId.ToString() + " Fetching Patient Employment History");
            if (Session != null)
            {
                m_enterpriseId = Session.EnterpriseId;
                m_practiceId = Session.PracticeId;
            }

            var param = new List<SmartParam>();
            // The leading space keeps the condition apart from "where", and the doubled spaces in
            // the later fragments do no harm in SQL.
            var filter = " enterprise_id = @enterpriseId ";
            param.Add(new SmartParam("@enterpriseId", m_enterpriseId, ParameterDirection.Input));

            if (!enterpriseChart)
            {
                filter += " AND practice_id = @practiceId ";
                param.Add(new SmartParam("@practiceId", m_practiceId, ParameterDirection.Input));
            }

            filter += " AND person_id = @personId ";
            param.Add(new SmartParam("@personId", personId, ParameterDirection.Input));

            var result = new Dictionary<Guid, PatientEmploymentHistory>();
            // Used both for validation and as the SELECT list, so enterprise, practice and person
            // ids are selected too, alongside the mapped columns.
            var columnNames = new string[]
            {
                "enterprise_id",
                "practice_id",
                "person_id",
                 // 2 Column for description: PatientEmploymentHistory.Occupation
                 // and PatientEmploymentHistory.RetirementStatus
                "name",
                "mstr_list_item_desc",
                "txt_restrictions",
                "description",
                //Column for PatientEmploymentHistory.RetirementDate
                "retire_date",
                //Column for PatientEmploymentHistory.UniqueId
                "seq_no",
                //Column for PatientEmploymentHistory.PhoneNumber
                "phone",
                //Column for PatientEmploymentHistory.PhoneExtn
                "extention"
            };
            var tableName = "employment_dmp_";
            var validator = new DatabaseSchemaValidator();
            if (validator.ValidateTableSchema(tableName, columnNames))
            {
                // Rows are returned newest first by create_timestamp.
                string sql = string.Format("select {0} from [{1}] where {2} order by create_timestamp desc",
                    string.Join(", ", columnNames),
                    tableName,
                    filter);
                IEnumerable<PatientEmploymentHistory> records;
                using (var ds = new DatabaseClient(
                InstanceMgr.ProcessInstance,
                Settings.MainDbDriver,
                Settings.MainDbConnectionString))
                {
                    using (var sd = new SmartDataTable(sql, ds, param.ToArray()))
                    {
                        // EntityHelper maps the rows onto PatientEmploymentHistory objects, taking
                        // the key from seq_no.
                        records = new EntityHelper<PatientEmploymentHistory>(sd);
                    }
                }

                // ToDictionary throws if two records share a UniqueId.
                result = records.ToDictionary(p => p.UniqueId);
            }
            else
            {
                // On this path the thread id is formatted with the invariant culture, and the
                // message is logged at trace level.
                LogManager.Trace(
                    string.Format(
                        "Thread {0} Patient Employment History data access - failed to validate {1} template schema, "
                            + "patient employment history will not be available",
                        Thread.CurrentThread.ManagedThreadId.ToString(CultureInfo.InvariantCulture),
                        tableName));
            }

            LogManager.Trace("Thread " + Thread.CurrentThread.ManagedThreadId.ToString(CultureInfo.InvariantCulture)
                + " Patient Employment History data access done");

            return result;
        }

        /// <summary>
        /// Get Social Peds History
        /// </summary>
        /// <param name="personId">Patient Id</param>
        /// <param name="enterpriseChart">Enterprise Chart</param>
        /// <returns>PatientSocialPedsHistory</returns>
        public Dictionary<Guid, PatientSocialPedsHistory> GetSocialPedsHistory(Guid personId, bool enterpriseChart)
        {
            // Returns the person's pediatric and adolescent social history, one record per
            // encounter keyed by EncounterId, with animal fields joined from two other tables.
            LogManager.Trace("Thread " + Thread.CurrentThread.ManagedThreadId.ToString() + " Fetching Patient Social Peds/Adolescent History");
            if (Session != null)
            {
                m_enterpriseId = Session.EnterpriseId;
                m_practiceId = Session.PracticeId;
            }

            var param = new List<SmartParam>();
            // The h. alias qualifies the conditions because three tables are joined, and enc_id
            // appears in each of them.
            var filter = " h.enterprise_id = @enterpriseId ";
            param.Add(new SmartParam("@enterpriseId", m_enterpriseId, ParameterDirection.Input));

            if (!enterpriseChart)
            {
                filter += "AND h.practice_id = @practiceId ";
                param.Add(new SmartParam("@practiceId", m_practiceId, ParameterDirection.Input));
            }

            filter += "AND h.person_id = @personId ";
            param.Add(new SmartParam("@personId", personId, ParameterDirection.Input));

            var result = new Dictionary<Guid, PatientSocialPedsHistory>();
            // Checked against social_hx_peds_ in bare form, then prefixed with h. for the query.
            var columnsSocial = new List<string>()
            {
                "create_timestamp",
                "create_timestamp_tz",
                "created_by",
                "modify_timestamp",
                "modify_timestamp_tz",
                "modified_by",
                "enterprise_id",
                "practice_id",
                "person_id",
                "enc_id",
                "primary_residence",
                "secondary_res",
                "care_parent",
                "weeklyMother",
                "careFather",
                "weeklyFather",
                "care_grandparent",
                "weeklyGrandparents",
                "care_sibling",
                "weeklySibling",
                "care_nanny",
                "weeklyNanny",
                "care_daycare",
                "weeklyDaycare",
                "care_sitter",
                "weeklySitter",
                "daycareName",
                "passiveSmokeDetail",
                "parentOccupation1",
                "txt_prnt_guardian_1",
                "parentOccupation2",
                "txt_prnt_guardian_2",
                "parentRelationship",
                "relationFamilyFri",
                "relationTeacher",
                "relationFriend",
                "relationSexes",
                "relationsGeneral",
                "relationsConcerns",
                "relationSiblings",
                "home_neighborhood",
                "home_type",
                "home_age",
                "home_privacy",
                "home_safe",
                "water_well",
                "water_city",
                "water_chlorine",
                "fluoridated",
                "home_lead",
                "helmet",
                "schoolName",
                "schoolLevel",
                "gradesEarned",
                "learningDisab",
                "learnDisability",
                "specialNeeds",
                "specialNeedsType",
                "giftProgram",
                "school_grade_level",
                "opt_repeated_grades",
                "txt_repeated_grade",
                "txt_repeated_grade_detail",
                "opt_suspended",
                "txt_suspended_detail",
                "opt_like_school",
                "opt_truancy",
                "sleep_naps",
                "sleep_parents",
                "sleepQuality",
                "sleep_adequate",
                "sleepNightmares",
                "exerciseHrsDay",
                "tvPerDay"
            };

            // Selected without a prefix in the joined query; this list is validated against
            // symptom_master2_.
            var columnRos = new List<string>()
            {
                "animals_at_home"
            };

            // Also selected without a prefix; this list is validated against ros_allergic_.
            var columnSymptom = new List<string>()
            {
                "animals_home1",
                "animals_home2"
            };

            var validator = new DatabaseSchemaValidator();
            // All three checks must pass. If any one fails, no query runs, the result stays empty,
            // and the log names only social_hx_peds_.
            if (validator.ValidateTableSchema("social_hx_peds_", columnsSocial.ToArray()) &&
                validator.ValidateTableSchema("symptom_master2_", columnRos.ToArray()) &&
                validator.ValidateTableSchema("ros_allergic_", columnSymptom.ToArray()))
            {
                columnsSocial = columnsSocial.Select(x => string.Format("h.{0}", x)).ToList();

                // The left joins keep every social history row even when an encounter has no row
                // in the other tables, and the joined columns are then null. Unprefixed joined
                // columns depend on their names appearing in only one of the three tables.
                string sql = string.Format(@"select {0}, {1}, {2}  from [{3}] h left join [{4}] sm
                        on h.enc_id  = sm.enc_id
                        left join [{5}] ra
                        on h.enc_id = ra.enc_id
                        where {6} order by h.create_timestamp desc",
                    string.Join(", ", columnsSocial),
                    string.Join(", ", columnRos),
                    string.Join(", ", columnSymptom),
                    "social_hx_peds_",
                    "symptom_master2_",
                    "ros_allergic_",
                    filter);

                IEnumerable<PatientSocialPedsHistory> records;
                using (var ds = new DatabaseClient(
                    InstanceMgr.ProcessInstance,
                    Settings.MainDbDriver,
                    Settings.MainDbConnectionString))
                {
                    using (var sd = new SmartDataTable(sql, ds, param.ToArray()))
                    {
                        // EntityHelper maps the columns it can; the loop below builds the child
                        // care dictionary from the same rows.
                        records = new EntityHelper<PatientSocialPedsHistory>(sd);
                        if (sd.Count > 0)
                        {
                            foreach (var row in sd)// done because entity helper cannot bind ChildCareProvidersDaysPerWeek yet.
                            {
                                var encId = row["enc_id"].GetSysGuidSafe();
                                // A fresh dictionary is built for each row, so records from
                                // different rows never share one.
                                var childCareProvidersDaysPerWeek = new Dictionary<ChildCareProvider, int>();

                                var strCareParent = row["care_parent"].GetString();
                                // A provider is added only when its flag column holds the
                                // provider's enum name, compared without regard to case; its
                                // weekly column then gives the count. Example: care_parent
                                // "mother" with weeklyMother 3 adds Mother with 3, while an empty
                                // care_parent adds nothing. Each provider is checked once per row,
                                // so Add never meets a duplicate key.
                                if ((!string.IsNullOrEmpty(strCareParent)) && (string.Compare(strCareParent, ChildCareProvider.Mother.ToString(), true) == 0))
                                    childCareProvidersDaysPerWeek.Add(ChildCareProvider.Mother, row["weeklyMother"].GetInt32Safe());

                                var strCareFather = row["careFather"].GetString();
                                if ((!string.IsNullOrEmpty(strCareFather)) && (string.Compare(strCareFather, ChildCareProvider.Father.ToString(), true) == 0))
                                    childCareProvidersDaysPerWeek.Add(ChildCareProvider.Father, row["weeklyFather"].GetInt32Safe());

                                var strCareGrandparent = row["care_grandparent"].GetString();
                                if ((!string.IsNullOrEmpty(strCareGrandparent)) && (string.Compare(strCareGrandparent, ChildCareProvider.Grandparent.ToString(), true) == 0))
                                    childCareProvidersDaysPerWeek.Add(ChildCareProvider.Grandparent, row["weeklyGrandparents"].GetInt32Safe());

                                var strCareSibling = row["care_sibling"].GetString();
                                if ((!string.IsNullOrEmpty(strCareSibling)) && (string.Compare(strCareSibling, ChildCareProvider.Sibling.ToString(), true) == 0))
                                    childCareProvidersDaysPerWeek.Add(ChildCareProvider.Sibling, row["weeklySibling"].GetInt32Safe());

                                var strCareNanny = row["care_nanny"].GetString();
                                if ((!string.IsNullOrEmpty(strCareNanny)) && (string.Compare(strCareNanny, ChildCareProvider.Nanny.ToString(), true) == 0))
                                    childCareProvidersDaysPerWeek.Add(ChildCareProvider.Nanny, row["weeklyNanny"].GetInt32Safe());

                                var strCareDaycare = row["care_daycare"].GetString();
                                if ((!string.IsNullOrEmpty(strCareDaycare)) && (string.Compare(strCareDaycare, ChildCareProvider.Daycare.ToString(), true) == 0))
                                    childCareProvidersDaysPerWeek.Add(ChildCareProvider.Daycare, row["weeklyDaycare"].GetInt32Safe());

                                var strCareSitter = row["care_sitter"].GetString();
                                if ((!string.IsNullOrEmpty(strCareSitter)) && (string.Compare(strCareSitter, ChildCareProvider.Sitter.ToString(), true) == 0))
                                    childCareProvidersDaysPerWeek.Add(ChildCareProvider.Sitter, row["weeklySitter"].GetInt32Safe());

                                // The row's dictionary is assigned through Update to the records
                                // whose EncounterId equals the row's enc_id.
                                records.Where(r => r.EncounterId == encId).Update(r => r.ChildCareProvidersDaysPerWeek = childCareProvidersDaysPerWeek);
                            }
                        }
                    }
                }

                // Keyed by EncounterId; more than one history row for an encounter, including
                // extra rows produced by the joins, would make ToDictionary throw.
                result = records.ToDictionary(p => p.EncounterId);
            }
            else
            {
                // This branch runs when any of the three checks fails, and it is logged at trace
                // level.
                LogManager.Trace(
                    string.Format(
                        "Thread {0} Patient Social Peds History data access - failed to validate {1} template schema, "
                            + "patient social peds history will not be available",
                        Thread.CurrentThread.ManagedThreadId.ToString(),
                        "social_hx_peds_"));
            }

            LogManager.Trace("Thread " + Thread.CurrentThread.ManagedThreadId.ToString() + " Patient Social Peds History data access done");

            return result;
        }
        #endregion Public Methods
    }
}

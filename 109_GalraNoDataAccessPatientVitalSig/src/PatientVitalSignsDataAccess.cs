/*
 * Reads, writes and derives patient vital-sign records for the vital-signs template table and
 * several neighbouring clinical tables, all through parameterised SQL on a DatabaseClient. Before
 * touching any table, each public read checks the needed columns with DatabaseSchemaValidator and
 * falls back to null, false, 0, 18 or an empty dictionary when the check fails. The read path
 * queries the vitals rows, maps them into contract objects, then merges each row with EntityHelper
 * output and with per-encounter lookups (gestational weeks, LMP, menopausal stage), each run on a
 * connection of its own. The write path chooses insert or update by seq_no, then upserts the
 * per-encounter side tables and may add a template row plus an audit row. Dates move between
 * DateTime, yyyyMMdd strings and MM/dd/yyyy strings through the private date helpers near the end.
 */
using GalraNo.Contract.PatientVitalSigns;
using GalraNo.Data;
using GalraNo.iFX.Cache;
using GalraNo.iFX.Core;
using GalraNo.iFX.Data;
using GalraNo.iFX.Data.Entity;
using GalraNo.iFX.Data.Schema;
using RenvoVo.Server;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Text;
using System.Threading;
using GalraNo.Core;
using GalraNo.Core.Logging;
using static GalraNo.Data.DBCommand;

namespace GalraNo.DataAccess.PatientVitalSigns
{
    /// <summary>
    /// The class keeps one piece of instance state, the vitalsColumnNames dictionary, which
    /// GetVitalSigns fills through GetVitalsPrefColumnNames before it queries. Every public read
    /// opens and disposes its own DatabaseClient. The write path receives its client from Add,
    /// either one it created itself or one taken from a running smart transaction.
    /// base.Session.UserId, inherited from InProcServiceBase, supplies the created_by and
    /// modified_by values written by every insert and update here.
    /// </summary>
    [InProcServiceBehavior]  // Beware: This attribute is required for investigation purpose in the Logging System
    [IxlaTra] // Tell about a service that is available on mobile
    public class PatientVitalSignsDataAccess : InProcServiceBase, IPatientVitalSignsDataAccess
    {
        /// <summary>
        /// Returns the person's vitals rows, newest measurement first, or null when the base column
        /// set fails validation. The work runs in steps: validate columns, build the WHERE fragment
        /// and its parameters, join to patient_encounter and read the rows, map the plain numeric
        /// columns, then join with EntityHelper output on SequenceNumber to fill the remaining
        /// fields and run three per-encounter lookups for each row. When enterpriseChart is true
        /// the practice filter is dropped, so rows from every practice in the enterprise come back
        /// and practiceId is ignored.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<GalraNo.Contract.PatientVitalSigns.PatientVitalSigns> GetVitalSigns(Guid personId, bool enterpriseChart, string enterpriseId, string practiceId)
        {
            Logger.Trace("Thread " + Thread.CurrentThread.ManagedThreadId.ToString() + " Fetching Patient Vital Signs");
            // Reads always target this fixed table. AddVitals, UpdateVitals and
            // IsVitalRecordExists instead use the table named by the TemplateTable universal
            // preference, so reads and writes reach the same rows only when that preference names
            // this same table.
            const string templateTableName = "vital_signs_";

            // Fills the vitalsColumnNames field from universal preferences. The DynamicColumnName
            // helpers read that field; the query built below uses only the explicit selectColumns
            // list.
            GetVitalsPrefColumnNames();
                              
            // ValidateTableSchema must accept every name in this list, or the method returns null.
            // Each name is later prefixed with the table alias and read back by its bare name in
            // the row mapping, so renaming a column here also requires renaming its indexer key
            // below.
            List<string> selectColumns = new List<string> { "seq_no", "enc_id", "enterprise_id", "practice_id", "person_id", "measured_by",
                "vitalSignsDate", "BMI_calc", "bp_systolic", "bp_diastolic", "pulse_rate", "pulse_pattern_2", "temp_deg_C", "temp_deg_F", "temp_targt_site_cd" ,
                "bp_display", "respiration_rate", "weight_lb", "weight_oz", "wt_kg_graph", "weight_context", "height_in",
                "height_cm", "height_ft", "ht_in_graph", "height_method", "height_date", "body_surface_area", "painScoreDisplay", "txt_pain_method", "HAQ_Score", "sp_o2_dtl", "txt_pulse_ox_amb", "spO2Timing", "FiO2",
                "txt_Fio2_room_air", "txt_02LPM", "Fio2_delivery_method", "neck_circ_in", "neck_circ_cm", "waist_circ_in", "waist_circ_cm", "hip_circ_in", "hip_circ_cm",
                "head_circ_in", "head_circ_cm", "waist_hip_ratio", "bp_body_position_2", "bp_target_site_cd", "BP_target_side", "bp_method", "bp_cuff_size", 
                "peakFlow", "peakFlowTiming", "peakFlowMethod", "comments"
            };

            DatabaseSchemaValidator validator = new DatabaseSchemaValidator();
            // Stays null when validation fails, so callers get null rather than an empty list for
            // a table that lacks the required columns.
            List<GalraNo.Contract.PatientVitalSigns.PatientVitalSigns> vitalSignsList = null;
            if (validator.ValidateTableSchema(templateTableName, selectColumns.ToArray()))
            {
                // This six-column set also appears in Is57DBNewColumnsAllowed, AddVitals and
                // UpdateVitals. All four copies must list the same columns, or reads and writes
                // will disagree on whether the newer cuff-size and oxygen columns are in use.
                string visitalsClmns = "bp_cuff_size1, bp_cuff_size2, bp_cuff_size3, bp_cuff_size4, txt_ox_lpm, opt_O2_sat";
                string [] additinalVitalsClmns = visitalsClmns.Split(',').Select(s => s.Trim()).ToArray();

                // The optional columns are added all together or not at all. If the validator
                // rejects any one of them, none are selected, and the BPCuffSize and pulse-ox rate
                // fields are copied from whatever EntityHelper yields without them.
                if (validator.ValidateTableSchema(templateTableName, additinalVitalsClmns))
                {
                    selectColumns.AddRange(additinalVitalsClmns);
                }

                //setting up template table alias
                const string templateTableAlias = "v";

                // Collects the parameters in the same order their placeholders are appended to the
                // WHERE fragment below. Only enterprise and person are always present; practice is
                // added conditionally.
                List<SmartParam> sqlParams = new List<SmartParam>();

                //conditions to retrieve data
                string query = string.Format(" {0}.[enterprise_id] = @enterpriseId ", templateTableAlias);
                sqlParams.Add(new SmartParam("@enterpriseId", enterpriseId, ParameterDirection.Input));
                query += string.Format(" AND  {0}.[person_id] = @personId ", templateTableAlias);
                sqlParams.Add(new SmartParam("@personId", personId, ParameterDirection.Input));

                // With enterpriseChart false the practice condition narrows the result to one
                // practice. With true, @practiceId is never declared, which is why its parameter
                // is added inside the same branch as its condition.
                if (!enterpriseChart)
                {
                    query += string.Format(" AND {0}.[practice_id] = @practiceId ", templateTableAlias);
                    sqlParams.Add(new SmartParam("@practiceId", practiceId, ParameterDirection.Input));
                }

                //Executing query
                using (DatabaseClient client = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                {
                    // Rewrites each column to alias-qualified, bracketed form. For example, seq_no
                    // becomes v.[seq_no], which keeps the names unambiguous once patient_encounter
                    // is joined in, since that table also has an enc_id column.
                    selectColumns = selectColumns.Select(x => string.Format("{0}.[{1}]", templateTableAlias, x)).ToList();//Add Alias
                    string selectClmns = string.Join(", ", selectColumns);

                    // Slots: {0} column list, {1} table, {2} WHERE fragment, {3} sort column, {4}
                    // alias. The inner join drops any vitals row whose enc_id has no
                    // patient_encounter row. The SQL sort is by the stored date only; the final
                    // in-memory sort below also uses the time of day.
                    query = string.Format(
                        @"SELECT {0}, pe.enc_timestamp, pe.enc_timestamp_tz FROM {1} {4} inner join 
                                          patient_encounter pe on pe.enc_id = {4}.enc_id
                                          WHERE {2} ORDER BY {4}.[{3}] DESC",
                        selectClmns,
                        templateTableName,
                        query,
                        "vitalSignsDate", templateTableAlias);

                    //Execute query
                    using (SmartDataTable dt = new SmartDataTable(query, client, sqlParams.Copy().ToArray()))
                    {
                        // Maps each row into a contract object. The two encounter fields each call
                        // GetEncounterTimesZone: once asking for the localized date, which is
                        // turned to a string and parsed back with DateTime.Parse, and once asking
                        // for the zone abbreviation. MeasurementDate runs one more query per row
                        // through GetMeasurementDateWithTime to add the stored vitalSignsTime to
                        // the date, so a list of n rows costs n extra round trips on this client.
                        vitalSignsList = dt.Select(vst =>
                            new GalraNo.Contract.PatientVitalSigns.PatientVitalSigns
                            {
                                SequenceNumber = vst["seq_no"].GetSysGuid(),

                                EncounterId = vst["enc_id"].GetSysGuid(),
                                EncounterTimestamp = DateTime.Parse(GetEncounterTimesZone(client, vst["enc_timestamp"].GetDateTimeSafe(), vst["enc_timestamp_tz"].GetInt32Safe(), false).ToString()),
                                EncounterTimeZoneAbbreviation = GetEncounterTimesZone(client, vst["enc_timestamp"].GetDateTimeSafe(), vst["enc_timestamp_tz"].GetInt32Safe(), true).ToString(), //To build timezone
                                BodySurfaceArea = vst["body_surface_area"].GetNullableDouble(), //Taken in MM systems only
                                HaqScore = vst["HAQ_Score"].GetNullableDouble(),
                                WaistHipRatio = vst["waist_hip_ratio"].GetNullableDouble(),
                                BMI = vst["BMI_calc"].GetNullableDouble(), //[PBI 80552] [Task 83142] Vitals: Get the BMI the same way as the rest of the Vital data.

                                TempratureC = vst["temp_deg_C"].GetNullableDouble(),
                                TempratureF = vst["temp_deg_F"].GetNullableDouble(),
                                Height_Cm = vst["height_cm"].GetNullableDouble(),
                                Height_Ft = vst["height_ft"].GetNullableDouble(),
                                Height_In = vst["height_in"].GetNullableDouble(),
                                Height_In_Graph = vst["ht_in_graph"].GetNullableDouble(),
                                Weight_Kg = vst["wt_kg_graph"].GetNullableDouble(),
                                Weight_Lb = vst["weight_lb"].GetNullableDouble(),
                                Weight_Oz = vst["weight_oz"].GetNullableDouble(),
                                NeckCircumference_Cm = vst["neck_circ_cm"].GetNullableDouble(),
                                NeckCircumference_In = vst["neck_circ_in"].GetNullableDouble(),
                                WaistCircumference_Cm = vst["waist_circ_cm"].GetNullableDouble(),
                                WaistCircumference_In = vst["waist_circ_in"].GetNullableDouble(),
                                HipCircumference_Cm = vst["hip_circ_cm"].GetNullableDouble(),
                                HipCircumference_In = vst["hip_circ_in"].GetNullableDouble(),
                                HeadCircumference_Cm = vst["head_circ_cm"].GetNullableDouble(),
                                HeadCircumference_In = vst["head_circ_in"].GetNullableDouble(),

                                // 112451 timestamp won't be displaying the actual record created time
                                MeasurementDate = GetMeasurementDateWithTime(client, templateTableName, vst["seq_no"].GetSysGuid(), vst["vitalSignsDate"].GetDateTimeSafe())
                            }).ToList();

                        // Builds entity objects from the same data table. Their properties supply
                        // the remaining fields in the join below, which pairs them with the mapped
                        // objects by SequenceNumber.
                        EntityHelper<GalraNo.Contract.PatientVitalSigns.PatientVitalSigns> entityHelper = new EntityHelper<GalraNo.Contract.PatientVitalSigns.PatientVitalSigns>(dt);

                        // Pairs every mapped object with every entity object that has an equal
                        // SequenceNumber. Rows with no match are dropped, and duplicate sequence
                        // numbers multiply: two rows sharing one seq_no produce four results.
                        // Sorting by MeasurementDate, which includes the time of day, orders
                        // readings taken on the same day, something the SQL ORDER BY on the date
                        // column cannot do.
                        vitalSignsList = (from vs in vitalSignsList
                                          join r in entityHelper
                                          on vs.SequenceNumber equals r.SequenceNumber
                                          select vs.Copy(v => {

                                              // Each of these three calls validates its own table
                                              // and opens and disposes a DatabaseClient of its
                                              // own, so every returned row costs three more
                                              // connections beyond the shared client. They are
                                              // keyed by the row's encounter and the requested
                                              // person.
                                              v.GestationalAge = this.GetGestationalWeeks(v.EncounterId, personId);
                                              v.LMP = this.GetLMP(v.EncounterId, personId);
                                              v.MenopausalStage = this.GetMenopausalStage(v.EncounterId, personId);

                                              // From here on, fields are taken from the
                                              // EntityHelper object r rather than from the
                                              // hand-written mapping above. Any field set in both
                                              // places would end up with r's value.
                                              v.MeasuredBy = r.MeasuredBy;

                                              v.TempratureSite = r.TempratureSite;

                                              v.DiastolicBloodPressure = r.DiastolicBloodPressure;
                                              v.SystolicBloodPressure = r.SystolicBloodPressure;
                                              v.PulseRate = r.PulseRate;
                                              v.PulsePattern = r.PulsePattern;
                                              v.BloodPressureDisplay = r.BloodPressureDisplay;
                                              v.RespirationRate = r.RespirationRate;
                                              v.WeightContext = r.WeightContext;

                                              v.HeightMethod = r.HeightMethod;

                                              // Normalises the height date to MM/dd/yyyy through
                                              // GetDate. Unparseable input becomes an empty
                                              // string, and an exception inside GetDate becomes
                                              // null.
                                              v.HeightDate = GetDate(r.HeightDate);

                                              v.PainScoreDisplay = r.PainScoreDisplay;
                                              v.PainScoreMethod = r.PainScoreMethod;

                                              v.PulseOxRest = r.PulseOxRest;
                                              v.PulseOxAmb = r.PulseOxAmb;
                                              v.PulseOxTiming = r.PulseOxTiming;
                                              v.PulseOxRoomAir = r.PulseOxRoomAir;
                                              v.PulseOxRate = r.PulseOxRate;
                                              v.FiO2 = r.FiO2;
                                              v.Fio2RoomAir = r.Fio2RoomAir;
                                              v.Lpm = r.Lpm;
                                              v.Fio2DeliveryMethod = r.Fio2DeliveryMethod;

                                              v.BloodPressurePosition = r.BloodPressurePosition;
                                              v.BloodPressureSide = r.BloodPressureSide;
                                              v.BloodPressureSite = r.BloodPressureSite;
                                              v.BloodPressureMethod = r.BloodPressureMethod;
                                              v.BloodPressureCuffSize = r.BloodPressureCuffSize;
                                              // These four cuff sizes come from the optional
                                              // column set. They have values only when the
                                              // optional-column check above added those columns to
                                              // the SELECT.
                                              v.BPCuffSize1 = r.BPCuffSize1;
                                              v.BPCuffSize2 = r.BPCuffSize2;
                                              v.BPCuffSize3 = r.BPCuffSize3;
                                              v.BPCuffSize4 = r.BPCuffSize4;

                                              v.PeakFlow = r.PeakFlow;
                                              v.PeakFlowMethod = r.PeakFlowMethod;
                                              v.PeakFlowTiming = r.PeakFlowTiming;


                                              v.Comments = r.Comments;

                                              return v;
                                          })).OrderByDescending(r => r.MeasurementDate).ToList();
                    }
                }
                // Reached only after the schema check passed. The list can still be empty when no
                // rows match the person, enterprise and optional practice filters.
                return vitalSignsList;
            }
            
            // The schema-failure path: the trace records why, and vitalSignsList is still null
            // here.
            Logger.Trace("Thread " + Thread.CurrentThread.ManagedThreadId.ToString() + " Patient vitals data access - failed template schema validation, vitals information will not be available");
            return vitalSignsList;
        }

        /// <summary>
        /// Saves one vitals record together with its per-encounter side data. A Guid.Empty
        /// transaction id means the work runs on a fresh connection that is disposed afterwards.
        /// Any other id takes the connection registered for that smart transaction, so the writes
        /// join the caller's unit of work.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public void Add(GalraNo.Contract.PatientVitalSigns.PatientVitalSigns vitalSign, Guid smartTransactionId)
        {
            // Builds a trace prefix from the thread id, the declaring namespace and the method
            // name, found by reflection at run time.
            var currentMethod = MethodBase.GetCurrentMethod();
            var logMessage = "Thread " + Thread.CurrentThread.ManagedThreadId.ToString() + " " + currentMethod.DeclaringType.Namespace + "." + currentMethod.Name + " ";
            Logger.Trace(logMessage + "start");
            // Guid.Empty is the signal that there is no surrounding smart transaction.
            if (smartTransactionId == Guid.Empty)
            {
                // The using block disposes this client once AddVitalSigns returns or throws.
                using (DatabaseClient client = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                {
                    this.AddVitalSigns(client, vitalSign);
                }        
            }
            else
            {
                // The client from SmartTransactionManager is not wrapped in using, so it stays
                // open for the transaction that owns it.
                this.AddVitalSigns(SmartTransactionManager.GetDatabaseClient(smartTransactionId), vitalSign);
            }
        }

        /// <summary>
        /// Returns true only when the chosen source holds exactly the string Y. Lowercase y, N, an
        /// empty value, no row, or neither table having its column all give false.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public bool GetDiabeticFlag(Guid personId)
        {
            bool isDiabetic = false;
            string query = string.Empty;
            DatabaseSchemaValidator validator = new DatabaseSchemaValidator();

            // master_im_ is preferred. When both tables carry their flag column, patient_ is never
            // consulted.
            if (validator.ValidateTableSchema("master_im_", new string[] { "chk_diabetic_flag" }))
            {
                // Several master_im_ rows can exist per person, so the newest one by
                // create_timestamp decides.
                query = @"select top 1 chk_diabetic_flag from master_im_ where person_id = @person_id order by create_timestamp desc";
            }
            else if (validator.ValidateTableSchema("patient_", new string[] { "DiabeticFlag" }))
            {
                // This fallback has no ORDER BY. If patient_ holds more than one row for the
                // person, the row used is whichever the database returns first.
                query = "SELECT DiabeticFlag from patient_ where person_id = @person_id";
            }

            if (!string.IsNullOrEmpty(query))
            {
                using (DatabaseClient client = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                {
                    // Binds the person id as a uniqueidentifier so the comparison with person_id
                    // is typed.
                    SmartValue result = client.ExecuteSmartValue(query, new SmartParam("@person_id", personId, GalraNo.Data.DBCommand.DbDataTypes.UniqueIdenNullActual, ParameterDirection.Input));

                    if (result != null && result.Value != null)
                    {
                        // The comparison is ordinal and case-sensitive.
                        isDiabetic = result.Value.ToString().Equals("Y");
                    }
                }
            }

            return isDiabetic;
        }

        /// <summary>
        /// Returns the most recent complete height for pre-filling a new entry. When the schema
        /// check fails the dictionary is empty. Otherwise it always holds the three keys
        /// CentiMeters, Feet and Inches, with null values when no qualifying row exists.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public Dictionary<string, double?> GetCarriedForwardHeight(Guid personId, string enterpriseId, string practiceId)
        {
            Dictionary<string, double?> carriedforwardHeight = new Dictionary<string, double?>();
            var currentMethod = MethodBase.GetCurrentMethod();
            var logMessage = "Thread " + Thread.CurrentThread.ManagedThreadId.ToString() + " " + currentMethod.DeclaringType.Namespace + "." + currentMethod.Name + " ";
            Logger.Trace(logMessage + "start");

            string query = string.Empty;
            DatabaseSchemaValidator validator = new DatabaseSchemaValidator();

            // All three height columns must exist. Without them the method returns the empty
            // dictionary rather than three null entries.
            if (validator.ValidateTableSchema("vital_signs_", new string[] { "height_cm", "height_in", "height_ft" }))
            {
                // Only rows where all three height units are non-null qualify, so a reading
                // recorded only in centimetres is skipped. Unlike GetVitalSigns, the practice
                // filter is always applied here.
                query = @"SELECT  top 1 height_cm , height_in, height_ft FROM vital_signs_ WHERE person_id = @person_id and enterprise_id=@enterprise_id and practice_id=@practice_id and height_cm is not NULL and height_in is not NULL and height_ft is not NULL ORDER BY vitalSignsDate desc";

                List<SmartParam> sqlParams = new List<SmartParam>();
                sqlParams.Add(new SmartParam("@person_id", personId, GalraNo.Data.DBCommand.DbDataTypes.UniqueIdenNullActual, ParameterDirection.Input));
                sqlParams.Add(new SmartParam("@enterprise_id", enterpriseId, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input));
                sqlParams.Add(new SmartParam("@practice_id", practiceId, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input));
                using (DatabaseClient client = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                {
                    using (SmartDataTable getHeightTable = new SmartDataTable(query, client, sqlParams.Copy().ToArray()))
                    {
                        // Each key is added exactly once per call. getHeightTable.Count > 0 guards
                        // the [0] index, so an empty result gives null values instead of an
                        // exception.
                        carriedforwardHeight.Add("CentiMeters", getHeightTable.Count > 0 ? getHeightTable[0]["height_cm"].GetNullableDouble() : (double?)null);
                        carriedforwardHeight.Add("Feet", getHeightTable.Count > 0 ? getHeightTable[0]["height_ft"].GetNullableDouble() : (double?)null);
                        carriedforwardHeight.Add("Inches", getHeightTable.Count > 0 ? getHeightTable[0]["height_in"].GetNullableDouble() : (double?)null);
                    }
                }

            }

            return carriedforwardHeight;
        }

        // 77989 - Fix - Pre fill height date with last measured height
        [OperationBehavior(TransactionScopeRequired = false)]
        public string GetLastMeasuredHeightDate(Guid personId, string enterpriseId, string practiceId)
        {

            new Dictionary<string, double?>();
            var currentMethod = MethodBase.GetCurrentMethod();
            var logMessage = "Thread " + Thread.CurrentThread.ManagedThreadId.ToString() + " " + currentMethod.DeclaringType.Namespace + "." + currentMethod.Name + " ";
            Logger.Trace(logMessage + "start");

            // Finds the date of the person's most recent height reading in two steps. It first
            // tries the explicit height_date column; if that yields nothing, it uses the row's
            // vitalSignsDate. The found value is reformatted to MM/dd/yyyy through GetDate. It
            // returns null when the schema check fails or neither query finds a value.
            DatabaseSchemaValidator validator = new DatabaseSchemaValidator();

            if (validator.ValidateTableSchema("vital_signs_", new string[] { "height_cm", "height_in", "height_ft", "vitalSignsDate" }))
            {
                 // A row qualifies if any one height unit is present. Ties on height_date are
                 // broken by the newest modify_timestamp.
                 var query = @"SELECT top 1 height_date FROM vital_signs_ WHERE person_id = @person_id and enterprise_id=@enterprise_id and practice_id=@practice_id and (height_ft is not NULL or height_in is not NULL or height_m is not NULL or height_cm is not NULL ) ORDER BY height_date DESC, modify_timestamp DESC";

                List<SmartParam> sqlParams = new List<SmartParam>();
                sqlParams.Add(new SmartParam("@person_id", personId, GalraNo.Data.DBCommand.DbDataTypes.UniqueIdenNullActual, ParameterDirection.Input));
                sqlParams.Add(new SmartParam("@enterprise_id", enterpriseId, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input));
                sqlParams.Add(new SmartParam("@practice_id", practiceId, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input));
                using (DatabaseClient client = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                {
                    SmartValue lastMeasuredHeightDate = client.ExecuteSmartValue(query, sqlParams.ToArray());

                    // Covers both no row at all and a row whose height_date is empty. In either
                    // case the second query uses the measurement date instead.
                    if (lastMeasuredHeightDate == null || string.IsNullOrEmpty(lastMeasuredHeightDate.ToString()))

                    {
                        // Same filter as the first query, but it returns and sorts by
                        // vitalSignsDate. This gives a date whenever some row holds a height in
                        // any unit.
                        query = @"SELECT top 1 vitalSignsDate FROM vital_signs_ WHERE person_id = @person_id and enterprise_id=@enterprise_id and practice_id=@practice_id and (height_ft is not NULL or height_in is not NULL or height_m is not NULL or height_cm is not NULL ) ORDER BY vitalSignsDate DESC, modify_timestamp DESC";
                        // The parameter list is cleared and rebuilt with the same three values
                        // before the second query runs on the same client.
                        sqlParams.Clear();
                        sqlParams.Add(new SmartParam("@person_id", personId, GalraNo.Data.DBCommand.DbDataTypes.UniqueIdenNullActual, ParameterDirection.Input));
                        sqlParams.Add(new SmartParam("@enterprise_id", enterpriseId, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input));
                        sqlParams.Add(new SmartParam("@practice_id", practiceId, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input));
                        lastMeasuredHeightDate = client.ExecuteSmartValue(query, sqlParams.ToArray());
                    }

                    if (lastMeasuredHeightDate != null && lastMeasuredHeightDate.Value != null)
                    {
                        // GetDate accepts both separator-formatted dates and the eight-character
                        // yyyyMMdd form. The latter falls through to its substring branch when
                        // DateTime.TryParse rejects it.
                        return GetDate(lastMeasuredHeightDate.Value.ToString());
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the paediatric age limit taken from the newest configuration row, or 18 when the
        /// column is missing, no row exists, or the value is empty.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public int GetPedsAge()
        {
            int age = 18;
            DatabaseSchemaValidator validator = new DatabaseSchemaValidator();

            if (validator.ValidateTableSchema("ngkbm_config_", new string[] { "txt_peds_age" }))
            {
                // The subquery picks the row with the greatest create_timestamp, so older
                // configuration rows are ignored.
                string query = "select txt_peds_age from ngkbm_config_ where create_timestamp = (select max(create_timestamp)from ngkbm_config_)";

                using (DatabaseClient client = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                {
                    SmartValue result = client.ExecuteSmartValue(query);

                    if (result != null && result.Value != null)
                    {
                        string txt_peds_age = result.Value.ToString();

                        if (!string.IsNullOrEmpty(txt_peds_age))
                        {
                            // Only the first space-separated token counts. A stored 12 years gives
                            // 12. If that token is not an integer, int.TryParse writes 0 into age,
                            // so the method returns 0 rather than 18.
                            string[] arr = txt_peds_age.Split(' ');
                            if (arr.Length > 0)
                            {
                                int.TryParse(arr[0], out age);
                            }
                        }
                    }
                }
            }

            return age;
        }

        /// <summary>
        /// Returns the gestational weeks recorded in birth_hx_ for one encounter and person. It
        /// gives 0 when the column is missing, no row exists, the value is null, or the value is
        /// not an integer, because int.TryParse writes 0 on failure. GetVitalSigns calls it once
        /// per returned row, and each call opens its own connection.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public int GetGestationalWeeks(Guid encounterId, Guid personId)
        {
            int gestWeeks = 0;

            DatabaseSchemaValidator validator = new DatabaseSchemaValidator();                        
            
            if (validator.ValidateTableSchema("birth_hx_", new string[] { "gest_weeks" }))
            {
                // Matches on both encounter and person, so a birth_hx_ row for the same encounter
                // under another person id is not returned.
                string query = "select gest_weeks from birth_hx_ where enc_id = @enc_id and person_id = @person_id";

                using (DatabaseClient client = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                {
                    List<SmartParam> sqlParams = new List<SmartParam>()
                    {
                        new SmartParam("@enc_id", encounterId, GalraNo.Data.DBCommand.DbDataTypes.UniqueIdenNullActual, ParameterDirection.Input),
                        new SmartParam("@person_id", personId, GalraNo.Data.DBCommand.DbDataTypes.UniqueIdenNullActual, ParameterDirection.Input)
                    };

                    SmartValue result = client.ExecuteSmartValue(query, sqlParams.ToArray());

                    if (result != null && result.Value != null)
                    {
                        // A value such as 38 parses to 38. Text with a fraction or other
                        // characters leaves gestWeeks at 0.
                        int.TryParse(result.Value.ToString(), out gestWeeks);
                    }
                }
            }
            else
            {
                Logger.Trace("Thread " + Thread.CurrentThread.ManagedThreadId.ToString() + "GetGestationalWeeks PatientVitalSigns data access - failed to validate birth_hx_ template schema, GestationalWeeks data will not be available");
            }

            Logger.Trace("Thread " + Thread.CurrentThread.ManagedThreadId.ToString() + " GetGestationalWeeks data access done");
            return gestWeeks;
        }

        /// <summary>
        /// Returns the LMP stored in ros_gyn_ for one encounter and person, reformatted to
        /// MM/dd/yyyy by GetDate. It returns null when the column is missing or no value exists.
        /// AddUpdateLMP writes this column as yyyyMMdd, which GetDate turns back to MM/dd/yyyy
        /// through its eight-character branch when TryParse rejects the digits.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public string GetLMP(Guid encounterId, Guid personId)
        {
           DatabaseSchemaValidator validator = new DatabaseSchemaValidator();

            if (validator
                .ValidateTableSchema("ros_gyn_", new string[] { "LMP" }))
            {
                // Like the gestational lookup, it filters on both encounter and person.
                string query = "select LMP from ros_gyn_ where enc_id = @enc_id and person_id = @person_id";

                using (DatabaseClient client = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                {
                    List<SmartParam> sqlParams = new List<SmartParam>()
                    {
                        new SmartParam("@enc_id", encounterId, GalraNo.Data.DBCommand.DbDataTypes.UniqueIdenNullActual, ParameterDirection.Input),
                        new SmartParam("@person_id", personId, GalraNo.Data.DBCommand.DbDataTypes.UniqueIdenNullActual, ParameterDirection.Input)
                    };

                    SmartValue result = client.ExecuteSmartValue(query, sqlParams.ToArray());
                    if (result != null && result.Value != null)
                    {
                        // GetDate returns an empty string for a value it cannot interpret and null
                        // if it throws, so callers can see three different empty outcomes.
                        return GetDate(result.Value.ToString());
                    }
                }
            }
            else
            {
                Logger.Trace("Thread " + Thread.CurrentThread.ManagedThreadId.ToString() + "GetLMP PatientVitalSigns data access - failed to validate ros_gyn_ template schema, LMP data will not be available");
            }

            Logger.Trace("Thread " + Thread.CurrentThread.ManagedThreadId.ToString() + " GetLMP data access done");
            return null;
        }

        /// <summary>
        /// Returns the raw menopausal-stage text from Histories_ for one encounter and person, with
        /// no reformatting. It returns null when the column is missing or no value exists.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public string GetMenopausalStage(Guid encounterId, Guid personId)
        {
            DatabaseSchemaValidator validator = new DatabaseSchemaValidator();

            if (validator.ValidateTableSchema("Histories_", new string[] { "opt_menopausal_stage" }))
            {
                string query = "select opt_menopausal_stage from Histories_ where enc_id = @enc_id and person_id = @person_id";
                
                using (DatabaseClient client = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                {
                    List<SmartParam> sqlParams = new List<SmartParam>()
                    {
                        new SmartParam("@enc_id", encounterId, GalraNo.Data.DBCommand.DbDataTypes.UniqueIdenNullActual, ParameterDirection.Input),
                        new SmartParam("@person_id", personId, GalraNo.Data.DBCommand.DbDataTypes.UniqueIdenNullActual, ParameterDirection.Input)
                    };

                    SmartValue result = client.ExecuteSmartValue(query, sqlParams.ToArray());
                    if (result != null && result.Value != null)
                    {
                        // The value is passed through as text. AddUpdateMenopausalStage writes it
                        // back unchanged.
                        return result.Value.ToString();
                    }
                }
            }
            else
            {
                Logger.Trace("Thread " + Thread.CurrentThread.ManagedThreadId.ToString() + "GetMenopausalStage PatientVitalSigns data access - failed to validate Histories_ template schema, MenopausalStage data will not be available");
            }

            Logger.Trace("Thread " + Thread.CurrentThread.ManagedThreadId.ToString() + " GetMenopausalStage data access done");
            return null;
        }

        /// <summary>
        /// Reports whether the vitals table has the full set of newer optional columns. It checks
        /// the same six columns that GetVitalSigns, AddVitals and UpdateVitals check before using
        /// them, so its answer matches whether those methods will read and write the extra fields.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public bool Is57DBNewColumnsAllowed()
        {
            string visitalsClmns = "bp_cuff_size1, bp_cuff_size2, bp_cuff_size3, bp_cuff_size4, txt_ox_lpm, opt_O2_sat";
            // Splits on commas and trims each name, so the spaces after the commas in the source
            // string do not reach the validator.
            string[] additinalVitalsClmns = visitalsClmns.Split(',').Select(s => s.Trim()).ToArray();

            DatabaseSchemaValidator validator = new DatabaseSchemaValidator();
                        
            //For all the 2018 templates, we'll have columns in vitals added as : bp_cuffsize1, bp_cuffsize2...., so adding this check here.
            return validator.ValidateTableSchema("vital_signs_", additinalVitalsClmns);
        }
        #region private

        //build default dictionary of Column names and Preferences
        private Dictionary<UniversalPreferenceKey, string> vitalsColumnNames = new Dictionary<UniversalPreferenceKey, string>();

        /// <summary>
        /// Fills vitalsColumnNames, one entry per universal preference key. Each value is the
        /// string PreferenceHelper returns for that key. DynamicColumnName interprets such a value
        /// as either a bare column of the template table or a table.column pair. The entries are
        /// added with Add.
        /// </summary>
        private void GetVitalsPrefColumnNames()
        {
            vitalsColumnNames.Add(UniversalPreferenceKey.HeightInInches, PreferenceHelper.GetUniversalPreference<string>("height_in", UniversalPreferenceKey.HeightInInches));            
            vitalsColumnNames.Add(UniversalPreferenceKey.WeightInLbs, PreferenceHelper.GetUniversalPreference<string>("weight_lb", UniversalPreferenceKey.WeightInLbs)); 
            vitalsColumnNames.Add(UniversalPreferenceKey.BodyMassIndex, PreferenceHelper.GetUniversalPreference<string>("BMI_calc", UniversalPreferenceKey.BodyMassIndex));
            vitalsColumnNames.Add(UniversalPreferenceKey.HeadCircumferenceInInches, PreferenceHelper.GetUniversalPreference<string>("head_circ_in", UniversalPreferenceKey.HeadCircumferenceInInches));

            //Mis-tagged Columns from here on
            vitalsColumnNames.Add(UniversalPreferenceKey.WeightImage, PreferenceHelper.GetUniversalPreference<string>("create_timestamp", UniversalPreferenceKey.WeightImage));
            vitalsColumnNames.Add(UniversalPreferenceKey.CholesterolLevel, PreferenceHelper.GetUniversalPreference<string>("gestational_age", UniversalPreferenceKey.CholesterolLevel));
            vitalsColumnNames.Add(UniversalPreferenceKey.WaistImage, PreferenceHelper.GetUniversalPreference<string>("", UniversalPreferenceKey.WaistImage));
            vitalsColumnNames.Add(UniversalPreferenceKey.SystolicBloodPressure, PreferenceHelper.GetUniversalPreference<string>("", UniversalPreferenceKey.SystolicBloodPressure));
        }

        //Returns single Column name
        private string DynamicColumnName(string templateTableName, string prefColumnName)
        {
            // Turns a preference value into a column name usable on templateTableName, or an empty
            // string when it cannot be used. A bare name such as height_in is returned as it is. A
            // dotted name containing the table name has the table prefix removed, so
            // vital_signs_.height_in with table vital_signs_ gives height_in. A dotted name for
            // some other table, such as other_.height_in, gives an empty string, which tells
            // DynamicColumnValue to query that other table instead.
            string dynamicColumnName = string.Empty;
            if (!string.IsNullOrEmpty(prefColumnName))
            {
                // A name without a dot is taken to belong to the template table itself.
                if (!prefColumnName.Contains("."))
                {
                    dynamicColumnName = prefColumnName;
                }
                else if (prefColumnName.Contains(templateTableName))
                {
                    // The test is Contains, not StartsWith, and Replace removes every occurrence
                    // of the table prefix followed by a dot, wherever it appears.
                    dynamicColumnName = prefColumnName.Replace(templateTableName + ".", "");
                }
            }

            return dynamicColumnName;
        }

        //Returns names of requested Column based on templateTableName
        private string DynamicColumnNames(string templateTableName, string templateTableAlias)
        {
            // Joins the usable column names from vitalsColumnNames into one comma-separated list,
            // in the dictionary's enumeration order. Entries that DynamicColumnName maps to an
            // empty string are skipped. For example, alias v with height_in and weight_lb gives
            // v.[height_in], v.[weight_lb].
            string dynamicColumnNames = string.Empty;

            foreach (var vitalSignColumnName in vitalsColumnNames.Values)
            {
                var vitalSignDynamicColumnName = DynamicColumnName(templateTableName, vitalSignColumnName);
                if (!string.IsNullOrEmpty(vitalSignDynamicColumnName))
                {
                    // The separator is added only once at least one name is already present, so
                    // the list never starts or ends with a comma.
                    if(!string.IsNullOrEmpty(dynamicColumnNames))
                    {
                        dynamicColumnNames += ", ";
                    }

                    // With no alias, names are added bare and unbracketed, for example height_in,
                    // weight_lb.
                    if(!string.IsNullOrEmpty(templateTableAlias))
                    {
                        vitalSignDynamicColumnName = string.Format("{0}.[{1}]", templateTableAlias, vitalSignDynamicColumnName);
                    }

                    dynamicColumnNames += vitalSignDynamicColumnName;
                }
            }

            return dynamicColumnNames;
        }

        //Returns list of Column names based on templateTableName
        private IEnumerable<string> DynamicColumnNamesList(string templateTableName)
        {
            // Returns the same names DynamicColumnNames would produce, without alias or brackets,
            // as a list built at call time. ToList fixes the result, so later changes to
            // vitalsColumnNames do not affect a list already returned.
            return vitalsColumnNames.Values.
                          Select(prefColumnName => DynamicColumnName(templateTableName, prefColumnName)).
                          Where(columnName => !string.IsNullOrEmpty(columnName)).ToList();
        }

        //Performs alternate query
        private T? PerformAlternateValueQuery<T>(DatabaseClient client, string prefColumnName, Guid personId) where T : struct
        {
            // Reads one value for a person from a table other than the template table.
            // prefColumnName must be exactly table.column: other_.height_in gives SELECT height_in
            // FROM other_ WHERE person_id = @personId. Names with no dot or more than one dot
            // return null without querying. A database null also gives null; any other value goes
            // through ConvertTo<T>.
            if (!string.IsNullOrEmpty(prefColumnName))
            {
                string[] prefColumnNameArray = prefColumnName.Split('.');
                if (prefColumnNameArray.Length == 2)
                {
                    // The table and column are concatenated into the SQL text from the preference
                    // value; only the person id is bound as a parameter.
                    string query = "SELECT " + prefColumnNameArray[1] + " FROM " + prefColumnNameArray[0] + " WHERE person_id = @personId";

                    SmartValue result = client.ExecuteSmartValue(query,
                                                             new SmartParam("@personId", personId));

                    return result.IsNull ? (T?)null : result.ConvertTo<T>();
                }
            }

            return null;
        }

        //Returns single Column value for the requested table name and column name
        private T? DynamicColumnValue<T>(DatabaseClient client, string templateTableName, SmartRow row, string prefColumnName) where T : struct
        {
            // Reads one typed preference column for the given row. When DynamicColumnName resolves
            // the preference to a template-table column, the value comes straight from the row,
            // with a database null becoming null. When it resolves to empty, the preference either
            // names another table, which PerformAlternateValueQuery queries using the row's
            // person_id, or is blank, in which case that helper returns null.
            var dynamicColumnName = DynamicColumnName(templateTableName, prefColumnName);
            if (!string.IsNullOrEmpty(dynamicColumnName))
            {
                return row[dynamicColumnName].IsNull
                           ? (T?)null
                           : row[dynamicColumnName].ConvertTo<T>();
            }
            else
            {
                return PerformAlternateValueQuery<T>(client, prefColumnName, row["person_id"].GetSysGuid());
            }
        }


        /// <summary>
        /// Runs the full save for one record on the given client, in this order: insert or update
        /// the vitals row, then the gestational age, LMP and menopausal stage side tables, then the
        /// template and audit rows for the encounter. Each side-table step skips itself when its
        /// field is unset or its table fails validation.
        /// </summary>
        private void AddVitalSigns(DatabaseClient dbClient, GalraNo.Contract.PatientVitalSigns.PatientVitalSigns vitalSign)
        {
            // This value is passed only to AddVitals. IsVitalRecordExists and UpdateVitals each
            // read the same preference again for themselves.
            var templateTableName = PreferenceHelper.GetUniversalPreference<String>("", UniversalPreferenceKey.TemplateTable);
            // The existence check is by seq_no alone. If the count cannot be parsed, the record is
            // treated as existing and goes to the update path.
            if (!this.IsVitalRecordExists(dbClient, vitalSign.SequenceNumber))
            {
                this.AddVitals(dbClient, vitalSign, templateTableName);
            }
            else
            {
                this.UpdateVitals(dbClient, vitalSign);
            }
            // Side-table writes run after the vitals row, and on the same client, whichever branch
            // ran above.
            this.AddUpdateGestationalAge(dbClient, vitalSign);
            this.AddUpdateLMP(dbClient, vitalSign);
            this.AddUpdateMenopausalStage(dbClient, vitalSign);
            this.AddVS_WA_STD_Template(dbClient, vitalSign);
        }

        /// <summary>
        /// Inserts a new vitals row into templateTableName. The insert happens only when the
        /// validator accepts every base column; otherwise nothing is written and only a trace is
        /// logged. Measurements pass through as nullable floats or strings. The date and time are
        /// stored as separate strings, and the graph columns are derived from the entered units.
        /// </summary>
        private void AddVitals(DatabaseClient dbClient, GalraNo.Contract.PatientVitalSigns.PatientVitalSigns vitalSign, string templateTableName)
        {
            // The column list and the parameter list below are matched by position in the INSERT,
            // so both strings must keep the same order and length. Several parameter names differ
            // from their columns: height_m takes @height_meter, bp_cuff_size takes @bp_cuff_size0,
            // and peakFlow, peakFlowTiming and peakFlowMethod take @a_peakFlow, @b_peakFlowTiming
            // and @c_peakFlowMethod.
            string visitalsClmns = "encounterID, vitalSignsDate, vitalSignsTime, measured_by, temp_deg_F, temp_deg_C, temp_targt_site_cd, height_ft, height_in, height_cm, height_m, height_method, height_date, ht_in_graph, ht_cm_graph, weight_lb, weight_kg, wt_lb_graph, wt_kg_graph, weight_oz, weight_context, bp_systolic, bp_diastolic, bp_body_position_2, bp_method, bp_display, BP_target_site, BP_target_side, bp_target_site_cd, bp_cuff_size, pulse_rate, pulse_pattern_2, respiration_rate, sp_o2_dtl, txt_pulse_ox_amb, spO2Timing, painScoreDisplay, txt_pain_method, HAQ_Score, neck_circ_in, waist_circ_in, hip_circ_in, head_circ_in, neck_circ_cm, waist_circ_cm, hip_circ_cm, head_circ_cm, waist_hip_ratio, FiO2, txt_02LPM, Fio2_delivery_method, txt_Fio2_room_air, peakFlow, peakFlowTiming, peakFlowMethod, comments, BMI_calc, body_surface_area, enterprise_id, practice_id, person_id, enc_id, seq_no, created_by, create_timestamp, modified_by, modify_timestamp";
            string visitalsParams = "@encounterID, @vitalSignsDate, @vitalSignsTime, @measured_by, @temp_deg_F, @temp_deg_C, @temp_targt_site_cd, @height_ft, @height_in, @height_cm, @height_meter, @height_method, @height_date, @ht_in_graph, @ht_cm_graph, @weight_lb, @weight_kg, @wt_lb_graph, @wt_kg_graph, @weight_oz, @weight_context, @bp_systolic, @bp_diastolic, @bp_body_position_2, @bp_method, @bp_display, @BP_target_site, @BP_target_side, @bp_target_site_cd, @bp_cuff_size0, @pulse_rate, @pulse_pattern_2, @respiration_rate, @sp_o2_dtl, @txt_pulse_ox_amb, @spO2Timing, @painScoreDisplay, @txt_pain_method, @HAQ_Score, @neck_circ_in, @waist_circ_in, @hip_circ_in, @head_circ_in, @neck_circ_cm, @waist_circ_cm, @hip_circ_cm, @head_circ_cm, @waist_hip_ratio, @FiO2, @txt_02LPM, @Fio2_delivery_method, @txt_Fio2_room_air, @a_peakFlow, @b_peakFlowTiming, @c_peakFlowMethod, @comments, @BMI_calc, @body_surface_area, @enterprise_id, @practice_id, @person_id, @enc_id, @seq_no, @created_by, @create_timestamp, @modified_by, @modify_timestamp";
            
            // The same trimmed array is checked by the validator, so every column the INSERT names
            // must exist on the table.
            string[] visitalsClmnsArray = visitalsClmns.Split(',').Select(s => s.Trim()).ToArray();

            DatabaseSchemaValidator validator = new DatabaseSchemaValidator();
            if (validator
                .ValidateTableSchema(templateTableName, visitalsClmnsArray))
            {
                List<SmartParam> vitalsParams = new List<SmartParam>();

                vitalsParams.Add(new SmartParam("@encounterID", vitalSign.EncounterId, GalraNo.Data.DBCommand.DbDataTypes.UniqueIdenNullActual, ParameterDirection.Input));
                // vitalSignsDate is stored as a yyyyMMdd string built by
                // GetDateStringFromDateTime, not as a datetime.
                vitalsParams.Add(new SmartParam("@vitalSignsDate", GetDateStringFromDateTime(vitalSign.MeasurementDate), GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input));
                // ToShortTimeString follows the current culture. GetMeasurementDateWithTime later
                // parses this value with the invariant hh:mm tt pattern, so the time is restored
                // on read only when the stored text has that shape, such as 9:05 AM. Otherwise
                // reads show the date alone at midnight.
                vitalsParams.Add(new SmartParam("@vitalSignsTime", vitalSign.MeasurementDate.ToShortTimeString(), GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@measured_by", vitalSign.MeasuredBy, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@temp_deg_F", vitalSign.TempratureF, GalraNo.Data.DBCommand.DbDataTypes.FloatNullActual, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@temp_deg_C", vitalSign.TempratureC, GalraNo.Data.DBCommand.DbDataTypes.FloatNullActual, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@temp_targt_site_cd", vitalSign.TempratureSite, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@height_ft", vitalSign.Height_Ft, GalraNo.Data.DBCommand.DbDataTypes.FloatNullActual, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@height_in", vitalSign.Height_In, GalraNo.Data.DBCommand.DbDataTypes.FloatNullActual, ParameterDirection.Input));

                vitalsParams.Add(new SmartParam("@height_cm", vitalSign.Height_Cm, GalraNo.Data.DBCommand.DbDataTypes.FloatNullActual, ParameterDirection.Input));
                // The metre column is always written as a database null; no metre value is taken
                // from the record.
                vitalsParams.Add(new SmartParam("@height_meter",DBNull.Value,DbDataTypes.FloatNullActual, ParameterDirection.Input)); //Hei_M is not being set
                vitalsParams.Add(new SmartParam("@height_method", vitalSign.HeightMethod, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input));
                // GetDateString turns a ten-character date into yyyyMMdd. Any other length, or
                // text that fails to parse, is stored as an empty string.
                vitalsParams.Add(new SmartParam("@height_date", GetDateString(vitalSign.HeightDate), GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input));
                // The inch graph value combines feet and inches. For example, 5 ft 7 in gives 67.
                vitalsParams.Add(new SmartParam("@ht_in_graph", this.GetHeightInGraph(vitalSign), GalraNo.Data.DBCommand.DbDataTypes.FloatNullActual, ParameterDirection.Input));
                // The centimetre graph column simply copies the entered centimetres.
                vitalsParams.Add(new SmartParam("@ht_cm_graph", vitalSign.Height_Cm, GalraNo.Data.DBCommand.DbDataTypes.FloatNullActual, ParameterDirection.Input));

                vitalsParams.Add(new SmartParam("@weight_lb", vitalSign.Weight_Lb, GalraNo.Data.DBCommand.DbDataTypes.FloatNullActual, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@weight_kg", vitalSign.Weight_Kg, GalraNo.Data.DBCommand.DbDataTypes.FloatNullActual, ParameterDirection.Input));
                // Converts ounces to pounds at 0.0625 lb per ounce. For example, 150 lb and 8 oz
                // gives 150 + 8 × 0.0625 = 150.5. With no ounces the pounds pass through
                // unchanged. Nullable arithmetic makes the result null when pounds are null but
                // ounces are set.
                vitalsParams.Add(new SmartParam("@wt_lb_graph", (vitalSign.Weight_Oz == null) ? vitalSign.Weight_Lb : (vitalSign.Weight_Lb + (vitalSign.Weight_Oz * 0.0625)), GalraNo.Data.DBCommand.DbDataTypes.FloatNullActual, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@wt_kg_graph", vitalSign.Weight_Kg, GalraNo.Data.DBCommand.DbDataTypes.FloatNullActual, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@weight_oz", vitalSign.Weight_Oz, GalraNo.Data.DBCommand.DbDataTypes.FloatNullActual, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@weight_context", vitalSign.WeightContext, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input));

                vitalsParams.Add(new SmartParam("@bp_systolic", vitalSign.SystolicBloodPressure, GalraNo.Data.DBCommand.DbDataTypes.NVarchar1000, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@bp_diastolic", vitalSign.DiastolicBloodPressure, GalraNo.Data.DBCommand.DbDataTypes.NVarchar1000, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@bp_body_position_2", vitalSign.BloodPressurePosition, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@bp_method", vitalSign.BloodPressureMethod, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@bp_display", vitalSign.BloodPressureDisplay, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input));
                // BloodPressureSite fills both BP_target_site here and bp_target_site_cd two lines
                // below, so the two columns always receive the same value from this path.
                vitalsParams.Add(new SmartParam("@BP_target_site", vitalSign.BloodPressureSite, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@BP_target_side", vitalSign.BloodPressureSide, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@bp_target_site_cd", vitalSign.BloodPressureSite, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@bp_cuff_size0", vitalSign.BloodPressureCuffSize, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input));

                vitalsParams.Add(new SmartParam("@pulse_rate", vitalSign.PulseRate, GalraNo.Data.DBCommand.DbDataTypes.NVarchar1000, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@pulse_pattern_2", vitalSign.PulsePattern, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@respiration_rate", vitalSign.RespirationRate, GalraNo.Data.DBCommand.DbDataTypes.NVarchar1000, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@sp_o2_dtl", vitalSign.PulseOxRest, GalraNo.Data.DBCommand.DbDataTypes.NVarchar1000, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@txt_pulse_ox_amb", vitalSign.PulseOxAmb, GalraNo.Data.DBCommand.DbDataTypes.NVarchar1000, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@spO2Timing", vitalSign.PulseOxTiming, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input));

                vitalsParams.Add(new SmartParam("@painScoreDisplay", vitalSign.PainScoreDisplay, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@txt_pain_method", vitalSign.PainScoreMethod, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@HAQ_Score", vitalSign.HaqScore, GalraNo.Data.DBCommand.DbDataTypes.FloatNullActual, ParameterDirection.Input));

                vitalsParams.Add(new SmartParam("@neck_circ_in", vitalSign.NeckCircumference_In, GalraNo.Data.DBCommand.DbDataTypes.FloatNullActual, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@waist_circ_in", vitalSign.WaistCircumference_In, GalraNo.Data.DBCommand.DbDataTypes.FloatNullActual, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@hip_circ_in", vitalSign.HipCircumference_In, GalraNo.Data.DBCommand.DbDataTypes.FloatNullActual, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@head_circ_in", vitalSign.HeadCircumference_In, GalraNo.Data.DBCommand.DbDataTypes.FloatNullActual, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@neck_circ_cm", vitalSign.NeckCircumference_Cm, GalraNo.Data.DBCommand.DbDataTypes.FloatNullActual, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@waist_circ_cm", vitalSign.WaistCircumference_Cm, GalraNo.Data.DBCommand.DbDataTypes.FloatNullActual, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@hip_circ_cm", vitalSign.HipCircumference_Cm, GalraNo.Data.DBCommand.DbDataTypes.FloatNullActual, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@head_circ_cm", vitalSign.HeadCircumference_Cm, GalraNo.Data.DBCommand.DbDataTypes.FloatNullActual, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@waist_hip_ratio", vitalSign.WaistHipRatio, GalraNo.Data.DBCommand.DbDataTypes.FloatNullActual, ParameterDirection.Input));

                vitalsParams.Add(new SmartParam("@FiO2", vitalSign.FiO2, GalraNo.Data.DBCommand.DbDataTypes.NVarchar1000, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@txt_02LPM", vitalSign.Lpm, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@Fio2_delivery_method", vitalSign.Fio2DeliveryMethod, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@txt_Fio2_room_air", vitalSign.Fio2RoomAir, GalraNo.Data.DBCommand.DbDataTypes.NVarchar1000, ParameterDirection.Input));
                
                vitalsParams.Add(new SmartParam("@a_peakFlow", vitalSign.PeakFlow, GalraNo.Data.DBCommand.DbDataTypes.NVarchar1000, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@b_peakFlowTiming", vitalSign.PeakFlowTiming, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@c_peakFlowMethod", vitalSign.PeakFlowMethod, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@comments", vitalSign.Comments, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@BMI_calc", vitalSign.BMI, GalraNo.Data.DBCommand.DbDataTypes.FloatNullActual, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@body_surface_area", vitalSign.BodySurfaceArea, GalraNo.Data.DBCommand.DbDataTypes.FloatNullActual, ParameterDirection.Input));


                // The enterprise and practice ids are bound as varchar, while the measurement text
                // fields use nvarchar.
                vitalsParams.Add(new SmartParam("@enterprise_id", vitalSign.EnterpriseId, GalraNo.Data.DBCommand.DbDataTypes.VarcharMax, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@practice_id", vitalSign.PracticeId, GalraNo.Data.DBCommand.DbDataTypes.VarcharMax, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@person_id", vitalSign.PersonId, GalraNo.Data.DBCommand.DbDataTypes.UniqueIdenNullActual, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@enc_id", vitalSign.EncounterId, GalraNo.Data.DBCommand.DbDataTypes.UniqueIdenNullActual, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@seq_no", vitalSign.SequenceNumber, GalraNo.Data.DBCommand.DbDataTypes.UniqueIdenNullActual, ParameterDirection.Input));
                // Creator and modifier are the same session user, and both timestamps come from
                // DateTime.Now, in local server time.
                vitalsParams.Add(new SmartParam("@created_by", base.Session.UserId, GalraNo.Data.DBCommand.DbDataTypes.NVarchar1000, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@create_timestamp", DateTime.Now, GalraNo.Data.DBCommand.DbDataTypes.DateTimeNonNull, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@modified_by", base.Session.UserId, GalraNo.Data.DBCommand.DbDataTypes.NVarchar1000, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@modify_timestamp", DateTime.Now, GalraNo.Data.DBCommand.DbDataTypes.DateTimeNonNull, ParameterDirection.Input));

                string additionalVitalsClmns = "bp_cuff_size1, bp_cuff_size2, bp_cuff_size3, bp_cuff_size4, txt_ox_lpm, opt_O2_sat";

                // The six newer columns are appended only when all of them exist, matching the
                // check in GetVitalSigns and Is57DBNewColumnsAllowed.
                if (validator.ValidateTableSchema(templateTableName, additionalVitalsClmns.Split(',').Select(s => s.Trim()).ToArray()))
                {
                    // The leading comma joins these placeholders onto the base list. visitalsClmns
                    // gets the same six names in the same order two lines below, which keeps the
                    // positional pairing intact.
                    string visitalsParm = ",@bp_cuff_size1, @bp_cuff_size2, @bp_cuff_size3, @bp_cuff_size4, @txt_ox_lpm, @opt_O2_sat";
                    visitalsClmns += "," + additionalVitalsClmns;
                    visitalsParams += visitalsParm;
                    vitalsParams.AddRange(new List<SmartParam> {
                        new SmartParam("@bp_cuff_size1", vitalSign.BPCuffSize1, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input),
                        new SmartParam("@bp_cuff_size2", vitalSign.BPCuffSize2, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input),
                        new SmartParam("@bp_cuff_size3", vitalSign.BPCuffSize3, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input),
                        new SmartParam("@bp_cuff_size4", vitalSign.BPCuffSize4, GalraNo.Data.DBCommand.DbDataTypes.NVarchar1000, ParameterDirection.Input),
                        new SmartParam("@txt_ox_lpm", vitalSign.PulseOxRate, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input),
                        new SmartParam("@opt_O2_sat", vitalSign.PulseOxRoomAir, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input)
                    });
                }

                // The table name comes from the TemplateTable preference and is placed into the
                // SQL text. All values are bound parameters.
                string query = string.Format("INSERT INTO {0} ({1}) VALUES({2})", templateTableName,
                                             visitalsClmns, visitalsParams);

                dbClient.ExecuteNonQuery(query, vitalsParams.ToArray());
            }
            else
            {
                // Reached when the base column set fails validation; no row is inserted.
                Logger.Trace("Thread " + Thread.CurrentThread.ManagedThreadId.ToString() + " PatientVitalSigns data access - failed to validate vital_signs_ template schema, vital signs data will not be available");
            }
            Logger.Trace("Thread " + Thread.CurrentThread.ManagedThreadId.ToString() + " VitalSigns add data access done");
        }

        /// <summary>
        /// Computes total inches for the height graph by adding Height_In and Height_Ft × 12,
        /// treating a missing unit as 0, then rounding to two decimals. For example, 5 ft and 7.456
        /// in gives 7.456 + 60 = 67.456, which rounds to 67.46. When both units are null the result
        /// is 0, not null.
        /// </summary>
        private double? GetHeightInGraph(GalraNo.Contract.PatientVitalSigns.PatientVitalSigns vitalSign)
        {
            double? htIn = 0;
            if (vitalSign.Height_In != null)
            {
                htIn += vitalSign.Height_In;
            }
            if (vitalSign.Height_Ft != null)
            {
                htIn += (vitalSign.Height_Ft * 12);
            }

            // 67231: Height is displayed in inches on table and graph for milestones
            htIn = Math.Round((double)htIn, 2);

            return htIn;
        }

        /// <summary>
        /// Rewrites every base column of an existing vitals row found by seq_no, using the same
        /// value derivations as AddVitals. Fields that are null in the record become null in the
        /// row. seq_no, created_by and create_timestamp are validated but never changed. When
        /// validation fails the method returns without writing or logging.
        /// </summary>
        private void UpdateVitals(DatabaseClient dbClient, GalraNo.Contract.PatientVitalSigns.PatientVitalSigns vitalSign)
        {
            var templateTableName = PreferenceHelper.GetUniversalPreference<String>("", UniversalPreferenceKey.TemplateTable);

            // Each column = @param pair names its parameter directly, so unlike the INSERT, order
            // does not matter here. The parameter names still have to match those added below,
            // including @height_meter, @bp_cuff_size0 and the a_, b_ and c_ peak-flow names.
            string querySetParams = "encounterID = @encounterID, vitalSignsDate = @vitalSignsDate, vitalSignsTime = @vitalSignsTime, measured_by = @measured_by, temp_deg_F = @temp_deg_F, temp_deg_C = @temp_deg_C, temp_targt_site_cd = @temp_targt_site_cd, height_ft = @height_ft, height_in = @height_in, height_cm = @height_cm, height_m = @height_meter, height_method = @height_method, height_date = @height_date, ht_in_graph = @ht_in_graph, ht_cm_graph = @ht_cm_graph, weight_lb = @weight_lb, weight_kg = @weight_kg, wt_lb_graph = @wt_lb_graph, wt_kg_graph = @wt_kg_graph, weight_oz = @weight_oz, weight_context = @weight_context, bp_systolic = @bp_systolic, bp_diastolic = @bp_diastolic, bp_body_position_2 = @bp_body_position_2, bp_method = @bp_method, bp_display = @bp_display, BP_target_site = @BP_target_site, BP_target_side = @BP_target_side, bp_target_site_cd = @bp_target_site_cd, bp_cuff_size = @bp_cuff_size0, pulse_rate = @pulse_rate, pulse_pattern_2 = @pulse_pattern_2, respiration_rate = @respiration_rate, sp_o2_dtl = @sp_o2_dtl, txt_pulse_ox_amb = @txt_pulse_ox_amb, spO2Timing = @spO2Timing,painScoreDisplay = @painScoreDisplay, txt_pain_method = @txt_pain_method, HAQ_Score = @HAQ_Score, neck_circ_in = @neck_circ_in, waist_circ_in = @waist_circ_in, hip_circ_in = @hip_circ_in, head_circ_in = @head_circ_in, neck_circ_cm = @neck_circ_cm, waist_circ_cm = @waist_circ_cm, hip_circ_cm = @hip_circ_cm, head_circ_cm = @head_circ_cm, waist_hip_ratio = @waist_hip_ratio, FiO2 = @FiO2, txt_02LPM = @txt_02LPM, Fio2_delivery_method = @Fio2_delivery_method, txt_Fio2_room_air = @txt_Fio2_room_air, peakFlow = @a_peakFlow, peakFlowTiming = @b_peakFlowTiming, peakFlowMethod = @c_peakFlowMethod, comments = @comments, BMI_calc = @BMI_calc, body_surface_area = @body_surface_area, enterprise_id = @enterprise_id, practice_id = @practice_id, person_id = @person_id, enc_id = @enc_id, modified_by = @modified_by, modify_timestamp = @modify_timestamp";
            // This list is used only for the schema check. It includes seq_no, created_by and
            // create_timestamp, which the SET clause does not touch.
            string visitalsClmns = "encounterID, vitalSignsDate, vitalSignsTime, measured_by, temp_deg_F, temp_deg_C, temp_targt_site_cd, height_ft, height_in, height_cm, height_m, height_method, height_date, ht_in_graph, ht_cm_graph, weight_lb, weight_kg, wt_lb_graph, wt_kg_graph, weight_oz, weight_context, bp_systolic, bp_diastolic, bp_body_position_2, bp_method, bp_display, BP_target_site, BP_target_side, bp_target_site_cd, bp_cuff_size, pulse_rate, pulse_pattern_2, respiration_rate, sp_o2_dtl, txt_pulse_ox_amb, spO2Timing, painScoreDisplay, txt_pain_method, HAQ_Score, neck_circ_in, waist_circ_in, hip_circ_in, head_circ_in, neck_circ_cm, waist_circ_cm, hip_circ_cm, head_circ_cm, waist_hip_ratio, FiO2, txt_02LPM, Fio2_delivery_method, txt_Fio2_room_air, peakFlow, peakFlowTiming, peakFlowMethod, comments, BMI_calc, body_surface_area, enterprise_id, practice_id, person_id, enc_id, seq_no, created_by, create_timestamp, modified_by, modify_timestamp";

            string[] visitalsClmnsArray = visitalsClmns.Split(',').Select(s => s.Trim()).ToArray();

            DatabaseSchemaValidator validator = new DatabaseSchemaValidator();
            if (validator
                .ValidateTableSchema(templateTableName, visitalsClmnsArray))
            {
                List<SmartParam> vitalsParams = new List<SmartParam>();
                vitalsParams.Add(new SmartParam("@encounterID", vitalSign.EncounterId, GalraNo.Data.DBCommand.DbDataTypes.UniqueIdenNullActual, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@vitalSignsDate", GetDateStringFromDateTime(vitalSign.MeasurementDate), GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@vitalSignsTime", vitalSign.MeasurementDate.ToShortTimeString(), GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@measured_by", vitalSign.MeasuredBy, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@temp_deg_F", vitalSign.TempratureF, GalraNo.Data.DBCommand.DbDataTypes.FloatNullActual, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@temp_deg_C", vitalSign.TempratureC, GalraNo.Data.DBCommand.DbDataTypes.FloatNullActual, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@temp_targt_site_cd", vitalSign.TempratureSite, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@height_ft", vitalSign.Height_Ft, GalraNo.Data.DBCommand.DbDataTypes.FloatNullActual, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@height_in", vitalSign.Height_In, GalraNo.Data.DBCommand.DbDataTypes.FloatNullActual, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@height_cm", vitalSign.Height_Cm, GalraNo.Data.DBCommand.DbDataTypes.FloatNullActual, ParameterDirection.Input));
                // As on insert, the metre column is reset to null on every update.
                vitalsParams.Add(new SmartParam("@height_meter", DBNull.Value, DbDataTypes.FloatNullActual, ParameterDirection.Input)); //Hei_M is not being set
                vitalsParams.Add(new SmartParam("@height_method", vitalSign.HeightMethod, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@height_date", GetDateString(vitalSign.HeightDate), GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@ht_in_graph", this.GetHeightInGraph(vitalSign), GalraNo.Data.DBCommand.DbDataTypes.FloatNullActual, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@ht_cm_graph", vitalSign.Height_Cm, GalraNo.Data.DBCommand.DbDataTypes.FloatNullActual, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@weight_lb", vitalSign.Weight_Lb, GalraNo.Data.DBCommand.DbDataTypes.FloatNullActual, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@weight_kg", vitalSign.Weight_Kg, GalraNo.Data.DBCommand.DbDataTypes.FloatNullActual, ParameterDirection.Input));

                // Same pound-and-ounce derivation as AddVitals. For example, 12 lb 4 oz gives
                // 12.25.
                vitalsParams.Add(new SmartParam("@wt_lb_graph", (vitalSign.Weight_Oz == null) ? vitalSign.Weight_Lb : (vitalSign.Weight_Lb + (vitalSign.Weight_Oz*0.0625)), GalraNo.Data.DBCommand.DbDataTypes.FloatNullActual, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@wt_kg_graph", vitalSign.Weight_Kg, GalraNo.Data.DBCommand.DbDataTypes.FloatNullActual, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@weight_oz", vitalSign.Weight_Oz, GalraNo.Data.DBCommand.DbDataTypes.FloatNullActual, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@weight_context", vitalSign.WeightContext, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@bp_systolic", vitalSign.SystolicBloodPressure, GalraNo.Data.DBCommand.DbDataTypes.NVarchar1000, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@bp_diastolic", vitalSign.DiastolicBloodPressure, GalraNo.Data.DBCommand.DbDataTypes.NVarchar1000, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@bp_body_position_2", vitalSign.BloodPressurePosition, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@bp_method", vitalSign.BloodPressureMethod, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@bp_display", vitalSign.BloodPressureDisplay, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@BP_target_site", vitalSign.BloodPressureSite, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@BP_target_side", vitalSign.BloodPressureSide, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@bp_target_site_cd", vitalSign.BloodPressureSite, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@bp_cuff_size0", vitalSign.BloodPressureCuffSize, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@pulse_rate", vitalSign.PulseRate, GalraNo.Data.DBCommand.DbDataTypes.NVarchar1000, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@pulse_pattern_2", vitalSign.PulsePattern, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@respiration_rate", vitalSign.RespirationRate, GalraNo.Data.DBCommand.DbDataTypes.NVarchar1000, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@sp_o2_dtl", vitalSign.PulseOxRest, GalraNo.Data.DBCommand.DbDataTypes.NVarchar1000, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@txt_pulse_ox_amb", vitalSign.PulseOxAmb, GalraNo.Data.DBCommand.DbDataTypes.NVarchar1000, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@spO2Timing", vitalSign.PulseOxTiming, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@painScoreDisplay", vitalSign.PainScoreDisplay, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@txt_pain_method", vitalSign.PainScoreMethod, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@HAQ_Score", vitalSign.HaqScore, GalraNo.Data.DBCommand.DbDataTypes.FloatNullActual, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@neck_circ_in", vitalSign.NeckCircumference_In, GalraNo.Data.DBCommand.DbDataTypes.FloatNullActual, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@waist_circ_in", vitalSign.WaistCircumference_In, GalraNo.Data.DBCommand.DbDataTypes.FloatNullActual, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@hip_circ_in", vitalSign.HipCircumference_In, GalraNo.Data.DBCommand.DbDataTypes.FloatNullActual, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@head_circ_in", vitalSign.HeadCircumference_In, GalraNo.Data.DBCommand.DbDataTypes.FloatNullActual, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@neck_circ_cm", vitalSign.NeckCircumference_Cm, GalraNo.Data.DBCommand.DbDataTypes.FloatNullActual, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@waist_circ_cm", vitalSign.WaistCircumference_Cm, GalraNo.Data.DBCommand.DbDataTypes.FloatNullActual, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@hip_circ_cm", vitalSign.HipCircumference_Cm, GalraNo.Data.DBCommand.DbDataTypes.FloatNullActual, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@head_circ_cm", vitalSign.HeadCircumference_Cm, GalraNo.Data.DBCommand.DbDataTypes.FloatNullActual, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@waist_hip_ratio", vitalSign.WaistHipRatio, GalraNo.Data.DBCommand.DbDataTypes.FloatNullActual, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@FiO2", vitalSign.FiO2, GalraNo.Data.DBCommand.DbDataTypes.NVarchar1000, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@txt_02LPM", vitalSign.Lpm, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@Fio2_delivery_method", vitalSign.Fio2DeliveryMethod, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@txt_Fio2_room_air", vitalSign.Fio2RoomAir, GalraNo.Data.DBCommand.DbDataTypes.NVarchar1000, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@a_peakFlow", vitalSign.PeakFlow, GalraNo.Data.DBCommand.DbDataTypes.NVarchar1000, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@b_peakFlowTiming", vitalSign.PeakFlowTiming, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@c_peakFlowMethod", vitalSign.PeakFlowMethod, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@comments", vitalSign.Comments, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@BMI_calc", vitalSign.BMI, GalraNo.Data.DBCommand.DbDataTypes.FloatNullActual, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@body_surface_area", vitalSign.BodySurfaceArea, GalraNo.Data.DBCommand.DbDataTypes.FloatNullActual, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@enterprise_id", vitalSign.EnterpriseId, GalraNo.Data.DBCommand.DbDataTypes.VarcharMax, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@practice_id", vitalSign.PracticeId, GalraNo.Data.DBCommand.DbDataTypes.VarcharMax, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@person_id", vitalSign.PersonId, GalraNo.Data.DBCommand.DbDataTypes.UniqueIdenNullActual, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@enc_id", vitalSign.EncounterId, GalraNo.Data.DBCommand.DbDataTypes.UniqueIdenNullActual, ParameterDirection.Input));
                // @seq_no is used only by the WHERE clause that identifies the row.
                vitalsParams.Add(new SmartParam("@seq_no", vitalSign.SequenceNumber, GalraNo.Data.DBCommand.DbDataTypes.UniqueIdenNullActual, ParameterDirection.Input));
                // Only the modifier fields are refreshed; the original creator and creation time
                // stay as stored.
                vitalsParams.Add(new SmartParam("@modified_by", base.Session.UserId, GalraNo.Data.DBCommand.DbDataTypes.NVarchar1000, ParameterDirection.Input));
                vitalsParams.Add(new SmartParam("@modify_timestamp", DateTime.Now, GalraNo.Data.DBCommand.DbDataTypes.DateTimeNonNull, ParameterDirection.Input));

                string additionalVitalsClmns = "bp_cuff_size1, bp_cuff_size2, bp_cuff_size3, bp_cuff_size4, txt_ox_lpm, opt_O2_sat";

                // The optional six columns are set only when all of them exist, as in the insert
                // path.
                if (validator.ValidateTableSchema(templateTableName, additionalVitalsClmns.Split(',').Select(s => s.Trim()).ToArray()))
                {
                    querySetParams += ", bp_cuff_size1 = @bp_cuff_size1, bp_cuff_size2 = @bp_cuff_size2, bp_cuff_size3 = @bp_cuff_size3, bp_cuff_size4 = @bp_cuff_size4, txt_ox_lpm = @txt_ox_lpm, opt_O2_sat = @opt_O2_sat";
                    vitalsParams.AddRange(new List<SmartParam> {
                        new SmartParam("@bp_cuff_size1", vitalSign.BPCuffSize1, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input),
                        new SmartParam("@bp_cuff_size2", vitalSign.BPCuffSize2, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input),
                        new SmartParam("@bp_cuff_size3", vitalSign.BPCuffSize3, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input),
                        new SmartParam("@bp_cuff_size4", vitalSign.BPCuffSize4, GalraNo.Data.DBCommand.DbDataTypes.NVarchar1000, ParameterDirection.Input),
                        new SmartParam("@txt_ox_lpm", vitalSign.PulseOxRate, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input),
                        new SmartParam("@opt_O2_sat", vitalSign.PulseOxRoomAir, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input)
                    });
                }

                // Updates every row whose seq_no matches. If none match, nothing changes; the
                // decision to update was made earlier in IsVitalRecordExists.
                string query = string.Format("UPDATE {0} SET {1}  WHERE seq_no = @seq_no",
                                                     templateTableName, querySetParams);

                dbClient.ExecuteNonQuery(query, vitalsParams.ToArray());
            }
                       
        }

        /// <summary>
        /// Saves the LMP into ros_gyn_ for the record's encounter, inserting or updating. The
        /// method does nothing when LMP is null or empty. The value is converted with
        /// GetDateString, so only a ten-character parseable date is stored as yyyyMMdd; any other
        /// non-empty text is written as an empty string.
        /// </summary>
        private void AddUpdateLMP(DatabaseClient dbClient, GalraNo.Contract.PatientVitalSigns.PatientVitalSigns vitalSign)
        {
            if (!string.IsNullOrEmpty(vitalSign.LMP))
            {
                string query = string.Empty;
                DatabaseSchemaValidator validator = new DatabaseSchemaValidator();
                List<SmartParam> vitalsParams;
                if (validator.ValidateTableSchema("ros_gyn_", new string[] { "LMP" }))
                {
                    //checking to see if there is a history for a particular encounter so we know if we need to update the record or insert.
                    query = "SELECT count(*) from ros_gyn_ where enc_id = @enc_id";
                    // Existence is counted by encounter only, while the update below also filters
                    // on person_id. If a row exists for the encounter under a different person,
                    // the update matches nothing and no insert happens either.
                    var result = dbClient.ExecuteSmartValue(query, new SmartParam("@enc_id", vitalSign.EncounterId, GalraNo.Data.DBCommand.DbDataTypes.UniqueIdenNullActual, ParameterDirection.Input));
                    int resultCount = 0;
                    // The insert runs only when the count parses and equals 0. A count that cannot
                    // be parsed sends the flow to the update branch.
                    if (int.TryParse(result.Value.ToString(), out resultCount) && resultCount == 0)
                    {
                        // A new row carries the encounter, person, enterprise and practice keys
                        // plus full audit fields.
                        query = "INSERT INTO ros_gyn_ (LMP, enterprise_id, practice_id, person_id, enc_id, created_by, create_timestamp, modified_by, modify_timestamp) VALUES (@LMP, @enterprise_id, @practice_id, @person_id, @enc_id, @created_by, @create_timestamp, @modified_by, @modify_timestamp)";
                        vitalsParams = new List<SmartParam>() {
                            new SmartParam("@LMP", GetDateString(vitalSign.LMP), GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input),
                            new SmartParam("@enterprise_id", vitalSign.EnterpriseId, GalraNo.Data.DBCommand.DbDataTypes.VarcharMax, ParameterDirection.Input),
                            new SmartParam("@practice_id", vitalSign.PracticeId, GalraNo.Data.DBCommand.DbDataTypes.VarcharMax, ParameterDirection.Input),
                            new SmartParam("@person_id", vitalSign.PersonId, GalraNo.Data.DBCommand.DbDataTypes.UniqueIdenNullActual, ParameterDirection.Input),
                            new SmartParam("@enc_id", vitalSign.EncounterId, GalraNo.Data.DBCommand.DbDataTypes.UniqueIdenNullActual, ParameterDirection.Input),
                            new SmartParam("@created_by", base.Session.UserId, GalraNo.Data.DBCommand.DbDataTypes.NVarchar1000, ParameterDirection.Input),
                            new SmartParam("@create_timestamp", DateTime.Now, GalraNo.Data.DBCommand.DbDataTypes.DateTimeNonNull, ParameterDirection.Input),
                            new SmartParam("@modified_by", base.Session.UserId, GalraNo.Data.DBCommand.DbDataTypes.NVarchar1000, ParameterDirection.Input),
                            new SmartParam("@modify_timestamp", DateTime.Now, GalraNo.Data.DBCommand.DbDataTypes.DateTimeNonNull, ParameterDirection.Input)
                        };

                    }
                    else
                    {
                        // The update path stores LMP through the same GetDateString
                        // conversion used on insert.
                        query = "UPDATE ros_gyn_  SET LMP = @LMP, modified_by = @modified_by, modify_timestamp = @modify_timestamp WHERE enc_id = @enc_id AND person_id = @person_id";
                        // The update changes only LMP and the modifier fields; the keys and
                        // creation fields are left as stored.
                        vitalsParams = new List<SmartParam>() {
                            new SmartParam("@LMP", GetDateString(vitalSign.LMP), GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input),
                            new SmartParam("@enc_id", vitalSign.EncounterId, GalraNo.Data.DBCommand.DbDataTypes.UniqueIdenNullActual, ParameterDirection.Input),
                            new SmartParam("@person_id", vitalSign.PersonId, GalraNo.Data.DBCommand.DbDataTypes.UniqueIdenNullActual, ParameterDirection.Input),
                            new SmartParam("@modified_by", base.Session.UserId, GalraNo.Data.DBCommand.DbDataTypes.NVarchar1000, ParameterDirection.Input),
                            new SmartParam("@modify_timestamp", DateTime.Now, GalraNo.Data.DBCommand.DbDataTypes.DateTimeNonNull, ParameterDirection.Input)
                        };
                    }

                    // Runs whichever statement was chosen above on the caller's client, so inside
                    // a smart transaction it shares that transaction.
                    dbClient.ExecuteNonQuery(query, vitalsParams.ToArray());
                   
                }
                else
                {
                    Logger.Trace("Thread " + Thread.CurrentThread.ManagedThreadId.ToString() + "AddUpdateLMP PatientVitalSigns data access - failed to validate ros_gyn_ template schema, LMP data will not be available");
                }
                Logger.Trace("Thread " + Thread.CurrentThread.ManagedThreadId.ToString() + " AddUpdateLMP add data access done");
            }
        }

        /// <summary>
        /// Saves the menopausal stage into Histories_ for the record's encounter, with the same
        /// count-then-insert-or-update pattern as AddUpdateLMP. It runs whenever MenopausalStage is
        /// not null, so unlike the LMP path an empty string is still written. The value is stored
        /// as text without conversion.
        /// </summary>
        private void AddUpdateMenopausalStage(DatabaseClient dbClient, GalraNo.Contract.PatientVitalSigns.PatientVitalSigns vitalSign)
        {
            if (vitalSign.MenopausalStage != null)
            {
                string query = string.Empty;
                DatabaseSchemaValidator validator = new DatabaseSchemaValidator();
                List<SmartParam> vitalsParams;
                if (validator.ValidateTableSchema("Histories_", new string[] { "opt_menopausal_stage" }))
                {
                    //checking to see if there is a history for a particular encounter so we know if we need to update the record or insert.
                    query = "SELECT count(*) from Histories_ where enc_id = @enc_id ";
                    // As in the LMP path, the existence count looks at enc_id only, while the
                    // update also requires person_id to match.
                    var result = dbClient.ExecuteSmartValue(query, new SmartParam("@enc_id", vitalSign.EncounterId, GalraNo.Data.DBCommand.DbDataTypes.UniqueIdenNullActual, ParameterDirection.Input));
                    int resultCount = 0;
                    // A count of 0 inserts. Any positive count, or a value that cannot be parsed,
                    // updates.
                    if (int.TryParse(result.Value.ToString(), out resultCount) && resultCount == 0)
                    {
                        query = "INSERT INTO Histories_ (opt_menopausal_stage, enterprise_id, practice_id, person_id, enc_id, created_by, create_timestamp, modified_by, modify_timestamp) VALUES (@opt_menopausal_stage, @enterprise_id, @practice_id, @person_id, @enc_id, @created_by, @create_timestamp, @modified_by, @modify_timestamp)";
                        vitalsParams = new List<SmartParam>() {
                            new SmartParam("@opt_menopausal_stage", vitalSign.MenopausalStage, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input),
                            new SmartParam("@enterprise_id", vitalSign.EnterpriseId, GalraNo.Data.DBCommand.DbDataTypes.VarcharMax, ParameterDirection.Input),
                            new SmartParam("@practice_id", vitalSign.PracticeId, GalraNo.Data.DBCommand.DbDataTypes.VarcharMax, ParameterDirection.Input),
                            new SmartParam("@person_id", vitalSign.PersonId, GalraNo.Data.DBCommand.DbDataTypes.UniqueIdenNullActual, ParameterDirection.Input),
                            new SmartParam("@enc_id", vitalSign.EncounterId, GalraNo.Data.DBCommand.DbDataTypes.UniqueIdenNullActual, ParameterDirection.Input),
                            new SmartParam("@created_by", base.Session.UserId, GalraNo.Data.DBCommand.DbDataTypes.NVarchar1000, ParameterDirection.Input),
                            new SmartParam("@create_timestamp", DateTime.Now, GalraNo.Data.DBCommand.DbDataTypes.DateTimeNonNull, ParameterDirection.Input),
                            new SmartParam("@modified_by", base.Session.UserId, GalraNo.Data.DBCommand.DbDataTypes.NVarchar1000, ParameterDirection.Input),
                            new SmartParam("@modify_timestamp", DateTime.Now, GalraNo.Data.DBCommand.DbDataTypes.DateTimeNonNull, ParameterDirection.Input)
                        };

                    }
                    else
                    {
                        // Overwrites the stage and modifier fields on the row for this encounter
                        // and person.
                        query = "UPDATE Histories_  SET opt_menopausal_stage = @opt_menopausal_stage, modified_by = @modified_by, modify_timestamp = @modify_timestamp WHERE enc_id = @enc_id AND person_id = @person_id";
                        vitalsParams = new List<SmartParam>() {
                            new SmartParam("@opt_menopausal_stage", vitalSign.MenopausalStage, GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input),
                            new SmartParam("@enc_id", vitalSign.EncounterId, GalraNo.Data.DBCommand.DbDataTypes.UniqueIdenNullActual, ParameterDirection.Input),
                            new SmartParam("@person_id", vitalSign.PersonId, GalraNo.Data.DBCommand.DbDataTypes.UniqueIdenNullActual, ParameterDirection.Input),
                            new SmartParam("@modified_by", base.Session.UserId, GalraNo.Data.DBCommand.DbDataTypes.NVarchar1000, ParameterDirection.Input),
                            new SmartParam("@modify_timestamp", DateTime.Now, GalraNo.Data.DBCommand.DbDataTypes.DateTimeNonNull, ParameterDirection.Input)
                        };
                    }

                    dbClient.ExecuteNonQuery(query, vitalsParams.ToArray());                                        
                }
                else
                {
                    Logger.Trace("Thread " + Thread.CurrentThread.ManagedThreadId.ToString() + "AddUpdateMenopausalStage PatientVitalSigns data access - failed to validate Histories_ template schema, menopausal stage data will not be available");
                }
                Logger.Trace("Thread " + Thread.CurrentThread.ManagedThreadId.ToString() + " AddUpdateMenopausalStage add data access done");
            }
        }

        /// <summary>
        /// Saves the gestational age into birth_hx_ for the record's encounter, with the same
        /// count-then-insert-or-update pattern. It runs whenever GestationalAge is not null.
        /// GetVitalSigns fills that field from GetGestationalWeeks, which returns 0 when no data
        /// exists, so a record that was read and then saved back writes that 0 as well.
        /// </summary>
        private void AddUpdateGestationalAge(DatabaseClient dbClient, GalraNo.Contract.PatientVitalSigns.PatientVitalSigns vitalSign)
        {
            if (vitalSign.GestationalAge != null)
            {
                string query = string.Empty;
                DatabaseSchemaValidator validator = new DatabaseSchemaValidator();
                List<SmartParam> vitalsParams;
                if (validator.ValidateTableSchema("birth_hx_", new string[] { "gest_weeks" }))
                {
                    //checking to see if there is a history for a particular encounter so we know if we need to update the record or insert.
                    query = "SELECT count(*) from birth_hx_ where enc_id = @enc_id ";
                    // As in the other side tables, existence is counted by enc_id alone.
                    var result = dbClient.ExecuteSmartValue(query, new SmartParam("@enc_id", vitalSign.EncounterId, GalraNo.Data.DBCommand.DbDataTypes.UniqueIdenNullActual, ParameterDirection.Input));
                    int resultCount = 0;
                    if (int.TryParse(result.Value.ToString(), out resultCount) && resultCount == 0)
                    {
                        query = "INSERT INTO birth_hx_ (gest_weeks, enterprise_id, practice_id, person_id, enc_id, created_by, create_timestamp, modified_by, modify_timestamp) VALUES (@gest_weeks, @enterprise_id, @practice_id, @person_id, @enc_id, @created_by, @create_timestamp, @modified_by, @modify_timestamp)";
                        // gest_weeks is bound as nvarchar text, not as a number.
                        vitalsParams = new List<SmartParam>() {
                            new SmartParam("@gest_weeks", vitalSign.GestationalAge, GalraNo.Data.DBCommand.DbDataTypes.NVarchar1000, ParameterDirection.Input),
                            new SmartParam("@enterprise_id", vitalSign.EnterpriseId, GalraNo.Data.DBCommand.DbDataTypes.VarcharMax, ParameterDirection.Input),
                            new SmartParam("@practice_id", vitalSign.PracticeId, GalraNo.Data.DBCommand.DbDataTypes.VarcharMax, ParameterDirection.Input),
                            new SmartParam("@person_id", vitalSign.PersonId, GalraNo.Data.DBCommand.DbDataTypes.UniqueIdenNullActual, ParameterDirection.Input),
                            new SmartParam("@enc_id", vitalSign.EncounterId, GalraNo.Data.DBCommand.DbDataTypes.UniqueIdenNullActual, ParameterDirection.Input),
                            new SmartParam("@created_by", base.Session.UserId, GalraNo.Data.DBCommand.DbDataTypes.NVarchar1000, ParameterDirection.Input),
                            new SmartParam("@create_timestamp", DateTime.Now, GalraNo.Data.DBCommand.DbDataTypes.DateTimeNonNull, ParameterDirection.Input),
                            new SmartParam("@modified_by", base.Session.UserId, GalraNo.Data.DBCommand.DbDataTypes.NVarchar1000, ParameterDirection.Input),
                            new SmartParam("@modify_timestamp", DateTime.Now, GalraNo.Data.DBCommand.DbDataTypes.DateTimeNonNull, ParameterDirection.Input)
                        };

                    }
                    else
                    {
                        // The update is keyed by both encounter and person and refreshes only the
                        // weeks and modifier fields.
                        query = "UPDATE birth_hx_  SET gest_weeks = @gest_weeks, modified_by = @modified_by, modify_timestamp = @modify_timestamp WHERE enc_id = @enc_id AND person_id = @person_id";
                        vitalsParams = new List<SmartParam>() {
                            new SmartParam("@gest_weeks", vitalSign.GestationalAge, GalraNo.Data.DBCommand.DbDataTypes.NVarchar1000, ParameterDirection.Input),
                            new SmartParam("@enc_id", vitalSign.EncounterId, GalraNo.Data.DBCommand.DbDataTypes.UniqueIdenNullActual, ParameterDirection.Input),
                            new SmartParam("@person_id", vitalSign.PersonId, GalraNo.Data.DBCommand.DbDataTypes.UniqueIdenNullActual, ParameterDirection.Input),
                            new SmartParam("@modified_by", base.Session.UserId, GalraNo.Data.DBCommand.DbDataTypes.NVarchar1000, ParameterDirection.Input),
                            new SmartParam("@modify_timestamp", DateTime.Now, GalraNo.Data.DBCommand.DbDataTypes.DateTimeNonNull, ParameterDirection.Input)
                        };
                    }

                    dbClient.ExecuteNonQuery(query, vitalsParams.ToArray());
                }
                else
                {
                    Logger.Trace("Thread " + Thread.CurrentThread.ManagedThreadId.ToString() + "AddUpdateGestationalAge PatientVitalSigns data access - failed to validate birth_hx_ template schema, GestationalAge data will not be available");
                }
                Logger.Trace("Thread " + Thread.CurrentThread.ManagedThreadId.ToString() + " AddUpdateGestationalAge add data access done");
            }
        }

        /// <summary>
        /// Decides insert versus update for AddVitalSigns. It returns false only when the seq_no
        /// count parses and equals 0. Any other outcome, including a count that cannot be parsed,
        /// reports the row as existing.
        /// </summary>
        private bool IsVitalRecordExists(DatabaseClient dbClient, Guid seqNo)
        {
            var isExists = true;
            // Uses the table named by the TemplateTable preference, the same lookup UpdateVitals
            // performs.
            string templateTableName = PreferenceHelper.GetUniversalPreference<String>("", UniversalPreferenceKey.TemplateTable);
            string query = String.Format("SELECT count(*) FROM {0} WHERE seq_no = @seq_no", templateTableName);

            var vitalSignsRecordcount = 0;
            // Counts rows in the preference-named table that carry this seq_no.
            if (int.TryParse(dbClient.ExecuteSmartValue(query, new SmartParam("@seq_no", seqNo, GalraNo.Data.DBCommand.DbDataTypes.UniqueIdenNullActual, ParameterDirection.Input)).Value.ToString(), out vitalSignsRecordcount) && vitalSignsRecordcount == 0)
            {
                isExists = false;
            }

            return isExists;
        }

        //34302 (ALLSC-539)-Vitals-Spw: To check if VS_WA_STD_Template was updated for each encounter. If yes, do not insert new rows. 
        private void AddVS_WA_STD_Template(DatabaseClient dbClient, GalraNo.Contract.PatientVitalSigns.PatientVitalSigns vitalSign)
        {
            // Adds the encounter's VS_WA_Std_ row and its template_audit row together, and only
            // when neither table has any row for the encounter. If either already has one, both
            // inserts are skipped, so repeated saves for the same encounter add nothing more. Both
            // rows take their keys from the vitals record and their audit fields from the session
            // user and the current time.
            if (!this.IsVS_WA_STD_TemplateExists(dbClient, vitalSign.EncounterId))
            {
                string query = "INSERT INTO VS_WA_Std_ (enterprise_id, practice_id, person_id, enc_id, created_by, create_timestamp, modified_by, modify_timestamp) VALUES (@enterprise_id, @practice_id, @person_id, @enc_id, @created_by, @create_timestamp, @modified_by, @modify_timestamp)";
                List<SmartParam> vitalsParams = new List<SmartParam>() {
                            new SmartParam("@enterprise_id", vitalSign.EnterpriseId, GalraNo.Data.DBCommand.DbDataTypes.VarcharMax, ParameterDirection.Input),
                            new SmartParam("@practice_id", vitalSign.PracticeId, GalraNo.Data.DBCommand.DbDataTypes.VarcharMax, ParameterDirection.Input),
                            new SmartParam("@person_id", vitalSign.PersonId, GalraNo.Data.DBCommand.DbDataTypes.UniqueIdenNullActual, ParameterDirection.Input),
                            new SmartParam("@enc_id", vitalSign.EncounterId, GalraNo.Data.DBCommand.DbDataTypes.UniqueIdenNullActual, ParameterDirection.Input),
                            new SmartParam("@created_by", base.Session.UserId, GalraNo.Data.DBCommand.DbDataTypes.NVarchar1000, ParameterDirection.Input),
                            new SmartParam("@create_timestamp", DateTime.Now, GalraNo.Data.DBCommand.DbDataTypes.DateTimeNonNull, ParameterDirection.Input),
                            new SmartParam("@modified_by", base.Session.UserId, GalraNo.Data.DBCommand.DbDataTypes.NVarchar1000, ParameterDirection.Input),
                            new SmartParam("@modify_timestamp", DateTime.Now, GalraNo.Data.DBCommand.DbDataTypes.DateTimeNonNull, ParameterDirection.Input)
                        };
                // The template row is written first, then the audit row on the same client, so
                // inside a smart transaction both belong to the same unit of work.
                dbClient.ExecuteNonQuery(query, vitalsParams.ToArray());

                //template VS_WA_STD_(Web) template_id=544
                query = "INSERT INTO template_audit (enterprise_id, practice_id, person_id, enc_id, created_by, create_timestamp, modified_by, modify_timestamp, template_id, parent_template_id, template_type) VALUES (@enterprise_id, @practice_id, @person_id, @enc_id, @created_by, @create_timestamp, @modified_by, @modify_timestamp, @template_id, @parent_template_id, @template_type)";
                // The audit row uses the fixed template id, parent id 0 and type medical_records.
                // IsVS_WA_STD_TemplateExists searches for this same fixed id, so the two must
                // change together.
                vitalsParams = new List<SmartParam>() {
                            new SmartParam("@enterprise_id", vitalSign.EnterpriseId, GalraNo.Data.DBCommand.DbDataTypes.VarcharMax, ParameterDirection.Input),
                            new SmartParam("@practice_id", vitalSign.PracticeId, GalraNo.Data.DBCommand.DbDataTypes.VarcharMax, ParameterDirection.Input),
                            new SmartParam("@person_id", vitalSign.PersonId, GalraNo.Data.DBCommand.DbDataTypes.UniqueIdenNullActual, ParameterDirection.Input),
                            new SmartParam("@enc_id", vitalSign.EncounterId, GalraNo.Data.DBCommand.DbDataTypes.UniqueIdenNullActual, ParameterDirection.Input),
                            new SmartParam("@created_by", base.Session.UserId, GalraNo.Data.DBCommand.DbDataTypes.NVarchar1000, ParameterDirection.Input),
                            new SmartParam("@create_timestamp", DateTime.Now, GalraNo.Data.DBCommand.DbDataTypes.DateTimeNonNull, ParameterDirection.Input),
                            new SmartParam("@modified_by", base.Session.UserId, GalraNo.Data.DBCommand.DbDataTypes.NVarchar1000, ParameterDirection.Input),
                            new SmartParam("@modify_timestamp", DateTime.Now, GalraNo.Data.DBCommand.DbDataTypes.DateTimeNonNull, ParameterDirection.Input),
                            new SmartParam("@template_id", 544, GalraNo.Data.DBCommand.DbDataTypes.NVarchar1000, ParameterDirection.Input),
                            new SmartParam("@parent_template_id", 0, GalraNo.Data.DBCommand.DbDataTypes.NVarchar1000, ParameterDirection.Input),
                            new SmartParam("@template_type", "medical_records", GalraNo.Data.DBCommand.DbDataTypes.NVarcharMax, ParameterDirection.Input)
                        };
                dbClient.ExecuteNonQuery(query, vitalsParams.ToArray());
            }
        }

        /// <summary>
        /// Reports whether the encounter already has its template row or its audit row. It returns
        /// false only when both counts are 0.
        /// </summary>
        private bool IsVS_WA_STD_TemplateExists(DatabaseClient dbClient, Guid encounterId)
        {
            var isExists = true;
            string query = "SELECT count(*) FROM template_audit WHERE enc_id = @enc_id AND template_id = 544";
            var auditCount = -1;
            // The -1 initial value is replaced whatever happens, because int.TryParse writes 0
            // when it fails. A count that cannot be parsed therefore counts the same as no rows.
            int.TryParse(dbClient.ExecuteSmartValue(query, new SmartParam("@enc_id", encounterId, GalraNo.Data.DBCommand.DbDataTypes.UniqueIdenNullActual, ParameterDirection.Input)).Value.ToString(), out auditCount);

            // The second count checks the template table itself, independent of the audit table.
            query = "SELECT count(*) FROM VS_WA_Std_ WHERE enc_id = @enc_id";
            var templateCount = -1;
            int.TryParse(dbClient.ExecuteSmartValue(query, new SmartParam("@enc_id", encounterId, GalraNo.Data.DBCommand.DbDataTypes.UniqueIdenNullActual, ParameterDirection.Input)).Value.ToString(), out templateCount);
            // Both tables must be empty for the encounter. For example, counts of 0 and 1 still
            // return true, and no new rows are inserted.
            if (templateCount == 0 && auditCount == 0)
            {
                isExists = false;
            }

            return isExists;
        }

        /// <summary>
        /// Formats a DateTime as year, two-digit month and two-digit day with no separators. For
        /// example, month 3 and day 12 give 03 and 12 after the year. The year is written exactly
        /// as Year.ToString, without padding. AddVitals and UpdateVitals use it for vitalSignsDate.
        /// </summary>
        private string GetDateStringFromDateTime(DateTime date)
        {
            StringBuilder strBuilder = new StringBuilder();
            strBuilder.Append(date.Year.ToString());
            // Pads only values below 10. Month 3 becomes 03, and month 11 stays 11.
            string month = date.Month >= 10 ? date.Month.ToString() : "0" + date.Month.ToString();
            string day = date.Day >= 10 ? date.Day.ToString() : "0" + date.Day.ToString();
            strBuilder.Append(month);
            strBuilder.Append(day);

            return strBuilder.ToString();
        }

        /// <summary>
        /// Converts a date string to separator-free yyyyMMdd for storage. It returns an empty
        /// string unless the input is exactly ten characters, parses with DateTime.TryParse under
        /// the current culture, and is not DateTime.MinValue. It returns null only if something
        /// inside the try throws.
        /// </summary>
        private static string GetDateString(string date)
        {
            String dateString = String.Empty;
            try
            {
                DateTime tempDate;

                // The length check limits input to a ten-character form such as two-digit month,
                // two-digit day and four-digit year with separators. Shorter forms without leading
                // zeros are rejected even when they would parse.
                if (!string.IsNullOrEmpty(date) && date.Length == 10 && DateTime.TryParse(date, out tempDate) && tempDate != DateTime.MinValue)
                {
                    // Formats with slashes and then removes them, giving year, month and day
                    // digits with nothing between them.
                    dateString = tempDate.ToString("yyyy/MM/dd").Replace("/", "");
                }
            }
            catch
            {
                dateString = null;
            }

            return dateString;
        }

        /// <summary>
        /// Converts a stored or entered date to MM/dd/yyyy. Text that DateTime.TryParse accepts is
        /// reformatted directly. Otherwise an eight-character value is read as yyyyMMdd and
        /// rearranged by position. Anything else gives an empty string. GetVitalSigns,
        /// GetLastMeasuredHeightDate and GetLMP all use it, which is why it is public and static.
        /// </summary>
        public static string GetDate(string dateString)
        {
            String date = String.Empty;
            try
            {
                DateTime tempDate;
                // Parsing is attempted first, so any form the current culture recognises wins over
                // the positional branch.
                if (DateTime.TryParse(dateString, out tempDate))
                {
                    date = tempDate.ToString("MM/dd/yyyy");
                }
                else if (!string.IsNullOrEmpty(dateString) && dateString.Length == 8)
                {
                    // Positions 4 to 5 are the month, 6 to 7 the day and 0 to 3 the year. An
                    // eight-digit value is simply rearranged into month, day and year with
                    // slashes, and the digits are not checked as a date.
                    date = dateString.Substring(4, 2) + "/" + dateString.Substring(6, 2) + "/" +
                           dateString.Substring(0, 4);
                }
            }
            catch
            {
                // Only an exception reaches here, making the result null instead of an empty
                // string.
                date = null;
            }
            return date;
        }

        // 57403: Post 5.8R1 Only Measurement Date (yellow-highlighted) reverted to the format of 5.7 
        private DateTime GetMeasurementDateWithTime(DatabaseClient dbClient, string tableName, Guid seqNo, DateTime date)
        {
            // Adds the stored vitalSignsTime to the record's date. It returns the date unchanged
            // when the client is null, the seq_no is Guid.Empty, no time is stored, or the time
            // text does not match the hh:mm tt pattern. For example, a stored 9:05 AM is padded to
            // 09:05 AM, parsed as 9:05, and combined with the date's year, month and day.
            DateTime measurementDateAndTime = date;
            if (dbClient != null && seqNo != Guid.Empty)
            {
                // Looks up the time by seq_no in the table passed in, which GetVitalSigns gives as
                // its fixed vitals table. This is one extra query per row.
                string query = string.Format("SELECT vitalSignsTime FROM {0} WHERE seq_no = @seq_no", tableName);
                SmartValue result = dbClient.ExecuteSmartValue(query, new SmartParam("@seq_no", seqNo, GalraNo.Data.DBCommand.DbDataTypes.UniqueIdenNullActual, ParameterDirection.Input));
                if (result != null && result.Value != null)
                {
                    string time = result.Value.ToString();
                    // Splits on colons so the hour can be padded. Only the first two pieces are
                    // rejoined, so for a value like 9:05:30 AM the seconds and anything after them
                    // are dropped and the text then fails the pattern.
                    string[] arrTime = time.Split(':');

                    if (arrTime.Length > 0)
                    {
                        // hh requires two hour digits, so a single-digit hour is padded with a
                        // leading zero. A time that already has two digits keeps its original
                        // text.
                        if (arrTime[0].Length == 1)
                        {
                            time = "0" + arrTime[0] + ":" + arrTime[1];
                        }
                    }

                    DateTime tempTime;
                    // Uses the invariant culture with a 12-hour hour, minutes and an AM/PM marker.
                    // A 24-hour value such as 14:30 fails the pattern and leaves the time at
                    // midnight.
                    if (DateTime.TryParseExact(time, "hh:mm tt", CultureInfo.InvariantCulture, DateTimeStyles.None, out tempTime))
                    {
                        // The seconds come from the parsed time and are always 0 under this
                        // pattern. The date's own time part is discarded.
                        measurementDateAndTime = new DateTime(measurementDateAndTime.Year,
                            measurementDateAndTime.Month, measurementDateAndTime.Day, tempTime.TimeOfDay.Hours,
                            tempTime.TimeOfDay.Minutes, tempTime.TimeOfDay.Seconds);
                    }
                }
            }
            return measurementDateAndTime;
        }

        /// <summary>
        /// Wraps the client's time-zone helper. It returns either the localized date or the zone
        /// abbreviation, as an object, depending on isRequireTimeZone. GetVitalSigns calls it twice
        /// per row, calling ToString on the result each time and parsing the date string back into
        /// a DateTime.
        /// </summary>
        private object GetEncounterTimesZone(DatabaseClient client, DateTime timestamp, int timestamp_tz, bool isRequireTimeZone)
        {
            DateTime date;
            string timezone;
            // Both out values are produced on every call; the flag only chooses which one is
            // returned.
            client.TimeZoneDbHelper.GetLocalizedInfo(timestamp, timestamp_tz, out date, out timezone);
            if (isRequireTimeZone)
            {
                return timezone;
            }
            return date;
        }

        #endregion private
    }
}

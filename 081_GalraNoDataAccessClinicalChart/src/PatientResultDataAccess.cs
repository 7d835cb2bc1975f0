/*
 * Reads lab panels with their results for one order or one person, and writes one new panel with
 * its results. Both read paths run a query and pass the rows to the static GetResults. That method
 * groups the rows into panels by unique_obr_num and adds a result for each qualifying row. For
 * each result it also runs three more lookups, each on its own connection: the performing lab
 * address, the specimens and the lab id. AddPanel inserts the panel row and its result rows inside
 * one transaction. Get takes enterprise and practice ids from the session when there is one, and
 * otherwise from the constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel;
using GalraNo.Core;
using GalraNo.Data;
using GalraNo.iFX.Contract;
using GalraNo.iFX.Core;
using RenvoVo.Server;
using GalraNo.iFX.Cache;
using GalraNo.Contract.ClinicalChart;
using GalraNo.Contract.Orders;
using StructureMap;
using Convert = GalraNo.Contract.Orders.Convert;


namespace GalraNo.DataAccess.ClinicalChart
{
    /// <summary>
    /// This class manages results
    /// </summary>
    [IxlaTraAttribute]
    [InProcServiceBehavior]
    public class PatientResultDataAccess : InProcServiceBase, IPatientResultGet, IPatientResultCrud
    {
        #region constants and fields

        /// <summary>
        /// Name of the stored procedure that the person-level reads run. The enterprise, practice
        /// and person ids are passed as its pi_ parameters.
        /// </summary>
        const string GetResultsSp = "ng_lab_get_results";
        /// <summary>
        /// The {0} placeholder receives an extra confidentiality filter, or nothing. The LEFT JOIN
        /// keeps a panel with no live obx rows as a single row whose obs_id is null. Such a panel
        /// comes back with an empty Results list. Rows whose delete_ind is 'Y' are dropped on both
        /// tables. The sort puts each panel's rows together and orders panels by test_desc, then by
        /// newest panel first.
        /// </summary>
        const string GetResultsByOrderSql = @"SELECT r.obs_batt_id, r.test_desc, x.obs_id, l.enc_id, 
			x.result_desc, x.observ_value, x.abnorm_flags, r.coll_date_time, l.create_timestamp AS orderTime, 
			x.units, x.ref_range, x.obx_seq_num, r.unique_obr_num, x.obs_date_time, NULL as enc_id, 
			x.create_timestamp AS resultTime, x.result_seq_num, x.comment_ind, r.ngn_order_num, 
			x.result_comment AS comments, r.create_timestamp AS panelTime, r.obr_comment, 
			r.order_result_stat AS panelStatus, x.observ_result_stat, r.ng_test_desc, x.clinical_name, 
			x.prod_id_code1, x.prod_id_code1_txt, x.prod_id_code1_typ, r.spec_src_code1, r.spec_src_code1_txt, 
            r.coll_date_time_tz, l.create_timestamp_tz as order_create_timestamp_tz, r.date_time_reported, 
			r.date_time_reported_tz, r.create_timestamp_tz as panel_create_timestamp_tz, x.obs_date_time_tz, 
			x.loinc_code FROM lab_nor l, lab_results_obr_p r LEFT JOIN lab_results_obx x ON (r.unique_obr_num = 
			x.unique_obr_num AND (x.delete_ind != 'Y' OR x.delete_ind IS NULL)) WHERE l.order_num = @orderNum AND 
			l.order_num = r.ngn_order_num AND (r.delete_ind != 'Y' OR r.delete_ind IS NULL){0} 
			ORDER BY r.test_desc, r.create_timestamp DESC, x.result_seq_num, x.result_desc";


        /// <summary>
        /// Turns joined panel/result rows into panels, keeping the first-seen order of each
        /// unique_obr_num. Example: rows for panel A, A, B give two panels, A with two results and
        /// B with one. The list is built before returning, so callers may dispose the table and
        /// client right after.
        /// </summary>
        static IEnumerable<ReportedPanel> GetResults(DatabaseClient client, SmartDataTable table)
        {
            // Maps a panel id to its ReportedPanel, so later rows of the same panel add results to
            // the object already built.
            var dict = new Hashtable();
            var panels = new List<ReportedPanel>();

            // These two locals receive the out values of every localization call. The collection
            // time reuses them after the order time.
            var orderCreateDateTimeInClientDateTimeZone = DateTime.MinValue;
            var orderCreateDateTimeZone = string.Empty;

            ReportedPanel panel;
            foreach (var row in table)
            {

                // abnormal, but exists
                if (String.IsNullOrEmpty(row["obs_batt_id"].GetString()) || String.IsNullOrEmpty(row["test_desc"].GetString()))
                    continue;

                // The key for grouping. Rows with the same unique_obr_num share one panel object.
                var uniqueId = row["unique_obr_num"].GetSysGuidSafe();
                if (dict.ContainsKey(uniqueId))
                {
                    panel = (ReportedPanel)dict[uniqueId];
                }
                else
                {
                    // Panel-level columns are read only from the first row of each panel. The same
                    // columns on later rows are ignored.
                    panel = new ReportedPanel
                    {
                        PanelID = uniqueId,
                        OrderID = row["ngn_order_num"].GetSysGuidSafe(),
                        EncounterId = row["enc_id"].GetSysGuidSafe(),
                        ObsBatteryID = row["obs_batt_id"].GetString(),
                        OrderCreateDateTime = row["orderTime"].GetDateTimeSafe(),
                        CollectionDateTime = row["coll_date_time"].IsNull ? (DateTime?)null : row["coll_date_time"].GetDateTime(),
                        CreateDate = row["panelTime"].GetDateTimeSafe(),
                        Description = row["test_desc"].GetString(),
                        GalraNoDescription = row["ng_test_desc"].GetString(),
                        PanelComment = row["obr_comment"].GetString(),
                    };

                    //  Order time
                    client.TimeZoneDbHelper.GetLocalizedInfo(panel.OrderCreateDateTime, row["order_create_timestamp_tz"].GetInt32Safe(), out orderCreateDateTimeInClientDateTimeZone,out orderCreateDateTimeZone);
                    panel.OrderCreateDateTime = orderCreateDateTimeInClientDateTimeZone;
                    panel.OrderCreateTimeZoneAbbreviation = orderCreateDateTimeZone;

                    //  CollectionDateTime
                    if (panel.CollectionDateTime.HasValue)
                    {
                        // Collection time is localized only when the column was not null.
                        // Otherwise CollectionDateTime stays null and no abbreviation is set.
                        client.TimeZoneDbHelper.GetLocalizedInfo(panel.CollectionDateTime.Value,row["coll_date_time_tz"].GetInt32Safe(),out orderCreateDateTimeInClientDateTimeZone,out orderCreateDateTimeZone);
                        panel.CollectionDateTime = orderCreateDateTimeInClientDateTimeZone;
                        panel.CollectionTimeZoneAbbreviation = orderCreateDateTimeZone;
                    }

                    // An empty or null panel status leaves ResultStatus at the ReportedPanel
                    // default rather than converting it.
                    var panelStatus = row["panelStatus"].GetString();
                    if (!string.IsNullOrEmpty(panelStatus))
                        panel.ResultStatus = Convert.ToResultStatus(panelStatus);

                    // Registering the panel before any result is added means even a row without a
                    // usable obs_id creates the panel.
                    dict[uniqueId] = panel;
                    panels.Add(panel);
                }

                // Rows with no obs_id (from the LEFT JOIN), or with the document or image obs ids,
                // add no result. They still create the panel.
                var obsID = row["obs_id"].GetString();
                if (!string.IsNullOrEmpty(obsID)
                    && obsID != ReportedDocument.DocumentObsID
                    && obsID != ReportedDocument.ImageObsID)
                {
                    var result = new ReportedResult
                    {
                        PanelID = uniqueId,
                        ObservationID = obsID,
                        ObxSequence = row["obx_seq_num"].GetInt32Safe(),
                        Description = row["result_desc"].GetString(),
                        ClinicalName = row["clinical_name"].GetString(),
                        Value = row["observ_value"].GetString(),
                        Flag = row["abnorm_flags"].GetString(),
                        Units = row["units"].GetString(),
                        Range = row["ref_range"].GetString(),
                        ObsDateTime = row["obs_date_time"].GetDateTimeSafe(),
                        DisplaySequence = row["result_seq_num"].GetInt32Safe(),
                        Comment = row["comments"].GetString()
                    };

                    // As with the panel, an empty status string leaves the result's default status
                    // untouched.
                    var resultStatus = row["observ_result_stat"].GetString();
                    if (!string.IsNullOrEmpty(resultStatus))
                        result.ResultStatus = Convert.ToResultStatus(resultStatus);

                    // track the highest abnormal flag index in the panel
                    var flagIndex = Convert.ToAbnormalFlagIndex(result.Flag);
                    // The panel keeps the largest flag index seen across its results. Example:
                    // results with indexes 0, 2 and 1 leave AbnormalFlagIndex at 2.
                    if (panel.AbnormalFlagIndex < flagIndex)
                        panel.AbnormalFlagIndex = flagIndex;

                    // This lookup and the two below run once per result row, not once per panel.
                    // Each opens a new connection, so a panel with n results triggers 3n extra
                    // queries.
                    var perfLab = GetPerformingLab(panel.OrderID, uniqueId);
                    if (perfLab != null)
                    {
                        // A null address, meaning no row was found, keeps whatever address the
                        // panel already had.
                        panel.LabAddress = perfLab;
                    }

                    // An empty specimen list is not assigned, so Specimens keeps its previous
                    // value.
                    var lstLabSpec = GetLabSpecimenDetails(panel.OrderID, uniqueId);
                    if (lstLabSpec != null && lstLabSpec.Count > 0)
                    {
                        panel.Specimens = lstLabSpec;
                    }

                    // Assigned on every result, so the value from the last result row of the panel
                    // remains.
                    panel.LabId = GetLabIdByOrderId(panel.OrderID);

                    // Results are appended in row order, which for the order query follows
                    // result_seq_num and then result_desc.
                    panel.Results.Add(result);
                }
            }

            return panels;
        }


        /// <summary>
        /// Returns the performing lab name and address from the first obx row of the panel, or null
        /// when the panel has no obx rows. The orderId argument is passed as a parameter, but the
        /// text filters only on unique_obr_num.
        /// </summary>
        static PerformingLabAddress GetPerformingLab(Guid orderId, Guid resultId)
        {
            var perfParams = new SmartParam[]
                             {
                                 new SmartParam("@orderId", orderId),
                                 new SmartParam("@resultId", resultId)
                             };

            var sbSqlPerforming = " SELECT TOP 1 prod_id_code1_txt, perf_org_addr_line_1, perf_org_addr_line_2, perf_org_addr_city, perf_org_addr_state, perf_org_addr_zip ";
            sbSqlPerforming += " FROM lab_results_obx WHERE unique_obr_num = @resultId";

            PerformingLabAddress perfAddress = null;
            using (var client = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                using (var table = new SmartDataTable(sbSqlPerforming, client, perfParams))
                {
                    // TOP 1 limits the loop to at most one pass, so a non-null result always
                    // reflects a single row.
                    foreach (var row in table)
                    {
                        perfAddress = new PerformingLabAddress();
                        perfAddress.PerformingLabName = row["prod_id_code1_txt"].GetString();
                        perfAddress.AddressLine1 = row["perf_org_addr_line_1"].GetString();
                        perfAddress.AddressLine2 = row["perf_org_addr_line_2"].GetString();
                        perfAddress.City = row["perf_org_addr_city"].GetString();
                        perfAddress.State = row["perf_org_addr_state"].GetString();
                        perfAddress.Zip = row["perf_org_addr_zip"].GetString();
                    }
                }
            }

            return perfAddress;
        }


        /// <summary>
        /// Collects every specimen row for the panel. It returns an empty list, not null, when none
        /// exist.
        /// </summary>
        static List<LabSpecimen> GetLabSpecimenDetails(Guid orderId, Guid resultId)
        {
            var specimenParams = new SmartParam[]
                             {
                                 new SmartParam("@orderId", orderId),
                                 new SmartParam("@resultId", resultId)
                             };

            var sbSqlSpecimen = " SELECT specimen_src_site_id, specimen_src_site_text, specimen_reject_reason, specimen_condition ";
            sbSqlSpecimen += " FROM lab_results_specimen WHERE unique_obr_num = @resultId";

            List<LabSpecimen> specimen = new List<LabSpecimen>();
            using (var client = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                using (var table = new SmartDataTable(sbSqlSpecimen, client, specimenParams))
                {
                    foreach (var row in table)
                    {
                        LabSpecimen labSpecimen = new LabSpecimen();

                        labSpecimen.SourceSiteId = row["specimen_src_site_id"].GetString();
                        labSpecimen.SourceSiteName = row["specimen_src_site_text"].GetString();
                        labSpecimen.RejectReason = row["specimen_reject_reason"].GetString();
                        labSpecimen.Condition = row["specimen_condition"].GetString();

                        specimen.Add(labSpecimen);
                    }
                }
            }

            return specimen;
        }

        /// <summary>
        /// Returns ufo_num for the order. It returns an empty string when the order row is missing
        /// or its ufo_num is empty.
        /// </summary>
        static string GetLabIdByOrderId(Guid orderId)
        {
            var lisParams = new SmartParam[]
                             {
                                 new SmartParam("@orderId", orderId)
                             };

            var sbSqlLis = " SELECT ufo_num FROM lab_nor WHERE order_num = @orderId ";

            string labId = string.Empty;
            using (var client = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                using (var table = new SmartDataTable(sbSqlLis, client, lisParams))
                {
                    foreach (var row in table)
                    {
                        // If several rows matched, the last one read would win.
                        labId = !string.IsNullOrEmpty(row["ufo_num"].GetString()) ? row["ufo_num"].GetString() : string.Empty;
                    }
                }
            }

            return labId;
        }

        #endregion

        #region construction

        /// <summary>
        /// Leaves both ids empty. Get then depends on Session to supply them.
        /// </summary>
        [DefaultConstructor]
        public PatientResultDataAccess()
        { }

        /// <summary>
        /// Sets the ids that Get uses when there is no Session.
        /// </summary>
        public PatientResultDataAccess(string enterpriseId, string practiceId)
        {
            _enterpriseId = enterpriseId;
            _practiceId = practiceId;
        }

        /// <summary>
        /// Instance state shared by calls. Get overwrites both fields from Session, so later calls
        /// on the same instance see the session values.
        /// </summary>
        string _enterpriseId = string.Empty;
        string _practiceId = string.Empty;

        #endregion

        #region IPatientResultGet Members

        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<ReportedPanel> GetResults(Guid orderId, bool showConfidential)
        {
            // With showConfidential false, the filter " AND r.confidential_ind = @confidential" is
            // spliced in and bound to 'N', so only non-confidential panels return. With true, no
            // filter is added and only @orderNum is bound.
            var sql = string.Format(GetResultsByOrderSql, showConfidential ? string.Empty : " AND r.confidential_ind = @confidential");
            var parameters = !showConfidential
                ? new[] { new SmartParam("@orderNum", orderId), new SmartParam("@confidential", 'N') }
                : new[] { new SmartParam("@orderNum", orderId) };

            SmartDataTable table;
            IEnumerable<ReportedPanel> results;
            using (var client = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                table = new SmartDataTable(sql, client, parameters);
                // The rows are read inside the using block, because GetResults needs the open
                // client for time zone localization.
                results = GetResults(client, table);
            }

            return results;
        }

        #endregion

        #region IPatientResultCrud Members

        /// <summary>
        /// Writes the panel (lab_results_obr_p) and its results (lab_results_obx) in one
        /// transaction, as GetResults reads them back; a panel without an id gets a new one.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public void AddPanel(ReportedPanel panel)
        {
            if (panel == null)
                throw new ArgumentNullException("panel");
            // An empty id is replaced, and the caller's panel object sees the new id.
            if (panel.PanelID == Guid.Empty)
                panel.PanelID = Guid.NewGuid();

            const string panelSql = @"INSERT INTO lab_results_obr_p (unique_obr_num, ngn_order_num, obs_batt_id, test_desc, ng_test_desc,
                obr_comment, order_result_stat, coll_date_time, create_timestamp, delete_ind, confidential_ind)
                VALUES (@panelId, @orderId, @battery, @desc, @ngDesc, @comment, @status, @collected, @created, 'N', 'N')";
            const string resultSql = @"INSERT INTO lab_results_obx (obs_id, unique_obr_num, obx_seq_num, result_seq_num, result_desc,
                clinical_name, observ_value, units, ref_range, abnorm_flags, observ_result_stat, obs_date_time, result_comment,
                delete_ind, create_timestamp) VALUES (@obsId, @panelId, @obxSeq, @seq, @desc, @clinicalName, @value, @units,
                @range, @flag, @status, @obsTime, @comment, 'N', @created)";

            using (var client = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                // A panel without a CreateDate is stamped with the server's current time. That
                // single value is used for the panel row and for every result row.
                var created = panel.CreateDate == DateTime.MinValue ? client.TimeZoneDbHelper.ServerNow : panel.CreateDate;
                // The panel and all its results commit together. Any exception rolls back every
                // insert already made and is rethrown.
                client.BeginSmartTransaction();
                try
                {
                    client.ExecuteNonQuery(panelSql,
                        new SmartParam("@panelId", panel.PanelID), new SmartParam("@orderId", panel.OrderID),
                        new SmartParam("@battery", panel.ObsBatteryID), new SmartParam("@desc", panel.Description, typeof(string), ParameterDirection.Input),
                        new SmartParam("@ngDesc", panel.GalraNoDescription, typeof(string), ParameterDirection.Input),
                        new SmartParam("@comment", panel.PanelComment, typeof(string), ParameterDirection.Input),
                        new SmartParam("@status", Convert.ToString(panel.ResultStatus, false)),
                        new SmartParam("@collected", panel.CollectionDateTime, typeof(DateTime), ParameterDirection.Input),
                        new SmartParam("@created", created));
                    // A null Results list is treated as empty, so only the panel row is written.
                    foreach (var result in panel.Results ?? new List<ReportedResult>())
                    {
                        client.ExecuteNonQuery(resultSql,
                            new SmartParam("@obsId", result.ObservationID), new SmartParam("@panelId", panel.PanelID),
                            new SmartParam("@obxSeq", result.ObxSequence), new SmartParam("@seq", result.DisplaySequence),
                            new SmartParam("@desc", result.Description, typeof(string), ParameterDirection.Input),
                            new SmartParam("@clinicalName", result.ClinicalName, typeof(string), ParameterDirection.Input),
                            new SmartParam("@value", result.Value, typeof(string), ParameterDirection.Input),
                            new SmartParam("@units", result.Units, typeof(string), ParameterDirection.Input),
                            new SmartParam("@range", result.Range, typeof(string), ParameterDirection.Input),
                            new SmartParam("@flag", result.Flag, typeof(string), ParameterDirection.Input),
                            new SmartParam("@status", Convert.ToString(result.ResultStatus, false)),
                            new SmartParam("@obsTime", result.ObsDateTime),
                            new SmartParam("@comment", result.Comment, typeof(string), ParameterDirection.Input),
                            new SmartParam("@created", created));
                    }
                    client.CommitSmartTransaction();
                }
                catch
                {
                    client.RollbackSmartTransaction();
                    throw;
                }
            }
        }
        

        /// <summary>
        /// Returns up to 125 panels for a person, keyed by panel id. When enterpriseChart is true,
        /// an empty practice id is sent so the procedure is not limited to one practice.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public Dictionary<Guid, ReportedPanel> Get(Guid personId, bool enterpriseChart)
        {
            // Session values take priority over the constructor ids and replace them on this
            // instance.
            if (Session != null)
            {
                _enterpriseId = Session.EnterpriseId;
                _practiceId = Session.PracticeId;
            }

            var arParms = new[]
                              {
                                  new SmartParam("pi_person_id", personId),
                                  new SmartParam("pi_enterprise_id", _enterpriseId),
                                  new SmartParam("pi_practice_id", enterpriseChart ? string.Empty : _practiceId)
                              };


            IEnumerable<ReportedPanel> panels;
            using (var client = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                using (var table = new SmartDataTable(GetResultsSp, client, arParms))
                {
                    panels = GetResults(client, table);
                }
            }

            var dict = new Dictionary<Guid, ReportedPanel>();
            // Take(125) caps the dictionary size. Which panels survive depends on the order the
            // stored procedure returns. Panel ids are already distinct because GetResults groups
            // by them, so Add meets no duplicate key.
            foreach (var panel in panels.Take(125))
            {
                // Every returned panel is stamped with the instance practice id, even for an
                // enterprise chart read.
                panel.PracticeID = _practiceId;
                dict.Add(panel.PanelID, panel);
            }

            return dict;
        }


        /// <summary>
        /// Same stored procedure as Get, but with caller-supplied ids. It returns every panel with
        /// no cap and does not set PracticeID.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<ReportedPanel> GetResults(string enterpriseId, string practiceId, Guid personId)
        {
            var arParms = new[]
									{
									new SmartParam("pi_person_id", personId),
									new SmartParam("pi_enterprise_id", enterpriseId),
									new SmartParam("pi_practice_id", practiceId)
			                    };

            using (var client = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                using (var table = new SmartDataTable(GetResultsSp, client, arParms))
                {
                    return GetResults(client, table);
                }
            }
        }
    
        #endregion

        #region IDisposable Members

        /// <summary>
        /// There is nothing to release, because every method opens and disposes its own
        /// DatabaseClient.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion
    }
}

#region Using Directives

using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Threading;
using GalraNo.Contract.ClinicalChart;
using GalraNo.Contract.Mobile;
using GalraNo.Core;
using GalraNo.Core.Logging;
using GalraNo.DataAccess.ApplicationInfo;
using GalraNo.Data;
using GalraNo.iFX.Core;
using GalraNo.iFX.Data.Entity;
using GalraNo.iFX.Data.Schema;
using RenvoVo;
using StructureMap;
using GalraNo.Contract.Mobile.ClinicalChart;
using RenvoVo.Server;


#endregion

namespace GalraNo.DataAccess.ClinicalChart
{
    [IxlaTra]
    [InProcServiceBehavior]
    public class PatientExtendedDataAccess : InProcServiceBase, IPatientExtendedDataAccess
    {
        #region 'Constructor Region'

        /// <summary>
        /// These fields scope the query. They start empty, the two-argument constructor sets them,
        /// and Get replaces them with Session's ids when a session exists.
        /// </summary>
        private string m_enterpriseId = string.Empty;

        private string m_practiceId = string.Empty;

        [DefaultConstructor]
        public PatientExtendedDataAccess()
        {
        }

        public PatientExtendedDataAccess(string enterpriseId, string practiceId)
        {
            m_enterpriseId = enterpriseId;
            m_practiceId = practiceId;
        }

        #endregion

        #region 'Public Method Region'

        /// <summary>
        /// Loads the objs for a given patient
        /// </summary>
        /// <param name="personId">The id for the patient</param>
        /// <param name="enterpriseChart">If true, the objs for the patient in the practice enterprise will be returned,
        ///          if false, only the objs for the patient in the current practice will be returned</param>
        /// <returns>A list of objs</returns>
        public Dictionary<string, PatientExtended> Get(Guid personId, bool enterpriseChart)
        {
            // The managed thread id is traced at the start and end of each call.
            string DBTracetext = "Thread {0} PatientExtended DB Start";
            int threadid = Thread.CurrentThread.ManagedThreadId;
            Logger.Trace(string.Format(DBTracetext, threadid.ToString(CultureInfo.InvariantCulture)));
            if (Session != null)
            {
                m_enterpriseId = Session.EnterpriseId;
                m_practiceId = Session.PracticeId;
            }

            var results = new Dictionary<string, PatientExtended>();

            var dbparams = new List<SmartParam>();
            string where = "enterprise_id = @enterpriseId";
            dbparams.Add(new SmartParam("@enterpriseId", m_enterpriseId, ParameterDirection.Input));

            // The newer layout is the default: if the version string cannot be parsed, isOldKBM
            // stays false.
            bool isOldKBM = false;
            using (ApplicationInfoDataAccess dal = new ApplicationInfoDataAccess())
            {
                Version kbmVersion;

                if (Version.TryParse(dal.GetKBMVersion(), out kbmVersion))
                {
                    isOldKBM = kbmVersion.CompareTo(new Version("8.3.0.0")) < 0;
                }
            }

            string tableName = "person_support_role";
            // Only person_support_role is checked against this list. The patient_ columns the join
            // reads, such as blood_type, are not validated in this layout.
            string[] schemaColumns = {
                "practice_id", "person_id", "created_by", "create_timestamp", "modified_by",
                "modify_timestamp", "last_name", "first_name", "middle_name", "address_line_1",
                "address_line_2", "city", "state", "zip", "home_phone", "cell_phone", "cell_phone_comment"
            };

            IEnumerable<PatientExtended> extendedPatient = null;
            DatabaseSchemaValidator validator = new DatabaseSchemaValidator();

            if (!isOldKBM)
            {
                if (validator.ValidateTableSchema(tableName, schemaColumns))
                {
                    if (!enterpriseChart)
                    {
                        where += " AND p.practice_id = @practiceId";
                        dbparams.Add(new SmartParam("@practiceId", m_practiceId, ParameterDirection.Input));
                    }
                    where += " AND p.person_id = @personId";
                    dbparams.Add(new SmartParam("@personId", personId, ParameterDirection.Input));
                    // @CodeType feeds the subquery that turns psr.relation_code into its
                    // description from code_tables. "top 1" keeps that subquery to a single value.
                    dbparams.Add(new SmartParam("@CodeType", "relation", ParameterDirection.Input));

                    // build query
                    //emer_relation is using top 1 as recently, we started getting multiple rows in person_support_role for the same patient
                    string sql = string.Format("Select p.practice_id,p.person_id,p.created_by as created_by, p.create_timestamp as create_timestamp,p.modified_by,p.modify_timestamp as modify_timestamp,(select top 1 description from code_tables where code_type=@CodeType and code = psr.relation_code) as emer_relation,last_name as emer_last,first_name as emer_first,middle_name as emer_mi,psr.address_line_1 as emer_addr1,psr.address_line_2 as emer_addr2,psr.city as emer_city,psr.state as emer_state,psr.zip as emer_zip ,home_phone as emer_phone,psr.cell_phone as emer_altphone,cell_phone_comment as emer_altdesc,p.blood_type as blood_type , p.NoAllergies as NoAllergies from patient_ p left outer join  person_support_role psr on psr.person_id = p.person_id  WHERE {0} order by psr.create_timestamp desc", where);

                    // The left outer join keeps a patient_ row even when it has no support role,
                    // and its emergency fields come back null. A patient with several support
                    // roles yields several rows, sorted with the newest create_timestamp first.
                    using (DatabaseClient dbclient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                    {
                        using (SmartDataTable dt = new SmartDataTable(sql, dbclient, dbparams.ToArray()))
                        {
                            extendedPatient = new EntityHelper<PatientExtended>(dt);
                        }
                    }

                    //because of the join, if there are more than 1 results from db -> we are currently taking the first obj
                    foreach (PatientExtended row in extendedPatient)
                    {
                        // Only the first row for each PracticeId is kept, so the descending order
                        // makes the newest support role win for each practice. With
                        // enterpriseChart true, one entry per practice in the enterprise can come
                        // back.
                        if (!results.ContainsKey(row.PracticeId))
                        {
                            results.Add(row.PracticeId, row);
                        }
                    }
                }
                else
                {
                    // When the check fails, no query runs and the empty dictionary is returned.
                    Logger.Trace("Thread " + Thread.CurrentThread.ManagedThreadId + " PatientExtended data access - failed to validate person_support_role template schema, extended patient data will not be available");
                }
            }
            else
            {
                tableName = "patient_";
                // In the old layout this list both validates patient_ and becomes the SELECT
                // column list, so any column added here is also queried.
                schemaColumns = new[]
                                        {
                        "enterprise_id", "practice_id", "person_id", "created_by", "create_timestamp",
                        "modified_by", "modify_timestamp", "emer_relation", "emer_last", "emer_first",
                        "emer_mi", "emer_addr1", "emer_addr2", "emer_city", "emer_state", "emer_zip",
                        "emer_phone", "emer_altphone", "emer_altdesc", "blood_type", "NoAllergies"
                    };

                if (validator.ValidateTableSchema(tableName, schemaColumns))
                {
                    if (!enterpriseChart)
                    {
                        where += " AND practice_id = @practiceId";
                        dbparams.Add(new SmartParam("@practiceId", m_practiceId, ParameterDirection.Input));
                    }
                    where += " AND person_id = @personId";
                    dbparams.Add(new SmartParam("@personId", personId, ParameterDirection.Input));

                    // build query

                    string sqlcolumn = String.Join(", ", schemaColumns);
                    // With enterpriseChart false this gives "SELECT enterprise_id, ... FROM
                    // patient_ WHERE enterprise_id = @enterpriseId AND practice_id = @practiceId
                    // AND person_id = @personId".
                    string sql = string.Format("SELECT {0} FROM {1} WHERE {2}", sqlcolumn, tableName, where);

                    using (DatabaseClient dbclient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                    {
                        using (SmartDataTable dt = new SmartDataTable(sql, dbclient, dbparams.ToArray()))
                        {
                            extendedPatient = new EntityHelper<PatientExtended>(dt);
                        }
                    }

                    foreach (PatientExtended row in extendedPatient)
                    {
                        // As in the newer layout, the first row for each PracticeId is kept and
                        // any later row with the same key is skipped.
                        if (!results.ContainsKey(row.PracticeId))
                        {
                            results.Add(row.PracticeId, row);
                        }
                    }
                }

                else
                {
                    Logger.Trace("Thread " + Thread.CurrentThread.ManagedThreadId + " PatientExtended data access - failed to validate Patient_ template schema, extended patient data will not be available");
                }
            }
            Logger.Trace("Thread " + Thread.CurrentThread.ManagedThreadId + " PatientExtended data access done");
            // The dictionary is empty when the schema check failed or when no patient_ row matched
            // the filter.
            return results;
        }

        #endregion
    }

}

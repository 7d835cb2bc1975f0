using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.ServiceModel;

using GalraNo.Contract.ClinicalChart;
using GalraNo.Core;

using GalraNo.iFX.Core;
using GalraNo.iFX.Data.Entity;
using GalraNo.iFX.Data.Schema;

using GalraNo.Data;

using RenvoVo.Server;

namespace GalraNo.DataAccess.ClinicalChart
{
    /// <summary>
    /// Data access class for retrieving a list of Generic Reports from the repository
    /// </summary>
    [IxlaTra]
    [InProcServiceBehavior]
    public class PatientReportDataAccess : InProcServiceBase, IPatientReportGet
    {        
        /// <summary>
        /// Filled from the constructor or overwritten from Session in Get; empty when neither
        /// supplies them.
        /// </summary>
        private string m_enterpriseId = string.Empty;
        private string m_practiceId = string.Empty;

        /// <summary>
        /// Default constructor
        /// </summary>
        public PatientReportDataAccess()
        { 
        }

        /// <summary>
        /// Constructor that sets session identification info.
        /// </summary>
        /// <param name="enterpriseId"></param>
        /// <param name="practiceId"></param>
        public PatientReportDataAccess(string enterpriseId, string practiceId)
        {
            m_enterpriseId = enterpriseId;
            m_practiceId = practiceId;
        }

        /// <summary>
        /// Get all Generic Reports for the given person.
        /// </summary>
        /// <param fileName="personId">Unique identifier for the person</param>
        /// <returns>Dictionary of all Generic Reports associated with the given person</returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public Dictionary<Guid, PatientReport> Get(Guid personId, bool enterpriseChart)
        {
            // Session values take precedence over constructor arguments and overwrite the fields
            // for later calls.
            if (Session != null)
            {
                m_enterpriseId = Session.EnterpriseId;
                m_practiceId = Session.PracticeId;
            }

            using (var dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                // Keyed by report_id; ToDictionary throws if two rows share a report_id, which
                // DISTINCT does not prevent when encounter columns differ.
                return GetReports(dbClient, personId, enterpriseChart).ToDictionary(report => report.ReportId);
            }
        }

        /// <summary>
        /// Get all Generic Reports for the given person.
        /// </summary>
        /// <param fileName="dbClient">Client connection to the database</param>
        /// <param fileName="personId">Unique identifier for the person</param>
        /// <returns>Collection of all Generic Reports associated with the given person</returns>
        private IEnumerable<PatientReport> GetReports(DatabaseClient dbClient, Guid personId, bool enterpriseChart)
        {
            // Add nolock hint designed to allow READ UNCOMMITTED transaction isolation level.
            string nolock = "";
            if (dbClient.DBType == DatabaseType.MSSQL)
            {
                // Must have a space before the String.
                nolock = " WITH (NOLOCK) ";
            }

            var parameters = new List<SmartParam>();
            
            // Comma join; the encounter conditions at the end of the WHERE are its only join
            // predicate, so dropping them yields a cross product.
            string sqlSelect = "SELECT DISTINCT p.enterprise_id, p.practice_id, p.person_id, p.case_id, p.enc_timestamp, p.enc_id, r.report_desc, r.report_id " +
                "FROM patient_reports r " + nolock + ", patient_encounter p " + nolock + " ";

            string sqlWhere = "WHERE r.enterprise_id = @enterpriseId ";
            parameters.Add(new SmartParam("@enterpriseId", m_enterpriseId));

            // Skipping the practice filter widens the query to every practice in the enterprise.
            if (!enterpriseChart)
            {
                sqlWhere += "AND r.practice_id = @practiceId ";
                parameters.Add(new SmartParam("@practiceId", m_practiceId));
            }

            sqlWhere += "AND r.person_id = @personId ";
            parameters.Add(new SmartParam("@personId", personId));

            sqlWhere += "AND p.enterprise_id = r.enterprise_id ";

            // In practice scope the encounter must also be in the same practice; in enterprise
            // scope an encounter from any practice matches.
            if (!enterpriseChart)
            {
                sqlWhere += "AND p.practice_id = r.practice_id ";
            }

            // Reports without a matching encounter row are left out of the result.
            sqlWhere += "AND p.person_id = r.person_id AND p.enc_id = r.enc_id ";

            var sqlQuery = sqlSelect + sqlWhere;

            using (var smartDatatable = new SmartDataTable(sqlQuery, dbClient, parameters.ToArray()))
            {
                // Returned from inside the using block, so the helper must have read its rows
                // before the table is disposed.
                return new EntityHelper<PatientReport>(smartDatatable);
            }
        }
    }
}

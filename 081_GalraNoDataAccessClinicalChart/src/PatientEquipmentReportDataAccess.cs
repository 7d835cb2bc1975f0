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
    /// Data access class for retrieving a list of equipment reports from the repository
    /// </summary>
    [IxlaTra]
    [InProcServiceBehavior]
    public class PatientEquipmentReportDataAccess : InProcServiceBase, IPatientEquipmentReportGet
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
        public PatientEquipmentReportDataAccess()
        { 
        }

        public PatientEquipmentReportDataAccess(string enterpriseId, string practiceId)
        {
            m_enterpriseId = enterpriseId;
            m_practiceId = practiceId;
        }

        /// <summary>
        /// Get all patient equipment reports for the given person.
        /// </summary>
        /// <param fileName="personId">Unique identifier for the person</param>
        /// <returns>All equipment reports associated with the given person</returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public Dictionary<Guid, PatientEquipmentReport> Get(Guid personId, bool enterpriseChart)
        {            
            // Session values take precedence over constructor arguments and overwrite the fields
            // for later calls.
            if(Session != null)
            {
                m_enterpriseId = Session.EnterpriseId;
                m_practiceId = Session.PracticeId;
            }

            using (var dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                // ToDictionary throws if two rows share a uniq_id; the result is built while the
                // connection is still open.
                return GetEquipmentReports(dbClient, personId, enterpriseChart).ToDictionary(report => report.UniqId);
            }
        }

        /// <summary>
        /// Get all of the equipment reports for the given person.
        /// </summary>
        /// <param fileName="dbClient">Client connection to the database</param>
        /// <param fileName="personId">Unique identifier for the person</param>
        /// <returns>List of all of the equipment reports associated with the given person</returns>
        private IEnumerable<PatientEquipmentReport> GetEquipmentReports(DatabaseClient dbClient, Guid personId, bool enterpriseChart)
        {
            // Add nolock hint designed to allow READ UNCOMMITTED transaction isolation level.
            string nolock = "";
            // The hint is only added for SQL Server, so other database types get the same query
            // without it.
            if (dbClient.DBType == DatabaseType.MSSQL)
            {
                // Must have a space before the String.
                nolock = " WITH (NOLOCK) ";
            }

            var parameters = new List<SmartParam>();

            // The left join keeps reports whose type has no description row;
            // ert.equip_report_description is then null.
            string sqlSelect = "SELECT " +
                               "peq.uniq_id, " +
                               "peq.create_timestamp, " +
                               "ert.equip_report_description, " +
                               "peq.test_status " +
                               "FROM Patient_Equip_Rpt peq " + nolock +
                               "LEFT OUTER JOIN Equip_Report_Types ert " + nolock + "ON ert.equip_report_num = peq.equip_report_num ";

            // Clause order matters: the enterprise filter opens the WHERE, and each later part
            // starts with AND and ends with a space.
            string sqlWhere = "WHERE peq.enterprise_id = @enterpriseId ";
            parameters.Add(new SmartParam("@enterpriseId", m_enterpriseId));

            // Skipping the practice filter widens the query to every practice in the enterprise.
            if (!enterpriseChart)
            {
                sqlWhere += "AND peq.practice_id = @practiceId ";
                parameters.Add(new SmartParam("@practiceId", m_practiceId));
            }

            sqlWhere += "AND peq.person_id = @personId ";
            parameters.Add(new SmartParam("@personId", personId));

            // Both cases are checked so either spelling of the flag hides a deleted report.
            sqlWhere += "AND (peq.delete_ind <> 'Y' AND peq.delete_ind <> 'y') ";

            var sqlQuery = sqlSelect + sqlWhere;

            using (var smartDatatable = new SmartDataTable(sqlQuery, dbClient, parameters.ToArray()))
            {
                // Returned from inside the using block, so the helper must have read its rows
                // before the table is disposed.
                return new EntityHelper<PatientEquipmentReport>(smartDatatable);
            }
        }
    }
}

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
    /// Data access class for retrieving a list of Email Documents from the repository
    /// </summary>
    [IxlaTra]
    [InProcServiceBehavior]
    public class PatientEmailDataAccess : InProcServiceBase, IPatientEmailGet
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
        public PatientEmailDataAccess()
        { 
        }

        public PatientEmailDataAccess(string enterpriseId, string practiceId)
        {
            m_enterpriseId = enterpriseId;
            m_practiceId = practiceId;
        }

        /// <summary>
        /// Get all patient Email Documents for the given person.
        /// </summary>
        /// <param fileName="personId">Unique identifier for the person</param>
        /// <returns>All Email Documents associated with the given person</returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public Dictionary<Guid, PatientEmail> Get(Guid personId, bool enterpriseChart)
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
                // Keyed by email_id; ToDictionary throws if DISTINCT still leaves two rows with
                // the same id, such as one email matched to differing encounter rows.
                return GetEmails(dbClient, personId, enterpriseChart).ToDictionary(report => report.EmailId);
            }
        }

        /// <summary>
        /// Get all of the Email Documents for the given person.
        /// </summary>
        /// <param fileName="dbClient">Client connection to the database</param>
        /// <param fileName="personId">Unique identifier for the person</param>
        /// <returns>List of all of the Email Documents associated with the given person</returns>
        private IEnumerable<PatientEmail> GetEmails(DatabaseClient dbClient, Guid personId, bool enterpriseChart)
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
            string sqlSelect = "SELECT DISTINCT p.enterprise_id, p.practice_id, p.person_id, p.enc_timestamp, p.enc_timestamp_tz, p.enc_id, e.email_desc, e.email_id, e.email_file, e.location, e.sub_location " +
                "FROM patient_email e " + nolock + ", patient_encounter p " + nolock + " ";

            string sqlWhere = "WHERE e.enterprise_id = @enterpriseId ";
            parameters.Add(new SmartParam("@enterpriseId", m_enterpriseId));

            // Skipping the practice filter widens the query to every practice in the enterprise.
            if(!enterpriseChart)
            {
                sqlWhere += "AND e.practice_id = @practiceId ";
                parameters.Add(new SmartParam("@practiceId", m_practiceId));
            }
            
            sqlWhere += "AND e.person_id = @personId ";
            parameters.Add(new SmartParam("@personId", personId));

            sqlWhere += "AND p.enterprise_id = e.enterprise_id ";

            // In practice scope the encounter must also be in the same practice; in enterprise
            // scope an encounter from any practice matches.
            if (!enterpriseChart)
            {
                sqlWhere += "AND p.practice_id = e.practice_id ";
            }

            // Matching on enc_id ties each email to its own encounter; only emails with a matching
            // encounter row are returned.
            sqlWhere += "AND p.person_id = e.person_id AND p.enc_id = e.enc_id ";
            var sqlQuery = sqlSelect + sqlWhere;

            using (var smartDatatable = new SmartDataTable(sqlQuery, dbClient, parameters.ToArray()))
            {
                // Returned from inside the using block, so the helper must have read its rows
                // before the table is disposed.
                return new EntityHelper<PatientEmail>(smartDatatable);
            }
        }
    }
}

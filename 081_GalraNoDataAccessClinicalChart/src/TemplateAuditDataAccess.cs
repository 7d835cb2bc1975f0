/*
 * Reads a person's medical-records template audit rows from the main database and returns them as
 * TemplateAudit entities in a dictionary. Get takes the enterprise and practice ids from the
 * service session when there is one, adds an optional practice filter and opens a DatabaseClient.
 * GetTemplateAudit builds the SQL, adds the enterprise parameter and runs the query. It then fills
 * any blank display name through FormatTemplateName before wrapping the rows in an EntityHelper.
 * Get and GetTemplateAudit both append to the same parameter list, so the list must hold every
 * parameter named in the final query text.
 */
using GalraNo.Contract.ClinicalChart;
using GalraNo.iFX.Data.Entity;
using RenvoVo.Server;
using StructureMap;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GalraNo.Data;
using GalraNo.iFX.Core;

namespace GalraNo.DataAccess.ClinicalChart
{
    [IxlaTra]
    [InProcServiceBehavior]
    public class TemplateAuditDataAccess : InProcServiceBase, ITemplateAuditGet
    {
        /// <summary>
        /// Ids used in the query, empty by default. They stay on the instance, and every Get that
        /// has a session overwrites them.
        /// </summary>
        private string m_enterpriseId = string.Empty;
        private string m_practiceId = string.Empty;

        public TemplateAuditDataAccess()
        {
        }

        /// <summary>
        /// For use without a service session: the ids given here go into the query unchanged unless
        /// a session later replaces them.
        /// </summary>
        public TemplateAuditDataAccess(string enterpriseId, string practiceId)
        {
            m_enterpriseId = enterpriseId;
            m_practiceId = practiceId;
        }

        #region ITemplateAuditGet Members

        /// <summary>
        /// The operation does not require a transaction scope; it only reads.
        /// </summary>
        [System.ServiceModel.OperationBehavior(TransactionScopeRequired = false)]
        public Dictionary<Guid, TemplateAudit> Get(Guid personId, bool enterpriseChart)
        {
            // When a service session exists, its enterprise and practice ids replace whatever the
            // constructor set.
            if (base.Session != null)
            {
                m_enterpriseId = base.Session.EnterpriseId;
                m_practiceId = base.Session.PracticeId;
            }

            // Each row is keyed by a fresh Guid, so the keys are not row ids and differ on every
            // call. Only the values carry data.
            Func<TemplateAudit, Guid> dm = x => { return Guid.NewGuid(); };

            List<SmartParam> parameters = new List<SmartParam>();

            // The practice filter starts with AND because GetTemplateAudit places it after the
            // enterprise condition. When enterpriseChart is true, neither the filter nor
            // @practiceId is added, and rows from every practice of the enterprise come back.
            string whereClause = "";
            if (!enterpriseChart)
            {
                whereClause += "AND ta.practice_id = @practiceId ";
                parameters.Add(new SmartParam("@practiceId", m_practiceId));
            }

            // ToDictionary runs inside the using block, so all rows are read before dbClient is
            // disposed.
            using (Data.DatabaseClient dbClient = new Data.DatabaseClient(GalraNo.Core.InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                return GetTemplateAudit(dbClient, m_enterpriseId, personId, whereClause, parameters).ToDictionary(dm);
            }

        }

        /// <summary>
        /// Builds and runs the audit query for one person and enterprise. whereClause must be empty
        /// or begin with AND, and parameters must already hold each parameter it names.
        /// </summary>
        private IEnumerable<TemplateAudit> GetTemplateAudit(Data.DatabaseClient dbClient, string enterpriseId, Guid personId, string whereClause, List<SmartParam> parameters)
        {
            string joinConstruct = string.Empty;
            // On SQL Server the NOLOCK hint ends up after templates, template_audit and
            // patient_encounter, but not after patient_case. Other database types get no hint.
            if (dbClient.DBType == GalraNo.Data.DatabaseType.SqlServer)
            {
                joinConstruct = " WITH (NOLOCK) ";
            }

            // Despite its name, groupByClause goes into the select list through {0} and adds
            // C.casemgt_case_id as the last column.
            string groupByClause = "";
            // Extends the FROM list with patient_encounter and a left outer join to patient_case.
            // Audit rows whose encounter has no case therefore still appear, with a null case id.
            string encTable = joinConstruct + ", patient_encounter p " + joinConstruct;
            // Joins each audit row to its encounter by enc_id. The trailing AND lets the
            // enterprise condition follow directly.
            string joinClause = "ta.enc_id = p.enc_id AND ";
            encTable += " left outer join patient_case C ON p.casemgt_case_id = C.casemgt_case_id ";
            groupByClause = ", C.casemgt_case_id ";
            // A null enterprise id is sent as an empty string.
            parameters.Add(new SmartParam("@enterpriseId", enterpriseId ?? string.Empty));
            string strSQL = "";
            // The placeholders are: {0} the extra column, {1} the hint for templates, {2} the
            // hint, encounter table and case join, {3} the encounter join, {4} the optional
            // practice filter, and {5} the person id written into the text. Only medical_records
            // and group_med_records audits whose template has no source_template are kept.
            strSQL = string.Format("SELECT ta.enterprise_id, ta.practice_id, p.enc_timestamp, p.enc_timestamp_tz, ta.enc_id, ta.group_enc_id, T.template_name, T.template_id, T.template_type, T.perm_pos, T.template_display_name {0}" +
                                    "FROM templates T {1},  template_audit ta {2}" +
                                    "WHERE {3} ta.enterprise_id = @enterpriseId {4}" +
                                    "AND ta.person_id = '{5}' AND T.template_id = ta.template_id AND (ta.template_type = 'medical_records' OR ta.template_type = 'group_med_records') AND T.source_template is NULL ", groupByClause, joinConstruct, encTable, joinClause, whereClause, personId);


            using (SmartDataTable result = new SmartDataTable(strSQL, dbClient, parameters.ToArray()))
            {
                // Change the template display name.
                foreach (SmartRow row in result)
                {
                    // Rows with an empty or whitespace display name get one derived from
                    // template_name, and this happens before the rows are mapped, so the entities
                    // receive the derived name.
                    if (string.IsNullOrWhiteSpace(row["template_display_name"].ToString()))
                    {
                        row["template_display_name"] = new SmartValue(FormatTemplateName(row["template_name"].ToString()));
                    }
                }
                // The rows, display names already set, are mapped to TemplateAudit through an
                // EntityHelper.
                return new GalraNo.iFX.Data.Entity.EntityHelper<TemplateAudit>(result);
            }
        }

        /// <summary>
        /// Format Template Name.
        /// </summary>
        /// <param name="strName">Template Name</param>
        /// <returns>Template name in different format.</returns>
        private string FormatTemplateName(string strName)
        {
            // Trim removes only outer whitespace. An empty name gives an empty result.
            strName = strName.Trim();

            int len = strName.Length;

            StringBuilder formattedString = new StringBuilder();

            //Initial flag is true because we are going to capatilize the first letter
            bool bFlag = true;

            
            // Each underscore becomes a space and the next character is upper-cased, and every
            // other character is copied as it is. For example, lab_results_v2 gives Lab Results
            // V2, and a__b gives A  B with two spaces, since each underscore emits one space.
            for (int i = 0; i < len; i++)
            {
                //Condition to check if the character is under-cast.
                if (strName[i] == '_')
                {
                    //It is, so apend empty space.
                    formattedString.Append(" ");

                    //Flag is true, as we are starting off a new phrase
                    bFlag = true;
                    continue;
                }

                //First character should be capital
                if (bFlag)
                {
                    // ToUpper on the one-character string uses the current culture.
                    formattedString.Append(strName[i].ToString().ToUpper());

                    bFlag = false;
                    continue;
                }

                //Adding the remaining characters.
                formattedString.Append(strName[i]);
            }
            return formattedString.ToString();
        }

        #endregion
    }
}

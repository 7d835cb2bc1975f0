/*
 * Loads a patient's unresolved problem-list diagnoses, joined to their diagnosis and ICD code
 * details, as a dictionary keyed by UniqueId. Get takes the enterprise and practice from the
 * session when one exists, and otherwise from the constructor. It then builds a parameterized
 * filter, checks that the source table has the required columns, and runs the query newest first.
 * Finally it collapses duplicate UniqueIds with the nested comparer. If the schema check fails, it
 * returns an empty dictionary.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ServiceModel;
using RenvoVo.Server;
using GalraNo.Contract.ClinicalChart;
using System.ComponentModel.Composition;
using GalraNo.iFX.Data.Entity;
using System.Data;
using GalraNo.Data;
using GalraNo.Core;
using GalraNo.Core.Logging;
using GalraNo.iFX.Data.Schema;
using GalraNo.iFX.Core;

namespace GalraNo.DataAccess.ClinicalChart
{
    [InProcServiceBehavior]
    [IxlaTra]
    public class PatientChronicProblemDataAccess : InProcServiceBase, IPatientChronicProblemDataAccess
    {
        /// <summary>
        /// These two fields scope every query. The two-argument constructor sets them, and Get
        /// overwrites them whenever Session is non-null, so the new values stay on the instance for
        /// later calls.
        /// </summary>
        private string m_enterpriseId = string.Empty;
        private string m_practiceId = string.Empty;

        public PatientChronicProblemDataAccess()
        {
        }

        public PatientChronicProblemDataAccess(string enterpriseId, string practiceId)
        {
            m_enterpriseId = enterpriseId;
            m_practiceId = practiceId;
        }

        [OperationBehavior(TransactionScopeRequired = false)]
        public Dictionary<Guid, PatientChronicProblem> Get(Guid personId, bool enterpriseChart)
        {
            Logger.Trace($"Thread {System.Threading.Thread.CurrentThread.ManagedThreadId} Fetching Patient Chronic Problems");

            //New Instance of GalranoSessionData class does not has live instance of GalranoSessionData.
            //So while accessing the session from client application first it needs to make it live.
            if (Session != null)
            {
                // Session values take priority, so IDs passed to the constructor are used only
                // when no session is present.
                m_enterpriseId = Session.EnterpriseId;
                m_practiceId = Session.PracticeId;
            }

            // Every filter value goes in as a parameter. Only fixed column text is added to
            // whereClause.
            var parameters = new List<SmartParam> {       
                { new SmartParam("@enterpriseId", m_enterpriseId, ParameterDirection.Input) }
            };

            //where clause
            string whereClause = "p.enterprise_id = @enterpriseId ";

            //get clinic filter criteria, determine if querying the enterprise chart or not.
            if (!enterpriseChart)
            {
                // When enterpriseChart is true this condition is skipped, which widens the result
                // to every practice in the enterprise.
                whereClause += "AND p.practice_id = @practiceId ";
                parameters.Add(new SmartParam("@practiceId", m_practiceId, ParameterDirection.Input));
            }

            whereClause += "AND p.person_id = @personId ";
            parameters.Add(new SmartParam("@personId", personId, ParameterDirection.Input));

            var chronicProblems = new Dictionary<Guid, PatientChronicProblem>();

            string template = "problem_list_data_";
            // These names are both checked against the table schema and spliced into the select
            // list, so editing them changes both steps.
            string[] fields = new[] { "seq_no", "DiagnosisCode", "ProblemDescription" }; //these are required columns for query
            var schemaValidator = new DatabaseSchemaValidator();
            // If any listed column is missing, the database query is skipped and the empty
            // dictionary created above is returned.
            if (schemaValidator.ValidateTableSchema(template, fields))
            {
                var sqlQuery = $@"select distinct {string.Join(", ", fields)}, icd.icd9cm_code_id, icd.[description], icd.risk_adjust_code_ind, p.create_timestamp from [{template}] p 
                        join diagnosis_code_mstr dcm on p.diagnosiscode = dcm.diagnosis_code_id 
                        join icd9cm_code_mstr icd ON dcm.icd9cm_code_id = icd.icd9cm_code_id 
                        WHERE {whereClause}
                        and (p.resolved is null or p.resolved = '0') 
                        and p.diagnosiscode is not null 
                        and dcm.delete_ind = 'N' and icd.delete_ind = 'N' 
                        order by p.create_timestamp desc ";

                IEnumerable<PatientChronicProblem> problems;
                using (var dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                using (var datatable = new SmartDataTable(sqlQuery, dbClient, parameters.ToArray()))
                {
                    problems = new EntityHelper<PatientChronicProblem>(datatable);
                }
                // Rows that differ in any selected column survive the SQL DISTINCT. This step
                // keeps only the first row per UniqueId, so ToDictionary cannot throw on a
                // duplicate key.
                chronicProblems = problems.Distinct(new ChronicProblemComparer())
                    .ToDictionary(p => p.UniqueId);
            }
            else
            {
                // This trace is the only way to tell a failed schema check apart from a patient
                // who has no active problems.
                Logger.Trace($"Thread {System.Threading.Thread.CurrentThread.ManagedThreadId} Patient Chronic Problems data access - failed to validate problem_list_data_ template schema, patient chronic problems will not be available");
            }
           
            Logger.Trace($"Thread {System.Threading.Thread.CurrentThread.ManagedThreadId} Patient Chronic Problems data access done");
            return chronicProblems;
        }

        /// <summary>
        /// Two problems count as equal when their UniqueIds match, even if their descriptions or
        /// codes differ. The hash uses the same field, so it stays consistent with Equals.
        /// </summary>
        private class ChronicProblemComparer : IEqualityComparer<PatientChronicProblem>
        {
            public bool Equals(PatientChronicProblem x, PatientChronicProblem y)
            {
                return x.UniqueId == y.UniqueId;
            }

            public int GetHashCode(PatientChronicProblem obj)
            {
                return obj.UniqueId.GetHashCode();
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using GalraNo.Contract.PersonLookup;
using GalraNo.Core;
using GalraNo.Data;
using GalraNo.DataAccess.PersonAccessibility;
using GalraNo.iFX.Cache;
using GalraNo.iFX.Core;
using GalraNo.iFX.Data.Entity;
using RenvoVo.Server;

namespace GalraNo.DataAccess.PersonLookup
{
    /// <summary>
    /// Searches the person table of an enterprise. Names match from their start, the birth date, home
    /// phone and SSN in full (in their stored forms: yyyyMMdd, digits); text ignores case.
    /// </summary>
    [IxlaTra]
    [InProcServiceBehavior]
    public class PersonLookupDataAccess : InProcServiceBase, IPersonLookup
    {
        private const string Columns = "p.person_id, p.enterprise_chart_ind, p.last_name, p.first_name, p.middle_name, p.address_line_1, p.address_line_2, p.city, p.state, p.zip, p.sex, p.date_of_birth, p.home_phone, p.ssn";

        /// <summary>
        /// A patient chart is reached when it is the practice's, or (rules.EnterpriseCharts) any of
        /// the enterprise's when the person's chart is an enterprise chart. The privacy level and
        /// the share type limit the persons with such a chart; EnrollmentStatus Included keeps the
        /// persons with a reached chart enrolled in the portal (nxmd_enrollment 'Y').
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<LookupResult> Find(FilterCriteria criteria, Rules rules)
        {
            string chart = "SELECT 1 FROM patient c WHERE c.person_id = p.person_id AND c.enterprise_id = @enterpriseId AND (c.practice_id = @practiceId"
                + (rules.EnterpriseCharts ? " OR p.enterprise_chart_ind = 'Y')" : ")");
            var where = new List<string> { "p.enterprise_id = @enterpriseId", "NOT EXISTS (" + chart + " AND ISNULL(c.privacy_level, 0) > @privacyLevel)" };
            var parameters = new List<SmartParam>
            {
                new SmartParam("@enterpriseId", rules.EnterpriseId), new SmartParam("@practiceId", rules.PracticeId),
                new SmartParam("@userId", rules.UserId), new SmartParam("@privacyLevel", rules.PrivacyLevel)
            };
            Action<string, string, object> match = (clause, name, value) =>
            {
                where.Add(clause);
                parameters.Add(new SmartParam(name, value));
            };
            if (!string.IsNullOrEmpty(criteria.LastName)) match("p.last_name LIKE @lastName", "@lastName", criteria.LastName + "%");
            if (!string.IsNullOrEmpty(criteria.FirstName)) match("p.first_name LIKE @firstName", "@firstName", criteria.FirstName + "%");
            if (!string.IsNullOrEmpty(criteria.MiddleName)) match("p.middle_name LIKE @middleName", "@middleName", criteria.MiddleName + "%");
            if (criteria.DateOfBirth.Ticks > 0) match("p.date_of_birth = @dateOfBirth", "@dateOfBirth", new NGValue(criteria.DateOfBirth).GetNGDate());
            if (!string.IsNullOrEmpty(criteria.HomePhone)) match("p.home_phone = @homePhone", "@homePhone", new NGValue(criteria.HomePhone).GetNGPhone());
            if (!string.IsNullOrEmpty(criteria.SSN)) match("p.ssn = @ssn", "@ssn", new NGValue(criteria.SSN).GetNGSSN());

            // Include modes need the user's include flag, and every mode but None drops an exclude flag.
            if (rules.ShareType != PatientShareType.None)
            {
                string allowed = "ISNULL(x.excl_ind, 'N') <> 'Y'" + (rules.ShareType == PatientShareType.ExcludeProviders ? string.Empty : " AND x.incl_ind = 'Y'");
                where.Add("(NOT EXISTS (" + chart + ") OR (" + allowed + "))");
            }
            if (criteria.ReturnPatientsOnly) where.Add("EXISTS (" + chart + ")");
            if (criteria.EnrollmentStatus == GaldaRelEnrollmentStatus.Included) where.Add("EXISTS (" + chart + " AND c.nxmd_enrollment = 'Y')");

            string sql = "SELECT " + Columns + ", CASE WHEN EXISTS (" + chart + ") THEN p.person_id END AS patient_person_id FROM person p WITH (NOLOCK)"
                + " LEFT JOIN user_person_filter x WITH (NOLOCK) ON x.person_id = p.person_id AND x.user_id = @userId AND x.enterprise_id = @enterpriseId AND x.practice_id = @practiceId"
                + " WHERE " + string.Join(" AND ", where) + " ORDER BY p.last_name, p.first_name, p.middle_name";
            return Read<LookupResult>(sql, parameters);
        }

        /// <summary>
        /// Matches by last name, sex and birth date (CheckDupeDemo) or by SSN (CheckDupeSsn), either one.
        /// The SSN is not matched when the practice excludes all SSNs or lists this one (ExcludeSsn:
        /// SSNs separated by commas, semicolons or blanks). With no check on, nothing matches.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<DuplicateCheckResult> PerformDuplicateCheck(DuplicateCheckRequest request)
        {
            var checks = new List<string>();
            var parameters = new List<SmartParam> { new SmartParam("@enterpriseId", request.EnterpriseId), new SmartParam("@practiceId", request.PracticeId) };
            if (request.CheckDupeDemo)
            {
                checks.Add("(p.last_name = @lastName AND p.sex = @sex AND p.date_of_birth = @dateOfBirth)");
                parameters.Add(new SmartParam("@lastName", request.LastName));
                parameters.Add(new SmartParam("@sex", request.Sex));
                parameters.Add(new SmartParam("@dateOfBirth", new NGValue(request.DateOfBirth).GetNGDate()));
            }
            string ssn = new NGValue(request.Ssn).GetNGSSN();
            bool excluded = request.ExcludeAllSsn || (request.ExcludeSsn ?? string.Empty)
                .Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries).Any(s => new NGValue(s).GetNGSSN() == ssn);
            if (request.CheckDupeSsn && !string.IsNullOrEmpty(ssn) && !excluded)
            {
                checks.Add("p.ssn = @ssn");
                parameters.Add(new SmartParam("@ssn", ssn));
            }
            if (checks.Count == 0)
            {
                return new DuplicateCheckResult[0];
            }
            string sql = "SELECT " + Columns + ", CASE WHEN EXISTS (SELECT 1 FROM patient c WHERE c.person_id = p.person_id AND c.enterprise_id = @enterpriseId AND c.practice_id = @practiceId)"
                + " THEN p.person_id END AS patient_person_id FROM person p WITH (NOLOCK) WHERE p.enterprise_id = @enterpriseId AND (" + string.Join(" OR ", checks) + ")"
                + " ORDER BY p.last_name, p.first_name, p.middle_name";
            return Read<DuplicateCheckResult>(sql, parameters);
        }

        private static T[] Read<T>(string sql, List<SmartParam> parameters) where T : new()
        {
            using (var client = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            using (var table = new SmartDataTable(sql, client, parameters.ToArray()))
            {
                return new EntityHelper<T>(table).ToArray();
            }
        }
    }
}

/*
 * Shared seeding helpers for the chart tests. They provide enterprise and practice constants, an
 * in-process session for user 7, and Patient, which inserts one person row plus one patient row
 * for each practice passed in. The tests pass the same constants to the data access classes so
 * that the queries find the seeded rows.
 */
using System;
using GalraNo.Tests.Data;
using RenvoVo.Server.SessionManagement;

namespace GalraNo.Tests.ClinicalChartData
{
    /// <summary>Rows the clinical chart tests insert: enterprise 00001 with practices 0001 and 0002, user 7.</summary>
    internal static class ChartRows
    {
        public const string Enterprise = "00001", Practice = "0001", OtherPractice = "0002";

        /// <summary>
        /// The practice defaults to the main one, and the time zone is fixed for every session.
        /// </summary>
        public static InProcSession Session(string practice = Practice)
        {
            return new InProcSession { EnterpriseId = Enterprise, PracticeId = practice, UserId = 7, TimeZone = "America/New_York" };
        }

        /// <summary>A person (chart shared by the enterprise when enterpriseChart) and a patient row in each practice given.</summary>
        public static Guid Patient(TestDatabase db, string lastName, bool enterpriseChart, params string[] practices)
        {
            // Each call creates a new person id, so repeated calls with the same name still give
            // separate persons.
            Guid id = Guid.NewGuid();
            db.Execute("INSERT INTO person (person_id, enterprise_id, last_name, first_name, date_of_birth, sex, city, enterprise_chart_ind) " +
                "VALUES (@id, @enterprise, @last, 'Ada', '19800215', 'F', 'Springfield', @chart)",
                "@id", id, "@enterprise", Enterprise, "@last", lastName, "@chart", enterpriseChart ? "Y" : "N");
            // Passing no practices leaves the person without any patient row. The record number is
            // built from the practice code, so it differs per practice.
            foreach (string practice in practices)
            {
                db.Execute("INSERT INTO patient (person_id, enterprise_id, practice_id, med_rec_nbr, no_active_medications_ind, no_active_problems) " +
                    "VALUES (@id, @enterprise, @practice, @mrn, 'Y', 'N')", "@id", id, "@enterprise", Enterprise, "@practice", practice, "@mrn", "MRN-" + practice);
            }
            return id;
        }
    }
}

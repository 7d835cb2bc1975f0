using System;
using System.Collections.Generic;
using System.Linq;
using GalraNo.Contract.ClinicalChart;
using GalraNo.Contract.EHR;
using GalraNo.Contract.Mobile;
using GalraNo.DataAccess.ClinicalChart;
using GalraNo.Tests.Data;
using GalraNo.Tests.Host;
using RenvoVo.Server.SessionManagement;

namespace GalraNo.Tests.Orders
{
    /// <summary>
    /// Rows the order tests insert: user 7 ("ann") of practice 0001 (enterprise 00001) who may view
    /// lab orders (operation 60), patient Lee with an encounter, lab orders and their result panels.
    /// </summary>
    internal static class OrderRows
    {
        public const string Enterprise = "00001", Practice = "0001";

        /// <summary>Signs ann in; she may view lab orders unless mayView is false.</summary>
        public static string SignIn(TestDatabase db, TestHost host, bool mayView = true)
        {
            db.Execute("INSERT INTO group_perms (group_id, seq_no, info) VALUES (7, 0, ''), (7, 1, ''), (7, 2, @operations)",
                "@operations", new string('0', 60) + (mayView ? "1" : "0"));
            TestHost.AddUser(db, 7, "ann", "pw", Practice);
            return host.SignIn("ann", "pw", Enterprise, Practice);
        }

        /// <summary>Person Lee, a patient of the practice, with one encounter; returns (person, encounter).</summary>
        public static Tuple<Guid, Guid> Patient(TestDatabase db)
        {
            Guid person = Guid.NewGuid(), encounter = Guid.NewGuid();
            db.Execute("INSERT INTO person (person_id, enterprise_id, last_name, first_name, date_of_birth, sex, enterprise_chart_ind) VALUES (@id, @e, 'Lee', 'Pat', '19800214', 'F', 'N')",
                "@id", person, "@e", Enterprise);
            db.Execute("INSERT INTO patient (person_id, enterprise_id, practice_id, med_rec_nbr) VALUES (@id, @e, @p, 'MRN-1')", "@id", person, "@e", Enterprise, "@p", Practice);
            db.Execute("INSERT INTO patient_encounter (enterprise_id, practice_id, person_id, enc_id, enc_nbr, enc_timestamp, clinical_ind, billable_ind, lock_ind) VALUES (@e, @p, @person, @enc, 1, '2024-03-01 09:00:00', 'Y', 'N', 'N')",
                "@e", Enterprise, "@p", Practice, "@person", person, "@enc", encounter);
            return Tuple.Create(person, encounter);
        }

        /// <summary>A lab order of the person (in the given practice) made at the given time; returns its number.</summary>
        public static Guid Order(TestDatabase db, Tuple<Guid, Guid> patient, string test, string status, string created, string practice = Practice)
        {
            Guid order = Guid.NewGuid();
            db.Execute("INSERT INTO lab_nor (order_num, enterprise_id, practice_id, person_id, enc_id, ufo_num, delete_ind, order_type, test_desc, test_status, ngn_status, lab_id, created_by, modified_by, signoff_comments_ind, documents_ind, create_timestamp) " +
                "VALUES (@o, @e, @p, @person, @enc, @ufo, 'N', 'L', @test, 'Final', @status, 12, 7, 7, 'N', 'N', @created)",
                "@o", order, "@e", Enterprise, "@p", practice, "@person", patient.Item1, "@enc", patient.Item2, "@ufo", "LAB-" + test, "@test", test, "@status", status, "@created", created);
            return order;
        }

        /// <summary>A result panel of the order collected at the given time: results as (name, value, flag).</summary>
        public static void Panel(Guid order, string test, DateTime collected, params string[] nameValueFlag)
        {
            var results = new List<ReportedResult>();
            for (int i = 0; i < nameValueFlag.Length; i += 3)
            {
                results.Add(new ReportedResult { ObservationID = nameValueFlag[i].ToUpperInvariant(), ObxSequence = i / 3 + 1, DisplaySequence = i / 3 + 1,
                    Description = nameValueFlag[i], Value = nameValueFlag[i + 1], Flag = nameValueFlag[i + 2], Units = "g/dL", Range = "12-16", ResultStatus = ResultStatus.Final });
            }
            new PatientResultDataAccess(Enterprise, Practice).AddPanel(new ReportedPanel
            {
                OrderID = order, ObsBatteryID = test, Description = test, CollectionDateTime = collected, ResultStatus = ResultStatus.Final, Results = results
            });
        }

        /// <summary>Opens the person's chart in the session, as the clinical chart manager's LoadChart does.</summary>
        public static void OpenChart(string sessionId, Guid person)
        {
            Session session = SessionManager.Get(sessionId);
            session.GetContext<ClinicalContext>().Chart = new ClinicalChartDataAccess().Load(person, Enterprise, Practice, "7");
            session.GetContext<MobileContext>().PersonId = person;
        }
    }
}

/*
 * Tests two chart data access classes that are constructed directly with the enterprise and
 * practice codes. The medication test links a master description, a tall-man row and two patient
 * medications through one medid. It reads them twice, before and after inserting the user
 * preference. The results test inserts an order row, writes a panel for it through AddPanel, and
 * reads it back both by order and by person.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalraNo.Contract.ClinicalChart;
using GalraNo.DataAccess.ClinicalChart;
using GalraNo.Tests.Data;
using Xunit;

namespace GalraNo.Tests.ClinicalChartData
{
    /// <summary>Medication names (tall-man lettering) and lab results of the clinical chart data access (081).</summary>
    [Collection("Database")]
    public class MedicationAndResultTests
    {
        [Fact]
        public void MedicationNamesUseTallManLetteringWhenTheUserTurnsItOn()
        {
            using (var db = new TestDatabase())
            {
                Guid person = ChartRows.Patient(db, "Lee", false, ChartRows.Practice);
                // The same medid of 1001 ties together the master row, the tall-man row and both
                // patient medications.
                db.Execute("INSERT INTO fdb_med_name_search_mstr (medid, medid_desc, med_name) VALUES (1001, 'hydroxyzine HCl 25 mg tablet', 'hydroxyzine HCl')");
                db.Execute("INSERT INTO fdb_tall_man_name_mstr (Medid, tm_alt_medid_desc, tm_alt_med_name_desc) VALUES (1001, 'hydrOXYzine HCl 25 mg tablet', 'hydrOXYzine HCl')");
                Guid full = Guid.NewGuid(), other = Guid.NewGuid();
                // One stored name equals the master description and the other does not, so both
                // naming branches are exercised.
                foreach (var row in new[] { Tuple.Create(full, "hydroxyzine HCl 25 mg tablet"), Tuple.Create(other, "hydroxyzine (as ordered)") })
                {
                    db.Execute("INSERT INTO patient_medication (uniq_id, enterprise_id, practice_id, person_id, medid, medication_name) VALUES (@id, @e, @p, @person, 1001, @name)",
                        "@id", row.Item1, "@e", ChartRows.Enterprise, "@p", ChartRows.Practice, "@person", person, "@name", row.Item2);
                }
                // Each call builds a new data access for user "7", so the second read happens
                // after the preference row exists.
                Func<Dictionary<Guid, PatientMedication>> read = () => new PatientMedicationDataAccess(ChartRows.Enterprise, ChartRows.Practice, "7").Get(person, false);

                var plain = read();
                Assert.Equal("hydroxyzine HCl 25 mg tablet", plain[full].MedicationName);
                // Even without the preference, a stored name that differs from the full
                // description is shown as the master med_name rather than as the text saved on the
                // patient row.
                Assert.Equal("hydroxyzine HCl", plain[other].MedicationName);

                // A name that matches the full description (case aside) shows the tall-man description, any other the tall-man name.
                db.Execute("INSERT INTO user_pref (enterprise_id, practice_id, user_id, item_name, item_value) VALUES (@e, @p, 7, 'MED_TALL_MAN_LETTERING', 'Y')", "@e", ChartRows.Enterprise, "@p", ChartRows.Practice);
                var tallMan = read();
                Assert.Equal("hydrOXYzine HCl 25 mg tablet", tallMan[full].MedicationName);
                Assert.Equal("hydrOXYzine HCl", tallMan[other].MedicationName);
            }
        }

        [Fact]
        public void PanelIsWrittenAndReadBackWithItsResults()
        {
            using (var db = new TestDatabase())
            {
                Guid person = ChartRows.Patient(db, "Lee", false, ChartRows.Practice);
                Guid order = Guid.NewGuid();
                // The order row supplies the lab id (ufo_num) that the panel later reports as
                // LabId.
                db.Execute("INSERT INTO lab_nor (order_num, enterprise_id, practice_id, person_id, ufo_num, delete_ind, create_timestamp) VALUES (@o, @e, @p, @person, 'LAB-9', 'N', '2024-03-01 09:00:00')",
                    "@o", order, "@e", ChartRows.Enterprise, "@p", ChartRows.Practice, "@person", person);
                var access = new PatientResultDataAccess(ChartRows.Enterprise, ChartRows.Practice);
                // The results are given out of display order: hemoglobin carries sequence 2 and
                // white cells sequence 1.
                access.AddPanel(new ReportedPanel
                {
                    OrderID = order, ObsBatteryID = "CBC", Description = "Complete blood count", ResultStatus = ResultStatus.Final,
                    Results = new List<ReportedResult>
                    {
                        new ReportedResult { ObservationID = "HGB", Description = "Hemoglobin", Value = "11.2", Flag = "L", DisplaySequence = 2 },
                        new ReportedResult { ObservationID = "WBC", Description = "White cells", Value = "7.1", Flag = "N", DisplaySequence = 1 }
                    }
                });

                var panel = Assert.Single(access.GetResults(order, false));
                Assert.Equal("Complete blood count", panel.Description);
                Assert.Equal(ResultStatus.Final, panel.ResultStatus);
                Assert.Equal("LAB-9", panel.LabId);
                // They are read back sorted by DisplaySequence, so sequence 1 (white cells) comes
                // before sequence 2 (hemoglobin).
                Assert.Equal(new[] { "White cells", "Hemoglobin" }, panel.Results.Select(r => r.Description));
                // The panel's abnormal flag index equals the index converted from the hemoglobin
                // result's "L" flag.
                Assert.Equal(GalraNo.Contract.Orders.Convert.ToAbnormalFlagIndex("L"), panel.AbnormalFlagIndex);
                // Reading by person returns one entry, keyed by the panel id that AddPanel
                // assigned.
                Assert.Equal(panel.PanelID, Assert.Single(access.Get(person, false)).Key);
                // An order with no panels yields an empty result rather than an error.
                Assert.Empty(access.GetResults(Guid.NewGuid(), true));
            }
        }
    }
}

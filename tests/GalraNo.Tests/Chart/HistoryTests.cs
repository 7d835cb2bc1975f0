/*
 * Tests reading a patient's histories over WCF through a TestHost. Family, medical, employment,
 * social and tobacco rows are seeded for one patient across two encounters. The chart is loaded in
 * the session, then GetHistory is called with no arguments. The asserts check each list's contents
 * and order, and that social and tobacco history come only from the newer encounter.
 */
using System;
using System.Linq;
using GalraNo.Contract.Mobile.ClinicalChart;
using GalraNo.Manager.Mobile.ClinicalChart;
using GalraNo.Manager.Mobile.PatientHistory;
using GalraNo.Manager.Mobile.UserSecurity;
using GalraNo.Tests.ClinicalChartData;
using GalraNo.Tests.Data;
using GalraNo.Tests.Host;
using Xunit;

namespace GalraNo.Tests.Chart
{
    /// <summary>A patient's histories (063 with 081's history templates) over WCF.</summary>
    [Collection("Database")]
    public class HistoryTests
    {
        [Fact]
        public void HistoryOfTheOpenChart()
        {
            using (var db = new TestDatabase())
            using (var host = new TestHost(typeof(UserSecurityManager), typeof(ClinicalChartManager), typeof(PatientHistoryManager)))
            {
                Guid person = ChartRows.Patient(db, "Lee", false, ChartRows.Practice);
                // Two encounters, January and March, used below to tell older social and tobacco
                // entries from newer ones.
                Guid older = Rows.Encounter(db, person, "2024-01-05 09:00:00"), newer = Rows.Encounter(db, person, "2024-03-01 09:00:00");
                Rows.Insert(db, "family_hx_dtl_", person, "seq_no, family_mbr_dtl, dx_dtl, dx_yes_no", Guid.NewGuid(), "Mother", "Diabetes", "Yes");
                // One medical row holds a disease and the other a procedure, created a day apart.
                Rows.Insert(db, "histories_master_", person, "seq_no, disease, year_dx, create_timestamp", Guid.NewGuid(), "Asthma", "1998", "2024-01-05 09:00:00");
                Rows.Insert(db, "histories_master_", person, "seq_no, sx_procedure, year_px, create_timestamp", Guid.NewGuid(), "Appendectomy", "2005", "2024-01-06 09:00:00");
                Rows.Insert(db, "employment_dmp_", person, "seq_no, name, description", Guid.NewGuid(), "Acme", "Welder");
                // Social and tobacco history come from the newest encounter that has them.
                Rows.Insert(db, "social_hx_", person, "enc_id, education_level, alcohol_yes, create_timestamp", older, "High school", "Y", "2024-01-05 09:00:00");
                Rows.Insert(db, "social_hx_", person, "enc_id, education_level, alcohol_yes, create_timestamp", newer, "College", "N", "2024-03-01 09:00:00");
                Rows.Insert(db, "tobacco_usage_", person, "seq_no, enc_id, txt_tobacco_use_status, create_timestamp", Guid.NewGuid(), older, "Current smoker", "2024-01-05 09:00:00");
                Rows.Insert(db, "tobacco_usage_", person, "seq_no, enc_id, txt_tobacco_use_status, create_timestamp", Guid.NewGuid(), newer, "Former smoker", "2024-03-01 09:00:00");
                string session = Rows.SignIn(db, host);
                // GetHistory takes no person, so the chart must be loaded in this session first.
                host.Client<IClinicalChartManager>(session).LoadChart(person);

                var history = host.Client<IPatientHistoryManager>(session).GetHistory();
                Assert.Equal("Mother: Diabetes", history.FamilyHistories.Select(f => f.FamilyMember + ": " + f.Diagnosis).Single());
                // The row created later comes first, and a column left empty prints as the empty
                // side of "|".
                Assert.Equal(new[] { "|Appendectomy", "Asthma|" }, history.MedicalHistories.Select(m => m.Disease + "|" + m.Procedure));
                Assert.Equal("Welder at Acme", history.EmploymentHistories.Select(e => e.Occupation + " at " + e.EmployerName).Single());
                Assert.Equal("College", history.SocialHistory.EducationLevel);
                // The newer row's alcohol_yes 'N' is read as AlcoholUsage.No; the older row's 'Y'
                // is ignored.
                Assert.Equal(GalraNo.Contract.ClinicalChart.AlcoholUsage.No, history.SocialHistory.AlcoholUsage);
                // Only the newer encounter's tobacco entry is returned, though two were inserted.
                Assert.Equal("Former smoker", history.TobaccoUsageHistory.Single().TobaccoUseStatus);
                Assert.False(history.IsPediatricPatient);
            }
        }
    }
}

/*
 * Tests opening an encounter as a side effect of recording vital signs, over WCF through a
 * TestHost. Each test loads the chart first, so the session holds a patient, then adds vital signs
 * with a location but no encounter. The first test grants the right to add encounters and checks
 * the numbered encounter, the guarantor account and the listings. The second withholds that right
 * and checks that the fault leaves both tables empty.
 */
using System;
using System.Linq;
using System.ServiceModel;
using GalraNo.Contract.Mobile.ClinicalChart;
using GalraNo.Contract.PatientVitalSigns;
using GalraNo.iFX.Cache;
using GalraNo.Manager.Mobile.ClinicalChart;
using GalraNo.Manager.Mobile.PatientEncounter;
using GalraNo.Manager.Mobile.PatientVitalSigns;
using GalraNo.Manager.Mobile.UserSecurity;
using GalraNo.Tests.ClinicalChartData;
using GalraNo.Tests.Data;
using GalraNo.Tests.Host;
using Xunit;

namespace GalraNo.Tests.Chart
{
    /// <summary>A patient's encounters (088 with 016 and 081's encounter history) over WCF.</summary>
    [Collection("Database")]
    public class EncounterTests
    {
        /// <summary>Vital signs taken with no encounter open one, numbered by the practice counter, and it is listed by its location.</summary>
        [Fact]
        public void EncounterOpenedForVitalSignsIsNumberedAndListed()
        {
            using (var db = new TestDatabase())
            using (var host = new TestHost(typeof(UserSecurityManager), typeof(ClinicalChartManager), typeof(PatientVitalSignsManager), typeof(PatientEncounterManager)))
            {
                // Points the vital signs template at vital_signs_, the table counted in the second
                // test.
                Rows.VitalSignsTemplate(db);
                Guid location = Guid.NewGuid(), person = ChartRows.Patient(db, "Lee", false, ChartRows.Practice);
                // A site, a location named Main clinic linked to the practice, and the practice
                // default AutoChart 'Y'. The cache refresh lets the managers read the new default.
                db.Execute("INSERT INTO local_site (site_id) VALUES ('001')");
                db.Execute("INSERT INTO location_mstr (location_id, location_name, delete_ind) VALUES (@l, 'Main clinic', 'N')", "@l", location);
                db.Execute("INSERT INTO practice_location_xref (practice_id, location_id) VALUES (@p, @l)", "@p", ChartRows.Practice, "@l", location);
                db.Execute("INSERT INTO practice_defaults (practice_id, item_name, item_value) VALUES (@p, 'AutoChart', 'Y')", "@p", ChartRows.Practice);
                PreferenceCache.Refresh(true);
                string session = Rows.SignIn(db, host);
                var chart = host.Client<IClinicalChartManager>(session);
                // Loads the chart first: the vitals call carries no person, so it acts on the
                // patient open in this session.
                chart.LoadChart(person);

                var vitals = host.Client<IPatientVitalSignsManager>(session);
                // The request names a location but no encounter, so the manager must open one.
                vitals.Add(new PatientVitalSignsAddRequest
                {
                    EncounterLocationId = location, PatientVitalSigns = new PatientVitalSigns { MeasurementDate = DateTime.Today, PulseRate = "72" }
                });
                // The new encounter gets number 1, the first from the practice counter.
                // ExecuteScalar returns it as a long, hence 1L.
                Assert.Equal(1L, db.Client().ExecuteScalar("SELECT enc_nbr FROM patient_encounter WHERE person_id = @p", new GalraNo.Data.SmartParam("@p", person)));
                // Opening the encounter also leaves an accounts row whose guarantor is the
                // patient, with type 'P'.
                Assert.Equal("P", db.Client().ExecuteSmartValue("SELECT guar_type FROM accounts WHERE guar_id = @p", new GalraNo.Data.SmartParam("@p", person)).GetString());
                Guid encounter = chart.LoadChart(person).AllEncounters.Single().EncounterId;

                // The encounter settings list the one location and file the new encounter under
                // that location's id among the active ones.
                var settings = host.Client<IPatientEncounterManager>(session).GetSettings();
                Assert.True(settings.AddAllowed);
                Assert.Equal("Main clinic", settings.Locations.Single().Name);
                Assert.Equal(encounter, settings.ActiveEncounters[location].Single().EncounterId);
                Assert.Equal(encounter, vitals.GetVitalSigns(person, false).Single().EncounterId);
            }
        }

        /// <summary>Without the right to add an encounter, vital signs taken with no encounter are refused and nothing is written.</summary>
        [Fact]
        public void VitalSignsWithNoEncounterNeedTheRightToAddOne()
        {
            using (var db = new TestDatabase())
            using (var host = new TestHost(typeof(UserSecurityManager), typeof(ClinicalChartManager), typeof(PatientVitalSignsManager)))
            {
                Rows.VitalSignsTemplate(db);
                Guid person = ChartRows.Patient(db, "Lee", false, ChartRows.Practice);
                // Signs in without the add-encounter operation; all other rights are as in the
                // first test.
                string session = Rows.SignIn(db, host, mayAddEncounter: false);
                host.Client<IClinicalChartManager>(session).LoadChart(person);

                // ThrowsAny accepts any FaultException subtype that reaches the client.
                var fault = Assert.ThrowsAny<FaultException>(() => host.Client<IPatientVitalSignsManager>(session).Add(new PatientVitalSignsAddRequest
                {
                    EncounterLocationId = Guid.NewGuid(), PatientVitalSigns = new PatientVitalSigns { MeasurementDate = DateTime.Today, PulseRate = "72" }
                }));
                Assert.Equal("Insufficient permissions to create an Encounter", fault.Message);
                // Sums both tables' row counts in one query, so 0 shows that neither an encounter
                // nor a vital signs row was written.
                Assert.Equal(0L, db.Client().ExecuteScalar("SELECT (SELECT COUNT(*) FROM patient_encounter) + (SELECT COUNT(*) FROM vital_signs_)"));
            }
        }
    }
}

/*
 * Serves a mobile client's clinical chart requests. It loads a patient's chart into the session's
 * clinical context, records chart access when the patient changes, and builds a summary of counts
 * and permission flags. LoadChart stores the chart in ClinicalContext and the person id in
 * MobileContext. ClinicalChartSummary then reads both without loading anything itself, so
 * GetSummary depends on an earlier LoadChart in the same session. Each helper service comes from
 * CreateService and is wrapped in a using block over its IDisposable cast; when the service does
 * not implement IDisposable the cast yields null and the using block disposes nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using GalraNo.Contract.Alerts;
using GalraNo.Contract.ClinicalChart;
using GalraNo.Contract.EHR;
using GalraNo.Contract.ElectronicContentLib;
using GalraNo.iFX.PermissionSets;
using RenvoVo.Server;
using GalraNo.Contract.Mobile.ClinicalChart;
using GalraNo.DataAccess.ClinicalChart;
using GalraNo.iFX.Core;
#region Using
using GalraNo.Audit.Client;
using GalraNo.Contract.Mobile;
using GalraNo.Core;
using GalraNo.Engine.PatientDemographics;
using GalraNo.Engine.PatientMedication;
using GalraNo.Engine.PatientOrders;
using GalraNo.Data;
using GalraNo.SigEvents;
using GalraNo.Contract.PatientProblems;
using GalraNo.DataAccess.Erx;
using GalraNo.iFX.Contract;
using GalraNo.DataAccess.Alerts;
#endregion

namespace GalraNo.Manager.Mobile.ClinicalChart
{
    [IntranetServiceBehavior]
    public class ClinicalChartManager : ServiceBase, IClinicalChartManager
    {
        /// <summary>
        /// Allergy type id of the "no known allergies" entry.
        /// </summary>
        private const int NoKnownAllergiesTypeId = 6;

        /// <summary>
        /// Disposes of this instance.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public override void Dispose()
        {
            // The Disposed guard means only the first call reaches base.Dispose; later calls do
            // nothing.
            if (!Disposed)
            {
                base.Dispose();
            }
        }

        /// <summary>
        /// Loads the chart.
        /// </summary>
        /// <param name="personId">The currentPatientId.</param>
        [OperationBehavior(TransactionScopeRequired = false)]
        public ClinicalChartSummary LoadChart(Guid personId)
        {
            // The load result replaces the session chart even when it is null, so a failed load
            // clears the previously loaded chart.
            var dataAccess = new ClinicalChartDataAccess();
            Session.GetContext<ClinicalContext>().Chart = dataAccess.Load(personId, Session.User.EnterpriseId, Session.User.PracticeId, Session.User.UserId.ToString());
            // Only log the chart access if this is a new chart
            if (Session.GetContext<ClinicalContext>().Chart != null && Session.GetContext<MobileContext>().PersonId != personId)
            {
                // The condition compares the stored person id with the requested one. Updating it
                // here means reloading the same patient skips both access logs.
                Session.GetContext<MobileContext>().PersonId = personId;

                // Log that the chart is accessed.
                var patientName = string.Empty;
                // Stays null unless the chart holds a patient record for the user's current
                // practice. SingleOrDefault throws if more than one record matches that practice.
                var patient = (Patient)null;
                var chart = Session.GetContext<ClinicalContext>().Chart;
                if (chart != null)
                {
                    if (chart.Person != null)
                    {
                        // For example, last " Doe ", first "Jane" and middle null give "Doe,
                        // Jane".
                        patientName = FormatName(chart.Person.LastName, chart.Person.FirstName, chart.Person.MiddleName);
                    }
                    if (chart.Patients != null)
                    {
                        patient = chart.Patients.Where(p => p.PracticeId == Session.User.PracticeId).SingleOrDefault();
                    }
                }
                // The signature event needs the practice's medical record number, so it is raised
                // only when a matching patient record was found.
                if (patient != null)
                {
                    SigEventClient.Context[Session.SessionId].Chart.ChartAccessed(personId, patientName, patient.MedRecNumber);
                }
                // The audit entry is written whether or not a patient record matched, using the
                // name alone.
                AuditLog.Context[Session.SessionId].Chart.ChartAccessed(personId, patientName);

                // Set the context, as the current patient is loaded.
                Session.GetContext<MobileContext>().PersonId = personId;
            }

            // The summary is built only when Load returned a chart. ClinicalChartSummary reads
            // chart.Encounters without a null check, so a null chart yields no summary.
            if (Session.GetContext<ClinicalContext>().Chart == null)
            {
                return null;
            }
            return ClinicalChartSummary();
        }

        /// <summary>
        /// Gets the clinical chart summary
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public ClinicalChartSummary GetSummary()
        {
            // Uses whatever chart and person id the session holds from the last LoadChart.
            return ClinicalChartSummary();
        }

        [OperationBehavior(TransactionScopeRequired = false)]
        public bool EditMode(Guid personId)
        {
            IActiveModules activeModulesDataAccess = CreateService<IActiveModules>();
            using (activeModulesDataAccess as IDisposable)
            {
                // Besides the person, the session id and the product id as text are passed.
                return activeModulesDataAccess.EditMode(personId, Session.SessionId, Session.ProductId.ToString());
            }
        }

        [OperationBehavior(TransactionScopeRequired = false)]
        public bool ReadOnlyMode(Guid personId)
        {
            IActiveModules activeModulesDataAccess = CreateService<IActiveModules>();
            using (activeModulesDataAccess as IDisposable)
            {
                // Unlike EditMode, only the person id is passed.
                return activeModulesDataAccess.ReadOnlyMode(personId);
            }
        }

        /// <summary>
        /// Assembles the summary from the session chart plus live queries to the demographics,
        /// medication, order, e-prescribing, alert and telephone call services. It reads
        /// chart.Encounters, Allergies and the other collections without null checks.
        /// </summary>
        private ClinicalChartSummary ClinicalChartSummary()
        {
            var chartSummary = new ClinicalChartSummary();

            IPatientDemographicsEngine engine = CreateService<IPatientDemographicsEngine>();
            using (engine as IDisposable)
            {
                // Demographics come from MobileContext.PersonId, not from the chart. After
                // LoadChart switches patients, the two refer to the same person.
                chartSummary.Demographics = engine.Get(Session.GetContext<MobileContext>().PersonId);
            }

            var chart = Session.GetContext<ClinicalContext>().Chart;

            List<PatientEncounterListing> activeEncounter = new List<PatientEncounterListing>();
            List<PatientEncounterListing> allEncounter = new List<PatientEncounterListing>();
            PatientEncounterListing singleEncounter = null;
            // These two values are reused as out targets on every loop pass and copied into each
            // listing right after the call.
            var encounterTimestamp = DateTime.MinValue;
            var encounterTimestampZoneAbbr = string.Empty;

            // The client exists only for its time zone helper. It is disposed explicitly once both
            // encounter loops finish.
            DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver,
                                                        Settings.MainDbConnectionString);

            // Active encounters exclude locked ones, while the loop below takes every encounter.
            // With three encounters, one locked, ActiveEncounters holds 2 and AllEncounters holds
            // 3.
            foreach (var encounter in chart.Encounters.Where(e => !e.LockedIndicator))
            {
                singleEncounter = new PatientEncounterListing();
                singleEncounter.EncounterId = encounter.EncounterId;
                singleEncounter.LocationId = encounter.LocationId;
                // With time zones enabled, the stored timestamp and its zone are converted to a
                // localized time and abbreviation. Otherwise the raw timestamp is kept with an
                // empty abbreviation.
                if (Session.TimeZonesEnabled)
                {
                    dbClient.TimeZoneDbHelper.GetLocalizedInfo(encounter.EncounterTimestamp, encounter.EncounterTimestampTimeZone,
                                                              out encounterTimestamp, out encounterTimestampZoneAbbr);

                    singleEncounter.EncounterTimestamp = encounterTimestamp;
                    singleEncounter.TimeZoneAbbreviation = encounterTimestampZoneAbbr;
                }
                else
                {
                    singleEncounter.EncounterTimestamp = encounter.EncounterTimestamp;
                    singleEncounter.TimeZoneAbbreviation = string.Empty;
                }
                activeEncounter.Add(singleEncounter);
            }

            // Repeats the mapping above for all encounters, locked ones included, creating
            // separate listing objects.
            foreach (var encounter in chart.Encounters)
            {
                singleEncounter = new PatientEncounterListing();
                singleEncounter.EncounterId = encounter.EncounterId;
                singleEncounter.LocationId = encounter.LocationId;

                if (Session.TimeZonesEnabled)
                {
                    dbClient.TimeZoneDbHelper.GetLocalizedInfo(encounter.EncounterTimestamp, encounter.EncounterTimestampTimeZone,
                                                              out encounterTimestamp, out encounterTimestampZoneAbbr);

                    singleEncounter.EncounterTimestamp = encounterTimestamp;
                    singleEncounter.TimeZoneAbbreviation = encounterTimestampZoneAbbr;
                }
                else
                {
                    singleEncounter.EncounterTimestamp = encounter.EncounterTimestamp;
                    singleEncounter.TimeZoneAbbreviation = string.Empty;
                }
                allEncounter.Add(singleEncounter);
            }

            chartSummary.ActiveEncounters = activeEncounter;
            chartSummary.AllEncounters = allEncounter;

            dbClient.Dispose();

            // Loading time and read-only mode are copied from the chart as loaded.
            chartSummary.LoadingTime = chart.LoadingTime;
            chartSummary.ReadOnlyMode = chart.ReadOnlyMode;

            // This is a left join of allergies to encounters by encounter id. Rows without a match
            // are then dropped by the t != null test, so only allergies tied to a chart encounter
            // count. Rows of the no-known-allergies type and resolved rows are also dropped. One
            // row is counted per matching encounter. For example, allergy A (encounter 1, type 2,
            // unresolved), allergy B (no matching encounter) and allergy C (type 6) give 1.
            chartSummary.UnresolvedAllergiesCount = chart.Allergies
                                                         .GroupJoin(chart.Encounters, a => a.EncounterId, e => e.EncounterId,
                                                               (a, temp) => new { a, temp })
                                                         .SelectMany(a => a.temp.DefaultIfEmpty(), (a, t) => new { a, t })
                                                         .Where(a => a.t != null && a.a.a.AllergyTypeId != NoKnownAllergiesTypeId && a.a.a.DateResolved == DateTime.MinValue)
                                                         .Select(a => a.t)
                                                         .Count();
            // DateTime.MinValue marks an unresolved diagnosis. Counting distinct ICD code ids
            // means two unresolved rows with the same code count once.
            chartSummary.UnresolvedDiagnosisCount = chart.Diagnosis.Where(d => d.DateResolved == DateTime.MinValue).Select(d => d.IcdCodeId).Distinct().Count();
            chartSummary.ProceduresCount = chart.Procedures.Count();

            IPatientMedicationEngine medicationEngine = CreateService<IPatientMedicationEngine>();
            using (medicationEngine as IDisposable)
            {
                // The medication count comes from the medication engine, not from the chart.
                chartSummary.ActiveMedicationsCount = medicationEngine.GetActiveCount(Session.GetContext<MobileContext>().PersonId);
            }

            IPatientOrderEngine ordersEngine = CreateService<IPatientOrderEngine>();
            using (ordersEngine as IDisposable)
            {
                // The full order list is fetched and then counted in memory.
                chartSummary.OrdersCount = ordersEngine.Get(Session.GetContext<MobileContext>().PersonId).Count();
            }

            chartSummary.ProblemsCount = chart.PatientProblems.Count();
            IErxDataAccess erxDataAccess = CreateService<IErxDataAccess>();
            using (erxDataAccess as IDisposable)
            {
                // Pending refills are scoped to both the patient and the provider held in the
                // mobile context.
                chartSummary.PendingRefillsCount = erxDataAccess.GetPendingRefillsCount(Session.GetContext<MobileContext>().PersonId, 
                    Session.GetContext<MobileContext>().ProviderId);
            }

            chartSummary.PersonId = Session.GetContext<MobileContext>().PersonId;

            // Document and image counts come straight from the loaded chart's collections.
            chartSummary.IcsDocumentsCount = chart.IcsDocuments.Count();
            chartSummary.EhrImagesCount = chart.EhrImages.Count();
            chartSummary.EhrDocumentsCount = chart.PatientDocuments.Count();

            // modules
            chartSummary.ViewAllergiesAllowed = Session.User.HasPermission(PermissionType.Feature,
                                                                                PermissionTokenType.EditMode,
                                                                                PermPos.ViewAllergies);
            // Each view flag is checked as a Feature permission with the EditMode token type. Only
            // the permission position differs between modules.
            chartSummary.ViewDiagnosisAllowed = Session.User.HasPermission(PermissionType.Feature,
                                                                                PermissionTokenType.EditMode,
                                                                                PermPos.ViewDiagnosisProblems);
            chartSummary.ViewMedicationsAllowed = Session.User.HasPermission(PermissionType.Feature,
                                                                                PermissionTokenType.EditMode,
                                                                                PermPos.ViewMedications);
            chartSummary.ViewOrdersLabsAllowed = Session.User.HasPermission(PermissionType.Feature,
                                                                                PermissionTokenType.EditMode,
                                                                                PermPos.ViewOrdersAndLabs);
            chartSummary.ViewProceduresAllowed = Session.User.HasPermission(PermissionType.Feature,
                                                                                PermissionTokenType.EditMode,
                                                                                PermPos.ViewProcedures);
            chartSummary.ViewImagesAllowed = Session.User.HasPermission(PermissionType.Feature,
                                                                                PermissionTokenType.EditMode,
                                                                                PermPos.ViewImages);

            // Get the alerts count
            IAlertDataAccess alertDa = CreateService<IAlertDataAccess>();
            using (alertDa as IDisposable)
            {
                // The alert list is enumerated twice, once for the count and once for the
                // acknowledgement check.
                var alerts = alertDa.Alerts(Session.GetContext<MobileContext>().PersonId);

                chartSummary.AlertsCount = alerts.Count();
                // True when at least one alert requires acknowledgement and has no AcknowledgedBy
                // value yet.
                chartSummary.HasAcknowledgeAlerts =
                    (alerts.Where(z => z.ShouldAcknowledge && z.AcknowledgedBy == null).FirstOrDefault() != null);
            }

            // Telephone Call access control
            ITelephoneCallDataAccess telephoneCallDa = CreateService<ITelephoneCallDataAccess>();
            using (telephoneCallDa as IDisposable)
            {
                // This flag is asked of the data access without a person argument.
                chartSummary.ViewTelephoneCallsAllowed = telephoneCallDa.ViewTelephoneCallsAllowed();
            }

            return chartSummary;
        }

        /// <summary>
        /// Formats the name: Last, First Middle
        /// </summary>
        /// <param name="last"></param>
        /// <param name="first"></param>
        /// <param name="middle"></param>
        /// <returns></returns>
        private string FormatName(string last, string first, string middle)
        {
            // A null or empty last name drops the comma. First and middle names are trimmed one by
            // one, and a null part becomes empty.
            if (string.IsNullOrEmpty(last))
            {
                return string.Format("{0} {1}", first == null ? string.Empty : first.Trim(), middle == null ? string.Empty : middle.Trim());
            }
            // The whole result is trimmed, which removes the trailing space left when the middle
            // name is null or empty.
            return string.Format("{0}, {1} {2}", last.Trim(), first == null ? string.Empty : first.Trim(), middle == null ? string.Empty : middle.Trim()).Trim();
        }
    }
}

/*
 * Assembles a patient's clinical chart by calling one data-access class per kind of record and
 * copying each result onto a single ClinicalChart object. Load rejects an empty person id, fills
 * the chart's identity fields and asks PersonRules whether the chart is enterprise-wide. It then
 * hands the chart to GetClinicalChart with ChartSection.All. GetClinicalChart tests each section
 * flag and, for each one set, calls the matching internal loader, flattens the returned dictionary
 * or sequence into an array or list, and traces the elapsed time. The user id saved in m_userId by
 * Load is instance state read later by the medication, ICS document and problem loaders, so
 * calling Load first decides which user they see; without it they see whatever value was last
 * stored, initially empty. GetMedicationChart is a separate entry point that refreshes only the
 * medications of an existing chart.
 */
namespace GalraNo.DataAccess.ClinicalChart
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;
    using System.Threading;

    using GalraNo.Contract.ClinicalChart;
    using GalraNo.Contract.ElectronicContentLib;
    using GalraNo.Contract.Mobile;
    using GalraNo.Contract.Persons;
    using GalraNo.Contract.PatientProblems;
    using GalraNo.Contract.PatientVitalSigns;
    using GalraNo.Core.Logging;
    using GalraNo.DataAccess.ECLPatient;
    using GalraNo.DataAccess.Persons;
    using GalraNo.DataAccess.PersonAccessibility;
    using GalraNo.DataAccess.PatientVitalSigns;
    using GalraNo.DataAccess.PatientProblems;
    using RenvoVo.Server;
    using RenvoVo.Server.SessionManagement;

    /// <summary>
    /// Service class exposing IClinicalChartDataAccess. The Session it reads is inherited from
    /// InProcServiceBase, and whether that Session is null decides, in Load and
    /// LoadPatientProblems, where the user, enterprise and practice come from.
    /// </summary>
    [IxlaTraAttribute]
    [InProcServiceBehavior]
    public class ClinicalChartDataAccess : InProcServiceBase, IClinicalChartDataAccess
    {
        #region Properties

        /// <summary>
        /// User id as text, written only by the four-argument Load and read by GetMedicationChart,
        /// LoadMedications, LoadPatientIcsImages and LoadPatientProblems. It starts empty and keeps
        /// its last value between calls on the same instance, so a chart loaded without Load uses
        /// whatever user the previous Load left here.
        /// </summary>
        private string m_userId = string.Empty;

        #endregion Properties

        /// <summary>
        /// Entry point that takes the caller identity from the service session; with
        /// TransactionScopeRequired false, WCF does not run the operation inside a transaction
        /// scope.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public ClinicalChart Load(Guid personId)
        {
            // All three start empty so that, with no session, the overload still receives non-null
            // strings; an empty enterprise id then reaches PersonRules.IsEnterpriseChart and the
            // chart's EnterpriseId as it is.
            string userId = string.Empty, enterpriseId = string.Empty, practiceId = string.Empty;
            if (this.Session != null)
            {
                // Session.UserId is turned into text here; LoadPatientProblems parses the stored
                // text back to a number only when no session is present.
                userId = this.Session.UserId.ToString();
                enterpriseId = this.Session.EnterpriseId;
                practiceId = this.Session.PracticeId;
            }
            return this.Load(personId, enterpriseId, practiceId, userId);
        }

        /// <summary>
        /// Builds a new chart for personId within the given enterprise and practice and fills every
        /// section. The userId argument is stored on the instance rather than passed down, because
        /// the loaders read m_userId directly.
        /// </summary>
        public ClinicalChart Load(Guid personId, string enterpriseId, string practiceId,string userId)
        {
            // The empty id is rejected before any state changes, so m_userId keeps its previous
            // value when this throws.
            if (personId == Guid.Empty)
            {
                throw new InvalidOperationException(Resources.InvalidPersonIdError);
            }

            // Each call starts from a fresh chart, so no section from an earlier load carries
            // over; ReadOnlyMode is always false on charts built here.
            var chart = new ClinicalChart
                         {
                             PersonId = personId,
                             ReadOnlyMode = false,
                             EnterpriseId = enterpriseId,
                             PracticeId = practiceId
                         };
			// Has to happen before GetClinicalChart, because LoadMedications, LoadPatientIcsImages
			// and LoadPatientProblems read this field while the sections load.
			m_userId = userId;
            var accessRules = new PersonRules();
            // The enterprise flag is decided once here and copied into every loader call except
            // LoadPerson; LoadPatientDocuments and LoadPatientImages show it choosing between a
            // person-only query and one scoped to enterprise and practice.
            chart.EnterpriseChart = accessRules.IsEnterpriseChart(enterpriseId, chart.PersonId);

            // GetClinicalChart fills and returns the same instance it receives, so chart and
            // loadedChart are one object and chart.LoadingTime in the trace below is the value
            // just computed.
            var loadedChart = GetClinicalChart(chart, ChartSection.All);

            Logger.Trace(string.Format("Thread {0} Chart for Patient ({1}) loaded in {2}ms", Thread.CurrentThread.ManagedThreadId, chart.PersonId, chart.LoadingTime));

            return loadedChart;
        }

        [OperationBehavior(TransactionScopeRequired = false)]
        public ClinicalChart GetMedicationChart(ClinicalChart chart,int UserId)
        {
            // Wall-clock start time; the elapsed milliseconds are found by subtraction in the
            // final trace.
            var stopWatch = DateTime.Now;
            string userId = string.Empty;
            Logger.Trace(string.Format("Thread {0} loading medications", Thread.CurrentThread.ManagedThreadId));

            Dictionary<Guid, PatientMedication> medications = null;
            // The stored text id wins over the parameter: with m_userId empty and UserId 42 the
            // data access gets "42"; with m_userId "7" it gets "7" and 42 is ignored. A null
            // m_userId does not equal string.Empty, so null would be passed on.
            userId = m_userId == string.Empty ? UserId.ToString() : m_userId;
            // Enterprise and practice are read from the chart, not from the session, so the chart
            // must already carry them, for example from Load.
            var patMedicationDataAccess = new PatientMedicationDataAccess(chart.EnterpriseId, chart.PracticeId, userId);
            medications = patMedicationDataAccess.Get(chart.PersonId, chart.EnterpriseChart);
            // Keys are dropped and only the medication values are kept, in the dictionary's
            // enumeration order; a null result from Get would make Select throw
            // ArgumentNullException.
            chart.Medications = medications.Select(z => z.Value).ToArray();
            Logger.Trace(string.Format("Thread {0} medications loaded", Thread.CurrentThread.ManagedThreadId));
            Logger.Trace(string.Format("Thread {0} Chart for Patient ({1}) medications refreshed in {2} ms", Thread.CurrentThread.ManagedThreadId, chart.PersonId, DateTime.Now.Subtract(stopWatch).TotalMilliseconds));
            return chart;
        }

        [OperationBehavior(TransactionScopeRequired = false)]
        public ClinicalChart GetClinicalChart(ClinicalChart chart, ChartSection chartSection)
        {
            // Two timers: loadChartStartTime spans the whole call and feeds LoadingTime, while
            // stopWatch is reset at the start of each section so each trace shows that section
            // alone.
            var loadChartStartTime = DateTime.Now;

            var stopWatch = DateTime.Now;

            Logger.Trace(string.Format("Thread {0} Chart for Patient ({1}) Cleanup Timer Reset", Thread.CurrentThread.ManagedThreadId, chart.PersonId));

            // Each section is tested with a bitwise AND, so it passes only when every bit of that
            // flag is present in chartSection; sections load one after another in this fixed order
            // on the calling thread.
            if ((chartSection & ChartSection.Person) == ChartSection.Person)
            {
                stopWatch = DateTime.Now;
                // Person is the only section loaded without the enterprise flag or the enterprise
                // and practice scope.
                chart.Person = this.LoadPerson(chart.PersonId);
                Logger.Trace(string.Format("Thread {0} Chart for Patient ({1}) person refreshed in {2} ms", Thread.CurrentThread.ManagedThreadId, chart.PersonId, DateTime.Now.Subtract(stopWatch).TotalMilliseconds));
            }

            if ((chartSection & ChartSection.Encounters) == ChartSection.Encounters)
            {
                stopWatch = DateTime.Now;
				// Like most sections, the loader's dictionary is reduced to its values and copied
				// into an array, dropping the keys.
				chart.Encounters = this.LoadEncounters(chart.PersonId, chart.EnterpriseChart, chart.EnterpriseId, chart.PracticeId).Select(encounters => encounters.Value).ToArray();
                Logger.Trace(string.Format("Thread {0} Chart for Patient ({1}) encounters refreshed in {2} ms", Thread.CurrentThread.ManagedThreadId, chart.PersonId, DateTime.Now.Subtract(stopWatch).TotalMilliseconds));
            }

            // The Patient flag fills eight collections at once, all with the same person,
            // enterprise flag and scope, and the trace reports their combined time.
            if ((chartSection & ChartSection.Patient) == ChartSection.Patient)
            {
                stopWatch = DateTime.Now;
				// Patient and extended patient maps are keyed by string, most other loaders by
				// Guid; the keys are dropped either way.
				chart.Patients = this.LoadPatients(chart.PersonId, chart.EnterpriseChart, chart.EnterpriseId, chart.PracticeId).Select(patients => patients.Value).ToArray();

                chart.PatientsExtended = this.LoadPatientsExtended(chart.PersonId, chart.EnterpriseChart, chart.EnterpriseId, chart.PracticeId).Select(patients => patients.Value).ToArray();

				chart.Histories = this.LoadPatientHistories(chart.PersonId, chart.EnterpriseChart, chart.EnterpriseId, chart.PracticeId).Select(histories => histories.Value).ToArray();

				// Vital signs are stored as the loader returns them, with no Select or ToArray
				// copy, unlike the other collections.
				chart.VitalSigns = this.LoadVitalSigns(chart.PersonId, chart.EnterpriseChart, chart.EnterpriseId, chart.PracticeId);

				// The five history kinds here are stored as lists while the other sections are
				// stored as arrays; each of their loaders builds its own
				// PatientHistoriesDataAccess.
				chart.PatientFamilyHistories = this.LoadPatientFamilyHistories(chart.PersonId, chart.EnterpriseChart, chart.EnterpriseId, chart.PracticeId).Select(x => x.Value).ToList();
				chart.PatientMedicalHistories = this.LoadPatientMedicalHistories(chart.PersonId, chart.EnterpriseChart, chart.EnterpriseId, chart.PracticeId).Select(x => x.Value).ToList();
				chart.PatientSocialHistories = this.LoadPatientSocialHistories(chart.PersonId, chart.EnterpriseChart, chart.EnterpriseId, chart.PracticeId).Select(x => x.Value).ToList();
				chart.PatientEmploymentHistories = this.LoadPatientEmploymentHistories(chart.PersonId, chart.EnterpriseChart, chart.EnterpriseId, chart.PracticeId).Select(x => x.Value).ToList();
				chart.PatientSocialPedsHistories = this.LoadPatientSocialPedsHistories(chart.PersonId, chart.EnterpriseChart, chart.EnterpriseId, chart.PracticeId).Select(x => x.Value).ToList();

                Logger.Trace(string.Format("Thread {0} Chart for Patient ({1}) patient refreshed in {2} ms", Thread.CurrentThread.ManagedThreadId, chart.PersonId, DateTime.Now.Subtract(stopWatch).TotalMilliseconds));
            }

            if ((chartSection & ChartSection.Allergies) == ChartSection.Allergies)
            {
                stopWatch = DateTime.Now;
				chart.Allergies = this.LoadAllergies(chart.PersonId, chart.EnterpriseChart, chart.EnterpriseId, chart.PracticeId).Select(allergies => allergies.Value).ToArray();
                Logger.Trace(string.Format("Thread {0} Chart for Patient ({1}) allergies refreshed in {2} ms", Thread.CurrentThread.ManagedThreadId, chart.PersonId, DateTime.Now.Subtract(stopWatch).TotalMilliseconds));
            }

            // Diagnosis and chronic problems share one flag and one timing.
            if ((chartSection & ChartSection.Diagnosis) == ChartSection.Diagnosis)
            {
                stopWatch = DateTime.Now;
				chart.Diagnosis = this.LoadDiagnosis(chart.PersonId, chart.EnterpriseChart, chart.EnterpriseId, chart.PracticeId).Select(diagnoses => diagnoses.Value).ToArray();
				chart.ChronicProblems = this.LoadChronicProblems(chart.PersonId, chart.EnterpriseChart, chart.EnterpriseId, chart.PracticeId).Select(chronicProblem => chronicProblem.Value).ToArray();

                Logger.Trace(string.Format("Thread {0} Chart for Patient ({1}) diagnosis & chronic problems refreshed in {2} ms", Thread.CurrentThread.ManagedThreadId, chart.PersonId, DateTime.Now.Subtract(stopWatch).TotalMilliseconds));
            }

            if ((chartSection & ChartSection.Procedures) == ChartSection.Procedures)
            {
                stopWatch = DateTime.Now;
				chart.Procedures = this.LoadProcedures(chart.PersonId, chart.EnterpriseChart, chart.EnterpriseId, chart.PracticeId).Select(procedures => procedures.Value).ToArray();
                Logger.Trace(string.Format("Thread {0} Chart for Patient ({1}) procedures refreshed in {2} ms", Thread.CurrentThread.ManagedThreadId, chart.PersonId, DateTime.Now.Subtract(stopWatch).TotalMilliseconds));
			}

			if ((chartSection & ChartSection.Medications) == ChartSection.Medications)
            {
                stopWatch = DateTime.Now;
				// Enterprise and practice come from the chart, but the user for this query comes
				// from m_userId inside LoadMedications.
				chart.Medications = this.LoadMedications(chart.PersonId, chart.EnterpriseChart, chart.EnterpriseId, chart.PracticeId).Select(medications => medications.Value).ToArray();
                Logger.Trace(string.Format("Thread {0} Chart for Patient ({1}) medications refreshed in {2} ms", Thread.CurrentThread.ManagedThreadId, chart.PersonId, DateTime.Now.Subtract(stopWatch).TotalMilliseconds));
			}

			// Orders and their results share one flag and one timing.
			if ((chartSection & ChartSection.Orders) == ChartSection.Orders)
            {
                stopWatch = DateTime.Now;
				chart.Orders = this.LoadOrders(chart.PersonId, chart.EnterpriseChart, chart.EnterpriseId, chart.PracticeId).Select(orders => orders.Value).ToArray();
				chart.OrderResults = this.LoadOrderResults(chart.PersonId, chart.EnterpriseChart, chart.EnterpriseId, chart.PracticeId).Select(orderResults => orderResults.Value).ToArray();
                Logger.Trace(string.Format("Thread {0} Chart for Patient ({1}) orders and results refreshed in {2} ms", Thread.CurrentThread.ManagedThreadId, chart.PersonId, DateTime.Now.Subtract(stopWatch).TotalMilliseconds));
			}

            if ((chartSection & ChartSection.EhrDocuments) == ChartSection.EhrDocuments)
            {
                stopWatch = DateTime.Now;
				// LoadPatientDocuments, LoadPatientImages and LoadPatientIcsImages already return
				// arrays, so ToArray in these three sections copies them again.
				chart.PatientDocuments = this.LoadPatientDocuments(chart.PersonId, chart.EnterpriseChart, chart.EnterpriseId, chart.PracticeId).ToArray();
                Logger.Trace(string.Format("Thread {0} Chart for Patient ({1}) Ehr documents refreshed in {2} ms", Thread.CurrentThread.ManagedThreadId, chart.PersonId, DateTime.Now.Subtract(stopWatch).TotalMilliseconds));
            }

            if ((chartSection & ChartSection.EhrImages) == ChartSection.EhrImages)
            {
                stopWatch = DateTime.Now;
				chart.EhrImages = this.LoadPatientImages(chart.PersonId, chart.EnterpriseChart, chart.EnterpriseId, chart.PracticeId).ToArray();
                Logger.Trace(string.Format("Thread {0} Chart for Patient ({1}) Ehr images refreshed in {2} ms", Thread.CurrentThread.ManagedThreadId, chart.PersonId, DateTime.Now.Subtract(stopWatch).TotalMilliseconds));
			}

			if ((chartSection & ChartSection.IcsDocuments) == ChartSection.IcsDocuments)
            {
                stopWatch = DateTime.Now;
				// This loader builds its data access with m_userId, so the stored user also
				// affects this section.
				chart.IcsDocuments = this.LoadPatientIcsImages(chart.PersonId, chart.EnterpriseChart, chart.EnterpriseId, chart.PracticeId).ToArray();
                Logger.Trace(string.Format("Thread {0} Chart for Patient ({1}) ICS documents refreshed in {2} ms", Thread.CurrentThread.ManagedThreadId, chart.PersonId, DateTime.Now.Subtract(stopWatch).TotalMilliseconds));
			}

			if ((chartSection & ChartSection.Templates) == ChartSection.Templates)
            {
                stopWatch = DateTime.Now;
				chart.TemplateAudits = this.LoadTemplateAudits(chart.PersonId, chart.EnterpriseChart, chart.EnterpriseId, chart.PracticeId).Select(templates => templates.Value).ToArray();
                Logger.Trace(string.Format("Thread {0} Chart for Patient ({1}) templates refreshed in {2} ms", Thread.CurrentThread.ManagedThreadId, chart.PersonId, DateTime.Now.Subtract(stopWatch).TotalMilliseconds));
			}

			// Reports, emails and equipment reports are loaded by person and enterprise flag only;
			// the chart's enterprise and practice ids are not passed to them.
			if ((chartSection & ChartSection.Reports) == ChartSection.Reports)
			{
				stopWatch = DateTime.Now;
				chart.Reports = this.LoadReports(chart.PersonId, chart.EnterpriseChart).Select(reports => reports.Value).ToArray();
				Logger.Trace(string.Format("Thread {0} Chart for Patient ({1}) reports in {2} ms", Thread.CurrentThread.ManagedThreadId, chart.PersonId, DateTime.Now.Subtract(stopWatch).TotalMilliseconds));
			}

			if ((chartSection & ChartSection.Emails) == ChartSection.Emails)
			{
				stopWatch = DateTime.Now;
				chart.Emails = this.LoadEmails(chart.PersonId, chart.EnterpriseChart).Select(emails => emails.Value).ToArray();
				Logger.Trace(string.Format("Thread {0} Chart for Patient ({1}) emails in {2} ms", Thread.CurrentThread.ManagedThreadId, chart.PersonId, DateTime.Now.Subtract(stopWatch).TotalMilliseconds));
			}
			if ((chartSection & ChartSection.EquipmentReports) == ChartSection.EquipmentReports)
			{
				stopWatch = DateTime.Now;
				chart.EquipmentReports = this.LoadEquipmentReports(chart.PersonId, chart.EnterpriseChart).Select(emails => emails.Value).ToArray();
				Logger.Trace(string.Format("Thread {0} Chart for Patient ({1}) equipment reports in {2} ms", Thread.CurrentThread.ManagedThreadId, chart.PersonId, DateTime.Now.Subtract(stopWatch).TotalMilliseconds));
			}

            if ((chartSection & ChartSection.Problems) == ChartSection.Problems)
			{
				stopWatch = DateTime.Now;
				// Problem records keep the loader's sequence form until copied into an array here;
				// the user for this query is resolved inside LoadPatientProblems.
				chart.PatientProblems = this.LoadPatientProblems(chart.PersonId, chart.EnterpriseChart, chart.EnterpriseId, chart.PracticeId).ToArray();
				Logger.Trace(string.Format("Thread {0} Chart for Patient ({1}) problem records refreshed in {2} ms", Thread.CurrentThread.ManagedThreadId, chart.PersonId, DateTime.Now.Subtract(stopWatch).TotalMilliseconds));
			}

			// Total ticks from the first timestamp to now; a call that took 250 ms yields
			// 2,500,000 ticks, since one tick is 100 ns.
			chart.LoadingTime = new TimeSpan(DateTime.Now.Ticks - loadChartStartTime.Ticks);

			Logger.Trace(string.Format("Thread {0} Chart for Patient ({1}) with flags [{2}] returned in {3} ms", Thread.CurrentThread.ManagedThreadId, chart.PersonId, chartSection, DateTime.Now.Subtract(loadChartStartTime).TotalMilliseconds));
			return chart;
		}

        /// <summary>
        /// Reads one person record through PersonDataAccess, which is built on a new Session object
        /// rather than on this service's Session.
        /// </summary>
        internal Person LoadPerson(Guid personId)
        {
            Logger.Trace(string.Format("Thread {0} loading person", Thread.CurrentThread.ManagedThreadId));
            Person person = null;
            var session = new Session();
            var personDataAccess = new PersonDataAccess(session);
            person = personDataAccess.Get(personId, Guid.Empty);
            Logger.Trace(string.Format("Thread {0} person loaded", Thread.CurrentThread.ManagedThreadId));
            return person;
        }

        /// <summary>
        /// Each loader below follows one pattern: build a new data-access object, run one query,
        /// trace before and after, and return the result; nothing is cached, so every
        /// GetClinicalChart call queries again.
        /// </summary>
        internal Dictionary<Guid, PatientEncounter> LoadEncounters(Guid personId, bool enterpriseChart, string enterpriseId, string practiceId)
        {
            Logger.Trace(string.Format("Thread {0} loading encounters", Thread.CurrentThread.ManagedThreadId));
            Dictionary<Guid, PatientEncounter> encounters = null;
			var dataAccess = new EncounterHistoryDataAccess(enterpriseId,  practiceId);
			encounters = dataAccess.GetHistory(personId, enterpriseChart);

            Logger.Trace(string.Format("Thread {0} encounters loaded", Thread.CurrentThread.ManagedThreadId));
            return encounters;
        }

        internal Dictionary<string, Patient> LoadPatients(Guid personId, bool enterpriseChart, string enterpriseId, string practiceId)
        {
            Logger.Trace(string.Format("Thread {0} loading patient", Thread.CurrentThread.ManagedThreadId));
            Dictionary<string, Patient> patients = null;
			var dataAccess = new PatientDataAccess(enterpriseId, practiceId);
			patients = dataAccess.Get(personId, enterpriseChart, Guid.Empty);
            Logger.Trace(string.Format("Thread {0} patients loaded", Thread.CurrentThread.ManagedThreadId));
            return patients;
        }

        internal Dictionary<string, PatientExtended> LoadPatientsExtended(Guid personId, bool enterpriseChart, string enterpriseId, string practiceId)
        {
            Logger.Trace(string.Format("Thread {0} loading patient extended", Thread.CurrentThread.ManagedThreadId));
            Dictionary<string, PatientExtended> patients = null;
            var dataAccess = new PatientExtendedDataAccess(enterpriseId, practiceId);
            patients = dataAccess.Get(personId, enterpriseChart);
            Logger.Trace(string.Format("Thread {0} patient extended loaded", Thread.CurrentThread.ManagedThreadId));
            return patients;
        }

        /// <summary>
        /// PatientHistoriesDataAccess is constructed afresh in this and in each of the next five
        /// loaders, once per history kind, all with the same enterprise and practice.
        /// </summary>
        internal Dictionary<Guid, PatientHistories> LoadPatientHistories(Guid personId, bool enterpriseChart, string enterpriseId, string practiceId)
        {
            Logger.Trace(string.Format("Thread {0} loading patient history", Thread.CurrentThread.ManagedThreadId));
            Dictionary<Guid, PatientHistories> histories = null;
            var dataAccess = new PatientHistoriesDataAccess(enterpriseId, practiceId);
            histories = dataAccess.Get(personId, enterpriseChart);
            Logger.Trace(string.Format("Thread {0} patient histories loaded", Thread.CurrentThread.ManagedThreadId));

            return histories;
        }

        internal Dictionary<Guid, PatientFamilyHistory> LoadPatientFamilyHistories(Guid personId, bool enterpriseChart, string enterpriseId, string practiceId)
        {
            Logger.Trace(string.Format("Thread {0} loading patient family history", Thread.CurrentThread.ManagedThreadId));
            var dataAccess = new PatientHistoriesDataAccess(enterpriseId, practiceId);
            var histories = dataAccess.GetFamilyHistory(personId, enterpriseChart);
            Logger.Trace(string.Format("Thread {0} patient family histories loaded", Thread.CurrentThread.ManagedThreadId));
            return histories;
        }

        internal Dictionary<Guid, PatientMedicalHistory> LoadPatientMedicalHistories(Guid personId, bool enterpriseChart, string enterpriseId, string practiceId)
        {
            Logger.Trace(string.Format("Thread {0} loading patient medical history", Thread.CurrentThread.ManagedThreadId));
            var dataAccess = new PatientHistoriesDataAccess(enterpriseId, practiceId);
            var histories = dataAccess.GetMedicalHistory(personId, enterpriseChart);
            Logger.Trace(string.Format("Thread {0} patient medical histories loaded", Thread.CurrentThread.ManagedThreadId));
            return histories;
        }

        internal Dictionary<Guid, PatientSocialHistory> LoadPatientSocialHistories(Guid personId, bool enterpriseChart, string enterpriseId, string practiceId)
        {
            Logger.Trace(string.Format("Thread {0} loading patient social history", Thread.CurrentThread.ManagedThreadId));
            var dataAccess = new PatientHistoriesDataAccess(enterpriseId, practiceId);
            var histories = dataAccess.GetSocialHistory(personId, enterpriseChart);
            Logger.Trace(string.Format("Thread {0} patient social histories loaded", Thread.CurrentThread.ManagedThreadId));
            return histories;
        }

        internal Dictionary<Guid, PatientEmploymentHistory> LoadPatientEmploymentHistories(Guid personId, bool enterpriseChart, string enterpriseId, string practiceId)
        {
            Logger.Trace(string.Format("Thread {0} loading patient employment history", Thread.CurrentThread.ManagedThreadId));
            var dataAccess = new PatientHistoriesDataAccess(enterpriseId, practiceId);
            var histories = dataAccess.GetEmploymentHistory(personId, enterpriseChart);
            Logger.Trace(string.Format("Thread {0} patient employment histories loaded", Thread.CurrentThread.ManagedThreadId));
            return histories;
        }

        internal Dictionary<Guid, PatientSocialPedsHistory> LoadPatientSocialPedsHistories(Guid personId, bool enterpriseChart, string enterpriseId, string practiceId)
        {
            Logger.Trace(string.Format("Thread {0} loading patient social peds history", Thread.CurrentThread.ManagedThreadId));
            var dataAccess = new PatientHistoriesDataAccess(enterpriseId, practiceId);
            var histories = dataAccess.GetSocialPedsHistory(personId, enterpriseChart);
            Logger.Trace(string.Format("Thread {0} patient social peds histories loaded", Thread.CurrentThread.ManagedThreadId));
            return histories;
        }

        internal Dictionary<Guid, PatientAllergy> LoadAllergies(Guid personId, bool enterpriseChart, string enterpriseId, string practiceId)
        {
            Logger.Trace(string.Format("Thread {0} loading allergies", Thread.CurrentThread.ManagedThreadId));
            Dictionary<Guid, PatientAllergy> allergies = null;
			var dataAccess = new PatientAllergyDataAccess(enterpriseId, practiceId);
			allergies = dataAccess.Get(personId, enterpriseChart, Guid.Empty);
            Logger.Trace(string.Format("Thread {0} allergies loaded", Thread.CurrentThread.ManagedThreadId));
            return allergies;
        }

        internal Dictionary<Guid, PatientDiagnosis> LoadDiagnosis(Guid personId, bool enterpriseChart, string enterpriseId, string practiceId)
        {
            Logger.Trace(string.Format("Thread {0} loading diagnosis", Thread.CurrentThread.ManagedThreadId));
            Dictionary<Guid, PatientDiagnosis> diagnosis = null;
			var accessPatientDiagnosis = new PatientDiagnosisDataAccess(enterpriseId, practiceId);
			diagnosis = accessPatientDiagnosis.Get(personId, enterpriseChart, Guid.Empty);
            Logger.Trace(string.Format("Thread {0} diagnosis loaded", Thread.CurrentThread.ManagedThreadId));
            return diagnosis;
        }

        internal Dictionary<Guid, PatientChronicProblem> LoadChronicProblems(Guid personId, bool enterpriseChart, string enterpriseId, string practiceId)
        {
			Logger.Trace(string.Format("Thread {0} loading chronic problems", Thread.CurrentThread.ManagedThreadId));
			var dataAccess = new PatientChronicProblemDataAccess(enterpriseId, practiceId);
			var chronicProblem = dataAccess.Get(personId, enterpriseChart);
			Logger.Trace(string.Format("Thread {0} chronic problems loaded", Thread.CurrentThread.ManagedThreadId));
			return chronicProblem;
        }

        internal Dictionary<Guid, PatientProcedure> LoadProcedures(Guid personId, bool enterpriseChart, string enterpriseId, string practiceId)
        {
            Logger.Trace(string.Format("Thread {0} loading procedures", Thread.CurrentThread.ManagedThreadId));
            Dictionary<Guid, PatientProcedure> procedures = null;
			var accessPatientProcedure = new PatientProcedureDataAccess(enterpriseId, practiceId);
			procedures = accessPatientProcedure.Get(personId, enterpriseChart, Guid.Empty);
            Logger.Trace(string.Format("Thread {0} procedures loaded", Thread.CurrentThread.ManagedThreadId));
            return procedures;
        }

        /// <summary>
        /// The data access is disposed when the using block ends, right after GetVitalSigns
        /// returns; the sequence is returned as it came back.
        /// </summary>
        internal IEnumerable<PatientVitalSigns> LoadVitalSigns(Guid personId, bool enterpriseChart, string enterpriseId, string practiceId)
        {
            Logger.Trace(string.Format("Thread {0} loading vitals", Thread.CurrentThread.ManagedThreadId));
            IEnumerable<PatientVitalSigns> vitals = null;

            using (var vitalSignsDataAccess = new PatientVitalSignsDataAccess())
            {
                vitals = vitalSignsDataAccess.GetVitalSigns(personId, enterpriseChart, enterpriseId, practiceId);
            }

            Logger.Trace(string.Format("Thread {0} vitals loaded", Thread.CurrentThread.ManagedThreadId));
            return vitals;
        }

        /// <summary>
        /// Unlike GetMedicationChart there is no fallback user here: m_userId is passed as stored,
        /// which is empty unless Load has run on this instance.
        /// </summary>
        internal Dictionary<Guid, PatientMedication> LoadMedications(Guid personId, bool enterpriseChart, string enterpriseId, string practiceId)
		{
			Logger.Trace(string.Format("Thread {0} loading medications", Thread.CurrentThread.ManagedThreadId));
			Dictionary<Guid, PatientMedication> medications = null;
			var patMedicationDataAccess = new PatientMedicationDataAccess(enterpriseId, practiceId, m_userId);
			medications = patMedicationDataAccess.Get(personId, enterpriseChart);
			Logger.Trace(string.Format("Thread {0} medications loaded", Thread.CurrentThread.ManagedThreadId));
			return medications;
		}

		internal Dictionary<Guid, PatientOrder> LoadOrders(Guid personId, bool enterpriseChart, string enterpriseId, string practiceId)
		{
			Logger.Trace(string.Format("Thread {0} loading orders", Thread.CurrentThread.ManagedThreadId));
			Dictionary<Guid, PatientOrder> results = null;
			var patOrderDataAccess = new PatientOrderDataAccess(enterpriseId, practiceId);
			results = patOrderDataAccess.Get(personId, enterpriseChart);
			Logger.Trace(string.Format("Thread {0} orders loaded", Thread.CurrentThread.ManagedThreadId));
			return results;
		}

		/// <summary>
		/// Results are ReportedPanel values keyed by Guid, scoped like the orders above.
		/// </summary>
		internal Dictionary<Guid, ReportedPanel> LoadOrderResults(Guid personId, bool enterpriseChart, string enterpriseId, string practiceId)
		{
			Logger.Trace(string.Format("Thread {0} loading order results", Thread.CurrentThread.ManagedThreadId));
			Dictionary<Guid, ReportedPanel> results = null;
			var patResultDataAccess = new PatientResultDataAccess(enterpriseId, practiceId);
			results = patResultDataAccess.Get(personId, enterpriseChart);
			Logger.Trace(string.Format("Thread {0} orders results loaded", Thread.CurrentThread.ManagedThreadId));
			return results;
		}

		/// <summary>
		/// enterpriseChart picks the overload: true queries by person alone, false limits the query
		/// to the given enterprise and practice.
		/// </summary>
		internal IEnumerable<PatientDocument> LoadPatientDocuments(Guid personId, bool enterpriseChart, string enterpriseId, string practiceId)
		{
			Logger.Trace(string.Format("Thread {0} loading EHR Documents", Thread.CurrentThread.ManagedThreadId));
			var eclPatientData = new ECLPatientDataAccess();
			var results = enterpriseChart ? eclPatientData.GetPatientDocuments(personId) : eclPatientData.GetPatientDocuments(personId, enterpriseId, practiceId);
			Logger.Trace(string.Format("Thread {0} EHR Documents loaded", Thread.CurrentThread.ManagedThreadId));
			// ToArray forces any deferred query to run before the method returns.
			return results.ToArray();
		}

		internal IEnumerable<PatientImage> LoadPatientImages(Guid personId, bool enterpriseChart, string enterpriseId, string practiceId)
		{
			Logger.Trace(string.Format("Thread {0} loading EHR Images", Thread.CurrentThread.ManagedThreadId));
			var eclPatientData = new ECLPatientDataAccess();
			var results = enterpriseChart ? eclPatientData.GetPatientImages(personId) : eclPatientData.GetPatientImages(personId, enterpriseId, practiceId);
			Logger.Trace(string.Format("Thread {0} EHR Images loaded", Thread.CurrentThread.ManagedThreadId));
			return results.ToArray();
		}

		/// <summary>
		/// Unlike the two loaders above, this one passes the enterprise flag to the data access
		/// instead of choosing an overload, and configures it with the stored user.
		/// </summary>
		internal IEnumerable<PatientIcsDocument> LoadPatientIcsImages(Guid personId, bool enterpriseChart, string enterpriseId, string practiceId)
		{
			Logger.Trace(string.Format("Thread {0} loading ICS Images", Thread.CurrentThread.ManagedThreadId));
			var eclPatientData = new ECLPatientDataAccess(enterpriseId, practiceId, m_userId);
			var results = eclPatientData.GetPatientIcsDocuments(personId, enterpriseChart);
			Logger.Trace(string.Format("Thread {0} ICS Images loaded", Thread.CurrentThread.ManagedThreadId));
			return results.ToArray();
		}

		internal Dictionary<Guid, TemplateAudit> LoadTemplateAudits(Guid personId, bool enterpriseChart, string enterpriseId, string practiceId)
		{
			Logger.Trace(string.Format("Thread {0} loading Templates", Thread.CurrentThread.ManagedThreadId));
			Dictionary<Guid, TemplateAudit> results;
			var templatesDataAccess = new TemplateAuditDataAccess(enterpriseId, practiceId);
			results = templatesDataAccess.Get(personId, enterpriseChart);
			Logger.Trace(string.Format("Thread {0} Templates loaded", Thread.CurrentThread.ManagedThreadId));
			return results;
		}
		/// <summary>
		/// Takes no enterprise or practice ids; only the person and the enterprise flag reach
		/// PatientReportDataAccess, and the email and equipment loaders below work the same way.
		/// </summary>
		internal Dictionary<Guid, PatientReport> LoadReports(Guid personId, bool enterpriseChart)
		{
			Logger.Trace(string.Format("Thread {0} loading patient reports", Thread.CurrentThread.ManagedThreadId));
			Dictionary<Guid, PatientReport> results;
			var reportsDataAccess = new PatientReportDataAccess();
			results = reportsDataAccess.Get(personId, enterpriseChart);
			Logger.Trace(string.Format("Thread {0} patient reports loaded", Thread.CurrentThread.ManagedThreadId));
			return results;
		}

		internal Dictionary<Guid, PatientEmail> LoadEmails(Guid personId, bool enterpriseChart)
		{
			Logger.Trace(string.Format("Thread {0} loading patient emails", Thread.CurrentThread.ManagedThreadId));
			Dictionary<Guid, PatientEmail> results;
			var emailsDataAccess = new PatientEmailDataAccess();
			results = emailsDataAccess.Get(personId, enterpriseChart);
			Logger.Trace(string.Format("Thread {0} patient emails loaded", Thread.CurrentThread.ManagedThreadId));
			return results;
		}

		internal Dictionary<Guid, PatientEquipmentReport> LoadEquipmentReports(Guid personId, bool enterpriseChart)
		{
			Logger.Trace(string.Format("Thread {0} loading patient equipment reports", Thread.CurrentThread.ManagedThreadId));
			Dictionary<Guid, PatientEquipmentReport> results;
			var reportsDataAccess = new PatientEquipmentReportDataAccess();
			results = reportsDataAccess.Get(personId, enterpriseChart);
			Logger.Trace(string.Format("Thread {0} patient equipment reports loaded", Thread.CurrentThread.ManagedThreadId));
			return results;
		}

		/// <summary>
		/// Loads problem records with a numeric user id taken from the session or, when there is
		/// none, from m_userId.
		/// </summary>
		internal IEnumerable<PatientProblemRecord> LoadPatientProblems(Guid personId, bool enterpriseChart, string enterpriseId, string practiceId)
		{
			Logger.Trace(string.Format("Thread {0} loading patient problem records", Thread.CurrentThread.ManagedThreadId));
			IEnumerable<PatientProblemRecord> results;
			int parsedUserId;
			// Session wins when present. Without it, m_userId "17" gives 17, while an empty or
			// non-numeric value makes TryParse fail and gives 0.
			var userId = this.Session != null ?  this.Session.UserId : (int.TryParse(m_userId, out parsedUserId) ? parsedUserId : default(int));
			var reportsDataAccess = new PatientProblemsDataAccess(userId, enterpriseId, practiceId);
			results = reportsDataAccess.GetPatientProblems(personId, enterpriseChart);
			Logger.Trace(string.Format("Thread {0} patient problem records loaded", Thread.CurrentThread.ManagedThreadId));
			return results;
		}
	}
}

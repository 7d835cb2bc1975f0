#pragma warning disable 1591

namespace GalraNo.Manager.Mobile.PatientProblems
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using GalraNo.Contract.Audit.Common;
    using GalraNo.Contract.ClinicalChart;
    using GalraNo.Contract.DrugUtilizationReview;
    using GalraNo.Contract.EHR;
    using GalraNo.Contract.Mobile;
    using GalraNo.Contract.Mobile.PatientProblems;
    using GalraNo.Contract.PatientProblems;
    using GalraNo.DataAccess.ClinicalChart;
    using GalraNo.DataAccess.PatientProblems;
    using GalraNo.Engine.DrugUtilizationReview;
    using GalraNo.Engine.PatientHistory;
    using GalraNo.iFX.Core;
    using GalraNo.iFX.Data;
    using GalraNo.iFX.Formatter;
    using RenvoVo.Server;
    using GalraNo.Audit.Client;

    [IntranetServiceBehavior]
    public class PatientProblemsManager : ServiceBase, IPatientProblemsManager
    {
        #region Public Methods

        [System.ServiceModel.OperationBehavior(TransactionScopeRequired = false)]
        public override void Dispose()
        {
            if (Disposed)
                return;
            base.Dispose();
        }

        public IEnumerable<Snomed> Search(string searchPhrase)
        {
            var dataAccess = CreateService<IPatientProblemsDataAccess>();
            return dataAccess.SearchProblems(searchPhrase);
        }

        public PatientProblemSummaryMobile GetSummary()
        {
            string patientName = GalraNo.iFX.Formatter.Formatter.ToFullName(
                Session.GetContext<ClinicalContext>().Chart.Person.LastName,
                Session.GetContext<ClinicalContext>().Chart.Person.FirstName,
                Session.GetContext<ClinicalContext>().Chart.Person.MiddleName);

            GalraNo.Audit.Client.AuditLog.Context[Session.SessionId].ChartSummary.ProblemViewAll(Session.GetContext<MobileContext>().PersonId, patientName);

            var personId = Session.GetContext<MobileContext>().PersonId;
            IEnumerable<PatientProblemRecord> patientProblemRecords = null;
            IEnumerable<ConfirmationMessage> confirmationMessages = null;

            var dataAccess = CreateService<IPatientProblemsDataAccess>();
            using (dataAccess as IDisposable)
                patientProblemRecords = dataAccess.GetPatientProblems(personId, false);

            confirmationMessages = GetConfirmationMessages();

            return new PatientProblemSummaryMobile
            {
                ConfirmationMessages = confirmationMessages,
                PatientProblems = patientProblemRecords
            };
        }

        public void Add(PatientProblemRecord problemRecord)
        {
            problemRecord.ResolvedBy = problemRecord.DateResolved == null ? (int?)null : Session.User.UserId;
            problemRecord.CreatedBy = Session.User.UserId;
            problemRecord.ModifiedBy = Session.User.UserId;

            var dataAccess = CreateService<IPatientProblemsDataAccess>();
            using (dataAccess as IDisposable)
                dataAccess.AddPatientProblem(problemRecord);

            // Update the cached clinical chart
            var clinicalChartDataAccess = CreateService<IClinicalChartDataAccess>();
            using (clinicalChartDataAccess as IDisposable)
                Session.GetContext<ClinicalContext>().Chart = clinicalChartDataAccess.GetClinicalChart(Session.GetContext<ClinicalContext>().Chart, ChartSection.Medications | ChartSection.PatientProblems);

            string patientName = GalraNo.iFX.Formatter.Formatter.ToFullName(
                Session.GetContext<ClinicalContext>().Chart.Person.LastName,
                Session.GetContext<ClinicalContext>().Chart.Person.FirstName,
                Session.GetContext<ClinicalContext>().Chart.Person.MiddleName);

            Session.GetContext<MobileContext>().ConfirmationItemType = ConfirmationItemType.Problem;
            Session.GetContext<MobileContext>().ConfirmationMessages = new List<ConfirmationMessage>()
            {
                new ConfirmationMessage()
                {
                    ConfirmationAction = ConfirmationAction.Added,
                    ItemDescription = problemRecord.Description,
                    ItemId = problemRecord.Id,
                    ItemSelectable = true
                }
            };

            GalraNo.Audit.Client.AuditLog.Context[Session.SessionId].ChartSummary.ProblemAdded(Session.GetContext<MobileContext>().PersonId, problemRecord.Id, patientName, problemRecord.Description);
        }

        public void Update(PatientProblemRecord problemRecord)
        {
            if (problemRecord.ResolvedBy == null && !string.IsNullOrEmpty(problemRecord.DateResolved))
                problemRecord.ResolvedBy = Session.User.UserId;
            problemRecord.ModifiedBy = Session.User.UserId;

            var dataAccess = CreateService<IPatientProblemsDataAccess>();
            using (dataAccess as IDisposable)
                dataAccess.UpdatePatientProblem(problemRecord);

            var oldPatientProblem = Session.GetContext<ClinicalContext>().Chart.PatientProblems.FirstOrDefault(p => p.Id == problemRecord.Id);
            // Update the cached clinical chart
            var clinicalChartDataAccess = CreateService<IClinicalChartDataAccess>();
            using (clinicalChartDataAccess as IDisposable)
                Session.GetContext<ClinicalContext>().Chart = clinicalChartDataAccess.GetClinicalChart(Session.GetContext<ClinicalContext>().Chart, ChartSection.Medications | ChartSection.PatientProblems);
            var newPatientProblem = Session.GetContext<ClinicalContext>().Chart.PatientProblems.FirstOrDefault(p => p.Id == problemRecord.Id);

            var dataTrails = oldPatientProblem == null ? null : oldPatientProblem.CompareTo(newPatientProblem).ToDataTrail();
            string patientName = GalraNo.iFX.Formatter.Formatter.ToFullName(
                                    Session.GetContext<ClinicalContext>().Chart.Person.LastName,
                                    Session.GetContext<ClinicalContext>().Chart.Person.FirstName,
                                    Session.GetContext<ClinicalContext>().Chart.Person.MiddleName);
            GalraNo.Audit.Client.AuditLog.Context[Session.SessionId].ChartSummary.ProblemModified(Session.GetContext<MobileContext>().PersonId, problemRecord.Id, patientName, problemRecord.Description, dataTrails);
        }

        public void Delete(Guid problemId)
        {
            var problem = Session.GetContext<ClinicalContext>().Chart.PatientProblems.FirstOrDefault(p => p.Id == problemId);

            var dataAccess = CreateService<IPatientProblemsDataAccess>();
            using (dataAccess as IDisposable)
                dataAccess.DeletePatientProblem(problemId);

            // Update the cached clinical chart
            var clinicalChartDataAccess = CreateService<IClinicalChartDataAccess>();
            using (clinicalChartDataAccess as IDisposable)
                Session.GetContext<ClinicalContext>().Chart = clinicalChartDataAccess.GetClinicalChart(Session.GetContext<ClinicalContext>().Chart, ChartSection.Medications | ChartSection.PatientProblems);
            string patientName = GalraNo.iFX.Formatter.Formatter.ToFullName(
                                    Session.GetContext<ClinicalContext>().Chart.Person.LastName,
                                    Session.GetContext<ClinicalContext>().Chart.Person.FirstName,
                                    Session.GetContext<ClinicalContext>().Chart.Person.MiddleName);
            GalraNo.Audit.Client.AuditLog.Context[Session.SessionId].ChartSummary.ProblemRemoved(Session.GetContext<MobileContext>().PersonId, problemId, patientName, problem != null ? problem.Description : null);
        }

        public void Resolve(Guid problemId, string reason)
        {
            var problem = Session.GetContext<ClinicalContext>().Chart.PatientProblems.FirstOrDefault(p => p.Id == problemId);

            var dataAccess = CreateService<IPatientProblemsDataAccess>();
            using (dataAccess as IDisposable)
                dataAccess.ResolvePatientProblem(problemId, Session.User.UserId, reason);

            // Update the cached clinical chart
            var clinicalChartDataAccess = CreateService<IClinicalChartDataAccess>();
            using (clinicalChartDataAccess as IDisposable)
                Session.GetContext<ClinicalContext>().Chart = clinicalChartDataAccess.GetClinicalChart(Session.GetContext<ClinicalContext>().Chart, ChartSection.Medications | ChartSection.PatientProblems);
            string patientName = GalraNo.iFX.Formatter.Formatter.ToFullName(
                                    Session.GetContext<ClinicalContext>().Chart.Person.LastName,
                                    Session.GetContext<ClinicalContext>().Chart.Person.FirstName,
                                    Session.GetContext<ClinicalContext>().Chart.Person.MiddleName);
            GalraNo.Audit.Client.AuditLog.Context[Session.SessionId].ChartSummary.ProblemModified(Session.GetContext<MobileContext>().PersonId, problemId, patientName, problem != null ? problem.Description : null);
        }

        public Dictionary<string, string> GetSnomedStatuses()
        {
            var dataAccess = CreateService<IPatientProblemsDataAccess>();
            return dataAccess.GetSnomedStatuses();
        }

        public void ManageTrackedProblems(Guid problemId)
        {
            var userId = Session.User.UserId;
            var dataAccess = CreateService<IPatientProblemsDataAccess>();
            using (dataAccess as IDisposable)
                dataAccess.ManageTrackedProblems(userId, problemId);
        }

        public IEnumerable<PatientProblemNote> GetNotes(Guid problemId)
        {
            var dataAccess = CreateService<IPatientProblemsDataAccess>();
            using (dataAccess as IDisposable)
                return dataAccess.GetNotes(problemId);
        }

        public int ReCodePatientProblem(string conceptId, string description, string fullySpecifiedName, Guid problemId)
        {
            var personId = Session.GetContext<MobileContext>().PersonId;
            var dataAccess = CreateService<IPatientProblemsDataAccess>();
            using (dataAccess as IDisposable)
                return dataAccess.ReCodePatientProblem(conceptId, description, fullySpecifiedName, problemId, personId);
        }

        public int AddPatientProblemNote(PatientProblemNote note)
        {
            var dataAccess = CreateService<IPatientProblemsDataAccess>();
            using (dataAccess as IDisposable)
                return dataAccess.AddPatientProblemNote(note);
        }

        public int UpdatePatientProblemNote(PatientProblemNote note)
        {
            var dataAccess = CreateService<IPatientProblemsDataAccess>();
            using (dataAccess as IDisposable)
                return dataAccess.UpdatePatientProblemNote(note);
        }

        public int DeletePatientProblemNote(Guid noteId)
        {
            var dataAccess = CreateService<IPatientProblemsDataAccess>();
            using (dataAccess as IDisposable)
                return dataAccess.DeletePatientProblemNote(noteId);
        }

        public IEnumerable<ICDCode> MapSnomedToICD(string conceptId, string encounterDate)
        {
            var dataAccess = CreateService<IPatientProblemsDataAccess>();
            using (dataAccess as IDisposable)
                return dataAccess.MapSnomedToICD(conceptId, encounterDate);
        }
        public IEnumerable<DrugInteractionProblem> SaveMappedSnomedToICD(PatientDiagnosis patientDiagnosis)
        {
            // These tasks should be a part of the same transaction.
            // 1. If Person has no encounter, create a new encounter, add a diagnosis to that encounter.
            // 2. If Person has encounter, add a new Diagnosis to that encounter.
            using (var transaction = SmartTransactionManager.Begin())
            {
                PatientEncounter patientEncounter;

                // Get a new Encounter applied to this diagnosis
                if (patientDiagnosis.EncounterId == Guid.Empty)
                {
                    if (!Session.User.OperationAllowed(Security.OperationSecurity.CreateEncounter))
                        throw new ApplicationException(string.Format(CultureInfo.CurrentUICulture, Resources.ExceptionEncounterAddPermsDenied));

                    patientEncounter = new PatientEncounter()
                                       {
                                           PersonId = Session.GetContext<MobileContext>().PersonId,
                                           RenderingProviderId = Session.GetContext<MobileContext>().ProviderId,
                                           LocationId = patientDiagnosis.LocationId,
                                           ClinicalIndicator = true,
                                           EncounterTimestamp = DateTime.MinValue
                                       };

                    var historyEngine = CreateService<IPatientHistoryEngine>();
                    using (historyEngine as IDisposable)
                        patientEncounter = historyEngine.Add(Session.GetContext<MobileContext>().PersonId, patientEncounter, false, transaction.Id);
                }
                else // Use existing Encounter 
                {
                    // Otherwise this diagnosis is applied to an existing Encounter
                    patientEncounter =
                        Session.GetContext<ClinicalContext>().Chart.Encounters.Single(en => en.EncounterId == patientDiagnosis.EncounterId);
                }

                if (patientEncounter == null)
                    throw new ApplicationException(string.Format(CultureInfo.CurrentUICulture, Resources.ExceptionEncounterNotAvailable));

                patientDiagnosis.EncounterId = patientEncounter.EncounterId;
                patientDiagnosis.EnterpriseId = Session.User.EnterpriseId;
                patientDiagnosis.PracticeId = Session.User.PracticeId;
                patientDiagnosis.PersonId = Session.GetContext<MobileContext>().PersonId;
                patientDiagnosis.ProviderId = Session.GetContext<MobileContext>().ProviderId;
                patientDiagnosis.SourceProductId = Session.ProductId.ToString();

                if (patientDiagnosis.UniqueId == Guid.Empty)
                    patientDiagnosis.UniqueId = Guid.NewGuid();

                var patientEncDataAccess = CreateService<IPatientProblemsDataAccess>();
                using (patientEncDataAccess as IDisposable)
                    patientEncDataAccess.SaveMappedSnomedToICD(patientDiagnosis, transaction.Id);

                transaction.Commit();
            }

            Session.GetContext<MobileContext>().ConfirmationItemType = ConfirmationItemType.Problem;
            Session.GetContext<MobileContext>().ConfirmationMessages = new List<ConfirmationMessage>()
            {
                new ConfirmationMessage()
                {
                    ConfirmationAction = ConfirmationAction.Added,
                    ItemDescription = patientDiagnosis.Description,
                    ItemId = patientDiagnosis.UniqueId,
                    ItemSelectable = false
                }
            };

            // Update the cached clinical chart
            var clinicalChartDataAccess = new ClinicalChartDataAccess();
            Session.GetContext<ClinicalContext>().Chart = clinicalChartDataAccess.GetClinicalChart(Session.GetContext<ClinicalContext>().Chart,
                                                                                                   ChartSection.Encounters);
            string patientName = GalraNo.iFX.Formatter.Formatter.ToFullName(
                                    Session.GetContext<ClinicalContext>().Chart.Person.LastName,
                                    Session.GetContext<ClinicalContext>().Chart.Person.FirstName,
                                    Session.GetContext<ClinicalContext>().Chart.Person.MiddleName);
            DataTrail[] dataTrails = patientDiagnosis.ToDataTrail();
            GalraNo.Audit.Client.AuditLog.Context[Session.SessionId].ChartSummary.DiagnosisAdded(Session.GetContext<MobileContext>().PersonId, patientDiagnosis.UniqueId, patientName, patientDiagnosis.Description, dataTrails);

            var drugUtilizationReviewEngine = CreateService<IDrugUtilizationReviewEngine>();
            using (drugUtilizationReviewEngine as IDisposable)
            {
                DURPreferences preferences = drugUtilizationReviewEngine.GetDURPreferences();
                if (preferences != null)
                    return drugUtilizationReviewEngine.PerformContraindicationsCheckForAllMeds(patientDiagnosis, preferences).ToArray();
                return null;
            }
            
        }

        /// <summary>
        /// Compares the cached diagnosis with the one stored in the database.
        /// </summary>
        /// <param name="cachedDiagnosis"></param>
        /// <param name="smartTransactionId"></param>
        private void PerformPatientSafetyComparison(PatientDiagnosis cachedDiagnosis, Guid smartTransactionId = default (Guid))
        {
            // Get Model from database
            PatientDiagnosis diagnosisFromDb;
            var patientDiagnosisDataAccess = CreateService<IPatientDiagnosisDataAccess>();
            using (patientDiagnosisDataAccess as IDisposable)
                diagnosisFromDb = patientDiagnosisDataAccess.GetByUniqueId(cachedDiagnosis.UniqueId, smartTransactionId);

            GalraNo.iFX.Core.PatientSafetyCheck.Check(cachedDiagnosis, diagnosisFromDb);
        }

        public IEnumerable<ConfirmationMessage> GetConfirmationMessages()
        {
            IEnumerable<ConfirmationMessage> confirmationMessages = Session.GetContext<MobileContext>().ConfirmationMessages;

            if (Session.GetContext<MobileContext>().ConfirmationItemType == ConfirmationItemType.Problem &&
                Session.GetContext<MobileContext>().ConfirmationMessages != null && 
                Session.GetContext<MobileContext>().ConfirmationMessages.Any())
            {
                confirmationMessages = Session.GetContext<MobileContext>().ConfirmationMessages;
            }

            Session.GetContext<MobileContext>().ConfirmationItemType = ConfirmationItemType.None;
            Session.GetContext<MobileContext>().ConfirmationMessages = new List<ConfirmationMessage>();

            return confirmationMessages;
        }

        #endregion

    }
}
#pragma warning restore 1591

namespace GalraNo.Manager.Mobile.PatientProblems
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.Resources;

    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [DebuggerNonUserCode()]
    internal class Resources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    ResourceManager temp = new ResourceManager("GalraNo.Manager.Mobile.PatientProblems.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string ExceptionEncounterAddPermsDenied
        {
            get
            {
                return ResourceManager.GetString("ExceptionEncounterAddPermsDenied", resourceCulture);
            }
        }

        internal static string ExceptionEncounterNotAvailable
        {
            get
            {
                return ResourceManager.GetString("ExceptionEncounterNotAvailable", resourceCulture);
            }
        }
    }
}

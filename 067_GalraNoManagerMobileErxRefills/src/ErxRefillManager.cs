/*
 * Serves a mobile provider's e-prescribing refill work as service operations. The current patient,
 * provider and location come from the session's MobileContext, and each call creates its own data
 * access or engine service in a using block, so nothing is kept between calls except session
 * state. Refill requests are listed, expanded into details and matched to medications. The DUR
 * methods take criteria and a problem list from the caller; the client passes the result of
 * PerformDrugUtilizationReview back into SubmitDrugUtilizationReview. Approve and Deny attach the
 * decision to today's unlocked encounter and reload the medications section of the session's
 * clinical chart, which GetPerson and CheckMedicationInChart later read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using GalraNo.Contract.ClinicalChart;
using GalraNo.Contract.DrugUtilizationReview;
using GalraNo.Contract.EHR;
using GalraNo.Contract.ErxRefills;
using GalraNo.Contract.MedicationMaster;
using GalraNo.Contract.Mobile;
using GalraNo.Contract.Mobile.ClinicalChart;
using GalraNo.Contract.Persons;
using GalraNo.DataAccess.ClinicalChart;
using GalraNo.DataAccess.Erx;
using GalraNo.DataAccess.MedicationMaster;
using GalraNo.Engine.DrugUtilizationReview;
using GalraNo.Engine.Erx;
using GalraNo.Engine.Mobile.UserTimeZone;
using GalraNo.Engine.PatientDemographics;
using GalraNo.Engine.PatientHistory;
using GalraNo.iFX.Core;
using GalraNo.iFX.Formatter;
using GalraNo.Audit.Client;
using RenvoVo.Server;

namespace GalraNo.Manager.Mobile.ErxRefills
{
    /// <summary>
    /// provider refill manager - business rules for refills
    /// </summary>
    [IntranetServiceBehavior]
    public class ErxRefillManager : ServiceBase, IErxRefillManager
    {
        /// <summary>
        /// Releases all unmanaged resources in DataAccess component at a time when there may be further requests.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public override void Dispose()
        {
            // The guard means base.Dispose runs only when the instance is not already disposed, so
            // repeated Dispose calls are harmless.
            if (!Disposed)
            {
                base.Dispose();
            }
        }

        /// <summary>
        /// Returns the refill requests count from the Refill tables
        /// </summary>
        /// <returns>the number of refill requests in the Refill tables</returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public int GetPendingRefillsCount()
        {
            // The count is limited to the person and provider of the current mobile session, the
            // same filter GetPendingRefills uses.
            using (IErxDataAccess dataAccess = CreateService<IErxDataAccess>())
            {
                // Writes the provider id to the trace listeners only; it has no effect on the
                // returned count.
                Trace.WriteLine(Session.GetContext<MobileContext>().ProviderId);
                return dataAccess.GetPendingRefillsCount(Session.GetContext<MobileContext>().PersonId,
                    Session.GetContext<MobileContext>().ProviderId);
            }
        }

        /// <summary>
        /// Returns all the requests for refills
        /// </summary>
        /// <returns>a list of refill requests from the Refill tables</returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<RefillRequest> GetPendingRefills()
        {
            using (IErxDataAccess dataAccess = CreateService<IErxDataAccess>())
            {
                return dataAccess.GetPendingRefills(Session.GetContext<MobileContext>().PersonId,
                    Session.GetContext<MobileContext>().ProviderId);
            }
        }


        /// <summary>
        /// Only RequestId is read from the passed refill, so its other fields may be empty; a null
        /// refill throws NullReferenceException.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public DetailedRefillRequest GetDetailedRefillRequest(RefillRequest refill)
        {
            using (IRefillEngine engine = CreateService<IRefillEngine>())
            {
                return engine.GetDetailedRefillRequest(refill.RequestId);
            }
        }

        /// <summary>
        /// Same shape as GetDetailedRefillRequest but calls the engine's GetDetailedUnRefillRequest
        /// for the same RequestId.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public DetailedRefillRequest GetDetailedUnRefillRequest(RefillRequest refill)
        {
            using (IRefillEngine engine = CreateService<IRefillEngine>())
            {
                return engine.GetDetailedUnRefillRequest(refill.RequestId);
            }
        }

        /// <summary>
        /// Turns the medication that a refill request renews into the mobile model used as DUR
        /// input, throwing when the engine finds none.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public PatientMedicationMobile GetMedicationToDurFromRefillRequest(RefillRequest refill)
        {
            using (IRefillEngine engine = CreateService<IRefillEngine>())
            {
                PatientMedicationMobile medMob = null;
                PatientMedication pmed = engine.GetPatientMedicationToRenewFromRefillRequestMessageId(refill.RequestId);
                if (pmed != null)
                {
                    medMob = pmed.MapDown<PatientMedication, PatientMedicationMobile>();
                    // Encounter date and time zone are reset to their defaults and the record is
                    // made editable, so the mobile copy carries no encounter data from the stored
                    // medication.
                    medMob.EncounterDateTime = DateTime.MinValue;
                    medMob.EncounterTimeZone = 0;
                    medMob.IsReadOnly = false;
                    // Duration counts calendar days inclusively, with the time of day dropped. For
                    // example, start 3 March 22:00 and stop 5 March 08:00 give 5 − 3 = 2, plus 1,
                    // so 3 days. A StopDate of MinValue, meaning no stop date, gives 0.
                    medMob.Duration = medMob.StopDate != DateTime.MinValue ? (new DateTime(medMob.StopDate.Year, medMob.StopDate.Month, medMob.StopDate.Day) - new DateTime(medMob.StartDate.Year, medMob.StartDate.Month, medMob.StartDate.Day)).Days + 1 : 0;
                }
                else
                {
                    // A plain Exception with the request id is thrown rather than returning null,
                    // so callers never get a null medication.
                    throw new Exception(string.Format("unable to find the medication to dur from refill request ({0})", refill.RequestId));
                }
                return medMob;
            }
        }

        /// <summary>
        /// performs DUR review should get triggered from client after selecting prescriber from dropdown list
        /// </summary>
        /// <returns>PMD-DUR response</returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<DrugInteractionProblem> PerformDrugUtilizationReview(DURCriteria durCriteria)
        {
            IEnumerable<DrugInteractionProblem> problemList = null;

            // A new criteria object is built from the caller's one, and its PersonId is then
            // always overwritten with the session's person, whatever the caller sent.
            var criteria = new DURCriteria(durCriteria);

            criteria.PersonId = Session.GetContext<MobileContext>().PersonId;

            using (IPatientDemographicsEngine service = CreateService<IPatientDemographicsEngine>())
            {
                // Patient age in days and in years both come from the demographics engine; a null
                // result here would throw before any review runs.
                var dems = service.Get(criteria.PersonId);
                criteria.PatientAgeInDays = dems.AgeInDays;
                criteria.PatientAgeInYears = dems.AgeInYears;
            }

            using (IDrugUtilizationReviewEngine dur = CreateService<IDrugUtilizationReviewEngine>())
            {
                // Whatever the engine returns, including null, is passed straight back to the
                // client.
                problemList = dur.PerformDrugUtilizationReview(criteria);
            }

            return problemList;
        }


        /// <summary>
        /// submits DUR for audit in DB-once DUR review completed
        /// </summary>
        /// <param name="problemList">current problem list from PerformDrugUtilizationReview</param>
        /// <returns>auditId</returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public Guid SubmitDrugUtilizationReview(IEnumerable<DrugInteractionProblem> problemList)
        {
            DURAuditInformation audit;
            using (IDrugUtilizationReviewEngine engine = CreateService<IDrugUtilizationReviewEngine>())
            {

                // Guid.Empty is passed as the second argument, and only the AuditId of the created
                // audit is returned to the caller.
                audit = engine.CreateDURAudit(problemList, Guid.Empty);
            }


            return audit.AuditId;
        }


        /// <summary>
        /// Gets the list of medications that did not have a proper Audit Approval
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<string> GetAuditOverrideList()
        {
            using (IDrugUtilizationReviewEngine drugUtilizationReview = CreateService<IDrugUtilizationReviewEngine>())
            {
                // The override list is filtered by the session's provider only.
                return drugUtilizationReview.GetAuditOverrideList(Session.GetContext<MobileContext>().ProviderId);
            }
        }


        /// <summary>
        /// Approves a prescription refill
        /// </summary>
        /// <param name="approvedRefillRequest">the prescription to approve</param>
        /// <returns>the result of the refill approve operation</returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public RefillResult Approve(ApprovedRefillRequest approvedRefillRequest)
        {
            // The flow is: look up today's unlocked encounter for the session patient, provider
            // and location; approve under that encounter id; then, only on success, reload the
            // chart and write an audit entry. If no encounter is returned,
            // tempEncounter.EncounterId throws before anything is approved.
            RefillResult returnValue = null;
            PatientEncounter tempEncounter = null;

            using (IPatientHistoryEngine patientHistory = CreateService<IPatientHistoryEngine>())
            {
                tempEncounter = patientHistory.GetUnlockedEncounterForToday(Session.GetContext<MobileContext>().PersonId,
                                                                     Session.GetContext<MobileContext>().ProviderId,
                                                                     Session.GetContext<MobileContext>().LocationId, true, Guid.Empty);
            }

            using (IRefillEngine engine = CreateService<IRefillEngine>())
            {
                returnValue = engine.Approve(approvedRefillRequest, tempEncounter.EncounterId);
            }

            //if the prescription approval process completed successful
            //reset the chart

            if (returnValue.Succeeded)
            {

                // The medications section of the session chart is reloaded so later calls such as
                // CheckMedicationInChart see the approved medication.
                var clinicalDataAccess = new ClinicalChartDataAccess();
                Session.GetContext<ClinicalContext>().Chart = clinicalDataAccess.GetClinicalChart(
                    Session.GetContext<ClinicalContext>().Chart, ChartSection.Medications);
                var patientName = string.Empty;
                var clinicalChart = Session.GetContext<ClinicalContext>().Chart;
                // patientName stays an empty string when there is no chart in the session.
                if (clinicalChart != null)
                {
                    patientName = Formatter.ToFullName(clinicalChart.Person.LastName,
                   clinicalChart.Person.FirstName, clinicalChart.Person.MiddleName);
                }
                // The data trail is built from a bare new object with OmitType.ALL, so it carries
                // no fields of the request.
                var dataTrail = DataTrailHelper.ToDataTrail(new object(), OmitType.ALL);
                // Records a MedicationPrinted event in the audit log of this session for the
                // MedicationUniqueIdToRenew of the approved request.
                AuditLog.Context[Session.SessionId].ChartSummary.MedicationPrinted(Session.GetContext<MobileContext>().PersonId, approvedRefillRequest.MedicationUniqueIdToRenew,
                                 patientName, string.Empty, dataTrail);

            }
            return returnValue;
        }

        /// <summary>
        /// Denies a prescription refill
        /// </summary>
        /// <param name="deniedRefillRequest">the prescription to Deny</param>
        /// <returns>the result of the refill Deny operation</returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public RefillResult Deny(DeniedRefillRequest deniedRefillRequest)
        {
            // Same encounter lookup as Approve, so a missing encounter also throws before the
            // denial.
            RefillResult returnValue = null;
            PatientEncounter tempEncounter = null;

            using (IPatientHistoryEngine patientHistory = CreateService<IPatientHistoryEngine>())
            {
                tempEncounter = patientHistory.GetUnlockedEncounterForToday(Session.GetContext<MobileContext>().PersonId,
                                                                     Session.GetContext<MobileContext>().ProviderId,
                                                                     Session.GetContext<MobileContext>().LocationId, true, Guid.Empty);
            }

            using (IRefillEngine engine = CreateService<IRefillEngine>())
            {
                returnValue = engine.Deny(deniedRefillRequest, tempEncounter.EncounterId);
            }

            // Unlike Approve, the chart is reloaded whether or not the denial succeeded, and no
            // audit entry is written.
            var clinicalDataAccess = new ClinicalChartDataAccess();
            Session.GetContext<ClinicalContext>().Chart = clinicalDataAccess.GetClinicalChart(
                Session.GetContext<ClinicalContext>().Chart, ChartSection.Medications);

            return returnValue;
        }

        /// <summary>
        /// Unmatched refills are filtered by provider only, not by patient.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IList<RefillRequest> getUnMatchedRefills()
        {
            using (IErxDataAccess dataAccess = CreateService<IErxDataAccess>())
            {
                return dataAccess.getUnMatchedRefills(Session.GetContext<MobileContext>().ProviderId);
            }
        }

        /// <summary>
        /// Reads the person from the chart cached in the session; it throws if no chart has been
        /// loaded.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public Person GetPerson()
        {
            return Session.GetContext<ClinicalContext>().Chart.Person;
        }

        /// <summary>
        /// Returns true when any currently active medication in the session chart has exactly the
        /// given NDC id.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public bool CheckMedicationInChart(string ndcId)
        {
            var clinicalChart = Session.GetContext<ClinicalContext>().Chart;

            var timeZoneSettings = Session.GetContext<MobileContext>().TimeZoneSettings;

            // Time zone settings are loaded once and stored in the session, so later calls reuse
            // them.
            if (timeZoneSettings == null)
            {
                using (var engine = CreateService<ITimeZoneSettingsEngine>())
                {
                    timeZoneSettings = engine.GetTimeZoneSettings(Session.TimeZone);
                    Session.GetContext<MobileContext>().TimeZoneSettings = timeZoneSettings;
                }
            }

            // A medication counts as active when its start is missing or not after now, and its
            // stop is missing or after now; a stop equal to now counts as inactive. The same
            // offset is added on both sides, so each test gives the same result as comparing the
            // stored date with UtcNow, and the MinValue checks short-circuit before any offset is
            // added to MinValue.
            List<PatientMedication> medList = clinicalChart.Medications.Where(m =>
                                    (m.StartDate == DateTime.MinValue ||
                                    m.StartDate.Add(timeZoneSettings.LocalTimeZoneOffset) <= System.DateTime.UtcNow.Add(timeZoneSettings.LocalTimeZoneOffset)) &&
                                    (m.StopDate == DateTime.MinValue ||
                                    m.StopDate.Add(timeZoneSettings.LocalTimeZoneOffset) > System.DateTime.UtcNow.Add(timeZoneSettings.LocalTimeZoneOffset))).ToList();

            // The match is an exact, case-sensitive string comparison on NDC_ID.
            var activeInActiveMeds = medList.Where(m => m.NDC_ID == ndcId);

            // One match is enough; several matching medications still give true.
            if (activeInActiveMeds.Count() > 0)
                return true;
            return false;
        }

        [OperationBehavior(TransactionScopeRequired = false)]
        public MedicationMaster getMedicationByNDCId(string ndcId)
        {
            // The NDC id is passed through unchanged; a missing medication gives whatever the data
            // access returns.
            using (IMedicationMasterDataAccess medicationMasterDataAccess = CreateService<IMedicationMasterDataAccess>())
            {
                return medicationMasterDataAccess.GetMedicationByNdcId(ndcId);
            }
        }

        [OperationBehavior(TransactionScopeRequired = false)]
        public string GetMedIdByNdCId(string ndcId)
        {
            using (IErxDataAccess dataAccess = CreateService<IErxDataAccess>())
            {
                // Looks up a medication id for the NDC id straight from the e-prescribing data
                // access.
                return dataAccess.GetMedIdByNdCId(ndcId);
            }
        }

        /// <summary>
        /// Unlike most operations here, the person id comes from the caller rather than from the
        /// session.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public string MatchRefillRequest(Guid PersonId, Guid RequestId, string NDCId)
        {
            using (IErxDataAccess dataAccess = CreateService<IErxDataAccess>())
            {
                return dataAccess.MatchRefillRequest(PersonId, RequestId, NDCId);
            }
        }

        /// <summary>
        /// Returns the workflow task id for the request as the data access finds it.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public Guid GetWorkFlowTaskId(Guid RequestId)
        {
            using (IErxDataAccess dataAccess = CreateService<IErxDataAccess>())
            {
                return dataAccess.GetWorkFlowTaskId(RequestId);
            }
        }

        /// <summary>
        /// Denies with Guid.Empty as the encounter id; there is no encounter lookup, chart reload
        /// or audit entry, in contrast to Deny.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public RefillResult DenyUnMatchedRefill(DeniedRefillRequest deniedRefillRequest)
        {
            RefillResult returnValue = null;
            using (IRefillEngine engine = CreateService<IRefillEngine>())
            {
                returnValue = engine.Deny(deniedRefillRequest, Guid.Empty);
            }

            return returnValue;
        }

        /// <summary>
        /// The denial reasons are not filtered by session person or provider.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IList<string> GetCustomDenialReasons()
        {
            using (var dataAccess = CreateService<IErxDataAccess>())
            {
                return dataAccess.GetCustomDenialReasons();
            }
        }
    }
}

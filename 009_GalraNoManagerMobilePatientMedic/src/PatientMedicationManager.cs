/*
 * Serves the mobile client's patient-medication screens for the patient, provider and location
 * held in the session's mobile context, using the clinical chart cached in the session's clinical
 * context. Reads such as summary and detail check a View permission, filter and reshape engine
 * results, and fill in the mobile fields. Writes such as add, update, renew, stop and
 * mark-as-ineffective run inside a SmartTransaction, call the patient medication engine, run a
 * patient safety comparison against the stored row before commit, then refresh the cached chart
 * and write audit entries. Confirmation messages pass through the mobile context: some operations
 * store them there, and the next summary read returns and clears them. The remaining members pass
 * through to medication-master, drug-utilization-review, pharmacy, eRx and fax services, and
 * recalculate quantity, duration and stop date whenever one of them changes.
 */
namespace GalraNo.Manager.Mobile.PatientMedication
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.ServiceModel;
    using GalraNo.Contract;
    using GalraNo.Contract.Audit.Common;
    using GalraNo.Contract.ClinicalChart;
    using GalraNo.Contract.DrugUtilizationReview;
    using GalraNo.Contract.Erx;
    using GalraNo.Contract.Fax;
    using GalraNo.Contract.MedicationMaster;
    using GalraNo.Contract.Mobile;
    using GalraNo.Contract.Mobile.ClinicalChart;
    using GalraNo.Contract.Mobile.MedicationMaster;
    using GalraNo.Contract.Mobile.StandardMedicationSearch;
    using GalraNo.Contract.Mobile.UserTimeZone;
    using GalraNo.Contract.Pharmacies;
    using GalraNo.Contract.PatientVitalSigns;
    using GalraNo.iFX.Cache;
    using GalraNo.iFX.Core;
    using GalraNo.iFX.Data;
    using RenvoVo.Server;
    using Formatter = GalraNo.iFX.Formatter;
    using PermissionSets = GalraNo.iFX.PermissionSets;

    #endregion Using Directives

    /// <summary>
    ///   This is Mobile PatientMedication Manager class.
    /// </summary>
    [IntranetServiceBehavior]
    public class PatientMedicationManager : ServiceBase, IPatientMedicationManager
    {
        #region Constants

        /// <summary>
        /// User preference key read in GetValidationPreferences to fill DeaRefillLimitUserOverride,
        /// scoped by the session user's enterprise, practice and user id.
        /// </summary>
        private const string USER_PREF_MED_DUR_DEA_CHECK = "MED_DUR_DEACHECK";
        /// <summary>
        /// Operation ids passed to Session.User.OperationAllowed. GetSettings and
        /// GetValidationPreferences both read these three, so the client settings and the
        /// server-side validation share the same required-field switches.
        /// </summary>
        private const long SEC_PREF_MEDICATION_SIG_REQUIRED = 70;
        private const long SEC_PREF_MEDICATION_PROBLEM_REQUIRED = 295;
        private const long SEC_PREF_MEDICATION_STOP_DATE_REQUUIRED = 71;
        /// <summary>
        /// Operation ids checked only in GetSettings, each combined with the patient's expired
        /// flag, to decide whether the client may offer fax or eRx.
        /// </summary>
        private const int PERM_POS_FAX_MEDICATION = 36;
        private const int PERM_POS_ERX_MEDICATION = 810;

        #endregion Constants

        #region IManager Implementation

        /// <inheritdoc />
        [OperationBehavior(TransactionScopeRequired = false)]
        public override void Dispose()
        {
            // Guards against disposing the base service twice when Dispose is called more than
            // once.
            if (!this.Disposed)
            {
                base.Dispose();
            }
        }

        #region Settings
        /// <summary>
        /// Builds the flags the client uses to enable or disable medication features. It reads one
        /// universal preference, the three required-field operations, the four PatientMedication
        /// task permissions (Add, Delete, View, Update) and the fax and eRx operations. It also
        /// reads the quantity length limit, which depends on the database version. eRx needs one
        /// more server check, done after the object initializer.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public PatientMedicationSettings GetSettings()
        {
            // FaxAllowed and eRxAllowed are true only when the chart's person is not marked
            // expired and the matching operation is allowed. UseInternalPharmacy is always false
            // here.
            PatientMedicationSettings result = new PatientMedicationSettings
            {
                AllowNonNumericQuantity = PreferenceHelper.GetUniversalPreference<bool>(
                    false,
                    UniversalPreferenceKey.AllowNonNumericQuantity),
                ProblemRequired = this.Session.User.OperationAllowed(SEC_PREF_MEDICATION_PROBLEM_REQUIRED),
                SigRequired = this.Session.User.OperationAllowed(SEC_PREF_MEDICATION_SIG_REQUIRED),
                StopDateRequired = this.Session.User.OperationAllowed(SEC_PREF_MEDICATION_STOP_DATE_REQUUIRED),
                UseInternalPharmacy = false,
                AddAllowed = this.Session.User.HasPermission(
                    PermissionSets.PermissionType.Add,
                    PermissionSets.PermissionTokenType.Any,
                    (PermissionSets.PermPos)Security.TaskSecurity.PatientMedication),
                DeleteAllowed = this.Session.User.HasPermission(
                    PermissionSets.PermissionType.Delete,
                    PermissionSets.PermissionTokenType.Any,
                    (PermissionSets.PermPos)Security.TaskSecurity.PatientMedication),
                ViewAllowed = this.Session.User.HasPermission(
                    PermissionSets.PermissionType.View,
                    PermissionSets.PermissionTokenType.Any,
                    (PermissionSets.PermPos)Security.TaskSecurity.PatientMedication),
                UpdateAllowed = this.Session.User.HasPermission(
                    PermissionSets.PermissionType.Update,
                    PermissionSets.PermissionTokenType.Any,
                    (PermissionSets.PermPos)Security.TaskSecurity.PatientMedication),
                FaxAllowed = this.Session.GetContext<GalraNo.Contract.EHR.ClinicalContext>().Chart.Person.ExpiredInd == false && this.Session.User.OperationAllowed(PERM_POS_FAX_MEDICATION),
                eRxAllowed = this.Session.GetContext<GalraNo.Contract.EHR.ClinicalContext>().Chart.Person.ExpiredInd == false && this.Session.User.OperationAllowed(PERM_POS_ERX_MEDICATION),
                RxQuantityMaxLength = this.GetRxQuantityMaxLength() 	
            };

            // Only when the permission checks already allow eRx is the data-access call made. It
            // can only turn eRxAllowed off, never on.
            if (result.eRxAllowed)
            {
                using (GalraNo.DataAccess.Erx.IErxDataAccess ssa = this.CreateService<GalraNo.DataAccess.Erx.IErxDataAccess>())
                {
                    // The provider's eRx subscription is looked up by the mobile context's
                    // ProviderId, not the logged-in user. So the same user can get different
                    // answers for different selected providers.
                    result.eRxAllowed = ssa.CheckProviderERxSubscription(this.Session.GetContext<MobileContext>().ProviderId);
                }
            }            

            return result;
        }
        #endregion

        #region Summary
        /// <summary>
        /// Returns the patient's medication list split into active, pending and inactive groups,
        /// plus any pending confirmation messages. It returns null, and writes a trace entry, when
        /// the user lacks View permission or the session has no chart. The audit entry for viewing
        /// is written before the engine is called.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public PatientMedicationSummary GetSummary()
        {
            // The View permission gate here matches GetSettings.ViewAllowed. Both use the
            // PatientMedication task position with any token type.
            if (!this.Session.User.HasPermission(
                PermissionSets.PermissionType.View,
                PermissionSets.PermissionTokenType.Any,
                (PermissionSets.PermPos)Security.TaskSecurity.PatientMedication))
            {
                Core.Logging.Logger.Trace(string.Format("user ({0}) does not have permission to load medications", this.Session.User.UserId));
                return null;
            }

            string patientName = string.Empty;
            // The chart comes from the session's clinical context. It must have been loaded
            // earlier in the session, because nothing here loads it.
            ClinicalChart chart = this.Session.GetContext<GalraNo.Contract.EHR.ClinicalContext>().Chart;
            if (chart == null)
            {
                Core.Logging.Logger.Trace(string.Format("clinical chart is missing, unable to load medications for ({0})", this.Session.GetContext<MobileContext>().PersonId));
                return null;
            }

            if (chart.Person != null)
            {
                // Formats the name as "Last, First" for the audit call. If the chart has no
                // Person, the audit gets an empty name rather than failing.
                patientName = string.Format("{0}, {1}", chart.Person.LastName, chart.Person.FirstName);
            }

            Audit.Client.AuditLog.Context[this.Session.SessionId].ChartSummary.MedicationViewAll(this.Session.GetContext<MobileContext>().PersonId, patientName);

            PatientMedicationSummary result = new PatientMedicationSummary();
            
            using (GalraNo.Engine.PatientMedication.IPatientMedicationEngine pme = this.CreateService<GalraNo.Engine.PatientMedication.IPatientMedicationEngine>())
            {
                // The engine returns every medication for the mobile context's person. Ordering
                // and limiting happen in the query below.
                var orderedMedList = pme.Get(this.Session.GetContext<MobileContext>().PersonId);

                // Left-joins each medication to the chart's encounters so that medications without
                // a matching encounter are kept, then orders newest start date first.
                // MedicationName falls back to PatientMedicationName when it is null, empty or
                // whitespace, so the list always shows some name when either field is filled.
                var patientMedicationListings = from m in orderedMedList
                                                join enc in chart.Encounters on m.EncounterId equals enc.EncounterId into temp
                                                from e in temp.DefaultIfEmpty()
                                                orderby m.StartDate descending
                                                select new PatientMedicationListing
                                                {
                                                    UniqueId = m.UniqueId,
                                                    GenericName = m.GenericName,
                                                    MedicationName = (string.IsNullOrWhiteSpace(m.MedicationName)) ? m.PatientMedicationName : m.MedicationName,
                                                    StartDate = m.StartDate,
                                                    StopDate = m.StopDate
                                                };

                // Keeps at most 500 listings. Because of the descending order, these are the 500
                // with the latest StartDate, and older ones never reach any of the three groups.
                // ToList fixes these instances, so the Where and Except calls below all work on
                // the same objects.
                result.PatientMedicationListings = patientMedicationListings.Take(500).ToList();
                // The time zone settings are fetched from the engine only once per session. After
                // that, the copy stored back into the mobile context is reused.
                TimeZoneSettings localTimeSettings = this.Session.GetContext<MobileContext>().TimeZoneSettings;
                if (localTimeSettings == null)
                {
                    using (Engine.Mobile.UserTimeZone.ITimeZoneSettingsEngine cte = this.CreateService<GalraNo.Engine.Mobile.UserTimeZone.ITimeZoneSettingsEngine>())
                    {
                        localTimeSettings = cte.GetTimeZoneSettings(this.Session.TimeZone);
                        this.Session.GetContext<MobileContext>().TimeZoneSettings = localTimeSettings;
                    }
                }

                // Active means no start date or a start not after now, and no stop date or a stop
                // strictly after now. DateTime.MinValue stands for "not set". Because the same
                // offset is added to both sides, each test gives the same result as comparing the
                // stored date with UtcNow directly. Example: start yesterday, stop tomorrow gives
                // active; stop equal to now is no longer active.
                var activeMeds = result.PatientMedicationListings.Where(
                                                m => (m.StartDate == DateTime.MinValue || m.StartDate.Add(localTimeSettings.LocalTimeZoneOffset) <= DateTime.UtcNow.Add(localTimeSettings.LocalTimeZoneOffset)) && (m.StopDate == DateTime.MinValue || m.StopDate.Add(localTimeSettings.LocalTimeZoneOffset) > DateTime.UtcNow.Add(localTimeSettings.LocalTimeZoneOffset))).ToList();

                // Pending means a start date is set and lies in the future. A medication with no
                // start date can never be pending.
                var pendingMeds = result.PatientMedicationListings.Where(m => (m.StartDate != DateTime.MinValue && m.StartDate.Add(localTimeSettings.LocalTimeZoneOffset) > DateTime.UtcNow.Add(localTimeSettings.LocalTimeZoneOffset))).ToList();
                // Inactive is whatever is neither active nor pending, which is mainly stop dates
                // at or before now. The two Except calls also drop duplicates, by the listing
                // type's equality.
                var inActiveMeds = result.PatientMedicationListings.Except(activeMeds);
                inActiveMeds = inActiveMeds.Except(pendingMeds).ToList();

                result.ActiveMedications = activeMeds;
                result.InActiveMedications = inActiveMeds;
                result.PendingMedications = pendingMeds;
            }

            // Picks up confirmation messages left by an earlier call such as StopMedication or
            // SendToPharmacy. GetConfirmationMessages clears them, so a second summary call does
            // not repeat them.
            result.ConfirmationMessages = this.GetConfirmationMessages();

            return result;
        }
        #endregion

        #region Details
        /// <summary>
        /// Returns one medication mapped to the mobile shape, filled with encounter time, diagnosis
        /// text, duration, read-only state and dosing data. It returns null for missing View
        /// permission or a missing chart. It throws when the engine returns no medications for the
        /// person at all.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public PatientMedicationDetail GetDetail(Guid uniqueId)
        {
            if (!this.Session.User.HasPermission(
                PermissionSets.PermissionType.View,
                PermissionSets.PermissionTokenType.Any,
                (PermissionSets.PermPos)Security.TaskSecurity.PatientMedication))
            {
                Core.Logging.Logger.Trace(string.Format("user ({0}) does not have permission to load medication ({1})", this.Session.User.UserId, uniqueId));
                return null;
            }

            ClinicalChart chart = this.Session.GetContext<GalraNo.Contract.EHR.ClinicalContext>().Chart;
            if (chart == null)
            {
                Core.Logging.Logger.Trace(string.Format("clinical chart is missing, unable to load medication ({0})", uniqueId));
                return null;
            }

            PatientMedicationDetail result = new PatientMedicationDetail();

            using (GalraNo.Engine.PatientMedication.IPatientMedicationEngine pme = this.CreateService<GalraNo.Engine.PatientMedication.IPatientMedicationEngine>())
            {
                // Loads the person's whole list and filters it in memory by uniqueId. There is no
                // single-item engine call here.
                IEnumerable<GalraNo.Contract.ClinicalChart.PatientMedication> medicationList = pme.Get(this.Session.GetContext<MobileContext>().PersonId);

                // An empty or null list is treated as a load failure and thrown, which differs
                // from the null returns used for permission and chart problems above.
                if (medicationList != null && medicationList.Count() > 0)
                {
                    // The same left join as in GetSummary, so a medication whose encounter is
                    // missing from the cached chart still maps down. It just skips the
                    // encounter-dependent detail fill.
                    result.PatientMedicationMobile = (from m in medicationList.Where(m => m.UniqueId == uniqueId)
                                                      join enc in chart.Encounters on m.EncounterId equals enc.EncounterId into temp
                                                      from e in temp.DefaultIfEmpty()
                                                      select m.MapDown<PatientMedication, PatientMedicationMobile>(c =>
                                                      {
                                                          // SetPatientMedicationMobileDetails is called with
                                                          // includeDosingDetail true, so DEA id,
                                                          // controlled-substance flag and dosage fields are
                                                          // loaded from medication-master data. When the
                                                          // encounter is missing, none of this runs, and the
                                                          // result keeps only what MapDown copied.
                                                          if (c != null && e != null)
                                                          {
                                                              SetPatientMedicationMobileDetails(c, e, true);
                                                          }
                                                          return c;
                                                      })).FirstOrDefault();

                    // Same name fallback as in the summary listing. It uses the raw engine
                    // record's PatientMedicationName when the mapped MedicationName is blank.
                    if (string.IsNullOrWhiteSpace(result.PatientMedicationMobile.MedicationName))
                    {
                        result.PatientMedicationMobile.MedicationName = medicationList.FirstOrDefault(med => med.UniqueId == uniqueId).PatientMedicationName;
                    }
                }
                else
                {
                    throw new Exception(string.Format("unable to load patient medication ({0})", uniqueId));
                }
            }

            return result;
        }
        #endregion

        #region Add
        /// <summary>
        /// Adds a medication inside one SmartTransaction, creating an encounter first when the
        /// request has none. It runs the patient safety comparison before commit and rolls back
        /// when the engine reports failure. After the transaction it attaches a confirmation
        /// message to the result. On success it refreshes the cached chart and writes the audit
        /// entry. The result is returned on both paths.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        [FaultContract(typeof(ValidationErrorMessage))]
        public ClinicalChartResultMobile Add(PatientMedicationAddRequest patientMedicationAddRequest)
        {
            ClinicalChartResultMobile result = new ClinicalChartResultMobile();
            // Without Add permission the caller gets a fresh result object with default fields,
            // not an exception. Only a trace entry records the refusal.
            if (!this.Session.User.HasPermission(
                PermissionSets.PermissionType.Add,
                PermissionSets.PermissionTokenType.Any,
                (PermissionSets.PermPos)Security.TaskSecurity.PatientMedication))
            {
                Core.Logging.Logger.Trace(string.Format("user ({0}) does not have permission to add medication ({1})", this.Session.User.UserId, patientMedicationAddRequest.PatientMedication.MedicationName));
                return result;
            }

            // Everything from encounter creation to the safety comparison shares this transaction
            // id, so a rollback also undoes a newly created encounter when the engine add fails.
            using (SmartTransaction transaction = SmartTransactionManager.Begin())
            {

                // Read once and reused. It decides whether a new encounter may be created here,
                // and it is also passed to the engine's Add.
                bool isCreateEncounterAllowed = this.Session.User.OperationAllowed(Security.OperationSecurity.CreateEncounter);
                PatientEncounter encounter;
                // Guid.Empty means the client did not pick an encounter. One is then created from
                // the mobile context's person and provider, the request's location and the
                // medication's EncounterDateTime.
                if (patientMedicationAddRequest.PatientMedication.EncounterId == Guid.Empty)
                {
                    if (!isCreateEncounterAllowed)
                    {
                        throw new ApplicationException(string.Format(
                            CultureInfo.CurrentUICulture,
                            Resources.ExceptionEncounterAddPermsDenied));
                    }

                    encounter = new PatientEncounter
                    {
                        PersonId = this.Session.GetContext<MobileContext>().PersonId,
                        RenderingProviderId = this.Session.GetContext<MobileContext>().ProviderId,
                        LocationId = patientMedicationAddRequest.EncounterLocationId,
                        ClinicalIndicator = true,
                        EncounterTimestamp = patientMedicationAddRequest.PatientMedication.EncounterDateTime
                    };

                    using (GalraNo.Engine.PatientHistory.IPatientHistoryEngine patientHistoryEngine = this.CreateService<GalraNo.Engine.PatientHistory.IPatientHistoryEngine>())
                    {
                        // The engine returns the saved encounter. Its EncounterId is what gets
                        // written onto the medication below.
                        encounter = patientHistoryEngine.Add(this.Session.GetContext<MobileContext>().PersonId, encounter, false, transaction.Id);
                    }
                }
                else
                {
                    // An existing encounter must be in the session's cached chart. Single throws
                    // when no encounter, or more than one, has the requested id, so the null check
                    // below covers only the creation path.
                    encounter = this.Session.GetContext<GalraNo.Contract.EHR.ClinicalContext>().Chart.Encounters
                            .Where(en => en.EncounterId == patientMedicationAddRequest.PatientMedication.EncounterId)
                            .Single();
                }

                if (encounter == null)
                {
                    throw new ApplicationException(string.Format(
                        CultureInfo.CurrentUICulture,
                        Resources.ExceptionEncounterNotAvailable));
                }

                // Writes the final encounter id back onto the request object. The audit trail and
                // safety comparison below read this same object.
                patientMedicationAddRequest.PatientMedication.EncounterId = encounter.EncounterId;

                using (GalraNo.Engine.PatientMedication.IPatientMedicationEngine pme = this.CreateService<GalraNo.Engine.PatientMedication.IPatientMedicationEngine>())
                {
                    // A note always gets a new NoteId on add. PerformPatientSafetyComparison later
                    // reloads the note by this id within the same transaction.
                    if (patientMedicationAddRequest.PatientMedication.Note != null)
                    {
                        patientMedicationAddRequest.PatientMedication.Note.NoteId = Guid.NewGuid();
                    }
                    if (patientMedicationAddRequest.PatientMedication.CustomSig != null)
                    {
                        // Unlike Update and Renew, an existing CustomSig id is kept on add. A new
                        // id is made only when it is empty.
                        if (patientMedicationAddRequest.PatientMedication.CustomSig.UniqueId == Guid.Empty)
                        {
                            patientMedicationAddRequest.PatientMedication.CustomSig.UniqueId = Guid.NewGuid();
                        }

                        // CustomDosageId links the medication to its custom sig. When the client
                        // left it empty it takes the sig's id, so
                        // SetPatientMedicationMobileDetails can later find the custom dosage by
                        // this id.
                        if (patientMedicationAddRequest.PatientMedication.CustomDosageId == Guid.Empty)
                        {
                            patientMedicationAddRequest.PatientMedication.CustomDosageId = patientMedicationAddRequest.PatientMedication.CustomSig.UniqueId;
                        }
                    }
                    // Both created and modified time zones are the session's reference id at add
                    // time.
                    patientMedicationAddRequest.PatientMedication.CreatedTimeZone = this.Session.TimeZoneReferenceId;
                    patientMedicationAddRequest.PatientMedication.ModifiedTimeZone = this.Session.TimeZoneReferenceId;

                    // The engine receives the mobile object mapped up to the contract type. Its
                    // status is mapped back down to form the method's result.
                    ClinicalChartResult addStatus = pme.Add(patientMedicationAddRequest.PatientMedication.MapUp<PatientMedicationMobile, PatientMedication>(), isCreateEncounterAllowed, transaction.Id);

                    result = addStatus.MapDown<ClinicalChartResult, ClinicalChartResultMobile>();
                }

                // The safety comparison is passed a freshly mapped copy of the request and the
                // transaction id, so it can read the just-inserted row before commit. Commit
                // happens only after it returns.
                if (result.Succeeded)
                {
                    // Patient Safety Comparison
                    this.PerformPatientSafetyComparison(patientMedicationAddRequest.PatientMedication.MapUp<PatientMedicationMobile, PatientMedication>(), transaction.Id);
                    transaction.Commit();
                }
                else
                {
                    transaction.Rollback();
                }
            }

            // The confirmation is returned on the result itself, and the session's stored
            // confirmation is reset. So the next GetSummary does not also show this add.
            result.ConfirmationMessages = new List<ConfirmationMessage>
            {
                new ConfirmationMessage
                    {
                        ConfirmationAction = ConfirmationAction.Add,
                        ItemDescription = patientMedicationAddRequest.PatientMedication.MedicationName,
                        ItemId = patientMedicationAddRequest.PatientMedication.UniqueId,
                        ItemSelectable = true
                    }
            };
            this.Session.GetContext<MobileContext>().ConfirmationItemType = ConfirmationItemType.None;
            this.Session.GetContext<MobileContext>().ConfirmationMessages = new List<ConfirmationMessage>();

            // Failure is logged with the medication name and its NDC and medication ids, and
            // returned without refreshing the chart or auditing.
            if (!result.Succeeded)
            {
                Core.Logging.Logger.Trace(string.Format("failed to add medication({0}:{1}:{2})", patientMedicationAddRequest.PatientMedication.MedicationName, patientMedicationAddRequest.PatientMedication.NDC_ID, patientMedicationAddRequest.PatientMedication.MedIdFromPatientMedication));
                return result;
            }

            // Refresh the Chart with the data.
            GalraNo.DataAccess.ClinicalChart.ClinicalChartDataAccess chartDataAccess = new GalraNo.DataAccess.ClinicalChart.ClinicalChartDataAccess();

            // The cached chart is refreshed in two steps: first the medication chart for the user,
            // then the clinical chart's Medications section. The session then reflects the new row
            // and any new encounter.
            this.Session.GetContext<GalraNo.Contract.EHR.ClinicalContext>().Chart = chartDataAccess.GetMedicationChart(this.Session.GetContext<GalraNo.Contract.EHR.ClinicalContext>().Chart, this.Session.User.UserId);
            this.Session.GetContext<GalraNo.Contract.EHR.ClinicalContext>().Chart = chartDataAccess.GetClinicalChart(this.Session.GetContext<GalraNo.Contract.EHR.ClinicalContext>().Chart, DataAccess.ClinicalChart.ChartSection.Medications);

            string patientName = string.Empty;
            ClinicalChart chart = this.Session.GetContext<GalraNo.Contract.EHR.ClinicalContext>().Chart;
            if (chart != null && chart.Person != null)
            {
                // Uses the full-name formatter, with middle name, for the add audit. GetSummary
                // and the send/fax methods instead use "Last, First".
                patientName = Formatter.Formatter.ToFullName(chart.Person.LastName, chart.Person.FirstName, chart.Person.MiddleName);
            }

            // The data trail is built from the request object, which now carries the encounter id
            // and the generated note and sig ids.
            DataTrail[] dataTrail = Audit.Client.DataTrailHelper.ToDataTrail(patientMedicationAddRequest.PatientMedication);
            Audit.Client.AuditLog.Context[this.Session.SessionId].ChartSummary.MedicationAdded(
                this.Session.GetContext<MobileContext>().PersonId,
                patientMedicationAddRequest.PatientMedication.UniqueId,
                patientName,
                patientMedicationAddRequest.PatientMedication.MedicationName,
                dataTrail);

            return result;
        }
        #endregion

        #region Update
        /// <summary>
        /// Updates a medication inside one SmartTransaction, optionally marking it ineffective. It
        /// runs the safety comparison before commit, rolls back on engine failure, attaches a
        /// confirmation to the result, and on success refreshes the medication chart and writes
        /// audit and sig-event entries.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public ClinicalChartResultMobile Update(PatientMedicationMobile patientMedication)
        {
            ClinicalChartResultMobile result = new ClinicalChartResultMobile();
            // Without Update permission a default result is returned and only a trace entry is
            // written.
            if (!this.Session.User.HasPermission(
                PermissionSets.PermissionType.Update,
                PermissionSets.PermissionTokenType.Any,
                (PermissionSets.PermPos)Security.TaskSecurity.PatientMedication))
            {
                Core.Logging.Logger.Trace(string.Format("user ({0}) does not have permission to update medication ({1})", this.Session.User.UserId, patientMedication.UniqueId));
                return result;
            }

            using (SmartTransaction transaction = SmartTransactionManager.Begin())
            {

                // Marking ineffective forces the stop date to today before the update is saved.
                // This also makes the sig-event branch at the end fire.
                if (patientMedication.MarkedAsIneffective)
                {
                    patientMedication.StopDate = DateTime.Today;
                }
                // A note on update always gets a new NoteId, so each update stores the note as a
                // new record id rather than reusing the client's.
                if (patientMedication.Note != null)
                {
                    patientMedication.Note.NoteId = Guid.NewGuid();
                }
                // Unlike Add, an update always replaces the custom sig id with a new one and
                // points CustomDosageId at it, whatever ids the client sent.
                if (patientMedication.CustomSig != null)
                {
                    patientMedication.CustomSig.UniqueId = Guid.NewGuid();
                    patientMedication.CustomDosageId = patientMedication.CustomSig.UniqueId;
                }

                using (GalraNo.Engine.PatientMedication.IPatientMedicationEngine pme = this.CreateService<GalraNo.Engine.PatientMedication.IPatientMedicationEngine>())
                {
                    ClinicalChartResult updateStatus = pme.Update(patientMedication.MapUp<PatientMedicationMobile, PatientMedication>(), transaction.Id);
                    result = updateStatus.MapDown<ClinicalChartResult, ClinicalChartResultMobile>();

                    // MarkAsIneffective runs only after a successful update and uses the same
                    // transaction, so a later rollback undoes both.
                    if (result.Succeeded && patientMedication.MarkedAsIneffective)
                    {
                        pme.MarkAsIneffective(patientMedication.MapUp<PatientMedicationMobile, PatientMedication>(), transaction.Id);
                    }
                }

                // Commit waits for the safety comparison. A failed update skips the comparison and
                // rolls back.
                if (result.Succeeded)
                {
                    // Patient Safety Comparison
                    this.PerformPatientSafetyComparison(patientMedication.MapUp<PatientMedicationMobile, PatientMedication>(), transaction.Id);

                    transaction.Commit();
                }
                else
                {
                    transaction.Rollback();
                }
            }

            // As in Add, the confirmation goes back on the result, and the session's stored
            // confirmation is cleared.
            result.ConfirmationMessages = new List<ConfirmationMessage>
            {
                new ConfirmationMessage
                    {
                        ConfirmationAction = ConfirmationAction.Update,
                        ItemDescription = patientMedication.MedicationName,
                        ItemId = patientMedication.UniqueId,
                        ItemSelectable = true
                    }
            };
            this.Session.GetContext<MobileContext>().ConfirmationItemType = ConfirmationItemType.None;
            this.Session.GetContext<MobileContext>().ConfirmationMessages = new List<ConfirmationMessage>();

            if (!result.Succeeded)
            {
                Core.Logging.Logger.Trace(string.Format("failed to update medication({0})", patientMedication.UniqueId));
                return result;
            }

            // Refresh the Chart with the data.
            GalraNo.DataAccess.ClinicalChart.ClinicalChartDataAccess chartDataAccess = new GalraNo.DataAccess.ClinicalChart.ClinicalChartDataAccess();
            // Update refreshes only the medication chart, without the extra Medications section
            // reload that Add and Renew do.
            this.Session.GetContext<GalraNo.Contract.EHR.ClinicalContext>().Chart = chartDataAccess.GetMedicationChart(this.Session.GetContext<GalraNo.Contract.EHR.ClinicalContext>().Chart, this.Session.User.UserId);

            string patientName = string.Empty;
            ClinicalChart chart = this.Session.GetContext<GalraNo.Contract.EHR.ClinicalContext>().Chart;
            if (chart != null && chart.Person != null)
            {
                patientName = Formatter.Formatter.ToFullName(chart.Person.LastName, chart.Person.FirstName, chart.Person.MiddleName);
            }

            DataTrail[] dataTrail = Audit.Client.DataTrailHelper.ToDataTrail(patientMedication);
            Audit.Client.AuditLog.Context[this.Session.SessionId].ChartSummary.MedicationModified(this.Session.GetContext<MobileContext>().PersonId, patientMedication.UniqueId, patientName, patientMedication.MedicationName, dataTrail);

            // A sig event for a stopped medication is raised whenever a stop date is present after
            // a successful update, including one set at that moment by the ineffective flag. The
            // date is passed as a short date string.
            if (patientMedication.StopDate != DateTime.MinValue)
            {
                SigEvents.SigEventClient.Context[this.Session.SessionId].ChartSummary.MedicationStopped(this.Session.GetContext<MobileContext>().PersonId, patientMedication.EncounterId, patientMedication.BrandName, patientMedication.StopDate.ToShortDateString());
            }
            return result;
        }
        #endregion

        #region Renew
        /// <summary>
        /// Asks the engine to build the renewal version of a medication. It then copies back the
        /// client-side fields that the engine round trip does not carry, and resolves the diagnosis
        /// description from the cached code list. No permission check or transaction is involved;
        /// nothing is saved.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public PatientMedicationMobile GetMedicationToRenew(PatientMedicationMobile patientMedication)
        {
            using (GalraNo.Engine.PatientMedication.IPatientMedicationEngine pme = this.CreateService<GalraNo.Engine.PatientMedication.IPatientMedicationEngine>())
            {
                // MapUp then MapDown drop mobile-only fields, which is why the assignments below
                // restore them from the incoming object.
                PatientMedicationMobile medToRenew = pme.GetMedicationToRenew(patientMedication.MapUp<PatientMedicationMobile, PatientMedication>()).MapDown<PatientMedication, PatientMedicationMobile>();
                medToRenew.EncounterDateTime = patientMedication.EncounterDateTime;
                medToRenew.EncounterTimeZone = patientMedication.EncounterTimeZone;
                medToRenew.IsReadOnly = patientMedication.IsReadOnly;
                medToRenew.Duration = patientMedication.Duration;
                medToRenew.DiagnosisDescription = patientMedication.DiagnosisDescription;
                medToRenew.MarkedAsIneffective = patientMedication.MarkedAsIneffective;
                medToRenew.DosingInformation = patientMedication.DosingInformation;
                medToRenew.IsPediatricPatient = patientMedication.IsPediatricPatient;
                medToRenew.PatientWeight = patientMedication.PatientWeight;
                medToRenew.PatientWeightUnits = patientMedication.PatientWeightUnits;
                medToRenew.Dosage = patientMedication.Dosage;
                medToRenew.DosageUnits = patientMedication.DosageUnits;
                medToRenew.DeaId = patientMedication.DeaId;
                medToRenew.IsControlledSubstance = patientMedication.IsControlledSubstance;
                medToRenew.isRenewAddRequest = patientMedication.isRenewAddRequest;

                // The description from the diagnosis code list wins over the one copied from the
                // input when a code matches. Otherwise the input's description is kept.
                var diag = (from d in ListCache.Lists.DiagnosisCodes where d.ICD9CodeId == medToRenew.DiagnosisCode select d).FirstOrDefault();
                if (diag != null)
                {
                    medToRenew.DiagnosisDescription = diag.Description;
                }

                // A null description becomes an empty string so the client never receives null
                // here.
                if (medToRenew.DiagnosisDescription == null)
                {
                    medToRenew.DiagnosisDescription = string.Empty;
                }

                return medToRenew;
            }
        }

        /// <summary>
        /// Renews a medication. It needs both Add and Update permission. It attaches the medication
        /// to today's unlocked encounter, has the engine create the renewed record, runs the safety
        /// comparison on it and commits. The renewed record is then mapped down with encounter
        /// details, a confirmation is returned, and on success the chart is refreshed and audit and
        /// sig events are written.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public PatientMedicationRenewResult Renew(PatientMedicationMobile patientMedication)
        {
            PatientMedicationRenewResult result = new PatientMedicationRenewResult { ClinicalChartResult = new ClinicalChartResultMobile() };
            // Either missing permission returns a result holding an empty
            // ClinicalChartResultMobile, with only a trace entry.
            if (!this.Session.User.HasPermission(
                PermissionSets.PermissionType.Add,
                PermissionSets.PermissionTokenType.Any,
                (PermissionSets.PermPos)Security.TaskSecurity.PatientMedication) ||
                !this.Session.User.HasPermission(
                PermissionSets.PermissionType.Update,
                PermissionSets.PermissionTokenType.Any,
                (PermissionSets.PermPos)Security.TaskSecurity.PatientMedication))
            {
                Core.Logging.Logger.Trace(string.Format("user ({0}) does not have permission to renew medication ({1})", this.Session.User.UserId, patientMedication.UniqueId));
                return result;
            }

            // The incoming object is copied before CreateNewEncounter and the sig-id change below
            // modify it. The copy is then replaced by the mapped renewal at the MapDown call after
            // the transaction.
            PatientMedicationMobile renewedMedicationMobile = patientMedication.Copy<PatientMedicationMobile>();
            PatientMedication renewedMedication;

            using (SmartTransaction transaction = SmartTransactionManager.Begin())
            {

                // Sets the medication's EncounterId to today's unlocked encounter, or throws if
                // none can be obtained. It also adds that encounter to the cached chart, which the
                // MapDown lookup below depends on.
                this.CreateNewEncounter(ref patientMedication, transaction.Id);

                // The custom sig gets a new id for the renewal, and CustomDosageId follows it, as
                // in Update.
                if (patientMedication.CustomSig != null)
                {
                    patientMedication.CustomSig.UniqueId = Guid.NewGuid();
                    patientMedication.CustomDosageId = patientMedication.CustomSig.UniqueId;
                }

                using (GalraNo.Engine.PatientMedication.IPatientMedicationEngine pme = this.CreateService<GalraNo.Engine.PatientMedication.IPatientMedicationEngine>())
                {
                    // The engine receives the mobile context's provider and location and returns
                    // the new record through the out parameter, and the false flag is passed
                    // through unchanged. The status is kept on the result.
                    ClinicalChartResult renewStatus = pme.Renew(
                        this.Session.GetContext<MobileContext>().ProviderId,
                        this.Session.GetContext<MobileContext>().LocationId,
                        patientMedication.MapUp<PatientMedicationMobile, PatientMedication>(),
                        out renewedMedication,
                        false,
                        transaction.Id);
                    result.ClinicalChartResult = renewStatus.MapDown<ClinicalChartResult, ClinicalChartResultMobile>();
                }

                // The renew-add flag is carried onto the engine's record because
                // PerformPatientSafetyComparison branches on it.
                renewedMedication.isRenewAddRequest = patientMedication.isRenewAddRequest;

                // Patient Safety Comparison
                this.PerformPatientSafetyComparison(renewedMedication, transaction.Id);
                // Commit follows the safety comparison directly, with no branch on the engine
                // status. A failure status is only acted on after the transaction, where the
                // method returns before chart refresh and auditing.
                transaction.Commit();
            }

            // The renewed record is mapped down using the callback, which fills encounter time,
            // diagnosis, duration, read-only state and dosing data. The encounter is looked up in
            // the cached chart, where CreateNewEncounter made sure today's encounter is present.
            renewedMedicationMobile = renewedMedication.MapDown<PatientMedication, PatientMedicationMobile>(ret =>
            {
                GalraNo.Contract.ClinicalChart.ClinicalChart chartnext = this.Session.GetContext<GalraNo.Contract.EHR.ClinicalContext>().Chart;
                PatientEncounter encounter = chartnext.Encounters.Where(m => m.EncounterId == ret.EncounterId).FirstOrDefault();
                this.SetPatientMedicationMobileDetails(ret, encounter, true);

                return ret;
            });

            // The confirmation names the medication from the request but points at the renewed
            // record's id, so selecting it opens the new record.
            result.ClinicalChartResult.ConfirmationMessages = new List<ConfirmationMessage>
            {
                new ConfirmationMessage
                    {
                        ConfirmationAction = ConfirmationAction.Renew,
                        ItemDescription = patientMedication.MedicationName,
                        ItemId = renewedMedicationMobile.UniqueId,
                        ItemSelectable = true
                    }
            };
            this.Session.GetContext<MobileContext>().ConfirmationItemType = ConfirmationItemType.None;
            this.Session.GetContext<MobileContext>().ConfirmationMessages = new List<ConfirmationMessage>();

            // On failure the result goes back without IsMedicationReadOnly being set or the chart
            // refreshed.
            if (!result.ClinicalChartResult.Succeeded)
            {
                return result;
            }

            // Lets the client know whether the renewed record can still be edited, based on the
            // rules in SetPatientMedicationMobileDetails.
            result.IsMedicationReadOnly = renewedMedicationMobile.IsReadOnly;

            // Refresh the Chart with the data.
            GalraNo.DataAccess.ClinicalChart.ClinicalChartDataAccess chartDataAccess = new GalraNo.DataAccess.ClinicalChart.ClinicalChartDataAccess();
            this.Session.GetContext<GalraNo.Contract.EHR.ClinicalContext>().Chart = chartDataAccess.GetMedicationChart(this.Session.GetContext<GalraNo.Contract.EHR.ClinicalContext>().Chart, this.Session.User.UserId);
            this.Session.GetContext<GalraNo.Contract.EHR.ClinicalContext>().Chart = chartDataAccess.GetClinicalChart(this.Session.GetContext<GalraNo.Contract.EHR.ClinicalContext>().Chart, DataAccess.ClinicalChart.ChartSection.Medications);

            string patientName = string.Empty;
            // Unlike Add and Update, the patient name for this audit comes from the demographics
            // engine rather than the cached chart's Person.
            using (Engine.PatientDemographics.IPatientDemographicsEngine pdm = this.CreateService<Engine.PatientDemographics.IPatientDemographicsEngine>())
            {
                Contract.ClinicalChart.PatientDemographics pat = pdm.Get(this.Session.GetContext<MobileContext>().PersonId);
                patientName = Formatter.Formatter.ToFullName(pat.LastName, pat.FirstName, pat.MiddleName);
            }

            // The audit uses the renewed record's id and BrandName, while the sig event that
            // follows uses its MedicationName, encounter and refills left.
            DataTrail[] dataTrail = Audit.Client.DataTrailHelper.ToDataTrail(renewedMedicationMobile);
            Audit.Client.AuditLog.Context[this.Session.SessionId].ChartSummary.MedicationRenewed(this.Session.GetContext<MobileContext>().PersonId, renewedMedicationMobile.UniqueId, patientName, renewedMedicationMobile.BrandName, dataTrail);
            SigEvents.SigEventClient.Context[this.Session.SessionId].ChartSummary.MedicationRenewed(this.Session.GetContext<MobileContext>().PersonId, renewedMedicationMobile.EncounterId, renewedMedicationMobile.MedicationName, renewedMedicationMobile.RefillsLeft);

            return result;
        }
        #endregion

        #region MapDownSettings
        /// <summary>
        /// Fills mobile-only fields on a mapped-down medication: encounter time and zone, diagnosis
        /// description, inclusive duration in days and a read-only flag. When includeDosingDetail
        /// is true it also fills the DEA id, controlled-substance flag and dosage fields. Dosage
        /// comes from the first source that yields an order, in this order: the medication's
        /// POEOStrId order, then its custom dosage, then the default order for its GCN_SeqNo.
        /// </summary>
        private void SetPatientMedicationMobileDetails(PatientMedicationMobile patientMedicationMobile, PatientEncounter encounter, bool includeDosingDetail)
        {
            if (encounter != null)
            {
                // With no encounter, the encounter date and time zone stay as mapped.
                patientMedicationMobile.EncounterDateTime = encounter.EncounterTimestamp;
                patientMedicationMobile.EncounterTimeZone = encounter.EncounterTimestampTimeZone;
            }

            // Reset to false first. It becomes true only in the dosing block below when the DEA id
            // parses to a positive number, so callers passing includeDosingDetail false always get
            // false.
            patientMedicationMobile.IsControlledSubstance = false;

            // Looks up the description in the cached diagnosis code list by matching ICD9CodeId to
            // DiagnosisCode. Any description already present is kept when no code matches.
            var diag = (from d in ListCache.Lists.DiagnosisCodes where d.ICD9CodeId == patientMedicationMobile.DiagnosisCode select d).FirstOrDefault();
            if (diag != null)
            {
                patientMedicationMobile.DiagnosisDescription = diag.Description;
            }

            if (patientMedicationMobile.DiagnosisDescription == null)
            {
                patientMedicationMobile.DiagnosisDescription = string.Empty;
            }

            // Counts calendar days inclusively, ignoring the time of day. Example: a start at
            // 23:00 on one day and a stop at 01:00 nine days later gives 9 + 1 = 10. If either
            // date is unset the duration is 0.
            patientMedicationMobile.Duration = patientMedicationMobile.StartDate != DateTime.MinValue && patientMedicationMobile.StopDate != DateTime.MinValue ?
                (new DateTime(patientMedicationMobile.StopDate.Year, patientMedicationMobile.StopDate.Month, patientMedicationMobile.StopDate.Day) - new DateTime(patientMedicationMobile.StartDate.Year, patientMedicationMobile.StartDate.Month, patientMedicationMobile.StartDate.Day)).Days + 1
                : 0;

            // Read-only when any of these holds, tested in order: the medication belongs to
            // another practice, its encounter is locked, its stop date has been reached (today is
            // on or after it), or its LastAuditType is "E", "P" or "F".
            bool readOnly = false;
            if (patientMedicationMobile.PracticeId != this.Session.User.PracticeId)
            {
                readOnly = true;
            }
            else if (encounter != null && encounter.LockedIndicator)
            {
                readOnly = true;
            }
            else if (patientMedicationMobile.StopDate != DateTime.MinValue && DateTime.Today >= patientMedicationMobile.StopDate)
            {
                readOnly = true;
            }
            else if (patientMedicationMobile.LastAuditType == "E" || patientMedicationMobile.LastAuditType == "P" || patientMedicationMobile.LastAuditType == "F")
            {
                readOnly = true;
            }

            patientMedicationMobile.IsReadOnly = readOnly;

            // Get dosing information if necessary
            if (includeDosingDetail)
            {
                // One data-access object serves all the dosing lookups below. The early returns
                // leave the using block, so it is still disposed.
                using (GalraNo.DataAccess.MedicationMaster.IMedicationMasterDataAccess da = this.CreateService<GalraNo.DataAccess.MedicationMaster.IMedicationMasterDataAccess>())
                {
                    // The DEA id is stored as text. IsControlledSubstance is set only when it
                    // parses as an int greater than zero, so "0", blank or non-numeric values
                    // leave it false.
                    patientMedicationMobile.DeaId = da.GetDeaId(patientMedicationMobile.MedIdFromPatientMedication, patientMedicationMobile.GCN_SeqNo);
                    if (!string.IsNullOrWhiteSpace(patientMedicationMobile.DeaId))
                    {
                        int deaId = 0;
                        if (int.TryParse(patientMedicationMobile.DeaId, out deaId) && deaId > 0)
                        {
                            patientMedicationMobile.IsControlledSubstance = true;
                        }
                    }

                    // Takes the dosage from the POEOStrId order when one is set and found, then
                    // returns, so the custom and default orders are not consulted.
                    if (patientMedicationMobile.POEOStrId > 0)
                    {
                        DosageOrder dosageOrder = da.GetDosageOrderFromPoeostrid(patientMedicationMobile.POEOStrId);
                        if (dosageOrder != null)
                        {
                            patientMedicationMobile.Dosage = dosageOrder.DosageLow;
                            patientMedicationMobile.DosageUnits = dosageOrder.DosageUnitLow;
                            patientMedicationMobile.DosageFormUnitsLow = dosageOrder.DosageFormAmountUnitLow;
                            return;
                        }
                    }

                    // When no POEOStrId order was found, the custom dosage linked by
                    // CustomDosageId is tried next. The second argument is always Guid.Empty here.
                    if (patientMedicationMobile.CustomDosageId != Guid.Empty)
                    {
                        DosageOrder customDosage = da.GetCustomDosageOrder(patientMedicationMobile.CustomDosageId, Guid.Empty);
                        if (customDosage != null)
                        {
                            patientMedicationMobile.Dosage = customDosage.DosageLow;
                            patientMedicationMobile.DosageUnits = customDosage.DosageUnitLow;
                            patientMedicationMobile.DosageFormUnitsLow = customDosage.DosageFormAmountUnitLow;
                            return;
                        }
                    }

                    // Last resort: the default order for the GCN_SeqNo. If none exists, the dosage
                    // fields keep whatever MapDown gave them.
                    DosageOrder defaultDosage = da.GetDefaultOrder(patientMedicationMobile.GCN_SeqNo);
                    if (defaultDosage == null)
                    {
                        return;
                    }

                    patientMedicationMobile.Dosage = defaultDosage.DosageLow;
                    patientMedicationMobile.DosageUnits = defaultDosage.DosageUnitLow;
                    patientMedicationMobile.DosageFormUnitsLow = defaultDosage.DosageFormAmountUnitLow;
                }
            }
        }
        #endregion
        #region PatientMedication Search

        /// <summary>
        /// Turns a medication search hit into a new, unsaved mobile medication filled with session
        /// context. It prefills sig, quantity, refills and dates from a provider order when the hit
        /// carries one, or else from the default dosage order for the medication's GCN_SeqNo. It
        /// returns null when the medication master finds nothing for the hit.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public PatientMedicationMobile GetMedicationFromSearchResult(SearchResultMobile mmsr)
        {
            PatientMedicationMobile result = null;

            MedicationMaster medMasterResult = null;

            using (GalraNo.Engine.MedicationMaster.IMedicationMasterEngine medMaster = this.CreateService<GalraNo.Engine.MedicationMaster.IMedicationMasterEngine>())
            {
                // The search hit is mapped up to the contract search-result type for the engine
                // lookup.
                medMasterResult = medMaster.GetMedicationFromSearchResult(mmsr.MapUp<SearchResultMobile, MedicationMasterSearchResult>());

                if (medMasterResult != null)
                {
                    using (GalraNo.Engine.PatientMedication.IPatientMedicationEngine patMaster = this.CreateService<GalraNo.Engine.PatientMedication.IPatientMedicationEngine>())
                    {
                        // Provider, location, enterprise, practice and person all come from the
                        // session, so the new medication is always attributed to the current
                        // context regardless of the search hit.
                        result = patMaster.GetPatientMedicationFromMedicationMaster(medMasterResult).MapDown<PatientMedication, PatientMedicationMobile>();
                        result.ProviderId = this.Session.GetContext<MobileContext>().ProviderId;
                        result.LocationId = this.Session.GetContext<MobileContext>().LocationId;
                        result.EnterpriseId = this.Session.User.EnterpriseId;
                        result.PracticeId = this.Session.User.PracticeId;
                        result.PersonId = this.Session.GetContext<MobileContext>().PersonId;
                        // Names are taken from the search hit rather than from the medication
                        // master record: MedIdDesc becomes MedicationName and MedName becomes
                        // PatientMedicationName.
                        result.MedicationName = mmsr.MedIdDesc;
                        result.PatientMedicationName = mmsr.MedName;
                        result.GenericName = mmsr.GenericMedName;

                        result.Dosage = medMasterResult.Dosage;
                        result.DosageUnits = medMasterResult.Units;
                        // The DEA id is looked up by the mapped medication's own ids.
                        result.DeaId = medMaster.GetDeaId(result.MedIdFromPatientMedication, result.GCN_SeqNo);
                    }

                    // A non-empty ProviderOrderId marks the hit as coming from a saved provider
                    // order. That order's values take priority over the default-order branch.
                    if (mmsr.ProviderOrderId != Guid.Empty)
                    {
                        ProviderOrder po = null;
                        using (GalraNo.DataAccess.MedicationMaster.IMedicationMasterDataAccess mmda = this.CreateService<GalraNo.DataAccess.MedicationMaster.IMedicationMasterDataAccess>())
                        {
                            po = mmda.GetProviderOrderForId(mmsr.ProviderOrderId);
                        }

                        if (po != null)
                        {
                            // Start is today whenever a provider order was found.
                            result.StartDate = DateTime.Today;

                            GalraNo.Engine.MedicationMaster.DosingQuantityAndDuration dqd = null;
                            // A provider order with a custom sig calculates quantity and duration
                            // from that custom order and uses its quantity unit. Otherwise the
                            // calculation uses the order's POEOStrId, and the dosage form unit
                            // comes from the default order for the GCN_SeqNo.
                            if (po.CustomSigId != Guid.Empty)
                            {
                                CustomDosageOrder customDosageOrder = medMaster.GetCustomDosageOrderForId(po.CustomSigId, Guid.Empty);
                                dqd = medMaster.CalculateDosingQuantityAndDurationFromCustomDosageOrder(customDosageOrder);
                                result.DosageFormUnitsLow = customDosageOrder.QuantityUnit;
                            }
                            else
                            {
                                GalraNo.Contract.MedicationMaster.DosageOrder dorder;
                                using (GalraNo.DataAccess.MedicationMaster.IMedicationMasterDataAccess mmda = this.CreateService<GalraNo.DataAccess.MedicationMaster.IMedicationMasterDataAccess>())
                                {
                                    dorder = mmda.GetDefaultOrder(medMasterResult.GcnSeqno);
                                }
                                result.DosageFormUnitsLow = string.Empty;
                                dqd = medMaster.CalculateDosingQuantityAndDurationFromDosageOrder(po.PoeostrId);
                                result.DosageFormUnitsLow = dorder != null ? dorder.DosageFormAmountUnitLow : string.Empty;

                            }

                            // When the engine could calculate, the stop date is inclusive of the
                            // start. Example: a duration of 10 ends 9 days after today.
                            if (dqd.IsCalculated)
                            {
                                result.RXQuantity = dqd.Quantity.ToString();
                                result.Duration = dqd.Duration;
                                result.StopDate = result.StartDate.AddDays(result.Duration - 1);
                            }

                            // These provider-order values are assigned after the calculated ones.
                            // RXQuantity and Duration end up as the provider order's values, while
                            // StopDate keeps the one derived from the calculated duration above.
                            result.RXRefills = po.Refills.ToString();
                            result.RXQuantity = po.Quantity;
                            result.GenericIndicator = po.GenericOk;
                            result.SigDescription = po.SigDescription;
                            result.CustomDosageId = po.CustomSigId;
                            result.POEOStrId = po.PoeostrId;

                            result.PRNIndicator = po.prn_ind;
                            result.RefillLimitIndicator = po.limit_renewal;

                            result.Duration = po.Duration;
                            result.RxUnitCode = po.rx_units;
                            result.RxSpecialInstruction = po.rx_comment;
                        }
                    }
                    else if (result.GCN_SeqNo > 0)
                    {
                        // Without a provider order, and only when GCN_SeqNo is positive, the
                        // default dosage order is used to prefill the POEOStrId, sig, quantity,
                        // duration and stop date.
                        GalraNo.Contract.MedicationMaster.DosageOrder fdbPM = null;
                        using (GalraNo.DataAccess.MedicationMaster.IMedicationMasterDataAccess mmda = this.CreateService<GalraNo.DataAccess.MedicationMaster.IMedicationMasterDataAccess>())
                        {
                            fdbPM = mmda.GetDefaultOrder(medMasterResult.GcnSeqno);

                            if (fdbPM != null)
                            {
                                result.POEOStrId = fdbPM.PoeOstrId;
                                // The sig text is generated from the default order only when the
                                // standard sig setting is off. Otherwise SigDescription stays as
                                // mapped.
                                if (!mmda.EnableStandardSig())
                                {
                                    result.SigDescription = medMaster.GetSigFromDosageOrder(fdbPM);
                                }

                                // Same inclusive date arithmetic as in the provider-order branch:
                                // start today, stop at start plus duration minus one when the
                                // engine could calculate.
                                result.StartDate = DateTime.Today;
                                GalraNo.Engine.MedicationMaster.DosingQuantityAndDuration dqd = medMaster.CalculateDosingQuantityAndDurationFromDosageOrder(result.POEOStrId);
                                if (dqd.IsCalculated)
                                {
                                    result.RXQuantity = dqd.Quantity.ToString();
                                    result.Duration = dqd.Duration;
                                    result.StopDate = result.StartDate.AddDays(result.Duration - 1);
                                }

                                result.DosageFormUnitsLow = fdbPM.DosageFormAmountUnitLow;
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Applies a chosen dosage order, by POEOStrId, to a medication: sets its POEOStrId and
        /// generated sig text, starts it today, and sets quantity, duration and inclusive stop date
        /// when the engine can calculate them. A null medication, a non-positive id or an unknown
        /// order returns the input unchanged.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public PatientMedicationMobile AssignFdbSigToPatientMedicationMobile(PatientMedicationMobile patientMed, int poeostrId)
        {
            using (GalraNo.Engine.MedicationMaster.IMedicationMasterEngine medmasterEngine = this.CreateService<GalraNo.Engine.MedicationMaster.IMedicationMasterEngine>())
            {
                if (patientMed != null && poeostrId > 0)
                {
                    DosageOrder patMedDosageOrder = null;
                    using (DataAccess.MedicationMaster.IMedicationMasterDataAccess medMasterDataAccess = this.CreateService<DataAccess.MedicationMaster.IMedicationMasterDataAccess>())
                    {
                        patMedDosageOrder = medMasterDataAccess.GetOrderByPoeostrid(poeostrId);
                    }

                    if (patMedDosageOrder != null)
                    {
                        patientMed.POEOStrId = patMedDosageOrder.PoeOstrId;
                        patientMed.SigDescription = medmasterEngine.GetSigFromDosageOrder(patMedDosageOrder);
                        patientMed.StartDate = DateTime.Today;

                        // The calculation uses the id from the loaded order, not the argument,
                        // though both match once the order is found.
                        GalraNo.Engine.MedicationMaster.DosingQuantityAndDuration dqd = medmasterEngine.CalculateDosingQuantityAndDurationFromDosageOrder(patientMed.POEOStrId);

                        if (dqd.IsCalculated)
                        {
                            patientMed.RXQuantity = dqd.Quantity.ToString();
                            patientMed.Duration = dqd.Duration;
                            patientMed.StopDate = patientMed.StartDate.AddDays(patientMed.Duration - 1);
                        }

                        patientMed.DosageFormUnitsLow = patMedDosageOrder.DosageFormAmountUnitLow;
                    }
                }
            }

            return patientMed;
        }

        /// <summary>
        /// Returns the prescription validation errors, using preferences built from universal and
        /// user preferences, operation permissions and the medication's DEA id. ToArray runs the
        /// enumeration while the engine result is in hand, so the client gets a materialized array.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<ValidationErrorMessage> PerformPrescriptionValidation(PatientMedicationMobile patientMedication)
        {
            ValidationPreferences validationPreferences = this.GetValidationPreferences(patientMedication);
            return this.PerformValidation(patientMedication, validationPreferences).ToArray();
        }
        #endregion
        /// <summary>
        /// Runs the normal prescription validation and the renew-specific one with the same
        /// preferences, then merges them. Union drops errors that the message type counts as equal,
        /// so an error reported by both checks appears once.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<ValidationErrorMessage> PerformPrescriptionValidationForRenew(PatientMedicationMobile patientMedication)
        {
            ValidationPreferences validationPreferences = this.GetValidationPreferences(patientMedication);
            IEnumerable<ValidationErrorMessage> commitValidations = this.PerformValidation(patientMedication, validationPreferences);
            IEnumerable<ValidationErrorMessage> renewalValidations = this.PerformValidationForRenew(patientMedication, validationPreferences);
            return commitValidations.Union(renewalValidations).ToArray();
        }

        /// <summary>
        /// Checks the dosing of a medication for the current patient's age, using either its dosage
        /// order or the given custom sig. It returns one Prescription-type error when the engine
        /// produces a message, and null otherwise.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public ValidationErrorMessage PerformDosingValidation(PatientMedicationMobile patientMedication, CustomDosageOrder customSig)
        {
            ValidationErrorMessage dosingError = null;
            Guid patientId = this.Session.GetContext<MobileContext>().PersonId;
            // With no person in the mobile context, no dosing check is made and null is returned.
            if (patientId != Guid.Empty)
            {
                DosingCriteria dosingCriteria = new DosingCriteria();
                using (GalraNo.Engine.PatientDemographics.IPatientDemographicsEngine pde = this.CreateService<GalraNo.Engine.PatientDemographics.IPatientDemographicsEngine>())
                {
                    GalraNo.Contract.ClinicalChart.PatientDemographics patient = pde.Get(patientId);
                    dosingCriteria.PatientAgeInDays = patient.AgeInDays;
                    dosingCriteria.PatientAgeInYears = patient.AgeInYears;
                }
                dosingCriteria.GcnSeqNo = patientMedication.GCN_SeqNo;
                // The geriatric age comes from a universal preference that defaults to 65. The
                // pediatric age is fixed at 18 here and in GetDosingInformation.
                dosingCriteria.GeriatricAgeInYears = PreferenceHelper.GetUniversalPreference<int>(65, UniversalPreferenceKey.PatientDosingGeriatricAge);
                dosingCriteria.PediatricAgeInYears = 18;

                dosingCriteria.PoeostrId = patientMedication.POEOStrId;
                dosingCriteria.CustomSigId = patientMedication.CustomDosageId;

                string message = null;
                using (GalraNo.Engine.MedicationMaster.IMedicationMasterEngine medMaster = this.CreateService<GalraNo.Engine.MedicationMaster.IMedicationMasterEngine>())
                {
                    message = medMaster.ValidateDosing(this.Session.GetContext<MobileContext>().ProviderId, dosingCriteria, customSig);
                }

                // Only a non-empty message counts as a dosing problem.
                if (!string.IsNullOrEmpty(message))
                {
                    dosingError = new ValidationErrorMessage { Message = message, FieldType = Contract.ClinicalChart.ValidationErrorFieldType.Prescription };
                }
            }

            return dosingError;
        }

        /// <summary>
        /// Delegates the duplicate check to the engine for the given person. Unlike the other
        /// operations, the OperationBehavior attribute here sets no TransactionScopeRequired value.
        /// </summary>
        [OperationBehavior]
        public bool IsDuplicateMedication(PatientMedicationMobile patientMedication, Guid personId)
        {
            bool isnewNDC = false;

            using (GalraNo.Engine.PatientMedication.IPatientMedicationEngine patMed = this.CreateService<GalraNo.Engine.PatientMedication.IPatientMedicationEngine>())
            {
                isnewNDC = patMed.IsDuplicateMedication(patientMedication.MapUp<PatientMedicationMobile, PatientMedication>(), personId);
            }

            return isnewNDC;
        }

        #region Stop
        /// <summary>
        /// Stops a medication, optionally marking it ineffective, in its own transaction. It then
        /// stores a confirmation in the mobile context for the next summary read. On success it
        /// refreshes the medication chart and writes modified and stopped audit entries, plus a sig
        /// event when a stop date is present.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public ClinicalChartResultMobile StopMedication(PatientMedicationMobile patientMedication, bool markAsIneffective)
        {
            ClinicalChartResultMobile result = new ClinicalChartResultMobile();
            if (!this.Session.User.HasPermission(
                PermissionSets.PermissionType.Update,
                PermissionSets.PermissionTokenType.Any,
                (PermissionSets.PermPos)Security.TaskSecurity.PatientMedication))
            {
                Core.Logging.Logger.Trace(string.Format("user ({0}) does not have permission to update medication ({1})", this.Session.User.UserId, patientMedication.UniqueId));
                // Without Update permission the result is explicitly marked as not succeeded
                // before it is returned.
                result.Succeeded = false;
                return result;
            }

            using (SmartTransaction transaction = SmartTransactionManager.Begin())
            {
                using (GalraNo.Engine.PatientMedication.IPatientMedicationEngine pme = this.CreateService<GalraNo.Engine.PatientMedication.IPatientMedicationEngine>())
                {
                    // The engine does the stop and the ineffective marking in one call. Commit
                    // follows directly, without a branch on the returned status.
                    ClinicalChartResult stopStatus = pme.StopMedication(patientMedication.MapUp<PatientMedicationMobile, PatientMedication>(), markAsIneffective, transaction.Id);
                    result = stopStatus.MapDown<ClinicalChartResult, ClinicalChartResultMobile>();
                    transaction.Commit();
                }
            }

            // Unlike Add, Update and Renew, the confirmation is left in the session, tagged
            // PatientMedication, so the next GetSummary returns it and GetConfirmationMessages
            // clears it. This is set even when the stop failed.
            this.Session.GetContext<MobileContext>().ConfirmationItemType = ConfirmationItemType.PatientMedication;
            ConfirmationMessage confirmationMessage = new ConfirmationMessage
            {
                ConfirmationAction = ConfirmationAction.Update,
                ItemDescription = patientMedication.MedicationName,
                ItemId = patientMedication.UniqueId,
                ItemSelectable = true
            };
            List<ConfirmationMessage> confirmationMessages = new List<ConfirmationMessage>();
            confirmationMessages.Add(confirmationMessage);
            this.Session.GetContext<MobileContext>().ConfirmationMessages = confirmationMessages;

            if (!result.Succeeded)
            {
                Core.Logging.Logger.Trace(string.Format("failed to stop medication({0})", patientMedication.UniqueId));
                return result;
            }

            // Refresh the Chart with the data.
            GalraNo.DataAccess.ClinicalChart.ClinicalChartDataAccess chartDataAccess = new GalraNo.DataAccess.ClinicalChart.ClinicalChartDataAccess();
            // Only the medication chart is reloaded, as in Update.
            this.Session.GetContext<GalraNo.Contract.EHR.ClinicalContext>().Chart = chartDataAccess.GetMedicationChart(this.Session.GetContext<GalraNo.Contract.EHR.ClinicalContext>().Chart, this.Session.User.UserId);

            string patientName = string.Empty;
            ClinicalChart chart = this.Session.GetContext<GalraNo.Contract.EHR.ClinicalContext>().Chart;
            if (chart != null && chart.Person != null)
            {
                patientName = Formatter.Formatter.ToFullName(chart.Person.LastName, chart.Person.FirstName, chart.Person.MiddleName);
            }

            DataTrail[] dataTrail = Audit.Client.DataTrailHelper.ToDataTrail(patientMedication);
            Audit.Client.AuditLog.Context[this.Session.SessionId].ChartSummary.MedicationModified(this.Session.GetContext<MobileContext>().PersonId, patientMedication.UniqueId, patientName, patientMedication.MedicationName, dataTrail);
            // Two audit entries are written for one stop: a modification and a stop, both with the
            // same data trail.
            Audit.Client.AuditLog.Context[this.Session.SessionId].ChartSummary.MedicationStopped(this.Session.GetContext<MobileContext>().PersonId, patientMedication.UniqueId, patientName, patientMedication.MedicationName, dataTrail);

            if (patientMedication.StopDate != DateTime.MinValue)
            {
                SigEvents.SigEventClient.Context[this.Session.SessionId].ChartSummary.MedicationStopped(this.Session.GetContext<MobileContext>().PersonId, patientMedication.EncounterId, patientMedication.BrandName, patientMedication.StopDate.ToShortDateString());
            }

            return result;
        }

        /// <summary>
        /// Marks a medication ineffective in its own committed transaction. It returns silently
        /// when the user lacks Update permission. Nothing in the session or chart is refreshed
        /// here.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public void MarkAsIneffective(PatientMedicationMobile patientMedication)
        {
            if (!this.Session.User.HasPermission(
                PermissionSets.PermissionType.Update,
                PermissionSets.PermissionTokenType.Any,
                (PermissionSets.PermPos)Security.TaskSecurity.PatientMedication))
            {
                Core.Logging.Logger.Trace(string.Format("user ({0}) does not have permission to update medication ({1})", this.Session.User.UserId, patientMedication.UniqueId));
                return;
            }

            using (SmartTransaction transaction = SmartTransactionManager.Begin())
            {
                using (GalraNo.Engine.PatientMedication.IPatientMedicationEngine pme = this.CreateService<GalraNo.Engine.PatientMedication.IPatientMedicationEngine>())
                {
                    pme.MarkAsIneffective(patientMedication.MapUp<PatientMedicationMobile, PatientMedication>(), transaction.Id);
                    transaction.Commit();
                }
            }
        }
        #endregion

        #region Medication Information
        /// <summary>
        /// Gathers everything the medication edit screen needs in one call: patient weight from the
        /// latest vital signs, pediatric dosing text, pick lists, the sig list, the chart's
        /// problems, the last note with its type, the note types and whether the patient is
        /// pediatric.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public MedicationInformation GetMedicationInformation(PatientMedicationMobile patientMedication)
        {
            MedicationInformation result = new MedicationInformation();
            ClinicalChart chart = this.Session.GetContext<GalraNo.Contract.EHR.ClinicalContext>().Chart;

            if (chart != null && chart.VitalSigns != null)
            {
                // The latest vital signs row is the one with the greatest MeasurementDate. With no
                // chart or no vitals the weight stays at its default.
                GalraNo.Contract.PatientVitalSigns.PatientVitalSigns latestVitals = chart.VitalSigns.OrderByDescending(v => v.MeasurementDate).FirstOrDefault();
                if (latestVitals != null)
                {
                    // Pounds win whenever a pound value exists. Kilograms are used only when the
                    // kilogram value is present and the pound value is missing. Example: 20 kg
                    // with 44.1 lb recorded gives 44.1 pounds.
                    if (latestVitals.Weight_Kg.HasValue)
                    {
                        result.PatientWeight = latestVitals.Weight_Lb.HasValue ? latestVitals.Weight_Lb.Value : latestVitals.Weight_Kg.Value;
                        result.PatientWeightUnits = latestVitals.Weight_Lb.HasValue ? WeightUnits.Pounds : WeightUnits.Kilograms;
                    }
                    else
                    {
                        // With no kilogram value the units are pounds even when the weight is 0.
                        result.PatientWeight = latestVitals.Weight_Lb.HasValue ? latestVitals.Weight_Lb.Value : 0d;
                        result.PatientWeightUnits = WeightUnits.Pounds;
                    }
                }
            }

            using (GalraNo.Engine.MedicationMaster.IMedicationMasterEngine medMaster = this.CreateService<GalraNo.Engine.MedicationMaster.IMedicationMasterEngine>())
            {
                // The units chosen above decide whether RecalculatePediatricDosing converts pounds
                // to kilograms before asking for dosing text.
                bool isWeightInKg = result.PatientWeightUnits == WeightUnits.Kilograms;
                result.DosingInformation = this.RecalculatePediatricDosing(patientMedication.GCN_SeqNo, result.PatientWeight, isWeightInKg);
                result.LocationList = medMaster.GetLocationList();
                result.ProviderList = medMaster.GetProviderList();
                // The sig list is built for the medication's own provider, while GetSigList also
                // passes the session provider to the full list.
                result.SigList = this.GetSigList(patientMedication.MedIdFromPatientMedication, patientMedication.GCN_SeqNo, patientMedication.ProviderId);
                result.SigUnitList = medMaster.GetSigUnitList();
                result.PrnReasonList = medMaster.GetPrnReasonList();
            }

            if (chart != null)
            {
                // The chart's diagnoses serve as the problem list. With no chart it stays unset.
                result.ProblemList = chart.Diagnosis;
            }

            // GetLastNote returns a None type with empty text when the mobile context has no
            // person, so the two reads below never see a null from that path.
            Contract.ClinicalChart.RxNoteType lastNote = this.GetLastNote(patientMedication.UniqueId);
            result.LastNote = lastNote.NoteTypeDescription;
            result.LastNoteType = lastNote.NoteTypeId;

            using (GalraNo.Engine.PatientMedication.IPatientMedicationEngine pme = this.CreateService<GalraNo.Engine.PatientMedication.IPatientMedicationEngine>())
            {
                result.RxNoteTypes = pme.GetRxNoteTypes();
            }

            // The pediatric flag comes from demographics, separately from the weight-based dosing
            // text above.
            using (GalraNo.Engine.PatientDemographics.IPatientDemographicsEngine pde = this.CreateService<GalraNo.Engine.PatientDemographics.IPatientDemographicsEngine>())
            {
                GalraNo.Contract.ClinicalChart.PatientDemographics patient = pde.Get(this.Session.GetContext<MobileContext>().PersonId);
                result.IsPediatricPatient = patient.IsPediatricPatient;
            }

            return result;
        }

        /// <summary>
        /// Adds a medication note in its own transaction and commits, with no permission check
        /// here.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public void AddNote(RxNote note)
        {
            using (SmartTransaction transaction = SmartTransactionManager.Begin())
            {
                using (GalraNo.Engine.PatientMedication.IPatientMedicationEngine pme = this.CreateService<GalraNo.Engine.PatientMedication.IPatientMedicationEngine>())
                {
                    pme.AddNote(note, transaction.Id);
                    transaction.Commit();
                }
            }
        }
        #endregion

        #region Drug Utilization Review
        /// <summary>
        /// Runs a drug utilization review on a copy of the criteria, with the mobile context's
        /// person and that person's ages filled in. It returns null when no person is selected or
        /// the engine returns null, and otherwise an array of problems with their monograph text
        /// cleared.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<DrugInteractionProblem> RunDrugUtilizationReview(DURCriteria durCriteria)
        {
            IEnumerable<DrugInteractionProblem> problems = null;
            // Works on a copy, so the caller's criteria object does not get the session's person
            // id or ages written into it.
            DURCriteria criteria = new DURCriteria(durCriteria);
            criteria.PersonId = this.Session.GetContext<MobileContext>().PersonId;
            if (criteria.PersonId != Guid.Empty)
            {
                using (GalraNo.Engine.PatientDemographics.IPatientDemographicsEngine pde = this.CreateService<GalraNo.Engine.PatientDemographics.IPatientDemographicsEngine>())
                {
                    GalraNo.Contract.ClinicalChart.PatientDemographics patient = pde.Get(criteria.PersonId);
                    criteria.PatientAgeInDays = patient.AgeInDays;
                    criteria.PatientAgeInYears = patient.AgeInYears;
                }

                using (GalraNo.Engine.DrugUtilizationReview.IDrugUtilizationReviewEngine durEngine = this.CreateService<GalraNo.Engine.DrugUtilizationReview.IDrugUtilizationReviewEngine>())
                {
                    problems = durEngine.PerformDrugUtilizationReview(criteria);
                }
            }

            // A missing person, or a null engine result, both end as null for the client.
            if (problems == null)
            {
                return null;
            }

            // Monograph title and text are blanked on every problem before returning, so the
            // mobile client receives only the problem data itself.
            foreach (DrugInteractionProblem problem in problems)
            {
                problem.MonographText = string.Empty;
                problem.MonographTitle = string.Empty;
            }

            return problems.ToArray();
        }

        /// <summary>
        /// Records a cancelled review with the caller's reason in its own transaction, and returns
        /// the audit id after commit.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public Guid CreateDURCancelAudit(DURCriteria criteria, string reasonText)
        {
            using (SmartTransaction transaction = SmartTransactionManager.Begin())
            {
                using (GalraNo.Engine.DrugUtilizationReview.IDrugUtilizationReviewEngine durEngine = this.CreateService<GalraNo.Engine.DrugUtilizationReview.IDrugUtilizationReviewEngine>())
                {
                    Guid auditId = durEngine.CreateDURCancelAudit(criteria, reasonText, transaction.Id);
                    transaction.Commit();
                    return auditId;
                }
            }
        }

        /// <summary>
        /// Records the problems shown to the user in its own transaction, and returns the audit
        /// information after commit.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public DURAuditInformation CreateDURAudit(IEnumerable<DrugInteractionProblem> problemList)
        {
            using (SmartTransaction transaction = SmartTransactionManager.Begin())
            {
                using (GalraNo.Engine.DrugUtilizationReview.IDrugUtilizationReviewEngine durEngine = this.CreateService<GalraNo.Engine.DrugUtilizationReview.IDrugUtilizationReviewEngine>())
                {
                    DURAuditInformation auditInformation = durEngine.CreateDURAudit(problemList, transaction.Id);
                    transaction.Commit();
                    return auditInformation;
                }
            }
        }

        /// <summary>
        /// Returns the override reasons for the mobile context's provider, or null when no provider
        /// is selected.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<string> GetAuditOverrideList()
        {
            IEnumerable<string> overrideList = null;
            Guid providerId = this.Session.GetContext<MobileContext>().ProviderId;
            if (providerId != Guid.Empty)
            {
                using (GalraNo.Engine.DrugUtilizationReview.IDrugUtilizationReviewEngine durEngine = this.CreateService<GalraNo.Engine.DrugUtilizationReview.IDrugUtilizationReviewEngine>())
                {
                    overrideList = durEngine.GetAuditOverrideList(providerId);
                }
            }

            return overrideList;
        }
        #endregion

        #region Pharmacies
        /// <summary>
        /// Returns the patient's default pharmacies from the cached pharmacy list: the two
        /// preferred pharmacies and the mail-order pharmacy, each tagged with its slot. Ids missing
        /// from the cache are dropped, so fewer than three may come back. An empty array is
        /// returned when the patient has no defaults at all.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<GalraNo.Contract.Pharmacies.Pharmacy> GetPatientDefaultPharmacies(Guid personId)
        {
            Guid pharmacyId1 = Guid.Empty;
            Guid pharmacyId2 = Guid.Empty;
            Guid mailOrderId = Guid.Empty;
            IEnumerable<GalraNo.Contract.Pharmacies.Pharmacy> pharmacies = new List<GalraNo.Contract.Pharmacies.Pharmacy>();

            using (GalraNo.DataAccess.ClinicalChart.IPatientDataAccess patientDataAccess = this.CreateService<GalraNo.DataAccess.ClinicalChart.IPatientDataAccess>())
            {
                // Only the first patient entry in the returned dictionary is read for the three
                // pharmacy ids.
                Dictionary<string, Contract.ClinicalChart.Patient> patients = patientDataAccess.Get(personId, false, Guid.Empty);
                if (patients != null)
                {
                    Contract.ClinicalChart.Patient patient = patients.First().Value;
                    pharmacyId1 = patient.PharmacyCode1Id;
                    pharmacyId2 = patient.PharmacyCode2Id;
                    mailOrderId = patient.MailOrderCodeId;
                }
            }

            // At least one default id must be set. Otherwise the no-default trace is written and
            // the empty list is returned.
            if (pharmacyId1 != Guid.Empty || pharmacyId2 != Guid.Empty || mailOrderId != Guid.Empty)
            {
                using (GalraNo.Engine.Erx.IErxEngine erxEngine = this.CreateService<GalraNo.Engine.Erx.IErxEngine>())
                {
                    // Read once before the query. With an older database schema every pharmacy is
                    // reported as accepting fax ("Y"), whatever its own indicator says.
                    bool respectFaxInd = this.RespectFaxInd();
                    // PharmacyType is 1 for the first preferred pharmacy, 2 for the second and 3
                    // for mail order. Because the tests run in that order, a pharmacy set in two
                    // slots takes the lower number and appears once.
                    pharmacies = ListCache.Lists.Pharmacies
                        .Where(pl => pl.PharmacyId == pharmacyId1 || pl.PharmacyId == pharmacyId2 || pl.PharmacyId == mailOrderId)
                        .Select(pl => new GalraNo.Contract.Pharmacies.Pharmacy
                        {
                            PharmacyId = pl.PharmacyId,
                            Name = pl.Name,
                            AddressLine1 = pl.AddressLine1,
                            AddressLine2 = pl.AddressLine2,
                            City = pl.City,
                            State = pl.State,
                            Zip = pl.Zip,
                            PhoneNumber = pl.Phone,
                            AlternatePhoneNumber = pl.AlternatePhone,
                            AlternatePhoneNumberDescription = pl.AltPhoneDesc,
                            Fax = pl.Fax,
                            NcpdpId = pl.NcpdpId,
                            ChiefPharmName = pl.ChiefPharmName,
                            RxByFaxInd = respectFaxInd ? pl.RxByFaxInd : "Y",
                            ActiveErxInd = pl.ActiveErxInd,
                            SurescriptsEnrollDate = pl.SurescriptsEnrollDate,
                            SurescriptsUnenrollDate = pl.SurescriptsUnenrollDate,
                            PharmacyType = pl.PharmacyId == pharmacyId1 ? 1 : pl.PharmacyId == pharmacyId2 ? 2 : pl.PharmacyId == mailOrderId ? 3 : 0
                        });

                    // The query is deferred. Count runs it once to log when no default pharmacy is
                    // found in the cache, and ToArray below runs it again to build the result.
                    if (pharmacies.Count() == 0)
                    {
                        Core.Logging.Logger.Trace(string.Format("default pharmacies not valid for e-prescribing for person ({0})", personId));
                    }
                }
            }
            else
            {
                Core.Logging.Logger.Trace(string.Format("no default pharmacy for person ({0})", personId));
            }

            return pharmacies.ToArray();
        }

        /// <summary>
        /// Pharmacy search restricted to eRx, with the engine's second argument fixed to false.
        /// SearchPharmacies below runs the general search instead.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public PharmacySearchResult SearchERX(PharmacySearchCriteria filter)
        {
            using (GalraNo.Engine.Pharmacies.IPharmacyEngine pharmacyEngine = this.CreateService<GalraNo.Engine.Pharmacies.IPharmacyEngine>())
            {
                return pharmacyEngine.SearchERX(filter, false);
            }
        }

        [OperationBehavior(TransactionScopeRequired = false)]
        public PharmacySearchResult SearchPharmacies(PharmacySearchCriteria filter)
        {
            using (GalraNo.Engine.Pharmacies.IPharmacyEngine pharmacyEngine = this.CreateService<GalraNo.Engine.Pharmacies.IPharmacyEngine>())
            {
                return pharmacyEngine.Search(filter);
            }
        }
        #endregion

        #region Medication Search
        /// <summary>
        /// Returns null, with a warning, for names shorter than three characters. Otherwise the
        /// search engine handles the criteria.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<SearchResultMobile> Search(FilterCriteria criteria)
        {
            if (string.IsNullOrEmpty(criteria.MedicationName) || criteria.MedicationName.Length < 3)
            {
                Core.Logging.Logger.Warning("unable to search for medication, medication name empty or less than 3 characters");
                return null;
            }

            using (GalraNo.Engine.Mobile.StandardMedicationSearch.IStandardMedicationSearchEngine searchEngine = this.CreateService<GalraNo.Engine.Mobile.StandardMedicationSearch.IStandardMedicationSearchEngine>())
            {
                return searchEngine.Search(criteria);
            }
        }

        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<MedicationClassType> GetMedicationClassTypes()
        {
            using (GalraNo.Engine.Mobile.StandardMedicationSearch.IStandardMedicationSearchEngine searchEngine = this.CreateService<GalraNo.Engine.Mobile.StandardMedicationSearch.IStandardMedicationSearchEngine>())
            {
                return searchEngine.GetMedicationClassTypes();
            }
        }

        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<SearchResultMobile> GetAllFavorites()
        {
            using (GalraNo.Engine.Mobile.FavoriteMedicationSearch.IFavoriteMedicationSearchEngine favoriteEngine = this.CreateService<GalraNo.Engine.Mobile.FavoriteMedicationSearch.IFavoriteMedicationSearchEngine>())
            {
                // An empty name asks the favorites engine for all of the mobile context provider's
                // favorites. SearchFavorites below passes the typed name instead.
                return favoriteEngine.SearchAllFavorites(string.Empty, this.Session.GetContext<MobileContext>().ProviderId);
            }
        }

        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<SearchResultMobile> SearchFavorites(string medicationName)
        {
            using (GalraNo.Engine.Mobile.FavoriteMedicationSearch.IFavoriteMedicationSearchEngine favoriteEngine = this.CreateService<GalraNo.Engine.Mobile.FavoriteMedicationSearch.IFavoriteMedicationSearchEngine>())
            {
                return favoriteEngine.SearchAllFavorites(medicationName, this.Session.GetContext<MobileContext>().ProviderId);
            }
        }

        /// <summary>
        /// Returns pediatric dosing text for a weight, always converted to kilograms before
        /// GetDosingInformation uses it. A weight of 0 or less is not passed on as a weight at all.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public string RecalculatePediatricDosing(int gcnSeqNo, double pediatricWeight, bool isWeightInKg)
        {
            double weightInKg = pediatricWeight;
            if (!isWeightInKg)
            {
                // Pounds to kilograms using the exact pound definition. Example: 44 lb becomes
                // about 19.96 kg.
                weightInKg = pediatricWeight * 0.45359237;
            }

            return this.GetDosingInformation(gcnSeqNo, weightInKg);
        }
        #endregion

        #region CustomDosage Recalculations

        /// <summary>
        /// Returns the pick lists for building a custom sig: fixed lists of administration verbs
        /// and routes in the order shown, plus quantity and sig-quantity unit lists from the
        /// medication master.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public CustomDosageOrderSettings GetCustomDosageOrderSettings()
        {
            CustomDosageOrderSettings result = new CustomDosageOrderSettings();

            // These option lists are fixed here, so adding a verb or route needs a code change
            // rather than a data change.
            string[] adminOptions = new[] { "Apply", "Chew", "Infuse", "Inhale", "Inject", "Insert", "Instill", "Place", "Spray", "Take", "Wash" };
            result.AdminOptions = new List<string>(adminOptions);

            string[] routeOptions = new[] { "Buccal", "Combination", "Dental", "Epidural", "Topical", "Intra-arterial", "Intracavernosal", "Intradermal", "Injection", "Implant", "Intramuscular", "Inhalation", "Intraocular", "Intraperitoneal", "Irrigation", "Intravesical", "Intrathecal", "Intrauterine", "Intravenous", "Intra-articular", "Mucous Membrane", "Nasal", "Ophthalmic", "Oral", "Otic", "Perfusion", "Rectal", "Subcutaneous", "Sublingual", "Transdermal", "Translingual", "Urethral", "Vaginal", "In Vitro", "Misc.(Non-Drug; Combo Route)", "Intrapleural", "Intratracheal", "Hemodialysis", "Subdermal", "Periodontal", "Percutaneous" };
            result.RouteOptions = new List<string>(routeOptions);

            using (GalraNo.Engine.MedicationMaster.IMedicationMasterEngine medMaster = this.CreateService<GalraNo.Engine.MedicationMaster.IMedicationMasterEngine>())
            {
                result.QuantityOptions = medMaster.GetSigUnitList();
                result.SigQuantityOptions = medMaster.GetCustomSigUnitList();
            }

            return result;
        }

        /// <summary>
        /// Passes the custom dosage order to the medication master to produce sig text and related
        /// values.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public SigFromCustomDosageOrderResult GetSigFromCustomDosageOrder(CustomDosageOrder customDosageOrder)
        {
            SigFromCustomDosageOrderResult toReturn = null;
            using (GalraNo.Engine.MedicationMaster.IMedicationMasterEngine medMaster = this.CreateService<GalraNo.Engine.MedicationMaster.IMedicationMasterEngine>())
            {
                toReturn = medMaster.GetSigFromCustomDosageOrder(customDosageOrder);
            }

            return toReturn;
        }

        /// <summary>
        /// Recalculates quantity, duration and stop date after the sig changes. The sig source is
        /// tried in order: the custom sig, the POEOStrId order, then the stored custom dosage.
        /// Medications prescribed elsewhere are returned unchanged.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public PatientMedicationMobile RecalculateQuantityDurationStopDateFromNewSig(PatientMedicationMobile med)
        {
            if (med.IsPrescribedElse)
            {
                return med;
            }

            using (GalraNo.Engine.MedicationMaster.IMedicationMasterEngine medMaster = this.CreateService<GalraNo.Engine.MedicationMaster.IMedicationMasterEngine>())
            {
                Engine.MedicationMaster.DosingQuantityAndDuration dqd = null;
                // The order of these tests is the precedence. An in-progress custom sig overrides
                // a POEOStrId, and a stored CustomDosageId is used only when neither is present.
                if (med.CustomSig != null)
                {
                    dqd = medMaster.CalculateDosingQuantityAndDurationFromCustomDosageOrder(med.CustomSig);
                }
                else if (med.POEOStrId > 0)
                {
                    dqd = medMaster.CalculateDosingQuantityAndDurationFromDosageOrder(med.POEOStrId);
                }
                else if (med.CustomDosageId != Guid.Empty)
                {
                    CustomDosageOrder customDosageOrder = medMaster.GetCustomDosageOrderForId(med.CustomDosageId, Guid.Empty);
                    if (customDosageOrder != null)
                    {
                        dqd = medMaster.CalculateDosingQuantityAndDurationFromCustomDosageOrder(customDosageOrder);
                    }
                }

                // When calculated, the stop date is inclusive. Example: a duration of 7 ends 6
                // days after StartDate.
                if (dqd != null && dqd.IsCalculated)
                {
                    med.RXQuantity = dqd.Quantity.ToString();
                    med.Duration = dqd.Duration;
                    med.StopDate = med.StartDate.AddDays(dqd.Duration - 1);
                }
                else
                {
                    // Without a usable calculation the three fields are cleared. new DateTime()
                    // equals DateTime.MinValue, which the rest of this class treats as no stop
                    // date.
                    med.StopDate = new DateTime();
                    med.Duration = 0;
                    med.RXQuantity = string.Empty;
                }
            }

            return med;
        }

        /// <summary>
        /// Recalculates duration and quantity after the stop date changes. The duration is first
        /// set from the two dates, counted inclusively. Unless the medication was prescribed
        /// elsewhere, the quantity and duration are then recomputed from the active sig, with the
        /// new duration substituted in.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public PatientMedicationMobile RecalculateQuantityDurationFromNewStopDate(PatientMedicationMobile med)
        {
            // With either date unset, or the stop before the start, the medication is returned
            // untouched.
            if (med.StopDate == DateTime.MinValue || med.StartDate == DateTime.MinValue)
            {
                return med;
            }

            if (med.StopDate < med.StartDate)
            {
                return med;
            }

            DateTime stopDate = med.StopDate;
            DateTime startDate = med.StartDate;
            // Starts at 1 for a stop equal to the start. In that case med.Duration itself is not
            // changed here, only the local value used in the sig below.
            int calculatedDuration = 1;
            if (stopDate > startDate)
            {
                // TimeSpan.Days truncates. Example: a stop 9 days and 23 hours after the start
                // gives 9 + 1 = 10.
                calculatedDuration = (stopDate - startDate).Days + 1;
                med.Duration = calculatedDuration;
            }

            // Medications prescribed elsewhere keep the date-based duration and skip the quantity
            // recalculation.
            if (med.IsPrescribedElse)
            {
                return med;
            }

            CustomDosageOrder customDosageOrder = null;
            Engine.MedicationMaster.DosingQuantityAndDuration dqd = null;

            using (GalraNo.Engine.MedicationMaster.IMedicationMasterEngine medMaster = this.CreateService<GalraNo.Engine.MedicationMaster.IMedicationMasterEngine>())
            {
                // A new custom order is built from the in-progress custom sig with the date-based
                // duration swapped in, so the engine can work out the matching quantity.
                if (med.CustomSig != null)
                {
                    customDosageOrder = new CustomDosageOrder
                    {
                        Quantity = med.CustomSig.Quantity,
                        Duration = calculatedDuration.ToString(),
                        DurationUnit = med.CustomSig.DurationUnit,
                        IntervalType = med.CustomSig.IntervalType,
                        Interval = med.CustomSig.Interval,
                        IntervalUnit = med.CustomSig.IntervalUnit
                    };
                }
                else if (med.POEOStrId > 0)
                {
                    // For a standard dosage order, its custom-order form supplies the quantity and
                    // intervals. If it cannot be produced, the date-based duration set above is
                    // kept and no quantity is calculated.
                    CustomDosageOrder customSig = medMaster.GetCustomDosageOrderFromDosageOrder(med.POEOStrId);
                    if (customSig == null)
                    {
                        return med;
                    }

                    customDosageOrder = new CustomDosageOrder
                    {
                        Quantity = customSig.Quantity,
                        Duration = calculatedDuration.ToString(),
                        DurationUnit = customSig.DurationUnit,
                        IntervalType = customSig.IntervalType,
                        Interval = customSig.Interval,
                        IntervalUnit = customSig.IntervalUnit
                    };
                }
                else if (med.CustomDosageId != Guid.Empty)
                {
                    // A stored custom dosage is used as loaded, with its own duration rather than
                    // the date-based one.
                    customDosageOrder = medMaster.GetCustomDosageOrderForId(med.CustomDosageId, Guid.Empty);
                    if (customDosageOrder == null)
                    {
                        return med;
                    }
                }

                // Runs the calculation for whichever source was chosen above.
                dqd = medMaster.CalculateDosingQuantityAndDurationFromCustomDosageOrder(customDosageOrder);
            }

            // Only a successful calculation overwrites quantity and duration, and the stop date
            // the user entered is never changed here.
            if (dqd != null && dqd.IsCalculated)
            {
                med.RXQuantity = dqd.Quantity.ToString();
                med.Duration = dqd.Duration;
            }

            return med;
        }

        /// <summary>
        /// Recalculates the stop date and quantity after the duration changes. The stop date is
        /// always start plus duration minus one. Unless the medication was prescribed elsewhere,
        /// the quantity is then recomputed from the active sig with the new duration substituted
        /// in.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public PatientMedicationMobile RecalculateQuantityStopDateFromNewDuration(PatientMedicationMobile med)
        {
            // A non-positive duration or an unset start date leaves the medication unchanged.
            if (med.Duration <= 0)
            {
                return med;
            }

            if (med.StartDate == DateTime.MinValue)
            {
                return med;
            }

            // Inclusive end. Example: a duration of 14 from a given start ends 13 days later.
            med.StopDate = med.StartDate.AddDays(med.Duration - 1);

            if (med.IsPrescribedElse)
            {
                return med;
            }

            CustomDosageOrder customDosageOrder = null;
            Engine.MedicationMaster.DosingQuantityAndDuration dqd = null;

            using (GalraNo.Engine.MedicationMaster.IMedicationMasterEngine medMaster = this.CreateService<GalraNo.Engine.MedicationMaster.IMedicationMasterEngine>())
            {
                // The same three-way sig precedence as the stop-date recalculation, but the
                // substituted duration is med.Duration.
                if (med.CustomSig != null)
                {
                    customDosageOrder = new CustomDosageOrder
                    {
                        Quantity = med.CustomSig.Quantity,
                        Duration = med.Duration.ToString(),
                        DurationUnit = med.CustomSig.DurationUnit,
                        IntervalType = med.CustomSig.IntervalType,
                        Interval = med.CustomSig.Interval,
                        IntervalUnit = med.CustomSig.IntervalUnit
                    };
                }
                else if (med.POEOStrId > 0)
                {
                    CustomDosageOrder customSig = medMaster.GetCustomDosageOrderFromDosageOrder(med.POEOStrId);
                    if (customSig == null)
                    {
                        return med;
                    }

                    customDosageOrder = new CustomDosageOrder
                    {
                        Quantity = customSig.Quantity,
                        Duration = med.Duration.ToString(),
                        DurationUnit = customSig.DurationUnit,
                        IntervalType = customSig.IntervalType,
                        Interval = customSig.Interval,
                        IntervalUnit = customSig.IntervalUnit
                    };
                }
                else if (med.CustomDosageId != Guid.Empty)
                {
                    customDosageOrder = medMaster.GetCustomDosageOrderForId(med.CustomDosageId, Guid.Empty);
                    if (customDosageOrder == null)
                    {
                        return med;
                    }
                }

                dqd = medMaster.CalculateDosingQuantityAndDurationFromCustomDosageOrder(customDosageOrder);
            }

            // A successful calculation also recomputes the stop date from the engine's duration,
            // which can differ from the entered one.
            if (dqd != null && dqd.IsCalculated)
            {
                med.RXQuantity = dqd.Quantity.ToString();
                med.StopDate = med.StartDate.AddDays(dqd.Duration - 1);
            }

            return med;
        }

        /// <summary>
        /// Turns a sig chosen from the sig list into an editable custom dosage order. Custom sigs
        /// are loaded by id, standard sigs are converted from their SigKey. The result is stamped
        /// with the GCN_SeqNo and the mobile context's provider and location, and is null when
        /// nothing is found.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public CustomDosageOrder GetCustomDosageOrderFromSig(GalraNo.Contract.Mobile.MedicationMaster.MobileSig sig, int gcnSeqNo)
        {
            CustomDosageOrder customDosageOrder = null;
            using (GalraNo.Engine.MedicationMaster.IMedicationMasterEngine medMaster = this.CreateService<GalraNo.Engine.MedicationMaster.IMedicationMasterEngine>())
            {
                // A non-empty CustomSigId marks a provider's custom sig. Otherwise SigKey is
                // treated as a dosage order id.
                if (!sig.CustomSigId.Equals(Guid.Empty))
                {
                    customDosageOrder = medMaster.GetCustomDosageOrderForId(sig.CustomSigId, Guid.Empty);
                }
                else
                {
                    customDosageOrder = medMaster.GetCustomDosageOrderFromDosageOrder(sig.SigKey);
                }
            }

            // Stamping happens only on a found order, so a null result stays null.
            if (customDosageOrder != null)
            {
                customDosageOrder.GcnSeqNo = gcnSeqNo.ToString();
                customDosageOrder.ProviderId = this.Session.GetContext<MobileContext>().ProviderId;
                customDosageOrder.LocationId = this.Session.GetContext<MobileContext>().LocationId;
            }

            return customDosageOrder;
        }
        #endregion

        #region Faxing and eRx
        /// <summary>
        /// Checks whether a medication can be sent electronically, with no destination pharmacy.
        /// Whether a sig is required comes from the same operation check used in GetSettings.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public Contract.Erx.Result ValidateMedication(PatientMedication patientMedication)
        {
            using (GalraNo.Engine.Erx.IErxEngine erxEngine = this.CreateService<GalraNo.Engine.Erx.IErxEngine>())
            {
                bool sigRequired = this.Session.User.OperationAllowed(SEC_PREF_MEDICATION_SIG_REQUIRED);
                return erxEngine.ValidToSend(patientMedication, null, this.Session.GetContext<MobileContext>().ProviderId, sigRequired);
            }
        }

        /// <summary>
        /// Same eRx check as ValidateMedication but against a specific destination pharmacy.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public Contract.Erx.Result ValidateMedicationAndPharmacy(PatientMedication patientMedication, GalraNo.Contract.Pharmacies.Pharmacy destination)
        {
            using (GalraNo.Engine.Erx.IErxEngine erxEngine = this.CreateService<GalraNo.Engine.Erx.IErxEngine>())
            {
                bool sigRequired = this.Session.User.OperationAllowed(SEC_PREF_MEDICATION_SIG_REQUIRED);
                return erxEngine.ValidToSend(patientMedication, destination, this.Session.GetContext<MobileContext>().ProviderId, sigRequired);
            }
        }

        /// <summary>
        /// Fax validation against a destination pharmacy, for the mobile context's provider.
        /// ValidateMedicationForFax below passes no destination.
        /// </summary>
        public Contract.Erx.Result ValidateMedicationAndPharmacyForFax(PatientMedication patientMedication, GalraNo.Contract.Pharmacies.Pharmacy destination)
        {
            using (GalraNo.Engine.Fax.IFaxEngine faxEngine = this.CreateService<GalraNo.Engine.Fax.IFaxEngine>())
            {
                return faxEngine.ValidForFax(patientMedication, destination, this.Session.GetContext<MobileContext>().ProviderId);
            }
        }

        public Contract.Erx.Result ValidateMedicationForFax(PatientMedication patientMedication)
        {
            using (GalraNo.Engine.Fax.IFaxEngine faxEngine = this.CreateService<GalraNo.Engine.Fax.IFaxEngine>())
            {
                return faxEngine.ValidForFax(patientMedication, null, this.Session.GetContext<MobileContext>().ProviderId);
            }
        }

        /// <summary>
        /// Sends a prescription electronically to a pharmacy and returns the engine's result. It
        /// needs Send permission. Afterwards it leaves a Send confirmation in the session for the
        /// next summary read and reloads the chart's medication and prescription sections, whatever
        /// the send result was.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public Contract.Erx.Result SendToPharmacy(PatientMedication patientMedication, GalraNo.Contract.Pharmacies.Pharmacy destination)
        {
            // Without Send permission a failed result with the permission error text is returned,
            // rather than null or an exception.
            if (!this.Session.User.HasPermission(
                PermissionSets.PermissionType.Send,
                PermissionSets.PermissionTokenType.Any,
                (PermissionSets.PermPos)Security.TaskSecurity.PatientMedication))
            {
                Core.Logging.Logger.Trace(string.Format("user ({0}) does not have permission to send medication ({1})", this.Session.User.UserId, patientMedication.UniqueId));
                List<string> errors = new List<string> { string.Format(Resources.NO_PERMISSION, "eRx") };
                return new Contract.Erx.Result { Succeeded = false, Errors = errors };
            }

            string patientName = string.Empty;
            ClinicalChart chart = this.Session.GetContext<GalraNo.Contract.EHR.ClinicalContext>().Chart;
            if (chart != null && chart.Person != null)
            {
                patientName = string.Format("{0}, {1}", chart.Person.LastName, chart.Person.FirstName);
            }

            // The audit entry is written before the send is attempted, so it exists even when the
            // send fails.
            DataTrail[] dataTrail = Audit.Client.DataTrailHelper.ToDataTrail(patientMedication);
            Audit.Client.AuditLog.Context[this.Session.SessionId].ChartSummary.MedicationPrinted(this.Session.GetContext<MobileContext>().PersonId, patientMedication.UniqueId, patientName, patientMedication.MedicationName, dataTrail);

            using (GalraNo.Engine.Erx.IErxEngine erxEngine = this.CreateService<GalraNo.Engine.Erx.IErxEngine>())
            {
                bool sigRequired = this.Session.User.OperationAllowed(SEC_PREF_MEDICATION_SIG_REQUIRED);
                // Sig-required is re-read from the operation check on each call, matching the
                // validation methods above.
                Contract.Erx.Result result = erxEngine.SendToPharmacy(patientMedication, destination, this.Session.GetContext<MobileContext>().ProviderId, sigRequired);

                // Stored in the session, tagged PatientMedication, so GetSummary returns it once
                // and then clears it.
                this.Session.GetContext<MobileContext>().ConfirmationItemType = ConfirmationItemType.PatientMedication;
                ConfirmationMessage confirmationMessage = new ConfirmationMessage
                {
                    ConfirmationAction = ConfirmationAction.Send,
                    ItemDescription = patientMedication.MedicationName,
                    ItemId = patientMedication.UniqueId,
                    ItemSelectable = true
                };
                List<ConfirmationMessage> confirmationMessages = new List<ConfirmationMessage>();
                confirmationMessages.Add(confirmationMessage);
                this.Session.GetContext<MobileContext>().ConfirmationMessages = confirmationMessages;

                GalraNo.DataAccess.ClinicalChart.ClinicalChartDataAccess chartDataAccess = new GalraNo.DataAccess.ClinicalChart.ClinicalChartDataAccess();
                // The Prescriptions section is reloaded along with Medications because sending can
                // change both.
                this.Session.GetContext<GalraNo.Contract.EHR.ClinicalContext>().Chart = chartDataAccess.GetClinicalChart(this.Session.GetContext<GalraNo.Contract.EHR.ClinicalContext>().Chart, DataAccess.ClinicalChart.ChartSection.Medications | DataAccess.ClinicalChart.ChartSection.Prescriptions);

                return result;
            }
        }

        /// <summary>
        /// Fax counterpart of SendToPharmacy with the same permission, audit, confirmation and
        /// chart-refresh steps, using the fax engine and a Fax confirmation.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public Contract.Erx.Result FaxToPharmacy(PatientMedication patientMedication, GalraNo.Contract.Pharmacies.Pharmacy destination, FaxDetails faxDetails)
        {
            if (!this.Session.User.HasPermission(
                PermissionSets.PermissionType.Send,
                PermissionSets.PermissionTokenType.Any,
                (PermissionSets.PermPos)Security.TaskSecurity.PatientMedication))
            {
                Core.Logging.Logger.Trace(string.Format("user ({0}) does not have permission to send medication ({1})", this.Session.User.UserId, patientMedication.UniqueId));
                List<string> errors = new List<string> { string.Format(Resources.NO_PERMISSION, "eRx") };
                return new Contract.Erx.Result { Succeeded = false, Errors = errors };
            }

            string patientName = string.Empty;
            ClinicalChart chart = this.Session.GetContext<GalraNo.Contract.EHR.ClinicalContext>().Chart;
            if (chart != null && chart.Person != null)
            {
                patientName = string.Format("{0}, {1}", chart.Person.LastName, chart.Person.FirstName);
            }

            DataTrail[] dataTrail = Audit.Client.DataTrailHelper.ToDataTrail(patientMedication);
            Audit.Client.AuditLog.Context[this.Session.SessionId].ChartSummary.MedicationPrinted(this.Session.GetContext<MobileContext>().PersonId, patientMedication.UniqueId, patientName, patientMedication.MedicationName, dataTrail);

            using (GalraNo.Engine.Fax.IFaxEngine faxEngine = this.CreateService<GalraNo.Engine.Fax.IFaxEngine>())
            {
                Contract.Erx.Result result = faxEngine.FaxToPharmacy(patientMedication, destination, faxDetails, this.Session.GetContext<MobileContext>().ProviderId);

                this.Session.GetContext<MobileContext>().ConfirmationItemType = ConfirmationItemType.PatientMedication;
                ConfirmationMessage confirmationMessage = new ConfirmationMessage
                {
                    ConfirmationAction = ConfirmationAction.Fax,
                    ItemDescription = patientMedication.MedicationName,
                    ItemId = patientMedication.UniqueId,
                    ItemSelectable = true
                };
                List<ConfirmationMessage> confirmationMessages = new List<ConfirmationMessage>();
                confirmationMessages.Add(confirmationMessage);
                this.Session.GetContext<MobileContext>().ConfirmationMessages = confirmationMessages;

                GalraNo.DataAccess.ClinicalChart.ClinicalChartDataAccess chartDataAccess = new GalraNo.DataAccess.ClinicalChart.ClinicalChartDataAccess();
                this.Session.GetContext<GalraNo.Contract.EHR.ClinicalContext>().Chart = chartDataAccess.GetClinicalChart(this.Session.GetContext<GalraNo.Contract.EHR.ClinicalContext>().Chart, DataAccess.ClinicalChart.ChartSection.Medications | DataAccess.ClinicalChart.ChartSection.Prescriptions);

                return result;
            }
        }

        /// <summary>
        /// Same as FaxToPharmacy, but faxes to the number given in the fax details instead of a
        /// pharmacy.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public Contract.Erx.Result FaxToNumber(PatientMedication patientMedication, FaxDetails faxDetails)
        {
            if (!this.Session.User.HasPermission(
                PermissionSets.PermissionType.Send,
                PermissionSets.PermissionTokenType.Any,
                (PermissionSets.PermPos)Security.TaskSecurity.PatientMedication))
            {
                Core.Logging.Logger.Trace(string.Format("user ({0}) does not have permission to send medication ({1})", this.Session.User.UserId, patientMedication.UniqueId));
                List<string> errors = new List<string> { string.Format(Resources.NO_PERMISSION, "eRx") };
                return new Contract.Erx.Result { Succeeded = false, Errors = errors };
            }

            string patientName = string.Empty;
            ClinicalChart chart = this.Session.GetContext<GalraNo.Contract.EHR.ClinicalContext>().Chart;
            if (chart != null && chart.Person != null)
            {
                patientName = string.Format("{0}, {1}", chart.Person.LastName, chart.Person.FirstName);
            }

            DataTrail[] dataTrail = Audit.Client.DataTrailHelper.ToDataTrail(patientMedication);
            Audit.Client.AuditLog.Context[this.Session.SessionId].ChartSummary.MedicationPrinted(this.Session.GetContext<MobileContext>().PersonId, patientMedication.UniqueId, patientName, patientMedication.MedicationName, dataTrail);

            using (GalraNo.Engine.Fax.IFaxEngine faxEngine = this.CreateService<GalraNo.Engine.Fax.IFaxEngine>())
            {
                Contract.Erx.Result result = faxEngine.FaxToNumber(patientMedication, faxDetails, this.Session.GetContext<MobileContext>().ProviderId);

                this.Session.GetContext<MobileContext>().ConfirmationItemType = ConfirmationItemType.PatientMedication;
                ConfirmationMessage confirmationMessage = new ConfirmationMessage
                {
                    ConfirmationAction = ConfirmationAction.Fax,
                    ItemDescription = patientMedication.MedicationName,
                    ItemId = patientMedication.UniqueId,
                    ItemSelectable = true
                };
                List<ConfirmationMessage> confirmationMessages = new List<ConfirmationMessage>();
                confirmationMessages.Add(confirmationMessage);
                this.Session.GetContext<MobileContext>().ConfirmationMessages = confirmationMessages;

                GalraNo.DataAccess.ClinicalChart.ClinicalChartDataAccess chartDataAccess = new GalraNo.DataAccess.ClinicalChart.ClinicalChartDataAccess();
                this.Session.GetContext<GalraNo.Contract.EHR.ClinicalContext>().Chart = chartDataAccess.GetClinicalChart(this.Session.GetContext<GalraNo.Contract.EHR.ClinicalContext>().Chart, DataAccess.ClinicalChart.ChartSection.Medications | DataAccess.ClinicalChart.ChartSection.Prescriptions);

                return result;
            }
        }

        /// <summary>
        /// Returns the prescriber details the fax engine holds for this medication and the mobile
        /// context's provider.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public ProviderDetails GetProviderDetails(PatientMedication baseMed)
        {
            using (GalraNo.Engine.Fax.IFaxEngine faxEngine = this.CreateService<GalraNo.Engine.Fax.IFaxEngine>())
            {
                return faxEngine.GetProviderDetails(baseMed, this.Session.GetContext<MobileContext>().ProviderId);
            }
        }

        /// <summary>
        /// Both fax cover-page settings come from universal preferences and default to false when
        /// unset.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public FaxPreferences GetFaxUniversalPreferences()
        {
            return new FaxPreferences()
            {
                EnableFaxCoverPage = PreferenceHelper.GetUniversalPreference<bool>(false, UniversalPreferenceKey.EnableFaxCoverPage),
                SendFaxCoverPageByDefault = PreferenceHelper.GetUniversalPreference<bool>(false, UniversalPreferenceKey.SendFaxCoverPageByDefault)
            };
        }
        #endregion
        /// <summary>
        /// Asks the pharmacy engine whether the patient may use mail order.
        /// </summary>
        public bool getPatientMailOrderPermssion(Guid patientId)
        {
            using (GalraNo.Engine.Pharmacies.IPharmacyEngine pharmacyEngine = this.CreateService<GalraNo.Engine.Pharmacies.IPharmacyEngine>())
            {
                return pharmacyEngine.MailOrderPermssion(patientId);
            }
        }

        public IList<string> getStates()
        {
            // Grouping by state and taking each group's state gives each distinct state once, in
            // alphabetical order.
            return ListCache.Lists.ZipCodes.GroupBy(z => z.State).Select(z => z.First()).OrderBy(z => z.State).Select(z => z.State).ToList();
        }

        /// <summary>
        /// Returns the cached chart's encounters that are not locked, which are the ones a
        /// medication can still be attached to.
        /// </summary>
        public IList<PatientEncounter> ActiveEncounters()
        {
            return this.Session.GetContext<GalraNo.Contract.EHR.ClinicalContext>().Chart.Encounters.Where(z => z.LockedIndicator == false).ToList();
        }

        /// <summary>
        /// Looks up the Rx unit code for an NDC id through medication-master data access.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public string GetRxUnitCodeByNdcId(string ndcId)
        {
            string x = string.Empty;
            using (GalraNo.DataAccess.MedicationMaster.IMedicationMasterDataAccess med = this.CreateService<GalraNo.DataAccess.MedicationMaster.IMedicationMasterDataAccess>())
            {
                x = med.GetRxUnitCodeByNdcId(ndcId);
            }

            return x;
        }

        /// <summary>
        /// The remaining lookups open a medication-master data access object for one call each and
        /// return its result as is.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IList<Contract.MedicationMaster.MedicationStrength> GetMedicationStregths(int medId)
        {
            IList<Contract.MedicationMaster.MedicationStrength> strengthList;
            using (GalraNo.DataAccess.MedicationMaster.IMedicationMasterDataAccess med = this.CreateService<GalraNo.DataAccess.MedicationMaster.IMedicationMasterDataAccess>())
            {
                strengthList = med.GetMedicationStregths(medId);
            }

            return strengthList;
        }

        [OperationBehavior(TransactionScopeRequired = false)]
        public IList<MedicationMaster> GetGenericMeds(int medId)
        {
            IList<MedicationMaster> genericMeds;
            using (GalraNo.DataAccess.MedicationMaster.IMedicationMasterDataAccess med = this.CreateService<GalraNo.DataAccess.MedicationMaster.IMedicationMasterDataAccess>())
            {
                genericMeds = med.GetGenericMeds(medId);
            }

            return genericMeds;
        }

        [OperationBehavior(TransactionScopeRequired = false)]
        public IList<Contract.MedicationMaster.MedicationMasterSearchResult> GetMedicationMaster(int medId)
        {
            IList<Contract.MedicationMaster.MedicationMasterSearchResult> medMasterList;
            using (GalraNo.DataAccess.MedicationMaster.IMedicationMasterDataAccess med = this.CreateService<GalraNo.DataAccess.MedicationMaster.IMedicationMasterDataAccess>())
            {
                medMasterList = med.GetMedicationMaster(medId);
            }

            return medMasterList;
        }

        /// <summary>
        /// Returns the medication name for a medication id and GCN_SeqNo pair.
        /// </summary>
        public string GetMedicationName(int medId, int gcnSeqNo)
        {
            string medName;
            using (GalraNo.DataAccess.MedicationMaster.IMedicationMasterDataAccess med = this.CreateService<GalraNo.DataAccess.MedicationMaster.IMedicationMasterDataAccess>())
            {
                medName = med.GetMedicationName(medId, gcnSeqNo);
            }

            return medName;
        }
        #endregion

        #region Intranet Only

        #region Private Method

        /// <summary>
        /// True when the database version is at or above the threshold version.
        /// GetPatientDefaultPharmacies uses this to decide whether to pass through each pharmacy's
        /// own fax indicator.
        /// </summary>
        private bool RespectFaxInd()
        {
            using (GalraNo.DataAccess.ApplicationInfo.IApplicationInfoDataAccess applicationInfo = this.CreateService<GalraNo.DataAccess.ApplicationInfo.IApplicationInfoDataAccess>())
            {
                // System.Version's constructor throws on a string that is not a valid version, so
                // a malformed database version fails this call.
                Version dbVersion = new Version(applicationInfo.GetDbVersion());
                return dbVersion.CompareTo(new Version("5.7.0.0")) >= 0;
            }
        }

        /// <summary>
        /// The quantity field may hold 10 characters on databases at or above the threshold version
        /// and 5 below it. GetSettings sends this to the client.
        /// </summary>
        private int GetRxQuantityMaxLength()
        {
            int maxLength = 5;
            using (GalraNo.DataAccess.ApplicationInfo.IApplicationInfoDataAccess applicationInfo = this.CreateService<GalraNo.DataAccess.ApplicationInfo.IApplicationInfoDataAccess>())
            {
                Version dbVersion = new Version(applicationInfo.GetDbVersion());
                if (dbVersion.CompareTo(new Version("5.7.0.0")) >= 0)
                {
                    maxLength = 10;
                }
            }

            return maxLength;
        }

        /// <summary>
        /// Builds dosing criteria from the patient's age and, when positive, the weight in
        /// kilograms. It uses the same geriatric and pediatric ages as PerformDosingValidation and
        /// returns the engine's dosing text for the GCN_SeqNo.
        /// </summary>
        private string GetDosingInformation(int gcnSeqNo, double pediatricWeight)
        {
            DosingCriteria dosingCriteria = new DosingCriteria();
            dosingCriteria.GeriatricAgeInYears = PreferenceHelper.GetUniversalPreference<int>(65, UniversalPreferenceKey.PatientDosingGeriatricAge);
            dosingCriteria.PediatricAgeInYears = 18;
            using (GalraNo.Engine.PatientDemographics.IPatientDemographicsEngine pde = this.CreateService<GalraNo.Engine.PatientDemographics.IPatientDemographicsEngine>())
            {
                GalraNo.Contract.ClinicalChart.PatientDemographics patient = pde.Get(this.Session.GetContext<MobileContext>().PersonId);
                dosingCriteria.PatientAgeInDays = patient.AgeInDays;
                dosingCriteria.PatientAgeInYears = patient.AgeInYears;
                // A weight of 0 or less leaves PatientWeightInKg unset, so the engine gets no
                // weight rather than a zero weight.
                if (pediatricWeight > 0)
                {
                    dosingCriteria.PatientWeightInKg = pediatricWeight;
                }
            }

            dosingCriteria.GcnSeqNo = gcnSeqNo;

            string dosingMessage = string.Empty;
            using (GalraNo.Engine.MedicationMaster.IMedicationMasterEngine medmasterEngine = this.CreateService<GalraNo.Engine.MedicationMaster.IMedicationMasterEngine>())
            {
                dosingMessage = medmasterEngine.GetDosingInformation(dosingCriteria);
            }

            return dosingMessage;
        }

        /// <summary>
        /// Builds the mobile sig list for a medication. A practice preference chooses between the
        /// simple list, by medication id and provider, and the full list, by GCN_SeqNo, provider
        /// and session provider.
        /// </summary>
        private IEnumerable<Contract.Mobile.MedicationMaster.MobileSig> GetSigList(int medId, int gcnSeqNo, Guid providerId)
        {
            List<Contract.Mobile.MedicationMaster.MobileSig> sigList = new List<MobileSig>();
            // The preference is taken from the cached practice preference group that matches the
            // session user's practice.
            bool simpleSigListPref = PreferenceCache.Groups.Practice
                .SingleOrDefault(p => p.PracticeId.Equals(this.Session.User.PracticeId))
                .Preference<bool>(PracticePreferenceKey.SimpleSigListPref);
            using (GalraNo.Engine.MedicationMaster.IMedicationMasterEngine medmasterEngine = this.CreateService<GalraNo.Engine.MedicationMaster.IMedicationMasterEngine>())
            {
                // The two engine calls take different keys: the simple list uses medId, the full
                // list uses gcnSeqNo. Changing the preference changes which argument matters.
                IEnumerable<Contract.MedicationMaster.Sig> sigs = simpleSigListPref ? medmasterEngine.GetSimpleSigList(medId, providerId) : medmasterEngine.GetFullSigList(gcnSeqNo, providerId, this.Session.GetContext<MobileContext>().ProviderId);
                int i = 0;
                foreach (Contract.MedicationMaster.Sig sig in sigs)
                {
                    Contract.Mobile.MedicationMaster.MobileSig mobileSig = sig.MapDown<Contract.MedicationMaster.Sig, Contract.Mobile.MedicationMaster.MobileSig>();
                    // Ids are assigned 0, 1, 2 and so on in the engine's order, so they are
                    // positions in this list, not stable sig identifiers.
                    mobileSig.Id = i++;
                    sigList.Add(mobileSig);
                }
            }

            return sigList;
        }

        /// <summary>
        /// Returns the medication's most recent note type for the current person, or a None type
        /// with empty text when no person is selected.
        /// </summary>
        private Contract.ClinicalChart.RxNoteType GetLastNote(Guid uniqueId)
        {
            Contract.ClinicalChart.RxNoteType lastNoteType = new Contract.ClinicalChart.RxNoteType(Contract.ClinicalChart.RxNoteTypeId.None, string.Empty);
            if (this.Session.GetContext<MobileContext>().PersonId != Guid.Empty)
            {
                using (Engine.PatientMedication.IPatientMedicationEngine pme = this.CreateService<Engine.PatientMedication.IPatientMedicationEngine>())
                {
                    lastNoteType = pme.GetLastNote(uniqueId, this.Session.GetContext<MobileContext>().PersonId);
                }
            }

            return lastNoteType;
        }

        /// <summary>
        /// Maps the mobile medication up and returns the engine's prescription validation errors as
        /// given, possibly lazy or null. The public callers call ToArray on the result.
        /// </summary>
        private IEnumerable<ValidationErrorMessage> PerformValidation(PatientMedicationMobile patientMedication, ValidationPreferences prefs)
        {
            IEnumerable<ValidationErrorMessage> errors = null;
            using (GalraNo.Engine.PatientMedication.IPatientMedicationEngine pme = this.CreateService<GalraNo.Engine.PatientMedication.IPatientMedicationEngine>())
            {
                errors = pme.ValidatePrescription(patientMedication.MapUp<PatientMedicationMobile, PatientMedication>(), prefs);
            }

            return errors;
        }

        /// <summary>
        /// Same as PerformValidation, but with the engine's renew-specific checks.
        /// </summary>
        private IEnumerable<ValidationErrorMessage> PerformValidationForRenew(PatientMedicationMobile patientMedication, ValidationPreferences prefs)
        {
            IEnumerable<ValidationErrorMessage> errors = null;
            using (GalraNo.Engine.PatientMedication.IPatientMedicationEngine pme = this.CreateService<GalraNo.Engine.PatientMedication.IPatientMedicationEngine>())
            {
                errors = pme.ValidatePrescriptionForRenew(patientMedication.MapUp<PatientMedicationMobile, PatientMedication>(), prefs);
            }

            return errors;
        }

        /// <summary>
        /// Gathers the switches that control validation: whether non-numeric quantity is allowed,
        /// whether the controlled-substance refill check applies and whether the user overrides it,
        /// and which fields are required. It adds the medication's DEA id so the engine can apply
        /// controlled-substance rules.
        /// </summary>
        private ValidationPreferences GetValidationPreferences(PatientMedicationMobile patientMedication)
        {
            ValidationPreferences preferences = new ValidationPreferences
            {
                AllowNonNumericQuantity = PreferenceHelper.GetUniversalPreference<bool>(false, UniversalPreferenceKey.AllowNonNumericQuantity),
                CheckDeaRefillLimit = PreferenceHelper.GetUniversalPreference<bool>(false, UniversalPreferenceKey.DisableRefillsforControlledSubstance),
                DeaRefillLimitUserOverride = PreferenceHelper.GetUserPreference<bool>(
                                                 false,
                                                 PatientMedicationManager.USER_PREF_MED_DUR_DEA_CHECK,
                                                 this.Session.User.EnterpriseId,
                                                 this.Session.User.PracticeId,
                                                 this.Session.User.UserId),
                DiagnosisRequired = this.Session.User.OperationAllowed(SEC_PREF_MEDICATION_PROBLEM_REQUIRED),
                SigRequired = this.Session.User.OperationAllowed(SEC_PREF_MEDICATION_SIG_REQUIRED),
                StopDateRequired = this.Session.User.OperationAllowed(SEC_PREF_MEDICATION_STOP_DATE_REQUUIRED),
            };

            using (GalraNo.Engine.MedicationMaster.IMedicationMasterEngine medMaster = this.CreateService<GalraNo.Engine.MedicationMaster.IMedicationMasterEngine>())
            {
                // The DEA id is looked up fresh from the medication's ids, whatever DeaId the
                // client sent.
                preferences.DeaId = medMaster.GetDeaId(patientMedication.MedIdFromPatientMedication, patientMedication.GCN_SeqNo);
            }

            return preferences;
        }

        /// <summary>
        /// Points the medication at today's unlocked encounter for the mobile context's person,
        /// provider and location, within the caller's transaction. It adds that encounter to the
        /// cached chart when it is not already there, and throws when none can be obtained.
        /// </summary>
        private void CreateNewEncounter(ref PatientMedicationMobile patientMedication, Guid transactionId)
        {
            using (GalraNo.Engine.PatientHistory.IPatientHistoryEngine phe = this.CreateService<GalraNo.Engine.PatientHistory.IPatientHistoryEngine>())
            {
                // The true flag and transaction id are passed to the history engine, so an
                // encounter it creates belongs to the caller's transaction.
                PatientEncounter encounter = phe.GetUnlockedEncounterForToday(this.Session.GetContext<MobileContext>().PersonId, this.Session.GetContext<MobileContext>().ProviderId, this.Session.GetContext<MobileContext>().LocationId, true, transactionId);
                if (encounter != null)
                {
                    patientMedication.EncounterId = encounter.EncounterId;
                    // Contains uses the encounter type's equality. The array is rebuilt with
                    // Concat because the chart holds Encounters as a fixed sequence. Renew's later
                    // encounter lookup relies on this append.
                    if (!this.Session.GetContext<GalraNo.Contract.EHR.ClinicalContext>().Chart.Encounters.Contains(encounter))
                    {
                        this.Session.GetContext<GalraNo.Contract.EHR.ClinicalContext>().Chart.Encounters = this.Session.GetContext<GalraNo.Contract.EHR.ClinicalContext>().Chart.Encounters.Concat(new[] { encounter }).ToArray();
                    }
                }
                else
                {
                    // Without an encounter the exception leaves Renew's transaction uncommitted.
                    throw new Exception("unable to obtain a valid encounter for today");
                }
            }
        }

        /// <summary>
        /// Reloads the just-saved medication within the transaction, with its note and custom sig,
        /// and passes both the in-memory copy and the reloaded one to PatientSafetyCheck.Check.
        /// Add, Update and Renew call it before committing, so it must read with the transaction id
        /// to see uncommitted rows.
        /// </summary>
        private void PerformPatientSafetyComparison(PatientMedication cachedMedication, Guid smartTransactionId)
        {
            PatientMedication patientMedication = null;
            
            using (GalraNo.DataAccess.ClinicalChart.IPatientMedicationDataAccess patMed = this.CreateService<GalraNo.DataAccess.ClinicalChart.IPatientMedicationDataAccess>())
            {
                // The read uses the caller's transaction id, so it sees the row the same
                // transaction just wrote.
                patientMedication = patMed.GetByUniqueId(cachedMedication.UniqueId, smartTransactionId);

                // When the stored row has no patient medication name, the in-memory name is copied
                // over, so that field alone is not compared as a difference.
                if (String.IsNullOrEmpty(patientMedication.PatientMedicationName))
                {
                    patientMedication.PatientMedicationName = cachedMedication.PatientMedicationName;
                }

                // The note is reloaded only when the in-memory copy carries one, using the NoteId
                // assigned before saving.
                if (cachedMedication.Note != null)
                {
                    RxNote note = patMed.GetNoteByUniqueId(cachedMedication.Note.NoteId, smartTransactionId);
                    patientMedication.Note = note;
                }
            }

            using (GalraNo.Engine.MedicationMaster.IMedicationMasterEngine med = this.CreateService<GalraNo.Engine.MedicationMaster.IMedicationMasterEngine>())
            {
                // The custom sig is reloaded by the id assigned before saving. If it is not found,
                // the stored row's own CustomSig is kept.
                if (cachedMedication.CustomSig != null)
                {
                    CustomDosageOrder customSig = med.GetCustomDosageOrderForId(cachedMedication.CustomSig.UniqueId, smartTransactionId);
                    if (customSig != null)
                    {
                        patientMedication.CustomSig = customSig;
                    }
                }
            }

            // For renew-add requests, the in-memory medication replaces the reloaded one, so the
            // check compares that medication with itself.
            if (cachedMedication.isRenewAddRequest == true)
            {
                patientMedication = cachedMedication;
            }

            PatientSafetyCheck.Check(cachedMedication, patientMedication);
        }

        /// <summary>
        /// Throws a PatientSafetyException when a medication with the given id can still be read
        /// within the transaction, which makes a deletion that left the row in place fail.
        /// </summary>
        private void PerformPatientSafetyDeleteCheck(Guid patientMedicationId, Guid smartTransactionid)
        {
            using (GalraNo.DataAccess.ClinicalChart.IPatientMedicationDataAccess patMed = this.CreateService<GalraNo.DataAccess.ClinicalChart.IPatientMedicationDataAccess>())
            {
                PatientMedication patientMedicationFromDB = patMed.GetByUniqueId(patientMedicationId, smartTransactionid);

                if (patientMedicationFromDB != null)
                {
                    throw new PatientSafetyException("Delete operation failed for patient allergy id '" + patientMedicationId.ToString()
                                                                                                                 + "'");
                }
            }
        }

        /// <summary>
        /// Returns the stored confirmation messages once, only when they are tagged
        /// PatientMedication and not empty, and returns null otherwise. It always resets the
        /// session's confirmation type and list afterwards, so a message is never shown twice.
        /// </summary>
        private IEnumerable<ConfirmationMessage> GetConfirmationMessages()
        {
            IEnumerable<ConfirmationMessage> confirmationMessages = null;

            // The type tag keeps confirmations stored by another feature from being returned here.
            // Those are still cleared below.
            if (this.Session.GetContext<MobileContext>().ConfirmationItemType == ConfirmationItemType.PatientMedication
                && this.Session.GetContext<MobileContext>().ConfirmationMessages != null
                && this.Session.GetContext<MobileContext>().ConfirmationMessages.Any())
            {
                confirmationMessages = this.Session.GetContext<MobileContext>().ConfirmationMessages;
            }

            // Clearing happens on every call, so reading the summary discards a confirmation of
            // another type too.
            this.Session.GetContext<MobileContext>().ConfirmationItemType = ConfirmationItemType.None;
            this.Session.GetContext<MobileContext>().ConfirmationMessages = new List<ConfirmationMessage>();

            return confirmationMessages;
        }

        #endregion

        #endregion
    }
}

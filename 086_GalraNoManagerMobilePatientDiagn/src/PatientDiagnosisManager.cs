/*
 * Serves a mobile client's patient diagnosis screens: it reads settings, lookup groups, a summary
 * and a single diagnosis detail, and it saves adds, updates and deletes. Reads mostly work from
 * the clinical chart held in the session's ClinicalContext, while the person, provider and
 * location come from the MobileContext. Each write checks a permission, then runs its data-access
 * call and a patient safety read-back inside one smart transaction and commits. After that it
 * stores a confirmation message in the MobileContext, reloads the session chart and writes an
 * audit entry. GetSummary and GetDetail take those confirmation messages through
 * GetConfirmationMessages, which clears them, so a write's message is shown by the next read only.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Timers;
using GalraNo.Contract.Audit.Common;
using GalraNo.Contract.ClinicalChart;
using GalraNo.Contract.DiagnosisMaster;
using GalraNo.Contract.DrugUtilizationReview;
using GalraNo.Contract.EHR;
using GalraNo.Contract.Mobile;
using GalraNo.Contract.Mobile.ClinicalChart;
using GalraNo.Core;
using GalraNo.Core.Logging;
using GalraNo.Data;
using GalraNo.Engine.DrugUtilizationReview;
using GalraNo.Engine.PatientHistory;
using GalraNo.DataAccess.ClinicalChart;
using GalraNo.DataAccess.DiagnosisMaster;
using GalraNo.iFX.Cache;
using GalraNo.iFX.Contract;
using GalraNo.iFX.Core;
using GalraNo.iFX.Data;
using GalraNo.iFX.Formatter;
using RenvoVo.Server;
using GalraNo.iFX.PermissionSets;
#region Audit Target includes
using GalraNo.Audit.Client;
using GalraNo.SigEvents;
#endregion

namespace GalraNo.Manager.Mobile.PatientDiagnosis
{
    using System.ServiceModel;
    using PatientDiagnosis = GalraNo.Contract.ClinicalChart.PatientDiagnosis;

    /// <summary>
    /// The manager holds no fields of its own. All the state it reads or writes lives in the
    /// Session contexts, so calls made in the same session share the cached chart and the pending
    /// confirmation messages.
    /// </summary>
    [IntranetServiceBehavior]
    public class PatientDiagnosisManager : ServiceBase, IPatientDiagnosisManager, IService
    {
        #region Disposable Implementation

        ///<summary> Disposes this instance by calling base.Dispose.</summary>
		[OperationBehavior(TransactionScopeRequired = false)]
        public override void Dispose()
        {
            // The Disposed guard keeps a repeated Dispose call from reaching base.Dispose a second
            // time.
            if (!Disposed)
            {
                base.Dispose();
            }
        }

        #endregion Disposable Implementation

        [OperationBehavior(TransactionScopeRequired = false)]
        public PatientDiagnosisSettings GetSettings()
        {
            // Reads the risk adjustment preference for the user's practice. Because of the Trim
            // here and the ToUpper compare below, a stored value such as " y " still counts as
            // yes.
            string patientDiagnosisRiskAdjustPref = PreferenceCache.Groups.Practice.SingleOrDefault(p => p.PracticeId == Session.User.PracticeId).Preference<string>(PracticePreferenceKey.E_PatientDiagnosisRiskAdjustmentFactor);
            patientDiagnosisRiskAdjustPref = patientDiagnosisRiskAdjustPref.Trim();

            // Statuses and severities leave out entries flagged as deleted and are sorted by
            // description. The four permission flags use the same HasPermission checks the
            // operations below make, so the client learns in advance which actions will be
            // skipped. Location and provider names are null when the MobileContext has none set.
            var values = new PatientDiagnosisSettings
                {
                    RiskAdjustIndicator = patientDiagnosisRiskAdjustPref.ToUpper() == "Y",

                    Status =
                        ListCache.Lists.DiagnosisStatuses.Where(ds => !ds.DeleteIndicator).OrderBy(ds => ds.Description).Select(
                                           ds => new GalraNo.Contract.ClinicalChart.DiagnosisStatus()
                                                     {
                                                         UniqueId = ds.StatusId,
                                                         Description = ds.Description,
                                                         Note = ds.Note
                                                     }).ToList(),

                    Severities =
                        ListCache.Lists.DiagnosisSeverities.Where(ds => !ds.DeleteIndicator).OrderBy(ds => ds.Description).Select(
                                           ds => new GalraNo.Contract.ClinicalChart.DiagnosisSeverity()
                                                     {
                                                         UniqueId = ds.SeverityId,
                                                         Description = ds.Description,
                                                         Note = ds.Note
                                                     }).ToList(),

                    CurrentLocationName = (Session.GetContext<MobileContext>().Location == null) ? null : Session.GetContext<MobileContext>().Location.LocationName,
                    CurrentProviderName = (Session.GetContext<MobileContext>().Provider == null) ? null : Session.GetContext<MobileContext>().Provider.Description,

                    AddAllowed = Session.User.HasPermission(PermissionType.A, PermissionTokenType.E, PermPos.IBP),
                    DeleteAllowed = Session.User.HasPermission(PermissionType.D, PermissionTokenType.E, PermPos.IBP),
                    ViewAllowed = Session.User.HasPermission(PermissionType.V, PermissionTokenType.E, PermPos.IBP),
                    UpdateAllowed = Session.User.HasPermission(PermissionType.U, PermissionTokenType.E, PermPos.IBP),
                };

            return values;
        }

        [OperationBehavior(TransactionScopeRequired = false)]
        public DiagnosisGroups GetGroups()
        {
            // Favorites, categories for the current provider, and the current person's chronic and
            // patient diagnoses all come from one data-access service, which is disposed when the
            // using block ends.
            var values = new DiagnosisGroups();
            using (var dataAccess = CreateService<IDiagnosisMasterDataAccess>())
            {
				values.Favorites = dataAccess.GetDiagnosisFavorites();
				values.Categories = dataAccess.GetDiagnosisCategories(Session.GetContext<MobileContext>().ProviderId);
				values.ChronicDiagnoses = dataAccess.GetChronicDiagnoses(Session.GetContext<MobileContext>().PersonId.ToString());
                
				var favoriteDiagnoses = new List<GalraNo.Contract.DiagnosisMaster.DiagnosisMaster>();
				values.PatientDiagnoses = dataAccess.GetPatientDiagnoses(Session.GetContext<MobileContext>().PersonId.ToString());

                // Diagnoses are fetched with one call per favorite and flattened into a single
                // list in favorite order. For example, three favorites make three
                // GetFavoriteDiagnoses calls, and their results are concatenated.
                var favorites = values.Favorites.ToList();
                for (var i = 0; i < favorites.Count; i++)
                {
                    var favorite = favorites[i];
					favoriteDiagnoses.AddRange(dataAccess.GetFavoriteDiagnoses(favorite.Id));
                }

                values.FavoriteDiagnoses = favoriteDiagnoses;
            }

            return values;
        }

        public IEnumerable<GalraNo.Contract.DiagnosisMaster.DiagnosisMaster> GetDiagnosisByCategory(Guid categoryId)
        {
            IEnumerable<GalraNo.Contract.DiagnosisMaster.DiagnosisMaster> diagnoses;
            using (var dataAccess = CreateService<IDiagnosisMasterDataAccess>())
            {
				// The category's diagnoses are filtered by the provider in the MobileContext, not
				// by a value from the caller.
				diagnoses = dataAccess.GetCategoryDiagnoses(categoryId, Session.GetContext<MobileContext>().ProviderId);
            }
            return diagnoses;
        }

        [OperationBehavior(TransactionScopeRequired = false)]
        public PatientDiagnosisDetail GetDetail(Guid uniqueId)
        {
            // Without view permission, the call is traced and returns null instead of throwing, so
            // callers must handle a null detail.
            if (!Session.User.HasPermission(PermissionType.V, PermissionTokenType.E, PermPos.IBP))

            {
                Logger.Trace($"user ({Session.User.UserId}) does not have permission to get diagnoses");
                return null;
            }

            // Reads from the chart cached in the session, so the result reflects the chart as of
            // its last reload.
            var chart = Session.GetContext<ClinicalContext>().Chart;
	
#pragma warning disable 612
            // This database client is used only for the time zone conversion inside the mapping
            // below. It is disposed explicitly once the query has run at FirstOrDefault.
            var client = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString);

            // The left join followed by te != null keeps only diagnoses whose encounter is in the
            // chart, ordered newest encounter first. FirstOrDefault returns the newest match, or
            // null when the id is unknown or its encounter is not in the chart. Pending
            // confirmation messages are taken, and cleared, here as well.
            var patientDiagnosis = new PatientDiagnosisDetail
            {
                ConfirmationMessages = GetConfirmationMessages(),
                PatientDiagnosisMobile = (from m in chart.Diagnosis
                                          join en in chart.Encounters on m.EncounterId equals en.EncounterId into temp
                                          from te in temp.DefaultIfEmpty()
                                          where m.UniqueId == uniqueId && te != null
                                          orderby te.EncounterTimestamp descending
                                          select m.MapDown<PatientDiagnosis, PatientDiagnosisMobile>(d =>
                                          {
                                              if (d != null)
                                              {
                                                  DateTime localizedTimestamp;
                                                  string localizedTimestampTimezoneAbbreviation;

                                                  if (te != null)
                                                  {
                                                      // The entry is read-only when it belongs to a
                                                      // different practice than the user's, or when its
                                                      // encounter is locked.
                                                      d.IsReadOnly = d.PracticeId != Session.User.PracticeId ||
                                                                     te.LockedIndicator;

                                                      // Converts the stored encounter time and its time
                                                      // zone into a localized time and a zone abbreviation
                                                      // for display.
                                                      client.TimeZoneDbHelper.GetLocalizedInfo(
                                                              te.EncounterTimestamp,
                                                              te.EncounterTimestampTimeZone,
                                                              out localizedTimestamp,
                                                              out localizedTimestampTimezoneAbbreviation);

                                                      d.EncounterTimestamp = localizedTimestamp;
                                                      d.EncounterTimeZoneAbbreviation =
                                                              localizedTimestampTimezoneAbbreviation;
                                                  }

                                                  // Provider and location names are looked up by id in
                                                  // the list cache. SingleOrDefault yields null when
                                                  // no entry matches.
                                                  d.ProviderName = ListCache.Lists.Providers.Where(pl => pl.ProviderId == m.ProviderId).Select(pl => pl.Description).SingleOrDefault();
                                                  d.LocationName = ListCache.Lists.Locations.Where(ll => ll.LocationId == m.LocationId).Select(ll => ll.LocationName).SingleOrDefault();
                                              }
                                              return d;
                                          })).FirstOrDefault()
            };

            client.Dispose();

            return patientDiagnosis;

		}//end:GetDetail

        [OperationBehavior(TransactionScopeRequired = false)]
        public PatientDiagnosisSummary GetSummary()
        {
            // Same view permission check as GetDetail: the call is traced and returns null.
            if (!Session.User.HasPermission(PermissionType.V, PermissionTokenType.E, PermPos.IBP))
            {
                Logger.Trace($"user ({Session.User.UserId}) does not have permission to get diagnoses");
                return null;
            }

            var chart = Session.GetContext<ClinicalContext>().Chart;

#pragma warning disable 612
            // A DateResolved equal to DateTime.MinValue means unresolved, and any later date means
            // resolved, so each diagnosis falls into one list. Diagnoses whose encounter is
            // missing from the chart appear in neither list.
            var summary = new PatientDiagnosisSummary
                {
                    UnresolvedDiagnosis = PopulatePatientDiagnosisListings(chart.Diagnosis.Where(d => d.DateResolved == DateTime.MinValue), chart.Encounters),
                    ResolvedDiagnosis = PopulatePatientDiagnosisListings(chart.Diagnosis.Where(d => d.DateResolved > DateTime.MinValue), chart.Encounters),
                    ConfirmationMessages = GetConfirmationMessages()
                };

            var patientName = Formatter.ToFullName(
                Session.GetContext<ClinicalContext>().Chart.Person.LastName,
                Session.GetContext<ClinicalContext>().Chart.Person.FirstName,
                Session.GetContext<ClinicalContext>().Chart.Person.MiddleName);

            // Each summary returned is audited as a view of all diagnoses for the current person.
            AuditLog.Context[Session.SessionId].ChartSummary.DiagnosisViewAll(Session.GetContext<MobileContext>().PersonId, patientName);

            return summary;
        }

        public IEnumerable<DrugInteractionProblem> Add(PatientDiagnosisAddRequest patientDiagnosisAddRequest)

        {

            // Without add permission, the call is traced and returns null; that is the same value
            // returned when no DUR preferences exist.
            if (!Session.User.HasPermission(PermissionType.A, PermissionTokenType.E, PermPos.IBP))

            {
                Logger.Trace($"user ({Session.User.UserId}) does not have permission to add a diagnosis");
                return null;
            }

            // st is declared outside the try so the finally block can dispose it. If Begin throws,
            // st stays null and nothing is disposed. If any step throws before Commit, Commit is
            // never reached.
            SmartTransaction st = null;

            try
            {
                st = SmartTransactionManager.Begin(); //open smart transaction scope

                GalraNo.Contract.ClinicalChart.PatientEncounter encounter;

                #region Additional encounter creation
                // An empty EncounterId asks for a new encounter. That requires the encounter-add
                // operation, or an ApplicationException is thrown. The encounter is then created
                // through the patient history engine within the same transaction.
                if (patientDiagnosisAddRequest.PatientDiagnosis.EncounterId == Guid.Empty)
                {
                    if (!Session.User.OperationAllowed((long)OperationId.CLINICALCHART_ENCOUNTERS_ADD))
                    {
                        throw new ApplicationException(
                            string.Format(CultureInfo.CurrentUICulture, Resources.ExceptionEncounterAddPermsDenied));
                    }

                    //create a new clinical encounter
                    encounter = new GalraNo.Contract.ClinicalChart.PatientEncounter
                    {
                        PersonId = Session.GetContext<MobileContext>().PersonId,
                        RenderingProviderId = Session.GetContext<MobileContext>().ProviderId,
                        LocationId = patientDiagnosisAddRequest.EncounterLocationId,
                        ClinicalIndicator = true,
                        EncounterTimestamp = patientDiagnosisAddRequest.PatientDiagnosis.EncounterTimestamp
                    };

                    using (var client = CreateService<IPatientHistoryEngine>())
                    {
                        encounter = client.Add(Session.GetContext<MobileContext>().PersonId, encounter, false, st.Id);
                    }
                }
                else
                {
                    // Otherwise the encounter must be in the cached chart; Single throws when no
                    // encounter, or more than one, matches.
                    encounter = Session.GetContext<ClinicalContext>().Chart.Encounters.Single(en =>
                        en.EncounterId == patientDiagnosisAddRequest.PatientDiagnosis.EncounterId);
                }
                #endregion

                //make sure we found the encounter
                if (encounter == null)
                {
                    // Reached only when the engine's Add returns null, because Single throws
                    // rather than returning null.
                    throw new ApplicationException(
                        string.Format(CultureInfo.CurrentUICulture, Resources.ExceptionEncounterNotAvailable));
                }

                // Ownership fields are overwritten from the session, so any encounter, enterprise,
                // practice, person, provider or source product values sent by the client are
                // replaced.
                patientDiagnosisAddRequest.PatientDiagnosis.EncounterId = encounter.EncounterId;
                patientDiagnosisAddRequest.PatientDiagnosis.EnterpriseId = Session.User.EnterpriseId;
                patientDiagnosisAddRequest.PatientDiagnosis.PracticeId = Session.User.PracticeId;
                patientDiagnosisAddRequest.PatientDiagnosis.PersonId = Session.GetContext<MobileContext>().PersonId;
                patientDiagnosisAddRequest.PatientDiagnosis.ProviderId = Session.GetContext<MobileContext>().ProviderId;
                patientDiagnosisAddRequest.PatientDiagnosis.SourceProductId = Session.ProductId.ToString();

                // An empty UniqueId gets a new Guid, so the confirmation message, the audit entry
                // and the safety read-back all refer to the saved record.
                if (patientDiagnosisAddRequest.PatientDiagnosis.UniqueId == Guid.Empty)
                {
                    patientDiagnosisAddRequest.PatientDiagnosis.UniqueId = Guid.NewGuid();
                }


                using (var service = CreateService<IPatientDiagnosisDataAccess>())
                {
                    service.Add(patientDiagnosisAddRequest.PatientDiagnosis.MapUp<PatientDiagnosisMobile, PatientDiagnosis>(), st.Id);
                }
				// Reads the saved diagnosis back within the same transaction and compares it with
				// what was sent. If the check throws, Commit is skipped.
				PerformPatientSafetyComparison(patientDiagnosisAddRequest.PatientDiagnosis.MapUp<PatientDiagnosisMobile, PatientDiagnosis>(), st.Id);

                st.Commit();
            }
            finally
            {
                if (st != null) { st.Dispose(); }
            }

            // Confirmation state is set only after a successful commit, and the next GetSummary or
            // GetDetail call consumes it.
            Session.GetContext<MobileContext>().ConfirmationItemType = ConfirmationItemType.PatientDiagnosis;
            Session.GetContext<MobileContext>().ConfirmationMessages = new List<ConfirmationMessage>
                {
                    new ConfirmationMessage
                        {
                            ConfirmationAction = ConfirmationAction.Add,
                            ItemDescription = patientDiagnosisAddRequest.PatientDiagnosis.UserDescription,
                            ItemId = patientDiagnosisAddRequest.PatientDiagnosis.UniqueId,
                            ItemSelectable = true
                        }
                };

			// Reloads the Diagnosis section of the session chart, so later reads include the new
			// entry.
			var dataAccess = new ClinicalChartDataAccess();
			Session.GetContext<ClinicalContext>().Chart = dataAccess.GetClinicalChart(
				Session.GetContext<ClinicalContext>().Chart, ChartSection.Diagnosis);

			var patientName = Formatter.ToFullName(
				Session.GetContext<ClinicalContext>().Chart.Person.LastName,
				Session.GetContext<ClinicalContext>().Chart.Person.FirstName,
				Session.GetContext<ClinicalContext>().Chart.Person.MiddleName);

			// The audit data trail is built from the request as saved, with the session-filled
			// fields already in place.
			var dataTrail = patientDiagnosisAddRequest.PatientDiagnosis.ToDataTrail(OmitType.AuditAdd);

			AuditLog.Context[Session.SessionId].ChartSummary.DiagnosisAdded(
				Session.GetContext<MobileContext>().PersonId,
				patientDiagnosisAddRequest.PatientDiagnosis.UniqueId,
				patientName,
				patientDiagnosisAddRequest.PatientDiagnosis.Description,
				dataTrail);

			// When DUR preferences exist, returns the contraindication problems between the new
			// diagnosis and the patient's medications. Otherwise Add returns null.
			using (var client = CreateService<IDrugUtilizationReviewEngine>())
			{
				var durReviewPreferences = client.GetDURPreferences();

				if (durReviewPreferences != null)
				{
                    var ret = client.PerformContraindicationsCheckForAllMeds(patientDiagnosisAddRequest.PatientDiagnosis.MapUp<PatientDiagnosisMobile, PatientDiagnosis>(), durReviewPreferences).ToArray();

                    return ret;
				}
			}

			return null;
		}//end:Add

        /// <summary>
        /// Reads the diagnosis by UniqueId inside the caller's transaction and passes the sent copy
        /// and the stored copy to PatientSafetyCheck.Check. Add and Update call this before Commit,
        /// so an exception here prevents the commit.
        /// </summary>
        private void PerformPatientSafetyComparison(PatientDiagnosis cachedDiagnosis, Guid smartTransactionId)
        {
            PatientDiagnosis updatedDiagnosis;
            using (var service = CreateService<IPatientDiagnosisDataAccess>())
            {
                updatedDiagnosis = service.GetByUniqueId(cachedDiagnosis.UniqueId, smartTransactionId);
            }
            PatientSafetyCheck.Check(cachedDiagnosis, updatedDiagnosis);
        }

		public void Delete(Guid personId, Guid patientDiagnosisId)
		{
            // Without delete permission, the call is traced and returns without deleting anything.
            if (!Session.User.HasPermission(PermissionType.D, PermissionTokenType.E, PermPos.IBP))

            {
                Logger.Trace($"user ({Session.User.UserId}) does not have permission to delete a diagnosis");
                return;
            }

            var chart = Session.GetContext<ClinicalContext>().Chart;
#pragma warning disable 612
            // The diagnosis must be in the cached chart. Single throws when it is missing, before
            // any transaction is opened. Its PersonId is the one passed to the delete.
            var diagnosis = chart.Diagnosis.Where(pd => pd.UniqueId == patientDiagnosisId).Single();
			
			SmartTransaction st = null;

			try
			{
				st = SmartTransactionManager.Begin(); //open smart transaction scope

				using (var service = CreateService<IPatientDiagnosisDataAccess>())
				{
					service.Delete(diagnosis.PersonId, patientDiagnosisId, st.Id);
				}

				// Confirms inside the transaction that the row is gone, before committing.
				PerformPatientSafetyDeleteCheck(patientDiagnosisId, st.Id);

				st.Commit();
			}
			finally
			{
				if (st != null) { st.Dispose(); }
			}

			Session.GetContext<MobileContext>().ConfirmationItemType = ConfirmationItemType.PatientDiagnosis;
			Session.GetContext<MobileContext>().ConfirmationMessages = new List<ConfirmationMessage>
				{
					new ConfirmationMessage
						{
							// Unlike the messages for add and update, this one is marked not
							// selectable.
							ConfirmationAction = ConfirmationAction.Delete,
							ItemDescription = diagnosis.UserDescription,
							ItemId = patientDiagnosisId,
							ItemSelectable = false
						}
				};

			// Reloads the PatientProfile section. The patient name and audit data below come from
			// the chart and diagnosis captured before this reload.
			var dataAccess = new ClinicalChartDataAccess();
			Session.GetContext<ClinicalContext>().Chart = dataAccess.GetClinicalChart(
				Session.GetContext<ClinicalContext>().Chart, ChartSection.PatientProfile);

			var patientName = Formatter.ToFullName(
				chart.Person.LastName,
				chart.Person.FirstName,
				chart.Person.MiddleName);

			var dataTrail = diagnosis.ToDataTrail(OmitType.AuditAdd);

			AuditLog.Context[Session.SessionId].ChartSummary.DiagnosisRemoved(
				diagnosis.PersonId,
				diagnosis.UniqueId,
				patientName,
				diagnosis.Description,
				dataTrail);
		}

        /// <summary>
        /// A non-null read-back means the delete did not take effect. The PatientSafetyException
        /// then propagates out of Delete before st.Commit runs.
        /// </summary>
        private void PerformPatientSafetyDeleteCheck(Guid patientDiagnosisId, Guid smartTransactionId)
		{
            using (var service = CreateService<IPatientDiagnosisDataAccess>())
            {
                var updatedDiagnosis = service.GetByUniqueId(patientDiagnosisId, smartTransactionId);
                if (updatedDiagnosis != null)
                {
                    throw new PatientSafetyException("Delete operation failed for patient diagnosis id '" + patientDiagnosisId + "'");
                }
            }
		}

		public void Update(PatientDiagnosisMobile patientDiagnosis)
		{

            // Without update permission, the call is traced and returns without saving.
            if (!Session.User.HasPermission(PermissionType.U, PermissionTokenType.E, PermPos.IBP))

            {
                Logger.Trace($"user ({Session.User.UserId}) does not have permission to update a diagnosis");
                return;
            }

            SmartTransaction st = null;
			// The cached copy supplies PersonId and PracticeId, which replace the client's values.
			// It also serves as the before-image for the audit comparison. Single throws when the
			// diagnosis is not in the chart.
			var result = Session.GetContext<ClinicalContext>().Chart.Diagnosis.Where(pd =>
				pd.UniqueId == patientDiagnosis.UniqueId).Single();

			patientDiagnosis.PersonId = result.PersonId;
			patientDiagnosis.PracticeId = result.PracticeId;

			// Mapped once, so the same object is saved, safety-checked and compared for the audit.
			var patientDiagnosisMapUp = patientDiagnosis.MapUp<PatientDiagnosisMobile, PatientDiagnosis>();
			try
			{
				st = SmartTransactionManager.Begin(); //open smart transaction scope
				using (var service = CreateService<IPatientDiagnosisDataAccess>())
				{
					service.Update(patientDiagnosisMapUp, st.Id);
				}

				PerformPatientSafetyComparison(patientDiagnosisMapUp, st.Id);

				st.Commit();
			}
			finally
			{
				if (st != null) { st.Dispose(); }
			}

			Session.GetContext<MobileContext>().ConfirmationItemType = ConfirmationItemType.PatientDiagnosis;
			Session.GetContext<MobileContext>().ConfirmationMessages = new List<ConfirmationMessage>
				{
					new ConfirmationMessage
						{
							ConfirmationAction = ConfirmationAction.Update,
							ItemDescription = patientDiagnosis.UserDescription,
							ItemId = patientDiagnosis.UniqueId,
							ItemSelectable = true
						}
				};

			// if you don't do this, comparison is 1 everytime because DOWN intentionally doesn't pass them
			patientDiagnosisMapUp.LocationName = string.Empty;
			patientDiagnosisMapUp.ProviderName = string.Empty;

			// CompareTo produces the fields that differ between the cached diagnosis and the new
			// one, and these become the audit data trail.
			var dataTrail = result.CompareTo(patientDiagnosisMapUp).ToDataTrail();
			var dataAccess = new ClinicalChartDataAccess();
			Session.GetContext<ClinicalContext>().Chart = dataAccess.GetClinicalChart(
				Session.GetContext<ClinicalContext>().Chart, ChartSection.PatientProfile);

			var patientName = Formatter.ToFullName(
				Session.GetContext<ClinicalContext>().Chart.Person.LastName,
				Session.GetContext<ClinicalContext>().Chart.Person.FirstName,
				Session.GetContext<ClinicalContext>().Chart.Person.MiddleName);

			// A DateResolved other than MinValue is audited as a resolution and also raised as a
			// signal event. Otherwise the change is audited as a plain modification.
			if (patientDiagnosis.DateResolved != DateTime.MinValue)
			{
				AuditLog.Context[Session.SessionId].ChartSummary.DiagnosisResolved(
					patientDiagnosis.PersonId,
					patientDiagnosis.UniqueId,
					patientName,
					patientDiagnosis.Description,					
					dataTrail.ToArray());

				SigEventClient.Context[Session.SessionId].ChartSummary.DiagnosisResolved(
					patientDiagnosis.PersonId,
					patientDiagnosis.EncounterId,
					patientDiagnosis.Description);
			}
			else
			{
				AuditLog.Context[Session.SessionId].ChartSummary.DiagnosisModified(
					patientDiagnosis.PersonId,
					patientDiagnosis.UniqueId,
					patientName,
					patientDiagnosis.Description,					
					dataTrail.ToArray());
			}
		}//end:Update

		[OperationBehavior(TransactionScopeRequired = false)]
		public Guid CreateDURDiagnosisCancelAudit(string icd9Code, string reasonText)
		{
			// The audit is created in its own transaction, which is committed before the id is
			// returned. An exception thrown before Commit skips the commit.
			using (SmartTransaction st = SmartTransactionManager.Begin())
			{
				using (var client = CreateService<IDrugUtilizationReviewEngine>())
				{
					var auditId = client.CreateDURDiagnosisCancelAudit(Session.GetContext<MobileContext>().PersonId, icd9Code, reasonText, st.Id);
					st.Commit();

					return auditId;
				}
			}
		}

		[OperationBehavior(TransactionScopeRequired = false)]
		public DURAuditInformation CreateDURAudit(IEnumerable<DrugInteractionProblem> problemList)
		{
			// Same pattern as CreateDURDiagnosisCancelAudit: the problem list is audited within
			// one transaction, which is committed before returning.
			using (SmartTransaction st = SmartTransactionManager.Begin())
			{
				using (var client = CreateService<IDrugUtilizationReviewEngine>())
				{
					var returnInfo = client.CreateDURAudit(problemList, st.Id);
					st.Commit();

					return returnInfo;
				}
			}
		}

		[OperationBehavior(TransactionScopeRequired = false)]
		public IEnumerable<string> GetAuditOverrideList()
		{
			// The override list is for the provider in the MobileContext. ToArray reads the
			// results before the engine client is disposed.
			var providerId = Session.GetContext<MobileContext>().ProviderId;

			using (var client = CreateService<IDrugUtilizationReviewEngine>())
			{
				return client.GetAuditOverrideList(providerId).ToArray();
			}
		}

        /// <summary>
        /// This service is to get the expiry dates of the given diagnosis ids.
        /// </summary>
        /// <param name="diagIds"></param>
        /// <returns></returns>
        public IEnumerable<PatientDiagnosis> GetExpiryDates(string diagIds)
        {
            // diagIds is passed through unchanged as a single string to the data-access service.
            using (var dataAccess = CreateService<IPatientDiagnosisDataAccess>())
            {
                return dataAccess.GetExpiryDates(diagIds);
            }
        }
        
        private IEnumerable<ConfirmationMessage> GetConfirmationMessages()
		{
			// Starts with an empty list, so callers always get a non-null sequence.
			IEnumerable<ConfirmationMessage> messages = new List<ConfirmationMessage>();

			if (Session.GetContext<MobileContext>().ConfirmationItemType == ConfirmationItemType.PatientDiagnosis
				&& Session.GetContext<MobileContext>().ConfirmationMessages != null && Session.GetContext<MobileContext>().ConfirmationMessages.Any())
			{
				messages = Session.GetContext<MobileContext>().ConfirmationMessages;
			}

			// Clears the confirmation state whether or not messages were returned. Each message is
			// therefore delivered at most once, and messages set for another item type are
			// dropped.
			Session.GetContext<MobileContext>().ConfirmationItemType = ConfirmationItemType.None;
			Session.GetContext<MobileContext>().ConfirmationMessages = new List<ConfirmationMessage>();

			return messages;
		}

        private static IEnumerable<PatientDiagnosisListing> PopulatePatientDiagnosisListings(IEnumerable<PatientDiagnosis> patientDiagnoses, IEnumerable<PatientEncounter> encounters)
        {
			// Uses the same left join and newest-encounter-first order as GetDetail, then maps
			// each diagnosis to a listing. Chronic is true only for an exact "Y". Take(500) keeps
			// the first 500 after sorting; for example, 620 matching diagnoses yield the 500 with
			// the latest encounters.
			return (from m in patientDiagnoses
					join e in encounters on m.EncounterId equals e.EncounterId into temp
					from te in temp.DefaultIfEmpty()
					where te != null
					orderby te.EncounterTimestamp descending
					select m).Select(
							m =>
							new PatientDiagnosisListing
							{
								UniqueId = m.UniqueId,
								Description = m.UserDescription,
								DiagnosisCodeId = m.DiagnosisCodeId,
								CreateTimestamp = m.CreateTimestamp,
								IcdCodeId = m.IcdCodeId,
								Chronic = (m.ChronicInd == "Y"),
								ExpiryDate = m.ExpiryDate,
                                EffectiveDate = m.EffectiveDate
							}).Take(500).ToList();
        }
    }
}

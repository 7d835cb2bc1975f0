/*
 * Serves the mobile allergy screens for the patient held in the session: it builds pick lists and
 * permission flags, lists and shows the patient's allergies, and adds, updates, deletes and marks
 * allergies reviewed. Add, Update and Delete each open a SmartTransaction, write through the data
 * access layer, re-read the row inside the same transaction for a patient safety check, and
 * commit. They then reload the allergy section of the chart cached in ClinicalContext and write
 * audit entries. Writes leave ConfirmationMessages in MobileContext, and GetSummary or
 * GetReasonsByProviderId returns them once and clears them. Add also checks for duplicates before
 * saving and runs a drug-to-allergy review after commit.
 */
#region NameSpaces

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;

using GalraNo.Contract.ClinicalChart;
using GalraNo.Contract.Mobile.ClinicalChart;
using GalraNo.DataAccess.ClinicalChart;
using GalraNo.DataAccess.AllergyMaster;
using RenvoVo.Server;

using iFXLight = GalraNo.iFX;
using GalraNo.iFX.Core;
using System.Globalization;
using GalraNo.Contract.Audit.Common;
using GalraNo.Contract.DrugUtilizationReview;
using GalraNo.Engine.DrugUtilizationReview;
using GalraNo.Contract.Mobile;
using ContractPersons = GalraNo.Contract.Persons;
using GalraNo.Contract.Factory.ClinicalChart;
using GalraNo.Contract.EHR;
using GalraNo.Contract.AllergyMaster;
using GalraNo.Engine.PatientHistory;
using GalraNo.Audit.Client;

#endregion

namespace GalraNo.Manager.Mobile.PatientAllergy
{
    /// <summary>
    /// The patient, provider, location and chart come from the session's MobileContext and
    /// ClinicalContext rather than from parameters, so every call acts on the patient the session
    /// currently holds.
    /// </summary>
    [IntranetServiceBehavior]
    public class PatientAllergyManager : ServiceBase, IPatientAllergyManager
    {
        [OperationBehavior(TransactionScopeRequired = false)]
        public override void Dispose()
        {
            // Guarded by Disposed so a second Dispose call does not run the base cleanup again.
            if (!Disposed)
                base.Dispose();
        }

        /// <summary>
        /// Gathers everything the allergy entry screen needs in one round trip: reaction and
        /// severity lists from the list cache, the four AllergyMaintenance permission flags, the
        /// current location and provider names, and the delete-reason preferences.
        /// </summary>
        public PatientAllergySettings GetSettings()
        {
            var settings = new PatientAllergySettings();

            // Only undeleted reactions ('N') are kept, so the mapped DeleteIndicator is always
            // false here; common reactions sort first (CommonFlag descending), then alphabetically
            // within each group.
            settings.Reactions = iFXLight.Cache.ListCache.Lists.AllergyReactions.Where(ar => ar.DeleteIndicator.Equals('N'))
                .OrderByDescending(ar => ar.CommonFlag).ThenBy(ar => ar.Description)
                .Select(ar => new AllergyReaction()
                {
                    Id = ar.Id,
                    Description = ar.Description,
                    DeleteIndicator = ar.DeleteIndicator == 'Y',
                    CommonFlag = ar.CommonFlag
                }).ToArray();

            // Severities are the ASEV code table rows that are not deleted, ordered by Code before
            // the "unknown" entry is moved to the front below.
            var severities = iFXLight.Cache.ListCache.Lists.CodeTables
                .Where(ct => ct.CodeType == iFXLight.Cache.CodeTables.CodeTypes.ASEV.ToString()
                    && ct.DeleteIndicator == 'N')
                .Select(ct => new AllergySeverity()
                {
                    Code = ct.Code,
                    Description = ct.Description,
                    DeleteIndicator = ct.DeleteIndicator == 'Y'
                })
                .OrderBy(s => s.Code).ToArray();

            var unknownSeverity = new AllergySeverity();
            // The match is an exact, case-sensitive comparison with "unknown"; the object created
            // on the line above is replaced by this result.
            unknownSeverity = severities.FirstOrDefault(s => s.Description == "unknown");
            AllergySeverity[] dummy = { unknownSeverity };

            // Puts the "unknown" entry first and keeps the remaining Code order; Except removes it
            // from the tail because dummy holds the same instance taken from the array. Example:
            // codes A, B(unknown), C give B, A, C. The sequence is built lazily with Concat and
            // Except.
            settings.Severities = dummy.Concat(severities.Except(dummy));
            // These flags mirror the checks that GetSummary, GetDetail, Add, Delete and Update
            // make on AllergyMaintenance, so the UI can hide actions the server would refuse.
            settings.ViewAllowed = Session.User.HasPermission(
                iFXLight.PermissionSets.PermissionType.View, iFXLight.PermissionSets.PermissionTokenType.Zero, iFXLight.PermissionSets.PermPos.AllergyMaintenance);
            settings.AddAllowed = Session.User.HasPermission(
                iFXLight.PermissionSets.PermissionType.Add, iFXLight.PermissionSets.PermissionTokenType.Zero, iFXLight.PermissionSets.PermPos.AllergyMaintenance);
            settings.DeleteAllowed = Session.User.HasPermission(
                iFXLight.PermissionSets.PermissionType.Delete, iFXLight.PermissionSets.PermissionTokenType.Zero, iFXLight.PermissionSets.PermPos.AllergyMaintenance);
            settings.UpdateAllowed = Session.User.HasPermission(
                iFXLight.PermissionSets.PermissionType.Update, iFXLight.PermissionSets.PermissionTokenType.Zero, iFXLight.PermissionSets.PermPos.AllergyMaintenance);

            settings.CurrentLocationName = Session.GetContext<MobileContext>().Location.LocationName;
            settings.CurrentProviderName = iFXLight.Formatter.Formatter.ToFullName(
                Session.GetContext<MobileContext>().Provider.LastName, 
                Session.GetContext<MobileContext>().Provider.FirstName,
                Session.GetContext<MobileContext>().Provider.MiddleName);

            // Both universal preferences default to false when unset: the first decides whether
            // the delete flow asks for a reason, and the second whether that reason is mandatory.
            settings.DeletePromptForReason = iFXLight.Cache.PreferenceHelper.GetUniversalPreference<Boolean>(false, iFXLight.Cache.UniversalPreferenceKey.PermAllergyListCollectCancelReason);
            settings.DeleteReasonRequired = iFXLight.Cache.PreferenceHelper.GetUniversalPreference<Boolean>(false, iFXLight.Cache.UniversalPreferenceKey.PermAllergyListMandatoryReason);

            return settings;
        }

        /// <summary>
        /// Returns the patient's active allergy list plus any confirmation messages left by the
        /// last write.
        /// </summary>
        public PatientAllergySummaryMobile GetSummary()
        {
            var pas = new PatientAllergySummaryMobile();

            // Without view permission, Allergies stays unset, but pending confirmation messages
            // are still returned and cleared below.
            if (Session.User.HasPermission(
                iFXLight.PermissionSets.PermissionType.View, 
                iFXLight.PermissionSets.PermissionTokenType.Zero, 
                iFXLight.PermissionSets.PermPos.AllergyMaintenance))
            {
                var chart = Session.GetContext<ClinicalContext>().Chart;

                // The DefaultIfEmpty left join followed by e != null works as an inner join:
                // allergies whose encounter is not in the cached chart are dropped. Type 6 and
                // resolved allergies (DateResolved other than MinValue) are excluded, and the
                // newest encounter comes first. The query is deferred until ToArray below.
                IEnumerable<PatientAllergyListiixlaTra> Allergies = (from a in chart.Allergies
                                                                      from e in
                                                                          (from e in chart.Encounters
                                                                           where e.EncounterId == a.EncounterId
                                                                           select e).DefaultIfEmpty()
                                                                      where e != null && a.AllergyTypeId != 6 && a.DateResolved == DateTime.MinValue
                                                                      orderby e.EncounterTimestamp descending
                                                                      select new PatientAllergyListiixlaTra
                                                                      {
                                                                          // A row is read-only when it was recorded by another
                                                                          // practice or when its encounter is locked;
                                                                          // CompleteDetail applies the same rule to the detail
                                                                          // view.
                                                                          UniqueId = a.UniqueId,
                                                                          RxnDesc = a.RxnDesc,
                                                                          EncounterDate = e.EncounterTimestamp,
                                                                          IsReadOnly = (a.PracticeId != Session.User.PracticeId || e.LockedIndicator),
                                                                          Description = a.Description
                                                                      });
                var patientPersonDisplayName = iFXLight.Formatter.Formatter.ToFullName(
                    Session.GetContext<ClinicalContext>().Chart.Person.LastName,
                    Session.GetContext<ClinicalContext>().Chart.Person.FirstName,
                    Session.GetContext<ClinicalContext>().Chart.Person.MiddleName);
                // The view-all audit entry is written for the session's PersonId before the query
                // is materialized.
                GalraNo.Audit.Client.AuditLog.Context[Session.SessionId].ChartSummary
                    .AllergyViewAll(Session.GetContext<MobileContext>().PersonId, patientPersonDisplayName);

                pas.Allergies = Allergies.ToArray();
            }

            // Confirmation messages are consumed on read: clearing them means a later summary does
            // not repeat the banner for the same write.
            if (Session.GetContext<MobileContext>().ConfirmationMessages != null)
            {
                pas.ConfirmationMessages = Session.GetContext<MobileContext>().ConfirmationMessages;
                Session.GetContext<MobileContext>().ConfirmationMessages = null;
            }

            return pas;
        }

        /// <summary>
        /// Returns one allergy with encounter date, read-only flag and provider/location names
        /// filled by CompleteDetail, or null when the user lacks view permission or the id is not
        /// in the cached chart.
        /// </summary>
        public PatientAllergyMobile GetDetail(Guid uniqueid)
        {
            if (Session.User.HasPermission(
                iFXLight.PermissionSets.PermissionType.View, 
                iFXLight.PermissionSets.PermissionTokenType.Zero, 
                iFXLight.PermissionSets.PermPos.AllergyMaintenance))
            {
                var chart = Session.GetContext<ClinicalContext>().Chart;

                // Uses the same encounter join as GetSummary, so an allergy whose encounter is not
                // in the chart is not found; resolved and type 6 allergies are not filtered out
                // here.
                IEnumerable<PatientAllergyMobile> Allergy =
                    (from a in chart.Allergies
                     from e in (from e in chart.Encounters where e.EncounterId == a.EncounterId select e).DefaultIfEmpty()
                     where a.UniqueId == uniqueid && e != null
                     select a.MapDown<Contract.ClinicalChart.PatientAllergy, PatientAllergyMobile>(mapped => CompleteDetail(mapped, a, e)));

                // If several chart rows share the id, the first match wins.
                return Allergy.ToArray().FirstOrDefault();
            }

            return null;
        }

        /// <summary>
        /// Validates the request, expands it into one or more allergy rows, optionally creates an
        /// encounter, checks duplicates, saves and safety-checks in one transaction, then reloads
        /// the chart, audits each row and runs a drug-to-allergy review whose problems are returned
        /// to the caller.
        /// </summary>
        public PatientAllergyAddResultMobile Add(PatientAllergyAddRequest patientAllergyAddRequest)
        {
            // Missing add permission returns null rather than throwing, so the caller must treat
            // null as refused.
            if (!Session.User.HasPermission(
                iFXLight.PermissionSets.PermissionType.Add, 
                iFXLight.PermissionSets.PermissionTokenType.Zero, 
                iFXLight.PermissionSets.PermPos.AllergyMaintenance))
                return null;

            if (patientAllergyAddRequest.PatientAllergy == null)
                throw new InvalidDataException("PatientAllergy is Null");

            // Stops the add when the allergy names a patient other than the one in session, before
            // anything is written.
            if (patientAllergyAddRequest.PatientAllergy.PersonId != Session.GetContext<MobileContext>().PersonId)
                throw new ApplicationException("PersonId in session doesn't match PersonId in Allergy to be added - This might be an indication that the session is compromised and it shouild be shut down immediately to avoid a person safety issue");


            var result = new PatientAllergyAddResultMobile();
            var allergies = new List<Contract.ClinicalChart.PatientAllergy>();
            IEnumerable<Contract.AllergyMaster.AllergyMaster> newAllergies = null;

            // Type 2 is expanded into its base ingredients, so one request can save several rows
            // (one per ingredient); any other type becomes a single master item built from the
            // request.
            if (patientAllergyAddRequest.PatientAllergy.AllergyTypeId == 2)
            {
                //// get ingredients for combo
                using (IAllergyMasterDataAccess allergyDataAccess = CreateService<IAllergyMasterDataAccess>())
                {
                    newAllergies = allergyDataAccess.GetBaseIngredients(ClinicalChartFactory.ConvertAllergyMaster(patientAllergyAddRequest.PatientAllergy));
                }

            }
            else
            {
                newAllergies = new List<Contract.AllergyMaster.AllergyMaster>() { ClinicalChartFactory.ConvertAllergyMaster(patientAllergyAddRequest.PatientAllergy) };
            }

            // Everything from encounter creation through the safety checks runs under this
            // transaction's Id, and nothing is committed until all of it succeeds.
            using (var transaction = iFXLight.Data.SmartTransactionManager.Begin())
            {
                // An empty EncounterId means the user did not choose an encounter, so one is
                // created for the session's patient and provider at the request's
                // EncounterLocationId and the allergy's EncounterDate; this needs the
                // CreateEncounter operation right.
                if (patientAllergyAddRequest.PatientAllergy.EncounterId == Guid.Empty)
                {
                    if (!Session.User.OperationAllowed(Security.OperationSecurity.CreateEncounter))
                    {
                        throw new ApplicationException(
                            string.Format(CultureInfo.CurrentUICulture, Resources.ExceptionEncounterAddPermsDenied));
                    }

                    var encounter = new PatientEncounter
                                    {
                                        PersonId = Session.GetContext<MobileContext>().PersonId,
                                        RenderingProviderId = Session.GetContext<MobileContext>().ProviderId,
                                        LocationId = patientAllergyAddRequest.EncounterLocationId,
                                        ClinicalIndicator = true,
                                        EncounterTimestamp = patientAllergyAddRequest.PatientAllergy.EncounterDate
                                    };

                    using (var patientHistoryEngine = CreateService<IPatientHistoryEngine>())
                    {
                        encounter = patientHistoryEngine.Add(Session.GetContext<MobileContext>().PersonId, encounter, false, transaction.Id);
                    }
                    if (encounter == null)
                    {
                        throw new ApplicationException(
                            string.Format(CultureInfo.CurrentUICulture, Resources.ExceptionEncounterNotAvailable));
                    }

                    ////link to encounter from chart entry (old)
                    patientAllergyAddRequest.PatientAllergy.EncounterId = encounter.EncounterId;
                }

                // Unless the user already confirmed a duplicate, CheckForDuplicate runs against
                // the cached chart; any non-empty ResponseMessage ends the add, and Rollback keeps
                // everything written under transaction.Id, including a newly created encounter,
                // from being committed.
                if (!patientAllergyAddRequest.AcceptDuplicate)
                {
                    result = CheckForDuplicate(newAllergies, patientAllergyAddRequest.PatientAllergy.EncounterId);
                    if (!String.IsNullOrEmpty(result.ResponseMessage))
                    {
                        result.SuccessFlag = false;
                        result.DrugInteractionProblems = null;
                        transaction.Rollback();
                        return result;
                    }
                }

                // Each master item becomes one PatientAllergy row with a new UniqueId and the
                // session's enterprise, practice, patient and provider, while clinical fields
                // (comment, dates, severity, reactions) are copied from the request so every
                // ingredient row carries the same details.
                foreach (var item in newAllergies)
                {
                    Contract.ClinicalChart.PatientAllergy allergyItem = ClinicalChartFactory.ConvertPatientAllergy(item);

                    //Add stuff that the UI does not currently send back
                    allergyItem.UniqueId = Guid.NewGuid();//comboId
                    allergyItem.EnterpriseId = Session.User.EnterpriseId;
                    allergyItem.PracticeId = Session.User.PracticeId;
                    allergyItem.PersonId = Session.GetContext<MobileContext>().PersonId;
                    allergyItem.ProviderId = Session.GetContext<MobileContext>().ProviderId;
                    allergyItem.LocationId = patientAllergyAddRequest.PatientAllergy.LocationId;
                    allergyItem.SourceProductId = Session.ProductId.ToString();

                    //Move over from the passed allergy object
                    allergyItem.AllergyComment = patientAllergyAddRequest.PatientAllergy.AllergyComment;
                    allergyItem.DateOnset = patientAllergyAddRequest.PatientAllergy.DateOnset;
                    allergyItem.DateResolved = patientAllergyAddRequest.PatientAllergy.DateResolved;
                    allergyItem.EncounterId = patientAllergyAddRequest.PatientAllergy.EncounterId;
                    allergyItem.IntoleranceIndicator = patientAllergyAddRequest.PatientAllergy.IntoleranceIndicator;
                    allergyItem.SeverityCode = patientAllergyAddRequest.PatientAllergy.SeverityCode;
                    allergyItem.CausativeAgent = patientAllergyAddRequest.PatientAllergy.CausativeAgent;
                    allergyItem.RxnDesc = patientAllergyAddRequest.PatientAllergy.RxnDesc; //// should never be used see RxnDescList

                    //// Set these for use in MedicationChecking
                    allergyItem.AllergyTypeId = allergyItem.LegacyTypeId;

                    allergyItem.RxnDescList = patientAllergyAddRequest.PatientAllergy.RxnDescList;
                    allergyItem.RxnSeverityCodeList = patientAllergyAddRequest.PatientAllergy.RxnSeverityCodeList;
                    
                    allergies.Add(allergyItem);
                }

                //// Save it all
                using (var patientAllergyDataAccess = CreateService<IPatientAllergyDataAccess>())
                {
                    // All rows are saved in one call within the transaction.
                    patientAllergyDataAccess.AddAllergies(allergies, transaction.Id);
                }

                //// Set confirmation messages in MobileContext
                var confirmationMessages = new List<ConfirmationMessage>();

                Session.GetContext<MobileContext>().ConfirmationItemType =
                    ConfirmationItemType.Allergy;

                //// Get user preferences for including resolved allergies on patient lsting
                int includeResolved = iFXLight.Cache.PreferenceHelper.GetUserPreference<Int32>(0, "INCLUDE_RESOLVED_AllERGIES", Session.User.EnterpriseId, Session.User.PracticeId, Session.User.UserId);

                foreach (var allergyTA in allergies)
                {
                    // Reads each row back by UniqueId inside the uncommitted transaction and
                    // passes both copies to PatientSafetyCheck.Check before commit.
                    this.PerformPatientSafetyComparison(allergyTA, transaction.Id);

                    var confirmationMessageTA = new ConfirmationMessage()
                    {
                        ConfirmationAction = ConfirmationAction.Add,
                        ItemDescription = allergyTA.Description,
                        ItemId = allergyTA.UniqueId,
                        ItemSelectable = true
                    };

                    if (allergyTA.DateResolved != DateTime.MinValue && includeResolved == 0)
                    {
                        confirmationMessageTA.ItemSelectable = false;
                    }

                    confirmationMessages.Add(confirmationMessageTA);
                }

                // GetSummary or GetReasonsByProviderId later returns these messages and clears
                // them.
                Session.GetContext<MobileContext>().ConfirmationMessages = confirmationMessages;

                //// Commit all DB changes
                transaction.Commit();
            }

            // Encounters are reloaded along with Allergies because an encounter may have just been
            // created, and GetSummary's join drops allergies whose encounter is missing from the
            // cached chart.
            var dao = new ClinicalChartDataAccess();
            Session.GetContext<ClinicalContext>().Chart = dao.GetClinicalChart(Session.GetContext<ClinicalContext>().Chart, ChartSection.Allergies | ChartSection.Encounters);

            //// Write audit log entry
            var chartPersonName = iFXLight.Formatter.Formatter.ToFullName(Session.GetContext<ClinicalContext>().Chart.Person.LastName, Session.GetContext<ClinicalContext>().Chart.Person.FirstName, Session.GetContext<ClinicalContext>().Chart.Person.MiddleName);

            // One audit entry per saved row; rows saved already resolved are logged as
            // resolved-added, the rest as added, each with a data trail of the row's fields.
            foreach (var allergyForAudit in allergies)
            {
                var dataTrail = GalraNo.Audit.Client.DataTrailHelper.ToDataTrail(allergyForAudit, GalraNo.Audit.Client.OmitType.AllergyTrail);
                if (allergyForAudit.DateResolved != DateTime.MinValue)
                {
                    GalraNo.Audit.Client.AuditLog.Context[Session.SessionId].ChartSummary
                        .AllergyResolvedAdded(allergyForAudit.PersonId, allergyForAudit.UniqueId, chartPersonName, allergyForAudit.Description, dataTrail);
                }
                else
                {
                    GalraNo.Audit.Client.AuditLog.Context[Session.SessionId].ChartSummary
                        .AllergyAdded(allergyForAudit.PersonId, allergyForAudit.UniqueId, chartPersonName, allergyForAudit.Description, dataTrail);
                }
            }

            //// Perform conflicting DUR duplicate check
            IDrugUtilizationReviewEngine durEngine = CreateService<IDrugUtilizationReviewEngine>();
            try
            {
                var durAllergyCriteriaCollection = new List<DURAllergyCriteria>();

                if (newAllergies != null)
                {
                    // Criteria come from the master items (ingredients for a type 2 combo) using
                    // their legacy type ids, paired with the request's PersonId, which was checked
                    // against the session above.
                    foreach (var allergyItem in newAllergies)
                    {
                        var durAllergyCriteria = new DURAllergyCriteria
                        {
                            AllergyId = allergyItem.AllergyId,
                            AllergyTypeId = allergyItem.LegacyAllergyTypeId,
                            PersonId = patientAllergyAddRequest.PatientAllergy.PersonId
                        };

                        durAllergyCriteriaCollection.Add(durAllergyCriteria);
                    }
                }

                DURPreferences durPreferences = durEngine.GetDURPreferences();

                // result may still hold the empty CheckForDuplicate result; it is overwritten here
                // as a success with no message plus the interaction problems found.
                result.SuccessFlag = true;
                result.ResponseMessage = string.Empty;
                result.DrugInteractionProblems = durEngine.PerformAllergyToDrugCheck(durAllergyCriteriaCollection, durPreferences).ToArray();
            }
            finally
            {
                if (durEngine != null)
                {
                    ((IDisposable)durEngine).Dispose();
                }
            }

            return result;
        }

        /// <summary>
        /// Deletes one allergy by UniqueId for the session's patient. Missing delete permission
        /// returns silently, so the caller gets no error.
        /// </summary>
        public void Delete(Guid patientAllergyId, string reason)
        {
            if (!Session.User.HasPermission(
                iFXLight.PermissionSets.PermissionType.Delete, 
                iFXLight.PermissionSets.PermissionTokenType.Zero, 
                iFXLight.PermissionSets.PermPos.AllergyMaintenance))
                return;

            var patientAllergyFullName = string.Empty;
            var allergy = default(Contract.ClinicalChart.PatientAllergy);

            // The patient name and the allergy are taken from the cached chart before the delete,
            // because the reload below drops the row and the audit and event calls need its
            // fields.
            var chart = Session.GetContext<ClinicalContext>().Chart;
            if (chart != null)
            {
                if (chart.Person != null)
                {
                    patientAllergyFullName = iFXLight.Formatter.Formatter.ToFullName(chart.Person.LastName, chart.Person.FirstName, chart.Person.MiddleName);
                }

                if (chart.Allergies != null)
                {
                    // SingleOrDefault yields null when the id is not cached and throws if two
                    // cached rows share it.
                    allergy = chart.Allergies.Where(pa => pa.UniqueId == patientAllergyId).SingleOrDefault();
                }
            }

            using (var transaction = iFXLight.Data.SmartTransactionManager.Begin())
            {

                using (var patientAllergyDataAccess = CreateService<IPatientAllergyDataAccess>())
                {
                    // The delete is scoped to the session's PersonId as well as the allergy id.
                    patientAllergyDataAccess.Delete(Session.GetContext<MobileContext>().PersonId, patientAllergyId,transaction.Id);
                }

                // Must follow the delete in the same transaction: if the row can still be read,
                // PatientSafetyException is thrown before Commit is reached.
                this.PerformPatientSafetyDeleteCheck(patientAllergyId, transaction.Id);

                transaction.Commit();
            }

            var dao = new ClinicalChartDataAccess();
            Session.GetContext<ClinicalContext>().Chart = dao.GetClinicalChart(Session.GetContext<ClinicalContext>().Chart, ChartSection.Allergies);

            Session.GetContext<MobileContext>().ConfirmationItemType =
                ConfirmationItemType.Allergy;

            var confirmationMessage = new List<ConfirmationMessage>();

            // The item is marked non-selectable because it no longer exists; the description is
            // filled only when the cached copy was found.
            var patientAllergyMessage = new ConfirmationMessage()
            {
                ConfirmationAction = ConfirmationAction.Delete,
                ItemId = patientAllergyId,
                ItemSelectable = false
            };

            if (allergy != null)
                patientAllergyMessage.ItemDescription = allergy.Description;

            confirmationMessage.Add(patientAllergyMessage);

            Session.GetContext<MobileContext>().ConfirmationMessages = confirmationMessage;

            // When the allergy was not in the cached chart, no audit entry or significant event is
            // written. The audit trail appends the user's reason as a "reason" field.
            if (allergy != null)
            {
                var dataTrail = GalraNo.Audit.Client.DataTrailHelper.ToDataTrail(allergy, GalraNo.Audit.Client.OmitType.AllergyTrail);
                GalraNo.Audit.Client.AuditLog.Context[Session.SessionId].ChartSummary
                    .AllergyRemoved(allergy.PersonId, allergy.UniqueId, patientAllergyFullName, allergy.Description, dataTrail.Concat(new[] { new DataTrail { Field = "reason", NewValue = reason } }).ToArray());

                GalraNo.SigEvents.SigEventClient.Context[Session.SessionId].ChartSummary
                    .AllergyDeleted(
                        allergy.AllergyId,
                        allergy.PersonId,
                        allergy.EncounterId,
                        allergy.AllergyTypeId,
                        allergy.RxnDesc,
                        allergy.DateOnset.ToShortDateString(),
                        allergy.AllergyComment ,
                        allergy.DateResolved.ToShortDateString(),
                        allergy.AuditId);
            }
        }

        /// <summary>
        /// Saves an edited allergy after checking permission, patient match and ownership, then
        /// records the field-level differences in the audit log.
        /// </summary>
        public void Update(PatientAllergyMobile patientAllergy)
        {
            // Missing update permission returns silently, like Delete.
            if (!Session.User.HasPermission(
                iFXLight.PermissionSets.PermissionType.Update, 
                iFXLight.PermissionSets.PermissionTokenType.Zero, 
                iFXLight.PermissionSets.PermPos.AllergyMaintenance))
                return;

            int includeResolved = iFXLight.Cache.PreferenceHelper.GetUserPreference<Int32>(0, "INCLUDE_RESOLVED_AllERGIES",
                Session.User.EnterpriseId, Session.User.PracticeId,
                Session.User.UserId);

            if (patientAllergy == null)
                throw new InvalidDataException("PatientAllergy is Null");

            var sessionPersonId = Session.GetContext<MobileContext>().PersonId;

            if (patientAllergy.PersonId != sessionPersonId)
                throw new ApplicationException("PersonId in session doesn't match PersonId in Allergy to be updated");

            var chartAllergies = Session.GetContext<ClinicalContext>().Chart.Allergies;
            // The allergy must already be in the cached chart for the session's patient, which
            // also ensures the prevAllergy lookup below finds a row.
            if (chartAllergies == null || !chartAllergies.Any(pa => pa.UniqueId == patientAllergy.UniqueId && pa.PersonId == sessionPersonId))
                throw new ApplicationException("Allergy to be updated does not belong to the patient in session");

            var allergy = patientAllergy.MapUp<PatientAllergyMobile, Contract.ClinicalChart.PatientAllergy>();

            using (var transaction = iFXLight.Data.SmartTransactionManager.Begin())
            {
                using (var patientAllergyDataAccess = CreateService<IPatientAllergyDataAccess>())
                {
                    patientAllergyDataAccess.Update(allergy, transaction.Id);
                }

                // Reads the updated row back inside the transaction and compares it with what was
                // sent, before Commit.
                this.PerformPatientSafetyComparison(allergy, transaction.Id);

                transaction.Commit();
            }

            Session.GetContext<MobileContext>().ConfirmationItemType =
                ConfirmationItemType.Allergy;

            var confirmationMessage = new ConfirmationMessage()
            {
                ConfirmationAction = ConfirmationAction.Update,
                ItemDescription = patientAllergy.Description,
                ItemId = patientAllergy.UniqueId,
                ItemSelectable = true
            };

            var confirmationMessages = new List<ConfirmationMessage>();
            confirmationMessages.Add(confirmationMessage);

            // The message object stays referenced after this assignment, so the ItemSelectable
            // change further down still reaches the list stored in the session.
            Session.GetContext<MobileContext>().ConfirmationMessages =
                confirmationMessages;

            // The previous values must be read from the cached chart before the reload below
            // replaces it; reading afterwards would compare the new row with itself and produce an
            // empty trail.
            var prevAllergy = Session.GetContext<ClinicalContext>().Chart.Allergies.Where(pa => pa.UniqueId == allergy.UniqueId).SingleOrDefault();

            // Clear transient attributes for registration of changes
            allergy.LocationName = string.Empty;
            allergy.ProviderName = string.Empty;
            // The difference is computed as previous compared to new, and its trail is passed to
            // whichever audit call follows.
            var difference = GalraNo.Audit.Client.DataTrailHelper.ToDataTrail(prevAllergy.CompareTo(allergy));

            var dao = new ClinicalChartDataAccess();
            Session.GetContext<ClinicalContext>().Chart = dao.GetClinicalChart(Session.GetContext<ClinicalContext>().Chart, ChartSection.Allergies);

            var chartPersonName = iFXLight.Formatter.Formatter.ToFullName(Session.GetContext<ClinicalContext>().Chart.Person.LastName, Session.GetContext<ClinicalContext>().Chart.Person.FirstName, Session.GetContext<ClinicalContext>().Chart.Person.MiddleName);

            // A non-MinValue DateResolved means this update resolves the allergy: it is logged as
            // resolved, raises a resolved significant event, and hides the item from selection
            // when the user preference excludes resolved allergies.
            if (patientAllergy.DateResolved != DateTime.MinValue)
            {
                if (includeResolved == 0)
                {
                    confirmationMessage.ItemSelectable = false;
                }

                GalraNo.Audit.Client.AuditLog.Context[Session.SessionId].ChartSummary
                    .AllergyResolved(patientAllergy.PersonId, patientAllergy.UniqueId, chartPersonName, patientAllergy.Description, difference.ToArray());

                GalraNo.SigEvents.SigEventClient.Context[Session.SessionId].ChartSummary
                    .AllergyResolved(patientAllergy.PersonId, patientAllergy.EncounterId, patientAllergy.Description);
            }
            else
            {
                GalraNo.Audit.Client.AuditLog.Context[Session.SessionId].ChartSummary
                    .AllergyModified(patientAllergy.PersonId, patientAllergy.UniqueId, chartPersonName, patientAllergy.Description, difference.ToArray());
            }
        }

        /// <summary>
        /// Marks the given allergies as reviewed, reloads the chart's allergy section, and leaves
        /// one confirmation message.
        /// </summary>
        public void ReviewAll(IEnumerable<Guid> uniqueIds)
        {
            using (var patientAllergyDataAccess = CreateService<IPatientAllergyDataAccess>())
            {
                patientAllergyDataAccess.ReviewAll(uniqueIds);
            }

            var dao = new ClinicalChartDataAccess();
            Session.GetContext<ClinicalContext>().Chart = dao.GetClinicalChart(Session.GetContext<ClinicalContext>().Chart, ChartSection.Allergies);

            var confirmationMessages = new List<ConfirmationMessage>();

            Session.GetContext<MobileContext>().ConfirmationItemType =
                ConfirmationItemType.Allergy;

            var confirmationMessage = new ConfirmationMessage();

            // With exactly one id, the message names that allergy, looking up its description in
            // the reloaded chart; with zero or several ids, a generic non-selectable message with
            // Guid.Empty is used.
            if (uniqueIds.Count() == 1)
            {
                confirmationMessage.ConfirmationAction = ConfirmationAction.ReviewedAll;
                confirmationMessage.ItemDescription = Session.GetContext<ClinicalContext>().Chart.Allergies.Where(al => al.UniqueId == uniqueIds.FirstOrDefault()).FirstOrDefault().Description;
                confirmationMessage.ItemId = uniqueIds.FirstOrDefault();
                confirmationMessage.ItemSelectable = true;
            }
            else
            {
                confirmationMessage.ConfirmationAction = ConfirmationAction.ReviewedAllAllergies;
                confirmationMessage.ItemDescription = "All allergies reviewed";
                confirmationMessage.ItemId = Guid.Empty;
                confirmationMessage.ItemSelectable = false;
            }

            confirmationMessages.Add(confirmationMessage);

            Session.GetContext<MobileContext>().ConfirmationMessages =
                confirmationMessages;
        }

        /// <summary>
        /// Creates audit of the ignored or user-overridden drug to allergy interaction. 
        /// </summary>
        /// <param name="allergyId">The id of the allergy.</param>
        /// <param name="reasonText">Reason selected for the ignored or overridden drug.</param>
        /// <returns>The id of Dur Allergy Audit.</returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public Guid CreateDURAllergyCancelAudit(string allergyId, string reasonText)
        {
            // The transaction and engine are disposed after the return value is captured, and
            // Commit runs first, so the returned audit id refers to a saved audit.
            using (iFXLight.Data.SmartTransaction transaction = iFXLight.Data.SmartTransactionManager.Begin())
            using (IDrugUtilizationReviewEngine durEngine = CreateService<IDrugUtilizationReviewEngine>())
            {
                Guid auditId = durEngine.CreateDURAllergyCancelAudit(Session.GetContext<MobileContext>().PersonId, allergyId, reasonText, transaction.Id);
                transaction.Commit();
                return auditId;
            }
        }

        /// <summary>
        /// Creates DurAudits for the generic conflicts associated with the allergy being checked.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public DURAuditInformation CreateDURAudit(IEnumerable<DrugInteractionProblem> problemList)
        {
            DURAuditInformation durAuditInformation = null;

            using (iFXLight.Data.SmartTransaction transaction = iFXLight.Data.SmartTransactionManager.Begin())
            using (IDrugUtilizationReviewEngine durEngine = CreateService<IDrugUtilizationReviewEngine>())
            {

                // Audits are written for the whole problem list under one transaction and
                // committed together.
                durAuditInformation = durEngine.CreateDURAudit(problemList, transaction.Id);
                transaction.Commit();
                return durAuditInformation;
            }
        }

        /// <summary>
        /// Returns the override reasons stored for the session's provider, read without a
        /// transaction.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<string> GetAuditOverrideList()
        {
            IEnumerable<string> allergyAuditList = null;
            Guid providerId = Session.GetContext<MobileContext>().ProviderId;
            using (IDrugUtilizationReviewEngine durEngine = CreateService<IDrugUtilizationReviewEngine>())
            {
                allergyAuditList = durEngine.GetAuditOverrideList(providerId);
            }

            return allergyAuditList;
        }

        /// <summary>
        /// Returns the provider's saved delete reasons and any pending confirmation messages.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public PatientAllergyDeleteReasonResultMobile GetReasonsByProviderId()
        {
            var reasonResult = new PatientAllergyDeleteReasonResultMobile();

            IEnumerable<string> reasons = null;
            Guid providerId = Session.GetContext<MobileContext>().ProviderId;

            using (IPatientAllergyDataAccess dataAccess = CreateService<IPatientAllergyDataAccess>())
            {
                reasons = dataAccess.GetReasonsByProviderId(providerId);
            }


            // SuccessFlag is true only when pending confirmation messages were handed back and
            // cleared; it says nothing about whether reasons were found.
            reasonResult.SuccessFlag = false;
            reasonResult.Comments = reasons;

            if (Session.GetContext<MobileContext>().ConfirmationMessages != null)
            {
                reasonResult.ConfirmationMessages = Session.GetContext<MobileContext>().ConfirmationMessages;
                Session.GetContext<MobileContext>().ConfirmationMessages = null;
                reasonResult.SuccessFlag = true;
            }
             
            return reasonResult; 
        }

        /// <summary>
        /// Stores a new delete reason for the session's provider and queues a non-selectable
        /// confirmation showing the reason text.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public void AddAllergyDeletionReason(string reason)
        {
            Guid providerId = Session.GetContext<MobileContext>().ProviderId;

            using (IPatientAllergyDataAccess dataAccess = CreateService<IPatientAllergyDataAccess>())
            {
                dataAccess.AddAllergyDeletionReason(providerId, reason);
            }

            Session.GetContext<MobileContext>().ConfirmationItemType =
                ConfirmationItemType.Allergy;

            // new Guid() equals Guid.Empty, so the message is not tied to any allergy.
            var patientAllergyMessage = new ConfirmationMessage()
            {
                ConfirmationAction = ConfirmationAction.Add,
                ItemDescription = reason,
                ItemId = new Guid(),
                ItemSelectable = false
            };

            
            var confirmationMessage = new List<ConfirmationMessage>();

            confirmationMessage.Add(patientAllergyMessage);

            Session.GetContext<MobileContext>().ConfirmationMessages = confirmationMessage;
        }

        /// <summary>
        /// Called by MapDown for each matched allergy; a null mapped detail is returned unchanged.
        /// </summary>
        private PatientAllergyMobile CompleteDetail(PatientAllergyMobile detail, Contract.ClinicalChart.PatientAllergy allergy, PatientEncounter encounter)
        {
            if (detail != null)
            {
                if (encounter != null)
                {
                    // Same read-only rule as GetSummary: another practice's allergy or a locked
                    // encounter cannot be edited.
                    detail.IsReadOnly = (detail.PracticeId != Session.User.PracticeId || encounter.LockedIndicator);
                    detail.EncounterDate = encounter.EncounterTimestamp;
                }

                // Names are resolved from the list cache; SingleOrDefault gives null when no
                // provider or location matches and throws if the cache holds duplicates.
                detail.ProviderName = iFXLight.Cache.ListCache.Lists.Providers
                    .Where(pl => pl.ProviderId == allergy.ProviderId)
                    .Select(pl => pl.Description).SingleOrDefault();
                detail.LocationName = iFXLight.Cache.ListCache.Lists.Locations
                    .Where(ll => ll.LocationId == allergy.LocationId)
                    .Select(ll => ll.LocationName).SingleOrDefault();
            }

            return detail;
        }

        /// <summary>
        /// Reads the row by UniqueId within the open transaction so the uncommitted write is
        /// visible, then passes the in-memory copy and the stored copy to PatientSafetyCheck.Check.
        /// </summary>
        private void PerformPatientSafetyComparison(Contract.ClinicalChart.PatientAllergy cachedAllergy, Guid smartTransactionid)
        {
            Contract.ClinicalChart.PatientAllergy DBAllergy = null;

            using (IPatientAllergyDataAccess patientAllergyDataAccess = CreateService<IPatientAllergyDataAccess>())
            {
                DBAllergy = patientAllergyDataAccess.GetByUniqueId(cachedAllergy.UniqueId, smartTransactionid);
            }

            iFXLight.Core.PatientSafetyCheck.Check(cachedAllergy, DBAllergy);
        }

        private void PerformPatientSafetyDeleteCheck(Guid patientAllergyId, Guid smartTransactionid)
        {
            using (IPatientAllergyDataAccess patientAllergyDataAccess = CreateService<IPatientAllergyDataAccess>())
            {
                // Any row still readable after the delete counts as a failed delete and aborts the
                // operation before commit.
                if (patientAllergyDataAccess.GetByUniqueId(patientAllergyId, smartTransactionid) != null)
                {
                    throw new iFXLight.Core.PatientSafetyException(
                        "Delete operation failed for patient allergy id '" + patientAllergyId.ToString() + "'");
                }
            }
        }

        /// <summary>
        /// Checks in two passes. First, any chart allergy, whether resolved, type 6 or on any
        /// encounter, whose description matches a new item ignoring case in the current culture
        /// returns at once with "Duplicate Allergy - name". Otherwise, new items whose AllergyId
        /// matches an active, non-type-6 allergy on the same encounter are joined into the message;
        /// for example, two matches A and B give "A, B". An empty message means no duplicate.
        /// </summary>
        private PatientAllergyAddResultMobile CheckForDuplicate(IEnumerable<Contract.AllergyMaster.AllergyMaster> newAllergies, Guid allergyEncounterId)
        {
            var result = new PatientAllergyAddResultMobile();

            //// get the existing allergies
            //// this data list should be from the chart context      
            var patientEncounter = Session.GetContext<Contract.EHR.ClinicalContext>().Chart;

            // Check Typed Allergies
            foreach (var currentAllergies in patientEncounter.Allergies)
            {
                foreach (var newAllergy in newAllergies )
                {
                    if (String.Compare(newAllergy.Description, currentAllergies.Description, StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        result.SuccessFlag = false;
                        result.ResponseMessage = "Duplicate Allergy - " + newAllergy.Description;
                        return result;
                    }
                }
            }

            // The encounter join drops allergies whose encounter is not in the cached chart, so
            // only active rows on the target encounter are compared.
            var allergySet = (from pa in patientEncounter.Allergies
                              from enc in (from e in patientEncounter.Encounters where e.EncounterId == pa.EncounterId select e).DefaultIfEmpty()
                              where enc != null && pa.AllergyTypeId != 6 && pa.DateResolved == DateTime.MinValue && pa.EncounterId == allergyEncounterId
                              select pa);

            if (allergySet.Count() > 0)
            {
                foreach (var allergy in newAllergies)
                {
                    var duplicate = allergySet.Where(a => a.AllergyId == allergy.AllergyId).FirstOrDefault();
                    if (duplicate != null)
                    {
                        // A separator is added only after the first match, so the list has no
                        // leading comma.
                        if (!String.IsNullOrEmpty(result.ResponseMessage))
                        {
                            result.ResponseMessage = result.ResponseMessage + ", ";
                        }
                        result.ResponseMessage = result.ResponseMessage + duplicate.Description;
                    }
                }
            }
            return result;
        }
    }
}

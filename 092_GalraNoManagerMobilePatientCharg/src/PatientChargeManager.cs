/*
 * Serves the mobile charge-entry screens: it lists a patient's procedures from the cached clinical
 * chart, prices new charges from service item data, and saves them against an encounter, creating
 * that encounter or marking it billable when needed. Reads go through the session's
 * ClinicalContext chart. Writes run inside SmartTransactionManager transactions, and the affected
 * chart section is reloaded into the session afterward so that later reads see the change. Saving
 * a charge leaves confirmation messages in the MobileContext. Add moves those messages into its
 * result and then clears them, so the messages describe only the current add.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

using RenvoVo.Server;

using GalraNo.Audit.Client;

using GalraNo.Contract.Audit.Common;
using GalraNo.Contract.ClinicalChart;
using GalraNo.Contract.Mobile;
using GalraNo.Contract.Mobile.ClinicalChart;
using GalraNo.Contract.Mobile.UserTimeZone;
using GalraNo.Contract.ModifierMaster;
using GalraNo.Contract.ProcedureMaster;

using GalraNo.DataAccess.ClinicalChart;
using GalraNo.DataAccess.Mobile.UserTimeZone;

using GalraNo.Engine.Modifiers;
using GalraNo.Engine.PatientHistory;
using GalraNo.Engine.ProcedureCharge;
using GalraNo.Engine.ServiceItem;

using GalraNo.iFX.Cache;
using GalraNo.iFX.Core;
using GalraNo.iFX.Data;
using GalraNo.iFX.Formatter;
using GalraNo.iFX.PermissionSets;

using PatientProcedure = GalraNo.Contract.Mobile.ClinicalChart.PatientProcedure;

namespace GalraNo.Manager.Mobile.PatientCharge
{
    [IntranetServiceBehavior]
    public class PatientChargeManager : ServiceBase, IPatientChargeManager
    {
    #region "Public methods"

        /// <summary>
        /// The Disposed guard means a second Dispose call does not reach the base class again.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public override void Dispose()
        {
            if(!Disposed) 
                base.Dispose();
        }

        /// <summary>
        /// Returns a lazy query over the cached chart, so the filters and the cache lookups run
        /// only when the caller enumerates the result.
        /// </summary>
        public IEnumerable<PatientProcedureListing> GetSummary(bool showAllMyRecords, Guid selectedLocationId)
        {
            ClinicalChart chartDetails = Session.GetContext<GalraNo.Contract.EHR.ClinicalContext>().Chart;
            IEnumerable<GalraNo.Contract.ClinicalChart.PatientProcedure> patientProcedureListing = chartDetails.Procedures;
            
            // Guid.Empty means no location filter, so procedures from every location are kept.
            if (selectedLocationId != Guid.Empty)
            {
                patientProcedureListing = patientProcedureListing.Where(p => p.LocationId == selectedLocationId);
            }

            // When the flag is true, only procedures whose ProviderId matches the current mobile
            // provider are kept. The provider id is read from the session for each item at
            // enumeration time, not captured here.
            if(showAllMyRecords)
            {
                patientProcedureListing = patientProcedureListing.Where(p => p.ProviderId == Session.GetContext<MobileContext>().ProviderId);
            }

            IEnumerable<PatientProcedureListing> result = this.GetPatientProcedures(patientProcedureListing);

            return result;
        }

        /// <summary>
        /// Same mapping as GetSummary, but over every procedure in the cached chart with no
        /// location or provider filter.
        /// </summary>
        public IEnumerable<PatientProcedureListing> GetPatientProcedures()
        {
            ClinicalChart chartDetails = Session.GetContext<GalraNo.Contract.EHR.ClinicalContext>().Chart;
            IEnumerable<GalraNo.Contract.ClinicalChart.PatientProcedure> procedures = chartDetails.Procedures;
            IEnumerable<PatientProcedureListing> result = this.GetPatientProcedures(procedures);
            return result;
        }

        /// <summary>
        /// Maps each chart procedure to a listing row and resolves display names from ListCache.
        /// Because Select is deferred, the lookups run once per row each time the result is
        /// enumerated. SingleOrDefault gives null when there is no match and throws if the cache
        /// holds two matching entries. Diagnosis descriptions must match on both the code and its
        /// code library. The expired flags, however, look up ICD9Codes by code id alone and take
        /// the first match.
        /// </summary>
        private IEnumerable<PatientProcedureListing> GetPatientProcedures(IEnumerable<GalraNo.Contract.ClinicalChart.PatientProcedure> procedures)
        {
            IEnumerable<PatientProcedureListing> result = procedures.Select<GalraNo.Contract.ClinicalChart.PatientProcedure, PatientProcedureListing>(p => new PatientProcedureListing
            {
                UniqId = p.UniqId,
                ServiceItemId = p.ServiceItemId,
                ServiceDate = p.ServiceDate,                
                ServiceItemDesc = p.ServiceItemDesc,
                Cpt4CodeId = p.Cpt4CodeId,
                EncounterId = p.EncounterId,
                EncTimestamp = p.EncTimestamp,
                EncounterTimeZoneAbbreviation = p.EncounterTimeZoneAbbreviation,
                ProviderId = p.ProviderId,
                ProviderName = ListCache.Lists.Providers.Where(tmpProv => tmpProv.ProviderId == p.ProviderId).Select(tmpProv => tmpProv.Description).SingleOrDefault(),
                Diagnosis1CodeId = p.DiagnosisCodeId1,
                Diagnosis1Description = ListCache.Lists.DiagnosisCodes.Where(diag => diag.CodeId == p.DiagnosisCodeId1 && diag.CodeLibraryId == p.DiagnosisCodeLibId1).Select(diag => diag.Description).SingleOrDefault(),
                Diagnosis2CodeId = p.DiagnosisCodeId2,
                Diagnosis2Description = ListCache.Lists.DiagnosisCodes.Where(diag => diag.CodeId == p.DiagnosisCodeId2 && diag.CodeLibraryId == p.DiagnosisCodeLibId2).Select(diag => diag.Description).SingleOrDefault(),
                Diagnosis3CodeId = p.DiagnosisCodeId3,
                Diagnosis3Description = ListCache.Lists.DiagnosisCodes.Where(diag => diag.CodeId == p.DiagnosisCodeId3 && diag.CodeLibraryId == p.DiagnosisCodeLibId3).Select(diag => diag.Description).SingleOrDefault(),
                Diagnosis4CodeId = p.DiagnosisCodeId4,
                Diagnosis4Description = ListCache.Lists.DiagnosisCodes.Where(diag => diag.CodeId == p.DiagnosisCodeId4 && diag.CodeLibraryId == p.DiagnosisCodeLibId4).Select(diag => diag.Description).SingleOrDefault(),
                LocationId = p.LocationId,                
                LocationName = ListCache.Lists.Locations.Where(tmpLoc => tmpLoc.LocationId == p.LocationId).Select(tmpLoc => tmpLoc.LocationName).SingleOrDefault(),
                Diagnosis1Expired = this.GetExpiredDiagonosis(ListCache.Lists.ICD9Codes.Where(diag => diag.ICD9CodeId == p.DiagnosisCodeId1).FirstOrDefault(), p.EncTimestamp),
                Diagnosis2Expired = this.GetExpiredDiagonosis(ListCache.Lists.ICD9Codes.Where(diag => diag.ICD9CodeId == p.DiagnosisCodeId2).FirstOrDefault(), p.EncTimestamp),
                Diagnosis3Expired = this.GetExpiredDiagonosis(ListCache.Lists.ICD9Codes.Where(diag => diag.ICD9CodeId == p.DiagnosisCodeId3).FirstOrDefault(), p.EncTimestamp),
                Diagnosis4Expired = this.GetExpiredDiagonosis(ListCache.Lists.ICD9Codes.Where(diag => diag.ICD9CodeId == p.DiagnosisCodeId4).FirstOrDefault(), p.EncTimestamp)
            });
            return result;
        }

        /// <summary>
        /// An unknown code (null) is never reported as expired. Otherwise the code counts as valid
        /// only when the encounter time falls within EffectiveDate..ExpiryDate, with both ends
        /// inclusive. An encounter one day after ExpiryDate returns true, while one exactly on
        /// ExpiryDate returns false.
        /// </summary>
        private bool GetExpiredDiagonosis(ICD9Code code, DateTime encounterDate)
        {
            if (code == null)
            {
                return false;
            }
            else
            {
                if (encounterDate >= code.EffectiveDate && encounterDate <= code.ExpiryDate)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Persists each procedure in its own transaction, then refreshes the chart's Procedures
        /// section and writes one audit entry per procedure. An empty or null list is rejected up
        /// front with an ArgumentException.
        /// </summary>
        public ClinicalChartResultMobile Add(List<PatientProcedure> patientProcedures)
        {
            if (patientProcedures == null ||patientProcedures.Count < 1)
            {
                throw new ArgumentException("PatientChargeManager.Add: " + Resources.ExceptionPatientProcedureRequired);
            }

            ClinicalChartResultMobile result = new ClinicalChartResultMobile();

            // Without the CreateClinicalDocument permission, the result comes back as created
            // here: nothing is saved, and Succeeded is never set by this method.
            if (!Session.User.HasPermission(PermissionType.Token, PermissionTokenType.Weak, PermPos.CreateClinicalDocument))
            {
                return result;
            }

            foreach (var patientProcedure in patientProcedures)
            {
                // Each procedure gets its own transaction, so procedures handled in earlier
                // iterations stay committed if a later one fails or returns early.
                using (var smartTran = SmartTransactionManager.Begin())
                {
                    try
                    {
                        // The encounter must already be in the cached chart. Single throws when no
                        // encounter, or more than one, has this id.
                        PatientEncounter patientEncounter = Session.GetContext<GalraNo.Contract.EHR.ClinicalContext>().Chart.Encounters.Single(en => en.EncounterId == patientProcedure.EncounterId);
                        if (patientProcedure.EncounterId == System.Guid.Empty || patientEncounter == null)
                        {
                            throw new ApplicationException(String.Format(System.Globalization.CultureInfo.CurrentUICulture, Resources.ExceptionEncounterNotAvailable));
                        }

                        // A charge needs a billable encounter, so the encounter's flag is switched
                        // on and saved in the same transaction before the charge is added.
                        if (!patientEncounter.BillableIndicator)
                        {
                            using (var patientHistoryEngine = CreateService<IPatientHistoryEngine>())
                            {
                                patientEncounter.BillableIndicator = true;

                                var updateResult = patientHistoryEngine.Update(patientEncounter, smartTran.Id);
                                if (!updateResult.Succeeded)
                                {
                                    // The in-memory encounter object is cached in the chart, so
                                    // the flag is put back to false to keep it in step with the
                                    // rolled-back database state.
                                    patientEncounter.BillableIndicator = false;
                                    SmartTransactionManager.Rollback(smartTran.Id);
                                    return result;
                                }
                            }
                        }

                        // Prices the procedure, expands it into the rows its service item data
                        // calls for, saves them, and queues confirmation messages in the
                        // MobileContext.
                        FillInSimInformation(patientProcedure, patientEncounter, smartTran.Id);                        
                        
                        SmartTransactionManager.Commit(smartTran.Id);
                    }
                    catch (Exception)
                    {
                        SmartTransactionManager.Rollback(smartTran.Id);
                        throw;
                    }
                }
            }

            // Messages are taken only when they were left by procedure saves and the list is
            // non-empty. Either way they are cleared next, so they cannot carry over into a later
            // call.
            if (Session.GetContext<GalraNo.Contract.Mobile.MobileContext>().ConfirmationItemType == ConfirmationItemType.Procedure && Session.GetContext<GalraNo.Contract.Mobile.MobileContext>().ConfirmationMessages != null && Session.GetContext<GalraNo.Contract.Mobile.MobileContext>().ConfirmationMessages.Any())
            {
                result.ConfirmationMessages = Session.GetContext<GalraNo.Contract.Mobile.MobileContext>().ConfirmationMessages;
            }
            Session.GetContext<GalraNo.Contract.Mobile.MobileContext>().ConfirmationItemType = ConfirmationItemType.None;
            Session.GetContext<GalraNo.Contract.Mobile.MobileContext>().ConfirmationMessages = new List<ConfirmationMessage>();
            result.Succeeded = true;
            GalraNo.DataAccess.ClinicalChart.ClinicalChartDataAccess chartDataAccess = new GalraNo.DataAccess.ClinicalChart.ClinicalChartDataAccess();
            // Reloads only the Procedures section of the session chart, so the next GetSummary
            // call sees the new rows.
            Session.GetContext<GalraNo.Contract.EHR.ClinicalContext>().Chart = chartDataAccess.GetClinicalChart(Session.GetContext<GalraNo.Contract.EHR.ClinicalContext>().Chart, GalraNo.DataAccess.ClinicalChart.ChartSection.Procedures);
            string personName = Formatter.ToFullName(Session.GetContext<GalraNo.Contract.EHR.ClinicalContext>().Chart.Person.LastName, Session.GetContext<GalraNo.Contract.EHR.ClinicalContext>().Chart.Person.FirstName, Session.GetContext<GalraNo.Contract.EHR.ClinicalContext>().Chart.Person.MiddleName);
            // FillInSimInformation assigns UniqId on the caller's objects, so each audit entry
            // carries the last id generated for that procedure.
            AuditAddProcedure(patientProcedures, personName);
            return result;
        }

        /// <summary>
        /// Commit is called whatever the engine reports; the return value is the engine's Succeeded
        /// flag.
        /// </summary>
        public bool DeleteEncounter(System.Guid personId, System.Guid encounterId)
        {
            using (var patientHistoryEngine = CreateService<IPatientHistoryEngine>())
            {
                bool retVal;
                using (var smartTran = SmartTransactionManager.Begin())
                {
                    ClinicalChartResult delResult = patientHistoryEngine.Delete(personId, encounterId);
                    retVal = delResult.Succeeded;
                    SmartTransactionManager.Commit(smartTran.Id);
                }
                return retVal;
            }
        }

        /// <summary>
        /// A null encounter returns false without touching the transaction or the cached chart.
        /// </summary>
        public bool UpdateEncounter(PatientEncounter patientEncounter)
        {
            bool retVal = false;

            if (patientEncounter == null)
            {
                return retVal;
            }

            using (var patientHistoryEngine = CreateService<IPatientHistoryEngine>())
            {
                using (var smartTran = SmartTransactionManager.Begin())
                {
                    ClinicalChartResult result = patientHistoryEngine.Update(patientEncounter, smartTran.Id);
                    retVal = result.Succeeded;
                    SmartTransactionManager.Commit(smartTran.Id);
                }
            }
            
            GalraNo.DataAccess.ClinicalChart.ClinicalChartDataAccess chartDataAccess = new GalraNo.DataAccess.ClinicalChart.ClinicalChartDataAccess();
            // Reloads the Encounters section so the session chart reflects the saved encounter.
            Session.GetContext<GalraNo.Contract.EHR.ClinicalContext>().Chart = chartDataAccess.GetClinicalChart(Session.GetContext<GalraNo.Contract.EHR.ClinicalContext>().Chart, GalraNo.DataAccess.ClinicalChart.ChartSection.Encounters);
            return retVal;
        }

        /// <summary>
        /// Reads the encounter, then replaces its timestamp with the same moment shifted into the
        /// encounter's stored time zone. The matching abbreviation is set alongside it for display.
        /// </summary>
        public PatientEncounter GetPatientEncounter(System.Guid encounterId)
        {
            PatientEncounter result;
            using (var patientHistoryEngine = CreateService<IPatientHistoryEngine>())
            {
                result = patientHistoryEngine.GetEncounter(encounterId);
            }

            using (ITimeZoneSettingsDataAccess timeZoneSettingsDataAccess = this.CreateService<ITimeZoneSettingsDataAccess>())
            {
                TimeZoneAdjustedDateTime timeZoneAdjustedDateTime = timeZoneSettingsDataAccess.GetTimeZoneAdjustedDateTime(result.EncounterTimestamp, result.EncounterTimestampTimeZone);
                result.EncounterTimestamp = timeZoneAdjustedDateTime.DateTime;
                result.TimeZoneAbbreviation = timeZoneAdjustedDateTime.TimeZoneAbbreviation;
            }

            return result;
        }

        /// <summary>
        /// Builds priced, unsaved procedure rows for the requested procedure masters, one per
        /// master. The only database write it may make is creating a new encounter. Location and
        /// encounter time are echoed from the request into the result.
        /// </summary>
        public NewPatientChargeResult GetNewPatientCharge(PatientChargeNewRequest newChargeRequest)
        {
            var result = new NewPatientChargeResult() { ClinicalChartResult = new ClinicalChartResult(), PatientProcedures = new List<PatientProcedure>(), LocationId=newChargeRequest.LocationId, LocationName=newChargeRequest.LocationName, EncTimestamp=newChargeRequest.EncTimestamp };

            if (!this.Session.User.HasPermission(PermissionType.Token, PermissionTokenType.Weak, PermPos.CreateClinicalDocument))
            {
                // Without permission, the result comes back empty, and Succeeded on the
                // ClinicalChartResult stays unset by this method.
                return result;
            }

            using (var smartTran = SmartTransactionManager.Begin())
            {
                try
                {
                    // Returns the cached encounter for a given id, or adds a new one inside this
                    // transaction when the request has no encounter id.
                    var patientEncounter = this.GetEncounterDetails(newChargeRequest, smartTran.Id);
                    if (patientEncounter == null)
                    {
                        throw new ApplicationException(String.Format(System.Globalization.CultureInfo.CurrentUICulture, Resources.ExceptionEncounterNotAvailable));
                    }

                    result.EncounterId = patientEncounter.EncounterId;

                    foreach (ProcedureMaster procedureMaster in newChargeRequest.Procedures)
                    {
                        PatientProcedure patientProcedure = this.CreateNewCreatePatientProcedure(newChargeRequest, procedureMaster, patientEncounter);                        
                        this.GetSimDetailsForProcedure(patientProcedure, patientEncounter, result);
                        // A pricing error, such as a missing place of service, makes the method
                        // return before Commit and before the chart refresh. The rows priced
                        // before that point are still included in the result.
                        if (result.ClinicalChartResult.Errors != null && result.ClinicalChartResult.Errors.Any())
                        {
                            return result;
                        }

                        result.PatientProcedures.Add(patientProcedure);
                    }

                    // Commit is needed because GetEncounterDetails may have added an encounter in
                    // this transaction.
                    SmartTransactionManager.Commit(smartTran.Id);
                }
                catch (Exception)
                {
                    SmartTransactionManager.Rollback(smartTran.Id);
                    throw;
                }
            }

            GalraNo.DataAccess.ClinicalChart.ClinicalChartDataAccess chartDataAccess = new GalraNo.DataAccess.ClinicalChart.ClinicalChartDataAccess();
            // Reloads the Encounters section because a new encounter may have been created above.
            Session.GetContext<GalraNo.Contract.EHR.ClinicalContext>().Chart = chartDataAccess.GetClinicalChart(Session.GetContext<GalraNo.Contract.EHR.ClinicalContext>().Chart, GalraNo.DataAccess.ClinicalChart.ChartSection.Encounters);
            result.ClinicalChartResult.Succeeded = true;
            return result;
        }

        public IEnumerable<ModifierMaster> GetModifiers()
        {
            using (var modifierMaster = CreateService<IModifierMasterEngine>())
            {
                IEnumerable<ModifierMaster> result = null;
                result = modifierMaster.GetModifiers();
                return result;
            }
        }

    #endregion

    #region "Private methods"

        /// <summary>
        /// Copies pricing from the first non-null service item entry onto the procedure. A
        /// missing-place-of-service failure becomes an error on the result instead of an exception;
        /// any other exception is rethrown.
        /// </summary>
        private void GetSimDetailsForProcedure(PatientProcedure patientProcedure, PatientEncounter patientEncounter, NewPatientChargeResult result)
        {
            using (var serviceItemEngine = CreateService<IServiceItemEngine>())
            {
                // A missing place of service is returned as an error result instead of being thrown to the client.
                IEnumerable<GalraNo.Contract.ServiceItem.Sim> simDetails = null;
                try
                {
                    simDetails = serviceItemEngine.GetSimInfo(patientProcedure.MapUp<PatientProcedure, GalraNo.Contract.ClinicalChart.PatientProcedure>(), patientEncounter);
                }
                catch (Exception e)
                {
                    // The engine's failure is recognised only by its message prefix, so this
                    // branch depends on that resource text staying the same.
                    if (e.Message.StartsWith(GalraNo.Engine.ServiceItem.Resources.ExceptionMissingPosValue))
                    {
                        result.ClinicalChartResult.Succeeded = false;
                        result.ClinicalChartResult.Errors = new List<string>() { Resources.ExceptionPosRequired };
                        return;
                    }
                    else
                    {
                        throw;
                    }
                }

                if (simDetails != null && simDetails.Count() > 0)
                {
                    // Null entries are dropped before the first entry is chosen.
                    var tmpSimDetails = simDetails.Where(s => s != null).ToList();
                    var sim = tmpSimDetails.First();
                    // Full pricing is copied only when no entry is a group member. Units is 1 from
                    // CreateNewCreatePatientProcedure, so a price of 80 gives an Amount of 80.
                    // When group members exist, only the place of service is taken here; per-item
                    // pricing happens when the charge is saved in FillInSimInformation.
                    if (!tmpSimDetails.Exists(s => s.SimGroupMember))
                    {
                        patientProcedure.UnitFee = sim.Price;
                        patientProcedure.Amount = patientProcedure.UnitFee * patientProcedure.Units;
                        patientProcedure.PlaceOfService = sim.PlaceOfService;
                        patientProcedure.ServiceItemDesc = sim.Description;
                        patientProcedure.Cpt4CodeId = sim.CPT4Code;
                        patientProcedure.ModifierId1 = sim.ModifierId1;
                        patientProcedure.ModifierId2 = sim.ModifierId2;
                    }
                    else
                    {
                        patientProcedure.PlaceOfService = sim.PlaceOfService;
                    }
                }
            }
        }

        /// <summary>
        /// Fills a new procedure from the session user, the mobile context, the request and the
        /// encounter. ServiceDate is set to the encounter time, and the payer is the encounter's
        /// Cob1PayerId. Units starts at 1, and pricing fields are left for
        /// GetSimDetailsForProcedure.
        /// </summary>
        private PatientProcedure CreateNewCreatePatientProcedure(PatientChargeNewRequest newChargeRequest, ProcedureMaster procedureMaster, PatientEncounter patientEncounter)
        {
            PatientProcedure patientProcedure = new PatientProcedure()
            {
                EnterpriseId = Session.User.EnterpriseId,
                PracticeId = Session.User.PracticeId,
                PersonId = Session.GetContext<GalraNo.Contract.Mobile.MobileContext>().PersonId,
                ProviderId = Session.GetContext<GalraNo.Contract.Mobile.MobileContext>().ProviderId,
                ProviderName = Session.GetContext<GalraNo.Contract.Mobile.MobileContext>().Provider != null
                                    ? Session.GetContext<GalraNo.Contract.Mobile.MobileContext>().Provider.Description
                                    : null,

                SourceProductId = Session.ProductId.ToString(),
                LocationId = newChargeRequest.LocationId,
                LocationName = newChargeRequest.LocationName,
                EncounterId = patientEncounter.EncounterId,
                EncTimestamp = patientEncounter.EncounterTimestamp,
                ServiceDate = patientEncounter.EncounterTimestamp,
                PayerId = patientEncounter.Cob1PayerId,
                ServiceItemId = procedureMaster.ServiceItemId,
                Cpt4CodeId = procedureMaster.CPT4CodeId,
                ServiceItemDesc = procedureMaster.ServiceItemDescription,
                Units = 1
            };

            return patientProcedure;
        }

        private PatientEncounter GetEncounterDetails(PatientChargeNewRequest newChargeRequest, Guid transactionId)
        {
            PatientEncounter patientEncounter;
            // Guid.Empty in the request means a new encounter must be created, which requires the
            // CreateEncounter operation permission.
            if (newChargeRequest.EncounterId == System.Guid.Empty)
            {
                if (!Session.User.OperationAllowed((long)GalraNo.iFX.PermissionSets.PermissionOperations.CreateEncounter))
                {
                    throw new ApplicationException(Resources.ExceptionEncounterAddPermsDenied);
                }

                patientEncounter = new PatientEncounter()
                {
                    PersonId = Session.GetContext<GalraNo.Contract.Mobile.MobileContext>().PersonId,
                    RenderingProviderId = Session.GetContext<GalraNo.Contract.Mobile.MobileContext>().ProviderId,
                    LocationId = newChargeRequest.LocationId,
                    ClinicalIndicator = true,
                    EncounterTimestamp = newChargeRequest.EncTimestamp
                };

                using (var patientHistoryEngine = this.CreateService<IPatientHistoryEngine>())
                {
                    // The engine's returned encounter replaces the local one, so the caller
                    // receives what Add hands back, including its EncounterId.
                    patientEncounter = patientHistoryEngine.Add(this.Session.GetContext<GalraNo.Contract.Mobile.MobileContext>().PersonId, patientEncounter, false, transactionId);
                }
            }
            else
            {
                // An existing encounter must be in the cached chart; Single throws otherwise.
                patientEncounter = Session.GetContext<GalraNo.Contract.EHR.ClinicalContext>().Chart.Encounters.Single(en => en.EncounterId == newChargeRequest.EncounterId);
            }

            return patientEncounter;
        }

        /// <summary>
        /// Expands one requested procedure into one row per service item entry. Every row is given
        /// a fresh UniqId. Group-member entries also overwrite the item, quantity, price and coding
        /// fields.
        /// </summary>
        private void FillInSimInformation(PatientProcedure patientProcedure, PatientEncounter patientEncounter, Guid smartTransactionId)
        {
            using (var serviceItemEngine = CreateService<IServiceItemEngine>())
            {                
                IEnumerable<GalraNo.Contract.ServiceItem.Sim> simDetails = serviceItemEngine.GetSimInfo(patientProcedure.MapUp<PatientProcedure, GalraNo.Contract.ClinicalChart.PatientProcedure>(), patientEncounter);
                var createdProcedures = new List<GalraNo.Contract.ClinicalChart.PatientProcedure>();   
                
                using (var patientProcedureChargeEngine = CreateService<IProcedureChargeEngine>())
                {
                    foreach (var sim in simDetails)
                    {
                        // The same procedure object is reused for every entry, and each mapped
                        // snapshot in createdProcedures gets the UniqId assigned in its own
                        // iteration.
                        patientProcedure.UniqId = System.Guid.NewGuid();
                        if (sim.SimGroupMember)
                        {                            
                            patientProcedure.ServiceItemId = sim.ServiceItemId;
                            patientProcedure.Units = sim.DefQuantity;
                            patientProcedure.UnitFee = sim.Price;
                            patientProcedure.Amount = patientProcedure.UnitFee * patientProcedure.Units;

                            patientProcedure.PlaceOfService = sim.PlaceOfService; 
                            patientProcedure.ServiceItemDesc = sim.Description;
                            patientProcedure.Cpt4CodeId = sim.CPT4Code;
                            patientProcedure.ModifierId1 = sim.ModifierId1;
                            patientProcedure.ModifierId2 = sim.ModifierId2;
                        }

                        var diagnosisCodeLibId = patientProcedureChargeEngine.GetDiagnosisCodeLibId(patientProcedure);
                        // A non-empty code library id is applied only to the diagnosis slots that
                        // hold a code.
                        if (diagnosisCodeLibId != System.Guid.Empty)
                        {
                            PopulateDiagnosisCodeLibId(patientProcedure, diagnosisCodeLibId);
                        }
                        createdProcedures.Add(patientProcedure.MapUp<PatientProcedure, GalraNo.Contract.ClinicalChart.PatientProcedure>());
                    }
                    
                    // All rows are mapped before any is saved. They are then added in the caller's
                    // transaction so that FillConfirmation can read them back by UniqId.
                    foreach (var item in createdProcedures)
                    {
                        patientProcedureChargeEngine.Add(item, smartTransactionId);
                    }

                    FillConfirmation(createdProcedures, ConfirmationAction.Add, smartTransactionId);
                }
            }
        }


        /// <summary>
        /// Sets the library id for each of the eight diagnosis slots that has a code, and sets
        /// Guid.Empty for blank or null slots. For example, codes in slots 1 and 3 only give slots
        /// 1 and 3 the library id and leave the rest Empty.
        /// </summary>
        private void PopulateDiagnosisCodeLibId(PatientProcedure procedure, Guid diagnosisCodeLibId)
        {
            procedure.DiagnosisCodeLibId1 = !String.IsNullOrEmpty(procedure.DiagnosisCodeId1) ? diagnosisCodeLibId : System.Guid.Empty;
            procedure.DiagnosisCodeLibId2 = !String.IsNullOrEmpty(procedure.DiagnosisCodeId2) ? diagnosisCodeLibId : System.Guid.Empty;
            procedure.DiagnosisCodeLibId3 = !String.IsNullOrEmpty(procedure.DiagnosisCodeId3) ? diagnosisCodeLibId : System.Guid.Empty;
            procedure.DiagnosisCodeLibId4 = !String.IsNullOrEmpty(procedure.DiagnosisCodeId4) ? diagnosisCodeLibId : System.Guid.Empty;
            procedure.DiagnosisCodeLibId5 = !String.IsNullOrEmpty(procedure.DiagnosisCodeId5) ? diagnosisCodeLibId : System.Guid.Empty;
            procedure.DiagnosisCodeLibId6 = !String.IsNullOrEmpty(procedure.DiagnosisCodeId6) ? diagnosisCodeLibId : System.Guid.Empty;
            procedure.DiagnosisCodeLibId7 = !String.IsNullOrEmpty(procedure.DiagnosisCodeId7) ? diagnosisCodeLibId : System.Guid.Empty;
            procedure.DiagnosisCodeLibId8 = !String.IsNullOrEmpty(procedure.DiagnosisCodeId8) ? diagnosisCodeLibId : System.Guid.Empty;
        }

        /// <summary>
        /// Builds one confirmation message per procedure after checking that the stored record
        /// matches. Any procedure messages already in the MobileContext are put in front of the new
        /// ones, so messages from several saves pile up until Add clears them.
        /// </summary>
        private void FillConfirmation(IEnumerable<GalraNo.Contract.ClinicalChart.PatientProcedure> procedures, ConfirmationAction type, Guid smartTransactionId)
        {
            var confirmationMessages = new List<ConfirmationMessage>(16);
            foreach (var procedure in procedures)
            {
                var message = new ConfirmationMessage()
                {
                    ConfirmationAction = type,
                    ItemDescription = procedure.ServiceItemDesc,
                    ItemId = procedure.UniqId,
                    ItemSelectable = true
                };

                // A delete is checked by confirming that the stored record is flagged deleted. Any
                // other action compares the cached procedure with the stored one.
                if(type == ConfirmationAction.Delete)
                {
                    PerformPatientSafetyComparisonForDelete(procedure.UniqId, smartTransactionId);

                    // User can not select a procedure to delete, so disable the checkbox.
                    message.ItemSelectable = false;
                }
                else
                {
                    PerformPatientSafetyComparison(procedure, smartTransactionId);
                }

                confirmationMessages.Add(message);
            }

            var existingMessages = Session.GetContext<GalraNo.Contract.Mobile.MobileContext>().ConfirmationItemType == ConfirmationItemType.Procedure ? Session.GetContext<GalraNo.Contract.Mobile.MobileContext>().ConfirmationMessages : null;
            if (existingMessages != null)
            {
                confirmationMessages.InsertRange(0, existingMessages);
            }

            Session.GetContext<GalraNo.Contract.Mobile.MobileContext>().ConfirmationItemType = ConfirmationItemType.Procedure;
            Session.GetContext<GalraNo.Contract.Mobile.MobileContext>().ConfirmationMessages = confirmationMessages;
        }

        /// <summary>
        /// Reads the procedure inside the given transaction and throws PatientSafetyException
        /// unless its DeleteIndicator is set.
        /// </summary>
        private void PerformPatientSafetyComparisonForDelete(System.Guid identifier, Guid smartTransactionId)
        {
            GalraNo.Contract.ClinicalChart.PatientProcedure dbProcedure;
            using (var patientProcedureDataAccess = CreateService<IPatientProcedureDataAccess>())
            {
                dbProcedure = patientProcedureDataAccess.GetByUniqueId(identifier, smartTransactionId);
            }

            if(!dbProcedure.DeleteIndicator)
            {
                throw new PatientSafetyException("Delete operation failed for patient procedure id '" + identifier.ToString() + "'");
            }
        }

        /// <summary>
        /// Reads back the procedure saved within the same transaction, so the uncommitted row is
        /// visible, and lets PatientSafetyCheck compare it with the in-memory version.
        /// </summary>
        private void PerformPatientSafetyComparison(GalraNo.Contract.ClinicalChart.PatientProcedure cachedProcedure, Guid smartTransactionId)
        {
            GalraNo.Contract.ClinicalChart.PatientProcedure dbProcedure;
            using (var patientProcedureDataAccess = CreateService<IPatientProcedureDataAccess>())
            {
                dbProcedure = patientProcedureDataAccess.GetByUniqueId(cachedProcedure.UniqId, smartTransactionId);
            }

            PatientSafetyCheck.Check(cachedProcedure, dbProcedure);
        }

        /// <summary>
        /// Writes one ProcedureAdded entry per procedure into the session's audit context, with all
        /// fields captured through DataTrailHelper using OmitType.Everything.
        /// </summary>
        private void AuditAddProcedure(List<PatientProcedure> patientProcedures, string personName)
        {
            foreach (var procedure in patientProcedures)
            {
                DataTrail[] data = DataTrailHelper.ToDataTrail(procedure, OmitType.Everything);
                AuditLog.Context[this.Session.SessionId].ChartSummary.ProcedureAdded(this.Session.GetContext<GalraNo.Contract.Mobile.MobileContext>().PersonId, procedure.UniqId, personName, procedure.ServiceItemDesc, data);
            }
        }

    #endregion
    }
}

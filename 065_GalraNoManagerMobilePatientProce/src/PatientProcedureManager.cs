/*
 * Manages a patient's procedures for a mobile client. It reads settings, a quick-pick list, a
 * summary list and one procedure's detail, taking the chart from the session's ClinicalContext. It
 * adds, updates and deletes procedures inside a SmartTransaction, then rereads the chart into the
 * session. Each write calls FillConfirmation while the transaction is still open; it runs a
 * patient safety check against the stored record and leaves confirmation messages in
 * MobileContext. Add and GetSummary return those messages and clear them, so messages left by
 * Update or Delete come back on the next GetSummary. GetNewPatientProcedure builds an unsaved
 * draft, creating an encounter when none is given, and reloads encounters so that Add can later
 * find that encounter in the session chart.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using GalraNo.Audit.Client;
using GalraNo.Contract.Audit.Common;
using GalraNo.Contract.ClinicalChart;
using GalraNo.Contract.EHR;
using GalraNo.Contract.Mobile;
using GalraNo.Contract.Mobile.ClinicalChart;
using GalraNo.Contract.OrganizationalUnits;
using GalraNo.Contract.ProcedureMaster;
using GalraNo.Contract.ServiceItem;
using GalraNo.DataAccess.ClinicalChart;
using GalraNo.DataAccess.ProcedureMaster;
using GalraNo.Engine.ProcedureCharge;
using GalraNo.Engine.OrganizationalUnits;
using GalraNo.Engine.PatientHistory;
using GalraNo.Engine.ServiceItem;
using GalraNo.iFX.Cache;
using GalraNo.iFX.Contract;
using GalraNo.iFX.Core;
using GalraNo.iFX.Data;
using GalraNo.iFX.PermissionSets;
using RenvoVo.Server;
using GalraNo.DataAccess.ServiceCategoryMaster;
using GalraNo.iFX.Formatter;

namespace GalraNo.Manager.Mobile.PatientProcedure
{
    /// <summary>
    /// Holds no fields of its own; all state lives in the session contexts (MobileContext for
    /// person, provider, location and confirmations, ClinicalContext for the cached chart).
    /// </summary>
    [IntranetServiceBehavior]
    public class PatientProcedureManager : ServiceBase, IPatientProcedureManager
    {
        /// <summary>
        /// Returns early when already disposed, so repeated Dispose calls reach the base only once.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public override void Dispose()
        {
            if (Disposed) return;
            base.Dispose();
        }

        /// <summary>
        /// Builds the settings from the mobile context and user permissions; a missing location or
        /// provider yields Guid.Empty and empty strings instead of failing, and UseDentalProc is
        /// always false.
        /// </summary>
        public PatientProcedureSettings GetSettings()
        {
            var pLocation = Session.GetContext<MobileContext>().Location;
            var pProvider = Session.GetContext<MobileContext>().Provider;

            var settings = new PatientProcedureSettings
            {
                UseDentalProc = false,
                CurrentLocationId = pLocation != null ? pLocation.LocationId : Guid.Empty,
                CurrentLocationName = pLocation != null ? pLocation.LocationName : string.Empty,
                CurrentProviderName = pProvider != null ? pProvider.Description : string.Empty,
                AddAllowed = Session.User.HasPermission(PermissionType.Create, PermissionTokenType.ModuleFunctional, PermPos.Procedure),
                DeleteAllowed = Session.User.HasPermission(PermissionType.Delete, PermissionTokenType.ModuleFunctional, PermPos.Procedure),
                ViewAllowed = Session.User.HasPermission(PermissionType.Read, PermissionTokenType.ModuleFunctional, PermPos.Procedure),
                UpdateAllowed = Session.User.HasPermission(PermissionType.Update, PermissionTokenType.ModuleFunctional, PermPos.Procedure)
            };

            // Locations come from the user's practice, not from the mobile context's current
            // location.
            using (var engine = CreateService<IOrganizationalUnitsEngine>())
                settings.Locations = engine.GetUserLocations(Session.User.PracticeId);

            // Categories are looked up by the provider id held in the mobile context.
            using (var dataAccess = CreateService<IServiceCategoryMasterDataAccess>())
                settings.ServiceItemCategories = dataAccess.Get(Session.GetContext<MobileContext>().ProviderId);

            return settings;
        }

        /// <summary>
        /// Passes the location, the current user id and the fixed arguments 25 and 180 straight to
        /// the data access and returns its result unchanged.
        /// </summary>
        public IEnumerable<ProcedureMaster> GetQuickPickSummary(Guid locationId)
        {
            using (var dataAccess = CreateService<IProcedureMasterDataAccess>())
                return dataAccess.GetTopNPerformed(locationId, Session.User.UserId, 25, 180);
        }

        public PatientProcedureSummary GetSummary()
        {
            // Works only on the chart cached in the session; no database read happens here, so the
            // list is as fresh as the last reload of the chart.
            Contract.ClinicalChart.ClinicalChart summary = null;
            summary = Session.GetContext<ClinicalContext>().Chart;
            // The group join with DefaultIfEmpty followed by the null filter keeps only procedures
            // whose encounter is in the chart, so a procedure whose EncounterId matches no
            // encounter is left out. Rows are sorted newest encounter first.
            var procedures =
                (from m in summary.Procedures
                    join e in summary.Encounters on m.EncounterId equals e.EncounterId into temp
                    from t in temp.DefaultIfEmpty()
                    where t != null
                    orderby t.EncounterTimestamp descending
                    select m.MapDown<Contract.ClinicalChart.PatientProcedure, Contract.Mobile.ClinicalChart.PatientProcedure>(d =>
                    {
                        if (d != null)
                        {
                            // A procedure is read-only when it belongs to another practice or its
                            // encounter is locked.
                            if (t != null)
                                d.IsReadOnly = d.PracticeId != Session.User.PracticeId || t.LockedIndicator;

                            // SingleOrDefault gives null when no cached provider matches the
                            // encounter's rendering provider, and throws if more than one entry
                            // matches.
                            d.ProviderName =
                                ListCache.Lists.Providers.Where(pl => pl.ProviderId == t.RenderingProviderId)
                                    .Select(pl => pl.Description)
                                    .SingleOrDefault();

                            // Same lookup for the location name, keyed by the encounter's
                            // location; null when not cached.
                            d.LocationName =
                                ListCache.Lists.Locations.Where(ll => ll.LocationId == t.LocationId)
                                    .Select(ll => ll.LocationName)
                                    .SingleOrDefault();
                        }

                        return d;
                    }));

            // The query is deferred and runs at ToArray; only the id, service item and timestamp
            // reach each listing, so the names and read-only flag set above are not returned here.
            var result = new PatientProcedureSummary
            {
                PatientProcedureListings = procedures.Select(m => new PatientProcedureListing
                {
                    UniqId = m.UniqId,
                    ServiceItemId = m.ServiceItemId,
                    ServiceItemDesc = m.ServiceItemDesc,
                    EncTimestamp = m.EncTimestamp
                }).ToArray()
            };

            // Messages are returned only for the simple confirmation type and only when the list
            // is non-empty.
            if (Session.GetContext<MobileContext>().ConfirmationItemType == ConfirmationItemType.SimpleConfirmationType &&
                Session.GetContext<MobileContext>().ConfirmationMessages != null &&
                Session.GetContext<MobileContext>().ConfirmationMessages.Any())
            {
                result.ConfirmationMessages = Session.GetContext<MobileContext>().ConfirmationMessages;
            }

            // Always resets the confirmation state, so pending messages are shown once and then
            // dropped whether or not they were returned.
            Session.GetContext<MobileContext>().ConfirmationItemType = ConfirmationItemType.None;
            Session.GetContext<MobileContext>().ConfirmationMessages = new List<ConfirmationMessage>();

            // Builds the patient name from the chart's person and records a view audit entry for
            // the mobile context's person.
            var useName = Formatter.ToFullName(Session.GetContext<ClinicalContext>().Chart.Person.LastName, Session.GetContext<ClinicalContext>().Chart.Person.FirstName, Session.GetContext<ClinicalContext>().Chart.Person.MiddleName);
            AuditLog.Context[this.Session.SessionId].ChartSummary.ProcedureViewAll(Session.GetContext<MobileContext>().PersonId, useName);

            return result;
        }

        /// <summary>
        /// Runs the same join as GetSummary, restricted to one UniqId, and also fills UnitFee.
        /// Returns null when the id is not in the chart or its encounter is missing.
        /// </summary>
        public Contract.Mobile.ClinicalChart.PatientProcedure GetDetail(Guid uniqId)
        {
            Contract.ClinicalChart.ClinicalChart summary = null;
            summary = Session.GetContext<ClinicalContext>().Chart;
            var procedures =
                (from m in summary.Procedures.Where(m => m.UniqId == uniqId)
                    join e in summary.Encounters on m.EncounterId equals e.EncounterId into temp
                    from t in temp.DefaultIfEmpty()
                    where t != null
                    orderby t.EncounterTimestamp descending
                    select m.MapDown<Contract.ClinicalChart.PatientProcedure, Contract.Mobile.ClinicalChart.PatientProcedure>(d =>
                    {
                        if (d != null)
                        {
                            if (t != null)
                                d.IsReadOnly = d.PracticeId != Session.User.PracticeId || t.LockedIndicator;

                            d.ProviderName =
                                ListCache.Lists.Providers.Where(pl => pl.ProviderId == t.RenderingProviderId)
                                    .Select(pl => pl.Description)
                                    .SingleOrDefault();

                            d.LocationName =
                                ListCache.Lists.Locations.Where(ll => ll.LocationId == t.LocationId)
                                    .Select(ll => ll.LocationName)
                                    .SingleOrDefault();
                            
                            // UnitFee is derived, not stored: Amount 150 with Units 3 gives 50,
                            // and Units 0 gives 0 instead of a division error.
                            d.UnitFee = d.Units != 0 ? d.Amount / d.Units : 0;
                        }

                        return d;
                    }));

            // This audit call is the same one GetSummary makes, and it runs whether or not a
            // procedure was found.
            var useName = Formatter.ToFullName(Session.GetContext<ClinicalContext>().Chart.Person.LastName, Session.GetContext<ClinicalContext>().Chart.Person.FirstName, Session.GetContext<ClinicalContext>().Chart.Person.MiddleName);
            AuditLog.Context[this.Session.SessionId].ChartSummary.ProcedureViewAll(Session.GetContext<MobileContext>().PersonId, useName);

            return procedures.FirstOrDefault();
        }

        public ClinicalChartResultMobile Add(GalraNo.Contract.Mobile.ClinicalChart.PatientProcedure patientProcedure)
        {
            var result = new ClinicalChartResultMobile();

            // A null argument throws before the permission check.
            if (patientProcedure == null)
            {
                throw new ArgumentException("PatientProcedureManager.Add: " + Resources.ExceptionPatientProcedureRequired);
            }
            
            // Without create permission the empty result returns with Succeeded not set.
            if (!Session.User.HasPermission(PermissionType.Create, PermissionTokenType.ModuleFunctional, PermPos.Procedure))
                return result;

            // Encounter billing, charge creation and the safety checks share this transaction; the
            // early returns inside this block leave without reaching Commit.
            using (SmartTransaction tran = SmartTransactionManager.Begin())
            {
                // The encounter must already be in the session chart; one created by
                // GetNewPatientProcedure is there only because that method reloads encounters.
                Contract.ClinicalChart.PatientEncounter patientEncounter = Session.GetContext<ClinicalContext>().Chart.Encounters
                    .Where(en => en.EncounterId == patientProcedure.EncounterId)
                    .SingleOrDefault();
                
                // An empty EncounterId, or one not found in the chart, throws rather than
                // returning a failed result.
                if (patientProcedure.EncounterId == Guid.Empty || patientEncounter == null)
                {
                    throw new ApplicationException(string.Format(CultureInfo.CurrentUICulture, Resources.ExceptionEncounterNotAvailable));
                }

                // A locked encounter returns the unsucceeded result with nothing written.
                if (patientEncounter.LockedIndicator)
                    return result;

                if (!patientEncounter.BillableIndicator)
                {
                    // the encounter is not set as billable so update it to billable
                    using (var engine = CreateService<IPatientHistoryEngine>())
                    {
                        // Sets the flag on the cached session encounter object before the engine
                        // saves it, in the same transaction as the charges.
                        patientEncounter.BillableIndicator = true;

                        ClinicalChartResult result1 = engine.Update(patientEncounter, tran.Id);

                        if (!result1.Succeeded)
                        {
                            // A failed encounter update ends the call with an unsucceeded result
                            // and no charges added.
                            return result;
                        }
                    }
                }
                
                using (var engine = CreateService<IServiceItemEngine>())
                {
                    // The service item engine expands the single requested procedure into one or
                    // more items (Sim) for this encounter; each becomes its own procedure.
                    IEnumerable<Sim> sims = engine.GetSimInfo(patientProcedure.MapUp<Contract.Mobile.ClinicalChart.PatientProcedure, Contract.ClinicalChart.PatientProcedure>(),
                        patientEncounter);

                    // Stores the added procedures for the confirmation message
                    List<Contract.ClinicalChart.PatientProcedure> repository = new List<Contract.ClinicalChart.PatientProcedure>();

                    using (var engineCharge = CreateService<IProcedureChargeEngine>())
                    {
                        // The same mobile object is reused on each pass and a fresh UniqId is
                        // given to it, so every mapped copy has a distinct id.
                        foreach (var sim in sims )
                        {
                            // Assign GUID also with in the foreach loop to create different procedures for confiramtion
                            patientProcedure.UniqId = Guid.NewGuid();

                            //get group detail if exist
                            if (sim.SimGroupMember)
                            {
                                // Group members overwrite the request with the item's own values;
                                // other items keep what the client sent. Example: Price 40 and
                                // DefQuantity 2 give UnitFee 40 and Amount 80.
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

                            // Maps the object's current values into a server-side contract, so
                            // each repository entry holds that pass's id and fields.
                            repository.Add(patientProcedure.MapUp<Contract.Mobile.ClinicalChart.PatientProcedure, Contract.ClinicalChart.PatientProcedure>());
                        }

                        // Charges are written only after every item is mapped, then each one is
                        // checked against the stored record inside the still-open transaction.
                        foreach (Contract.ClinicalChart.PatientProcedure procedure in repository)
                        {
                            engineCharge.Add(procedure, tran.Id);
                        }

                        // Fill the confirmations
                        FillConfirmation(repository, ConfirmationAction.Add, tran.Id);
                    }
                }
                
                // Committed only after every charge and safety check has succeeded.
                tran.Commit();
            }
            
            // Returns the messages FillConfirmation just stored, then clears them as GetSummary
            // does.
            if (Session.GetContext<MobileContext>().ConfirmationItemType == ConfirmationItemType.SimpleConfirmationType &&
                Session.GetContext<MobileContext>().ConfirmationMessages != null &&
                Session.GetContext<MobileContext>().ConfirmationMessages.Any())
            {
                result.ConfirmationMessages = Session.GetContext<MobileContext>().ConfirmationMessages;
            }

            Session.GetContext<MobileContext>().ConfirmationItemType = ConfirmationItemType.None;
            Session.GetContext<MobileContext>().ConfirmationMessages = new List<ConfirmationMessage>();

            // Succeeded is set only here, after the commit, so every earlier return reports
            // failure.
            result.Succeeded = true;

            var chartDataAccess = new ClinicalChartDataAccess();
            // Rereads the Procedures section into the session so that later summary and detail
            // calls see the new rows.
            Session.GetContext<ClinicalContext>().Chart = chartDataAccess.GetClinicalChart(Session.GetContext<ClinicalContext>().Chart, ChartSection.Procedures);

            var useName = Formatter.ToFullName(Session.GetContext<ClinicalContext>().Chart.Person.LastName, Session.GetContext<ClinicalContext>().Chart.Person.FirstName, Session.GetContext<ClinicalContext>().Chart.Person.MiddleName);
            // After the loop, patientProcedure holds the last item's UniqId and values, so only
            // that one procedure is audited; with no items it keeps whatever the client supplied.
            DataTrail[] dataTrail = DataTrailHelper.ToDataTrail(patientProcedure, OmitType.ProcedureMasterAdd);
            AuditLog.Context[this.Session.SessionId].ChartSummary.ProcedureAdded(Session.GetContext<MobileContext>().PersonId, patientProcedure.UniqId, useName, patientProcedure.ServiceItemDesc, dataTrail);

            return result;
        }

        
        /// <summary>
        /// Returns false, without throwing, on missing permission, an unknown procedure, another
        /// practice's procedure or a locked encounter; argument null throws.
        /// </summary>
        public bool Update(GalraNo.Contract.Mobile.ClinicalChart.PatientProcedure patientProcedure)
        {
            if (patientProcedure == null)
            {
                throw new ArgumentException("PatientProcedureManager.Update: " + Resources.ExceptionPatientProcedureRequired);
            }
            
            if (!Session.User.HasPermission(PermissionType.Update, PermissionTokenType.ModuleFunctional, PermPos.Procedure))
                return false;

            bool retVal = true;

            var chart = Session.GetContext<ClinicalContext>().Chart;
            // The old procedure comes from the session chart; it is the baseline for the audit
            // diff below.
            Contract.ClinicalChart.PatientProcedure oldProcedure = chart != null && chart.Procedures != null
                ? chart.Procedures.Where(pp => pp.UniqId == patientProcedure.UniqId).SingleOrDefault()
                : null;

            if (oldProcedure == null || oldProcedure.PracticeId != Session.User.PracticeId)
                return false;

            // An encounter missing from the chart does not block the update; only a found and
            // locked one does.
            Contract.ClinicalChart.PatientEncounter oldEncounter = chart.Encounters != null
                ? chart.Encounters.Where(en => en.EncounterId == oldProcedure.EncounterId).SingleOrDefault()
                : null;

            if (oldEncounter != null && oldEncounter.LockedIndicator)
                return false;

            // Cache the procedure for the patient safety check
            Contract.ClinicalChart.PatientProcedure cachedProcedure = patientProcedure.MapUp<Contract.Mobile.ClinicalChart.PatientProcedure, Contract.ClinicalChart.PatientProcedure>();
            
            using (SmartTransaction tran = SmartTransactionManager.Begin())
            {
                using (var engine = CreateService<IProcedureChargeEngine>())
                {
                    //Update the found diagnosis codes during last save to the patient procedure
                    Guid diagnosisCodeLibId = engine.GetDiagnosisCodeLibId(patientProcedure);
                    if (diagnosisCodeLibId != Guid.Empty)
                    {
                        PopulateDiagnosisCodeLibId(cachedProcedure, diagnosisCodeLibId);                        
                    }

                    // The update and its safety check share the transaction, so a failing check
                    // ends the call before Commit.
                    engine.Update(cachedProcedure, tran.Id);

                    FillConfirmation(new List<Contract.ClinicalChart.PatientProcedure> { cachedProcedure }, ConfirmationAction.Update, tran.Id);
                }
                tran.Commit();
            }

            // clear for DataTrail audit logging
            cachedProcedure.LocationName = string.Empty;
            cachedProcedure.ProviderName = string.Empty;

            // Diffs the chart's old procedure against the written copy; the diff becomes the audit
            // trail entries.
            IEnumerable<DataTrail> auditLogInfo = DataTrailHelper.ToDataTrail(oldProcedure.CompareTo(cachedProcedure));
            
            var chartDataAccess = new ClinicalChartDataAccess();
            // Reloads the procedures section so the session chart reflects the saved change.
            Session.GetContext<ClinicalContext>().Chart = chartDataAccess.GetClinicalChart(Session.GetContext<ClinicalContext>().Chart, ChartSection.Procedures);

            // Logging to Audit
            var useName = Formatter.ToFullName(Session.GetContext<ClinicalContext>().Chart.Person.LastName, Session.GetContext<ClinicalContext>().Chart.Person.FirstName, Session.GetContext<ClinicalContext>().Chart.Person.MiddleName);
            // The audit uses the PersonId from the request object, not from the mobile context.
            AuditLog.Context[this.Session.SessionId].ChartSummary.ProcedureModified(patientProcedure.PersonId, patientProcedure.UniqId, useName, patientProcedure.ServiceItemDesc, auditLogInfo.ToArray());

            // retVal never changes, so reaching this line always returns true.
            return retVal;
        }

        /// <summary>
        /// Gives each of the eight diagnosis slots the library id only when that slot has a code,
        /// else Guid.Empty. Example: codes in slots 1 and 2 only give DiagnosisCodeLibId1 and
        /// DiagnosisCodeLibId2 the id and slots 3 to 8 Guid.Empty.
        /// </summary>
        private void PopulateDiagnosisCodeLibId(Contract.ClinicalChart.PatientProcedure procedure, Guid diagnosisCodeLibId)
        {
            procedure.DiagnosisCodeLibId1 = !string.IsNullOrEmpty(procedure.DiagnosisCodeId1) ? diagnosisCodeLibId : Guid.Empty;
            procedure.DiagnosisCodeLibId2 = !string.IsNullOrEmpty(procedure.DiagnosisCodeId2) ? diagnosisCodeLibId : Guid.Empty;
            procedure.DiagnosisCodeLibId3 = !string.IsNullOrEmpty(procedure.DiagnosisCodeId3) ? diagnosisCodeLibId : Guid.Empty;
            procedure.DiagnosisCodeLibId4 = !string.IsNullOrEmpty(procedure.DiagnosisCodeId4) ? diagnosisCodeLibId : Guid.Empty;
            procedure.DiagnosisCodeLibId5 = !string.IsNullOrEmpty(procedure.DiagnosisCodeId5) ? diagnosisCodeLibId : Guid.Empty;
            procedure.DiagnosisCodeLibId6 = !string.IsNullOrEmpty(procedure.DiagnosisCodeId6) ? diagnosisCodeLibId : Guid.Empty;
            procedure.DiagnosisCodeLibId7 = !string.IsNullOrEmpty(procedure.DiagnosisCodeId7) ? diagnosisCodeLibId : Guid.Empty;
            procedure.DiagnosisCodeLibId8 = !string.IsNullOrEmpty(procedure.DiagnosisCodeId8) ? diagnosisCodeLibId : Guid.Empty;
        }

        /// <summary>
        /// Returns a prefilled, unsaved procedure for the client to edit and later pass to Add. The
        /// only write it can make is a new encounter, when the request has no EncounterId.
        /// </summary>
        public PatientProcedureNewResult GetNewPatientProcedure(PatientProcedureNewRequest newPatientProcedureRequest)
        {
            var newPatientProcedureResult = new PatientProcedureNewResult() { ClinicalChartResult = new ClinicalChartResult() };

            // Without create permission the result returns with no procedure and a default
            // ClinicalChartResult.
            if (!Session.User.HasPermission(PermissionType.Create, PermissionTokenType.ModuleFunctional, PermPos.Procedure))
                return newPatientProcedureResult;
            using (SmartTransaction tran = SmartTransactionManager.Begin())
            {
                Contract.ClinicalChart.PatientEncounter patientEncounter = null;

                List<Contract.ClinicalChart.PatientDiagnosis> diagnosis = null;

                // An empty EncounterId means a new encounter must be created, which needs its own
                // operation permission; without it this throws.
                if (newPatientProcedureRequest.EncounterId == Guid.Empty)
                {
                    if (!Session.User.OperationAllowed(Security.OperationSecurity.CreateEncounter))
                    {
                        throw new ApplicationException(Resources.ExceptionEncounterAddPermsDenied);
                    }

                    //Create Patient Encounter that will be the current one and must be created for the procedure to be added to
                    patientEncounter = new Contract.ClinicalChart.PatientEncounter
                    {
                        PersonId = Session.GetContext<MobileContext>().PersonId,
                        RenderingProviderId = Session.GetContext<MobileContext>().ProviderId,
                        LocationId = newPatientProcedureRequest.LocationId,
                        ClinicalIndicator = true,
                        EncounterTimestamp = newPatientProcedureRequest.EncTimestamp
                    };

                    using (var peng = CreateService<IPatientHistoryEngine>())
                    {
                        // The engine's returned encounter replaces the local one, so its
                        // EncounterId comes from the saved record.
                        patientEncounter = peng.Add(Session.GetContext<MobileContext>().PersonId, patientEncounter, false, tran.Id);
                    }
                }
                else
                {
                    // Try to get the diagnosis codes from the diagnosis that was added last for this encounter
                    diagnosis =
                        Session.GetContext<ClinicalContext>().Chart.Diagnosis
                            .Where(
                                d =>
                                    d.EncounterId == newPatientProcedureRequest.EncounterId && d.DateResolved == DateTime.MinValue)
                                    .OrderByDescending(d => d.CreateTimestamp).ToList();

                    // An existing encounter must be in the session chart.
                    patientEncounter = Session.GetContext<ClinicalContext>().Chart.Encounters
                        .Where(en => en.EncounterId == newPatientProcedureRequest.EncounterId)
                        .SingleOrDefault();
                }

                // Reached when the chart has no such encounter, or when the engine returned null.
                if (patientEncounter == null)
                {
                    throw new ApplicationException(string.Format(CultureInfo.CurrentUICulture, Resources.ExceptionEncounterNotAvailable));
                }

                // Fills the draft from the user, mobile context, request and encounter; the
                // service date equals the encounter timestamp and Units starts at 1.
                newPatientProcedureResult.PatientProcedure = new GalraNo.Contract.Mobile.ClinicalChart.PatientProcedure();
                newPatientProcedureResult.PatientProcedure.EnterpriseId = Session.User.EnterpriseId;
                newPatientProcedureResult.PatientProcedure.PracticeId = Session.User.PracticeId;
                newPatientProcedureResult.PatientProcedure.PersonId = Session.GetContext<MobileContext>().PersonId; 
                newPatientProcedureResult.PatientProcedure.ProviderId = Session.GetContext<MobileContext>().ProviderId;
                newPatientProcedureResult.PatientProcedure.ProviderName = Session.GetContext<MobileContext>().Provider != null ? Session.GetContext<MobileContext>().Provider.Description : string.Empty;
                newPatientProcedureResult.PatientProcedure.SourceProductId = Session.ProductId.ToString();
                newPatientProcedureResult.PatientProcedure.LocationId = newPatientProcedureRequest.LocationId;
                newPatientProcedureResult.PatientProcedure.LocationName = newPatientProcedureRequest.LocationName;
                newPatientProcedureResult.PatientProcedure.EncounterId = patientEncounter.EncounterId;
                newPatientProcedureResult.PatientProcedure.EncTimestamp = patientEncounter.EncounterTimestamp;
                newPatientProcedureResult.PatientProcedure.ServiceDate = patientEncounter.EncounterTimestamp;
                newPatientProcedureResult.PatientProcedure.PayerId = patientEncounter.Cob1PayerId;
                newPatientProcedureResult.PatientProcedure.ServiceItemId = newPatientProcedureRequest.ProcedureMaster.ServiceItemId;
                newPatientProcedureResult.PatientProcedure.Cpt4CodeId = newPatientProcedureRequest.ProcedureMaster.CPT4CodeId;
                newPatientProcedureResult.PatientProcedure.ServiceItemDesc = newPatientProcedureRequest.ProcedureMaster.ServiceItemDescription;
                newPatientProcedureResult.PatientProcedure.Units = 1;

                // Up to four newest diagnoses fill slots 1 to 4 in order. Example: three diagnoses
                // fill slots 1 to 3 and leave slot 4 unset.
                if (diagnosis != null && diagnosis.Count > 0)
                {
                    newPatientProcedureResult.PatientProcedure.DiagnosisCodeId1 = diagnosis[0].DiagnosisCodeId;
                    if (diagnosis.Count > 1)
                    {
                        newPatientProcedureResult.PatientProcedure.DiagnosisCodeId2 = diagnosis[1].DiagnosisCodeId;
                    }
                    if (diagnosis.Count > 2)
                    {
                        newPatientProcedureResult.PatientProcedure.DiagnosisCodeId3 = diagnosis[2].DiagnosisCodeId;
                    }
                    if (diagnosis.Count > 3)
                    {
                        newPatientProcedureResult.PatientProcedure.DiagnosisCodeId4 = diagnosis[3].DiagnosisCodeId;
                    }
                }

                using (var engine = CreateService<IServiceItemEngine>())
                {
                    IEnumerable<Sim> sims = null;

                    // A missing place-of-service error, found by its message prefix, becomes a
                    // failed result with a friendly error; the return skips Commit, so a new
                    // encounter is not committed. Any other exception is rethrown.
                    try
                    {
                        sims = engine.GetSimInfo(newPatientProcedureResult.PatientProcedure.MapUp<Contract.Mobile.ClinicalChart.PatientProcedure,
                            Contract.ClinicalChart.PatientProcedure>(), patientEncounter);
                    }
                    catch (Exception ex)
                    {
                        if (ex.Message.StartsWith(GalraNo.Engine.ServiceItem.Resources.ExceptionMissingPosValue))
                        {
                            newPatientProcedureResult.ClinicalChartResult.Succeeded = false;
                            newPatientProcedureResult.ClinicalChartResult.Errors = new List<string> { Resources.ExceptionPosRequired };
                            return newPatientProcedureResult;
                        }

                        throw;
                    }

                    if (sims != null && sims.Count() > 0)
                    {
                        List<Sim> simsList = sims.Where(s => s != null).ToList();
                        Sim sim = simsList.First();

                        // With no group member, price, description, codes and modifiers come from
                        // the first item, and Amount is Price times the 1 unit. With a group, only
                        // the place of service is taken, since Add expands the group into its
                        // members.
                        if (!simsList.Exists(s => s.SimGroupMember))
                        {
                            newPatientProcedureResult.PatientProcedure.UnitFee = sim.Price;
                            newPatientProcedureResult.PatientProcedure.Amount = newPatientProcedureResult.PatientProcedure.UnitFee * newPatientProcedureResult.PatientProcedure.Units;
                            newPatientProcedureResult.PatientProcedure.PlaceOfService = sim.PlaceOfService;
                            newPatientProcedureResult.PatientProcedure.ServiceItemDesc = sim.Description;
                            newPatientProcedureResult.PatientProcedure.Cpt4CodeId = sim.CPT4Code;
                            newPatientProcedureResult.PatientProcedure.ModifierId1 = sim.ModifierId1;
                            newPatientProcedureResult.PatientProcedure.ModifierId2 = sim.ModifierId2;
                        }
                        else
                        {
                            newPatientProcedureResult.PatientProcedure.PlaceOfService = sim.PlaceOfService;
                        }
                    }
                }
                // Commits a newly created encounter, if any, with the draft left unsaved.
                tran.Commit();
            }

            var chartDataAccess = new ClinicalChartDataAccess();
            // Reloads the Encounters section so a new encounter is in the session chart before Add
            // looks it up.
            Session.GetContext<ClinicalContext>().Chart = chartDataAccess.GetClinicalChart(Session.GetContext<ClinicalContext>().Chart, ChartSection.Encounters);

            newPatientProcedureResult.ClinicalChartResult.Succeeded = true;
            return newPatientProcedureResult;
        }

        /// <summary>
        /// Soft-deletes a procedure by its UniqId. Returns false on missing permission, another
        /// practice or a locked encounter, and an empty id throws.
        /// </summary>
        public bool Delete(Guid patientProcedureId)
        {
            if (patientProcedureId == Guid.Empty)
            {
                throw new ArgumentException("PatientProcedureManager.Delete: " + Resources.ExceptionPatientProcedureIdRequired);
            }

            if (!Session.User.HasPermission(PermissionType.Delete, PermissionTokenType.ModuleFunctional, PermPos.Procedure))
                return false;

            // The patient name is built before deletion for the audit entry below; a chart without
            // a person leaves it empty.
            var patientName = String.Empty;
            Contract.ClinicalChart.PatientProcedure getPatientProcedure = null;

            var summary = Session.GetContext<ClinicalContext>().Chart;
            if (summary != null)
            {
                if (summary.Person != null)
                {
                    patientName = Formatter.ToFullName(summary.Person.LastName, summary.Person.FirstName, summary.Person.MiddleName);
                }

                if (summary.Procedures != null)
                {
                    getPatientProcedure = summary.Procedures
                          .Where(pp => pp.UniqId == patientProcedureId)
                          .SingleOrDefault();
                }
            }

            // A procedure missing from the session chart skips deletion and auditing, yet the
            // method still returns true.
            if (getPatientProcedure != null)
            {
                if (getPatientProcedure.PracticeId != Session.User.PracticeId)
                    return false;

                Contract.ClinicalChart.PatientEncounter procedureEncounter = summary.Encounters != null
                    ? summary.Encounters.Where(en => en.EncounterId == getPatientProcedure.EncounterId).SingleOrDefault()
                    : null;

                if (procedureEncounter != null && procedureEncounter.LockedIndicator)
                    return false;

                using (var engine = CreateService<IProcedureChargeEngine>())
                {
                    // The engine is created outside the transaction; the delete and its check run
                    // inside, and this block commits through the manager by id instead of
                    // tran.Commit.
                    using (SmartTransaction tran = SmartTransactionManager.Begin())
                    {
                        // Deletes by the mobile context's person id together with the procedure
                        // id.
                        engine.Delete(Session.GetContext<MobileContext>().PersonId, patientProcedureId, tran.Id);

                        // Validating patient safey comparison inside transaction
                        FillConfirmation(new List<Contract.ClinicalChart.PatientProcedure> { getPatientProcedure }, ConfirmationAction.Delete, tran.Id);

                        SmartTransactionManager.Commit(tran.Id);
                    }
                 }

                 var chartDataAccess = new ClinicalChartDataAccess();
                 // Reloads the procedures section so the deleted row drops out of later summaries.
                 Session.GetContext<ClinicalContext>().Chart = chartDataAccess.GetClinicalChart(Session.GetContext<ClinicalContext>().Chart, ChartSection.Procedures);

                // Logging to Audit
                DataTrail[] dataTrail = DataTrailHelper.ToDataTrail(getPatientProcedure, OmitType.ProcedureMasterAdd);
                AuditLog.Context[this.Session.SessionId].ChartSummary.ProcedureRemoved(getPatientProcedure.PersonId, getPatientProcedure.UniqId, patientName, getPatientProcedure.ServiceItemDesc, dataTrail);
            }

            return true;
        }

        /// <summary>
        /// Performs PatientSafety Comparison for any procedure updates
        /// </summary>
        /// <param name="cachedProcedure"></param>
        /// <param name="smartTransactionId"></param>
        private void PerformPatientSafetyComparison(Contract.ClinicalChart.PatientProcedure cachedProcedure, Guid smartTransactionId)
        {
            Contract.ClinicalChart.PatientProcedure existingProcedure= null;

            using (var service=CreateService<IPatientProcedureDataAccess>())
            {
                existingProcedure = service.GetByUniqueId(cachedProcedure.UniqId, smartTransactionId);
            }

            iFX.Core.PatientSafetyCheck.Check(cachedProcedure, existingProcedure);
        }

        /// <summary>
        /// Performs PatientSafety Comparison for a procedure delete
        /// </summary>
        /// <param name="identifier"></param>
        /// <param name="smartTransactionId"></param>
        private void PerformPatientSafetyComparisonForDelete(Guid identifier, Guid smartTransactionId)
        {
            Contract.ClinicalChart.PatientProcedure procedureRecord = null;

            using (var service = CreateService<IPatientProcedureDataAccess>())
            {
                procedureRecord = service.GetByUniqueId(identifier, smartTransactionId);
            }

            if (!procedureRecord.DeleteIndicator)
            {
                // The exception leaves the caller's transaction without a commit.
                throw new PatientSafetyException("Delete operation failed for patient procedure id '" + identifier + "'");
            }
        }

        /// <summary>
        /// Fills the confirmation instance in user session.
        /// </summary>
        /// <param name="procedures">The procedures to confirm.</param>
        /// <param name="type">The type.</param>
        /// <param name="smartTransactionId">The transaction id.</param>
        private void FillConfirmation(List<Contract.ClinicalChart.PatientProcedure> procedures, ConfirmationAction type, Guid smartTransactionId)
        {
            // Messages are collected locally and stored only after every check passes, so a
            // failing check leaves the session's earlier messages as they were.
            List<ConfirmationMessage> items = new List<ConfirmationMessage>();
            ConfirmationMessage item;

            foreach(var procedure in procedures)
            {
                item = new ConfirmationMessage
                {
                    ConfirmationAction = type,
                    ItemDescription = procedure.ServiceItemDesc,
                    ItemId = procedure.UniqId,
                    ItemSelectable = true
                };

                // Validating patient safey comparison inside transaction
                if (type == ConfirmationAction.Delete)
                {
                    PerformPatientSafetyComparisonForDelete(procedure.UniqId, smartTransactionId);
                    // Delete messages are not selectable; add and update messages keep
                    // ItemSelectable true.
                    item.ItemSelectable = false;
                }
                else
                {
                    PerformPatientSafetyComparison(procedure, smartTransactionId);
                }

                items.Add(item);
            }
            Session.GetContext<MobileContext>().ConfirmationItemType = ConfirmationItemType.SimpleConfirmationType;
            // Replaces any earlier list rather than appending, so only the latest operation's
            // messages are pending.
            Session.GetContext<MobileContext>().ConfirmationMessages = items;
        }
    }
}

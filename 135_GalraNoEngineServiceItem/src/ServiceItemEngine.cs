/*
 * Builds the list of priced Sim records for a patient procedure. It reads practice preferences,
 * locations and code tables from caches and everything else through data-access services.
 * GetSimInfo first fills the procedure's missing location and service date from the encounter and
 * sets its library id from preferences. It then expands the item into its group members and prices
 * each one through SetupSim. SetupSim loads the base record, applies Sim exception overrides
 * chosen by GetSimExceptionId's payer/location fallback chain, resolves the place of service and
 * picks the facility or non-facility price. The procedure object acts as shared working state: its
 * fields are assigned along the way and read by every later lookup.
 */
namespace GalraNo.Engine.ServiceItem
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;

    using GalraNo.DataAccess.ServiceItem;
    using RenvoVo.Server;
    using GalraNo.iFX.Cache;

    using DataContract = GalraNo.Contract.ServiceItem;

    /// <summary>
    /// In-process service whose operations use the base class's Session for the practice id and
    /// CreateService for data-access objects, each of which is disposed after its call.
    /// </summary>
    [InProcServiceBehavior]
    [IxlaTra]
    public class ServiceItemEngine : InProcServiceBase, IServiceItemEngine
    {
        /// <summary>
        /// No transaction scope is required for this operation. It returns one Sim per group member
        /// that has a record; when none do, it returns a one-item list from SetupSim for the
        /// procedure's current ServiceItemId.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<GalraNo.Contract.ServiceItem.Sim> GetSimInfo(GalraNo.Contract.ClinicalChart.PatientProcedure procedure, GalraNo.Contract.ClinicalChart.PatientEncounter encounter)
        {
            try
            {
                // Must run first: it requires ServiceItemId and fills LocationId and ServiceDate,
                // which the group lookup and every Sim and exception lookup read.
                this.ValidateParms(procedure, encounter);

                var sims = new List<DataContract.Sim>();

                // The library id comes from the practice preference and replaces any value the
                // caller passed; GetSimGroup and GetSim both look up by it.
                procedure.ServiceItemLibId = this.GetPracPrefSimLibId();

                // The group is copied into a list before the loop, so enumeration finishes before
                // the body overwrites procedure.ServiceItemId.
                foreach (var simGrp in new List<SimGroupMember>(this.GetSimGroup(procedure)))
                {
                    // SetupSim reads the item id from the procedure, so each member's id is
                    // written into it in turn.
                    procedure.ServiceItemId = simGrp.ServiceItemId;

                    DataContract.Sim sim = this.SetupSim(procedure);
                    // Members with no Sim record are skipped rather than failing the whole call.
                    if (sim == null)
                    {
                        continue;
                    }

                    // Each group member carries its own quantity, which becomes the default
                    // quantity, and the Sim is flagged as coming from a group.
                    sim.DefQuantity = simGrp.Quantity;
                    sim.SimGroupMember = true;
                    sims.Add(sim);
                }

                // When the group is empty, ServiceItemId still holds the caller's value, so the
                // requested item itself is priced; if members existed but none had a record, the
                // last member's id is the one used.
                if (sims.Count == 0)
                {
                    DataContract.Sim sim = this.SetupSim(procedure);
                    sims.Add(sim);
                }

                return sims;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Rejects a missing ServiceItemId and defaults an empty location and service date from the
        /// encounter, writing both into the procedure.
        /// </summary>
        private void ValidateParms(GalraNo.Contract.ClinicalChart.PatientProcedure procedure, GalraNo.Contract.ClinicalChart.PatientEncounter encounter)
        {
            if (string.IsNullOrEmpty(procedure.ServiceItemId))
            {
                throw new ApplicationException("serviceItemId is missing and is a required parameter.");
            }

            bool deriveEncounterPlaceOfService = this.GetPracPrefEncDerivePosInd();
            // Example: with the derive preference set to Y and a non-empty encounter
            // FacilityLocationId, the facility location is used; otherwise, including an empty
            // facility id, the encounter's LocationId is copied even if that is empty too.
            if (procedure.LocationId == Guid.Empty)
            {
                if (deriveEncounterPlaceOfService && encounter.FacilityLocationId != Guid.Empty)
                {
                    procedure.LocationId = encounter.FacilityLocationId;
                }
                else
                {
                    procedure.LocationId = encounter.LocationId;
                }
            }

            // MinValue is the default for an unset DateTime, so that case takes the encounter's
            // billable timestamp.
            if (procedure.ServiceDate == DateTime.MinValue)
            {
                procedure.ServiceDate = encounter.BillableTimestamp;
            }
        }

        /// <summary>
        /// Exactly one cached practice preference row must match the session's practice, else an
        /// ApplicationException is thrown; the same rule holds in GetPracPrefEncDerivePosInd.
        /// </summary>
        private Guid GetPracPrefSimLibId()
        {
            try
            {
                // Note - read from cache
                PracticePreference practPref = null;
                IEnumerable<PracticePreference> tmpPracPref = PreferenceCache.Groups.Practice.Where(s => s.PracticeId == this.Session.PracticeId);
                if (tmpPracPref.Count() != 1)
                {
                    throw new ApplicationException($"PracticePrefernce record not found or wrong count for practice_id ({this.Session.PracticeId}).");
                }

                practPref = tmpPracPref.First();

                // Get the Preference by Key
                return practPref.Preference<Guid>(PracticePreferenceKey.ProcCodeSvcItemLibId);
            }
            catch (Exception)
            {
                throw;
            }
        }

        private bool GetPracPrefEncDerivePosInd()
        {
            try
            {
                // Note - read from cache
                PracticePreference practPref = null;
                IEnumerable<PracticePreference> tmpPracPref = PreferenceCache.Groups.Practice.Where(s => s.PracticeId == this.Session.PracticeId);
                if (tmpPracPref.Count() != 1)
                {
                    throw new ApplicationException($"PracticePrefernce record not found or wrong count for practice_id ({this.Session.PracticeId}).");
                }

                practPref = tmpPracPref.First();

                // Only the exact string Y counts as true; any other value, including null or
                // lowercase y, gives false.
                string val = practPref.Preference<string>(PracticePreferenceKey.EncounterDerivePlaceOfService);
                if (val == "Y")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        private DataContract.Sim GetSim(GalraNo.Contract.ClinicalChart.PatientProcedure procedure)
        {
            try
            {
                DataContract.Sim sim = null;

                // The data-access object is cast to IDisposable so the using block disposes it,
                // and cast back to make the lookup.
                using (var svc = this.CreateService<IServiceItemDataAccess>() as IDisposable)
                {
                    // The service date is passed as both date arguments; the result is returned
                    // as-is, so it may be null when nothing matches.
                    sim = ((IServiceItemDataAccess)svc).GetSim(procedure.ServiceItemId, procedure.ServiceItemLibId, procedure.ServiceDate, procedure.ServiceDate);
                }

                return sim;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Uses a location/payer group when one exists for the library and item, fetching its
        /// members with the procedure's payer and location; otherwise it returns the plain group
        /// members.
        /// </summary>
        private IEnumerable<SimGroupMember> GetSimGroup(GalraNo.Contract.ClinicalChart.PatientProcedure procedure)
        {
            try
            {
                IEnumerable<SimGroupMember> simGrpMbr = new List<SimGroupMember>();
                using (var svc = this.CreateService<ISimGroupDataAccess>() as IDisposable)
                {
                    if (((ISimGroupDataAccess)svc).SimGroupLocationPayerExists(procedure.ServiceItemLibId, procedure.ServiceItemId))
                    {
                        simGrpMbr = ((ISimGroupDataAccess)svc).GetSimGroupLocationPayer(procedure.ServiceItemLibId, procedure.ServiceItemId, procedure.PayerId, procedure.LocationId);
                    }
                    else
                    {
                        simGrpMbr = ((ISimGroupDataAccess)svc).GetSimGroupMembers(procedure.ServiceItemLibId, procedure.ServiceItemId);
                    }
                }

                return simGrpMbr;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns null without any data access when no exception id is found; otherwise loads the
        /// exception with the service date passed twice as eight-digit yyyyMMdd text.
        /// </summary>
        private SimException GetSimException(GalraNo.Contract.ClinicalChart.PatientProcedure procedure)
        {
            try
            {
                SimException simException = null;
                var simExceptionId = this.GetSimExceptionId(procedure);
                if (simExceptionId != Guid.Empty)
                {
                    using (var svc = this.CreateService<ISimExceptionDataAccess>() as IDisposable)
                    {
                        simException = ((ISimExceptionDataAccess)svc).GetSimException(simExceptionId, procedure.ServiceItemLibId, procedure.ServiceItemId, procedure.ServiceDate.ToString("yyyyMMdd"), procedure.ServiceDate.ToString("yyyyMMdd"));
                    }
                }

                return simException;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Finds the exception id through a fallback chain in which each later step runs only while
        /// the id is still empty.
        /// </summary>
        private Guid GetSimExceptionId(GalraNo.Contract.ClinicalChart.PatientProcedure procedure)
        {
            try
            {
                Guid simExceptionId = Guid.Empty;
                // Without a payer, the location's own exception id from the list cache is used,
                // then the practice preference, and the data-access chain below is never reached.
                if (procedure.PayerId == Guid.Empty)
                {
                    // Get Location Sim Exception ID 
                    Location location = ListCache.Lists.Locations.Where(l => l.LocationId == procedure.LocationId).FirstOrDefault();
                    if (location != null)
                    {
                        simExceptionId = location.SimExceptionId;
                    }

                    // Get Practice Preference
                    if (simExceptionId == Guid.Empty)
                    {
                        simExceptionId = PreferenceCache.Groups.Practice.Where(p => p.PracticeId == this.Session.PracticeId).SingleOrDefault().Preference<Guid>(PracticePreferenceKey.SimExceptionId);
                    }

                    return simExceptionId;
                }

                // PayerId is non-empty here, so LocationId alone decides which steps run. Example:
                // with an empty LocationId, the first two lookups are skipped, the payer-only
                // default is tried, then the default for both.
                using (var svc = this.CreateService<ISimExceptionDataAccess>() as IDisposable)
                {
                    // call SP to get Sim Exception ID
                    if (procedure.PayerId != Guid.Empty && procedure.LocationId != Guid.Empty)
                    {
                        simExceptionId = ((ISimExceptionDataAccess)svc).GetSimExceptionId(
                                            this.Session.PracticeId,
                                            procedure.ProviderId,
                                            procedure.LocationId,
                                            procedure.PayerId,
                                            procedure.ServiceDate,
                                            procedure.ServiceDate);
                    }

                    if (simExceptionId == Guid.Empty && procedure.LocationId != Guid.Empty)
                    {
                        simExceptionId = ((ISimExceptionDataAccess)svc).GetDefaultPayerSimExceptionId(
                                            this.Session.PracticeId,
                                            procedure.ProviderId,
                                            procedure.LocationId,
                                            procedure.ServiceDate,
                                            procedure.ServiceDate);
                    }

                    if (simExceptionId == Guid.Empty && procedure.PayerId != Guid.Empty)
                    {
                        simExceptionId = ((ISimExceptionDataAccess)svc).GetDefaultLocationSimExceptionId(
                                            this.Session.PracticeId,
                                            procedure.ProviderId,
                                            procedure.PayerId,
                                            procedure.ServiceDate,
                                            procedure.ServiceDate);
                    }

                    // Last resort, run regardless of location or payer.
                    if (simExceptionId == Guid.Empty)
                    {
                        simExceptionId = ((ISimExceptionDataAccess)svc).GetDefaultPayerDefaultLocationSimExceptionId(
                                            this.Session.PracticeId,
                                            procedure.ProviderId,
                                            procedure.ServiceDate,
                                            procedure.ServiceDate);
                    }
                }

                return simExceptionId;
            }
            catch (Exception)
            {
                throw;
            }
        }

        [OperationBehavior(TransactionScopeRequired = false)]
        private Encounter GetEncounter(Guid encounterId)
        {
            try
            {
                Encounter enc = null;

                using (var svc = this.CreateService<IEncounterDataAccess>() as IDisposable)
                {
                    enc = ((IEncounterDataAccess)svc).GetEncounter(encounterId);
                }

                if (enc == null)
                {
                    throw new ApplicationException($"Encounter is missing for Encounter ID {encounterId}");
                }

                return enc;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// A missing cached location or an empty place of service throws an ApplicationException
        /// naming the location id.
        /// </summary>
        private static string GetLocationMstrPos(Guid locationId)
        {
            // Note - read from cache
            var loc = (from l in ListCache.Lists.Locations where l.LocationId == locationId select l).FirstOrDefault();

            string pos = null;
            if (loc != null)
            {
                pos = loc.PlaceOfService;
            }
            
            if (string.IsNullOrEmpty(pos))
            {
                throw new ApplicationException(string.Format("{0} {1}", Resources.ExceptionMissingPosValue, locationId));
            }

            return pos;
        }

        /// <summary>
        /// A place of service counts as a facility when its place_serv code-table row has
        /// Attribute1 equal to Y; no matching row yields null and so false.
        /// </summary>
        private static bool GetCodeTablesFacilityInd(string placeOfService)
        {
            string val = string.Empty;
            val = (from ct in ListCache.Lists.CodeTables
                   where ct.CodeType == "place_serv" && ct.Code == placeOfService
                   select ct.Attribute1.ToString()).FirstOrDefault();

            if (val == "Y")
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Loads the base Sim, overlays the non-empty fields of its exception, fills the place of
        /// service, then sets Price. A null Sim is returned untouched, with no exception lookup.
        /// </summary>
        private DataContract.Sim SetupSim(GalraNo.Contract.ClinicalChart.PatientProcedure procedure)
        {
            DataContract.Sim sim = null;
            try
            {
                sim = this.GetSim(procedure);

                if (sim != null)
                {
                    SimException simException = this.GetSimException(procedure);
                    if (simException != null)
                    {
                        if (!string.IsNullOrEmpty(simException.NonFacilityPrice))
                        {
                            // decimal.Parse uses the current culture and throws on non-numeric
                            // text; that exception reaches the caller.
                            sim.NonFacilityPrice = decimal.Parse(simException.NonFacilityPrice);
                        }

                        if (!string.IsNullOrEmpty(simException.FacilityPrice))
                        {
                            sim.FacilityPrice = decimal.Parse(simException.FacilityPrice);
                        }

                        if (!string.IsNullOrEmpty(simException.PlaceOfService))
                        {
                            sim.PlaceOfService = simException.PlaceOfService;
                        }

                        if (!string.IsNullOrEmpty(simException.ModifierId1))
                        {
                            sim.ModifierId1 = simException.ModifierId1;
                        }

                        if (!string.IsNullOrEmpty(simException.ModifierId2))
                        {
                            sim.ModifierId2 = simException.ModifierId2;
                        }
                    }

                    // place of service overriden
                    if (string.IsNullOrEmpty(sim.PlaceOfService))
                    {
                        // The location master value applies only when neither the Sim nor its
                        // exception supplied a place of service; that lookup throws if none
                        // exists.
                        sim.PlaceOfService = GetLocationMstrPos(procedure.LocationId);
                    }

                    bool facilityInd = GetCodeTablesFacilityInd(sim.PlaceOfService);
                    // Example: a place of service whose code-table Attribute1 is Y selects
                    // FacilityPrice, and any other code selects NonFacilityPrice. This runs after
                    // the overrides so exception prices and place of service are used.
                    sim.Price = facilityInd ? sim.FacilityPrice : sim.NonFacilityPrice;
                }
            }
            catch (Exception)
            {
                throw;
            }
            return sim;
        }
    }
}

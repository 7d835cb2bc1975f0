/*
 * Resolves pricing exceptions for service items. Four lookups query provider_practice_payers for a
 * practice and provider whose row covers both the begin and end dates, differing only in how payer
 * and location are matched: both given, default payer with a given location, a given payer with
 * the default location, or both defaults; each returns the row's sim_exception_id, or Guid.Empty
 * when none matches. GetSimException takes such an id and reads that exception's prices, place of
 * service and modifiers for one service item in a library, returning null when nothing matches.
 * Every method creates and disposes its own DatabaseClient from Settings.
 */
using GalraNo.Core;
using GalraNo.Data;
using GalraNo.iFX.Core;
using RenvoVo.Server;
using System;
using System.Data;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace GalraNo.DataAccess.ServiceItem
{
    /// <summary>
    /// Result of GetSimException; prices travel as strings read with GetString from the amt and
    /// fac_amt columns, and ExceptionId is copied from the caller's argument.
    /// </summary>
    [DataContract]
    public class SimException
    {
        [DataMember]
        public Guid ExceptionId { get; set; }

        [DataMember]
        public string PlaceOfService { get; set; }

        [DataMember]
        public string NonFacilityPrice { get; set; }

        [DataMember]
        public string FacilityPrice { get; set; }

        [DataMember]
        public string ModifierId1 { get; set; }

        [DataMember]
        public string ModifierId2 { get; set; }
    }

    [IxlaTra]
    [InProcServiceBehavior]
    public class SimExceptionDataAccess : InProcServiceBase, ISimExceptionDataAccess
    {
        private const string baseSimExceptionSql = "SELECT sim_exception_id, contract_exception_id " +
                                                   "FROM provider_practice_payers " +
                                                    "WHERE practice_id = @practiceId " +
                                                    "AND provider_id = @providerId " +
                                                    "AND eff_date <= @BeginDateOfService1 AND exp_date >= @BeginDateOfService2 " +
                                                    "AND eff_date <= @EndDateOfService1 AND exp_date >= @EndDateOfService2 ";

        /// <summary>
        /// Returns the detail of exception exceptionId for one service item in library
        /// simLibraryId, or null when no matching detail belongs to an undeleted exception; the
        /// dates are strings bound as given, with no parsing here, and WCF does not require a
        /// transaction scope for the call.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public SimException GetSimException(Guid exceptionId, Guid simLibraryId, string serviceItemId, string beginDateOfService, string endDateOfService)
        {
            try
            {
                SimException simException = null;

                using (DatabaseClient db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                {
                    // Three-table join: the detail row sie must belong to the requested exception
                    // and library, link to a service_item_mstr row sim through the same library
                    // and sim_exception_detail_id, and have a header row e in sim_exception for
                    // the same library and exception. The service item must cover the whole range,
                    // eff_date on or before the begin and exp_date on or after the end, and the
                    // header must not be marked deleted; a header whose delete_ind is NULL also
                    // fails the <> 'Y' test, because a comparison with NULL is not true in SQL.
                    string sql = "SELECT sie.amt, " + 
                                        "sie.place_of_service, " +
                                        "sie.sim_exception_id, " +
                                        "sie.fac_amt, " +
                                        "sie.modifier_1, " +
                                        "sie.modifier_2 " +
                                 "FROM sim_exception_detail sie, service_item_mstr sim, sim_exception e " +
                                 "WHERE sie.sim_exception_id = @exceptionId " +
                                 "AND sie.service_item_lib_id = @simLibraryId " +
                                 "AND sie.service_item_lib_id = sim.service_item_lib_id " +
                                 "AND sie.sim_exception_detail_id = sim.sim_exception_detail_id " +
                                 "AND sie.service_item_lib_id = e.service_item_lib_id " +
                                 "AND sie.sim_exception_id = e.sim_exception_id " +
                                 "AND sim.service_item_id = @serviceItemId " +
                                 "AND (sim.eff_date <= @beginDateOfService AND sim.exp_date >= @endDateOfService) " +
                                 "AND e.delete_ind <> 'Y'";

                    using (SmartDataReader reader = new SmartDataReader(sql, db, new SmartParam("@exceptionId", exceptionId),
                                                                                 new SmartParam("@simLibraryId", simLibraryId),
                                                                                 new SmartParam("@serviceItemId", serviceItemId),
                                                                                 new SmartParam("@beginDateOfService", beginDateOfService),
                                                                                 new SmartParam("@endDateOfService", endDateOfService)))
                    {
                        // Only the first matching row is used; with no ORDER BY, the database
                        // decides which row comes first when several details match.
                        if (reader.Read())
                        {
                            simException = new SimException();
                            // ExceptionId comes from the argument and equals sie.sim_exception_id
                            // because the WHERE clause filters on it; amt becomes NonFacilityPrice
                            // and fac_amt becomes FacilityPrice.
                            simException.ExceptionId = exceptionId;
                            simException.NonFacilityPrice = reader["amt"].GetString();
                            simException.FacilityPrice = reader["fac_amt"].GetString();
                            simException.PlaceOfService = reader["place_of_service"].GetString();
                            simException.ModifierId1 = reader["modifier_1"].GetString();
                            simException.ModifierId2 = reader["modifier_2"].GetString();
                        }
                    }
                }

                return simException;
            }
            catch (Exception)
            {
                // A bare throw rethrows any failure, such as a database error, with its stack
                // trace intact; the using blocks have already disposed the reader and client.
                throw;
            }
        }

        /// <summary>
        /// Finds the exception id assigned to this exact payer and location for the practice and
        /// provider, or Guid.Empty when no row covers both dates.
        /// </summary>
        public Guid GetSimExceptionId(string practiceId, Guid providerId, Guid locationId, Guid payerId, DateTime beginDateOfService, DateTime endDateOfService)
        {
            try
            {
                Guid simExceptionId = Guid.Empty;

                using (DatabaseClient db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                {
                    // Both dates must fall inside the row's eff_date to exp_date window, and each
                    // placeholder name appears once, so each date is bound twice under two names.
                    // When begin is not after end, this reduces to eff_date <= begin and exp_date
                    // >= end: with begin day 5 and end day 10, a row running days 3 to 12 passes,
                    // while a row running days 6 to 12 fails on the begin date.
                    string sql = "SELECT sim_exception_id, contract_exception_id " +
                                    "FROM provider_practice_payers " +
                                    "WHERE practice_id = @practiceId " +
                                    "AND provider_id = @providerId " +
                                    "AND eff_date <= @BeginDateOfService1 AND exp_date >= @BeginDateOfService2 " +
                                    "AND eff_date <= @EndDateOfService1 AND exp_date >= @EndDateOfService2 " +
                                    "AND payer_id = @payerId AND location_id = @locationId ";

                    using (SmartDataReader reader = new SmartDataReader(sql, db, new SmartParam("@practiceId", practiceId),
                                                                                 new SmartParam("@providerId", providerId),
                                                                                 new SmartParam("@payerId", payerId),
                                                                                 new SmartParam("@locationId", locationId),
                                                                                 new SmartParam("@BeginDateOfService1", beginDateOfService),
                                                                                 new SmartParam("@BeginDateOfService2", beginDateOfService),
                                                                                 new SmartParam("@EndDateOfService1", endDateOfService),
                                                                                 new SmartParam("@EndDateOfService2", endDateOfService)))
                    {
                        // Only the first row counts; with no ORDER BY, the database picks it when
                        // several match, and its sim_exception_id text is parsed into the returned
                        // Guid.
                        if (reader.Read())
                        {
                            simExceptionId = new Guid(reader["sim_exception_id"].GetGuid());
                        }
                    }
                }

                // Guid.Empty here means that no provider_practice_payers row matched.
                return simExceptionId; 
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Same lookup without a payer: the row must be flagged default_payer_ind = 'Y' for the
        /// given location; returns Guid.Empty when none covers the dates.
        /// </summary>
        public Guid GetDefaultPayerSimExceptionId(string practiceId, Guid providerId, Guid locationId, DateTime beginDateOfService, DateTime endDateOfService)
        {
            try
            {
                Guid simExceptionId = Guid.Empty;

                using (DatabaseClient db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                {
                    // Only the last condition differs from the exact lookup: default_payer_ind =
                    // 'Y' replaces the payer_id match, so no @payerId parameter is bound.
                    string sql = "SELECT sim_exception_id, contract_exception_id " +
                                    "FROM provider_practice_payers " +
                                    "WHERE practice_id = @practiceId " +
                                    "AND provider_id = @providerId " +
                                    "AND eff_date <= @BeginDateOfService1 AND exp_date >= @BeginDateOfService2 " +
                                    "AND eff_date <= @EndDateOfService1 AND exp_date >= @EndDateOfService2 " +
                                    "AND default_payer_ind = 'Y' AND location_id = @locationId ";

                    using (SmartDataReader reader = new SmartDataReader(sql, db, new SmartParam("@practiceId", practiceId),
                                                                                 new SmartParam("@providerId", providerId),
                                                                                 new SmartParam("@locationId", locationId),
                                                                                 new SmartParam("@BeginDateOfService1", beginDateOfService),
                                                                                 new SmartParam("@BeginDateOfService2", beginDateOfService),
                                                                                 new SmartParam("@EndDateOfService1", endDateOfService),
                                                                                 new SmartParam("@EndDateOfService2", endDateOfService)))
                    {
                        // First row only; its sim_exception_id is parsed into the result,
                        // otherwise Guid.Empty stays.
                        if (reader.Read())
                        {
                            simExceptionId = new Guid(reader["sim_exception_id"].GetGuid());
                        }
                    }
                }
                return simExceptionId;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The payer is given, and the row must be the default location, default_location_ind =
        /// 'Y'; returns Guid.Empty when none covers the dates.
        /// </summary>
        public Guid GetDefaultLocationSimExceptionId(string practiceId, Guid providerId, Guid payerId, DateTime beginDateOfService, DateTime endDateOfService)
        {
            try
            {
                Guid simExceptionId = Guid.Empty;

                using (DatabaseClient db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                {
                    // The location_id match is replaced by default_location_ind = 'Y', so
                    // @locationId is not bound; the date window is the same check on both dates.
                    string sql = "SELECT sim_exception_id, contract_exception_id " +
                                    "FROM provider_practice_payers " +
                                    "WHERE practice_id = @practiceId " +
                                    "AND provider_id = @providerId " +
                                    "AND eff_date <= @BeginDateOfService1 AND exp_date >= @BeginDateOfService2 " +
                                    "AND eff_date <= @EndDateOfService1 AND exp_date >= @EndDateOfService2 " +
                                    "AND payer_id = @payerId AND default_location_ind = 'Y' ";

                    using (SmartDataReader reader = new SmartDataReader(sql, db, new SmartParam("@practiceId", practiceId),
                                                                                 new SmartParam("@providerId", providerId),
                                                                                 new SmartParam("@payerId", payerId),
                                                                                 new SmartParam("@BeginDateOfService1", beginDateOfService),
                                                                                 new SmartParam("@BeginDateOfService2", beginDateOfService),
                                                                                 new SmartParam("@EndDateOfService1", endDateOfService),
                                                                                 new SmartParam("@EndDateOfService2", endDateOfService)))
                    {
                        if (reader.Read())
                        {
                            simExceptionId = new Guid(reader["sim_exception_id"].GetGuid());
                        }
                    }
                }
                return simExceptionId;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Least specific lookup: no payer or location is given, and the row must carry both
        /// default_payer_ind = 'Y' and default_location_ind = 'Y'; returns Guid.Empty when none
        /// matches.
        /// </summary>
        public Guid GetDefaultPayerDefaultLocationSimExceptionId(string practiceId, Guid providerId, DateTime beginDateOfService, DateTime endDateOfService)
        {
            try
            {
                Guid simExceptionId = Guid.Empty;

                using (DatabaseClient db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                {
                    // Only practice, provider and the four date parameters are bound, since both
                    // the payer and the location conditions are fixed flags in the SQL text.
                    string sql = "SELECT sim_exception_id, contract_exception_id " +
                                    "FROM provider_practice_payers " +
                                    "WHERE practice_id = @practiceId " +
                                    "AND provider_id = @providerId " +
                                    "AND eff_date <= @BeginDateOfService1 AND exp_date >= @BeginDateOfService2 " +
                                    "AND eff_date <= @EndDateOfService1 AND exp_date >= @EndDateOfService2 " +
                                    "AND default_payer_ind = 'Y' AND default_location_ind = 'Y' ";

                    using (SmartDataReader reader = new SmartDataReader(sql, db, new SmartParam("@practiceId", practiceId),
                                                                                 new SmartParam("@providerId", providerId),
                                                                                 new SmartParam("@BeginDateOfService1", beginDateOfService),
                                                                                 new SmartParam("@BeginDateOfService2", beginDateOfService),
                                                                                 new SmartParam("@EndDateOfService1", endDateOfService),
                                                                                 new SmartParam("@EndDateOfService2", endDateOfService)))
                    {
                        // As in the other lookups, only the first row's sim_exception_id is used.
                        if (reader.Read())
                        {
                            simExceptionId = new Guid(reader["sim_exception_id"].GetGuid());
                        }
                    }
                }
                return simExceptionId;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}

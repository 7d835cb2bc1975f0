/*
 * Reads one service_item_mstr row for a library and service item id that is effective over the
 * whole requested date range, and copies its description, prices, place of service, CPT4 code,
 * default quantity and two modifiers into a Sim. GetSim creates its own DatabaseClient from
 * Settings on each call, disposes it together with the reader, and returns null when no row
 * matches.
 */
using System;
using System.Data;
using System.ServiceModel;
using GalraNo.Contract.ServiceItem;
using GalraNo.Core;
using GalraNo.Data;
using GalraNo.iFX.Core;
using RenvoVo.Server;

namespace GalraNo.DataAccess.ServiceItem
{
    [IxlaTra]
    [InProcServiceBehavior]
    public class ServiceItemDataAccess : InProcServiceBase, IServiceItemDataAccess
    {
        /// <summary>
        /// WCF does not require a transaction scope for this read.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public Sim GetSim(string serviceItemId, Guid libraryId, DateTime beginDateOfService, DateTime endDateOfService)
        {
            try
            {
                Sim sim = null;

                using (DatabaseClient db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                {
                    // The row must cover the whole range: eff_date on or before the begin date and
                    // exp_date on or after the end date. With begin day 5 and end day 10, a row
                    // running days 1 to 8 is rejected because its exp_date, 8, is before 10, while
                    // a row running days 1 to 12 passes.
                    string sql = "SELECT description, place_of_service, cpt4_code_id, current_price, current_price_facility, " +
                                        "def_quantity, modifier_1, modifier_2 " +
                                 "FROM service_item_mstr " +
                                 "WHERE service_item_id = @serviceItemId " +
                                 "AND service_item_lib_id = @libraryId " +
                                 "AND (eff_date <= @beginDateOfService AND exp_date >= @endDateOfService) ";

                    using (SmartDataReader reader = new SmartDataReader(sql, db, new SmartParam("@serviceItemId", serviceItemId),
                                                                                 new SmartParam("@libraryId", libraryId),
                                                                                 new SmartParam("@beginDateOfService", beginDateOfService),
                                                                                 new SmartParam("@endDateOfService", endDateOfService)))
                    {
                        // Only the first matching row is read; the query has no ORDER BY, so when
                        // several rows match, the database decides which comes first.
                        if (reader.Read())
                        {
                            // Library and item id come from the arguments rather than the row;
                            // current_price fills NonFacilityPrice and current_price_facility
                            // fills FacilityPrice.
                            sim = new Sim();
                            sim.SimLibraryId = libraryId;
                            sim.ServiceItemId = serviceItemId;
                            sim.Description = reader["description"].GetString();
                            sim.FacilityPrice = reader["current_price_facility"].GetDecimalSafe();
                            sim.NonFacilityPrice = reader["current_price"].GetDecimalSafe();
                            sim.PlaceOfService = reader["place_of_service"].GetString();
                            sim.CPT4Code = reader["cpt4_code_id"].GetString();
                            sim.DefQuantity = reader["def_quantity"].GetInt32Safe();
                            sim.ModifierId1 = reader["modifier_1"].GetString();
                            sim.ModifierId2 = reader["modifier_2"].GetString();
                        }
                    }
                }

                return sim;
            }
            catch (Exception)
            {
                // Any failure is rethrown unchanged, with its stack trace, after the using blocks
                // have disposed the reader and client.
                throw;
            }
        }
    }
}

/*
 * Reads service item groups for a library from sim_group_members and sim_group_location_payer,
 * with the group name passed in the parameter named serviceItemId. SimGroupLocationPayerExists
 * checks whether a group has any location/payer rows; GetSimGroupLocationPayer returns the members
 * joined to the location/payer rows that fit a payer and location, in seq_nbr order;
 * GetSimGroupMembers returns all members with no such filter. Each call creates and disposes its
 * own DatabaseClient from Settings, and list results are filled completely before it is disposed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using GalraNo.Core;
using GalraNo.Data;
using GalraNo.iFX.Core;
using RenvoVo.Server;

namespace GalraNo.DataAccess.ServiceItem
{
    /// <summary>
    /// One group member: the member's service item id, its quantity, and the name of the group it
    /// belongs to.
    /// </summary>
    [DataContract]
    public class SimGroupMember
    {
        [DataMember]
        public string ServiceItemId { get; set; }

        [DataMember]
        public int Quantity { get; set; }

        [DataMember]
        public string ServiceItemGroupName { get; set; }
    }

    [InProcServiceBehavior]
    [IxlaTra]
    public class SimGroupDataAccess : InProcServiceBase, ISimGroupDataAccess
    {
        /// <summary>
        /// Returns true when at least one sim_group_location_payer row exists for the library and
        /// group name, and false otherwise; WCF does not require a transaction scope for it.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public bool SimGroupLocationPayerExists(Guid simLibraryId, string serviceItemId)
        {
            try
            {
                bool locationPayerExists = false;
                using (DatabaseClient db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                {
                    // SELECT 1 returns only a marker, so reading a single row is enough to answer;
                    // serviceItemId is compared with service_item_group_name.
                    string sql = "SELECT 1 " +
                                 "FROM sim_group_location_payer " +
                                 "WHERE service_item_lib_id = @simLibraryId " +
                                 "AND service_item_group_name = @serviceItemId ";

                    using (SmartDataReader reader = new SmartDataReader(sql, db, new SmartParam("@simLibraryId", simLibraryId),
                                                                                 new SmartParam("@serviceItemId", serviceItemId)))
                    {
                        if (reader.Read())
                        {
                            locationPayerExists = true;
                        }
                    }
                }
                return locationPayerExists;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the group's members whose location/payer rows fit payerId and locationId, in
        /// seq_nbr order, or an empty list; Guid.Empty for either argument accepts only the 'all'
        /// rows on that side.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<SimGroupMember> GetSimGroupLocationPayer(Guid simLibraryId, string serviceItemId,
                                                                        Guid payerId, Guid locationId)
        {
            try
            {
                List<SimGroupMember> simGroups = new List<SimGroupMember>();

                using (DatabaseClient db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                {
                    // Parameters are collected alongside the SQL, so @payerId and @locationId are
                    // bound only when their placeholders are appended.
                    List<SmartParam> parms = new List<SmartParam>();

                    // The join pairs each member with every location/payer row of the same library
                    // and group, so a member comes back once per matching location/payer row, for
                    // example twice when both an all-payer row and a payer-specific row match.
                    string beginSql = "SELECT sgm.service_item_id, " +
                                           "sgm.quantity, " +
                                           "sgm.service_item_group_name FROM sim_group_members sgm, sim_group_location_payer sglp " +
                                       "WHERE sgm.service_item_lib_id = sglp.service_item_lib_id " +
                                       "AND sgm.service_item_lib_id = @simLibraryId " +
                                       "AND sgm.service_item_group_name = sglp.service_item_group_name " +
                                       "AND sgm.service_item_group_name = @serviceItemId ";

                    parms.Add(new SmartParam("@simLibraryId", simLibraryId, ParameterDirection.Input));
                    parms.Add(new SmartParam("@serviceItemId", serviceItemId, ParameterDirection.Input));

                    // Determine specificity of group
                    if (payerId == Guid.Empty)
                    {
                        // All payer
                        beginSql += "AND sglp.all_payer_ind = 'Y' ";
                    }
                    else
                    {
                        // A specific payer accepts rows for all payers or for that payer. For
                        // example, payerId P with locationId Guid.Empty appends this condition
                        // plus AND sglp.all_loc_ind = 'Y', and binds three parameters: library,
                        // group name and payer.
                        beginSql += "AND (sglp.all_payer_ind = 'Y' or sglp.payer_id = @payerId) ";
                        parms.Add(new SmartParam("@payerId", payerId, ParameterDirection.Input));
                    }

                    // Determine specificity of group
                    if (locationId == Guid.Empty)
                    {
                        // All loc
                        beginSql += "AND sglp.all_loc_ind = 'Y' ";
                    }
                    else
                    {
                        // location specific or all loc
                        beginSql += "AND (sglp.all_loc_ind = 'Y' or sglp.location_id = @locationId) ";
                        parms.Add(new SmartParam("@locationId", locationId, ParameterDirection.Input));
                    }

                    // Each fragment ends with a space so the concatenated text stays valid SQL,
                    // and the ORDER BY has to come after every filter fragment.
                    beginSql += "Order by seq_nbr ";
                    
                    using (SmartDataReader reader = new SmartDataReader(beginSql, db, parms.ToArray()))
                    {
                        while (reader.Read())
                        {
                            // Rows become members in seq_nbr order, and the list is complete
                            // before the reader and client are disposed, so callers enumerate it
                            // without the database.
                            SimGroupMember simGroup = new SimGroupMember
                            {
                                ServiceItemId = reader["service_item_id"].GetString(),
                                Quantity = reader["quantity"].GetInt32(),
                                ServiceItemGroupName = reader["service_item_group_name"].GetString()
                            };
                            simGroups.Add(simGroup);
                        }
                    }
                }

                return simGroups;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns every member of the group in the library, with no location/payer join, or an
        /// empty list; there is no ORDER BY, so member order is whatever the database returns.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<SimGroupMember> GetSimGroupMembers(Guid simLibraryId, string serviceItemId)
        {
            try
            {
                List<SimGroupMember> simGroups = new List<SimGroupMember>();

                using (DatabaseClient db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                {
                    string sql = "SELECT service_item_id, " +
                                       "quantity, " +
                                        "service_item_group_name " +
                                   "FROM sim_group_members " +
                                  "WHERE service_item_lib_id = @simLibraryId " +
                                  "AND  service_item_group_name = @serviceItemId ";

                    using (SmartDataReader reader = new SmartDataReader(sql, db, new SmartParam("@simLibraryId", simLibraryId),
                                                                                 new SmartParam("@serviceItemId", serviceItemId)))
                    {
                        while (reader.Read())
                        {
                            SimGroupMember simGroup = new SimGroupMember();
                            simGroup.ServiceItemId = reader["service_item_id"].GetString();
                            simGroup.Quantity = reader["quantity"].GetInt32();
                            simGroup.ServiceItemGroupName = reader["service_item_group_name"].GetString();
                            
                            simGroups.Add(simGroup);
                        }
                    }
                }

                return simGroups;
            }
            catch (Exception)
            {
                throw;
            }
        }

    }
}

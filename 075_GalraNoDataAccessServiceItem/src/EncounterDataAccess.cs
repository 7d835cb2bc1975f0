/*
 * Loads one patient_encounter row by its id and returns its payer, rendering provider, location,
 * facility location and billable time as an Encounter, a data contract WCF can serialize.
 * GetEncounter creates a DatabaseClient from Settings, runs one parameterized query and maps at
 * most one row into the result, or returns null when no row matches.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;
using GalraNo.Core;
using GalraNo.Data;
using GalraNo.iFX.Core;
using RenvoVo.Server;

namespace GalraNo.DataAccess.ServiceItem
{
    [DataContract]
    public class Encounter
    {
        [DataMember]
        public Guid COB1PayerId { get; set; }

        [DataMember]
        public Guid RenderingId { get; set; }

        [DataMember]
        public Guid LocationId { get; set; }

        [DataMember]
        public Guid FacilityLocationId { get; set; }

        [DataMember]
        public DateTime BillableTimestamp { get; set; }
    }

    [InProcServiceBehavior]
    [IxlaTra]
    public class EncounterDataAccess : InProcServiceBase, IEncounterDataAccess
    {
        public Encounter GetEncounter(Guid encounterId)
        {
            try
            {
                Encounter encounter = null;

                using (DatabaseClient db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
                {
                    string sql = "SELECT cob1_payer_id, location_id, rendering_provider_id, facility_location_id, billable_timestamp " +
                                   "FROM patient_encounter " +
                                  "WHERE enc_id = @encounterId ";

                    using (SmartDataReader reader = new SmartDataReader(sql, db, new SmartParam("@encounterId", encounterId)))
                    {
                        // Only the first row is read; when no row matches, encounter stays null
                        // and null is what the caller gets.
                        if (reader.Read())
                        {
                            // Each Guid column falls back to the text of Guid.Empty when GetGuid
                            // yields null, so a null column becomes Guid.Empty instead of reaching
                            // new Guid as null; BillableTimestamp is read with GetDateTime and has
                            // no such fallback.
                            encounter = new Encounter
                            {
                                COB1PayerId = new Guid(reader["cob1_payer_id"].GetGuid() ?? Guid.Empty.ToString()),
                                RenderingId = new Guid(reader["rendering_provider_id"].GetGuid() ?? Guid.Empty.ToString()),
                                LocationId = new Guid(reader["location_id"].GetGuid() ?? Guid.Empty.ToString()),
                                FacilityLocationId = new Guid(reader["facility_location_id"].GetGuid() ?? Guid.Empty.ToString()),
                                BillableTimestamp = reader["billable_timestamp"].GetDateTime()
                            };
                        }
                    }
                }

                return encounter;
            }
            catch (Exception)
            {
                // A bare throw rethrows any failure, such as a database error, with its original
                // stack trace; the reader and client are already disposed by their using blocks.
                throw;
            }
        }
    }
}

/*
 * Reads the provider-suffix setting from the surescripts_config table and returns it in a
 * serializable settings object. GetSettings binds the REMOVE_SUFFIX key as a parameter, opens a
 * client with the main database settings, and splits the value on semicolons. If no row matches,
 * the constructor's empty list is returned.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Linq;
using GalraNo.Core;
using GalraNo.Data;
using GalraNo.iFX.Core;
using RenvoVo.Server;
using System.ServiceModel;

namespace GalraNo.DataAccess.Erx
{
    [DataContract]
    public class SureScriptsSettings : IExtensibleDataObject
    {
        /// <summary>
        /// Keeps members this class doesn't declare, so payloads from a newer contract round-trip
        /// without losing them.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        public SureScriptsSettings()
        {
            // Starting empty means a missing config row yields an empty list rather than null.
            ProviderSuffixes = new List<string>();
        }

        [DataMember]
        public IEnumerable<string> ProviderSuffixes { get; set; }
    }

    [InProcServiceBehavior]
    [IxlaTra]
    public class SureScriptsSettingsDataAccess : InProcServiceBase, ISureScriptsSettingsDataAccess
    {
        /// <summary>
        /// The query runs outside any transaction the caller flows in.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public SureScriptsSettings GetSettings()
        {
            SureScriptsSettings settings = new SureScriptsSettings();
            string sqlString = @"SELECT config_id, config_value FROM surescripts_config s WHERE s.config_id = @configId"; 

            List<SmartParam> parameters = new List<SmartParam>();
            parameters.Add(new SmartParam("@configId", "REMOVE_SUFFIX", System.Data.ParameterDirection.Input));
                
            using (DatabaseClient dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {                
                using (SmartDataReader smart = new SmartDataReader(sqlString.ToString(), dbClient, parameters.ToArray()))
                {
                    // Only the first row is read; column 1 is config_value, so "JR;SR" becomes
                    // ["JR", "SR"], and a trailing semicolon adds an empty entry.
                    if (smart.Read())                    
                        settings.ProviderSuffixes = smart[1].ToString().Split(';').ToList();                                                
                }
            }

            return settings;
        }
    }
}

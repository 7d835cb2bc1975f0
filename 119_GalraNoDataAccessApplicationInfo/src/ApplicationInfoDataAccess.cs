/*
 * Reports database health, site identity and version strings read from the main database. Each
 * method opens its own DatabaseClient from the process instance and the configured driver and
 * connection string, then runs one fixed query. The client is disposed when the method returns.
 * The methods share no state, need no call order, and fall back to a default value when nothing is
 * found.
 */
using System;
using System.Data;
using System.ServiceModel;

using GalraNo.Core;
using GalraNo.Data;
using GalraNo.iFX.Core;
using RenvoVo.Server;

namespace GalraNo.DataAccess.ApplicationInfo
{
    [IxlaTraAttribute]
    [RenvoVo.Server.InProcServiceBehaviorAttribute]    
    public class ApplicationInfoDataAccess: InProcServiceBase, IApplicationInfoDataAccess
    {
        public bool GetDatabaseStatus()
        {
            // Only whether a non-DBNull scalar comes back matters; the computed value is never
            // compared. The try covers execution only, so a failure while creating the client or
            // command propagates instead of returning false.
            using (DatabaseClient dbCmd = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                DBCommand dbCommand =
                    dbCmd.CreateDBCommand(
                        "SELECT 4 * 2");
                dbCommand.CommandType = CommandType.Text;
                try
                {
                    object retVal = dbCommand.ExecuteScalar();
                    if (retVal is DBNull) return false;
                    return true;
                }
                catch
                {
                    return false;
                }
                
            }
        }

        public Guid GetSiteId()
        {
            Guid retVal = Guid.Empty;
            using (DatabaseClient dbCmd = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                DBCommand dbCommand =
                    dbCmd.CreateDBCommand(
                        "SELECT TOP 1 option_value FROM configuration_options WHERE app_name = 'Mobile' AND key_name = 'SiteID'");
                dbCommand.CommandType = CommandType.Text;
                                
                object oRetVal = dbCommand.ExecuteScalar();
                // No row yields null and a NULL column yields DBNull; both keep Guid.Empty. Text
                // that is not in a GUID format makes the Guid constructor throw.
                if (oRetVal != null && !(oRetVal is DBNull))
                {
                    retVal = new Guid(oRetVal.ToString());
                }
            }
            return retVal;
        }

        public string GetDbVersion()
        {
            string retStr = "0.0.0.0";

            using (DatabaseClient dbCmd = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                using (var dbVersion = new SmartDataTable("Select TOP 1 version from version where product_id = 'PKG' and delete_ind = 'N' order by create_timestamp desc", dbCmd))
                {
                    if (dbVersion.Count > 0)
                    {
                        retStr = ((NGValue)dbVersion[0][0]).GetString();
                    }
                }               
            }
            
            return retStr;
        }

        public string GetKBMVersion()
        {
            string retStr = "0.0.0.0";           
            using (DatabaseClient dbCmd = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                using (var kbmVersion = new SmartDataTable("select top 1 substring(btu_version,1,3) as version from [btu_version] order by create_timestamp desc", dbCmd))
                {
                    if (kbmVersion.Count > 0)
                    {
                        retStr = ((NGValue)kbmVersion[0][0]).GetString();
                        retStr = retStr + ".0.0";
                    }
                }
            }
            return retStr;
        }

    }
}

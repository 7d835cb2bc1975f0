/*
 * Answers license queries against the main database by building SQL text, running it through a new
 * DatabaseClient on each call, and mapping reader rows to strings, counts, a flag or Limit
 * objects. The methods share no state. Each opens, reads and disposes its own client, command and
 * reader, so calls can come in any order. String arguments placed inside quoted literals go
 * through EscapeLiteral first. Failures are passed to ExceptionHandler.HandleException and then
 * thrown again.
 */
using System;
using System.Data;
using System.ServiceModel;
using GalraNo.Contract.License;
using GalraNo.Core;
using GalraNo.Core.ExceptionHandling;
using GalraNo.Data;
using RenvoVo.Server;

using System.Collections.Generic;

namespace GalraNo.DataAccess.License
{
  /// <summary>
  /// Every operation sets TransactionScopeRequired to false, so none of these reads runs inside a
  /// WCF-created transaction scope.
  /// </summary>
  [InProcServiceBehavior, IxlaTra]
  public class LicenseDataAccess : InProcServiceBase, ILicenseDataAccess
  {
    /// <summary>
    /// Doubles each single quote so the value can sit inside a single-quoted SQL literal, e.g. a'b
    /// becomes a''b. Null stays null, and concatenating null into the query produces an empty
    /// literal ''.
    /// </summary>
    private static string EscapeLiteral(string value)
    {
      return value == null ? null : value.Replace("'", "''");
    }

    [OperationBehavior(TransactionScopeRequired = false)]
    public List<string> Key(string productID)
    {
      string result = null;
      List<string> keys = new List<string>();
      try
      {
        string sSQL = "SELECT license_key FROM license_mstr";
        // A null productID leaves the query unfiltered, so keys for every product come back. No
        // matching rows gives an empty list, not null.
        if (productID != null)
        {
          sSQL = sSQL + " WHERE product_id = '" + EscapeLiteral(productID) + "'";
        }

        using (DatabaseClient dbc = new DatabaseClient(InstanceMgr.ProcessInstance,
          GalraNo.iFX.Core.Settings.MainDbDriver, GalraNo.iFX.Core.Settings.MainDbConnectionString))
        {
          using (DBCommand dbCmd = dbc.CreateDBCommand(sSQL.ToString()))
          {
            using (IDataReader dbReader = dbCmd.ExecuteReader(CommandBehavior.Default))
            {
              while (dbReader.Read())
              {
                result = dbReader.GetString(0);
                keys.Add(result);
              }
              dbReader.Close();
            }
          }
        }
        return keys;
      }
      catch (Exception ex)
      {
        // The handler sees the exception first. It is then rethrown, so callers still get the
        // failure instead of a partial list.
        ExceptionHandler.HandleException(ex);
        throw ex;
      }
    }

    [OperationBehavior(TransactionScopeRequired = false)]
    public List<Limit> GetActiveWorkstations(string productID)
    {
      try
      {
        // Distinct reduces a user who appears in several rows to one entry.
        string sSQL = "SELECT distinct user_id FROM active_stations WHERE product_id = '" + EscapeLiteral(productID) + "' ";
        // datediff(day) counts calendar-day boundaries, not 24-hour spans. A row stamped 23:50
        // yesterday and read at 08:00 today gives 1 and is kept. One from two days back gives 2
        // and is dropped.
        sSQL += "and datediff(day, create_timestamp, getdate()) <= 1";
        List<Limit> lstLimits = new List<Limit>();
        using (DatabaseClient dbc = new DatabaseClient(InstanceMgr.ProcessInstance,
          GalraNo.iFX.Core.Settings.MainDbDriver, GalraNo.iFX.Core.Settings.MainDbConnectionString))
        {
          using (DBCommand dbCmd = dbc.CreateDBCommand(sSQL.ToString()))
          {
            using (IDataReader dbReader = dbCmd.ExecuteReader(CommandBehavior.Default))
            {
              while (dbReader.Read())
              {
                Limit limit = new Limit();
                // The select names one column (the user); there is no second to read.
                limit.LimitName = dbReader.GetString(0);
                // The Limit built here carries only the user id in LimitName. CurrentCountValue is
                // not assigned.
                lstLimits.Add(limit);
                limit = null;
              }
              dbReader.Close();
            }
          }
        }
        return lstLimits;
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex);
        throw ex;
      }
    }

    [OperationBehavior(TransactionScopeRequired = false)]
    public int GetWorkstations(eProduct eProdID)
    {
      try
      {
        int active_wkstations = 0;
        // Counts distinct client host names among server sessions on one named database. The
        // product case below completes the LIKE clause with its program-name pattern.
        string sSQL = "Select count(distinct hostname) from master.dbo.sysprocesses sp (nolock), master.dbo.sysdatabases sd (nolock) where sp.dbid = sd.dbid and sd.name = 'ngtest56' and program_name like ";

        switch (eProdID)
        {
          // This is the broadest pattern: any program name starting with GalraNo that has EPM
          // somewhere after it.
          case eProduct.eEPM:
            sSQL = sSQL + "'GalraNo%EPM%'";
            break;

          // EMR and Clinical share one pattern, so their sessions are counted together.
          case eProduct.eEMR:
          case eProduct.eClinical:
            sSQL = sSQL + "'GalraNo EMR %' and program_name <> 'GalraNo® EMR Application '";
            break;
          case eProduct.eActivityLog:
            // The extra <> condition excludes sessions whose program name is exactly that string.
            sSQL = sSQL + "'GalraNo EPM %' and program_name <> 'GalraNo EPM'";
            break;

          case eProduct.eScanning:
            sSQL = sSQL + "'GalraNo%ICS%'";
            break;
          case eProduct.eRemoteScan:
            sSQL = sSQL + "'GalraNo ICS Remote Scanning %'";
            break;

          case eProduct.eOptik:
            sSQL = sSQL + "'GalraNo Optik %' and program_name <> 'GalraNo Optik'";
            break;

          // Any other product builds no query. sSQL becomes null, the database is not touched and
          // 0 is returned.
          default:
            {
              sSQL = null;
              break;
            }
        }

        if (sSQL != null)
        {
          using (DatabaseClient dbc = new DatabaseClient(InstanceMgr.ProcessInstance,
            GalraNo.iFX.Core.Settings.MainDbDriver, GalraNo.iFX.Core.Settings.MainDbConnectionString))
          {
            using (DBCommand dbCmd = dbc.CreateDBCommand(sSQL.ToString()))
            {
              using (IDataReader dbReader = dbCmd.ExecuteReader(CommandBehavior.Default))
              {
                while (dbReader.Read())
                {
                  // COUNT returns a single row, so the first value is taken and the loop is left
                  // at once.
                  active_wkstations = dbReader.GetInt32(0);
                  break;
                }
                dbReader.Close();
              }
            }
          }
        }

        return active_wkstations;
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex);
        throw ex;
      }
    }

    [OperationBehavior(TransactionScopeRequired = false)]
    public List<Limit> GetLimits(string productID)
    {
      try
      {
        // Groups detail rows by limit_id, so each limit appears once with its row count. For
        // example, three rows for one limit_id give one Limit with CurrentCountValue 3. A product
        // with no rows gives an empty list.
        string sSQL = "Select limit_id, count(*) from license_detail WHERE product_id = '" + EscapeLiteral(productID) + "' group by limit_id";
        List<Limit> lstLimits = new List<Limit>();
        using (DatabaseClient dbc = new DatabaseClient(InstanceMgr.ProcessInstance,
          GalraNo.iFX.Core.Settings.MainDbDriver, GalraNo.iFX.Core.Settings.MainDbConnectionString))
        {
          using (DBCommand dbCmd = dbc.CreateDBCommand(sSQL.ToString()))
          {
            using (IDataReader dbReader = dbCmd.ExecuteReader(CommandBehavior.Default))
            {
              while (dbReader.Read())
              {
                Limit limit = new Limit();
                limit.LimitName = dbReader.GetString(0);
                limit.CurrentCountValue = dbReader.GetInt32(1);
                lstLimits.Add(limit);
                limit = null;
              }
              dbReader.Close();
            }
          }
        }
        return lstLimits;
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex);
        throw ex;
      }
    }

    [OperationBehavior(TransactionScopeRequired = false)]
    public int GetLicenseDetail(string sProdName, string eLimitName, string sID)
    {
      string sSQL = "SELECT count(*) FROM license_detail WHERE product_id = '" + EscapeLiteral(sProdName) + "' and limit_id = '" + EscapeLiteral(eLimitName) + "'";
      // A null sID counts every row under that product and limit. A non-null sID narrows the count
      // to rows whose limit_value matches it.
      if (sID != null)
      {
        sSQL = sSQL + " and limit_value = '" + EscapeLiteral(sID) + "'";
      }
      try
      {
        int Count = 0;
        using (DatabaseClient dbc = new DatabaseClient(InstanceMgr.ProcessInstance,
          GalraNo.iFX.Core.Settings.MainDbDriver, GalraNo.iFX.Core.Settings.MainDbConnectionString))
        {
          using (DBCommand dbCmd = dbc.CreateDBCommand(sSQL.ToString()))
          {
            using (IDataReader dbReader = dbCmd.ExecuteReader(CommandBehavior.Default))
            {
              while (dbReader.Read())
              {
                // COUNT yields a single row, so this assigns once. Count stays 0 only if no row is
                // read.
                Count = dbReader.GetInt32(0);
              }
              dbReader.Close();
            }
          }
        }
        return Count;
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex);
        throw ex;
      }
    }

    [OperationBehavior(TransactionScopeRequired = false)]
    public bool UseLimitedUserLicensing()
    {
      try
      {
        // sys_info is read without a filter. If it holds several rows, the flag from the last row
        // read wins; if it holds none, the result stays false.
        string sSQL = "SELECT limited_user_lic_ind FROM sys_info";
        bool bUseLimitedUserLicense = false;
        using (DatabaseClient dbc = new DatabaseClient(InstanceMgr.ProcessInstance,
          GalraNo.iFX.Core.Settings.MainDbDriver, GalraNo.iFX.Core.Settings.MainDbConnectionString))
        {
          using (DBCommand dbCmd = dbc.CreateDBCommand(sSQL.ToString()))
          {
            using (IDataReader dbReader = dbCmd.ExecuteReader(CommandBehavior.Default))
            {
              while (dbReader.Read())
              {
                // ToUpper makes the match case-insensitive, so 'y' and 'Y' both turn limited-user
                // licensing on. Any other text gives false.
                bUseLimitedUserLicense = (dbReader.GetString(0).ToUpper() == "Y");
              }
              dbReader.Close();
            }
          }
        }
        return bUseLimitedUserLicense;
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex);
        throw ex;
      }
    }

    /// <summary>
    /// Runs the caller's query text as given and returns the first column of the last row read as a
    /// string, or null when no rows come back.
    /// </summary>
    [OperationBehavior(TransactionScopeRequired = false)]
    public string GetName(string sSQL)
    {
      try
      {
        string result = null;
        using (DatabaseClient dbc = new DatabaseClient(InstanceMgr.ProcessInstance,
          GalraNo.iFX.Core.Settings.MainDbDriver, GalraNo.iFX.Core.Settings.MainDbConnectionString))
        {
          using (DBCommand dbCmd = dbc.CreateDBCommand(sSQL))
          {
            using (IDataReader dbReader = dbCmd.ExecuteReader(CommandBehavior.Default))
            {
              while (dbReader.Read())
              {
                result = dbReader.GetString(0);
              }
              dbReader.Close();
            }
          }
        }
        return result;
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex);
        throw ex;
      }
    }
  }
}

/*
 * Serves time zone data in process. The settings call maps a zone name to a Windows zone through a
 * cached list. It then fills offsets, reference id and abbreviation from the database time zone
 * helper. The conversion call turns a server time and reference id into local time and
 * abbreviation. Each call opens and disposes its own database client, so no state carries between
 * calls.
 */
using System;
using System.Linq;
using System.ServiceModel;
using GalraNo.Contract.Mobile.UserTimeZone;
using GalraNo.Core;
using GalraNo.Data;
using GalraNo.iFX.Cache;
using GalraNo.iFX.Core;
using RenvoVo.Server;

namespace GalraNo.DataAccess.Mobile.UserTimeZone
{
    [InProcServiceBehavior, IxlaTraAttribute]
    public class TimeZoneSettingsDataAccess : InProcServiceBase, ITimeZoneSettingsDataAccess
    {
        public TimeZoneSettings GetTimeZoneSettings(string timeZone)
        {
            // Spaces become underscores before matching, so "Los Angeles" matches "Los_Angeles".
            // No match leaves WindowsTimeZone null, and a null timeZone throws here.
            var timeZoneSettings = new TimeZoneSettings
                                       {
                                           TimeZoneName = timeZone,
                                           WindowsTimeZone = (from tzx in ListCache.Lists.TimezoneXrefs
                                                              where tzx.ZoneName == timeZone.Replace(' ', '_')
                                                              select tzx.WindowsZoneName).SingleOrDefault()
                                       };

            // The client is disposed when the block ends, so every database value is read inside
            // it.
            using (var dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                var dbHelper = dbClient.TimeZoneDbHelper;
                ServerDateTime serverTime;

                serverTime = new ServerDateTime(dbHelper, dbHelper.ServerNow, timeZone);
                timeZoneSettings.TimeZonesEnabled = serverTime.DbHelper.TimeZonesEnabled;

                if (timeZoneSettings.TimeZonesEnabled)
                {
                    timeZoneSettings.ServerUTCOffset = serverTime.DbHelper.ServerUtcOffset;
                    timeZoneSettings.TimeZoneReferenceId = serverTime.ReferenceId;
                    timeZoneSettings.TimeZoneAbbreviation = serverTime.Abbreviation;
                    // The offset is corrected by the gap between this machine's UTC clock and the
                    // database's. For example, a -5h wall offset with this clock two minutes ahead
                    // gives -5h02m.
                    timeZoneSettings.LocalTimeZoneOffset = serverTime.WallUtcOffset -
                                                           (DateTime.UtcNow - serverTime.DbHelper.ServerUtcNow);
                }
                else
                {
                    // With time zones disabled, both offsets take the same server-to-local value,
                    // and the id and abbreviation are neutral.
                    timeZoneSettings.ServerUTCOffset = serverTime.DbHelper.ServerTimeToLocalUtcOffset;
                    timeZoneSettings.TimeZoneReferenceId = 0;
                    timeZoneSettings.TimeZoneAbbreviation = String.Empty;
                    timeZoneSettings.LocalTimeZoneOffset = serverTime.DbHelper.ServerTimeToLocalUtcOffset;
                }
            }

            return timeZoneSettings;
        }

        /// <summary>
        /// No transaction scope is needed for this call.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public TimeZoneAdjustedDateTime GetTimeZoneAdjustedDateTime(DateTime serverTime, int referenceId)
        {
            using (var dbClient = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                DateTime localDateTime;
                string abbreviation;

                // The helper fills both outputs from the server time and reference id.
                dbClient.TimeZoneDbHelper.GetLocalizedInfo(serverTime, referenceId, out localDateTime, out abbreviation);
                return new TimeZoneAdjustedDateTime
                           {
                               DateTime = localDateTime,
                               TimeZoneAbbreviation = abbreviation
                           };
            }
        }
    }
}

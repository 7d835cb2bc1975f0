using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using GalraNo.Core;

namespace GalraNo.Data
{
    /// <summary>
    /// The database server's clock and the time zones times are stamped in. Times are stored in
    /// server time with the reference id of the zone they were entered in (table tz_reference:
    /// tz_id, IANA zone_name, std_abbr, dst_abbr); sys_info.timezones_enabled_ind = 'Y' turns the
    /// zones on.
    /// </summary>
    public static class TimeZoneDbHelper
    {
        /// <summary>A helper for the main database (appSettings MainDbDriver, MainDbConnectionString).</summary>
        public static Instance DefaultHelper
        {
            get { return CreateInstance(InstanceMgr.ProcessInstance, ConfigurationManager.AppSettings["MainDbDriver"], ConfigurationManager.AppSettings["MainDbConnectionString"]); }
        }

        /// <summary>A helper for the database of the given provider and connection string.</summary>
        public static Instance CreateInstance(InstanceMgr instance, string driver, string connectionString)
        {
            return new Instance(() => new DatabaseClient(instance, driver, connectionString), true);
        }

        /// <summary>A helper for another data source of the main database's provider, with its own login.</summary>
        public static Instance CreateInstance(InstanceMgr instance, string dataSource, string userName, string password)
        {
            return new Instance(() => new DatabaseClient(instance, dataSource, userName, password), true);
        }

        /// <summary>The helper of one database; it reads the zone list and settings once.</summary>
        public sealed class Instance
        {
            private readonly Func<DatabaseClient> client;
            private readonly bool ownsClient;
            private List<Zone> zones;
            private bool? enabled;
            private TimeSpan? serverUtcOffset;

            internal Instance(Func<DatabaseClient> client, bool ownsClient)
            {
                this.client = client;
                this.ownsClient = ownsClient;
            }

            /// <summary>The server's local time now.</summary>
            public DateTime ServerNow
            {
                get { return Query(c => c.ExecuteSmartValue("SELECT GETDATE()").GetDateTime()); }
            }

            /// <summary>The server's UTC time now.</summary>
            public DateTime ServerUtcNow
            {
                get { return Query(c => c.ExecuteSmartValue("SELECT GETUTCDATE()").GetDateTime()); }
            }

            /// <summary>How far the server's local time is ahead of UTC (to the minute).</summary>
            public TimeSpan ServerUtcOffset
            {
                get
                {
                    if (!serverUtcOffset.HasValue)
                    {
                        serverUtcOffset = Query(c =>
                        {
                            using (var now = new SmartDataTable("SELECT GETDATE() AS local_now, GETUTCDATE() AS utc_now", c))
                            {
                                return TimeSpan.FromMinutes(Math.Round((now[0]["local_now"].GetDateTime() - now[0]["utc_now"].GetDateTime()).TotalMinutes));
                            }
                        });
                    }
                    return serverUtcOffset.Value;
                }
            }

            /// <summary>How far the server's local time is ahead of this machine's UTC clock.</summary>
            public TimeSpan ServerTimeToLocalUtcOffset
            {
                get { return ServerNow - DateTime.UtcNow; }
            }

            public bool TimeZonesEnabled
            {
                get
                {
                    if (!enabled.HasValue)
                    {
                        enabled = Query(c => c.ExecuteSmartValue("SELECT timezones_enabled_ind FROM sys_info").GetChar() == 'Y');
                    }
                    return enabled.Value;
                }
            }

            /// <summary>A server time as wall time and abbreviation in the zone of the reference id; unchanged and "" for an unknown id.</summary>
            public void GetLocalizedInfo(DateTime serverTime, int referenceId, out DateTime localTime, out string abbreviation)
            {
                Zone zone = Zones.FirstOrDefault(z => z.Id == referenceId);
                if (zone == null)
                {
                    localTime = serverTime;
                    abbreviation = string.Empty;
                    return;
                }
                DateTime utc = ToUtc(serverTime);
                localTime = TimeZoneInfo.ConvertTimeFromUtc(utc, zone.Info);
                abbreviation = zone.Abbreviation(utc);
            }

            /// <summary>GetLocalizedInfo for callers that pass their result variables by ref.</summary>
            public void GetLocalizedInfo(DateTime serverTime, long referenceId, ref DateTime localTime, ref string abbreviation)
            {
                GetLocalizedInfo(serverTime, (int)referenceId, out localTime, out abbreviation);
            }

            /// <summary>The zone of an IANA name (spaces read as '_', case ignored); null when unknown.</summary>
            internal Zone FindZone(string name)
            {
                string key = (name ?? string.Empty).Trim().Replace(' ', '_');
                return Zones.FirstOrDefault(z => string.Equals(z.Name, key, StringComparison.OrdinalIgnoreCase));
            }

            internal DateTime ToUtc(DateTime serverTime)
            {
                return DateTime.SpecifyKind(serverTime - ServerUtcOffset, DateTimeKind.Utc);
            }

            internal DateTime FromUtc(DateTime utc)
            {
                return DateTime.SpecifyKind(utc + ServerUtcOffset, DateTimeKind.Unspecified);
            }

            private List<Zone> Zones
            {
                get
                {
                    if (zones == null)
                    {
                        zones = Query(c =>
                        {
                            using (var rows = new SmartDataTable("SELECT tz_id, zone_name, std_abbr, dst_abbr FROM tz_reference", c))
                            {
                                return rows.Select(r => Zone.Create(r)).Where(z => z != null).ToList();
                            }
                        });
                    }
                    return zones;
                }
            }

            private T Query<T>(Func<DatabaseClient, T> query)
            {
                DatabaseClient c = client();
                try
                {
                    return query(c);
                }
                finally
                {
                    if (ownsClient)
                    {
                        c.Dispose();
                    }
                }
            }
        }

        /// <summary>A row of tz_reference whose zone this machine knows.</summary>
        internal sealed class Zone
        {
            public short Id;
            public string Name;
            public TimeZoneInfo Info;
            private string standard;
            private string daylight;

            public static Zone Create(SmartRow row)
            {
                try
                {
                    return new Zone
                    {
                        Id = row["tz_id"].GetInt16(),
                        Name = row["zone_name"].GetString(),
                        Info = TimeZoneInfo.FindSystemTimeZoneById(row["zone_name"].GetString()),
                        standard = row["std_abbr"].GetString(),
                        daylight = row["dst_abbr"].GetString(),
                    };
                }
                catch (Exception e) when (e is TimeZoneNotFoundException || e is InvalidTimeZoneException)
                {
                    return null;
                }
            }

            public string Abbreviation(DateTime utc)
            {
                return Info.IsDaylightSavingTime(utc) ? daylight : standard;
            }
        }
    }

    /// <summary>
    /// A server time with the zone it was entered in: the zone's reference id, abbreviation and
    /// UTC offset at that time. An unknown zone gives reference id 0, "" and the server's offset.
    /// </summary>
    public class ServerDateTime
    {
        /// <summary>The main database server's time now, with no zone.</summary>
        public ServerDateTime()
            : this(TimeZoneDbHelper.DefaultHelper.ServerNow)
        {
        }

        /// <summary>A server time with no zone.</summary>
        public ServerDateTime(DateTime serverTime)
        {
            ServerTime = serverTime;
            Abbreviation = string.Empty;
        }

        public ServerDateTime(TimeZoneDbHelper.Instance dbHelper, DateTime serverTime, string timeZone)
        {
            DbHelper = dbHelper;
            ServerTime = serverTime;
            TimeZoneDbHelper.Zone zone = dbHelper.FindZone(timeZone);
            if (zone == null)
            {
                Abbreviation = string.Empty;
                WallUtcOffset = dbHelper.ServerUtcOffset;
                return;
            }
            DateTime utc = dbHelper.ToUtc(serverTime);
            ReferenceId = zone.Id;
            Abbreviation = zone.Abbreviation(utc);
            WallUtcOffset = zone.Info.GetUtcOffset(utc);
        }

        public TimeZoneDbHelper.Instance DbHelper { get; private set; }

        public DateTime ServerTime { get; private set; }

        public short ReferenceId { get; private set; }

        public string Abbreviation { get; private set; }

        /// <summary>The zone's offset from UTC at this time.</summary>
        public TimeSpan WallUtcOffset { get; private set; }

        /// <summary>The server time of a wall time in the zone (unchanged for an unknown zone).</summary>
        public static ServerDateTime FromWallTime(TimeZoneDbHelper.Instance dbHelper, DateTime wallTime, string timeZone)
        {
            TimeZoneDbHelper.Zone zone = dbHelper.FindZone(timeZone);
            DateTime serverTime = zone == null ? wallTime
                : dbHelper.FromUtc(TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(wallTime, DateTimeKind.Unspecified), zone.Info));
            return new ServerDateTime(dbHelper, serverTime, timeZone);
        }

        /// <summary>The server time, and the zone abbreviation when there is one.</summary>
        public override string ToString()
        {
            string time = ServerTime.ToString(CultureInfo.CurrentCulture);
            return Abbreviation.Length > 0 ? time + " " + Abbreviation : time;
        }

        /// <summary>The server time in the given format.</summary>
        public string ToString(string format)
        {
            return ServerTime.ToString(format, CultureInfo.CurrentCulture);
        }
    }
}

using GalraNo.Core.Logging;

namespace GalraNo.Core.Configurations
{
    /// <summary>
    /// Which levels the logger writes. Default levels are Info and above; all levels add Trace and
    /// SQL statement logging. A new instance holds the default levels.
    /// </summary>
    public class LevelSettings
    {
        private volatile bool traceEnabled;

        /// <summary>Whether the data layer logs the SQL it runs.</summary>
        public bool LogSQL { get; set; }

        /// <summary>Info, Warning, Error, Critical and Fatal; no Trace, no SQL.</summary>
        public void EnableDefaultLevels()
        {
            traceEnabled = false;
            LogSQL = false;
        }

        /// <summary>Every level, Trace included, and SQL.</summary>
        public void EnableAllLevels()
        {
            traceEnabled = true;
            LogSQL = true;
        }

        internal bool IsEnabled(LogLevel level)
        {
            return level != LogLevel.Trace || traceEnabled;
        }
    }
}

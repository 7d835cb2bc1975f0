using System;
using System.Diagnostics;

namespace GalraNo.Core.Logging
{
    /// <summary>
    /// Event log entries. Here the event log is the process log: an entry becomes a line there
    /// (Error and Warning as such, the other types as Info); with no log running it goes to
    /// standard error.
    /// </summary>
    public static class EventLogEx
    {
        /// <summary>Writes an entry; never throws.</summary>
        public static void WriteEntrySafe(string source, string message, EventLogEntryType type)
        {
            try
            {
                var level = type == EventLogEntryType.Error ? LogLevel.Error
                    : type == EventLogEntryType.Warning ? LogLevel.Warning : LogLevel.Info;
                string text = source + ": " + message;
                if (!Logger.Write(level, text, null))
                {
                    Console.Error.WriteLine(level + " " + text);
                }
            }
            catch
            {
                // an entry that cannot be written is dropped
            }
        }
    }
}

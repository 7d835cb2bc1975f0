/*
 * Checks which log levels reach the file. The Log helper starts the static logger with a file
 * writer, applies the chosen level settings, runs the writes, and then stops the logger and
 * disposes the writer. It logs once more after stopping and returns the file's lines. Because the
 * logger is process-wide, the collection turns off parallel runs.
 */
using System;
using System.IO;
using GalraNo.Core.Logging;
using Xunit;

namespace GalraNo.Tests.Core
{
    /// <summary>The process logger is static; its tests run alone.</summary>
    [CollectionDefinition("Logger", DisableParallelization = true)]
    public class LoggerCollection
    {
    }

    /// <summary>Which levels reach the file named to XLogWriter.</summary>
    [Collection("Logger")]
    public class LoggerTests
    {
        private static string[] Log(Action levels, Action write)
        {
            // Each call gets its own new directory, so tests never read each other's file. The
            // name includes a "Logs\\" segment.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "Logs\\test.log");
            var writer = new XLogWriter("test", file);
            Logger.StartLogging(writer);
            try
            {
                // The levels are applied after StartLogging and before any write.
                levels();
                write();
            }
            finally
            {
                // StopLogging waits up to 1000 before the writer is disposed. The lines are then
                // read from writer.Filename, the name the writer actually used.
                Logger.StopLogging(1000);
                writer.Dispose();
            }
            // This is written after stopping, and the line counts asserted below show it never
            // reaches the file.
            Logger.Error("after stop");
            return File.ReadAllLines(writer.Filename);
        }

        [Fact]
        public void DefaultLevelsWriteInfoAndAboveButNoTrace()
        {
            string[] lines = Log(Logger.LevelSettings.EnableDefaultLevels, () =>
            {
                Logger.Trace("trace line");
                Logger.Info("info {0}", 42);
                Logger.Fatal("fatal line");
            });

            // Only two lines appear: trace is dropped, and "info {0}" is formatted to "info 42".
            Assert.Equal(2, lines.Length);
            Assert.Contains("INFO", lines[0]);
            Assert.EndsWith("info 42", lines[0]);
            Assert.Contains("FATAL", lines[1]);
            // The default levels leave SQL logging off, while EnableAllLevels turns it on.
            Assert.False(Logger.LevelSettings.LogSQL);
        }

        [Fact]
        public void AllLevelsAddTraceAndSql()
        {
            string[] lines = Log(Logger.LevelSettings.EnableAllLevels, () => Logger.Trace("trace line"));

            Assert.Single(lines);
            Assert.Contains("TRACE", lines[0]);
            Assert.True(Logger.LevelSettings.LogSQL);
        }
    }
}

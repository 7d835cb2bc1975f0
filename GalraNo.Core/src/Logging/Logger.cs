using System;
using System.Globalization;
using System.Threading;
using GalraNo.Core.Configurations;

namespace GalraNo.Core.Logging
{
    /// <summary>
    /// The process log: leveled lines written to the target given to StartLogging. Nothing is
    /// written before StartLogging, after StopLogging, or for a level LevelSettings leaves off.
    /// A message with arguments is formatted as string.Format does.
    /// </summary>
    public static class Logger
    {
        // Writes hold the read side, so StopLogging can wait for the writes in progress.
        private static readonly ReaderWriterLockSlim gate = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        private static readonly LevelSettings levelSettings = new LevelSettings();
        private static volatile bool logging;

        public static bool Logging
        {
            get { return logging; }
        }

        /// <summary>The target given to the last StartLogging; kept after StopLogging.</summary>
        public static LogWriter DefaultLogTarget { get; private set; }

        public static LevelSettings LevelSettings
        {
            get { return levelSettings; }
        }

        public static void StartLogging(LogWriter target)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }
            gate.EnterWriteLock();
            try
            {
                DefaultLogTarget = target;
                logging = true;
            }
            finally
            {
                gate.ExitWriteLock();
            }
        }

        /// <summary>Stops logging once the writes in progress end, waiting at most the timeout.</summary>
        public static void StopLogging(int millisecondsTimeout = Timeout.Infinite)
        {
            bool held = gate.TryEnterWriteLock(millisecondsTimeout);
            logging = false;
            if (held)
            {
                gate.ExitWriteLock();
            }
        }

        public static void Trace(string message, params object[] args)
        {
            Write(LogLevel.Trace, message, args);
        }

        public static void Info(string message, params object[] args)
        {
            Write(LogLevel.Info, message, args);
        }

        public static void Warning(string message, params object[] args)
        {
            Write(LogLevel.Warning, message, args);
        }

        public static void Error(string message, params object[] args)
        {
            Write(LogLevel.Error, message, args);
        }

        public static void Critical(string message, params object[] args)
        {
            Write(LogLevel.Critical, message, args);
        }

        public static void Fatal(string message, params object[] args)
        {
            Write(LogLevel.Fatal, message, args);
        }

        /// <summary>Writes to the default target if logging and the level is on; never throws.</summary>
        internal static bool Write(LogLevel level, string message, object[] args)
        {
            if (!logging || !levelSettings.IsEnabled(level))
            {
                return false;
            }
            gate.EnterReadLock();
            try
            {
                if (!logging)
                {
                    return false;
                }
                DefaultLogTarget.Write(new QueueMsg(Format(message, args), level, DefaultLogTarget, null));
                return true;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Logger: " + ex.Message);
                return false;
            }
            finally
            {
                gate.ExitReadLock();
            }
        }

        private static string Format(string message, object[] args)
        {
            if (args == null || args.Length == 0)
            {
                return message;
            }
            try
            {
                return string.Format(CultureInfo.CurrentCulture, message, args);
            }
            catch (FormatException)
            {
                return message + " " + string.Join(", ", args);
            }
        }
    }
}

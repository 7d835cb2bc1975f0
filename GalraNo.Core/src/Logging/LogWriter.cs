using System;

namespace GalraNo.Core.Logging
{
    /// <summary>A destination for log lines, named by its logName.</summary>
    public abstract class LogWriter : IDisposable
    {
        protected LogWriter(string logName)
        {
            this.logName = logName;
        }

        /// <summary>Name of the log, e.g. the process or service name.</summary>
        public string logName { get; private set; }

        /// <summary>Writes one message; safe to call from several threads.</summary>
        public abstract void Write(QueueMsg message);

        public virtual void Dispose()
        {
        }
    }

    /// <summary>A log writer that appends to a file.</summary>
    public interface IFileWriter
    {
        /// <summary>Full path of the log file.</summary>
        string Filename { get; }
    }
}

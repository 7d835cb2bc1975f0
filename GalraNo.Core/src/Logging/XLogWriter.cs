using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml.Linq;

namespace GalraNo.Core.Logging
{
    /// <summary>
    /// Appends one line per message to a text file:
    /// "yyyy-MM-dd HH:mm:ss.fff LEVEL [thread] message" followed by the message's XML context, if
    /// any. The folder is made when missing; backslashes in the path are taken as separators.
    /// </summary>
    public class XLogWriter : LogWriter, IFileWriter
    {
        private readonly object sync = new object();
        private StreamWriter writer;

        public XLogWriter(string logName, string fileName)
            : base(logName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }
            Filename = Path.GetFullPath(fileName.Replace('\\', Path.DirectorySeparatorChar));
        }

        public string Filename { get; private set; }

        public override void Write(QueueMsg message)
        {
            var line = new StringBuilder()
                .Append(message.time.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture))
                .Append(' ').Append(message.level.ToString().ToUpperInvariant().PadRight(8))
                .Append('[').Append(message.threadId).Append("] ")
                .Append(message.msg);
            if (message.clientTag != null)
            {
                line.Append(' ').Append(message.clientTag.ToString(SaveOptions.DisableFormatting));
            }

            lock (sync)
            {
                if (writer == null)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(Filename));
                    var stream = new FileStream(Filename, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
                    writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true };
                }
                writer.WriteLine(line.ToString());
            }
        }

        /// <summary>Closes the file; a later write opens it again.</summary>
        public override void Dispose()
        {
            lock (sync)
            {
                if (writer != null)
                {
                    writer.Dispose();
                    writer = null;
                }
            }
        }
    }
}

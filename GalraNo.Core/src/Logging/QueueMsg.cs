using System;
using System.Threading;
using System.Xml.Linq;

namespace GalraNo.Core.Logging
{
    /// <summary>
    /// One message on its way to a log writer: the text, its level, the writer that takes it and
    /// optional XML context appended to the line. Time and thread are taken when it is made.
    /// </summary>
    public class QueueMsg
    {
        public readonly string msg;
        public readonly LogLevel level;
        public readonly LogWriter target;
        public readonly XElement clientTag;
        public readonly DateTime time = DateTime.Now;
        public readonly int threadId = Thread.CurrentThread.ManagedThreadId;

        public QueueMsg(string msg, LogLevel level, LogWriter target, XElement clientTag)
        {
            this.msg = msg;
            this.level = level;
            this.target = target;
            this.clientTag = clientTag;
        }
    }
}

using System.IO;
using System.Reflection;
using System.Xml.Linq;
using GalraNo.Core.Logging;
using GalraNo.iFX.Common;
using GalraNo.iFX.Contract;
using RenvoVo.Server.SessionManagement;

namespace RenvoVo.Server.Logging
{
    using System;

    /// <summary> Helper class for writing to the logger - internal use only </summary>
    public static class LoggerHelper
    {
        #region Public Methods

        /// <summary> CTOR </summary>
        static LoggerHelper()
        {
            string currentLogDir = string.Empty;
            var fileWriter = Logger.DefaultLogTarget as IFileWriter;
            if(fileWriter != null)
            {
                FileInfo outputFileDetails = new FileInfo(fileWriter.Filename);
                // The end-to-end log is placed in the same folder as the default file log.
                currentLogDir = outputFileDetails.Directory.ToString() + "\\";
            }
            else
            {
                // When the default target writes no file, logs go to a Logs folder under the
                // application base directory.
                currentLogDir = AppDomain.CurrentDomain.BaseDirectory + "\\Logs\\";
            }
            // Uses the default target's logName for both the logger name and the file name, e.g.
            // "App" gives "App.e2e.server.log".
            EndToEndLogger = new XLogWriter(Logger.DefaultLogTarget.logName + " EndToEnd", currentLogDir + Logger.DefaultLogTarget.logName + ".e2e.server.log");
        }
        
        /// <summary> Logging header </summary>
        private static LogWriter EndToEndLogger { get; set; }

        /// <summary> Can log the message for end to end logging, cancel the original message etc...  Only called internally by the ObjectBuilder </summary>
        /// <param name="sender">sender - not used</param>
        /// <param name="msg">message to log, this is changed by the function</param>
        /// <param name="logOriginal">determines if the original message is also logged</param>
        public static void OnMessageLogging(object sender, ref QueueMsg msg, ref bool logOriginal)
        {
            // we are not even capable of logging, so leave
            if(EndToEndLogger == null || !Header<LoggingHeader>.IsIncomingHeaderAlive())
            {
                return;
            }

            // get the context information
            LoggingHeader loggingHeader = GetLoggingHeader();
            SessionHeader sessionHeader = SessionHelpers.GetSessionHeader();
            InProcSessionHeader inProcSessionHeader = Header<InProcSessionHeader>.Get();
            // Logging needs a logging header plus either a WCF session header or an in-proc one;
            // the WCF header wins when both exist.
            if(loggingHeader == null || (sessionHeader == null && inProcSessionHeader == null))
            {
                return;
            }
            string sessionId = (sessionHeader == null) ? inProcSessionHeader.SessionId : sessionHeader.SessionId;
            // The session must still be known to SessionManager, otherwise the message is left
            // untouched.
            Session session = SessionManager.Get(sessionId);
            if(session == null)
            {
                return;
            }

            // increase the sequence number
            ++loggingHeader.SequenceNumber;
            // The bumped sequence number is written back so the next message in the same call gets
            // the next number.
            Header<LoggingHeader>.ReplaceIncoming(loggingHeader);

            // determine whether we should be logging an error or not
            bool fIsError = (msg.level == LogLevel.Error) || (msg.level == LogLevel.Fatal) || (msg.level == LogLevel.Warning);

            // build the client tag for the logger
            var clientTag = GenerateXML(loggingHeader, session, fIsError);
            // change the message and its logger, the same msg looping should prevent any re-logging on the msg
            logOriginal = true;            
            // The message is redirected to the end-to-end writer with the XML context attached,
            // while logOriginal keeps the original entry as well.
            msg = new QueueMsg(msg.msg, msg.level, EndToEndLogger, clientTag);
        }

        /// <summary> Gets the logging header from the incoming virtual call stack </summary>
        /// <returns>The logging header or null</returns>
        public static LoggingHeader GetLoggingHeader ()
        {
            return Header<LoggingHeader>.GetIncoming ();
        }
        
        #endregion
        
        #region Private Methods

        /// <summary> Generates an xml tag from the given information </summary>
        /// <param name="loggingHeader"> </param>
        /// <param name="session"> </param>
        /// <param name="error">Determines whether to include or not the context section</param>
        /// <returns>xml string</returns>
        private static XElement GenerateXML(LoggingHeader loggingHeader, Session session, bool error)
        {
            // build the end to end log message
            var returnElement = new XElement("extraInfo", Helpers.GetObjectPropertyXml("call", loggingHeader));
            
            // add the server details
            returnElement.Add(AddServerDetails(session, error));

            // The returned element holds the call header properties followed by a server section.
            return returnElement;
        }

        /// <summary> Adds the client section to the xml </summary>
        /// <param name="session"> </param>
        /// <param name="error"></param>
        /// <returns> XElement </returns>
        private static XElement AddServerDetails(Session session, bool error)
        {
            // The user block is left out when there is no user, and context details appear only
            // for warnings, errors and fatal messages.
            return new XElement
            (
                "server",
                new XElement
                (
                    "session",
                    new XElement("sessionId", session.SessionId),
                    new XElement("productId", session.ProductId),
                    new XElement("timeZone", session.TimeZone)
                ),
                (session.User == null) ? null : new XElement
                (
                    "user",
                    new XElement("enterpriseId", session.User.EnterpriseId),
                    new XElement("practiceId", session.User.PracticeId),
                    new XElement("userId", session.User.UserId)
                ),
                // if it is an error, write out all the contexts
                (error) ? AddContextDetails(session) : null
            );
        }

        /// <summary> Adds the logins section to the xml </summary>
        /// <param name="session"> </param>
        /// <returns> XElement </returns>
        private static XElement[] AddContextDetails(Session session)
        {
            var elements = new System.Collections.Generic.List<XElement>();
            foreach (var context in session.Contexts)
            {
                var properties = new System.Collections.Generic.List<XElement>();
                foreach (var info in context.Key.GetProperties())
                {
                    // Only strings and value types are written, so reference-typed properties
                    // never get serialized into the log.
                    if (info.PropertyType == typeof(string) || info.PropertyType.IsValueType)
                    {
                        properties.Add(new XElement(info.Name, info.GetValue(context.Value, null)));
                    }
                }
                // Each context becomes an element named after its key type, with one child per
                // simple property.
                elements.Add(new XElement(context.Key.Name, properties));
            }
            return elements.ToArray();
        }
        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using GalraNo.Core.ExceptionHandling;
using GalraNo.Core.Logging;
using GalraNo.iFX.Core;


namespace RenvoVo.Server.SessionManagement
{
    public sealed class SessionManager
    {
        private static readonly SessionManager m_Instance = new SessionManager();
        private readonly Dictionary<string, Session> m_Sessions = new Dictionary<string, Session>();


        private SessionManager()
        {
            Process currentProc = Process.GetCurrentProcess();

            // The first sweep runs one minute after construction and then once a minute;
            // m_Sessions is passed in as the timer state.
            sessionExpirationTimer = new Timer(
                delegate(object target)
                    {
                        // Errors are logged and handled here because an exception escaping a timer
                        // callback would run on a thread-pool thread and end the process.
                        try
                        {
                            // A timeout of zero turns expiration off, yet the timer keeps firing
                            // every minute and returns at once.
                            if (Settings.SessionTimeout == 0)
                            {
                                return;
                            }

                    // Remove takes padLock again on this thread; that works because Monitor locks
                    // are reentrant, so the sweep and each removal act as one atomic step.
                    lock (padLock) {
                        var sessions = (Dictionary<string, Session>) target;
                        
                        // The keys are copied first because Remove deletes from this same
                        // dictionary while the loop runs, and enumerating the live key collection
                        // would then throw.
                        string[] keys = sessions.Keys.ToArray();
                        foreach (string key in keys)
                        {
                            // Idle time is counted in whole and partial minutes against the local
                            // clock, so with a timeout of 20 a session last touched 20.5 minutes
                            // ago is removed.
                            if ((DateTime.Now - sessions[key].Timestamp).TotalMinutes >= Settings.SessionTimeout)
                            {
                                Remove(key);
                            }
                        }
                    }
                }
                        catch (Exception ex)
                        {
                            Logger.Critical("iFX - SessionManager expiration timer failed.");
                            ExceptionHandler.HandleException(ex);
                        }
                    }, m_Sessions, new TimeSpan(0, 1, 0), new TimeSpan(0, 1, 0));
        }

        /// <summary>
        /// The expiration timer for sessions.
        /// </summary>
        private static Timer sessionExpirationTimer;

        /// <summary>
        /// Starting with an empty delegate means the event can be invoked without a null check even
        /// when nobody subscribes.
        /// </summary>
        private event SessionAddedEventHandler m_SessionAdded = delegate { };

        private event SessionRemovedEventHandler m_SessionRemoved = delegate { };

        /// <summary>
        /// Gets the list of sessions currently active.
        /// </summary>
        public static IEnumerable<Session> Sessions
        {
            get
            {
                // The returned sequence reads the live dictionary without padLock, so enumerating
                // it while a session is added or removed can throw.
                return m_Instance.m_Sessions.Values.AsEnumerable();
            }
        }
        /// <summary>
        /// Occurs when the session added.
        /// </summary>
        public static event SessionAddedEventHandler SessionAddedEvent
        {
            add { m_Instance.m_SessionAdded += value; }
            remove { m_Instance.m_SessionAdded -= value; }
        }

        /// <summary>
        /// Occurs when the session removed.
        /// </summary>
        public static event SessionRemovedEventHandler SessionRemovedEvent
        {
            add { m_Instance.m_SessionRemoved += value; }
            remove { m_Instance.m_SessionRemoved -= value; }
        }

        /// <summary>
        /// Gets the specified session id.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        public static Session Get(string sessionId)
        {
            Session retVal = null;

            // Lock the entire lookup to prevent any modifications during
            // our search (sweep).
            lock (padLock)
            {
                if (m_Instance.m_Sessions.ContainsKey(sessionId))
                {
                    // Sessions need to automatically update their timestamp to reduce
                    // the likelihood of a session timeout.
                    retVal = m_Instance.m_Sessions[sessionId];
                    // A lookup counts as activity, so any Get resets the idle clock the same way
                    // Heartbeat does.
                    retVal.Timestamp = DateTime.Now;
                }
            }
            return retVal;
        }

        private static object padLock = new object();

        /// <summary>
        /// Adds the specified session id.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <param name="session">The session.</param>
        public static void Add(string sessionId, Session session)
        {
            bool raise = false;
            lock (padLock)
            {
                // Adding an id that already exists is silently ignored: the first session is kept
                // and no event is raised.
                if (!m_Instance.m_Sessions.ContainsKey(sessionId))
                {
                    m_Instance.m_Sessions.Add(sessionId, session);
                    // Handlers run while padLock is held, so a handler that waits on another
                    // thread which calls into this class can deadlock.
                    m_Instance.m_SessionAdded(m_Instance, new SessionEventArgs(sessionId));
                    raise =  true;
                }
            }

            if (raise)
            {
                // Logging happens outside the lock to keep the time it is held short.
                Logger.Trace("iFX - " +
                             String.Format(CultureInfo.CurrentUICulture, Resources.LoggerSessionAdded, sessionId));
            }
        }

        /// <summary>
        /// Removes the specified session id.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        public static void Remove(string sessionId)
        {
            bool raise = false;
            lock (padLock)
            {
                if (m_Instance.m_Sessions.ContainsKey(sessionId))
                {
                    // The session is disposed before it leaves the dictionary, so Remove handlers
                    // receive only the id, never a live session.
                    m_Instance.m_Sessions[sessionId].Dispose();
                    m_Instance.m_Sessions.Remove(sessionId);

                    m_Instance.m_SessionRemoved(m_Instance, new SessionEventArgs(sessionId));
                    raise = true;
                }
            }

            if (raise)
            {
                Logger.Trace("iFX - " +
                             String.Format(CultureInfo.CurrentUICulture, Resources.LoggerSessionRemoved, sessionId));
            }
        }

        /// <summary>
        /// Determines whether the specified session id is alive.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <returns>true if it is not timed out; false if it is timed out.</returns>
        public static bool Heartbeat(string sessionId)
        {
            bool retVal = false;
            lock (padLock)
            {
                // Session is still alive if we find one. Reset the timestamp.
                if (m_Instance.m_Sessions.ContainsKey(sessionId))
                {
                    retVal = true;
                    m_Instance.m_Sessions[sessionId].Timestamp = DateTime.Now;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Sums the sizes of all sessions and publishes the total to the host diagnostics metrics.
        /// </summary>
        public static void UpdateTotalSessionSize()
        {
            double totalSize = 0;
            lock (padLock)
            {
                foreach (Session item in m_Instance.m_Sessions.Values)
                {
                    totalSize += item.Size;
                }
            }
            // The total is computed even when diagnostics are absent; it is published only if they
            // exist.
            if (HostDiagnosticsManager.HostDiagnostics != null)
            { 
                HostDiagnosticsManager.Metrics.TotalSessionSize.Value = totalSize;
            }
        }
    }
}

/*
 * Holds the server-side state of one client session: its id, the user, timing values, a
 * per-session service container, the service instances in use and typed context objects. The
 * two-argument constructor creates the instance manager and diagnostics and counts the session in
 * host metrics; the parameterless one leaves them null, so Dispose and InstanceManager need the
 * full constructor. GetContext creates a context object on first request through a constructor
 * that takes this Session, then returns that same object. Dispose tears down the instances, then
 * diagnostics, then the container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using StructureMap;
using GalraNo.iFX.Contract;
using GalraNo.iFX.Core;
using RenvoVo.Server.Security;
using System.Reflection;

namespace RenvoVo.Server.SessionManagement
{
    public class Session
    {
        public ConfirmationMessageType ConfirmationMessageType;
        public string ConfirmationMessage = string.Empty;

        private Timer sessionSizeTimer;

        [NonSerialized] private IContainer serviceContainer;
        /// <summary>
        /// Keyed by the Type itself, whereas InProcSession keys its local contexts by the type's
        /// full name.
        /// </summary>
        private Dictionary<Type, object> contexts = new Dictionary<Type, object>();

        [DefaultConstructor]
        public Session()
        {
        }

        public string SessionId { get; private set; }        
        public int Size { get; private set; }
        
        public SourceApplication ProductId { get; set; }
        public string TimeZone { get; set; }
        public bool TimeZonesEnabled { get; set; }
        public int TimeZoneReferenceId { get; set; }

        public User User { get; set; }
        
        public Dictionary<Type, object> Contexts
        {
            get { return contexts; }
        }

        public bool StateExists<T>()
        {
            // Only reports whether a context exists; unlike GetContext it never creates one.
            return contexts.Keys.Any(k => k == typeof(T));
        }

        public T GetContext<T>()
        {
            if (!contexts.Keys.Any(k => k == typeof(T)))
            {
                // NonPublic is included, so a private or internal constructor that takes a Session
                // also qualifies; Activator throws MissingMethodException when no constructor
                // accepts this single Session argument.
                var result = (T)Activator.CreateInstance(typeof(T),
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.CreateInstance,
                    null, new object[] {this}, null);

                string exceptionMessage = string.Concat("Custom context of type '", typeof(T).Name, "' does not possess a constructor that takes Session as a parameter.");
                if (result == null)
                {
                    throw new InvalidOperationException(exceptionMessage);
                }

                // The new context is cached, so later calls for the same type return the same
                // object for the life of the session.
                contexts.Add(typeof(T), result);
            }
            return (T)contexts[typeof(T)];
        }

        public DateTime ServerTime { get; private set; }
        public TimeSpan ClientServerDiff { get; set; }
        public DateTime Timestamp { get; set; }
        
        public int LoginAttempts { get; set; }

        public InstanceManager InstanceManager { get; private set; }

        [NonSerialized] private SessionDiagnosticsManager m_sessionDiagnosticsManager;
        public SessionDiagnosticsManager Diagnostics
        {
            get { return m_sessionDiagnosticsManager; }
            private set { m_sessionDiagnosticsManager = value; }
        }  

        public Session(IContainer serviceContainer, SessionHeader header)
        {
            this.serviceContainer = serviceContainer;
            SessionId = header.SessionId;

            // ServerTime and Timestamp both start at local creation time, and ClientServerDiff
            // stays zero until UpdateClientServerDiff sets it.
            ServerTime = DateTime.Now;
            ClientServerDiff = TimeSpan.Zero;
            Timestamp = DateTime.Now;

            // Instance Initialization
            InstanceManager = new InstanceManager();

            // Diagnostics Initialization
            Diagnostics = new SessionDiagnosticsManager(SessionId);

            // The host session counter is incremented only when host diagnostics have been set up.
            if (HostDiagnosticsManager.HostDiagnostics != null) { HostDiagnosticsManager.Metrics.SessionCount.Increment(); }  
        }

        public void UpdateClientServerDiff(TimeSpan newDiff)
        {            
            ClientServerDiff = newDiff;
        }

        /// <summary>
        /// Service instances, which SessionHelpers takes from this container, are disposed first,
        /// then diagnostics, then the container itself.
        /// </summary>
        public void Dispose()
        {
            InstanceManager.Dispose();
            Diagnostics.Dispose();
            serviceContainer.Dispose();
        }

        public IContainer ServiceContainer
        {
            get { return serviceContainer; }
        }
    }
}

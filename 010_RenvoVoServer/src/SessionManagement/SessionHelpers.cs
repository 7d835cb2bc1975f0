/*
 * Resolves and creates sessions and service instances for incoming WCF calls from their message
 * headers. ProcessSession reads the SessionHeader, creates and registers a Session in
 * SessionManager if none exists, then creates or reuses a ServiceBase per instance id.
 * ProcessInterProcessSession does the same session step, copies the user from the
 * InProcSessionHeader and builds a fresh InProcServiceBase bound to a new InProcSession. The
 * remaining helpers read the session id from headers or the WCF context, pass it on to outgoing
 * proxies and find a session's service container.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using StructureMap;
using GalraNo.iFX.Contract;
using RenvoVo.Server.Security;

namespace RenvoVo.Server.SessionManagement
{
    public static class SessionHelpers
    {
        /// <summary>
        /// Shared by both creation paths, so only one thread at a time can create and register a
        /// Session.
        /// </summary>
        static object sessionLock = new object();

        public static void SetSessionId(IContextChannel proxy)
        {
            // The SessionHeader is tried first, then the WCF context property that an earlier
            // SetSessionId call may have set.
            string sessionId = GetSessionId();

            // Nested connections do not require a new header but do need a reference to the sessionId
            if (!string.IsNullOrEmpty(sessionId))
            {
                // Places the id in the outgoing channel's context, so a receiving service without
                // a SessionHeader can still recover it through GetContext.
                IContextManager ccm = proxy.GetProperty<IContextManager>();
                ccm.SetContext(new Dictionary<string, string> { { "SessionId", sessionId } });
            }
        }

        public static string GetSessionId()
        {
            SessionHeader header = GetSessionHeader();
            if (header != null)
            {
                return header.SessionId;
            }

            return GetContext("SessionId");
        }

        public static object ProcessSession(Type serviceType)
        {
            // A SessionHeader must be present on the current call, because its SessionId is read
            // without a null check on the header.
            SessionHeader header = GetSessionHeader();

            // if there is no session for this user then create one
            if (SessionManager.Get(header.SessionId) == null)
            {
                // The outer check avoids taking the lock when the session already exists; the
                // inner check stops two threads that both saw no session from each creating and
                // adding one.
                lock (sessionLock)
                {
                    if (SessionManager.Get(header.SessionId) == null)
                    {
                        // Each session gets its own nested container from the root, which
                        // Session.Dispose later disposes.
                        Session session = new Session(RootServiceContainer.Instance.GetNestedContainer(), header);
                        SessionManager.Add(header.SessionId, session);
                    }
                }
            }

            // An instance id that is already registered skips creation, so repeated calls with the
            // same InstanceId reuse one service object.
            if (SessionManager.Get(header.SessionId).InstanceManager[header.InstanceId] == null)
            {
                Session session = SessionManager.Get(header.SessionId);

                // Create an instance
                ServiceBase createdServiceInstance = (ServiceBase)session.ServiceContainer.GetInstance(serviceType);
                // Session and InstanceId are set before Add because InstanceManager.Add reads
                // service.Session for its log line and its diagnostics call.
                createdServiceInstance.Session = session;
                createdServiceInstance.InstanceId = header.InstanceId;

                // Store this instance so that it can be reused
                SessionManager.Get(header.SessionId).InstanceManager.Add(header.InstanceId, createdServiceInstance);
            }

            return SessionManager.Get(header.SessionId).InstanceManager[header.InstanceId];
        }

        public static object ProcessInterProcessSession(Type serviceType)
        {
            SessionHeader sessionHeader = GetSessionHeader();
            Session session = null;

            // if there is no session for this user then create one
            if (SessionManager.Get(sessionHeader.SessionId) == null)
            {
                lock (sessionLock)
                {
                    if (SessionManager.Get(sessionHeader.SessionId) == null)
                    {
                        session = new Session(RootServiceContainer.Instance.GetNestedContainer(), sessionHeader);
                        // The user comes from the in-process header and is copied only when the
                        // session is created here; an existing session keeps its user.
                        InProcSessionHeader inProcHeader = GetInProcSessionHeader();
                        session.User = inProcHeader.User;
                        SessionManager.Add(sessionHeader.SessionId, session);
                    }
                    else
                    {
                        session = SessionManager.Get(sessionHeader.SessionId);
                    }
                }
            }
            else
            {
                session = SessionManager.Get(sessionHeader.SessionId);
            }

            // Create an instance of InProcServiceBase
            var service = (InProcServiceBase)session.ServiceContainer.GetInstance(serviceType);
            // The service is bound to a new InProcSession built from the in-process header, not to
            // the Session found above.
            service.Session = ProcessInProcSession();

            return service;
        }

        public static InProcSession ProcessInProcSession()
        {
            InProcSessionHeader inProcHeader = GetInProcSessionHeader();
            // The initializer reads inProcHeader.Contexts even though the constructor tolerates a
            // null header, so an InProcSessionHeader must be present.
            var inProcSession = new InProcSession(inProcHeader) {Contexts = inProcHeader.Contexts};
            return inProcSession;
        }

        public static InProcSessionHeader GetInProcSessionHeader()
        {
            return Header<InProcSessionHeader>.Get();
        }

        /// <summary>
        /// Returns the SessionHeader instance from OperationContext, if it is missing returns null.
        /// </summary>
        /// <returns>SessionHeader</returns>
        public static SessionHeader GetSessionHeader()
        {
            return Header<SessionHeader>.Get();
        }

        /// <summary>
        /// Returns the string representation of the requested key, if it is missing returns null.
        /// </summary>
        private static string GetContext(string key)
        {
            // Outside a WCF operation there is no context to read, so the result is null.
            if (OperationContext.Current == null)
            {
                return null;
            }

            if (OperationContext.Current.IncomingMessageProperties.ContainsKey(ContextMessageProperty.Name))
            {
                // The context property holds the name/value pairs sent through the caller's
                // context channel, such as the SessionId set by SetSessionId.
                ContextMessageProperty prop = OperationContext.Current.IncomingMessageProperties[ContextMessageProperty.Name] as ContextMessageProperty;

                if (!prop.Context.ContainsKey(key))
                {
                    return null;
                }
                return prop.Context[key];
            }

            return null;
        }

        public static IContainer GetSessionContainer()
        {
            string sessionId = string.Empty;
            IContainer container = null;

            // The in-process header takes precedence: its SessionId is used whenever that header
            // exists, and the SessionHeader is read only when it does not.
            InProcSessionHeader inProcHeader = Header<InProcSessionHeader>.Get();
            if (inProcHeader == null)
            {
                SessionHeader sessionHeader = Header<SessionHeader>.Get();
                if (sessionHeader != null)
                {
                    sessionId = sessionHeader.SessionId;
                }
            }
            else
            {
                sessionId = inProcHeader.SessionId;
            }

            // With no id from either header the result is null; with an id, the session has to be
            // registered in SessionManager already.
            if (!string.IsNullOrEmpty(sessionId))
            {
                Session session = SessionManager.Get(sessionId);
                container = session.ServiceContainer;                
            }

            return container;
        }
    }
}

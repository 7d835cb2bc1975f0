/*
 * Carries an in-process caller's session values copied from an InProcSessionHeader and resolves
 * context objects by type. GetContext first looks in the local Contexts dictionary, keyed by the
 * type's full name, and otherwise falls back to the server-side Session that SessionManager holds
 * under SessionId; Diagnostic also reaches that Session.
 */
using System.Collections.Generic;
using System.Linq;
using GalraNo.iFX.Contract;
using GalraNo.iFX.Core;

namespace RenvoVo.Server.SessionManagement
{
    public class InProcSession
    {
        public InProcSession() { }

        public InProcSession(InProcSessionHeader header)
        {
            // A null header leaves every property at its default, including a null SessionId and a
            // null Contexts.
            if (header != null)
            {
                SessionId = header.SessionId;
                EnterpriseId = header.EnterpriseId;
                PracticeId = header.PracticeId;
                ProductId = header.ProductId;
                TimeZone = header.TimeZone;
                UserId = header.UserId;
                Contexts = header.Contexts;
            }
        }

        public string EnterpriseId { get; set; }        
        public string PracticeId { get; set; }        
        public int UserId { get; set; }        
        public SourceApplication ProductId { get; set; }        
        public string TimeZone { get; set; }

        [System.Runtime.Serialization.DataMember]
        internal string SessionId { get; set; }

        [System.Runtime.Serialization.DataMember]
        internal Dictionary<string, object> Contexts { get; set; }

        
        public T GetContext<T>()
        {
            T state = default(T);
            // A local entry takes precedence over any context of the same type held by the
            // Session; the stored object is cast to T, which throws InvalidCastException if it is
            // of another type.
            if (Contexts != null && Contexts.Keys.Any(k => k == typeof(T).FullName))
            {
                state = GetLocalContext<T>();
                return state;
            }

            Session session = SessionManager.Get(SessionId);
            // StateExists is checked first so that Session.GetContext only reads an existing
            // context and never creates one here; with no session or no entry the result is
            // default(T).
            if (session != null && session.StateExists<T>())
            {
                state = session.GetContext<T>();
            }
            return state;
        }

        private T GetLocalContext<T>()
        {
            return (T) Contexts[typeof(T).FullName];      
        }

        public IDiagnosticInstance Diagnostic
        {
            get
            {
                return SessionManager.Get(SessionId).Diagnostics.SessionDiagnostics;
            }
        }
    }
}

using System.Collections.Concurrent;

namespace GalraNo.SigEvents
{
    /// <summary>
    /// Significant events (sign-ins, charts opened, chart items changed) of each session, recorded
    /// as Info lines in the process log. The host adds a context when a session starts and
    /// removes it when the session ends.
    /// </summary>
    public static class SigEventClient
    {
        private static readonly SigEventContexts contexts = new SigEventContexts();

        /// <summary>The contexts by session id.</summary>
        public static SigEventContexts Context
        {
            get { return contexts; }
        }

        public static void AddContext(string sessionId)
        {
            contexts.Add(sessionId);
        }

        public static void RemoveContext(string sessionId)
        {
            contexts.Remove(sessionId);
        }
    }

    /// <summary>The event contexts of the open sessions.</summary>
    public sealed class SigEventContexts
    {
        private readonly ConcurrentDictionary<string, SigEventContext> items = new ConcurrentDictionary<string, SigEventContext>();

        /// <summary>The session's context; one is made if the session has none yet, so an event is never lost.</summary>
        public SigEventContext this[string sessionId]
        {
            get { return items.GetOrAdd(sessionId ?? string.Empty, id => new SigEventContext(id)); }
        }

        internal void Add(string sessionId)
        {
            items[sessionId] = new SigEventContext(sessionId);
        }

        internal void Remove(string sessionId)
        {
            SigEventContext removed;
            items.TryRemove(sessionId, out removed);
        }
    }
}

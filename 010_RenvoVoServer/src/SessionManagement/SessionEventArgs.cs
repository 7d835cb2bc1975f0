/*
 * Wraps a session id in a settable property.
 */
namespace RenvoVo.Server.SessionManagement
{
    public class SessionEventArgs
    {
        public SessionEventArgs(string sessionId) { SessionId = sessionId; }
        public string SessionId { get; set; }
    }
}

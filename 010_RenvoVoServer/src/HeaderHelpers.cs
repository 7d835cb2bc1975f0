/*
 * Copies custom WCF message headers between the current operation context and a message's header
 * collection, in the direction the caller gives, and does so only while an operation context
 * exists. When copying outbound, if the incoming session header names a session that
 * SessionManager knows, a fresh in-process session header is built from that session instead of
 * copying the existing one. When copying inbound, any incoming session header suppresses the
 * in-process copy. The logging header is copied on every call, and the session header is also
 * copied for inter-process calls. ContextKnownTypes caches a list of types scanned from the
 * contract assemblies.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Linq;

using GalraNo.iFX.Common;
using GalraNo.iFX.Contract;
using RenvoVo.Server.SessionManagement;

namespace RenvoVo.Server
{
	/// <summary>
	/// A static helper class for some common header options.
	/// </summary>
	internal static class HeaderHelpers
	{
		private static List<System.Type> m_ContextKnownTypes;

		internal static void CopyCustomHeaders()
		{
			if (OperationContext.Current != null)
			{
				// This executes the copy of all of the registered headers so that they no longer need to be 
				// on the current thread
				CopyCustomHeaders(OperationContext.Current.OutgoingMessageHeaders, HeaderCopyDirection.CurrentToHeader);
			}
		}

		internal static void CopyCustomHeaders(MessageHeaders outgoingMessageHeaders, HeaderCopyDirection direction, bool isInterProcess = false)
		{
			if (OperationContext.Current != null)
			{
				// A true result means the in-process header has already been handled, so the
				// generic copy runs only on false. isInterProcess is passed on as includeContexts,
				// so inter-process calls also carry the session's contexts and user.
				if (!CreateInProcSessionHeader(outgoingMessageHeaders, direction, isInterProcess))
				{
					Header<InProcSessionHeader>.CopyMessageHeader(outgoingMessageHeaders, direction);
				}
				Header<LoggingHeader>.CopyMessageHeader(outgoingMessageHeaders, direction);
				if (isInterProcess)
				{
					Header<SessionHeader>.CopyMessageHeader(outgoingMessageHeaders, direction);
				}
			}
		}

		internal static void CopyInterProcessCustomHeaders(MessageHeaders outgoingMessageHeaders, HeaderCopyDirection direction)
		{
			CopyCustomHeaders(outgoingMessageHeaders, direction, true);
		}

		private static bool CreateInProcSessionHeader(MessageHeaders outgoingMessageHeaders, HeaderCopyDirection direction, bool includeContexts = false)
		{
			// Outbound
			if (direction == HeaderCopyDirection.CurrentToHeader)
			{
				// If there is a session add an in proc header, otherwise add a session header
				var currentSessionHeader = Header<SessionHeader>.GetIncoming();
				if (currentSessionHeader != null)
				{
					// An unknown session id gives null, which falls through to return false, so
					// the existing in-process header is copied instead.
					var session = SessionManager.Get(currentSessionHeader.SessionId);
					if (session != null)
					{
						var outgoingSessionHeader = new InProcSessionHeader();

						// A session without a user leaves the enterprise, practice and user ids at
						// their defaults.
						if (session.User != null)
						{
							outgoingSessionHeader.EnterpriseId = session.User.EnterpriseId;
							outgoingSessionHeader.PracticeId = session.User.PracticeId;
							outgoingSessionHeader.UserId = session.User.UserId;
						}

						outgoingSessionHeader.SessionId = session.SessionId;
						outgoingSessionHeader.ProductId = session.ProductId;
						outgoingSessionHeader.TimeZone = session.TimeZone;

						if (includeContexts)
						{
							outgoingSessionHeader.Contexts = new Dictionary<string, object>();
							// Where is evaluated lazily while the loop adds entries, so each check
							// sees the earlier adds. If two context key types share the full name
							// "A.Ctx", only the first is kept.
							foreach (var context in session.Contexts.Where(context => !outgoingSessionHeader.Contexts.ContainsKey(context.Key.FullName)))
							{
								outgoingSessionHeader.Contexts.Add(context.Key.FullName, context.Value);
							}
							outgoingSessionHeader.User = session.User;
						}
						Header<InProcSessionHeader>.Add(outgoingSessionHeader, outgoingMessageHeaders);
						return true;
					}
				}
			}
			else
			{
				// In the inbound direction, an incoming session header alone returns true, so the
				// in-process header is not copied back.
				if (Header<SessionHeader>.GetIncoming() != null)
				{
					return true;
				}
			}

			return false;
		}

		public static List<System.Type> ContextKnownTypes
		{
			get
			{
				var ngAssemblies = HostHelpers.GalraNoAssemblies.Where(assemblyReferecne => assemblyReferecne.FullName.StartsWith("GalraNo.Contract")).ToArray();
				// The list is built on the first read and reused afterwards. Only assemblies whose
				// full name starts with "GalraNo.Contract" are scanned.
				return m_ContextKnownTypes ?? (m_ContextKnownTypes = Helpers.GetContextKnownTypesInAssemblies(ngAssemblies));
			}
		}
	}
}

using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using GalraNo.iFX.Contract;

namespace RenvoVo.Server
{
	/// <summary>
	/// Inspects the message being sent to/from the client and adds the cached messages into the header.
	/// </summary>
	class HeaderMessageInspector : IClientMessageInspector
	{
		public void AfterReceiveReply(ref Message reply, object correlationState)
		{
			// Reply headers are copied back onto the current thread so later calls see the same
			// session and logging data.
			HeaderHelpers.CopyCustomHeaders(reply.Headers, HeaderCopyDirection.HeaderToCurrent);
		}

		public object BeforeSendRequest(ref Message request, IClientChannel channel)
		{
			// No correlation state is needed, so AfterReceiveReply always gets null.
			HeaderHelpers.CopyCustomHeaders(request.Headers, HeaderCopyDirection.CurrentToHeader);
			return null;
		}
	}
}

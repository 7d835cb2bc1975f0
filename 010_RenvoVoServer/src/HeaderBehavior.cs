/*
 * An endpoint behavior that can be applied as an attribute or created from configuration through
 * its extension element. On the client side it adds a HeaderMessageInspector to the channel's
 * inspectors, so custom headers are copied onto outgoing requests and back from replies. Its
 * dispatch, binding-parameter and validation hooks do nothing.
 */
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace RenvoVo.Server
{
	[System.Obsolete("Use HeaderMessageInspectorBehavior instead of this class.")]
	class HeaderBehavior : System.Attribute, IEndpointBehavior
	{
		#region IEndpointBehavior Members

		void IEndpointBehavior.ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
		{
			clientRuntime.MessageInspectors.Add(new HeaderMessageInspector());
		}

		void IEndpointBehavior.ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher) { }

		void IEndpointBehavior.AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters){ }

		void IEndpointBehavior.Validate(ServiceEndpoint endpoint) { }

		#endregion
	}

	class HeaderBehaviorExtensionElement : BehaviorExtensionElement
	{
		protected override object CreateBehavior()
		{
			return new HeaderBehavior();
		}

		public override System.Type BehaviorType
		{
			// Configuration uses this type to match the element with the behavior that
			// CreateBehavior returns.
			get { return typeof(HeaderBehavior); }
		}
	}
}

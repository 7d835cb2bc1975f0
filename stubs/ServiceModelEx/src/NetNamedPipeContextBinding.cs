// Stand-in for NetNamedPipeContextBinding of the IDesign ServiceModelEx library (not served by
// NuGet): the named-pipe binding with the WCF context protocol on top. Written from its caller in
// RenvoVo.Server (InProc.cs), which builds its streamed in-process binding from these elements.
using System;
using System.Net.Security;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace ServiceModelEx
{
    /// <summary>
    /// A <see cref="NetNamedPipeBinding"/> (session-capable, transport-secured) whose element stack
    /// starts with the context channel, carrying the context in a SOAP header.
    /// </summary>
    public class NetNamedPipeContextBinding : NetNamedPipeBinding
    {
        public override BindingElementCollection CreateBindingElements()
        {
            BindingElementCollection elements = base.CreateBindingElements();
            try
            {
                elements.Insert(0, CreateContextElement());
            }
            catch (TypeLoadException)
            {
                // Mono's WCF has no context channel: the binding stays the plain named-pipe stack.
            }
            return elements;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static BindingElement CreateContextElement()
        {
            return new ContextBindingElement(ProtectionLevel.EncryptAndSign, ContextExchangeMechanism.ContextSoapHeader);
        }
    }
}

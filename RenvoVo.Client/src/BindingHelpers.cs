using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace RenvoVo.Client
{
    /// <summary>
    /// Bindings shared by in-process hosts and their client proxies.
    /// </summary>
    public static class BindingHelpers
    {
        /// <summary>
        /// Named-pipe bindings (same machine): buffered, streamed and MTOM, each without message
        /// size limits and with a ten minute send timeout.
        /// </summary>
        public static class NetNamedPipe
        {
            /// <summary>The buffered binding for ordinary contracts.</summary>
            public static Binding GetGalraNoStandardBinding()
            {
                return Configure(new NetNamedPipeBinding(), TransferMode.Buffered);
            }

            /// <summary>The streamed binding for contracts named ...Streamed.</summary>
            public static Binding GetStreamedBinding()
            {
                return Configure(new NetNamedPipeBinding(), TransferMode.Streamed);
            }

            /// <summary>The streamed binding with the MTOM encoder, for contracts named ...Mtom.</summary>
            public static Binding GetMtomBinding()
            {
                BindingElementCollection elements = GetStreamedBinding().CreateBindingElements();
                elements.Remove<BinaryMessageEncodingBindingElement>();
                var mtom = new MtomMessageEncodingBindingElement();
                mtom.ReaderQuotas.MaxStringContentLength = int.MaxValue;
                mtom.ReaderQuotas.MaxArrayLength = int.MaxValue;
                // The encoder goes just above the transport, which stays last.
                elements.Insert(elements.Count - 1, mtom);
                return new CustomBinding(elements) { SendTimeout = TimeSpan.FromMinutes(10) };
            }

            private static Binding Configure(NetNamedPipeBinding binding, TransferMode transferMode)
            {
                binding.TransferMode = transferMode;
                binding.MaxReceivedMessageSize = int.MaxValue;
                if (transferMode == TransferMode.Buffered)
                {
                    binding.MaxBufferSize = int.MaxValue;
                }
                binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
                binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
                binding.SendTimeout = TimeSpan.FromMinutes(10);
                return binding;
            }
        }
    }
}

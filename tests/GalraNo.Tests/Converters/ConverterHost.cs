using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace GalraNo.Tests.Converters
{
    /// <summary>Mono's configuration reading, which opening a ServiceHost does, is not thread-safe: these tests run alone.</summary>
    [Xunit.CollectionDefinition("Converters", DisableParallelization = true)]
    public class ConvertersCollection
    {
    }

    /// <summary>
    /// Hosts a converter's service class on a free localhost port over basic HTTP, with the fault
    /// setting its program uses, and gives a client channel to it.
    /// </summary>
    internal sealed class ConverterHost<TContract> : IDisposable
    {
        private readonly ServiceHost host;
        private readonly ChannelFactory<TContract> factory;

        public ConverterHost(Type service, string path)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var address = new Uri("http://localhost:" + port + "/" + path);
            var binding = new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue, MaxBufferSize = int.MaxValue };
            host = new ServiceHost(service);
            host.AddServiceEndpoint(typeof(TContract), binding, address);
            ServiceDebugBehavior debug = host.Description.Behaviors.Find<ServiceDebugBehavior>();
            if (debug == null) host.Description.Behaviors.Add(debug = new ServiceDebugBehavior());
            debug.IncludeExceptionDetailInFaults = true;
            host.Open();
            factory = new ChannelFactory<TContract>(binding, new EndpointAddress(address));
            Client = factory.CreateChannel();
        }

        public TContract Client { get; }

        public void Dispose()
        {
            factory.Abort();
            host.Close();
        }
    }
}

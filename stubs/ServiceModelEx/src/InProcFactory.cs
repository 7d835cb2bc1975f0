// Stand-in for InProcFactory of the IDesign ServiceModelEx library (not served by NuGet): hosts a
// service class in this process and hands back a WCF proxy to it. Written from its callers in
// RenvoVo.Server (InProc.cs): only the members they call.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace ServiceModelEx
{
    /// <summary>
    /// Hosts service classes in-process, one host per service and contract, opened on first use and
    /// kept open until the process ends. Settings given for a service take effect when its host opens
    /// (binding, throttle, singleton) or when a proxy is made (client behavior).
    /// </summary>
    public static class InProcFactory
    {
        private static readonly string s_BaseName = Guid.NewGuid().ToString("N");
        private static readonly object s_Lock = new object();
        private static readonly Dictionary<Type, Binding> s_Bindings = new Dictionary<Type, Binding>();
        private static readonly Dictionary<Type, ServiceThrottlingBehavior> s_Throttles = new Dictionary<Type, ServiceThrottlingBehavior>();
        private static readonly Dictionary<Type, IEndpointBehavior> s_ClientBehaviors = new Dictionary<Type, IEndpointBehavior>();
        private static readonly Dictionary<Type, object> s_Singletons = new Dictionary<Type, object>();
        private static readonly Dictionary<Tuple<Type, Type>, Tuple<ServiceHost, Binding, EndpointAddress>> s_Hosts =
            new Dictionary<Tuple<Type, Type>, Tuple<ServiceHost, Binding, EndpointAddress>>();
        private static readonly ConditionalWeakTable<object, ChannelFactory> s_Factories = new ConditionalWeakTable<object, ChannelFactory>();

        static InProcFactory()
        {
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => CloseHosts();
        }

        /// <summary>Serves every proxy of S from this one instance.</summary>
        public static void SetSingleton<S>(S singleton) where S : class
        {
            if (singleton == null)
            {
                throw new ArgumentNullException(nameof(singleton));
            }
            lock (s_Lock)
            {
                s_Singletons[typeof(S)] = singleton;
            }
        }

        /// <summary>Limits concurrent calls, sessions and instances of S.</summary>
        public static void SetThrottle<S>(int maxCalls, int maxSessions, int maxInstances)
        {
            lock (s_Lock)
            {
                s_Throttles[typeof(S)] = new ServiceThrottlingBehavior
                {
                    MaxConcurrentCalls = maxCalls,
                    MaxConcurrentSessions = maxSessions,
                    MaxConcurrentInstances = maxInstances
                };
            }
        }

        /// <summary>Adds the behavior to the client endpoint of every later proxy of S.</summary>
        public static void SetClientBehavior<S>(IEndpointBehavior behavior)
        {
            lock (s_Lock)
            {
                s_ClientBehaviors[typeof(S)] = behavior;
            }
        }

        /// <summary>Binding of S's host and proxies (default: <see cref="NetNamedPipeContextBinding"/>).</summary>
        public static void SetBinding<S>(Binding binding)
        {
            if (binding == null)
            {
                throw new ArgumentNullException(nameof(binding));
            }
            lock (s_Lock)
            {
                s_Bindings[typeof(S)] = binding;
            }
        }

        /// <summary>Returns a proxy of contract I to an in-process instance of S.</summary>
        public static I CreateInstance<S, I>() where S : class, I where I : class
        {
            return CreateProxy<I>(typeof(S), typeof(I));
        }

        /// <summary>Returns a proxy of the async contract A to S's endpoint of contract I.</summary>
        public static A CreateInstance<S, I, A>() where S : class, I where I : class where A : class
        {
            return CreateProxy<A>(typeof(S), typeof(I));
        }

        /// <summary>Closes the proxy's channel (aborting it when faulted or when closing fails) and its factory.</summary>
        public static void CloseProxy<I>(I instance) where I : class
        {
            ICommunicationObject channel = instance as ICommunicationObject;
            if (channel == null)
            {
                throw new ArgumentException("The instance is not a WCF proxy.", nameof(instance));
            }
            ChannelFactory factory;
            s_Factories.TryGetValue(instance, out factory);
            s_Factories.Remove(instance);
            Close(channel);
            if (factory != null)
            {
                Close(factory);
            }
        }

        private static T CreateProxy<T>(Type serviceType, Type contractType) where T : class
        {
            Tuple<ServiceHost, Binding, EndpointAddress> host;
            IEndpointBehavior behavior;
            lock (s_Lock)
            {
                host = GetHost(serviceType, contractType);
                s_ClientBehaviors.TryGetValue(serviceType, out behavior);
            }
            ChannelFactory<T> factory = new ChannelFactory<T>(host.Item2, host.Item3);
            if (behavior != null)
            {
                factory.Endpoint.Behaviors.Add(behavior);
            }
            T proxy = factory.CreateChannel();
            s_Factories.Add(proxy, factory);
            return proxy;
        }

        private static Tuple<ServiceHost, Binding, EndpointAddress> GetHost(Type serviceType, Type contractType)
        {
            var key = Tuple.Create(serviceType, contractType);
            Tuple<ServiceHost, Binding, EndpointAddress> entry;
            if (s_Hosts.TryGetValue(key, out entry) && entry.Item1.State == CommunicationState.Opened)
            {
                return entry;
            }
            Binding binding;
            if (!s_Bindings.TryGetValue(serviceType, out binding))
            {
                binding = new NetNamedPipeContextBinding();
            }
            binding = OverLoopbackTcpUnderMono(binding);
            Uri address = new Uri(binding.Scheme + "://localhost" + FreePort(binding) + "/" + s_BaseName + "/" + serviceType.FullName + "/" + contractType.FullName);

            object singleton;
            s_Singletons.TryGetValue(serviceType, out singleton);
            ServiceHost host = new InProcHost(serviceType, singleton);
            if (singleton != null)
            {
                host.Description.Behaviors.Find<ServiceBehaviorAttribute>().InstanceContextMode = InstanceContextMode.Single;
            }
            ServiceThrottlingBehavior throttle;
            if (s_Throttles.TryGetValue(serviceType, out throttle))
            {
                host.Description.Behaviors.Remove<ServiceThrottlingBehavior>();
                host.Description.Behaviors.Add(throttle);
            }
            host.AddServiceEndpoint(contractType, binding, address);
            host.Open();
            entry = Tuple.Create(host, binding, new EndpointAddress(address));
            s_Hosts[key] = entry;
            return entry;
        }

        /// <summary>
        /// A ServiceHost whose contracts are described from their types alone: Mono's WCF, describing
        /// a contract together with its service type, recurses without end (and the process dies) when
        /// the contract inherits IService : IDisposable.
        /// </summary>
        private sealed class InProcHost : ServiceHost
        {
            private readonly Type m_ServiceType;

            public InProcHost(Type serviceType, object singleton)
            {
                m_ServiceType = serviceType;
                if (singleton != null)
                {
                    InitializeDescription(singleton, new UriSchemeKeyedCollection());
                }
                else
                {
                    InitializeDescription(serviceType, new UriSchemeKeyedCollection());
                }
            }

            protected override ServiceDescription CreateDescription(out IDictionary<string, ContractDescription> implementedContracts)
            {
                ServiceDescription description = ServiceDescription.GetService(m_ServiceType);
                if (description.Behaviors.Find<ServiceBehaviorAttribute>() == null)
                {
                    description.Behaviors.Add(new ServiceBehaviorAttribute());
                }
                implementedContracts = new Dictionary<string, ContractDescription>();
                foreach (Type contract in m_ServiceType.GetInterfaces())
                {
                    if (contract.IsDefined(typeof(ServiceContractAttribute), false))
                    {
                        implementedContracts[contract.FullName] = ContractDescription.GetContract(contract);
                    }
                }
                return description;
            }
        }

        /// <summary>
        /// Mono's WCF has no named-pipe session channel: under Mono the pipe transport of the binding
        /// becomes a TCP transport on the loopback with the same transfer mode and size limit, and the
        /// pipe's Windows stream security is left out.
        /// </summary>
        private static Binding OverLoopbackTcpUnderMono(Binding binding)
        {
            BindingElementCollection elements = binding.CreateBindingElements();
            NamedPipeTransportBindingElement pipe = elements.Find<NamedPipeTransportBindingElement>();
            if (Type.GetType("Mono.Runtime") == null || pipe == null)
            {
                return binding;
            }
            elements.RemoveAll<StreamUpgradeBindingElement>();
            elements.Remove(pipe);
            elements.Add(new TcpTransportBindingElement { TransferMode = pipe.TransferMode, MaxReceivedMessageSize = pipe.MaxReceivedMessageSize });
            return new CustomBinding(elements) { SendTimeout = binding.SendTimeout, ReceiveTimeout = binding.ReceiveTimeout };
        }

        /// <summary>":port" of a free loopback port for a TCP binding; nothing for a pipe.</summary>
        private static string FreePort(Binding binding)
        {
            if (binding.Scheme != Uri.UriSchemeNetTcp)
            {
                return string.Empty;
            }
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return ":" + port;
        }

        private static void CloseHosts()
        {
            lock (s_Lock)
            {
                foreach (var entry in s_Hosts.Values)
                {
                    Close(entry.Item1);
                }
                s_Hosts.Clear();
            }
        }

        private static void Close(ICommunicationObject communicationObject)
        {
            if (communicationObject.State == CommunicationState.Faulted)
            {
                communicationObject.Abort();
                return;
            }
            try
            {
                communicationObject.Close();
            }
            catch (Exception ex) when (ex is CommunicationException || ex is TimeoutException)
            {
                communicationObject.Abort();
            }
        }
    }
}

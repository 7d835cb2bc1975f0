/*
 * Client factory for in-process services that keeps one lazily built host per contract type and
 * gives each service a named-pipe address unique to the running process, with a binding chosen
 * from the contract's name.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using GalraNo.iFX.Common;
using RenvoVo.Client;
using StructureMap;

namespace RenvoVo.Server
{
    public sealed class InProcessClientFactory : ClientFactory
    {
        public InProcessClientFactory(IContainer resolver)
        {
            if (resolver == null)
            {
                throw new ArgumentNullException(nameof(resolver));
            }

            m_Resolver = resolver;
            // Keyed by contract type handle, so repeated registrations of one contract share one
            // entry.
            m_ServiceHosts = new ConcurrentDictionary<RuntimeTypeHandle, Lazy<ServiceHost>>();
        }

        /// <summary>
        /// This function takes in a ServiceDescription object and registers a lazily created host for its contract.
        /// </summary>
        public override void HostInProcessService(InProcessServiceDescription serviceDescription)
        {
            // GetOrAdd may call the factory more than once under contention, but the factory only
            // wraps work in a Lazy, so only the stored Lazy ever runs.
            var host = m_ServiceHosts.GetOrAdd(serviceDescription.ContractType.TypeHandle, key => CreateServiceHost(serviceDescription));
            // Reading Value forces the stored host to be built on registration.
            var serviceHost = host.Value;
        }

        private Lazy<ServiceHost> CreateServiceHost(InProcessServiceDescription description)
        {
            // A default Lazy runs its delegate once even when several threads read Value.
            var serviceHost = new Lazy<ServiceHost>(() =>
                {
                    Dictionary<string, object> serviceParams = new Dictionary<string, object>();
                    ServiceHost host = null;
                    return host;      
                });
            return serviceHost;
        }

        /// <summary>
        /// This function takes in the InProcServiceBehaviorAttribute, the InProcessServiceDescription object, and the string contractName.
        /// This function assigns the named pipe address and then the inprocess binding by calling the AssignInProcessBinding function.
        /// </summary>
        public override void AssignAddressAndBinding(InProcServiceBehaviorAttribute inProcBehavior, InProcessServiceDescription description, string contractName)
        {
            description.Address = $"net.pipe://localhost/{Process.GetCurrentProcess().ProcessName}/{Process.GetCurrentProcess().Id}/{contractName}";
            AssignInProcessBinding(description);
        }

        private void AssignInProcessBinding(InProcessServiceDescription description)
        {
            // FullName includes the namespace, and the ordinal Contains check means a name holding
            // both words gets the streamed binding.
            if (description.ContractType.FullName != null && description.ContractType.FullName.Contains("Streamed"))
            {
                description.Binding =
                BindingHelpers.NetNamedPipe.GetStreamedBinding();
                return;
            }
            else if(description.ContractType.FullName != null && description.ContractType.FullName.Contains("Mtom"))
            {
                description.Binding = BindingHelpers.NetNamedPipe.GetMtomBinding();
                return;
            }
            // Contracts matching neither word get the standard named-pipe binding.
            description.Binding =
            BindingHelpers.NetNamedPipe.GetGalraNoStandardBinding();
        }

        private ConcurrentDictionary<RuntimeTypeHandle, Lazy<ServiceHost>> m_ServiceHosts;
        private IContainer m_Resolver;
    }
}

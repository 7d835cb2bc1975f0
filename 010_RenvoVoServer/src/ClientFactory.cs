/*
 * Builds in-process WCF client proxies from registered InProcessServiceDescription objects.
 * Descriptions are keyed by contract interface in one dictionary, so they must be added before
 * Create or CreateAsync can find them. CreateServiceInstance checks the description and calls the
 * HostInProcessService hook. It then builds a ChannelFactory for the requested contract and
 * returns a channel from it. CreateServiceDescription builds a single-instance description, and
 * the subclass's AssignAddressAndBinding fills in its address and binding.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using GalraNo.Core.Logging;
using GalraNo.iFX.Core;

namespace RenvoVo.Server
{
    public abstract class ClientFactory : IClientFactory
    {
        /// <summary>
        /// A description that has an AsyncContractType is stored under both the sync and async
        /// interface, so both keys point to the same object.
        /// </summary>
        private Dictionary<Type, InProcessServiceDescription> m_ServiceDescriptions;

        #region Constructors

        public ClientFactory()
        {
            m_ServiceDescriptions = new Dictionary<Type, InProcessServiceDescription>();
        }

        #endregion

        #region IClientFactory Members

        /// <summary>
        /// The description is checked before anything is stored. Adding a contract type that is
        /// already a key makes Dictionary.Add throw ArgumentException.
        /// </summary>
        void IClientFactory.AddServiceDescription(InProcessServiceDescription description)
        {
            ValidateServiceDescription(description);
            m_ServiceDescriptions.Add(description.ContractType, description);
            if (description.AsyncContractType != null)
            {
                m_ServiceDescriptions.Add(description.AsyncContractType, description);
            }
        }

        /// <summary>
        /// Checks run in order: null argument, non-interface type, then a type with no registered
        /// description. Each case throws a different exception type.
        /// </summary>
        object IClientFactory.Create(Type contractType)
        {
            if (contractType == null)
            {
                throw new ArgumentNullException("contractType");
            }

            if (!contractType.IsInterface)
            {
                throw new ArgumentException(Resources.ExceptionContractIsNotInterface);
            }

            if (!m_ServiceDescriptions.ContainsKey(contractType))
            {
                throw new InvalidOperationException(String.Format(Resources.ExceptionServiceDescriptionNotFound, contractType.Name));
            }

            InProcessServiceDescription description = m_ServiceDescriptions[contractType];
            return CreateServiceInstance(description, contractType);
        }

        /// <summary>
        /// Same steps as Create. Sync and async contracts share one dictionary, so the lookup
        /// succeeds for either kind of interface that was registered.
        /// </summary>
        object IClientFactory.CreateAsync(Type asyncContractType)
        {
            if (asyncContractType == null)
            {
                throw new ArgumentNullException("asyncContractType");
            }

            if (!asyncContractType.IsInterface)
            {
                throw new ArgumentException(Resources.ExceptionContractIsNotInterface);
            }

            if (!m_ServiceDescriptions.ContainsKey(asyncContractType))
            {
                throw new InvalidOperationException(String.Format(Resources.ExceptionServiceDescriptionNotFound, asyncContractType.Name));
            }

            InProcessServiceDescription description = m_ServiceDescriptions[asyncContractType];
            return CreateServiceInstance(description, asyncContractType);
        }

        /// <summary>
        /// All three arguments are required. The returned description is not stored; the caller
        /// must pass it to AddServiceDescription before creating clients.
        /// </summary>
        InProcessServiceDescription IClientFactory.CreateServiceDescription(
            Type contractType,
            Type implementingType,
            InProcServiceBehaviorAttribute inProcBehavior
            )
        {
            if (contractType == null)
            {
                throw new ArgumentNullException("contractType");
            }
            if (implementingType == null)
            {
                throw new ArgumentNullException("implementingType");
            }
            if (inProcBehavior == null)
            {
                throw new ArgumentNullException("inProcBehavior");
            }

            //This next call will throw if the contractType is not correct
            ContractDescription.GetContract(contractType);

            // InstanceContextMode.Single makes one service object answer every call made through
            // this description.
            InProcessServiceDescription description = new InProcessServiceDescription(contractType)
            {
                Implementation = implementingType,
                InstanceContextMode = InstanceContextMode.Single,
            };

            // The subclass receives the contract's full name, for example "Acme.IOrders", to build
            // the address. The address and binding it sets must be non-empty and non-null, or
            // later validation throws.
            AssignAddressAndBinding(inProcBehavior, description, contractType.FullName);
            return description;
        }

        #endregion

        #region Moved (as-is) from WcfHelper (Core.WinForms)
        /// <summary>
        /// The contract type is known only at run time, so the generic ChannelFactory is built
        /// through reflection. Its members are reached through dynamic. HostInProcessService runs
        /// first on every call, so the service side is ready before the channel points at it.
        /// </summary>
        public object CreateServiceInstance(
            InProcessServiceDescription serviceDescription,
            Type requestedContract
            )
        {
            ValidateServiceDescription(serviceDescription);

            HostInProcessService(serviceDescription);

            // For requestedContract IOrders this builds ChannelFactory<IOrders>. Activator then
            // picks the constructor taking a Binding and a string address.
            Type channelFactoryType = typeof(ChannelFactory<>).MakeGenericType(requestedContract);
            dynamic channelFactory = Activator.CreateInstance(channelFactoryType, serviceDescription.Binding, serviceDescription.Address);

            // Client behaviors and serializer settings must be applied before CreateChannel opens
            // the factory, because WCF does not allow endpoint behaviors to change once the
            // factory is open.
            if (serviceDescription.ClientBehavior != null)
            {
                ServiceEndpoint endpoint = (ServiceEndpoint)(channelFactory.Endpoint);
                endpoint.Behaviors.Add(serviceDescription.ClientBehavior);
            }
            SetDataContractSerializerBehavior(channelFactory);

            dynamic channel = channelFactory.CreateChannel();
            return channel;
        }

        /// <summary>
        /// Lifts the client-side object-graph item limit to int.MaxValue for each operation that
        /// uses DataContractSerializer. Operations without that behavior are left as they are.
        /// </summary>
        private void SetDataContractSerializerBehavior(dynamic channelFactory)
        {
            foreach (OperationDescription operation in channelFactory.Endpoint.Contract.Operations)
            {
                DataContractSerializerOperationBehavior dataContractBehavior =
                           operation.Behaviors.Find<DataContractSerializerOperationBehavior>()
                           as DataContractSerializerOperationBehavior;
                if (dataContractBehavior != null)
                {
                    dataContractBehavior.MaxItemsInObjectGraph = int.MaxValue;
                }
            }

        }

        /// <summary>
        /// Shared by AddServiceDescription and CreateServiceInstance. Each failed rule throws at
        /// once, so only the first broken rule is reported.
        /// </summary>
        public void ValidateServiceDescription(InProcessServiceDescription description)
        {
            if (description == null)
            {
                throw new ArgumentNullException("description");
            }

            if (String.IsNullOrEmpty(description.Address))
            {
                throw new InvalidOperationException(Resources.ExceptionServiceDescriptionAddrRequired);
            }
            if (description.Binding == null)
            {
                throw new InvalidOperationException(Resources.ExceptionServiceDescriptionBindingRequired);
            }
            if (description.ContractType == null)
            {
                throw new InvalidOperationException(Resources.ExceptionServiceDescriptionContractRequired);
            }
            if (!description.ContractType.IsInterface)
            {
                throw new InvalidOperationException(Resources.ExceptionServiceDescriptionContractNotInterface);
            }
            if (description.Implementation == null)
            {
                throw new InvalidOperationException(Resources.ExceptionServiceDescriptionImplRequired);
            }
            if (!description.ContractType.IsAssignableFrom(description.Implementation))
            {
                throw new InvalidOperationException(Resources.ExceptionServiceDescriptionImplIsNotContract);
            }
            // Each throttle value must be -1 or positive. For example, 0 and -5 throw, while -1
            // and 10 pass.
            if (description.ThrottledMaxCalls == 0 || description.ThrottledMaxCalls < -1)
            {
                throw new ArgumentOutOfRangeException("ThrottledMaxCalls");
            }
            if (description.ThrottledMaxInstances == 0 || description.ThrottledMaxInstances < -1)
            {
                throw new ArgumentOutOfRangeException("ThrottledMaxInstances");
            }
            if (description.ThrottledMaxSessions == 0 || description.ThrottledMaxSessions < -1)
            {
                throw new ArgumentOutOfRangeException("ThrottledMaxSessions");
            }
            // CustomErrorHandler holds a Type, not an instance. That type must implement
            // IErrorHandler.
            if (description.CustomErrorHandler != null)
            {
                if (!typeof(IErrorHandler).IsAssignableFrom(description.CustomErrorHandler))
                {
                    throw new InvalidOperationException(String.Format(Resources.ExceptionServiceDescriptionBadErrorHandler,
                        description.CustomErrorHandler.Name
                        ));
                }
            }
            if (description.AsyncContractType != null)
            {
                if (!description.AsyncContractType.IsInterface)
                {
                    throw new InvalidOperationException(String.Format(Resources.ExceptionServiceDescriptionAsyncContractNotInterface,
                        description.AsyncContractType.Name
                        ));
                }
            }
        }
        #endregion

        #region Abstract/Virtual Method
        /// <summary>
        /// Subclasses decide where and how the in-process service is reached by setting Address and
        /// Binding on the description.
        /// </summary>
        public abstract void AssignAddressAndBinding(InProcServiceBehaviorAttribute inProcBehavior, InProcessServiceDescription description, String contractName);
        /// <summary>
        /// Runs on every CreateServiceInstance call, not once per description. An override that
        /// opens a host has to tolerate being called repeatedly.
        /// </summary>
        public virtual void HostInProcessService(InProcessServiceDescription serviceDescription)
        {

        }
        #endregion

    }
}

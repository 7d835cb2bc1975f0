using System;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using GalraNo.iFX.Contract;
using StructureMap;
using StructureMap.Configuration.DSL;
using StructureMap.Pipeline;
using System.Globalization;

namespace RenvoVo.Server
{
    /// <summary> Helper class for registering InProcess Services </summary>
    public static class RegisterService
    {
        #region Public Methods
        
        /// <summary> Registers the given <see cref="Type"/> or <see cref="Interface"/> with the <see cref="IClientFactory"/> </summary>
        /// <param name="registry"><see cref="Registry"/> to use to register new <see cref="Type"/>s</param>
        /// <param name="type"><see cref="Type"/> to register as a <see cref="Client"/></param>
        /// <param name="clientFactory"><see cref="IClientFactory"/> to use for registration</param>
        /// <exception cref="ArgumentNullException"><c>registry</c> or <c>type</c> or <c>clientFactory</c> is null</exception>
        /// <exception cref="InvalidOperationException">When <see cref="type"/> is missing the <see cref="InProcServiceBehaviorAttribute"/></exception>
        public static void Register (Registry registry, Type type, IClientFactory clientFactory)
        {
            if (registry == null)
            {
                throw new ArgumentNullException("registry");
            }
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (clientFactory == null)
            {
                throw new ArgumentNullException("clientFactory");
            }
            // get the proper attribute
            InProcServiceBehaviorAttribute inProcBehavior = type.GetCustomAttributes(false).OfType<InProcServiceBehaviorAttribute>().FirstOrDefault();
            if (inProcBehavior == null)
            {
                // The attribute must sit directly on the type, since GetCustomAttributes(false)
                // ignores attributes from base classes.
                throw new InvalidOperationException(string.Format(Resources.ExceptionMissingInProcServiceBehavior, type.Name));
            }
            // register the new type(s)
            Register(registry, type, inProcBehavior, clientFactory);
        }
        
        /// <summary> Registers the given <see cref="Type"/> or <see cref="Interface"/> with the <see cref="IClientFactory"/> </summary>
        /// <param name="registry"><see cref="Registry"/> to use to register new <see cref="Type"/>s</param>
        /// <param name="type"><see cref="Type"/> to register as a <see cref="Client"/></param>
        /// <param name="inProcBehavior"><see cref="InProcServiceBehaviorAttribute"/> to use for this <see cref="Type"/></param>
        /// <param name="clientFactory"><see cref="IClientFactory"/> to use for registration</param>
        /// <exception cref="ArgumentNullException"><c>registry</c> or <c>type</c> or inProcBehavior or <c>clientFactory</c> is null</exception>
        public static void Register(Registry registry, Type type, InProcServiceBehaviorAttribute inProcBehavior, IClientFactory clientFactory)
        {
            // Each contract found below gets a service description added to the factory and a
            // container registration that resolves to a client proxy rather than the type itself.
            if (registry == null)
            {
                throw new ArgumentNullException("registry");
            }
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (inProcBehavior == null)
            {
                throw new ArgumentNullException("inProcBehavior");
            }
            if (clientFactory == null)
            {
                throw new ArgumentNullException("clientFactory");
            }

            // get the contracts for the type - any service contract, or an interface named after the type
            var contracts = type.GetInterfaces ().Where (i => (typeof (IService).IsAssignableFrom (i) && i != typeof (IService)) ||
                                  // an exact match?
                    i.Name.Equals("I" + type.Name, System.StringComparison.OrdinalIgnoreCase) ||
                                   // or the streamed contracts?
                    i.Name.Equals("I" + type.Name + "Streamed", System.StringComparison.OrdinalIgnoreCase) ||
                    i.Name.Equals("I" + type.Name + "Mtom", System.StringComparison.OrdinalIgnoreCase)
                );

            // process each contract
            foreach (var contract in contracts)
            {
                // check we support or do not support callback contracts
                CheckCallbackContractExists (contract);

                // now create a service client description for this contract
                InProcessServiceDescription serviceDescription = clientFactory.CreateServiceDescription(contract, type, inProcBehavior);
                // add the service client to the list of known services
                clientFactory.AddServiceDescription(serviceDescription);
                
                // tie the generic contract to the proxy that will call the code
                registry.For(contract).LifecycleIs(new UniquePerRequestLifecycle()).Use(ctx => clientFactory.Create(contract));

                // for ease of using async, create a registration for the async version
                if (serviceDescription.AsyncContractType != null)
                {
                    // Each resolve creates a fresh async proxy through the factory, matching the
                    // per-request lifecycle of the synchronous contract.
                    registry.For(serviceDescription.AsyncContractType).LifecycleIs(new UniquePerRequestLifecycle()).Use(ctx => clientFactory.CreateAsync(serviceDescription.AsyncContractType));
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary> Verifies that if the contract says that it has a callback contract then we support that type </summary>
        /// <param name="contact">Type of contract</param>
        private static void CheckCallbackContractExists (Type contact)
        {
            // the contract that we support
            var contractAttribute = contact.GetCustomAttributes (typeof (ServiceContractAttribute), false).FirstOrDefault () as ServiceContractAttribute;
            // Contracts that declare a callback contract are rejected, so an exception stops
            // registration partway and earlier contracts in the loop stay registered.
            if (contractAttribute != null && contractAttribute.CallbackContract != null)
            {
                // Substring(1) drops the first character of the interface name, so "IFoo" appears
                // as "Foo"; a one-letter name gives an empty string.
                throw new Exception (string.Format(CultureInfo.CurrentUICulture, "iFX - " + Resources.ExceptionCallbackServiceNotSupported, contact.Name.Substring (1)));
            }
        }

        #endregion
    }
}

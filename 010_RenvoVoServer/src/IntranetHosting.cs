/*
 * Builds WCF service hosts that describe a service from its class and its contract interfaces,
 * load its settings from a shared list of service configuration elements, and add a default
 * net.tcp endpoint when none is configured. The constructor runs InitializeDescription, which
 * calls CreateDescription and then ApplyConfiguration; that loads the matching element and then
 * ApplyServiceConfiguration, which the intranet host extends to add HTTP metadata and debug
 * behaviors first. A service class carrying the intranet behavior attribute is forced to per-call,
 * concurrent dispatch, gets an endpoint behavior naming IntranetInstanceProvider, per-operation
 * behaviors, and a logging error handler on every channel dispatcher.
 */
using RenvoVo.Server.SessionManagement;
using GalraNo.iFX.Formatter;
using GalraNo.iFX.Contract;
using GalraNo.Core;
using GalraNo.Core.ExceptionHandling;
using GalraNo.Core.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Dispatcher;
using RenvoVo.Server.Logging;

namespace RenvoVo.Server
{
    [ExcludeFromCodeCoverage]
    public class NGServiceHostBase : ServiceHost
    {
        /// <summary>
        /// 104857600 bytes is 100 MiB; it is used both as the message size limit and, cast to int,
        /// as the reader's array length quota, which it fits.
        /// </summary>
        protected Int64 MaxReceiveMessage
        {
            get
            {
                return 104857600;
            }
        }
        protected TimeSpan DefaultDebugTimeout
        {
            get
            {
                return new TimeSpan(0, 10, 0);
            }
        }
        /// <summary>
        /// With timeOut set to 2 this yields a two-minute send and receive timeout for the default
        /// binding.
        /// </summary>
        protected TimeSpan DefaultConnectivityTimeout      
        {
            get
            {

                int timeOut = 2;
               
                Trace.WriteLine("Sever in mins : " + timeOut);

                if (timeOut <= 0)
                {
                    return new TimeSpan(0, 2, 0);
                }

                return new TimeSpan(0, timeOut, 0);
            }
        }

        #region Constructors

        public NGServiceHostBase(Type serviceType, params Uri[] baseAddresses)
        {
            // Must be assigned before InitializeDescription, because that call runs the
            // CreateDescription override, which reads m_ServiceType.
            m_ServiceType = serviceType;
            InitializeDescription(serviceType, new UriSchemeKeyedCollection(baseAddresses));
        }

        private readonly Type m_ServiceType;

        /// <summary>
        /// As ServiceHost's own under .NET (the service class's behavior attributes included, which
        /// Mono's WCF leaves out), but each contract is described from its type alone: Mono's WCF,
        /// describing a contract together with its service type, recurses without end when the
        /// contract inherits IService : IDisposable.
        /// </summary>
        protected override ServiceDescription CreateDescription(out IDictionary<string, ContractDescription> implementedContracts)
        {
            ServiceDescription description = ServiceDescription.GetService(m_ServiceType);
            // Falls back to the service type's full name so the description always has a
            // configuration name.
            description.ConfigurationName = description.ConfigurationName ?? m_ServiceType.FullName;
            // Behavior attributes on the service class are added only when no behavior of the same
            // type is present, since the type-keyed behavior collection rejects a second instance
            // of a type.
            foreach (IServiceBehavior behavior in m_ServiceType.GetCustomAttributes(true).OfType<IServiceBehavior>().Where(b => !description.Behaviors.Contains(b.GetType())))
            {
                description.Behaviors.Add(behavior);
            }
            // Guarantees a ServiceBehaviorAttribute exists, so ValidateServiceBehavior always
            // finds one to force per-call and concurrent settings on.
            if (description.Behaviors.Find<ServiceBehaviorAttribute>() == null)
            {
                description.Behaviors.Add(new ServiceBehaviorAttribute());
            }
            // Each interface the service type implements that carries ServiceContractAttribute
            // becomes a contract, keyed by its full name; interfaces without the attribute are not
            // exposed.
            implementedContracts = m_ServiceType.GetInterfaces().Where(i => i.IsDefined(typeof(ServiceContractAttribute), false))
                .Select(i => ContractDescription.GetContract(i)).ToDictionary(c => c.ContractType.FullName);
            return description;
        }

        #endregion 

        #region Configuration

        /// <summary>
        /// Applies both GalraNo and developer configurations.
        /// </summary>
        protected override void ApplyConfiguration()
        {
            // Single throws when no element, or more than one, has the service type's full name,
            // so every hosted service needs exactly one configuration entry.
            ServiceElement se = GalraNo.iFX.Core.Settings.Services.Single(se2 => se2.Name == Description.ServiceType.FullName);
            // Loading configured endpoints before ApplyServiceConfiguration lets the net.tcp check
            // see them, so a configured net.tcp endpoint suppresses the default one.
            LoadConfigurationSection(se);
            ApplyServiceConfiguration();
        }

        protected void ApplyEndpoints()
        {
            // Check for endpoints if not a NetTcpBinding use netTcpBinding endpoint.
            if (!this.Description.Endpoints.Any(ep => ep.Binding is NetTcpBinding))
            {
                // apply all defaults
                ApplySmartClientEndpoints();
            }
        }

        protected virtual void ApplyServiceConfiguration()
        {
            ApplyEndpoints();         
        }

        protected void ApplyConfigOverriddenEndpoints()
        {
           
        }

        protected void ApplySmartClientEndpoints()
        {
            // Takes the text after the last dot of the description name; for "Orders.OrderService"
            // the contract looked up is "IOrderService", and a name without dots is used whole.
            string name = this.Description.Name.Substring(this.Description.Name.LastIndexOf(".") + 1);
            // The endpoint address is relative, the service's full type name, so
            // AddServiceEndpoint resolves it against a net.tcp base address and throws if the host
            // has none.
            string uri = this.Description.ServiceType.FullName;
            if (!this.Description.Endpoints.Any(e => e.Binding is NetTcpBinding))
            {
                AddServiceEndpoint(GetContract("I" + name), SetDefaultBinding(), uri);
            }
        }

        private Binding SetDefaultBinding()
        {
            // No transport or message security, with reliable sessions enabled by the
            // constructor's second argument.
            var tcpBinding = new NetTcpBinding(SecurityMode.None, true);
            tcpBinding.PortSharingEnabled = true;
            tcpBinding.MaxReceivedMessageSize = MaxReceiveMessage;
            tcpBinding.ReaderQuotas.MaxArrayLength = (int)MaxReceiveMessage;
            tcpBinding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            // Passes two minutes normally and ten minutes under a debugger.
            SetTimeouts(tcpBinding, DefaultConnectivityTimeout, DefaultDebugTimeout);

            return tcpBinding;
        }
        /// <summary>
        /// Omitted arguments default to one minute and ten minutes; only ReceiveTimeout and
        /// SendTimeout are set, open and close timeouts keep the binding defaults.
        /// </summary>
        private void SetTimeouts(Binding binding, TimeSpan? timeout = null, TimeSpan? debugTimeout = null)
        {
            if (!timeout.HasValue)
                timeout = new TimeSpan(0, 0, 1, 0);

            if (!debugTimeout.HasValue)
                debugTimeout = new TimeSpan(0, 0, 10, 0);


           
            // With a debugger attached the longer timeout is used so a call paused at a breakpoint
            // does not drop the channel.
            if (Debugger.IsAttached)
            {
                binding.ReceiveTimeout = debugTimeout.Value;
                binding.SendTimeout = debugTimeout.Value;
                return;
            }

            // no debugger attached
            binding.ReceiveTimeout = timeout.Value;
            binding.SendTimeout = timeout.Value;
        }

        protected Type GetContract(string name, bool validate = true)
        {
            // SingleOrDefault throws if two implemented interfaces share the short name, for
            // example the same name in different namespaces; with validate false a missing
            // interface yields null.
            Type i = Description.ServiceType.GetInterfaces().SingleOrDefault(i2 => i2.Name == name);
            if (validate && i == null)
            {
                throw new InvalidOperationException(
                    "The service '" + name + "' does not implement the required interface '" + name + "'.");
            }

            return i;
        }

        /// <summary>
        /// Affects only endpoints already in the description, so it has to run after endpoints are
        /// added; operations without a DataContractSerializerOperationBehavior are left unchanged.
        /// </summary>
        public void SetDataContractSerializer()
        {
            foreach (ServiceEndpoint endpoint in Description.Endpoints)
            {
                SetDataContractSerializer(endpoint.Contract.Operations);
            }
        }

        private void SetDataContractSerializer(OperationDescriptionCollection ops)
        {
            IEnumerable<DataContractSerializerOperationBehavior> behaviors = ops
                .Select(op => op.Behaviors.Find<DataContractSerializerOperationBehavior>())
                .Where(behavior => behavior != null);

            foreach (DataContractSerializerOperationBehavior behavior in behaviors)
            {
                behavior.MaxItemsInObjectGraph = Int32.MaxValue;
            }
        }

        #endregion
    }

    [ExcludeFromCodeCoverage]
    public class IntranetServiceHost : NGServiceHostBase, IIntranetServiceHost
    {
        #region Constructors

        public IntranetServiceHost(Type serviceType, params Uri[] baseAddresses)
            : base(serviceType, baseAddresses)
        {
        }

        #endregion Constructors

        #region Configuration

        /// <summary>
        /// Adds the metadata and debug behaviors before the base adds the default net.tcp endpoint.
        /// </summary>
        protected override void ApplyServiceConfiguration()
        {
            ApplyMex();
            base.ApplyServiceConfiguration();
        }

        private void ApplyMex()
        {
            // Without an http base address the host gets no metadata or help page behavior at all.
            if (this.BaseAddresses.Any(ba => ba.Scheme == "http"))
            {
                // When several http base addresses exist, only the first one is used.
                Uri httpBaseAddress = this.BaseAddresses.Where(b => b.Scheme == "http").FirstOrDefault();
                string name = this.Description.ServiceType.FullName;
                UriBuilder ub = new UriBuilder(httpBaseAddress.AbsoluteUri);
                // The metadata address is the http base address extended with the service's full
                // type name and "Mex".
                ub.Path += ("/" + name + "/Mex");
                Uri mexUri = ub.Uri;

				//Add Meta Data Behavior
				ServiceMetadataBehavior metadataBehavior;
                //Check in behavior collection if metadata behavior already exist
                var hasMetadataBehavior = true;
                // An existing metadata behavior, from configuration or attributes, is reused and
                // updated rather than replaced, since a second instance of the type cannot be
                // added.
                if ((metadataBehavior = (System.ServiceModel.Description.ServiceMetadataBehavior)this.Description.Behaviors.Where(b => b is System.ServiceModel.Description.ServiceMetadataBehavior).FirstOrDefault()) == null)
                {
                    hasMetadataBehavior = false;
                    metadataBehavior = new ServiceMetadataBehavior();
                }
                metadataBehavior.HttpGetEnabled = true;
                metadataBehavior.HttpGetUrl = mexUri;
                if (!hasMetadataBehavior)
                {
                    this.Description.Behaviors.Add(metadataBehavior);
                }

                //Add Debug Behavior
                ServiceDebugBehavior debugBehavior;
                //Check in behavior collection if debug behavior already exist
                var hasDebugBehavior = true;
                if ((debugBehavior = (System.ServiceModel.Description.ServiceDebugBehavior)this.Description.Behaviors.Where(b => b is System.ServiceModel.Description.ServiceDebugBehavior).FirstOrDefault()) == null)
                {
                    hasDebugBehavior = false;
                    debugBehavior = new ServiceDebugBehavior();
                }
                // The help page is served at the same address as the metadata.
                debugBehavior.HttpHelpPageUrl = mexUri;
                // Exception details stay out of faults even when a debug behavior came from
                // configuration.
                debugBehavior.IncludeExceptionDetailInFaults = false;
                if (!hasDebugBehavior)
                {
                    this.Description.Behaviors.Add(debugBehavior);
                }
            }
        }

        #endregion Configuration
    }

    /// <summary>
    /// Supplies service instances for intranet endpoints by delegating to the session layer with
    /// the host's service type; the incoming message does not influence which instance is returned.
    /// </summary>
    internal class IntranetInstanceProvider : IInstanceProvider
    {


        #region IntranetInstanceProvider Members

        public object GetInstance(InstanceContext instanceContext, Message message)
        {
            return SessionHelpers.ProcessSession(instanceContext.Host.Description.ServiceType);
        }

        public object GetInstance(InstanceContext instanceContext)
        {
            return SessionHelpers.ProcessSession(instanceContext.Host.Description.ServiceType);
        }

        /// <summary>
        /// Only ServiceBase instances that report Disposed and belong to a session are removed from
        /// that session's instance manager; other instances are left registered.
        /// </summary>
        public void ReleaseInstance(InstanceContext instanceContext, object instance)
        {
            if (instance is ServiceBase)
            {
				ServiceBase service = instance as ServiceBase;
				if (service.Disposed && service.Session != null)
				{
					service.Session.InstanceManager.Remove(service.InstanceId);
				}
			}
        }

        #endregion
    }

    internal class IntranetEndpointBehavior : EndpointBehaviorBase
    {
        public IntranetEndpointBehavior()
        {
            // Hands the base class the provider type; instances of it are created by code in the
            // base class.
            base.InstanceProvider = typeof(IntranetInstanceProvider);
        }
    }

    /// <summary>
    /// Inherited = false means a service class does not pick this attribute up from its base class,
    /// and only one may be applied per class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    [ExcludeFromCodeCoverage]
    public class ServiceBehaviorBase : Attribute, IServiceBehavior
    {
        #region WCF Service Behavior

        /// <summary>
        /// Instantiated with Activator for each channel dispatcher, so it needs a public
        /// parameterless constructor and must implement IErrorHandler.
        /// </summary>
        public Type CustomErrorHandler { get; set; }
        internal Type EndpointBehavior { get; set; }
        internal Type OperationBehavior { get; set; }

        #region IServiceBehavior Members

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        /// <summary>
        /// Adds endpoint behaviors, then operation behaviors, then error handlers; error handlers
        /// go on the host's channel dispatchers.
        /// </summary>
        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            AddEndPointAttributes(serviceDescription);
            AddOperationAttributes(serviceDescription);
            AddErrorHandler(serviceHostBase);
        }

        /// <summary>
        /// Where a ServiceBehaviorAttribute is present, its settings are overwritten here, whatever
        /// the service class declared.
        /// </summary>
        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            ValidateServiceBehavior(serviceDescription, serviceHostBase);
        }

        #endregion

        #endregion

        /// <summary>
        /// Endpoints already holding a behavior of exactly this type are skipped, so repeated calls
        /// do not add duplicates.
        /// </summary>
        internal virtual void AddEndPointAttributes(ServiceDescription serviceDescription)
        {
            if (EndpointBehavior != null)
            {
                ServiceEndpointCollection eps = serviceDescription.Endpoints;
                // Only add behavior if it doesn't already exist
                foreach (ServiceEndpoint ep in eps.Where(ep => !ep.Behaviors.Any(b => b.GetType().Equals(EndpointBehavior))))
                {
                    ep.Behaviors.Add((IEndpointBehavior)Activator.CreateInstance(EndpointBehavior));
                }
            }
        }

        /// <summary>
        /// Like the endpoint case, only operations lacking a behavior of exactly this type receive
        /// a new instance.
        /// </summary>
        internal virtual void AddOperationAttributes(ServiceDescription serviceDescription)
        {
            if (OperationBehavior != null)
            {
                foreach (ServiceEndpoint ep in serviceDescription.Endpoints)
                {
                    OperationDescriptionCollection ops = ep.Contract.Operations;
                    foreach (OperationDescription op in
                        ops.Where(op => !op.Behaviors.Any(b => b.GetType().Equals(OperationBehavior))))
                    {
                        op.Behaviors.Add((IOperationBehavior)Activator.CreateInstance(OperationBehavior));
                    }
                }
            }
        }

        internal virtual void AddErrorHandler(ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcher cd in serviceHostBase.ChannelDispatchers)
            {
                // The custom handler is skipped when it is LoggingErrorHandler, because one is
                // added unconditionally below.
                if (CustomErrorHandler != null && !CustomErrorHandler.Equals(typeof(LoggingErrorHandler)))
                {
                    cd.ErrorHandlers.Add((IErrorHandler)Activator.CreateInstance(CustomErrorHandler));
                }

                // Every dispatcher ends with a LoggingErrorHandler after any custom handler, since
                // error handlers are consulted in list order.
                cd.ErrorHandlers.Add(new LoggingErrorHandler());
            }
        }

        internal virtual void ValidateServiceBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            var serviceBehaviorAttributes = ((ServiceBehaviorAttribute)serviceDescription.Behaviors.FirstOrDefault(b => b is ServiceBehaviorAttribute));
            if (null != serviceBehaviorAttributes)
            {
                // Every call gets its own service instance and calls may run concurrently;
                // messages are accepted regardless of their To address.
                serviceBehaviorAttributes.InstanceContextMode = InstanceContextMode.PerCall;
                serviceBehaviorAttributes.ConcurrencyMode = ConcurrencyMode.Multiple;
                serviceBehaviorAttributes.UseSynchronizationContext = false;
                serviceBehaviorAttributes.AddressFilterMode = AddressFilterMode.Any;
            }
        }
    }

    [ExcludeFromCodeCoverage]
    public class IntranetServiceBehaviorAttribute : ServiceBehaviorBase
    {
        internal new Type CustomErrorHandler;

        #region Properties

        /// <summary>
        /// The security inspector reads this; when false, calls to the service skip the session and
        /// permission checks.
        /// </summary>
        public bool RequiresAuthentication { get; set; }
        public bool Singulate { get; set; }

        #endregion

        #region Constructor

        public IntranetServiceBehaviorAttribute()
        {
            RequiresAuthentication = true;
            // Makes the inherited AddEndPointAttributes attach IntranetEndpointBehavior to each
            // endpoint that lacks it.
            EndpointBehavior = typeof(IntranetEndpointBehavior);
        }

        #endregion

        #region WCF Service Behavior

        /// <summary>
        /// Ignores the OperationBehavior property and ensures every operation ends with an
        /// IntranetOperationBehaviorAttribute and has a DiagnosticBehaviorAttribute.
        /// </summary>
        internal override void AddOperationAttributes(ServiceDescription serviceDescription)
        {
            foreach (ServiceEndpoint ep in serviceDescription.Endpoints)
            {
                foreach (OperationDescription op in ep.Contract.Operations)
                {
                    IntranetOperationBehaviorAttribute operationBehavior =
                        op.Behaviors.Find<IntranetOperationBehaviorAttribute>();
                    int loc = -1;

                    if (operationBehavior == null)
                    {
                        // Operations without the attribute get one constructed with true.
                        operationBehavior = new IntranetOperationBehaviorAttribute(true);
                    }
                    else
                    {
                        // The position of an attribute declared on the contract is noted so it can
                        // be moved to the end.
                        loc = op.Behaviors.IndexOf(operationBehavior);
                    }


                    // Adding here appends, so the earlier index stays valid; e.g. [A, Intranet, B]
                    // becomes [A, Intranet, B, Diagnostic], then [A, B, Diagnostic], then [A, B,
                    // Diagnostic, Intranet].
                    if (!op.Behaviors.Any(behavior => behavior is DiagnosticBehaviorAttribute))
                    {
                        op.Behaviors.Add(new DiagnosticBehaviorAttribute());
                    }

                    // remove current operation attributes and add a new one in order to overwrite settings set from contract attributes
                    if (loc != -1)
                    {
                        // The existing instance is removed before being re-added because the
                        // type-keyed collection throws on a second entry of the same type.
                        op.Behaviors.RemoveAt(loc);
                    }

                    op.Behaviors.Add(operationBehavior);
                }
            }
        }

        #endregion
    }

  }

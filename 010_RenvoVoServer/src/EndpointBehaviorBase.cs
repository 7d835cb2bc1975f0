/*
 * A service-side WCF endpoint behavior. It sets the dispatcher's instance provider, created from
 * the InstanceProvider type. It raises the thread-pool worker minimum to the endpoint's
 * concurrent-call limit. It also routes dispatch through one static WorkerThreadPoolSynchronizer.
 * The binding, client and validation hooks are empty. GetInstanceProvider is virtual, so
 * subclasses can build the provider differently.
 */
using System;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;
using System.Threading;
using GalraNo.Core.Logging;
using System.ServiceModel;

namespace RenvoVo.Server
{
    class EndpointBehaviorBase : IEndpointBehavior
    {
        #region  static member(s)
        /// <summary>
        /// Static, so every endpoint using this behavior in the process shares one synchronization
        /// context.
        /// </summary>
        static WorkerThreadPoolSynchronizer synchronizer = new WorkerThreadPoolSynchronizer();
        #endregion

        #region Internal Properties

        /// <summary>
        /// Must name a type with a public parameterless constructor that implements
        /// IInstanceProvider. Otherwise Activator or the cast throws during ApplyDispatchBehavior.
        /// </summary>
        internal Type InstanceProvider { get; set; }

        #endregion
        
        #region IEndpointBehavior Members
        public void AddBindingParameters(ServiceEndpoint serviceEndpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceEndpoint serviceEndpoint, EndpointDispatcher endpointDispatcher)
        {
            //Set the instance provider if present
            endpointDispatcher.DispatchRuntime.InstanceProvider = GetInstanceProvider();

            //Optimize the size of the threadpool minimum to guarantee no additional thread creations
            int workMinThreads, iocpMinThreads;
            // Without a throttle, 16 is assumed. With MaxConcurrentCalls 64 and a current worker
            // minimum of 8, SetMinThreads(64, current IOCP minimum) is called.
            int maxConcurrentCalls = (endpointDispatcher.ChannelDispatcher.ServiceThrottle == null) ? 
                    16 : endpointDispatcher.ChannelDispatcher.ServiceThrottle.MaxConcurrentCalls;
            ThreadPool.GetMinThreads(out workMinThreads, out iocpMinThreads);

            // The minimum is only ever raised, never lowered. The IOCP minimum is passed back
            // unchanged.
            if (workMinThreads < maxConcurrentCalls)
            {
                ThreadPool.SetMinThreads(maxConcurrentCalls, iocpMinThreads);
                Logger.Info("Worker ThreadPool minThreads set to " + maxConcurrentCalls);
            }

            endpointDispatcher.DispatchRuntime.SynchronizationContext = synchronizer;
        }


        public void ApplyClientBehavior(ServiceEndpoint serviceEndpoint, ClientRuntime behavior)
        {
        }
        
        public void Validate(ServiceEndpoint endpoint)
        {
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Builds a new provider each time it is called, once per endpoint dispatcher. When
        /// InstanceProvider is unset it returns null, and that null is what ApplyDispatchBehavior
        /// assigns.
        /// </summary>
        virtual internal IInstanceProvider GetInstanceProvider()
        {
            IInstanceProvider provider = null;

            //Allocate an instance of the custom instance provider
            if (InstanceProvider != null)
            {
                provider = (IInstanceProvider)Activator.CreateInstance(InstanceProvider);
            }

            return provider;
        }


        #endregion
    }
}

/*
 * Generic wrappers that host service type S in process through ServiceModelEx's InProcFactory and
 * expose a client proxy for contract I, or for an async contract A. Every constructor chain ends
 * in the base constructor calling the abstract Initialize. Initialize registers a binding where
 * needed, a throttle and a HeaderBehavior client behavior for S, and only then creates the proxy.
 * Streamed and Mtom variants first register a named-pipe binding built by StreamedBinding, and
 * async variants first check with ValidateAsync that A mirrors I's operations. Settings are passed
 * per service type S rather than per wrapper instance.
 */
using System;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using ServiceModelEx;


namespace RenvoVo.Server
{
    [Obsolete("This class has been replaced by the introduction of dependency-injection into iFX")]
    public abstract class InProcBase<S,I>       
        where S : class,I
        where I : class
    {
        #region constructors...
        /// <summary>
        /// Passes int.MaxValue for calls, sessions and instances, so the default wrapper sets the
        /// largest throttle values.
        /// </summary>
        public InProcBase()
            :this(int.MaxValue, int.MaxValue, int.MaxValue)
        {
            return;
        }
        /// <summary>
        /// Initialize is a virtual call made from the base constructor, so an override runs before
        /// any derived constructor body and must not rely on state set there.
        /// </summary>
        public InProcBase(int maxCalls, int maxSessions, int maxInstances)
        {
            Initialize(maxCalls, maxSessions, maxInstances);
            return;
        }
        #endregion
        #region Proxy
        /// <summary>
        /// Filled in by a derived Initialize; async wrappers hide it with their own A-typed Proxy
        /// and leave this one unset.
        /// </summary>
        public I Proxy
        {
            get;
            internal set;
        }
        #endregion
        /// <summary>
        /// Overrides must register every InProcFactory setting for S before creating the proxy,
        /// because the proxy is created last.
        /// </summary>
        internal abstract void Initialize(int maxCalls, int maxSessions, int maxInstances);
        /// <summary>
        /// Activator.CreateInstance&lt;S&gt; needs a public parameterless constructor on S and
        /// throws if there is none.
        /// </summary>
        public static void Singleton()
        {
            InProcFactory.SetSingleton<S>(Activator.CreateInstance<S>());
            return;
        }
        /// <summary>
        /// Builds a streamed named-pipe binding; with activateMtom the binary encoder is swapped
        /// for MTOM, otherwise the binary encoder is kept with a raised string quota.
        /// </summary>
        internal Binding StreamedBinding(bool activateMtom)
        {
            NetNamedPipeBinding binding = new NetNamedPipeContextBinding();//<-- session, and secure by default

            // Works on a collection of binding elements, so the changes below only affect the
            // CustomBinding built from it.
            var elements = binding.CreateBindingElements();
            if (activateMtom)//replace the binary with Mtom
            {

                elements.Remove<BinaryMessageEncodingBindingElement>();
                MtomMessageEncodingBindingElement mtomBindingElement = new MtomMessageEncodingBindingElement();
                // Raises the MTOM buffer to ten times its default size.
                mtomBindingElement.MaxBufferSize = mtomBindingElement.MaxBufferSize * 10;
                // Count - 1 puts the encoder just ahead of the transport, which has to stay the
                // last element of a WCF binding stack.
                elements.Insert(elements.Count - 1, mtomBindingElement);
            }

            // Streamed mode plus an int.MaxValue message size lets large bodies cross the pipe
            // without being buffered whole.
            NamedPipeTransportBindingElement transport = elements.Find<NamedPipeTransportBindingElement>();
            transport.TransferMode = TransferMode.Streamed;
            transport.MaxReceivedMessageSize = int.MaxValue;

            var custom = new CustomBinding(elements);

            // Only matches when the binary encoder was kept; in the MTOM case it was removed and
            // the loop changes nothing.
            for (int i = 0; i < custom.Elements.Count(); i++)
            {
                Type t = custom.Elements[i].GetType();
                if (t == typeof(BinaryMessageEncodingBindingElement))
                {
                    BinaryMessageEncodingBindingElement be = (BinaryMessageEncodingBindingElement)custom.Elements[i];
                    be.ReaderQuotas.MaxStringContentLength = int.MaxValue; //<-- Needed to support large messages
                    custom.Elements[i] = be;

                }
            }


            // Ten minutes, to give long streamed sends time to complete.
            custom.SendTimeout = new TimeSpan(0, 10, 0);
            return custom;
        }
    }

    [Obsolete("This class has been replaced by the introduction of dependency-injection into iFX")]
    public abstract class InProcBaseAsync<S,I,A>: InProcBase<S,I>       
        where S : class,I
        where I : class
        where A : class
    {
        /// <summary>
        /// Declared with new, so code holding the object as InProcBase&lt;S,I&gt; sees the base
        /// I-typed Proxy, not this one.
        /// </summary>
        public new A Proxy
        {
            get;
            internal set;
        }
        /// <summary>
        /// Implicitly calls base(), which runs the int.MaxValue chain and therefore Initialize.
        /// </summary>
        public InProcBaseAsync()
        {
            return;
        }
        public InProcBaseAsync(int maxCalls, int maxSessions, int maxInstances)
            : base(maxCalls, maxSessions, maxInstances) { }
        /// <summary>
        /// Validate that the async root contract implements what it needs to.
        /// This is for conventions that do not enforce all of the details
        /// NameSpace for Op Contract is called Async, namespace for the service Async
        /// ServiceContact.Name set to the interface and name, and AsyncPattern=true for the OperationContract, 
        /// Attribute ...()]
        /// </summary>
        internal void ValidateAsync()
        {
            // Reads the first ServiceContractAttribute declared directly on A.
            var sca = typeof(A).GetCustomAttributes(typeof(ServiceContractAttribute), false) as ServiceContractAttribute[];
            // The name comparison is exact and uses I's simple type name without its namespace.
            if ((sca[0].Name == null) || !sca[0].Name.Equals(typeof(I).Name))
            {
                throw new InvalidOperationException("The InProc async contract must provide a ServiceContract.Name equal to the root contract name. (" + typeof(I).Name + " != " + (sca[0].Name == null ? typeof(A).Name : sca[0].Name) + ")");
            }
            // For an operation named Load on I, A must declare BeginLoad carrying an
            // OperationContract with AsyncPattern set to true.
            foreach (MethodInfo mi in typeof(I).GetMethods())
            {
                var bm = typeof(A).GetMethod("Begin"+mi.Name);
                if (bm != null)
                {
                    var oca = bm.GetCustomAttributes(typeof(OperationContractAttribute), false) as OperationContractAttribute[];
                    if (oca != null && oca.Length > 0 && oca[0].AsyncPattern == true)
                    {
                        continue;
                    }
                }
                // Thrown for the first operation without a matching Begin method, or whose Begin
                // method lacks AsyncPattern.
                throw new InvalidOperationException("The InProc async contract must provide the AsyncPattern for each operation in the root contract.");
            }
        }

        /// <summary>
        /// Closes the A-typed proxy created by Initialize.
        /// </summary>
        public void Close()
        {
            ServiceModelEx.InProcFactory.CloseProxy<A>(Proxy);
        }
    }

    /// <summary>
    /// Synchronous wrapper using InProcFactory's default binding, since its Initialize registers
    /// none.
    /// </summary>
    [Obsolete("This class has been replaced by the introduction of dependency-injection into iFX")]
    public class InProcService<S,I> : InProcBase<S,I>,IDisposable       
        where S : class,I
        where I:class
        {
            
        public InProcService()
            : base()
            {
                return;
            }
        public InProcService(int maxCalls, int maxSessions, int maxInstances)
            : base(maxCalls, maxSessions, maxInstances) { }

        /// <summary>
        /// Throttle and client behavior are registered before CreateInstance, so the proxy is
        /// created only after S's settings are in place.
        /// </summary>
        internal override void Initialize(int maxCalls, int maxSessions, int maxInstances)
        {
            InProcFactory.SetThrottle<S>(maxCalls, maxSessions, maxInstances);
            InProcFactory.SetClientBehavior<S>(new HeaderBehavior());
            Proxy = InProcFactory.CreateInstance<S, I>();
        }

        /// <summary>
        /// Closes the I-typed proxy created by Initialize.
        /// </summary>
        public void Dispose() {
            ServiceModelEx.InProcFactory.CloseProxy<I>(Proxy);
        
        }
    }

    /// <summary>
    /// Async wrapper over the default binding; it is closed through Close rather than Dispose.
    /// </summary>
    [Obsolete("This class has been replaced by the introduction of dependency-injection into iFX")]
    public class InProcServiceAsync<S, I, A> : InProcBaseAsync<S,I,A>
        where S : class, I
        where I : class
        where A : class
        {
            public InProcServiceAsync()
            : base()
                {
                    return;
                }
            public InProcServiceAsync(int maxCalls, int maxSessions, int maxInstances)
            : base(maxCalls, maxSessions, maxInstances) { }

            internal override void Initialize(int maxCalls, int maxSessions, int maxInstances)
            {
                // Checking A first makes a mismatched contract throw before anything is registered
                // for S.
                ValidateAsync();
                InProcFactory.SetThrottle<S>(maxCalls, maxSessions, maxInstances);
                InProcFactory.SetClientBehavior<S>(new HeaderBehavior());
                Proxy = InProcFactory.CreateInstance<S, I, A>();
            }
        }

    /// <summary>
    /// Streamed wrapper over the custom named-pipe binding, keeping the binary encoder.
    /// </summary>
    [Obsolete("This class has been replaced by the introduction of dependency-injection into iFX")]
    public class InProcServiceStreamed<S,I> : InProcBase<S,I>, IDisposable
        where S : class, I
        where I : class
        {
            public InProcServiceStreamed()
            : base()
                {
                    return;
                }
            public InProcServiceStreamed(int maxCalls, int maxSessions, int maxInstances)
            : base(maxCalls, maxSessions, maxInstances) { }

            internal override void Initialize(int maxCalls, int maxSessions, int maxInstances)
            {
                // false keeps the binary encoder, whose MaxStringContentLength is raised to
                // int.MaxValue.
                InProcFactory.SetBinding<S>(StreamedBinding(false));
                InProcFactory.SetThrottle<S>(maxCalls, maxSessions, maxInstances);
                InProcFactory.SetClientBehavior<S>(new HeaderBehavior());
                Proxy = InProcFactory.CreateInstance<S, I>();
            }

            public void Dispose()
            {
                ServiceModelEx.InProcFactory.CloseProxy<I>(Proxy);

            }
        }

    /// <summary>
    /// Streamed async wrapper combining the contract check with the binary streamed binding.
    /// </summary>
    [Obsolete("This class has been replaced by the introduction of dependency-injection into iFX")]
    public class InProcServiceStreamedAsync<S,I,A> : InProcBaseAsync<S,I,A>
        where S : class, I
        where I : class
        where A : class
        {
            public InProcServiceStreamedAsync()
            : base()
                {
                    return;
                }
            public InProcServiceStreamedAsync(int maxCalls, int maxSessions, int maxInstances)
            : base(maxCalls, maxSessions, maxInstances) { }

            internal override void Initialize(int maxCalls, int maxSessions, int maxInstances)
            {
                ValidateAsync();
                InProcFactory.SetBinding<S>(StreamedBinding(false));
                InProcFactory.SetThrottle<S>(maxCalls, maxSessions, maxInstances);
                InProcFactory.SetClientBehavior<S>(new HeaderBehavior());
                Proxy = InProcFactory.CreateInstance<S, I, A>();

            }
        }

    /// <summary>
    /// MTOM wrapper: the same streamed pipe, but with an MTOM encoder instead of the binary one.
    /// </summary>
    [Obsolete("This class has been replaced by the introduction of dependency-injection into iFX")]
    public class InProcServiceMtom<S,I> : InProcBase<S,I>, IDisposable
        where S : class, I
        where I : class
        {
            public InProcServiceMtom()
            : base()
                {
                    return;
                }
            public InProcServiceMtom(int maxCalls, int maxSessions, int maxInstances)
            : base(maxCalls, maxSessions, maxInstances) { }

            internal override void Initialize(int maxCalls, int maxSessions, int maxInstances)
            {
                // true swaps in the MTOM encoder with its enlarged buffer.
                InProcFactory.SetBinding<S>(StreamedBinding(true));
                InProcFactory.SetThrottle<S>(maxCalls, maxSessions, maxInstances);
                InProcFactory.SetClientBehavior<S>(new HeaderBehavior());
                Proxy = InProcFactory.CreateInstance<S, I>();
            }

            public void Dispose()
            {
                ServiceModelEx.InProcFactory.CloseProxy<I>(Proxy);

            }
        }

    /// <summary>
    /// MTOM async wrapper combining the contract check with the MTOM streamed binding.
    /// </summary>
    [Obsolete("This class has been replaced by the introduction of dependency-injection into iFX")]
    public class InProcServiceMtomAsync<S,I,A> : InProcBaseAsync<S,I,A>
        where S : class, I
        where I : class
        where A : class
        {
            public InProcServiceMtomAsync()
            : base()
                {
                    return;
                }
            public InProcServiceMtomAsync(int maxCalls, int maxSessions, int maxInstances)
            : base(maxCalls, maxSessions, maxInstances) { }

            internal override void Initialize(int maxCalls, int maxSessions, int maxInstances)
            {
                ValidateAsync();
                // The check runs before the binding is registered, as in the other async wrappers.
                InProcFactory.SetBinding<S>(StreamedBinding(true));
                InProcFactory.SetThrottle<S>(maxCalls, maxSessions, maxInstances);
                InProcFactory.SetClientBehavior<S>(new HeaderBehavior());
                Proxy = InProcFactory.CreateInstance<S, I, A>();

            }
        }
}

/*
 * An abstract IOperationInvoker that wraps an inner invoker. On the synchronous path it runs
 * InspectOperation first. It then calls the inner invoker, or makes a default return value when
 * inspection has nulled out the instance. It times the call and passes the result to
 * InspectReturnValue. Cleanup runs in every case. On the async path, InspectOperation and Cleanup
 * surround InvokeBegin, and InvokeEnd runs only Cleanup. In a chain of inspectors, only the
 * innermost one measures time.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using GalraNo.iFX.Common;
using GalraNo.Core.Logging;

namespace RenvoVo.Server
{
    /// <summary>
    /// Base invoker that allows inspection of operations before and after the call.
    /// </summary>
    abstract class InspectionInvoker : IOperationInvoker
    {
        #region Constructors

        public InspectionInvoker(OperationDescription operationDescription,
         IOperationInvoker previousInvoker)
        {
            OperationDesc = operationDescription;
            PreviousInvoker = previousInvoker;
        }

        #endregion

        #region Protected Properties

        protected OperationDescription OperationDesc { get; private set; }

        protected IOperationInvoker PreviousInvoker { get; private set; }

        #endregion

        #region Abstract Methods

        protected abstract void InspectOperation(ref object instance, MethodInfo operationInfo, object[] inputs);

        protected abstract void InspectReturnValue(object instance, MethodInfo operationInfo,
            object[] inputs, ref object returnValue);

        protected abstract void Cleanup(object instance, MethodInfo operationInfo, object[] inputs);

        #endregion

        #region Private Methods

        private MethodInfo OperationInfo()
        {
            // WCF leaves SyncMethod null for operations declared only in Begin/End form.
            // CreateDefaultReturnValue accepts a null value.
            return OperationDesc.SyncMethod;
        }

        /// <summary>
        /// Calls the return type's first public constructor with every argument null. For example,
        /// a constructor taking (string, object) gets (null, null). A type with no public
        /// constructor, such as void or an interface, gives null.
        /// </summary>
        private object CreateDefaultReturnValue(MethodInfo info)
        {
            object returnValue = null;

            if (info != null)
            {
                ConstructorInfo[] constructors = info.ReturnType.GetConstructors();
                if (constructors.Length > 0)
                {
                    returnValue = constructors[0].Invoke(new object[constructors[0].GetParameters().Length]);
                }
            }

            return returnValue;
        }

        #endregion

        #region IOperationInvoker Members

        public virtual object[] AllocateInputs()
        {
            return PreviousInvoker.AllocateInputs();
        }

        public object Invoke(object instance, object[] inputs, out object[] outputs)
        {
            object returnValue = new object();
            object[] invokeOutputs = new object[0];
            MethodInfo operationInfo = OperationInfo();

            try
            {
                // Timing is skipped when the inner invoker's direct base is InspectionInvoker. For
                // A wrapping B wrapping the default invoker, only B measures, so the time is
                // logged once. A class two levels below InspectionInvoker is not detected this
                // way.
                bool measureTime = PreviousInvoker.GetType().BaseType != typeof(InspectionInvoker);
                long startTime = 0;
                if (measureTime)
                {
                    startTime = ElapsedTimeHelper.StartTimer();
                }

                // An exception that is already a TargetInvocationException passes through
                // unchanged, so it is never wrapped twice.
                try { InspectOperation(ref instance, operationInfo, inputs); }
                catch (Exception e) when (!(e is TargetInvocationException)) { throw new TargetInvocationException(e); } // Mono's WCF answers only these with a fault

                // InspectOperation receives instance by ref and may set it to null. The inner
                // invoker is then skipped, and the caller gets an empty outputs array.
                if (instance == null)
                {
                    returnValue = CreateDefaultReturnValue(operationInfo);
                }
                else
                {
                    returnValue = PreviousInvoker.Invoke(instance, inputs, out invokeOutputs);
                }
                outputs = invokeOutputs;

                if (measureTime)
                {
                    double elapsed = ElapsedTimeHelper.ElapsedTime(startTime);
                    // The session diagnostics are updated only when the instance's direct base
                    // type is ServiceBase. Deeper subclasses are only logged.
                    if (instance != null && instance.GetType().BaseType != null && instance.GetType().BaseType == typeof(ServiceBase))
                    {
                        ((ServiceBase)instance).Session.Diagnostics.OnOperationEnd(instance.GetType().Name, elapsed);
                    }
                    Logger.Trace("iFX - " + String.Format(CultureInfo.CurrentUICulture, Resources.LoggerServiceCallDuration,
                        operationInfo.DeclaringType.FullName + "." + operationInfo.Name, elapsed));
                }

                // Runs after timing, so its cost is not counted. The ref parameter lets a subclass
                // replace the returned value.
                InspectReturnValue(instance, operationInfo, inputs, ref returnValue);
                return returnValue;
            }
            finally
            {
                // Runs even when inspection or the inner call throws. It receives the instance as
                // InspectOperation left it, which may be null.
                Cleanup(instance, operationInfo, inputs);
            }
        }

        /// <summary>
        /// No timing and no exception wrapping here. Cleanup runs as soon as InvokeBegin returns,
        /// which may be before the operation finishes.
        /// </summary>
        public IAsyncResult InvokeBegin(object instance, object[] inputs, AsyncCallback callback, object state)
        {
            MethodInfo operationInfo = OperationInfo();

            try
            {
                InspectOperation(ref instance, operationInfo, inputs);
                return PreviousInvoker.InvokeBegin(instance, inputs, callback, state);
            }
            finally
            {
                Cleanup(instance, operationInfo, inputs);
            }
        }

        /// <summary>
        /// Only Cleanup runs here, and it gets null inputs, so Cleanup overrides must handle a null
        /// array.
        /// </summary>
        public object InvokeEnd(object instance, out object[] outputs, IAsyncResult result)
        {
            object returnValue = null;
            MethodInfo operationInfo = OperationInfo();

            try
            {
                returnValue = PreviousInvoker.InvokeEnd(instance, out outputs, result);
                // The outputs from the inner invoker are passed through to the caller.
                return returnValue;
            }
            finally
            {
                Cleanup(instance, operationInfo, null);
            }
        }

        /// <summary>
        /// Reports the inner invoker's mode so the dispatcher picks the same sync or async path it
        /// would use without this wrapper.
        /// </summary>
        public bool IsSynchronous
        {
            get { return PreviousInvoker.IsSynchronous; }
        }

        #endregion
    }
}

/*
 * An InspectionInvoker that lets a call through only when the service instance is a ServiceBase.
 * After a synchronous call completes, it re-adds the current LoggingHeader through
 * Header<LoggingHeader>. Cleanup does nothing.
 */
using System;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.Reflection;
using GalraNo.iFX.Core;
using GalraNo.iFX.Common;
using GalraNo.iFX.Contract;
using GalraNo.Core.Logging;

namespace RenvoVo.Server
{
    /// <summary>
    /// Inspects and verifies both incoming and outgoing operations.
    /// </summary>
    class DiagnosticInspector : InspectionInvoker
    {
        public DiagnosticInspector(OperationDescription operationDescription,
         IOperationInvoker previousInvoker)
            : base(operationDescription, previousInvoker)
        {
        }

        protected override void InspectOperation(ref object instance, MethodInfo operationInfo, object[] inputs)
        {
            // On the synchronous path InspectionInvoker.Invoke wraps this exception in a
            // TargetInvocationException. InvokeBegin lets it through unwrapped.
            if (!(instance is ServiceBase))
            {
                throw new Exception(Resources.ExceptionCouldNotVerifyRequest);
            }
        }

        protected override void InspectReturnValue(object instance, MethodInfo operationInfo, 
            object[] inputs, ref object returnValue)
        {
            // Runs only after synchronous calls, since InvokeEnd never calls InspectReturnValue.
            Header<LoggingHeader>.Add(Header<LoggingHeader>.Get());
        }

        protected override void Cleanup(object instance, MethodInfo operationInfo, object[] inputs)
        {

        }
    }

}

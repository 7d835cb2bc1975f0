/*
 * A method-level WCF operation behavior. On the service side it replaces the operation's invoker
 * with a DiagnosticInspector that wraps the original invoker. Its client, binding and validation
 * hooks are empty.
 */
using System;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;

namespace RenvoVo.Server
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    class DiagnosticBehaviorAttribute : Attribute, IOperationBehavior
    {
        public DiagnosticBehaviorAttribute()
        {
        }

        public void AddBindingParameters(OperationDescription operationDescription,
                         BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(OperationDescription operationDescription,
               System.ServiceModel.Dispatcher.ClientOperation clientOperation)
        {
        }

        public void ApplyDispatchBehavior(OperationDescription operationDescription,
               System.ServiceModel.Dispatcher.DispatchOperation dispatchOperation)
        {
            // The existing invoker is read before being replaced so the inspector can forward the
            // real call to it. Swapping the order would leave the inspector wrapping itself.
            System.ServiceModel.Dispatcher.IOperationInvoker previousInvoker = dispatchOperation.Invoker;
            dispatchOperation.Invoker = new DiagnosticInspector(operationDescription, previousInvoker);
        }

        public void Validate(OperationDescription operationDescription)
        {
        }
    }
}

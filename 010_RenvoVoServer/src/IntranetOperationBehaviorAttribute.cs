/*
 * WCF operation behavior, applied once per method, that leaves the client side alone and wraps the
 * dispatch invoker in an IntranetSecurityInspector.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace RenvoVo.Server
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false), ]
    public class IntranetOperationBehaviorAttribute : Attribute, IOperationBehavior
    {
        #region Properties...
        /// <summary>
        /// Fixed by the constructor; the private setter keeps it read-only from outside.
        /// </summary>
        public bool RequiresAuthentication
        {
            get;
            private set;
        }
        #endregion
        #region Constructors...
        public IntranetOperationBehaviorAttribute(bool requiresAuthentication) 
        {
            RequiresAuthentication = requiresAuthentication;
        }
        #endregion
        #region IOperationBehavior Members
        /// <summary>
        /// No binding parameters are added.
        /// </summary>
        public void AddBindingParameters(OperationDescription operationDescription, BindingParameterCollection bindingParameters)
        {

        }

        public void ApplyClientBehavior(OperationDescription operationDescription, ClientOperation clientOperation)
        {

        }

        /// <summary>
        /// The previous invoker is passed to the inspector and is the only reference kept to it.
        /// </summary>
        public void ApplyDispatchBehavior(OperationDescription operationDescription, DispatchOperation dispatchOperation)
        {
            IOperationInvoker iOld = dispatchOperation.Invoker;//store the current
            dispatchOperation.Invoker = new IntranetSecurityInspector(operationDescription, iOld);
        }

        /// <summary>
        /// Performs no validation, so any operation accepts the attribute.
        /// </summary>
        public void Validate(OperationDescription operationDescription)
        {

        }
        #endregion
    }
}

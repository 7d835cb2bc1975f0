using System;
using GalraNo.Core;
using GalraNo.Core.ExceptionHandling;
using ExceptionHandler = GalraNo.Core.ExceptionHandling.ExceptionHandler;
using GalraNo.Core.Logging;
using RenvoVo.Server.Security;
using RenvoVo.Server.SessionManagement;
using GalraNo.iFX.Cache;
using GalraNo.iFX.Contract;
using GalraNo.iFX.PermissionSets;
using System.Linq;
using System.Reflection;
using System.ServiceModel.Dispatcher;
using System.Diagnostics.CodeAnalysis;

namespace RenvoVo.Server
{
    [ExcludeFromCodeCoverage]
    internal class IntranetSecurityInspector : InspectionInvoker
    {
        private static readonly object sessionLock = new object();

        #region Constructors

        public IntranetSecurityInspector(System.ServiceModel.Description.OperationDescription operationDescription, IOperationInvoker previousInvoker)
            : base(operationDescription, previousInvoker)
        {
        }

        #endregion

        #region Access Verification

        /// <summary>
        /// Ensure that the encrypted access connected with the message is relatively close to the current time.
        /// </summary>
        /// <param name="header">The GalraNo.iFX.Contract.SessionHeader to validate.</param>
        /// <param name="clientServerDiff">The time differnce between the client and the server</param>
        private void ValidateAccess(SessionHeader header, ref TimeSpan clientServerDiff)
        {
            // The token decrypts to the client's timestamp string; a failed decrypt or parse
            // rejects the request with a generic message.
            var encryptedAccess = header.AccessToken;
            string msGMT = null;
            try
            {
                msGMT = GalraNo.Core.Cryptography.NGAES.Decrypt(encryptedAccess, "ACCESS_TOKEN_KEY_PLACEHOLDER");
            }
            catch (Exception e)
            {
                Logger.Error("iFX - ");
                ExceptionHandler.HandleException(e);
                throw new Exception(Resources.ExceptionCouldNotVerifyRequest);
            }
            DateTime gmt;
            if (!DateTime.TryParse(msGMT, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out gmt))
            {
                throw new Exception(Resources.ExceptionCouldNotVerifyRequest);
            }

            // A zero offset means no stored offset yet, so the offset is taken from this token.
            // The check below then always passes for this request.
            if (clientServerDiff == TimeSpan.Zero)
                clientServerDiff = DateTime.Now.ToUniversalTime() - gmt;

            // make sure that this request is no older than 5 min old
            if (Math.Abs((DateTime.Now.ToUniversalTime() - (gmt + clientServerDiff)).TotalMinutes) > 5)
            {
                throw new Exception(Resources.ExceptionVerifyTimeZoneSettings);
            }
        }

        #endregion

        #region Behavior Identification

        private object[] InstanceAttributes(Object instance)
        {
            return instance.GetType().GetCustomAttributes(false);
        }

        /// <summary>
        /// Gets the attributes for the Operation.
        /// </summary>
        /// <param name="instance">The object whose attribute are being inspected.</param>
        /// <param name="info">The method that represents the operation.</param>
        /// <returns>The attributes.</returns>
        private object[] OperationAttributes(Object instance, MethodInfo info)
        {
            // Stays empty when there is no method info, so operation-level checks fall back to
            // their defaults.
            object[] attributes = new object[0];
            //if null skip operation attributes
            if (info != null)
            {
                // Looks up the method on the runtime type by name and parameter types, so
                // attributes on the implementing class's method count, not those on the contract
                // interface.
                attributes = instance.GetType()
                    .GetMethod(
                        info.Name,
                        info.GetParameters()
                        .Select(p => p.ParameterType).ToArray())
                    .GetCustomAttributes(false);
            }

            return attributes;
        }

        /// <summary>
        /// Determines whether the object needs authentication to be inspected further.
        /// </summary>
        /// <param name="instance">The object to evaluate.</param>
        /// <param name="attributes">The attributes for the instance.</param>
        /// <returns>If this object requires authentication, a "true" value will be returned. If anonymous access is
        /// permissible, then a "false" value will be returned."/></returns>
        private bool InstanceRequiresAuthentication(Object instance, object[] attributes)
        {
            // Defaults to requiring authentication; any exception while reading the attribute
            // keeps that default.
            bool output = true;

            try
            {
                if (attributes.Any(a => a is IntranetServiceBehaviorAttribute))
                {
                    output = ((IntranetServiceBehaviorAttribute)attributes.Single(a => a is IntranetServiceBehaviorAttribute)).RequiresAuthentication;
                }
            }
            catch { }

            return output;
        }

        /// <summary>
        /// Determines whether the passed operation needs authentication to be executed.
        /// </summary>
        /// <param name="instance">The object containing the operation to evaluate.</param>
        /// <param name="attributes">The attributes for the instance.</param>
        /// <returns>If this operation requires authentication, a "true" value will be returned. If anonymous access is
        /// permissible, then a "false" value will be returned.</returns>
        private bool OperationRequiresAuthentication(Object instance, object[] attributes)
        {
            // Same rule as for instances: authentication is required unless an
            // IntranetOperationBehaviorAttribute says otherwise, and errors keep it required.
            bool output = true;

            try
            {
                //check service operation behavior attributes
                if (attributes.Any(a => a is IntranetOperationBehaviorAttribute))
                {
                    output = ((IntranetOperationBehaviorAttribute)attributes.Single(a => a is IntranetOperationBehaviorAttribute)).RequiresAuthentication;
                }
            }
            catch { }

            return output;
        }

        #endregion Behavior Identification

        #region Permission Analysis

        /// <summary>
        /// Gets the permission data associated with the passed operation.
        /// </summary>
        /// <param name="instance">The object containing the operation.</param>
        /// <param name="attributes">The attributes for the operation.</param>
        /// <returns>The permission attributes.</returns>
        private PermissionAttribute[] RequiredPermissions(object instance, object[] attributes)
        {
            PermissionAttribute[] output = new PermissionAttribute[0];

            try
            {
                output = attributes.Where(a => a is PermissionAttribute).Select(a => (PermissionAttribute)a).ToArray();
            }
            catch { }

            return output;
        }

        /// <summary>
        /// Determines if the passed user has the necessary permissions to execute this operation.
        /// </summary>
        /// <param name="instance">The object containing the operation.</param>
        /// <param name="user">The user to evaluate.</param>
        /// <param name="attributes">The attributes for the operation.</param>
        /// <returns>If the user has permission, a "true" value will be returned. Otherwise, a "false" value will be
        /// returned.</returns>
        private bool HasPermission(object instance, RenvoVo.Server.Security.User user, object[] attributes)
        {
            // Every required permission must pass; the loop stops at the first failure. An
            // operation with no PermissionAttribute is allowed.
            bool output = true;
            var perms = RequiredPermissions(instance, attributes);

            foreach (var p in perms)
            {
                output = user.HasPermission(p.Type, p.TokenType, p.PermPos);
                if (!output)
                    break;
            }

            return output;
        }

        #endregion

        #region Operation Inspector Services

        /// <summary>
        /// Updates a known session with data gathered during the intranet operation inspection.
        /// </summary>
        /// <param name="header">The session header.</param>
        /// <param name="clientServerDiff">The time diff between the client machine and the server.</param>
        void UpdateSession(SessionHeader header, TimeSpan clientServerDiff)
        {
            Session session = SessionManager.Get(header.SessionId);

            if (session != null)
            {
                session.ClientServerDiff = clientServerDiff;
            }
        }

        /// <summary>
        /// Validates that the user has executed permissions to invoke the operation; otherwise a fault exception will be thrown.
        /// </summary>
        /// <param name="instance">The object being inspected.</param>
        /// <param name="operationInfo">The operation method.</param>
        /// <param name="header">The intranet session header.</param>
        private void InspectSecurity(ref object instance, MethodInfo operationInfo, SessionHeader header)
        {
            if (instance == null)
            {
                return;
            }

            // A service that does not require authentication skips session, user and permission
            // checks altogether.
            if (!InstanceRequiresAuthentication(instance, InstanceAttributes(instance)))
            {
                return;
            }

            // Past this point a known session is needed even for operations that allow anonymous
            // access.
            Session session = SessionManager.Get(header.SessionId);

            if (session == null)
            {
                throw new Exception(Resources.ExceptionOperationWithoutUser);
            }
            object[] attributes = OperationAttributes(instance, operationInfo);
            if (OperationRequiresAuthentication(instance, attributes) && session.User == null)
            {
                throw new Exception(Resources.ExceptionOperationWithoutUser);
            }

            if (!HasPermission(instance, (RenvoVo.Server.Security.User)session.User, attributes))
            {
                string userName = string.Empty;
                // Null when the user is not in the cached user list.
                userName = ListCache.Lists.Users.Where(u => u.UserId == session.User.UserId).Select(u => (u.LastName + ", " + u.FirstName)).SingleOrDefault();
                // HasPermission only fails when at least one permission exists, so Aggregate never
                // sees an empty sequence.
                Logger.Critical("iFX - " + string.Format(System.Globalization.CultureInfo.CurrentUICulture, Resources.LoggerPermissionDenial, session.User.UserId, instance.GetType().Name, operationInfo.Name, RequiredPermissions(instance, attributes).Select(a => Convert.ToString(a.PermPos, System.Globalization.CultureInfo.CurrentUICulture) + "," + Enum.GetName(typeof(PermissionType), a.Type)).Aggregate((aggregate, next) => aggregate + "> <" + next)));
                
                throw new Exception(string.Format(System.Globalization.CultureInfo.CurrentUICulture, Resources.ExceptionPermissionDenial, userName, session.User.UserId));
            }
        }

		/// <summary>
		/// Inspects a intranet operation to validate the security and connection settings for the caller.
		/// </summary>
		/// <param name="instance">Object, wherein the operation to be inspected resides.</param>
		/// <param name="operationInfo">The method being called.</param>
		/// <param name="header">The intranet session header.</param>
		private void InspectOperation(ref object instance, MethodInfo operationInfo, SessionHeader header)
        {
            // The stored client/server offset is reused so the age check measures drift from the
            // session's first request, not raw clock difference.
            TimeSpan clientServerDiff = TimeSpan.Zero;

            if (SessionManager.Get(header.SessionId) != null)
                clientServerDiff = SessionManager.Get(header.SessionId).ClientServerDiff;

            // The timestamp check runs first; the offset is stored and security inspected only
            // after it passes.
            ValidateAccess(header, ref clientServerDiff);
            UpdateSession(header, clientServerDiff);
            InspectSecurity(ref instance, operationInfo, header);
        }

        /// <summary>
        /// Gets the intranet session header from the input parameters.
        /// </summary>
        /// <param name="inputs">Parameters passed to the invoked method.</param>
        /// <returns>The header</returns>
        private SessionHeader GetHeader(Object[] inputs)
        {
            // The header comes from SessionHelpers, not from the operation inputs; a missing
            // header rejects the request.
            SessionHeader header = SessionHelpers.GetSessionHeader();

            if (header == null)
            {
                throw new Exception(Resources.ExceptionCouldNotVerifyRequest);
            }

            return header;
        }

        /// <summary>
        /// Inspects an operation for authentication and permission requirements.
        /// </summary>
        /// <param name="instance">Object, wherein the operation to be inspected resides.</param>
        /// <param name="operationInfo">The method being called.</param>
        /// <param name="inputs">The parameters with which to call the method.</param>
        protected override void InspectOperation(ref object instance, MethodInfo operationInfo, object[] inputs)
        {
            //not an iServiceBase implementation
            if (!(instance is ServiceBase))
            {
                // Only ServiceBase instances can be inspected; anything else is rejected before
                // header or session checks.
                throw new Exception(Resources.ExceptionCouldNotVerifyRequest);
            }
            InspectOperation(ref instance, operationInfo, GetHeader(inputs));
        }

        /// <summary>
        /// Override to revise the return value of a method implementation.
        /// </summary>
        /// <param name="instance">Object, wherein the operation resides.</param>
        /// <param name="operationInfo">The method being called.</param>
        /// <param name="inputs">The parameters with which to call the method.</param>
        /// <param name="returnValue">An object representing the return value of the method being called.</param>
        /// <remarks>This method is overridden to prevent the base implementation from being called.</remarks>
        protected override void InspectReturnValue(object instance, MethodInfo operationInfo, object[] inputs, ref object returnValue)
        {
        }

        /// <summary>
        /// Intended for derived classes to gracefully re-establish state persistence -- ex.: releasing the thread of execution as if the command was succesful.
        /// </summary>
        /// <param name="instance">Object, wherein the operation resides.</param>
        /// <param name="operationInfo">The method being called.</param>
        /// <param name="inputs">The parameters with which to call the method.</param>
        /// <remarks>This method is overridden to prevent the base implementation from being called.</remarks>
        protected override void Cleanup(object instance, MethodInfo operationInfo, object[] inputs)
        {
        }

        #endregion Message Inspector Services
    }
}

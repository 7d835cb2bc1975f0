using System;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using GalraNo.Core.ExceptionHandling;
using ExceptionHandler = GalraNo.Core.ExceptionHandling.ExceptionHandler;
using GalraNo.iFX.Contract;
using GalraNo.iFX.Core;

namespace RenvoVo.Server.Logging
{
    /// <summary> Custom ErrorHandler to be used to log WCF exceptions and marshal them back to the client </summary>
    public class LoggingErrorHandler : IErrorHandler
    {
        /// <summary>
        /// Gets the type of the exception to use when wrapping in a fault. Uses Exception unless specified otherwise, ie prevents the use of known derived types if they are not be supported on the client within a WCF server.
        /// </summary>
        /// <param name="error"></param>
        /// <param name="paramCount"></param>
        /// <returns></returns>
        private Type ExceptionType (Exception error, int paramCount)
        {
            Type retVal = error.GetType ();
            if (!retVal.GetConstructors ().Any (c =>
                {
                    var pars = c.GetParameters ();
                    // Matches a constructor with exactly paramCount parameters whose first is a
                    // string; with paramCount 1 this is the (string message) constructor.
                    if (pars.Count () == paramCount && pars[0].ParameterType == typeof (string))
                    {
                        return true;
                    }
                    return false;
                }))
            {
                // Types without such a constructor fall back to plain Exception so the fault can
                // still be built.
                retVal = typeof (Exception);
            }
            return retVal;
        }

        /// <summary>
        /// If the exception type requires 2 varibles in the constructor then the message is likely private which prevents it from begin cloned
        /// This function attempts to harden the clone and fails back to the original on failure
        /// </summary>
        /// <param name="error"></param>
        /// <returns></returns>
        private Exception CreateiFXException (Exception error)
        {
            try
            {
                // SingleOrDefault throws if more than one field name contains "message"; the catch
                // below then returns the original exception.
                FieldInfo fInfo = error.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SingleOrDefault(f => f.Name.ToLower().Contains("message"));
                return error.Copy(e =>
                    {
                        // ReSharper disable AccessToDisposedClosure
                        fInfo.SetValue (e, "iFX - " + e.Message, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.SetField, null, null);
                        // ReSharper restore AccessToDisposedClosure
                        return e;
                    });
            }
            catch
            {
                // NOTE: we are taking a chance here that the dll this ctor is references against where error was created is also not on the client
                // otherwise the FaultExceptionCreator will throw an exception so it can never get to the client
            }
            // Reached when copying fails, so the caller receives the unmodified exception.
            return error;
        }

        #region IErrorHandler Members

        /// <summary> Logs the exception and deals with throwing the correct exception back to the client </summary>
        /// <param name="error">Exception raised by a service operation.</param>
        /// <returns>Whether the message has been sent back to the client or not</returns>
        public bool HandleError (Exception error)
        {
            // only report the error if the header exists
            if (Header<SessionHeader>.IsIncomingHeaderAlive ())
            {
                // The error is only reported when a session header is present on the incoming
                // call.
                ExceptionHandler.HandleException(this.CreateiFXException(error));
            }
            // Returning false leaves WCF's default handling of the session and channel in place.
            return false; // allow the fx to drop the error
        }

        /// <summary> Provides a message (fault) returned to the client </summary>
        /// <param name="error">Exception raised by a service operation.</param>
        /// <param name="version">The version of SOAP message (either SOAP 1.1 or SOAP 1.2)</param>
        /// <param name="fault">The fault returned to the client</param>
        public void ProvideFault (Exception error, MessageVersion version, ref Message fault)
        {
            // ProvideFault reports the exception again even if HandleError already did.
            ExceptionHandler.HandleException(CreateiFXException(error));
            // Typed FaultException<T> instances are passed through so the client receives the
            // fault the service chose to throw.
            if (error.GetType().IsGenericType && error is FaultException) // specified exception
            {
                return;
            }
            try
            {
                Type exceptionType = null;
                object exception = null;
                // determine what type of exception:
                exceptionType = this.ExceptionType (error, 1);
                // create an instance of this new type
                exception = Activator.CreateInstance(exceptionType, error.Message);
                // build a fault around the concrete exception
                Type type = typeof(FaultException<>);
                Type[] typeArgs = new[]
                {
                    exceptionType
                };
                Type genericType = type.MakeGenericType(typeArgs);
                // Builds FaultException<T> using the chosen exception type; for example an
                // ArgumentException becomes FaultException<ArgumentException> with the same
                // message.
                var faultException = (FaultException) Activator.CreateInstance(genericType, exception, error.Message);
                
                // call this fault exception to create our soap version of the exception
                MessageFault messageFault = faultException.CreateMessageFault();
                // If any step throws, the catch leaves the fault as WCF prepared it.
                fault = Message.CreateMessage(version, messageFault, faultException.Action);
            }
            catch
            {
                // the message is missing a constructor with the message as a parameter
                // could also have been deep nested exception, custom exception originally from a client lib which was not on server etc...
            }
        }

        #endregion
    }
}

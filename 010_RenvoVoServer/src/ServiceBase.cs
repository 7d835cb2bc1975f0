using System;
using GalraNo.iFX.Common;
using RenvoVo.Server.SessionManagement;

namespace RenvoVo.Server
{
    /// <summary> Base class for services </summary>
    public abstract class ServiceBase : GalraNo.iFX.Contract.IService
    {
        /// <summary>
        /// Create's a service based on the session container.
        /// The type will be removed when released.
        /// </summary>
        /// <typeparam name="T">The type of the service</typeparam>
        /// <returns>The service instance</returns>
        public T CreateService <T>()
        {
            T retVal = Session.ServiceContainer.GetInstance<T>();
            // Only types that derive from InProcServiceBase, directly or indirectly, get a session.
            if(retVal is InProcServiceBase)
            {
                InProcServiceBase asInproc = retVal as InProcServiceBase;
                // Without a current session and user nothing is copied, and the in-proc service
                // keeps whatever session it already had.
                if(asInproc != null && this.Session != null && this.Session.User != null)
                {
                    asInproc.Session = new InProcSession();
                    asInproc.Session.EnterpriseId = this.Session.User.EnterpriseId;
                    asInproc.Session.PracticeId = this.Session.User.PracticeId;
                    asInproc.Session.ProductId = this.Session.ProductId;
                    asInproc.Session.SessionId = this.Session.SessionId;
                    asInproc.Session.TimeZone = this.Session.TimeZone;
                    asInproc.Session.UserId = this.Session.User.UserId;
                }
            }
            return retVal;
        }

        /// <summary>
        /// gets if the service has been disposed or not
        /// </summary>
        public bool Disposed { get; private set; }

        /// <summary>
        /// Gets or sets the session that this service is to be associated with
        /// </summary>
        public Session Session { get; set; }

        /// <summary>
        /// Gets or sets the id of this service, this is automatically set by the client factory
        /// </summary>
        public Guid InstanceId { get; set; }

        /// <summary> CTOR </summary>
        public ServiceBase()
        {
            this.Disposed = false;
            // Holds the value from ElapsedTimeHelper.StartTimer() at construction, which
            // CreateTime exposes as the create time in milliseconds.
            this.CreateTime = ElapsedTimeHelper.StartTimer();
        }

        /// <summary>
        /// gets the number of milliseconds it took to create the service
        /// </summary>
        public long CreateTime {get; private set;}

        /// <summary> Dtor </summary>
        public virtual void Dispose()
        {
            // Calling Dispose more than once is harmless; only the flag is set and subclasses add
            // their own cleanup by overriding.
            if(!this.Disposed)
            {
                this.Disposed = true;
            }
        }
    }
}

using System;
using StructureMap;
using StructureMap.Attributes;
using RenvoVo.Server.SessionManagement;

namespace RenvoVo.Server
{
    /// <summary>
    /// Base classes for all other inprocess services.
    /// </summary>
    public abstract class InProcServiceBase : IDisposable
    {
        /// <summary>
        /// Provides common behavior for all derived intranet services.
        /// </summary>
        protected InProcServiceBase()
        {
            return;
        }

        [SetterProperty]
        public IContainer ServiceContainer { get; set; }

        public InProcSession Session { get; set; }

        /// <summary>
        /// Creates the specified service instance and wires-up all dependencies.
        /// </summary>
        public T CreateService<T>()
        {
            // Instances come from the injected container; resolution fails if ServiceContainer was
            // never set.
            T service = ServiceContainer.GetInstance<T>();

            // Only types that derive directly from InProcServiceBase get a session; deeper
            // subclasses are returned without one.
            if(service.GetType().BaseType == typeof(InProcServiceBase))
            {
                InProcServiceBase serviceBase = service as InProcServiceBase;
                if (serviceBase != null)
                {
                    // The caller's session values are copied into a new session object, and a
                    // session the child already holds is left alone.
                    if (Session != null && serviceBase.Session==null)
                    {
                        serviceBase.Session = new InProcSession();
                        serviceBase.Session.EnterpriseId = this.Session.EnterpriseId;
                        serviceBase.Session.PracticeId = this.Session.PracticeId;
                        serviceBase.Session.ProductId = this.Session.ProductId;
                        serviceBase.Session.SessionId = this.Session.SessionId;
                        serviceBase.Session.TimeZone = this.Session.TimeZone;
                        serviceBase.Session.UserId = this.Session.UserId;
                    }
                }

            }


            return service;
        }

        /// <summary>
        /// Callers dispose the services they create; an in-process service holds nothing to release.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }
}

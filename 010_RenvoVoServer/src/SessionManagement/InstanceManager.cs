/*
 * Tracks one session's service instances by instance id and reports their start and end to that
 * session's diagnostics. Every access to the dictionary runs under padLock. Add keeps the first
 * instance stored under an id but records a start on each call; Remove records elapsed time, then
 * disposes and drops the instance; Clear and Dispose dispose every instance without recording an
 * end.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GalraNo.Core.Logging;
using GalraNo.iFX.Core;
using GalraNo.iFX.Common;

namespace RenvoVo.Server.SessionManagement
{
    public sealed class InstanceManager
    {
        private Dictionary<Guid, ServiceBase> m_Instances = new Dictionary<Guid, ServiceBase>();
        private object padLock = new object();

        public void Add(Guid instanceId, ServiceBase service)
        {
            lock (padLock)
            {
                // For an id that is already present, the stored instance stays and the passed
                // service is not kept.
                if (!m_Instances.ContainsKey(instanceId))
                {
                    m_Instances.Add(instanceId, service);

                    Logger.Trace("iFX - " + 
                        string.Format(CultureInfo.CurrentUICulture, Resources.LoggerServiceInstanceAdded, service.GetType().Name, service.Session.SessionId));
                }

                // Runs whether or not the id was new, so each Add call records a start.
                service.Session.Diagnostics.OnServiceStart(service.GetType().Name);
            }
        }

        public bool Empty()
        {
            bool empty = false;

            lock (padLock)
            {
                if (m_Instances.Count == 0)
                {
                    empty = true;
                }
            }

            return empty;
        }

        public void Clear()
        {
            lock (padLock)
            {
                // Keys are copied to an array so the loop and the first-key lookup work on a fixed
                // snapshot.
                Guid[] keys = m_Instances.Keys.ToArray();

                // The first stored instance supplies the session id for the log line; an empty
                // manager logs nothing.
                Session session = m_Instances.Keys.Count() > 0 ? m_Instances[keys[0]].Session : null;
                if (session != null)
                {
                    Logger.Trace("iFX - " + 
                        string.Format(CultureInfo.CurrentUICulture, Resources.LoggerServiceInstancesCleared, session.SessionId));
                }

                foreach (Guid instanceId in keys)
                {
                    // Disposal happens under the lock, and the dictionary is emptied only after
                    // every instance has been disposed; if one Dispose throws, the dictionary
                    // keeps all its entries.
                    m_Instances[instanceId].Dispose();
                }

                m_Instances.Clear();
            }
        }

        public void Remove(Guid instanceId)
        {
            lock (padLock)
            {
                if (m_Instances.ContainsKey(instanceId))
                {
                    Logger.Trace("iFX - " + 
                        string.Format(CultureInfo.CurrentUICulture, Resources.LoggerServiceInstanceRemoved, m_Instances[instanceId].GetType().Name, m_Instances[instanceId].Session.SessionId));
                    
                    // Elapsed time is measured from the instance's CreateTime before it is
                    // disposed, and is reported together with the type name.
                    double elapsedTime = ElapsedTimeHelper.ElapsedTime(m_Instances[instanceId].CreateTime);
                    m_Instances[instanceId].Session.Diagnostics.OnServiceEnd(m_Instances[instanceId].GetType().Name, elapsedTime);

                    m_Instances[instanceId].Dispose();
                    m_Instances.Remove(instanceId);
                }
            }
        }

        public ServiceBase this[Guid instanceId]
        {
            get
            {
                // An unknown id yields null instead of an exception, which
                // SessionHelpers.ProcessSession uses to decide whether to create an instance.
                ServiceBase service = null;

                lock (padLock)
                {
                    if (m_Instances.ContainsKey(instanceId))
                    {
                        service = m_Instances[instanceId];
                    }
                }

                return service;
            }
        }

        public void Dispose() { Clear(); }
    }
}

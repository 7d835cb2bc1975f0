using System;
using GalraNo.Core.Logging;

namespace GalraNo.Core
{
    /// <summary>
    /// The running program's instance: its name and log target, handed to the data layer with
    /// each database client. The host sets it once at start with InitializeProcessInstance.
    /// </summary>
    public class InstanceMgr
    {
        private static InstanceMgr processInstance;

        public InstanceMgr(string name, LogWriter logTarget)
        {
            Name = name;
            LogTarget = logTarget;
        }

        public string Name { get; private set; }

        public LogWriter LogTarget { get; private set; }

        /// <summary>The instance set by InitializeProcessInstance; null before that.</summary>
        public static InstanceMgr ProcessInstance
        {
            get { return processInstance; }
        }

        public static void InitializeProcessInstance(InstanceMgr instance)
        {
            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }
            processInstance = instance;
        }
    }
}

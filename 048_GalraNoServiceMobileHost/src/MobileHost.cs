/*
 * Runs the mobile host as a Windows service. The constructor sets up imaging, logging and session
 * hooks. OnStart may rewire and restart a companion MobileHostInterProcess service, then hands
 * host start-up to a foreground worker thread. When a service with the derived companion name is
 * installed, OnStart stops it, copies this service's connection strings and log level into its
 * config, and rebuilds this service's WCF client endpoints to target each service the companion
 * declares. It then saves both configs and starts the companion again. Session events keep audit
 * and signal-event contexts in step with live sessions, and OnStop unwinds this and signals the
 * static stop event that the keep-alive thread waits on.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.ServiceProcess;
using RenvoVo.Server;
using GalraNo.Core.Logging;
using GalraNo.Core.ExceptionHandling;
using GalraNo.iFX.Core;
using GalraNo.Core;
using GalraNo.Engine.ImageProcessor;
using System.Configuration;
using System.Security;
using RenvoVo.Server.SessionManagement;
using System.Reflection;
using System.IO;
using System.Configuration.Install;
using System.Runtime.CompilerServices;
using GalraNo.Audit.Client;
using GalraNo.SigEvents;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using GalraNo.iFX.OSHelpers;
using ServiceBase = System.ServiceProcess.ServiceBase;

namespace GalraNo.Service.MobileHost
{
    /// <summary>
    /// Values are matched by name against the "LogLevel" app setting; a setting of "None" or any
    /// other text changes no levels but is still logged.
    /// </summary>
    public enum LogLevel
    {
        None,
        Default,
        Debug
    }
    public class MobileHost : ServiceBase
    {
        private IContainer components;

        /// <summary>
        /// Static and manual-reset, so once OnStop sets it every waiter, present or later, is
        /// released and stays released.
        /// </summary>
        private static readonly ManualResetEvent m_evStopThreads = new ManualResetEvent(false);

        public MobileHost()
        {
            // Sets ServiceName to "Service1"; the config value read below overwrites it, and that
            // name must be known before logging starts because it names the log file and the
            // process instance.
            InitializeComponent();
            ImageProcessor.SetIGLicense();
            ImageProcessor.InitFormats();
            ServiceName = ConfigurationManager.AppSettings.Get("ServiceName");

            ExceptionHandler.ShowGUI = false;
            // Writes to Logs\<ServiceName>.log under the application base directory, e.g.
            // Logs\Site.Mobile.log.
            Logger.StartLogging(new XLogWriter(ServiceName, Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
               "Logs", ServiceName + ".log")));

            InstanceMgr.InitializeProcessInstance(new InstanceMgr(ServiceName,
               Logger.DefaultLogTarget));
            try
            {
                if (ConfigurationManager.AppSettings.Get("LogLevel") != null)
                {
                    // The comparison is case-sensitive, so "debug" matches neither branch and
                    // leaves the logger's levels as they were.
                    if (ConfigurationManager.AppSettings.Get("LogLevel") == LogLevel.Default.ToString())
                    {
                        Logger.LevelSettings.EnableDefaultLevels();
                    }
                    else if (ConfigurationManager.AppSettings.Get("LogLevel") == LogLevel.Debug.ToString())
                    {
                        Logger.LevelSettings.EnableAllLevels();
                    }
                    Logger.Info("Starting Service (" + ServiceName + "), LogLevel is " +
                       ConfigurationManager.AppSettings.Get("LogLevel").ToString());
                }
                else
                {
                    Logger.LevelSettings.EnableDefaultLevels();
                    Logger.Info("Starting Service (" + ServiceName + ") , LogLevel is not set, assuming default");
                }


                string Version = "0.0.0.0";
                if (Assembly.GetExecutingAssembly() != null)
                {
                    string[] VersionInfo = Assembly.GetExecutingAssembly().FullName.Split(',');
                    Version = VersionInfo[1].TrimStart(null).Replace('=', ' ');
                }

                Logger.Info("Service " + ServiceName + " Version " + Version);
                // Handlers are attached only if every step above succeeded; an earlier exception
                // is logged as critical and the service is still constructed, without session
                // hooks.
                SessionManager.SessionAddedEvent += new SessionAddedEventHandler(OnSessionAdded);
                SessionManager.SessionRemovedEvent += new SessionRemovedEventHandler(OnSessionRemoved);
            }
            catch(Exception ex)
            {
                Logger.Critical(ex.Message);
            }
         }

       /// <summary>
       /// Drops the per-session audit and signal-event contexts created by OnSessionAdded; null
       /// event args are ignored.
       /// </summary>
       private void OnSessionRemoved(object sender, SessionEventArgs e)
       {
          if (e != null)
          {
             AuditLog.RemoveContext(e.SessionId);
             SigEventClient.RemoveContext(e.SessionId);
          }
       }

       private void OnSessionAdded(object sender, SessionEventArgs e)
       {
          if (e != null)
          {
             AuditLog.LoadAuditSettings(e.SessionId, Settings.MainDbDriver, Settings.MainDbConnectionString);

             // A single retry: if the status is still not Ok after the second load, the
             // signal-event context is added anyway.
             if (AuditLog.Status != AuditStatus.Ok)
             {
                AuditLog.LoadAuditSettings(e.SessionId, Settings.MainDbDriver, Settings.MainDbConnectionString);
             }
             SigEventClient.AddContext(e.SessionId);
          }
       }

        public ManualResetEvent EVStopThreads   {  get { return m_evStopThreads; } }

        /// <summary>
        /// Runs on the ServiceWorker thread created by OnStart; wraps StartWaitThread in a
        /// LaunchHost for HostHelpers.Start, and reports any exception through ExceptionHandler
        /// with the GUI flag switched back on, overriding the false set in the constructor.
        /// </summary>
        private void StartHosts()
        {
            LaunchHost laucher = null;
            try
            {
                Logger.Trace(ServiceName + " service started");

                if (null == laucher)
                {
                    laucher = new LaunchHost((() =>
                    {
                        StartWaitThread();
                    }));
                }

                HostHelpers.Start(laucher);
            }
            catch (Exception ex)
            {
                ExceptionHandler.ShowGUI = true;
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Starts a foreground thread that blocks in KeepServiceAlive until the stop event is set.
        /// </summary>
        private void StartWaitThread()
        {
            Thread stopSignal = new Thread(KeepServiceAlive);
            stopSignal.Start();
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                string interProcessServiceName = GetInterProcessServiceName();

                if (DoesServiceExist(interProcessServiceName))
                {
                    // The companion is stopped before its config is rewritten, so it reads the new
                    // values when started again at the end of this block.
                    StopInterProcessService(interProcessServiceName);

                    //read our primary config file
                    string mobServiceExePath = Assembly.GetAssembly(typeof(MobileHost)).Location;
                    string subServiceExePath = Path.Combine(Path.GetDirectoryName(mobServiceExePath), "GalraNo.Service.MobileHostInterProcess.exe");

                    Configuration serviceConfig = ConfigurationManager.OpenExeConfiguration(mobServiceExePath);
                    Configuration subserviceConfig = ConfigurationManager.OpenExeConfiguration(subServiceExePath);

                    // Cleared first so the companion ends up with exactly this service's
                    // connection strings and none left from an earlier run.
                    subserviceConfig.ConnectionStrings.ConnectionStrings.Clear();
                    foreach (var connString in serviceConfig.ConnectionStrings.ConnectionStrings)
                    {
                        subserviceConfig.ConnectionStrings.ConnectionStrings.Add(connString as ConnectionStringSettings);
                    }

                    // These keys must already exist in the companion config, and LogLevel in this
                    // one; a missing key throws, which the catch below logs and rethrows.
                    subserviceConfig.AppSettings.Settings["ServiceName"].Value = interProcessServiceName;
                    subserviceConfig.AppSettings.Settings["HostName"].Value = interProcessServiceName;
                    subserviceConfig.AppSettings.Settings["LogLevel"].Value = serviceConfig.AppSettings.Settings["LogLevel"].Value;

                    ServicesSection subServices = subserviceConfig.GetSection("system.serviceModel/services") as ServicesSection;
                    
                    ClientSection client = serviceConfig.GetSection("system.serviceModel/client") as ClientSection;
                    // All existing client endpoints of this service are replaced by one
                    // netTcpBinding endpoint per service declared in the companion config, each
                    // named after the companion.
                    client.Endpoints.Clear();

                    foreach (ServiceElement element in subServices.Services)
                    {
                        // Inserts "I" after the last dot, e.g. "Site.Imaging.ScanService" becomes
                        // "Site.Imaging.IScanService"; a name with no dot gets the prefix at
                        // position 0.
                        var contractName = element.Name.Insert(element.Name.LastIndexOf('.') + 1, "I");
                            
                        ChannelEndpointElement endElement = new ChannelEndpointElement()
                        {
                            Name = interProcessServiceName,
                            Binding = "netTcpBinding",
                            Contract = contractName
                        };

                        client.Endpoints.Add(endElement);
                    }

                    subserviceConfig.Save(ConfigurationSaveMode.Modified);
                    serviceConfig.Save(ConfigurationSaveMode.Modified);

                    // Without this refresh ConfigurationManager keeps serving the client section
                    // cached before the save, and channels created in this process would not see
                    // the new endpoints.
                    ConfigurationManager.RefreshSection("system.serviceModel/client");


                    //start the inter process service
                    StartInterProcessService(interProcessServiceName);
                }

                // A foreground thread keeps the process alive while hosts start, independent of
                // OnStart returning to the service control manager.
                Thread svcWorkerThread = new Thread(this.StartHosts)
                {
                    Name = "ServiceWorker",
                    IsBackground = false
                };

                svcWorkerThread.Start();
            }
            catch (Exception ex)
            {
                // Failures are logged and rethrown, so the service reports that it failed to start.
                Logger.Critical(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Stops the companion, detaches the session handlers so no audit work starts during
        /// shutdown, closes the hosts, releases the keep-alive thread and stops logging last so
        /// earlier steps can still log. Removing with new delegate instances works because delegate
        /// removal matches by target and method.
        /// </summary>
        protected override void OnStop()
        {
            StopInterProcessService(GetInterProcessServiceName());

            SessionManager.SessionAddedEvent -= new SessionAddedEventHandler(OnSessionAdded);
            SessionManager.SessionRemovedEvent -= new SessionRemovedEventHandler(OnSessionRemoved);

            HostHelpers.Close();
            EVStopThreads.Set();
            Logger.StopLogging();
        }
        public void KeepServiceAlive()
        {
            // WaitOne with no timeout blocks until the event is set and then returns true, so the
            // thread ends right after OnStop signals.
            while (!m_evStopThreads.WaitOne()) { Thread.Sleep(1000); }
            Logger.Trace("KeepServiceAlive thread closing");
        }

        private string GetInterProcessServiceName()
        {
            // Keeps everything up to and including the last dot and appends
            // "MobileHostInterProcess": "Site.Mobile" gives "Site.MobileHostInterProcess", and a
            // name without a dot gives just "MobileHostInterProcess".
            var subServiceName = ServiceName.Substring(0, ServiceName.LastIndexOf('.') + 1) + @"MobileHostInterProcess";

            return subServiceName;
        }

        private bool StopInterProcessService(string serviceName)
        {
            // A service that is not installed counts as success.
            if (!DoesServiceExist(serviceName))
            {
                return true;
            }

            try
            {
                ServiceController svc = new ServiceController(serviceName);
                if (svc.Status != ServiceControllerStatus.Stopped)
                {
                    svc.Stop();
                    // Waits at most 30 seconds; a timeout throws, which is logged and reported as
                    // false.
                    svc.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 30));
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.Critical(ex.Message);
                return false;
            }
        }

        private bool StartInterProcessService(string serviceName)
        {
            if (!DoesServiceExist(serviceName))
            {
                return true;
            }

            try
            {
                ServiceController svc = new ServiceController(serviceName);
                // Start is not awaited, so true means the start request was issued, not that the
                // service is running.
                if (svc.Status != ServiceControllerStatus.Running)
                {
                    svc.Start();
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.Critical(ex.Message);
                return false;
            }
        }


        private bool DoesServiceExist(string serviceName)
        {
            ServiceController[] services;
            // Mono has no service control manager to list (mono-service runs this one alone).
            try { services = ServiceController.GetServices(); } catch (NotImplementedException) { return false; }
            // The match is exact and case-sensitive on the service name.
            var service = services.FirstOrDefault(s => s.ServiceName == serviceName);
            return service != null;
        }

        #region Component Designer generated code
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.ServiceName = "Service1";
        }
        #endregion
    }
}

/*
 * Installs the mobile host as a Windows service whose name, description and account can be set by
 * install parameters, and can register the companion MobileHostInterProcess service beside it. The
 * constructor builds the designer installers with defaults read from the host's own config.
 * OnBeforeInstall overrides these from the context parameters and records in the saved state
 * whether and how the companion is to be installed. OnAfterInstall reads that state back, mirrors
 * the host's connection strings into the companion config, points the host's WCF client endpoints
 * at it and installs it under an account mapped from the host's. OnAfterUninstall removes the
 * companion if present.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Configuration.Install;
using System.IO;
using System.Reflection;
using System.ServiceModel.Configuration;
using System.ServiceProcess;
using GalraNo.iFX.Core;
using GalraNo.iFX.OSHelpers;

namespace GalraNo.Service.MobileHost
{
    /// <summary>
    /// Lets installutil discover and run this installer from the assembly.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private IContainer components;
        /// <summary>
        /// Both installers are created in InitializeComponent and adjusted in OnBeforeInstall.
        /// </summary>
        private ServiceProcessInstaller serviceProcessInstaller1;
        private ServiceInstaller serviceInstaller1;

        public ProjectInstaller()
        {
            // Runs before any install parameters exist, so the service name comes from the host's
            // config file, and a missing ServiceName key throws out of the constructor.
            InitializeComponent();

            // Mono's installutil sets no Context and refuses /key=value arguments: take the
            // key=value arguments of its command line as the install parameters.
            if (Context == null)
            {
                Context = new InstallContext(null, new[] { "LogToConsole=true" });
                foreach (string arg in Environment.GetCommandLineArgs())
                {
                    // For "/name=Site.Mobile" the index is 5, the key becomes "name" once leading
                    // slashes and dashes are trimmed, and the value "Site.Mobile"; an argument
                    // starting with '=' or without one is skipped, and a repeated key keeps its
                    // last value.
                    int i = arg.IndexOf('=');
                    if (i > 0)
                    {
                        Context.Parameters[arg.Substring(0, i).TrimStart('/', '-')] = arg.Substring(i + 1);
                    }
                }
            }
        }

        protected override void OnBeforeInstall(IDictionary savedState)
       {
            base.OnBeforeInstall(savedState);

            //Custom User Install Parameter Inputs
            bool userselect = false;
            // A missing name or desc reads as empty and leaves the designer value in place.
            string servicename = GetContextParameter("name").Trim();
            if (servicename != "")
            {
                serviceInstaller1.ServiceName = servicename;
            }

            string servicedesc = GetContextParameter("desc").Trim();
            if (servicedesc != "")
            {
                serviceInstaller1.Description = servicedesc;
            }

            string serviceuser = GetContextParameter("account");
            // Matched case-insensitively; an empty or unknown value keeps LocalSystem from
            // InitializeComponent, and only "user" enables the user name and password below.
            switch (serviceuser.ToLower())
            {
                case "user":
                    serviceProcessInstaller1.Account = ServiceAccount.User;
                    userselect = true;
                    break;
                case "localservice":
                    serviceProcessInstaller1.Account = ServiceAccount.LocalService;
                    break;
                case "localsystem":
                    serviceProcessInstaller1.Account = ServiceAccount.LocalSystem;
                    break;
                case "networkservice":
                    serviceProcessInstaller1.Account = ServiceAccount.NetworkService;
                    break;
            }

            string serviceusername = GetContextParameter("user").Trim();
            string servicepassword = GetContextParameter("password").Trim();
            // Credentials are applied only for the user account and only when given.
            if (userselect == true)
            {
                if (serviceusername != "")
                { serviceProcessInstaller1.Username = serviceusername; }
                if (servicepassword != "")
                { serviceProcessInstaller1.Password = servicepassword; }
            }

            // All four keys are added up front so OnAfterInstall can read them even when the
            // 32-bit branch returns early with the paths left null.
            savedState.Add("UseInterProcess", false);
            savedState.Add("InterProcessServiceExePath", null);
            savedState.Add("MobileHostServiceExePath", null);
            savedState.Add("InterProcessServiceInstanceName", null);

            // On a 32-bit OS the saved state keeps these defaults.
            if(!WindowsOSInformation.Is64BitOperatingSystem)
            {
                return;
            }

            savedState["UseInterProcess"] = false;

            Context.LogMessage("OnBeforeInstall - Server is x64 - UseInterProcess is true");

            var mobileHostServicePath = Assembly.GetAssembly(typeof(MobileHost)).Location;
            var interProcessSerciteExePath = Path.Combine(Path.GetDirectoryName(mobileHostServicePath), @"GalraNo.Service.MobileHostInterProcess.exe");
            
            savedState["MobileHostServiceExePath"] = mobileHostServicePath;
            savedState["InterProcessServiceExePath"] = interProcessSerciteExePath;

            // Same derivation as MobileHost.GetInterProcessServiceName, but from the installer's
            // service name, which may have come from the name parameter: "Site.Mobile" gives
            // "Site.MobileHostInterProcess".
            var subServiceName = serviceInstaller1.ServiceName.Substring(0, serviceInstaller1.ServiceName.LastIndexOf('.') + 1) + @"MobileHostInterProcess";
            savedState["InterProcessServiceInstanceName"] = subServiceName;
        }
    
        protected override void OnAfterInstall(IDictionary savedState)
        {
            base.OnAfterInstall(savedState);
            bool useInterProcess = false;
            // Acts only when the saved flag parses as true; the paths and instance name below are
            // read with ToString and must be non-null on that path.
            bool.TryParse(savedState["UseInterProcess"].ToString(), out useInterProcess);

            if (!useInterProcess)
            {
                return;
            }

            Context.LogMessage("OnAfterInstall - UseInterProcess is true - Installing InterProcess Service");

            string mobileHostServicePath = savedState["MobileHostServiceExePath"].ToString();
            string interProcessSerciteExePath = savedState["InterProcessServiceExePath"].ToString();

            Context.LogMessage("OnAfterInstall - InterProcessServiceExePath is " + interProcessSerciteExePath);

            var mobileHostConfig = ConfigurationManager.OpenExeConfiguration(mobileHostServicePath);
            var interprocessConfig = ConfigurationManager.OpenExeConfiguration(interProcessSerciteExePath);

            // Same rewrite as MobileHost.OnStart, except that LogLevel is not copied.
            interprocessConfig.ConnectionStrings.ConnectionStrings.Clear();
            foreach (var connString in mobileHostConfig.ConnectionStrings.ConnectionStrings)
            {
                interprocessConfig.ConnectionStrings.ConnectionStrings.Add(connString as ConnectionStringSettings);
            }

            var interProcessServiceName = savedState["InterProcessServiceInstanceName"].ToString();

            Context.LogMessage("OnAfterInstall - InterProcess instanceName is " + interProcessServiceName);

            interprocessConfig.AppSettings.Settings["ServiceName"].Value = interProcessServiceName;
            interprocessConfig.AppSettings.Settings["HostName"].Value = interProcessServiceName;

            {
                ServicesSection subServices = interprocessConfig.GetSection("system.serviceModel/services") as ServicesSection;

                {
                    ClientSection client = mobileHostConfig.GetSection("system.serviceModel/client") as ClientSection;
                    // Every existing client endpoint in the host config is replaced by one
                    // netTcpBinding endpoint per companion service, its contract named by
                    // inserting "I" after the last dot.
                    client.Endpoints.Clear();

                    foreach (ServiceElement element in subServices.Services)
                    {
                        var contractName = element.Name.Insert(element.Name.LastIndexOf('.') + 1, "I");
            
                        ChannelEndpointElement endElement = new ChannelEndpointElement()
                        {
                            Name = interProcessServiceName,
                            Binding = "netTcpBinding",
                            Contract = contractName
                        };

                        client.Endpoints.Add(endElement);
                    }

                    interprocessConfig.Save();
                    mobileHostConfig.Save();

                    {
                        var serivceAccountType = WindowsServiceAccountType.Service;
                        // LocalSystem maps to Service, which is also the starting value, so an
                        // unlisted account installs the companion as Service.
                        switch (serviceProcessInstaller1.Account)
                        {
                            case ServiceAccount.User:
                                serivceAccountType = WindowsServiceAccountType.User; 
                                break;
                            case ServiceAccount.LocalService:
                                serivceAccountType = WindowsServiceAccountType.LocalService;
                                break;
                            case ServiceAccount.LocalSystem:
                                serivceAccountType = WindowsServiceAccountType.Service;
                                break;
                            case ServiceAccount.NetworkService:
                                serivceAccountType = WindowsServiceAccountType.NetworkService;
                                break;
                        }

                        WindowsServiceInstallInfo installInfo;
                        // Only a user account passes the installer's user name and password on to
                        // the companion.
                        if (WindowsServiceAccountType.User == serivceAccountType)
                        {
                            installInfo = new WindowsServiceInstallInfo("", interProcessSerciteExePath, serviceProcessInstaller1.Username, serviceProcessInstaller1.Password);
                        }
                        else
                        {
                            installInfo = new WindowsServiceInstallInfo("", interProcessSerciteExePath, serivceAccountType);
                        }

                        WindowsServiceInstallUtil installUtil = new WindowsServiceInstallUtil(installInfo);
                        installUtil.Install();
                    }
                }
            }
        }

        protected override void OnAfterUninstall(IDictionary savedState)
        {
            // Runs on each uninstall whether or not the companion was installed; the path is
            // rebuilt beside this assembly rather than read from saved state, and success is
            // logged only when Uninstall returns true.
            base.OnAfterUninstall(savedState);

            Context.LogMessage("OnAfterUninstall - Removing MobileHostInterProcess if exists.");

            var mobileHostServicePath = Assembly.GetAssembly(typeof(MobileHost)).Location;
            var interProcessSerciteExePath = Path.Combine(Path.GetDirectoryName(mobileHostServicePath), @"GalraNo.Service.MobileHostInterProcess.exe");

            var installInfo = new WindowsServiceInstallInfo("", interProcessSerciteExePath, WindowsServiceAccountType.Service);
            var installUtil = new WindowsServiceInstallUtil(installInfo);
            if (installUtil.Uninstall())
            {
                Context.LogMessage("OnAfterUninstall - Removed MobileHostInterProcess successfully");
            }
        }
        public string GetContextParameter(string key)
        {
            // Returns "" for a missing key: the parameters dictionary yields null, ToString
            // throws, and the catch maps that to an empty string, so callers can Trim and compare
            // without null checks.
            string sValue = "";
            try
            {
                sValue = this.Context.Parameters[key].ToString();
            }
            catch
            {
                sValue = "";
            }
            return sValue;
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

        /// <summary>
        /// Defaults: LocalSystem account, automatic start, and a description equal to the service
        /// name; the display name wraps the name, e.g. "GalraNo [Site.Mobile]".
        /// </summary>
        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new ServiceProcessInstaller();
            this.serviceInstaller1 = new ServiceInstaller();

            this.serviceProcessInstaller1.Account = ServiceAccount.LocalSystem;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            
            this.serviceInstaller1.ServiceName = GetConfigurationValue("ServiceName");
            this.serviceInstaller1.Description = serviceInstaller1.ServiceName;
            this.serviceInstaller1.DisplayName = "GalraNo [" + serviceInstaller1.ServiceName + "]";
            this.serviceInstaller1.StartType = ServiceStartMode.Automatic;
            
            this.Installers.AddRange(new Installer[]
            {
                this.serviceProcessInstaller1, this.serviceInstaller1
            });
        }
        /// <summary>
        /// Reads the app settings of the host executable's config rather than the installer
        /// process's; a missing key throws IndexOutOfRangeException.
        /// </summary>
        private string GetConfigurationValue(string key)
        {
            Assembly asm = Assembly.GetAssembly(typeof(MobileHost));
            Configuration config = ConfigurationManager.OpenExeConfiguration(asm.Location);
            if (config.AppSettings.Settings[key] != null)
            {
                return config.AppSettings.Settings[key].Value;
            }
            else
            {
                throw new IndexOutOfRangeException("Settings collection does not contain the requested key: " + key);
            }
        }

        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Configuration;
using System.Configuration.Install;

namespace GalraNo.iFX.OSHelpers
{
    /// <summary>
    /// Facts about the operating system.
    /// </summary>
    public static class WindowsOSInformation
    {
        public static bool Is64BitOperatingSystem { get { return Environment.Is64BitOperatingSystem; } }
    }

    /// <summary>
    /// The account a service runs under (its installer's "account" parameter).
    /// </summary>
    public enum WindowsServiceAccountType
    {
        /// <summary>The local system account.</summary>
        Service,
        User,
        LocalService,
        NetworkService
    }

    /// <summary>
    /// What installing a service executable needs: its name, path and account.
    /// </summary>
    public class WindowsServiceInstallInfo
    {
        /// <summary>Installs under a user account with the given credentials.</summary>
        public WindowsServiceInstallInfo(string serviceName, string executablePath, string userName, string password)
            : this(serviceName, executablePath, WindowsServiceAccountType.User)
        {
            UserName = userName;
            Password = password;
        }

        /// <summary>Installs under a built-in account.</summary>
        public WindowsServiceInstallInfo(string serviceName, string executablePath, WindowsServiceAccountType accountType)
        {
            ServiceName = serviceName;
            ExecutablePath = executablePath;
            AccountType = accountType;
        }

        /// <summary>The service name; empty takes the "ServiceName" app setting of the executable's own config.</summary>
        public string ServiceName { get; private set; }

        public string ExecutablePath { get; private set; }

        public WindowsServiceAccountType AccountType { get; private set; }

        public string UserName { get; private set; }

        public string Password { get; private set; }
    }

    /// <summary>
    /// Installs or removes a service executable through its own installers, passing the name, account, user and
    /// password install parameters they read.
    /// </summary>
    public class WindowsServiceInstallUtil
    {
        private readonly WindowsServiceInstallInfo info;

        public WindowsServiceInstallUtil(WindowsServiceInstallInfo info)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            this.info = info;
        }

        /// <summary>Installs the service; a failure is thrown.</summary>
        public void Install()
        {
            ManagedInstallerClass.InstallHelper(Arguments(false));
        }

        /// <summary>Removes the service; false when it could not be removed (for example, it is not installed).</summary>
        public bool Uninstall()
        {
            try
            {
                ManagedInstallerClass.InstallHelper(Arguments(true));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private string[] Arguments(bool uninstall)
        {
            var arguments = new List<string> { "/LogToConsole=false" };
            if (uninstall)
            {
                arguments.Add("/u");
            }
            var name = string.IsNullOrEmpty(info.ServiceName) ? ConfiguredServiceName() : info.ServiceName;
            if (!string.IsNullOrEmpty(name))
            {
                arguments.Add("/name=" + name);
            }
            arguments.Add("/account=" + (info.AccountType == WindowsServiceAccountType.Service ? "localsystem" : info.AccountType.ToString().ToLowerInvariant()));
            if (info.AccountType == WindowsServiceAccountType.User)
            {
                arguments.Add("/user=" + info.UserName);
                arguments.Add("/password=" + info.Password);
            }
            arguments.Add(info.ExecutablePath);
            return arguments.ToArray();
        }

        private string ConfiguredServiceName()
        {
            var setting = ConfigurationManager.OpenExeConfiguration(info.ExecutablePath).AppSettings.Settings["ServiceName"];
            return setting == null ? null : setting.Value;
        }
    }
}

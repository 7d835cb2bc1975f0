using System.Configuration;

namespace GalraNo.iFX.Cache
{
    /// <summary>
    /// The running program's configuration file.
    /// </summary>
    public static class Configuration
    {
        private static readonly string[] ProtectedSections = { "appSettings", "connectionStrings" };

        /// <summary>
        /// Encrypts the appSettings and connectionStrings sections of the running program's configuration file
        /// with the default protected configuration provider and saves the file; sections already protected
        /// are left as they are. The program reads the decrypted values as before.
        /// </summary>
        public static void ProtectFile()
        {
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            bool changed = false;
            foreach (var name in ProtectedSections)
            {
                var section = config.GetSection(name);
                if (section != null && !section.SectionInformation.IsProtected && !section.SectionInformation.IsLocked)
                {
                    section.SectionInformation.ProtectSection(null);
                    section.SectionInformation.ForceSave = true;
                    changed = true;
                }
            }
            if (changed)
            {
                config.Save(ConfigurationSaveMode.Modified);
                foreach (var name in ProtectedSections)
                {
                    ConfigurationManager.RefreshSection(name);
                }
            }
        }
    }
}

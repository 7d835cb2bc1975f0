/*
 * Checks that Settings reads appSettings from the test assembly's config file on each access.
 * SetAppSetting edits that file and refreshes the section so that the next read sees the change.
 * The first test removes its keys in a finally block because the second test needs them missing: a
 * missing timeout reads 0, a missing flag reads false, and a missing base address throws.
 */
using System;
using System.Configuration;
using GalraNo.iFX.Core;
using Xunit;

namespace GalraNo.Tests.Framework
{
    /// <summary>Settings read the test assembly's config file each time they are asked.</summary>
    [Collection("Database")]
    public class SettingsTests
    {
        private static void SetAppSetting(string key, string value)
        {
            // Maps the configuration file of the running test domain, so edits reach the same file
            // that ConfigurationManager reads.
            var map = new ExeConfigurationFileMap { ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile };
            var config = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
            // Removing before adding matters because Add on an existing key would combine the old
            // and new values instead of replacing them.
            config.AppSettings.Settings.Remove(key);
            if (value != null)
            {
                config.AppSettings.Settings.Add(key, value);
            }
            config.Save(ConfigurationSaveMode.Modified);
            // Without this refresh, ConfigurationManager keeps serving the section it loaded
            // before the save.
            ConfigurationManager.RefreshSection("appSettings");
        }

        [Fact]
        public void ChangedConfigIsReadAfterRefresh()
        {
            try
            {
                SetAppSetting("SessionTimeout", "15");
                SetAppSetting("SmartClientBaseAddress", "net.tcp://localhost:9000/");
                Assert.Equal(15, Settings.SessionTimeout);
                Assert.Equal(new Uri("net.tcp://localhost:9000/"), Settings.SmartClientBaseAddress);

                // Changing the value again without any other step shows that SessionTimeout is not
                // cached by Settings.
                SetAppSetting("SessionTimeout", "30");
                Assert.Equal(30, Settings.SessionTimeout);
            }
            finally
            {
                // Removing both keys restores the missing-settings state that
                // MissingSettingsFallBackOrFail expects.
                SetAppSetting("SessionTimeout", null);
                SetAppSetting("SmartClientBaseAddress", null);
            }
        }

        [Fact]
        public void MissingSettingsFallBackOrFail()
        {
            Assert.Equal(0, Settings.SessionTimeout);
            Assert.False(Settings.DomainPolicyEnabled);
            // A missing base address throws instead of falling back to a default.
            Assert.Throws<ConfigurationErrorsException>(() => Settings.SmartClientBaseAddress);
        }
    }
}

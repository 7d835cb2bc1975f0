/*
 * Supplies a fixed vendor name and application name plus a version string, all filled by the
 * constructor through LoadInitialValues.
 */
using System.Diagnostics;
using System.Reflection;



namespace GalraNo.Engine.Erx.SureScripts._10_6
{
    public class AppVersion
    {
        public string ApplicationVersion
        {
            get;
            set;
        }
        public string AppName
        {
            get;
            set;
        }
        public string VendorName
        {
            get;
            set;
        }

        public AppVersion()
        {
            LoadInitialValues();
        }

        /// <summary>
        /// The version is the ProductVersion of the file this library's own assembly was loaded
        /// from, not the host program's. Calling this again overwrites any values set since.
        /// </summary>
        public void LoadInitialValues()
        {
            VendorName = "GalraNo Healthcare";
            AppName = "GalraNo EMR";
            ApplicationVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;

        }
    }
}

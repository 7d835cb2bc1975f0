/*
 * Describes the running application. The constructor calls LoadInitialValues, which sets fixed
 * vendor and product names and reads ApplicationVersion from the product version in the file
 * resources of the assembly that holds this code.
 */
using System.Reflection;
using System.Diagnostics;

namespace GalraNo.Engine.Erx.SureScripts._4_20
{
    public class AppVersion  : object
    {
        public string ApplicationVersion { get; set; }
        public string AppName { get; set; }
        public string VendorName { get; set; }
        public AppVersion()
        {
            LoadInitialValues();
        }
        /// <summary>
        /// This method is public, so calling it again overwrites any names a caller assigned.
        /// </summary>
        public void LoadInitialValues()
        {
            VendorName = "GalraNo Healthcare";
            AppName = "GalraNo EMR";
            FileVersionInfo Info = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            ApplicationVersion = Info.ProductVersion;
        }
    }
}

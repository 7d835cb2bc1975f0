namespace GalraNo.Manager.Mobile.ApplicationInfo {
    /// <summary>
    ///   Strongly-typed resource class of the application info manager (texts in Resources.resx).
    /// </summary>
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("GalraNo.Manager.Mobile.ApplicationInfo.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to 1.0.0.
        /// </summary>
        internal static string MobileReleaseVersion {
            get {
                return ResourceManager.GetString("MobileReleaseVersion");
            }
        }
    }
}

namespace GalraNo.Manager.Mobile.PatientMedication {
    /// <summary>
    ///   Strongly-typed resource class of the patient medication manager (texts in Resources.resx).
    /// </summary>
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("GalraNo.Manager.Mobile.PatientMedication.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Insufficient permissions to create an Encounter.
        /// </summary>
        internal static string ExceptionEncounterAddPermsDenied {
            get {
                return ResourceManager.GetString("ExceptionEncounterAddPermsDenied");
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Could not create Encounter.
        /// </summary>
        internal static string ExceptionEncounterNotAvailable {
            get {
                return ResourceManager.GetString("ExceptionEncounterNotAvailable");
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Insufficient permissions for {0}.
        /// </summary>
        internal static string NO_PERMISSION {
            get {
                return ResourceManager.GetString("NO_PERMISSION");
            }
        }
    }
}

namespace GalraNo.Manager.Mobile.PatientProcedure {
    /// <summary>
    ///   Strongly-typed resource class of the manager (texts in Resources.resx).
    /// </summary>
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("GalraNo.Manager.Mobile.PatientProcedure.Resources", typeof(Resources).Assembly);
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
        ///   Looks up a localized string similar to A patient procedure is required.
        /// </summary>
        internal static string ExceptionPatientProcedureRequired {
            get {
                return ResourceManager.GetString("ExceptionPatientProcedureRequired");
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A place of service is required for the location.
        /// </summary>
        internal static string ExceptionPosRequired {
            get {
                return ResourceManager.GetString("ExceptionPosRequired");
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A patient procedure id is required.
        /// </summary>
        internal static string ExceptionPatientProcedureIdRequired {
            get {
                return ResourceManager.GetString("ExceptionPatientProcedureIdRequired");
            }
        }
    }
}

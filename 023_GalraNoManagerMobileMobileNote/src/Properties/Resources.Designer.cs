namespace GalraNo.Manager.Mobile.MobileNote.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("GalraNo.Manager.Mobile.MobileNote.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture { get; set; }
        
        /// <summary>
        ///   Looks up a localized string similar to Insufficient permissions to create an Encounter.
        /// </summary>
        internal static string ExceptionEncounterAddPermsDenied {
            get {
                return ResourceManager.GetString("ExceptionEncounterAddPermsDenied", Culture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Could not create Encounter.
        /// </summary>
        internal static string ExceptionEncounterNotAvailable {
            get {
                return ResourceManager.GetString("ExceptionEncounterNotAvailable", Culture);
            }
        }
    }
}

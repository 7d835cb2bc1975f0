namespace GalraNo.Manager.Mobile.PersonLookup {
    /// <summary>
    ///   Strongly-typed resource class of the person lookup manager (texts in Resources.resx).
    /// </summary>
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("GalraNo.Manager.Mobile.PersonLookup.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enter a name, date of birth, home phone or SSN to search for a person..
        /// </summary>
        internal static string ExceptionPersonLookupFindCriteria {
            get {
                return ResourceManager.GetString("ExceptionPersonLookupFindCriteria");
            }
        }
    }
}

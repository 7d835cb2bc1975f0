namespace GalraNo.DataAccess.Persons {
    /// <summary>
    ///   Strongly-typed resource class of the person data service (texts in Resources.resx).
    /// </summary>
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("GalraNo.DataAccess.Persons.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A missing data value exception..
        /// </summary>
        internal static string ExceptionMissingValue {
            get {
                return ResourceManager.GetString("ExceptionMissingValue");
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The person id could not be found..
        /// </summary>
        internal static string PersonNotFound {
            get {
                return ResourceManager.GetString("PersonNotFound");
            }
        }
    }
}

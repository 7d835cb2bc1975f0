namespace GalraNo.Engine.PatientDemographics {
    /// <summary>
    ///   A strongly-typed resource class for the age abbreviations of the demographics age text.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Demographics {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Demographics() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("GalraNo.Engine.PatientDemographics.Demographics", typeof(Demographics).Assembly);
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to d.
        /// </summary>
        internal static string DayAbb {
            get {
                return ResourceManager.GetString("DayAbb", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to d.
        /// </summary>
        internal static string DaysAbb {
            get {
                return ResourceManager.GetString("DaysAbb", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to mo.
        /// </summary>
        internal static string MonthAbb {
            get {
                return ResourceManager.GetString("MonthAbb", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to mo.
        /// </summary>
        internal static string MonthsAbb {
            get {
                return ResourceManager.GetString("MonthsAbb", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to y.
        /// </summary>
        internal static string YearsAbb {
            get {
                return ResourceManager.GetString("YearsAbb", resourceCulture);
            }
        }
    }
}

namespace GalraNo.Engine.PatientVitalSigns
{
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("GalraNo.Engine.PatientVitalSigns.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string BMIThresholdObeseWeightAlert {
            get {
                return ResourceManager.GetString("BMIThresholdObeseWeightAlert", resourceCulture);
            }
        }
        
        internal static string BMIThresholdOverWeightAlert {
            get {
                return ResourceManager.GetString("BMIThresholdOverWeightAlert", resourceCulture);
            }
        }
        
        internal static string BMIThresholdUnderWeightAlert {
            get {
                return ResourceManager.GetString("BMIThresholdUnderWeightAlert", resourceCulture);
            }
        }
        
        internal static string BPDiabeticDiastolicMaxAlert {
            get {
                return ResourceManager.GetString("BPDiabeticDiastolicMaxAlert", resourceCulture);
            }
        }
        
        internal static string BPDiabeticSystolicMaxAlert {
            get {
                return ResourceManager.GetString("BPDiabeticSystolicMaxAlert", resourceCulture);
            }
        }
        
        internal static string BPDiastolicMaxAlert {
            get {
                return ResourceManager.GetString("BPDiastolicMaxAlert", resourceCulture);
            }
        }
        
        internal static string BPDiastolicRangeAlert {
            get {
                return ResourceManager.GetString("BPDiastolicRangeAlert", resourceCulture);
            }
        }
        
        internal static string BPSystolicMaxAlert {
            get {
                return ResourceManager.GetString("BPSystolicMaxAlert", resourceCulture);
            }
        }
        
        internal static string BPSystolicRangeAlert {
            get {
                return ResourceManager.GetString("BPSystolicRangeAlert", resourceCulture);
            }
        }
        
        internal static string PulseMaxAlert {
            get {
                return ResourceManager.GetString("PulseMaxAlert", resourceCulture);
            }
        }
        
        internal static string PulseMinAlert {
            get {
                return ResourceManager.GetString("PulseMinAlert", resourceCulture);
            }
        }
        
        internal static string PulseOxRestThresholdAlert {
            get {
                return ResourceManager.GetString("PulseOxRestThresholdAlert", resourceCulture);
            }
        }
        
        internal static string RespiratiobMinAlert {
            get {
                return ResourceManager.GetString("RespiratiobMinAlert", resourceCulture);
            }
        }
        
        internal static string RespirationMaxAlert {
            get {
                return ResourceManager.GetString("RespirationMaxAlert", resourceCulture);
            }
        }
        
        internal static string TempratureCAlert {
            get {
                return ResourceManager.GetString("TempratureCAlert", resourceCulture);
            }
        }
        
        internal static string TempratureFAlert {
            get {
                return ResourceManager.GetString("TempratureFAlert", resourceCulture);
            }
        }
        
        internal static string WaistHipRatioThresholsFemaleAlert {
            get {
                return ResourceManager.GetString("WaistHipRatioThresholsFemaleAlert", resourceCulture);
            }
        }
        
        internal static string WaistHipRatioThresholsMaleAlert {
            get {
                return ResourceManager.GetString("WaistHipRatioThresholsMaleAlert", resourceCulture);
            }
        }
    }
}

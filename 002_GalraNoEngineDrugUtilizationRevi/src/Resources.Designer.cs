namespace GalraNo.Engine.DrugUtilizationReview {
    
    #region Class Resources
    // Class to simplify access to localization resources within the project.
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("GalraNo.Engine.DrugUtilizationReview.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string ALLERGY_TEXT {
            get {
                return ResourceManager.GetString("ALLERGY_TEXT", resourceCulture);
            }
        }
        
        internal static string ALLERGY_TEXT_DUR {
            get {
                return ResourceManager.GetString("ALLERGY_TEXT_DUR", resourceCulture);
            }
        }
        
        internal static string CLINICAL_EFFECT_ARF_DESC {
            get {
                return ResourceManager.GetString("CLINICAL_EFFECT_ARF_DESC", resourceCulture);
            }
        }
        
        internal static string CLINICAL_EFFECT_ARL_DESC {
            get {
                return ResourceManager.GetString("CLINICAL_EFFECT_ARL_DESC", resourceCulture);
            }
        }
        
        internal static string CLINICAL_EFFECT_DEF_DESC {
            get {
                return ResourceManager.GetString("CLINICAL_EFFECT_DEF_DESC", resourceCulture);
            }
        }
        
        internal static string CLINICAL_EFFECT_DEL_DESC {
            get {
                return ResourceManager.GetString("CLINICAL_EFFECT_DEL_DESC", resourceCulture);
            }
        }
        
        internal static string CLINICAL_EFFECT_INF_DESC {
            get {
                return ResourceManager.GetString("CLINICAL_EFFECT_INF_DESC", resourceCulture);
            }
        }
        
        internal static string CLINICAL_EFFECT_INL_DESC {
            get {
                return ResourceManager.GetString("CLINICAL_EFFECT_INL_DESC", resourceCulture);
            }
        }
        
        internal static string CLINICAL_EFFECT_MAR_DESC {
            get {
                return ResourceManager.GetString("CLINICAL_EFFECT_MAR_DESC", resourceCulture);
            }
        }
        
        internal static string CLINICAL_EFFECT_MXF_DESC {
            get {
                return ResourceManager.GetString("CLINICAL_EFFECT_MXF_DESC", resourceCulture);
            }
        }
        
        internal static string CLINICAL_EFFECT_MXL_DESC {
            get {
                return ResourceManager.GetString("CLINICAL_EFFECT_MXL_DESC", resourceCulture);
            }
        }
        
        internal static string DUR_CAUSE_TEXT_INEFFECTIVE {
            get {
                return ResourceManager.GetString("DUR_CAUSE_TEXT_INEFFECTIVE", resourceCulture);
            }
        }
        
        internal static string DUR_DESC_CONTRAINDICATION {
            get {
                return ResourceManager.GetString("DUR_DESC_CONTRAINDICATION", resourceCulture);
            }
        }
        
        internal static string DUR_DESC_DRUG_TO_ALLERGY_DEFAULT {
            get {
                return ResourceManager.GetString("DUR_DESC_DRUG_TO_ALLERGY_DEFAULT", resourceCulture);
            }
        }
        
        internal static string DUR_DESC_DRUG_TO_ALLERGY_SEV_1 {
            get {
                return ResourceManager.GetString("DUR_DESC_DRUG_TO_ALLERGY_SEV_1", resourceCulture);
            }
        }
        
        internal static string DUR_DESC_DRUG_TO_ALLERGY_SEV_2 {
            get {
                return ResourceManager.GetString("DUR_DESC_DRUG_TO_ALLERGY_SEV_2", resourceCulture);
            }
        }
        
        internal static string DUR_DESC_DRUG_TO_ALLERGY_SEV_3 {
            get {
                return ResourceManager.GetString("DUR_DESC_DRUG_TO_ALLERGY_SEV_3", resourceCulture);
            }
        }
        
        internal static string DUR_DESC_DRUG_TO_ALLERGY_TEXT {
            get {
                return ResourceManager.GetString("DUR_DESC_DRUG_TO_ALLERGY_TEXT", resourceCulture);
            }
        }
        
        internal static string DUR_DESC_DRUG_TO_DRUG {
            get {
                return ResourceManager.GetString("DUR_DESC_DRUG_TO_DRUG", resourceCulture);
            }
        }
        
        internal static string DUR_DESC_DUPLICATE {
            get {
                return ResourceManager.GetString("DUR_DESC_DUPLICATE", resourceCulture);
            }
        }
        
        internal static string DUR_DESC_GER_PRECAUTION {
            get {
                return ResourceManager.GetString("DUR_DESC_GER_PRECAUTION", resourceCulture);
            }
        }
        
        internal static string DUR_DESC_INEFFECTIVE {
            get {
                return ResourceManager.GetString("DUR_DESC_INEFFECTIVE", resourceCulture);
            }
        }
        
        internal static string DUR_DESC_PED_PRECAUTION {
            get {
                return ResourceManager.GetString("DUR_DESC_PED_PRECAUTION", resourceCulture);
            }
        }
        
        internal static string DUR_DESC_UDA {
            get {
                return ResourceManager.GetString("DUR_DESC_UDA", resourceCulture);
            }
        }
        
        internal static string DUR_DESC_UDM {
            get {
                return ResourceManager.GetString("DUR_DESC_UDM", resourceCulture);
            }
        }
        
        internal static string DUR_WARNING_ALLERGY_TO_DRUG {
            get {
                return ResourceManager.GetString("DUR_WARNING_ALLERGY_TO_DRUG", resourceCulture);
            }
        }
        
        internal static string DUR_WARNING_CONTRAINDICATION {
            get {
                return ResourceManager.GetString("DUR_WARNING_CONTRAINDICATION", resourceCulture);
            }
        }
        
        internal static string DUR_WARNING_DETAIL_ALLERGY_TO_DRUG {
            get {
                return ResourceManager.GetString("DUR_WARNING_DETAIL_ALLERGY_TO_DRUG", resourceCulture);
            }
        }
        
        internal static string DUR_WARNING_DETAIL_CONTRAINDICATION_ADDITIONAL {
            get {
                return ResourceManager.GetString("DUR_WARNING_DETAIL_CONTRAINDICATION_ADDITIONAL", resourceCulture);
            }
        }
        
        internal static string DUR_WARNING_DETAIL_CONTRAINDICATION_DEFAULT {
            get {
                return ResourceManager.GetString("DUR_WARNING_DETAIL_CONTRAINDICATION_DEFAULT", resourceCulture);
            }
        }
        
        internal static string DUR_WARNING_DETAIL_CONTRAINDICATION_SEV_1 {
            get {
                return ResourceManager.GetString("DUR_WARNING_DETAIL_CONTRAINDICATION_SEV_1", resourceCulture);
            }
        }
        
        internal static string DUR_WARNING_DETAIL_CONTRAINDICATION_SEV_2 {
            get {
                return ResourceManager.GetString("DUR_WARNING_DETAIL_CONTRAINDICATION_SEV_2", resourceCulture);
            }
        }
        
        internal static string DUR_WARNING_DETAIL_DRUG_TO_ALLERGY {
            get {
                return ResourceManager.GetString("DUR_WARNING_DETAIL_DRUG_TO_ALLERGY", resourceCulture);
            }
        }
        
        internal static string DUR_WARNING_DETAIL_DRUG_TO_DRUG_DEFAULT {
            get {
                return ResourceManager.GetString("DUR_WARNING_DETAIL_DRUG_TO_DRUG_DEFAULT", resourceCulture);
            }
        }
        
        internal static string DUR_WARNING_DETAIL_DRUG_TO_DRUG_SEV_1 {
            get {
                return ResourceManager.GetString("DUR_WARNING_DETAIL_DRUG_TO_DRUG_SEV_1", resourceCulture);
            }
        }
        
        internal static string DUR_WARNING_DETAIL_DRUG_TO_DRUG_SEV_2 {
            get {
                return ResourceManager.GetString("DUR_WARNING_DETAIL_DRUG_TO_DRUG_SEV_2", resourceCulture);
            }
        }
        
        internal static string DUR_WARNING_DETAIL_DRUG_TO_DRUG_SEV_3 {
            get {
                return ResourceManager.GetString("DUR_WARNING_DETAIL_DRUG_TO_DRUG_SEV_3", resourceCulture);
            }
        }
        
        internal static string DUR_WARNING_DETAIL_DRUG_TO_DRUG_SEV_9 {
            get {
                return ResourceManager.GetString("DUR_WARNING_DETAIL_DRUG_TO_DRUG_SEV_9", resourceCulture);
            }
        }
        
        internal static string DUR_WARNING_DETAIL_DUPLICATE {
            get {
                return ResourceManager.GetString("DUR_WARNING_DETAIL_DUPLICATE", resourceCulture);
            }
        }
        
        internal static string DUR_WARNING_DETAIL_INEFFECTIVE {
            get {
                return ResourceManager.GetString("DUR_WARNING_DETAIL_INEFFECTIVE", resourceCulture);
            }
        }
        
        internal static string DUR_WARNING_DETAIL_UDA {
            get {
                return ResourceManager.GetString("DUR_WARNING_DETAIL_UDA", resourceCulture);
            }
        }
        
        internal static string DUR_WARNING_DETAIL_UDM {
            get {
                return ResourceManager.GetString("DUR_WARNING_DETAIL_UDM", resourceCulture);
            }
        }
        
        internal static string DUR_WARNING_DRUG_TO_ALLERGY {
            get {
                return ResourceManager.GetString("DUR_WARNING_DRUG_TO_ALLERGY", resourceCulture);
            }
        }
        
        internal static string DUR_WARNING_DRUG_TO_DRUG {
            get {
                return ResourceManager.GetString("DUR_WARNING_DRUG_TO_DRUG", resourceCulture);
            }
        }
        
        internal static string DUR_WARNING_GER_PRECAUTION_CARD {
            get {
                return ResourceManager.GetString("DUR_WARNING_GER_PRECAUTION_CARD", resourceCulture);
            }
        }
        
        internal static string DUR_WARNING_GER_PRECAUTION_END {
            get {
                return ResourceManager.GetString("DUR_WARNING_GER_PRECAUTION_END", resourceCulture);
            }
        }
        
        internal static string DUR_WARNING_GER_PRECAUTION_HEP {
            get {
                return ResourceManager.GetString("DUR_WARNING_GER_PRECAUTION_HEP", resourceCulture);
            }
        }
        
        internal static string DUR_WARNING_GER_PRECAUTION_NEUR {
            get {
                return ResourceManager.GetString("DUR_WARNING_GER_PRECAUTION_NEUR", resourceCulture);
            }
        }
        
        internal static string DUR_WARNING_GER_PRECAUTION_ORGAN_SYSTEM {
            get {
                return ResourceManager.GetString("DUR_WARNING_GER_PRECAUTION_ORGAN_SYSTEM", resourceCulture);
            }
        }
        
        internal static string DUR_WARNING_GER_PRECAUTION_PULM {
            get {
                return ResourceManager.GetString("DUR_WARNING_GER_PRECAUTION_PULM", resourceCulture);
            }
        }
        
        internal static string DUR_WARNING_GER_PRECAUTION_RNL {
            get {
                return ResourceManager.GetString("DUR_WARNING_GER_PRECAUTION_RNL", resourceCulture);
            }
        }
        
        internal static string DUR_WARNING_GER_PRECAUTION_SL_1 {
            get {
                return ResourceManager.GetString("DUR_WARNING_GER_PRECAUTION_SL_1", resourceCulture);
            }
        }
        
        internal static string DUR_WARNING_GER_PRECAUTION_SL_2 {
            get {
                return ResourceManager.GetString("DUR_WARNING_GER_PRECAUTION_SL_2", resourceCulture);
            }
        }
        
        internal static string DUR_WARNING_GER_PRECAUTION_SL_DEFAULT {
            get {
                return ResourceManager.GetString("DUR_WARNING_GER_PRECAUTION_SL_DEFAULT", resourceCulture);
            }
        }
        
        internal static string DUR_WARNING_INEFFECTIVE {
            get {
                return ResourceManager.GetString("DUR_WARNING_INEFFECTIVE", resourceCulture);
            }
        }
        
        internal static string DUR_WARNING_NOT_ENOUGH_INFO {
            get {
                return ResourceManager.GetString("DUR_WARNING_NOT_ENOUGH_INFO", resourceCulture);
            }
        }
        
        internal static string DUR_WARNING_PED_PRECAUTION_END_DD {
            get {
                return ResourceManager.GetString("DUR_WARNING_PED_PRECAUTION_END_DD", resourceCulture);
            }
        }
        
        internal static string DUR_WARNING_PED_PRECAUTION_END_MM {
            get {
                return ResourceManager.GetString("DUR_WARNING_PED_PRECAUTION_END_MM", resourceCulture);
            }
        }
        
        internal static string DUR_WARNING_PED_PRECAUTION_END_MY {
            get {
                return ResourceManager.GetString("DUR_WARNING_PED_PRECAUTION_END_MY", resourceCulture);
            }
        }
        
        internal static string DUR_WARNING_PED_PRECAUTION_END_YY {
            get {
                return ResourceManager.GetString("DUR_WARNING_PED_PRECAUTION_END_YY", resourceCulture);
            }
        }
        
        internal static string DUR_WARNING_PED_PRECAUTION_SL_1 {
            get {
                return ResourceManager.GetString("DUR_WARNING_PED_PRECAUTION_SL_1", resourceCulture);
            }
        }
        
        internal static string DUR_WARNING_PED_PRECAUTION_SL_2 {
            get {
                return ResourceManager.GetString("DUR_WARNING_PED_PRECAUTION_SL_2", resourceCulture);
            }
        }
        
        internal static string DUR_WARNING_PED_PRECAUTION_SL_3 {
            get {
                return ResourceManager.GetString("DUR_WARNING_PED_PRECAUTION_SL_3", resourceCulture);
            }
        }
        
        internal static string DUR_WARNING_PED_PRECAUTION_SL_DEFAULT {
            get {
                return ResourceManager.GetString("DUR_WARNING_PED_PRECAUTION_SL_DEFAULT", resourceCulture);
            }
        }
        
        internal static string DUR_WARNING_UDA {
            get {
                return ResourceManager.GetString("DUR_WARNING_UDA", resourceCulture);
            }
        }
        
        internal static string DUR_WARNING_UDM {
            get {
                return ResourceManager.GetString("DUR_WARNING_UDM", resourceCulture);
            }
        }
        
        internal static string INTOLERANCE {
            get {
                return ResourceManager.GetString("INTOLERANCE", resourceCulture);
            }
        }
        
        internal static string INTOLERANCE_TEXT {
            get {
                return ResourceManager.GetString("INTOLERANCE_TEXT", resourceCulture);
            }
        }
        
        internal static string REACTION {
            get {
                return ResourceManager.GetString("REACTION", resourceCulture);
            }
        }
        
        internal static string UNSPECIFIED {
            get {
                return ResourceManager.GetString("UNSPECIFIED", resourceCulture);
            }
        }
    }
    #endregion
    //End of Generated File
}

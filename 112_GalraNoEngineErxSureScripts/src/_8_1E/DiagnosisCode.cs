/*
 * Holds one diagnosis code value and the name of its code system. Ready qualifier strings are
 * offered for ICD-9 and ICD-10.
 */
namespace GalraNo.Engine.Erx.SureScripts._8_1E
{
    /// <summary>
    /// Summary description for DiagnosisCode.
    /// </summary>
    public class DiagnosisCode
    {
        #region Member Variables
        private string msValue;
        private string msQualifier;
        #endregion

        /// <summary>
        /// These are static readonly rather than const, so other assemblies read the values at run
        /// time. Qualifier itself accepts any string, not just these two.
        /// </summary>
        public static readonly string QUALIFIER_ICD9 = "ICD-9";
        public static readonly string QUALIFIER_ICD10 = "ICD-10";

        #region Properties
        public string Qualifier
        {
            get
            {
                return msQualifier;
            }
            set
            {
                msQualifier = value;
            }
        }

        public string Value
        {
            get
            {
                return msValue;
            }
            set
            {
                msValue = value;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Both fields start empty, so a fresh code has neither a value nor a qualifier.
        /// </summary>
        public DiagnosisCode()
        {
            msValue = string.Empty;
            msQualifier = string.Empty;
        }
        #endregion
    }
}

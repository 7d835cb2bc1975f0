/*
 * Pairs a primary and a secondary diagnosis code with a qualifier that records whether the
 * clinical information came from the prescriber or was inferred by the pharmacy.
 */
namespace GalraNo.Engine.Erx.SureScripts._8_1E
{
    public class Diagnosis
    {
        public enum enumClinicalInformationQualifier
        {
            None,
            PrescriberSupplied,
            PharmacyInferred
        };

        #region Member Variables

        private DiagnosisCode mdcPrimary;
        private DiagnosisCode mdcSecondary;
        /// <summary>
        /// A new Diagnosis reports None until a caller assigns the qualifier.
        /// </summary>
        private enumClinicalInformationQualifier meClinicalInformationQualifier = enumClinicalInformationQualifier.None;

        #endregion

        public DiagnosisCode Secondary
        {
            get
            {
                return mdcSecondary;
            }
            set
            {
                mdcSecondary = value;
            }
        }

        public DiagnosisCode Primary
        {
            get
            {
                return mdcPrimary;
            }
            set
            {
                mdcPrimary = value;
            }
        }

        public enumClinicalInformationQualifier ClinicalInformationQualifier
        {
            get
            {
                return meClinicalInformationQualifier;
            }
            set
            {
                meClinicalInformationQualifier = value;
            }
        }

        #region Constructors

        /// <summary>
        /// Both codes are created empty, so Primary.Value and Secondary.Value can be read without a
        /// null check. The setters accept null, and assigning it removes that guarantee.
        /// </summary>
        public Diagnosis()
        {
            mdcPrimary = new DiagnosisCode();
            mdcSecondary = new DiagnosisCode();
        }
        #endregion

    }
}

using System;

namespace GalraNo.Engine.Erx.SureScripts._8_1E
{
    public class Medication
    {		
        #region Constructors

        /// <summary>
        /// Substitution is allowed by default. Every nested object, including coded drug, refills,
        /// diagnoses, prior authorization and coverage status, is created here, so FormText and
        /// FormCode can rely on DrugCoded being non-null unless a caller assigns null.
        /// </summary>
        public Medication()
        {
            this.SubstitutionAllowed = true;
            this.DrugCoded = new CodedDrug();
            this.MedType = enumSureScriptsMedType.ePRESCRIBED;
            this.Refills = new MedicationRefills();

            this.DaysSupplied = string.Empty;
            this.Directions = string.Empty;
            this.DrugDescription = string.Empty;
            this.LastFillDate = Utility.DefaultDate();
            this.MedName = string.Empty;
            this.Note = string.Empty;
            this.Quantity = string.Empty;
            this.QuantityQualifier = string.Empty;
            this.WrittenDate = Utility.DefaultDate();
            this.UniqID = string.Empty;
            this.CodeListQualifier = string.Empty;
            this.HashValue = string.Empty;
            this.EffectiveDate = Utility.DefaultDate();
            this.Diagnoses = new DiagnosisCollection();
            this.PriorAuthorization = new PriorAuthorization();
            this.DrugCoverageStatusCode = new DrugCoverageStatus();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Refill information for the medication.
        /// </summary>
        public MedicationRefills Refills { get; set; }

        public CodedDrug DrugCoded { get; set; }

        /// <summary>
        /// Surescript drug dosage form
        /// </summary>
        public string FormText
        {
            get { return this.DrugCoded.DosageFormText; }
            set { this.DrugCoded.DosageFormText = value; }
        }

        /// <summary>
        /// Unique ID required for Med History.
        /// </summary>
        public string UniqID { get; set; }
       
        /// <summary>
        /// Surescript Strength quantity qualifier
        /// </summary>
        public string QuantityQualifier { get; set; }

        /// <summary>
        /// Surescript drug dosage form code
        /// </summary>
        public string FormCode
        {
            get { return this.DrugCoded.DosageForm; }
        }

        /// <summary>
        /// Name of the medication only, ex: Zocor, Avalide, etc
        /// </summary>
        public string MedName { get; set; }

        /// <summary>
        /// Medication type enumeration
        /// </summary>
        public enumSureScriptsMedType MedType { get; set; }

        /// <summary>
        /// Description of the drug
        /// </summary>
        public string DrugDescription { get; set; }

        /// <summary>
        /// Number of days supplied
        /// </summary>
        public string DaysSupplied { get; set; }

        /// <summary>
        /// Dosage Instructions
        /// </summary>
        public string Directions { get; set; }

        /// <summary>
        /// Note regarding the medication
        /// </summary>
        public string Note { get; set; }

        /// <summary>
        /// Quantity prescribed
        /// </summary>
        public string Quantity { get; set; }

        /// <summary>
        /// Date that the prescription was created
        /// </summary>
        public DateTime WrittenDate { get; set; }

        /// <summary>
        /// Date the prescription was last filled
        /// </summary>
        public DateTime LastFillDate { get; set; }

        /// <summary>
        /// True if the prescriber allows substitution (default), false otherwise.
        /// </summary>
        public bool SubstitutionAllowed { get; set; }

        public string CodeListQualifier { get; set; }

        public string HashValue { get; set; }

        public DateTime EffectiveDate { get; set; }

        public DiagnosisCollection Diagnoses { get; set; }

        public PriorAuthorization PriorAuthorization { get; set; }

        public DrugCoverageStatus DrugCoverageStatusCode { get; set; }
       
        #endregion
    }

	/// <summary>
	/// A medication with the dispensing pharmacy and prescriber attached. Both are created in the
	/// constructor, which runs after the base constructor has set up the medication fields.
	/// </summary>
	public class DispensedMedication : Medication
	{
		#region Constructors

		public DispensedMedication()
		{
			this.mcPrescriber = new Prescriber();
			this.mcPharmacy = new Pharmacy();
        }

        #endregion

        #region Member Variables

        private Prescriber mcPrescriber;
		private Pharmacy mcPharmacy;
        #endregion

        #region Properties
        public Pharmacy Pharmacy
        {
            get
            {
                return mcPharmacy;
            }
            set
            {
                mcPharmacy = value;
            }
        }

        public Prescriber Prescriber
        {
            get
            {
                return mcPrescriber;
            }
            set
            {
                mcPrescriber = value;
            }
        }
        #endregion

    }
}

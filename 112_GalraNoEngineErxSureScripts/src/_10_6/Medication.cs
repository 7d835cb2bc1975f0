/*
 * Describes one medication entry: drug codes, quantity, refills, directions, dates, diagnoses,
 * prior authorization and coverage flags. The constructor fills every field, so no reference
 * property is null on a new object.
 */
namespace GalraNo.Engine.Erx.SureScripts._10_6
{
	using System;

	public class Medication
	{
		/// <summary>
		/// Defaults: substitution is allowed, MedType is ePRESCRIBED, all dates are
		/// Utility.DefaultDate() and strings are empty; Refills starts with Quantity "0".
		/// </summary>
		public Medication()
		{
			SubstitutionAllowed = true;
			DrugCoded = new CodedDrug();
			MedType = enumSureScriptsMedType.ePRESCRIBED;
			Refills = new MedicationRefills();
			DaysSupplied = string.Empty;
			Directions = string.Empty;
			DrugDescription = string.Empty;
			LastFillDate = Utility.DefaultDate();
			MedName = string.Empty;
			Note = string.Empty;
			Quantity = string.Empty;
			QuantityQualifier = string.Empty;
			WrittenDate = Utility.DefaultDate();
			UniqID = string.Empty;
			CodeListQualifier = string.Empty;
			HashValue = string.Empty;
			EffectiveDate = Utility.DefaultDate();
			Diagnoses = new DiagnosisCollection();
            this.PriorAuthorization = new PriorAuthorization();
   			DrugCoverageStatusCode = new DrugCoverageStatus();
		}
		public MedicationRefills Refills
		{
			get;
			set;
		}
		public CodedDrug DrugCoded
		{
			get;
			set;
		}
		/// <summary>
		/// FormText stores nothing itself; it reads and writes DrugCoded.DosageFormText, so it
		/// throws if DrugCoded is set to null and follows any replacement DrugCoded object.
		/// </summary>
		public string FormText
		{
			get { return DrugCoded.DosageFormText; }
			set { DrugCoded.DosageFormText = value; }
		}
		public string UniqID
		{
			get;
			set;
		}
		public string QuantityQualifier
		{
			get;
			set;
		}
		/// <summary>
		/// A read-only view of DrugCoded.DosageForm; set the form code on DrugCoded directly.
		/// </summary>
		public string FormCode
		{
			get { return DrugCoded.DosageForm; }
		}
		public string MedName
		{
			get;
			set;
		}
		public enumSureScriptsMedType MedType
		{
			get;
			set;
		}
		public string DrugDescription
		{
			get;
			set;
		}
		public string DaysSupplied
		{
			get;
			set;
		}
		public string Directions
		{
			get;
			set;
		}
		public string Note
		{
			get;
			set;
		}
		public string Quantity
		{
			get;
			set;
		}
		public DateTime WrittenDate
		{
			get;
			set;
		}
		public DateTime LastFillDate
		{
			get;
			set;
		}
		public bool SubstitutionAllowed
		{
			get;
			set;
		}
		public string CodeListQualifier
		{
			get;
			set;
		}
		public string HashValue
		{
			get;
			set;
		}
		public DateTime EffectiveDate
		{
			get;
			set;
		}
		public DiagnosisCollection Diagnoses
		{
			get;
			set;
		}
		public PriorAuthorization PriorAuthorization
		{
			get;
			set;
		}
		public DrugCoverageStatus DrugCoverageStatusCode
		{
			get;
			set;
		}
	}
}

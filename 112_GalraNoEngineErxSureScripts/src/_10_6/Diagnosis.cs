/*
 * Holds a primary and a secondary diagnosis code plus a qualifier for where the clinical
 * information came from.
 */
namespace GalraNo.Engine.Erx.SureScripts._10_6
{
	public class Diagnosis
	{
		/// <summary>
		/// DiagnosisCollectionPropertyDescriptor uses this value's name as each item's label, so
		/// renaming a member changes what a property grid shows.
		/// </summary>
		public enum enumClinicalInformationQualifier
		{
			None,
			PrescriberSupplied,
			PharmacyInferred
		}

		#region Private Variables
		DiagnosisCode mdcPrimary;
		DiagnosisCode mdcSecondary;
		enumClinicalInformationQualifier meClinicalInformationQualifier;
		#endregion

		#region Public Properties
		public DiagnosisCode Secondary
		{
			get { return mdcSecondary; }
			set { mdcSecondary = value; }
		}

		public DiagnosisCode Primary
		{
			get { return mdcPrimary; }
			set { mdcPrimary = value; }
		}

		public enumClinicalInformationQualifier ClinicalInformationQualifier
		{
			get { return meClinicalInformationQualifier; }
			set { meClinicalInformationQualifier = value; }
		}
		#endregion

		/// <summary>
		/// Both codes start as empty DiagnosisCode objects, never null, and the qualifier starts as
		/// None.
		/// </summary>
		public Diagnosis()
		{
			mdcPrimary = new DiagnosisCode();
			mdcSecondary = new DiagnosisCode();
			meClinicalInformationQualifier = enumClinicalInformationQualifier.None;
		}

	}
}

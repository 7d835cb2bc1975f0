/*
 * Describes a drug by product code, strength and dosage form, with qualifier strings naming the
 * code list of each value. Medication reads and writes DosageForm and DosageFormText through its
 * FormCode and FormText properties.
 */
namespace GalraNo.Engine.Erx.SureScripts._10_6
{
	public class CodedDrug
	{
		#region Public Properties

		/// <summary>
		/// ProductCodeQualifier and StrengthUnitsText start with fixed defaults while every other
		/// field starts empty, so a drug built without setting them still carries those two values.
		/// </summary>
		public CodedDrug()
		{
			ProductCode = string.Empty;
			ProductCodeQualifier = "ND";
			DosageForm = string.Empty;
			StrengthUnits = string.Empty;
			StrengthUnitsText = "MG";
			Strength = string.Empty;
			DrugDBCode = string.Empty;
			DrugDBCodeQualifier = string.Empty;
			DosageFormText = string.Empty;
		}

		public string ProductCode
		{
			get;
			set;
		}
		public string ProductCodeQualifier
		{
			get;
			set;
		}
		public string DosageForm
		{
			get;
			set;
		}
		public string DosageFormText
		{
			get;
			set;
		}
		public string StrengthUnits
		{
			get;
			set;
		}
		public string StrengthUnitsText
		{
			get;
			set;
		}
		public string Strength
		{
			get;
			set;
		}
		public string DrugDBCode
		{
			get;
			set;
		}
		public string DrugDBCodeQualifier
		{
			get;
			set;
		}
		#endregion

	}
}

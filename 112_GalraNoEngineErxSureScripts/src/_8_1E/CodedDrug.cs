/*
 * Holds the coded description of a drug: product code and qualifier, dosage form code and text,
 * strength with unit code and unit text, and a drug database code with its qualifier.
 */
using GalraNo.Erx.Objects;

namespace GalraNo.Engine.Erx.SureScripts._8_1E
{
	public class CodedDrug
	{
		#region Constructor
		public CodedDrug()
		{
			this.ProductCode = string.Empty;
            this.ProductCodeQualifier = "ND"; // ND is the Surescripts default ProductCodeQualifier value for sending New and Renewal Prescription Messages
			this.DosageForm = string.Empty;
			this.StrengthUnits = string.Empty;
		    // The unit text defaults to "MG" while the unit code StrengthUnits starts empty, so
		    // the two can disagree until a caller sets both.
		    this.StrengthUnitsText = "MG";
			this.Strength = string.Empty;
			this.DrugDBCode = string.Empty;
			this.DrugDBCodeQualifier = string.Empty;
			this.DosageFormText = string.Empty;
		}
		
		#endregion

		#region Properties

		public string ProductCode {get; set;}

		public string ProductCodeQualifier {get; set;}

		public string DosageForm {get; set;}

		public string DosageFormText {get; set;}

		public string StrengthUnits {get; set;}

		public string StrengthUnitsText {get; set;}

		public string Strength {get; set;}

		public string DrugDBCode {get; set;}

		public string DrugDBCodeQualifier {get; set;}

		#endregion
	}
}

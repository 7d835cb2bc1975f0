/*
 * Holds the coded description of a drug product: a product code and its qualifier, the dosage form
 * code and text, the strength and its units, and a drug database code and its qualifier.
 */
using System;

namespace GalraNo.Engine.Erx.SureScripts._4_20
{
    /// <summary>
    /// Summary description for CodedDrug.
    /// </summary>
    public class CodedDrug
    {
        public CodedDrug()
        {
            ProductCode = String.Empty;
            // Only ProductCodeQualifier and StrengthUnitsText get non-empty defaults; every other
            // field starts empty.
            ProductCodeQualifier = "ND";
            DosageForm = String.Empty;
            StrengthUnits = String.Empty;
            StrengthUnitsText = "MG";
            Strength = String.Empty;
            DrugDBCode = String.Empty;
            DrugDBCodeQualifier = String.Empty;
            DosageFormText = String.Empty;
        }
        public string ProductCode { get; set; }
        public string ProductCodeQualifier { get; set; }
        public string DosageForm { get; set; }
        public string DosageFormText { get; set; }
        public string StrengthUnits { get; set; }
        public string StrengthUnitsText { get; set; }
        public string Strength { get; set; }
        public string DrugDBCode { get; set; }
        public string DrugDBCodeQualifier { get; set; }
    }
}

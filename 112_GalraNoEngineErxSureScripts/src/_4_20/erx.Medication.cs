/*
 * Describes one medication line: name, description, quantity, directions, dates, substitution flag
 * and hash. It also creates and owns a CodedDrug and a MedicationRefills. FormText and FormCode
 * pass through to DrugCoded, so they read and write that same object.
 */
using System;

namespace GalraNo.Engine.Erx.SureScripts._4_20
{
    /// <summary>
    /// Summary description for Medication.
    /// </summary>
    public class Medication
    {
        public Medication()
        {
            // Substitution starts allowed and MedType starts as prescribed. Both dates start at
            // Utility.DefaultDate(), and every string starts empty.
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

        }
        public MedicationRefills Refills { get; set; }
        public CodedDrug DrugCoded { get; set; }
        /// <summary>
        /// Reads and writes DrugCoded.DosageFormText directly, so it throws NullReferenceException
        /// if DrugCoded has been set to null.
        /// </summary>
        public string FormText
        {
            get { return DrugCoded.DosageFormText; }
            set { DrugCoded.DosageFormText = value; }
        }
        public string UniqID { get; set; }
        public string QuantityQualifier { get; set; }
        /// <summary>
        /// A read-only view of DrugCoded.DosageForm; to change the code, set it through DrugCoded
        /// itself.
        /// </summary>
        public string FormCode
        {
            get { return DrugCoded.DosageForm; }
        }
        public string MedName { get; set; }
        public enumSureScriptsMedType MedType { get; set; }
        public string DrugDescription { get; set; }
        public string DaysSupplied { get; set; }
        public string Directions { get; set; }
        public string Note { get; set; }
        public string Quantity { get; set; }
        public DateTime WrittenDate { get; set; }
        public DateTime LastFillDate { get; set; }
        public bool SubstitutionAllowed { get; set; }
        public string CodeListQualifier { get; set; }
        public string HashValue { get; set; }
    }
}

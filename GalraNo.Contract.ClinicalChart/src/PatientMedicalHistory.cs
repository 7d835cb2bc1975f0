/*
 * Carries one past medical or surgical history line as a data contract: a Guid key, then diagnosis
 * and procedure details, each with its side, month, year and date, and then hospital, physicians,
 * outcome and comment. Every detail is a string, so dates and month numbers arrive as stored text,
 * not as DateTime or int.
 */
using System;
using System.Runtime.Serialization;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// One entry of the patient's past medical and surgical history (template table
    /// Histories_Master_).
    /// </summary>
    [DataContract(Name = "PatientMedicalHistory", Namespace = "GalraNo.Contract.ClinicalChart")]
    public class PatientMedicalHistory : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// The key comes from seq_no although the property is UniqueId; keep the Column string
        /// exactly as stored.
        /// </summary>
        [DataMember, Column("seq_no")]
        public Guid UniqueId { get; set; }

        [DataMember, Column("Med_System")]
        public string MedicalSystem { get; set; }

        [DataMember, Column("diseaseNum")]
        public string DiseaseNumber { get; set; }

        [DataMember, Column("disease")]
        public string Disease { get; set; }

        [DataMember, Column("diseaseSide")]
        public string DiseaseSide { get; set; }

        /// <summary>
        /// DiagnosisMonth, DiagnosisYear and DiagnosisDate are three separate strings, and nothing
        /// here keeps them consistent, so a year can be present with no date, or the reverse.
        /// </summary>
        [DataMember, Column("monthNumberDx")]
        public string DiagnosisMonth { get; set; }

        [DataMember, Column("year_dx")]
        public string DiagnosisYear { get; set; }

        [DataMember, Column("date_dx")]
        public string DiagnosisDate { get; set; }

        [DataMember, Column("sx_procedure")]
        public string Procedure { get; set; }

        [DataMember, Column("procedureSide")]
        public string ProcedureSide { get; set; }

        /// <summary>
        /// The procedure month, year and date are split the same way as the diagnosis fields.
        /// </summary>
        [DataMember, Column("monthNumberPx")]
        public string ProcedureMonth { get; set; }

        [DataMember, Column("year_px")]
        public string ProcedureYear { get; set; }

        [DataMember, Column("date_px")]
        public string ProcedureDate { get; set; }

        [DataMember, Column("hospital")]
        public string Hospital { get; set; }

        [DataMember, Column("md")]
        public string Physician { get; set; }

        [DataMember, Column("md1st")]
        public string FirstPhysician { get; set; }

        [DataMember, Column("outcome")]
        public string Outcome { get; set; }

        [DataMember, Column("comment2")]
        public string Comment { get; set; }
    }
}

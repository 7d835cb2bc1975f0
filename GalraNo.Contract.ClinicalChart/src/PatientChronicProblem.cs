/*
 * Holds one chronic problem together with the ICD code of its diagnosis. DiagnosisCode and
 * ProblemDescription map to columns with exactly those names, while the rest use lower-case
 * underscore column names.
 */
using System;
using System.Runtime.Serialization;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// A chronic problem from the problem list template, with the ICD code of its diagnosis.
    /// </summary>
    [DataContract(Name = "PatientChronicProblem", Namespace = "GalraNo.Contract.ClinicalChart")]
    public class PatientChronicProblem : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// UniqueId maps to seq_no here, not to uniq_id as it does in PatientDiagnosis and
        /// PatientAllergy.
        /// </summary>
        [DataMember, Column("seq_no")]
        public Guid UniqueId { get; set; }

        [DataMember, Column("DiagnosisCode")]
        public string DiagnosisCode { get; set; }

        [DataMember, Column("ProblemDescription")]
        public string ProblemDescription { get; set; }

        [DataMember, Column("icd9cm_code_id")]
        public string IcdCodeId { get; set; }

        [DataMember, Column("description")]
        public string Description { get; set; }

        /// <summary>
        /// This indicator is kept as a string, as it is in PatientDiagnosis.
        /// </summary>
        [DataMember, Column("risk_adjust_code_ind")]
        public string RiskAdjustCodeIndicator { get; set; }

        [DataMember, Column("create_timestamp")]
        public DateTime CreateTimestamp { get; set; }
    }
}

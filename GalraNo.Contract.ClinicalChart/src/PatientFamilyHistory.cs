/*
 * Carries one family-history line as a data contract. Every data field except the Guid key is a
 * string, so each answer passes through as stored text.
 */
using System;
using System.Runtime.Serialization;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// One entry of the patient's family history (template table Family_Hx_Dtl_).
    /// </summary>
    [DataContract(Name = "PatientFamilyHistory", Namespace = "GalraNo.Contract.ClinicalChart")]
    public class PatientFamilyHistory : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// The property is UniqueId but its column is seq_no; only the Column string has to match
        /// the stored name.
        /// </summary>
        [DataMember, Column("seq_no")]
        public Guid UniqueId { get; set; }

        [DataMember, Column("dx_yes_no")]
        public string DiagnosisIndicator { get; set; }

        [DataMember, Column("dx_dtl")]
        public string Diagnosis { get; set; }

        [DataMember, Column("family_mbr_dtl")]
        public string FamilyMember { get; set; }

        [DataMember, Column("family_mbr_name")]
        public string FamilyMemberName { get; set; }

        /// <summary>
        /// Age is a string; parse it before comparing or sorting ages.
        /// </summary>
        [DataMember, Column("age_dtl_2")]
        public string Age { get; set; }

        [DataMember, Column("comment2")]
        public string Comment { get; set; }
    }
}

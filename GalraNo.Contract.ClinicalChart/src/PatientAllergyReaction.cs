using System;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// One reaction of a patient allergy with its severity and the allergy's own severity
    /// (patient_allergy_reactions joined to patient_allergy).
    /// </summary>
    public class PatientAllergyReaction
    {
        [Column("patient_allergy_id")]
        public Guid PatientAllergyId { get; set; }

        [Column("reaction_desc")]
        public string ReactionDesc { get; set; }

        [Column("severity_code")]
        public int SeverityCode { get; set; }

        [Column("severity_desc")]
        public string SeverityDesc { get; set; }

        [Column("allergy_severity_code")]
        public int AllergySeverityCode { get; set; }

        [Column("allergy_severity_desc")]
        public string AllergySeverityDesc { get; set; }

        [Column("rank")]
        public int Rank { get; set; }
    }
}

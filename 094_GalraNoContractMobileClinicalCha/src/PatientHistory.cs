/*
 * Contracts for a patient history bundle. PatientHistory gathers family, medical and employment
 * histories, tobacco usage entries, social and pediatric social histories, and vital signs.
 * TobaccoUsageType describes one tobacco entry, and its properties carry Column names. Both types
 * keep unknown members in ExtensionData.
 */
using GalraNo.Contract.ClinicalChart;
using GalraNo.Contract.PatientVitalSigns;
using GalraNo.iFX.Data.Entity;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.ClinicalChart
{
    [DataContract(Name = "PatientHistory", Namespace = "GalraNo.Contract.Mobile.ClinicalChart")]
    public class PatientHistory : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        public PatientHistory()
        {

        }

        [DataMember]
        public IEnumerable<PatientFamilyHistory> FamilyHistories { get; set; }

        [DataMember]
        public IEnumerable<PatientMedicalHistory> MedicalHistories { get; set; }

        [DataMember]
        public IEnumerable<PatientEmploymentHistory> EmploymentHistories { get; set; }

        [DataMember]
        public IEnumerable<TobaccoUsageType> TobaccoUsageHistory { get; set; }

        [DataMember]
        public PatientSocialHistory SocialHistory { get; set; }

        /// <summary>
        /// IsPediatricPatient travels alongside both SocialHistory and SocialPedsHistory. The
        /// contract does not enforce which of the two is populated.
        /// </summary>
        [DataMember]
        public bool IsPediatricPatient { get; set; }

        [DataMember]
        public PatientSocialPedsHistory SocialPedsHistory { get; set; }

        /// <summary>
        /// The type is qualified as PatientVitalSigns.PatientVitalSigns because the bare name
        /// resolves to the imported namespace rather than to the type.
        /// </summary>
        [DataMember]
        public IEnumerable<PatientVitalSigns.PatientVitalSigns> VitalSigns { get; set; }

    }

    /// <summary>
    /// TobaccoUsageType is serialized under its own contract name, and
    /// PatientHistory.TobaccoUsageHistory holds a sequence of these entries.
    /// </summary>
    [DataContract(Name = "TobaccoUsageType", Namespace = "GalraNo.Contract.Mobile.ClinicalChart")]
    public class TobaccoUsageType : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }
        [DataMember]
        [Column("enc_id")]
        public Guid EncounterId { get; set; }

        /// <summary>
        /// SeqNo is a Guid, so it carries no numeric order between entries.
        /// </summary>
        [DataMember]
        [Column("seq_no")]
        public Guid SeqNo { get; set; }

        [DataMember]
        [Column("create_timestamp")]
        public DateTime CreateTimestamp { get; set; }

        [DataMember]
        [Column("txt_tobacco_type")]
        public String TobaccoType { get; set; }

        [DataMember]
        [Column("txt_tobacco_use_status")]
        public String TobaccoUseStatus { get; set; }

        [DataMember]
        [Column("txt_passive_exposure")]
        public String PassiveSmokeExposure { get; set; }

        [DataMember]
        [Column("txt_tried_to_quit")]
        public String TriedToQuit { get; set; }

        [DataMember]
        [Column("txt_year_quit")]
        public String YearQuit { get; set; }

        [DataMember]
        [Column("txt_max_tobacco_free_duration")]
        public String MaxTobaccoFreeDuration { get; set; }

        [DataMember]
        [Column("txt_relapse_reason")]
        public String RelapseReason { get; set; }

        /// <summary>
        /// Units per day, years used and total pack years are all strings, so no arithmetic or
        /// range check is applied here. For example, 1.5 arrives as the text "1.5".
        /// </summary>
        [DataMember]
        [Column("txt_units_per_day")]
        public String UnitsPerDay { get; set; }

        [DataMember]
        [Column("txt_years_used")]
        public String YearsUsed { get; set; }

        [DataMember]
        [Column("txt_total_pack_years")]
        public String TotalPackYears { get; set; }

    }
}

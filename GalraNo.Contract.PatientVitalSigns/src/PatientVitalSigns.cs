/*
 * Carries one vital signs record across the service boundary as a DataContract, and gives some
 * members a database column name through the Column attribute. Body measures such as temperature,
 * height, weight, circumferences, BMI and ratios are nullable numbers, so an unmeasured item stays
 * null rather than reading as zero. Blood pressure, pulse, respiration, pulse oximetry and peak
 * flow are strings. The same measure often appears once per unit as independent properties, and
 * nothing in the type converts between units or keeps them in step.
 */
using System;
using System.Runtime.Serialization;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.Contract.PatientVitalSigns
{
    /// <summary>
    /// One vital signs measurement of a patient at an encounter. Numbers are null when not measured;
    /// the text items are kept as entered.
    /// </summary>
    [DataContract(Name = "PatientVitalSigns", Namespace = "GalraNo.Contract.PatientVitalSigns")]
    public class PatientVitalSigns
    {
        /// <summary>Key of the measurement row.</summary>
        [DataMember, Column("seq_no")]
        public Guid SequenceNumber { get; set; }

        [DataMember]
        public Guid PersonId { get; set; }

        [DataMember]
        public string EnterpriseId { get; set; }

        [DataMember]
        public string PracticeId { get; set; }

        [DataMember]
        public Guid EncounterId { get; set; }

        /// <summary>
        /// EncounterTimestamp and MeasurementDate are non-nullable, so they read as
        /// DateTime.MinValue when unset. A DateTime holds no time zone beyond its Kind, so the zone
        /// travels as separate abbreviation text that readers must pair with the timestamp
        /// themselves.
        /// </summary>
        [DataMember]
        public DateTime EncounterTimestamp { get; set; }

        [DataMember]
        public string EncounterTimeZoneAbbreviation { get; set; }

        /// <summary>
        /// HeightDate and LMP below are strings in MM/dd/yyyy form, not DateTime values, so they
        /// must be parsed with that exact pattern, and this type does not reject text that will not
        /// parse.
        /// </summary>
        [DataMember]
        public DateTime MeasurementDate { get; set; }

        [DataMember, Column("measured_by")]
        public string MeasuredBy { get; set; }

        /// <summary>
        /// Fahrenheit and Celsius are two independent values: setting one leaves the other as it
        /// was, and PatientVitalSignsSettings likewise keeps a separate threshold for each scale.
        /// </summary>
        [DataMember]
        public double? TempratureF { get; set; }

        [DataMember]
        public double? TempratureC { get; set; }

        /// <summary>
        /// None of the height units is derived from another here, so a record with only Height_Cm
        /// set has null in the others.
        /// </summary>
        [DataMember]
        public double? Height_Ft { get; set; }

        [DataMember]
        public double? Height_In { get; set; }

        [DataMember]
        public double? Height_Cm { get; set; }

        [DataMember]
        public double? Height_In_Graph { get; set; }

        [DataMember]
        public double? Weight_Lb { get; set; }

        [DataMember]
        public double? Weight_Oz { get; set; }

        [DataMember]
        public double? Weight_Kg { get; set; }

        /// <summary>
        /// BMI is stored as given; nothing here computes it from the weight or height properties.
        /// </summary>
        [DataMember]
        public double? BMI { get; set; }

        [DataMember]
        public double? BodySurfaceArea { get; set; }

        [DataMember]
        public double? HaqScore { get; set; }

        [DataMember]
        public double? NeckCircumference_In { get; set; }

        [DataMember]
        public double? NeckCircumference_Cm { get; set; }

        [DataMember]
        public double? WaistCircumference_In { get; set; }

        [DataMember]
        public double? WaistCircumference_Cm { get; set; }

        [DataMember]
        public double? HipCircumference_In { get; set; }

        [DataMember]
        public double? HipCircumference_Cm { get; set; }

        [DataMember]
        public double? HeadCircumference_In { get; set; }

        [DataMember]
        public double? HeadCircumference_Cm { get; set; }

        /// <summary>
        /// WaistHipRatio is a single value, while PatientVitalSignsSettings keeps separate female
        /// and male thresholds for it, so judging it needs the patient's gender from elsewhere,
        /// such as PatientDetails.PatientGender.
        /// </summary>
        [DataMember]
        public double? WaistHipRatio { get; set; }

        [DataMember, Column("temp_targt_site_cd")]
        public string TempratureSite { get; set; }

        /// <summary>
        /// Systolic and diastolic readings are strings, while the matching ranges in
        /// PatientVitalSignsSettings are ints. A reader comparing them must parse first and decide
        /// what null, empty or non-numeric text means. BloodPressureDisplay is not built from these
        /// two, so the three can disagree.
        /// </summary>
        [DataMember, Column("bp_systolic")]
        public string SystolicBloodPressure { get; set; }

        [DataMember, Column("bp_diastolic")]
        public string DiastolicBloodPressure { get; set; }

        [DataMember, Column("bp_display")]
        public string BloodPressureDisplay { get; set; }

        [DataMember, Column("bp_body_position_2")]
        public string BloodPressurePosition { get; set; }

        [DataMember, Column("bp_target_site_cd")]
        public string BloodPressureSite { get; set; }

        [DataMember, Column("BP_target_side")]
        public string BloodPressureSide { get; set; }

        [DataMember, Column("bp_method")]
        public string BloodPressureMethod { get; set; }

        /// <summary>
        /// BloodPressureCuffSize and BPCuffSize1 through BPCuffSize4 are five separate strings,
        /// each with its own column, and this type ties none of them together.
        /// </summary>
        [DataMember, Column("bp_cuff_size")]
        public string BloodPressureCuffSize { get; set; }

        [DataMember, Column("bp_cuff_size1")]
        public string BPCuffSize1 { get; set; }

        [DataMember, Column("bp_cuff_size2")]
        public string BPCuffSize2 { get; set; }

        [DataMember, Column("bp_cuff_size3")]
        public string BPCuffSize3 { get; set; }

        [DataMember, Column("bp_cuff_size4")]
        public string BPCuffSize4 { get; set; }

        /// <summary>
        /// Pulse and respiration rates are strings, whereas the settings hold PulseMin, PulseMax,
        /// RespirationMin and RespirationMax as ints.
        /// </summary>
        [DataMember, Column("pulse_rate")]
        public string PulseRate { get; set; }

        [DataMember, Column("pulse_pattern_2")]
        public string PulsePattern { get; set; }

        [DataMember, Column("respiration_rate")]
        public string RespirationRate { get; set; }

        [DataMember, Column("weight_context")]
        public string WeightContext { get; set; }

        [DataMember, Column("height_method")]
        public string HeightMethod { get; set; }

        /// <summary>Height date as MM/dd/yyyy.</summary>
        [DataMember, Column("height_date")]
        public string HeightDate { get; set; }

        [DataMember, Column("painScoreDisplay")]
        public string PainScoreDisplay { get; set; }

        [DataMember, Column("txt_pain_method")]
        public string PainScoreMethod { get; set; }

        [DataMember, Column("sp_o2_dtl")]
        public string PulseOxRest { get; set; }

        [DataMember, Column("txt_pulse_ox_amb")]
        public string PulseOxAmb { get; set; }

        [DataMember, Column("spO2Timing")]
        public string PulseOxTiming { get; set; }

        [DataMember, Column("opt_O2_sat")]
        public string PulseOxRoomAir { get; set; }

        [DataMember, Column("txt_ox_lpm")]
        public string PulseOxRate { get; set; }

        [DataMember, Column("FiO2")]
        public string FiO2 { get; set; }

        [DataMember, Column("txt_Fio2_room_air")]
        public string Fio2RoomAir { get; set; }

        [DataMember, Column("txt_02LPM")]
        public string Lpm { get; set; }

        [DataMember, Column("Fio2_delivery_method")]
        public string Fio2DeliveryMethod { get; set; }

        [DataMember, Column("peakFlow")]
        public string PeakFlow { get; set; }

        [DataMember, Column("peakFlowTiming")]
        public string PeakFlowTiming { get; set; }

        [DataMember, Column("peakFlowMethod")]
        public string PeakFlowMethod { get; set; }

        [DataMember, Column("comments")]
        public string Comments { get; set; }

        /// <summary>Gestational weeks recorded at the encounter.</summary>
        [DataMember]
        public int? GestationalAge { get; set; }

        /// <summary>Last menstrual period, MM/dd/yyyy.</summary>
        [DataMember]
        public string LMP { get; set; }

        [DataMember]
        public string MenopausalStage { get; set; }
    }
}

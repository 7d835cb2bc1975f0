/*
 * Holds the limits the client checks vital signs against as plain numbers: ints for blood
 * pressure, pulse, respiration and pulse oximetry, and doubles for temperature, waist hip ratio
 * and BMI. None is nullable, so a limit that was never set reads as 0.
 */
using System.Runtime.Serialization;

namespace GalraNo.Contract.PatientVitalSigns
{
    /// <summary>
    /// Ranges and thresholds beyond which the client flags a vital sign.
    /// </summary>
    [DataContract(Name = "PatientVitalSignsSettings", Namespace = "GalraNo.Contract.PatientVitalSigns")]
    public class PatientVitalSignsSettings
    {
        [DataMember]
        public double TemperatureThresholdF { get; set; }

        [DataMember]
        public double TemperatureThresholdC { get; set; }

        /// <summary>
        /// Each min and max is a separate value; nothing here checks that a min stays below its
        /// max.
        /// </summary>
        [DataMember]
        public int BPSystolicRangeMin { get; set; }

        [DataMember]
        public int BPSystolicRangeMax { get; set; }

        [DataMember]
        public int BPDiastolicRangeMin { get; set; }

        [DataMember]
        public int BPDiastolicRangeMax { get; set; }

        [DataMember]
        public int BPSystolicMax { get; set; }

        [DataMember]
        public int BPDiastolicMax { get; set; }

        /// <summary>
        /// The diabetic maxima are stored separately from BPSystolicMax and BPDiastolicMax, and
        /// this type does not choose between them.
        /// </summary>
        [DataMember]
        public int BPDiabeticSystolicMax { get; set; }

        [DataMember]
        public int BPDiabeticDiastolicMax { get; set; }

        [DataMember]
        public int PulseMax { get; set; }

        [DataMember]
        public int PulseMin { get; set; }

        [DataMember]
        public int RespirationMax { get; set; }

        [DataMember]
        public int RespirationMin { get; set; }

        [DataMember]
        public int PulseOxRestThreshold { get; set; }

        [DataMember]
        public double WaistHipRatioThresholsFemale { get; set; }

        [DataMember]
        public double WaistHipRatioThresholsMale { get; set; }

        /// <summary>
        /// The three BMI cut-offs are independent values; nothing here keeps them in order.
        /// </summary>
        [DataMember]
        public double BMIThresholdUnderWeight { get; set; }

        [DataMember]
        public double BMIThresholdOverWeight { get; set; }

        [DataMember]
        public double BMIThresholdObese { get; set; }
    }
}

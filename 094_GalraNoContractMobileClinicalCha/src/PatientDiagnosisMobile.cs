using System;
using GalraNo.Contract.ClinicalChart;
using GalraNo.iFX.Data.Entity;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.ClinicalChart
{
    /// <summary>
    /// This contract uses the ClinicalChart namespace, not Mobile.ClinicalChart. The Column
    /// attribute maps EncounterTimestamp to the enc_timestamp data column.
    /// </summary>
    [DataContract(Name = "PatientDiagnosisMobile", Namespace = GalraNo.iFX.Contract.Constant.DefaultNamespace + "ClinicalChart")]
    public class PatientDiagnosisMobile : PatientDiagnosis
    {
        /// <summary>
        ///Encounter Timestamp for the Patient Diagnosis.
        /// </summary>
        [DataMember]
        [Column("enc_timestamp")]
        public DateTime EncounterTimestamp { get; set; }

        /// <summary>
        /// Encounter Time Zone Abbreviation for the Patient Diagnosis.
        /// </summary>
        [DataMember]
        public string EncounterTimeZoneAbbreviation { get; set; }

        /// <summary>
        /// IsReadOnly
        /// </summary>
        [DataMember]
        public bool IsReadOnly { get; set; }
    }
}

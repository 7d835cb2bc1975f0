using System;

using System.Runtime.Serialization;
using GalraNo.Contract.ClinicalChart;

namespace GalraNo.Contract.Mobile.ClinicalChart
{
    /// <summary>
    /// Patient Allergy Result
    /// </summary>
    [DataContract(Name = "PatientAllergyMobile", Namespace = GalraNo.iFX.Contract.Constant.DefaultNamespace + "Mobile.ClinicalChart")]
    public class PatientAllergyMobile : PatientAllergy
    {
        /// <summary>
        /// Default Contructor
        /// </summary>
        public PatientAllergyMobile()
        { }

        /// <summary>
        /// Encounter Date
        /// </summary>
        [DataMember]
        public DateTime EncounterDate { get; set; }

        /// <summary>
        /// IsReadOnly
        /// </summary>
        [DataMember]
        public bool IsReadOnly { get; set; }
    }
}

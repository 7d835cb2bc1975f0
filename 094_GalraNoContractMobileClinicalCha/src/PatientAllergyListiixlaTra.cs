using System;

using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.ClinicalChart
{
    /// <summary>
    /// List of allergies of a patient
    /// </summary>
    [DataContract(Name = "PatientAllergyListiixlaTra", Namespace = GalraNo.iFX.Contract.Constant.DefaultNamespace + "Mobile.ClinicalChart")]
    public class PatientAllergyListiixlaTra
    {
        /// <summary>
        /// Default contructor
        /// </summary>
        public PatientAllergyListiixlaTra()
        { }

        /// <summary>
        /// Unique ID
        /// </summary>
        [DataMember]
        public Guid UniqueId { get; set; }

        /// <summary>
        /// Description
        /// </summary>
        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// RxnDesc
        /// </summary>
        [DataMember]
        public string RxnDesc { get; set; }

        /// <summary>
        /// EncounterDate
        /// </summary>
        [DataMember]
        public DateTime EncounterDate { get; set; }

        /// <summary>
        /// When true the app should show the allergy without letting it be edited. It is sent per
        /// row, so one listing may mix editable and read-only entries.
        /// </summary>
        [DataMember]
        public bool IsReadOnly { get; set; }
    }
}

using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.ClinicalChart
{

    /// <summary>
    /// Patient Medication Settings
    /// </summary>
    [DataContract(Name = "PatientMedicationSettings", Namespace = GalraNo.iFX.Contract.Constant.DefaultNamespace + "Mobile.ClinicalChart")]
    public class PatientMedicationSettings : IExtensibleDataObject
    {
        /// <summary>
        /// Extension Data
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// StopDateRequired
        /// </summary>
        [DataMember]
        public bool StopDateRequired { get; set; }

        /// <summary>
        /// SigRequired
        /// </summary>
        [DataMember]
        public bool SigRequired { get; set; }

        /// <summary>
        /// Problem Required
        /// </summary>
        [DataMember]
        public bool ProblemRequired { get; set; }

        /// <summary>
        /// Allow non-numeric quantity
        /// </summary>
        [DataMember]
        public bool AllowNonNumericQuantity { get; set; }

        /// <summary>
        /// Use internal pharmacy
        /// </summary>
        [DataMember]
        public bool UseInternalPharmacy { get; set; }

        /// <summary>
        /// Is user allowed to view medications?
        /// </summary>
        [DataMember]
        public bool ViewAllowed { get; set; }

        /// <summary>
        /// Is user allowed to add new medication?
        /// </summary>
        [DataMember]
        public bool AddAllowed { get; set; }

        /// <summary>
        /// Is user allowed to delete medication?
        /// </summary>
        [DataMember]
        public bool DeleteAllowed { get; set; }

        /// <summary>
        /// Is user allowed to update medication?
        /// </summary>
        [DataMember]
        public bool UpdateAllowed { get; set; }

        /// <summary>
        /// Is user allowed to fax this medication?
        /// </summary>
        [DataMember]
        public bool FaxAllowed { get; set; }

        /// <summary>
        /// Is user allowed to prescribe this medication electronically?
        /// </summary>
        [DataMember]
        public bool eRxAllowed { get; set; }

        /// <summary>
        /// The largest number of characters the app should accept in the Rx quantity box.
        /// </summary>
        [DataMember]
        public int RxQuantityMaxLength { get; set; }
    }
}

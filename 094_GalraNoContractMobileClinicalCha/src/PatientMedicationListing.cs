using System;

using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.ClinicalChart
{
    /// <summary>
    /// Patient Medication Listing
    /// </summary>
    [DataContract(Name = "PatientMedicationListing", Namespace = GalraNo.iFX.Contract.Constant.DefaultNamespace + "Mobile.ClinicalChart")]
    public class PatientMedicationListing : IExtensibleDataObject
    {
        /// <summary>
        /// Holds unknown members so they survive a round trip.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// The unique ID for this instance.
        /// </summary>
        [DataMember]
        public Guid UniqueId { get; set; }

        /// <summary>
        /// Name of the medication
        /// </summary>
        [DataMember]
        public string MedicationName { get; set; }

        /// <summary>
        /// GenericName
        /// </summary>
        [DataMember]
        public string GenericName { get; set; }

        /// <summary>
        /// Start date for the medication.
        /// </summary>
        [DataMember]
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Stoped date for the medication.
        /// </summary>
        [DataMember]
        public DateTime StopDate { get; set; }
    }
}

using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using GalraNo.Contract.ClinicalChart;
using GalraNo.Contract.Mobile.MedicationMaster;
using GalraNo.Contract.MedicationMaster;
using GalraNo.Contract.PatientVitalSigns;

namespace GalraNo.Contract.Mobile.ClinicalChart
{
    /// <summary>
    /// Lookup data the mobile medication screen needs in one call, carried alongside the medication
    /// itself.
    /// </summary>
    [DataContract(Name = "MedicationInformation", Namespace = GalraNo.iFX.Contract.Constant.DefaultNamespace + "Mobile.ClinicalChart")]
    public class MedicationInformation : IExtensibleDataObject
    {
        /// <summary>
        /// Extension Data
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// Dosing text shown to the user; it is not parsed here.
        /// </summary>
        [DataMember]
        public string DosingInformation { get; set; }

        /// <summary>
        /// Providers the user may pick from for the medication.
        /// </summary>
        [DataMember]
        public IEnumerable<ProviderInformation> ProviderList { get; set; }

        /// <summary>
        /// Locations the user may pick from for the medication.
        /// </summary>
        [DataMember]
        public IEnumerable<LocationInformation> LocationList { get; set; }

        /// <summary>
        /// Mobile sig entries, which are the mobile form of sig data and not the shared SigUnit
        /// type used below.
        /// </summary>
        [DataMember]
        public IEnumerable<MobileSig> SigList { get; set; }

        /// <summary>
        /// IEnumerable of SIGUnit for the current patient
        /// </summary>
        [DataMember]
        public IEnumerable<SigUnit> SigUnitList { get; set; }

        /// <summary>
        /// IEnumerable of PRN Reason for the current patient
        /// </summary>
        [DataMember]
        public IEnumerable<string> PrnReasonList { get; set; }

        /// <summary>
        /// IEnumerable of PRN diagnosis(problems) for the current patient
        /// </summary>
        [DataMember]
        public IEnumerable<PatientDiagnosis> ProblemList { get; set; }

        /// <summary>
        /// Last Note for the patient
        /// </summary>
        [DataMember]
        public string LastNote { get; set; }

        /// <summary>
        /// Last Note Type for the patient
        /// </summary>
        [DataMember]
        public RxNoteTypeId LastNoteType { get; set; }

        /// <summary>
        /// Pediatric patient indicator
        /// </summary>
        [DataMember]
        public bool IsPediatricPatient { get; set; }

        /// <summary>
        /// Rx Notes Type list
        /// </summary>
        [DataMember]
        public IEnumerable<RxNoteType> RxNoteTypes { get; set; }

        /// <summary>
        /// Patient Weight
        /// </summary>
        [DataMember]
        public double PatientWeight { get; set; }

        /// <summary>
        /// Patient Weight Unit 
        /// </summary>
        [DataMember]
        public WeightUnits PatientWeightUnits { get; set; }

    }
}

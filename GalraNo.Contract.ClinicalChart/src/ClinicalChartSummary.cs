/*
 * Data contract for the lighter chart overview. Instead of the sections themselves, it sends a
 * count for each, the demographics and encounter listings, and flags for what the user may view.
 * Like ClinicalChart, it implements IExtensibleDataObject, so undeclared members survive a round
 * trip.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// The chart overview shown when a patient is opened: demographics, encounters, section counts
    /// and what the user may view.
    /// </summary>
    [DataContract(Name = "ClinicalChartSummary", Namespace = "GalraNo.Contract.ClinicalChart")]
    public class ClinicalChartSummary : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember]
        public Guid PersonId { get; set; }

        [DataMember]
        public bool ReadOnlyMode { get; set; }

        [DataMember]
        public TimeSpan LoadingTime { get; set; }

        [DataMember]
        public PatientDemographics Demographics { get; set; }

        /// <summary>
        /// ActiveEncounters and AllEncounters are separate lists, and nothing here makes one a
        /// subset of the other.
        /// </summary>
        [DataMember]
        public IEnumerable<PatientEncounterListing> ActiveEncounters { get; set; }

        [DataMember]
        public IEnumerable<PatientEncounterListing> AllEncounters { get; set; }

        /// <summary>
        /// The counts are plain ints set by the sender; they are not derived from any collection,
        /// since this class holds none for those sections.
        /// </summary>
        [DataMember]
        public int ActiveMedicationsCount { get; set; }

        [DataMember]
        public int UnresolvedAllergiesCount { get; set; }

        [DataMember]
        public int UnresolvedDiagnosisCount { get; set; }

        [DataMember]
        public int ProblemsCount { get; set; }

        [DataMember]
        public int ProceduresCount { get; set; }

        [DataMember]
        public int OrdersCount { get; set; }

        [DataMember]
        public int PendingRefillsCount { get; set; }

        [DataMember]
        public int AlertsCount { get; set; }

        /// <summary>
        /// HasAcknowledgeAlerts is a flag apart from AlertsCount, and the contract does not tie one
        /// to the other.
        /// </summary>
        [DataMember]
        public bool HasAcknowledgeAlerts { get; set; }

        [DataMember]
        public int EhrDocumentsCount { get; set; }

        [DataMember]
        public int EhrImagesCount { get; set; }

        [DataMember]
        public int IcsDocumentsCount { get; set; }

        /// <summary>
        /// The View...Allowed flags are only carried; enforcing them is up to the code that reads
        /// this summary.
        /// </summary>
        [DataMember]
        public bool ViewAllergiesAllowed { get; set; }

        [DataMember]
        public bool ViewDiagnosisAllowed { get; set; }

        [DataMember]
        public bool ViewImagesAllowed { get; set; }

        [DataMember]
        public bool ViewMedicationsAllowed { get; set; }

        [DataMember]
        public bool ViewOrdersLabsAllowed { get; set; }

        [DataMember]
        public bool ViewProceduresAllowed { get; set; }

        [DataMember]
        public bool ViewTelephoneCallsAllowed { get; set; }
    }
}

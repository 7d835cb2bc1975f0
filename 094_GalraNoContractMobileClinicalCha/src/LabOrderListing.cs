using System;
using System.Runtime.Serialization;
using GalraNo.Contract.ClinicalChart;

namespace GalraNo.Contract.Mobile.ClinicalChart
{
    /// <summary>
    /// This contract uses the ClinicalChart namespace, not Mobile.ClinicalChart, so its wire name
    /// must not be changed to match its neighbours. It has no ExtensionData, so unknown members
    /// sent by a newer peer are dropped on a round trip.
    /// </summary>
    [DataContract(Name = "LabOrderListing", Namespace = GalraNo.iFX.Contract.Constant.DefaultNamespace + "ClinicalChart")]
    public class LabOrderListing
    {
        /// <summary>
        /// Order Number
        /// </summary>
        [DataMember]
        public Guid OrderNumber { get; set; }

        /// <summary>
        /// Test Ordered
        /// </summary>
        [DataMember]
        public string OrderDescription { get; set; }

        /// <summary>
        /// Test Status
        /// <note>
        /// From External System
        /// </note>
        /// </summary>
        [DataMember]
        public string TestStatus { get; set; }

        /// <summary>
        /// GalraNo Status
        /// <note>
        /// From PM
        /// </note>
        /// </summary>
        [DataMember]
        public string GalraNoStatus { get; set; }

        /// <summary>
        /// OrderDate
        /// </summary>
        [DataMember]
        public DateTime CreateTimestamp { get; set; }

        /// <summary>
        /// CreateTimeZoneAbbreviation
        /// </summary>
        [DataMember]
        public string CreateTimeZoneAbbreviation { get; set; }

        /// <summary>
        /// Error or Abnormal flag
        /// </summary>
        [DataMember]
        public string FlagColor { get; set; }

        /// <summary>
        /// FutureIndicator
        /// </summary>
        [DataMember]
        public string FutureIndicator { get; set; }

        /// <summary>
        /// Next Due Date
        /// </summary>
        [DataMember]
        public DateTime NextDueDate { get; set; }

    }
}

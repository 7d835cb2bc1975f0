/*
 * Data contract that groups lab trend results under one ResultName. Each entry in Results is a
 * LabOrderTrendResultListingItem, and unknown members are kept in ExtensionData across
 * round-trips.
 */
using GalraNo.Contract.ClinicalChart;
using System.Collections.Generic;
using System.Runtime.Serialization;
using GalraNo.Contract.OrganizationalUnits;

namespace GalraNo.Contract.Mobile.ClinicalChart
{
    [DataContract(Name = "LabOrderTrendResultListing", Namespace = "GalraNo.Contract.Mobile.ClinicalChart")]
    public class LabOrderTrendResultListing : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// DataContractSerializer does not run this constructor when it reads a payload, so setup
        /// placed here would not reach objects that are received.
        /// </summary>
        public LabOrderTrendResultListing()
        {

        }
        [DataMember]
        public string ResultName { get; set; }
        /// <summary>
        /// If a deferred query is assigned here, it is enumerated only when the object is
        /// serialized.
        /// </summary>
        [DataMember]
        public IEnumerable<LabOrderTrendResultListingItem> Results { get; set; }
    }
}

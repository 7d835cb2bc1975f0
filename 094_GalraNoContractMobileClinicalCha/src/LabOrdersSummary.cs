using System.Collections.Generic;
using System.Runtime.Serialization;
using GalraNo.Contract.ClinicalChart;

namespace GalraNo.Contract.Mobile.ClinicalChart
{

    /// <summary>
    /// Mobile version of the class with timestamp filed name changed
    /// </summary>
    [DataContract(Name = "LabOrdersSummary", Namespace = GalraNo.iFX.Contract.Constant.DefaultNamespace + "Mobile.ClinicalChart")]
    public class LabOrdersSummary : IExtensibleDataObject
    {
        /// <summary>
        /// Extension data
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public LabOrdersSummary()
        {

        }

        /// <summary>
        /// Patient Labs Order Listing
        /// </summary>
        [DataMember]
        public IEnumerable<LabOrderListing> LabOrderListings { get; set; }

        /// <summary>
        /// Settings
        /// </summary>
        [DataMember]
        public PatientOrderSettings Settings { get; set; }

    }
}

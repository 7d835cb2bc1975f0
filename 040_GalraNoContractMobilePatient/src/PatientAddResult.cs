/*
 * A data contract returned by Add that pairs the resulting clinical chart with any duplicate-check
 * results.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using GalraNo.Contract.Mobile.ClinicalChart;
using GalraNo.Contract.Persons;
using GalraNo.Contract.PersonLookup;

namespace GalraNo.Contract.Mobile.Patient
{
    [DataContract(Namespace = "GalraNo.Contract.Mobile.Patient",
                 Name = "PatientAddResult")]
    public class PatientAddResult : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember]
        public ClinicalChartResultMobile AddResult { get; set; }

        /// <summary>
        /// The data contract serializer sends this IEnumerable as a collection, and it stays null
        /// unless set.
        /// </summary>
        [DataMember]
        public IEnumerable<DuplicateCheckResult> DuplicateCheckResults { get; set; }
    }
}

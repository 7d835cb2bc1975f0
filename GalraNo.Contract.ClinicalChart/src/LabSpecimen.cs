/*
 * Carries one lab specimen's source site id and name, rejection reason and condition, all as
 * strings. Any of them is null when the sender leaves it out, and ExtensionData keeps members this
 * class does not declare.
 */
using System.Runtime.Serialization;

namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// A specimen a lab result was obtained from.
    /// </summary>
    [DataContract(Name = "LabSpecimen", Namespace = "GalraNo.Contract.ClinicalChart")]
    public class LabSpecimen : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember]
        public string SourceSiteId { get; set; }

        [DataMember]
        public string SourceSiteName { get; set; }

        [DataMember]
        public string RejectReason { get; set; }

        [DataMember]
        public string Condition { get; set; }
    }
}

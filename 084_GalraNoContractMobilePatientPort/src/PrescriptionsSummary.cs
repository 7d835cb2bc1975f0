/*
 * Wrapper returned by the three prescription folder operations. Prescriptions is enumerated when
 * the response is serialized, so a deferred query runs at that point.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.PatientPortal
{
    [DataContract(Name="PrescriptionsSummary", Namespace="GalraNo.Contract.Mobile.PatientPortal")]
    public class PrescriptionsSummary: IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }
        [DataMember]
        public IEnumerable<PrescriptionListing> Prescriptions { get; set; }
    }
}

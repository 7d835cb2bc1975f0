/*
 * Wraps a list of procedure rows and any confirmation messages for one response. Unlike most
 * sibling contracts it declares the mobile contract namespace, so its serialized name differs from
 * theirs.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.ClinicalChart
{
    [DataContract(Name = "PatientProcedureSummary", Namespace = "GalraNo.Contract.Mobile.ClinicalChart")]
    public class PatientProcedureSummary : IExtensibleDataObject
    {
        #region IExtensibleDataObject Members
        public ExtensionDataObject ExtensionData { get; set; }
        #endregion

        [DataMember]
        public IEnumerable<PatientProcedureListing> PatientProcedureListings { get; set; }

        [DataMember]
        public IEnumerable<ConfirmationMessage> ConfirmationMessages { get; set; }
    }
}

/*
 * Carries an allergy severity code and its description for the mobile clinical chart, serialized
 * under the mobile clinical chart contract namespace.
 */
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.ClinicalChart
{
    [DataContract(Name = "AllergySeverity", Namespace = GalraNo.iFX.Contract.Constant.DefaultNamespace + "Mobile.ClinicalChart")]
    public class AllergySeverity : IExtensibleDataObject
    {
        public AllergySeverity()
        { }

        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember]
        public string Code { get; set; }

        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// Serialized as a plain flag; nothing in this type filters entries by it.
        /// </summary>
        [DataMember]
        public bool DeleteIndicator { get; set; }
    }
}

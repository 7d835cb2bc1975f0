/*
 * Carries one allergy reaction entry for the mobile clinical chart as a data contract; only the
 * members marked DataMember are serialized.
 */
using System;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.ClinicalChart
{
    [DataContract(Name = "AllergyReaction", Namespace = GalraNo.iFX.Contract.Constant.DefaultNamespace + "Mobile.ClinicalChart")]
    public class AllergyReaction : IExtensibleDataObject
    {
        public AllergyReaction()
        { }

        /// <summary>
        /// Holds members received during deserialization that this type does not declare, so they
        /// survive a round trip.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public bool DeleteIndicator { get; set; }

        [DataMember]
        public char CommonFlag { get; set; }

        [DataMember]
        public string SnomedCode { get; set; }
    }
}

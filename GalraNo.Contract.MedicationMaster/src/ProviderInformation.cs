using System;
using System.Runtime.Serialization;

namespace GalraNo.Contract.MedicationMaster
{
    /// <summary>
    /// A provider the user may pick for a medication, by display name.
    /// </summary>
    [DataContract(Name = "ProviderInformation", Namespace = "GalraNo.Contract.MedicationMaster")]
    public class ProviderInformation
    {
        [DataMember]
        public Guid ProviderId { get; set; }

        /// <summary>"Last, First Middle Degree".</summary>
        [DataMember]
        public string ProviderName { get; set; }
    }
}

using System;
using System.Runtime.Serialization;

namespace GalraNo.Contract.MedicationMaster
{
    /// <summary>
    /// A location the user may pick for a medication.
    /// </summary>
    [DataContract(Name = "LocationInformation", Namespace = "GalraNo.Contract.MedicationMaster")]
    public class LocationInformation
    {
        [DataMember]
        public Guid LocationId { get; set; }

        [DataMember]
        public string LocationName { get; set; }
    }
}

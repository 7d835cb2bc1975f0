/*
 * Carries five string lists of choices for medication management, serialized under the same
 * contract namespace as the other clinical chart settings types. A list that is never set goes out
 * as null rather than empty.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.ClinicalChart
{
    [DataContract(Name = "MedicationManagementSettings", Namespace = "GalraNo.Contract.ClinicalChart")]
    public class MedicationManagementSettings
    {
        [DataMember]
        public IEnumerable<string> ContactTypes { get; set; }

        [DataMember]
        public IEnumerable<string> Relationships { get; set; }

        [DataMember]
        public IEnumerable<string> UrgencyList { get; set; }

        [DataMember]
        public IEnumerable<string> NotificationList { get; set; }

        [DataMember]
        public IEnumerable<string> Priorities { get; set; }
    }
}

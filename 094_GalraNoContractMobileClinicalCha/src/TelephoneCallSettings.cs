/*
 * Supplies seven string lists of choices for telephone calls, including call reasons.
 * ContactTypes, Relationships, UrgencyList and Priorities also appear in the medication management
 * settings, but the two types share no base type.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.ClinicalChart
{
    [DataContract(Name = "TelephoneCallSettings", Namespace = "GalraNo.Contract.ClinicalChart")]
    public class TelephoneCallSettings
    {
        [DataMember]
        public IEnumerable<string> ContactTypes { get; set; }

        [DataMember]
        public IEnumerable<string> Relationships { get; set; }

        [DataMember]
        public IEnumerable<string> UrgencyList { get; set; }

        [DataMember]
        public IEnumerable<string> AppointmentScheduleList { get; set; }

        [DataMember]
        public IEnumerable<string> ReferralList { get; set; }

        [DataMember]
        public IEnumerable<string> Priorities { get; set; }

        [DataMember]
        public IEnumerable<string> CallReason { get; set; }
    }
}

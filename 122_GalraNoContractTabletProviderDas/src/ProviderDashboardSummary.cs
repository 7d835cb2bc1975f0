/*
 * Data contract returned by GetSummary, carrying the appointment and action-item sequences
 * serialized together as one dashboard response.
 */
using GalraNo.Contract.Appointments;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Tablet.ProviderDashboard
{
    [DataContract]
    public class ProviderDashboardSummary
    {
        [DataMember]
        public IEnumerable<Appointment> Appointments { get; set; }

        [DataMember]
        public IEnumerable<ActionItem> ActionItems { get; set; }
    }
}

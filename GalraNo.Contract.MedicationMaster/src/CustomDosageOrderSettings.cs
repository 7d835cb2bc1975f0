/*
 * Lists the values a custom dosage order form can offer: admin verbs and routes as text, and
 * quantity units as SigUnit items. No constructor sets these lists, so each stays null until
 * assigned.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GalraNo.Contract.MedicationMaster
{
    /// <summary>
    /// The choices offered when writing a custom dosage order.
    /// </summary>
    [DataContract(Name = "CustomDosageOrderSettings", Namespace = "GalraNo.Contract.MedicationMaster")]
    public class CustomDosageOrderSettings
    {
        [DataMember]
        public IEnumerable<string> AdminOptions { get; set; }

        [DataMember]
        public IEnumerable<string> RouteOptions { get; set; }

        [DataMember]
        public IEnumerable<SigUnit> QuantityOptions { get; set; }

        [DataMember]
        public IEnumerable<SigUnit> SigQuantityOptions { get; set; }
    }
}

/*
 * Pairs an encounter id with its contact details. A missing id arrives as Guid.Empty, while an
 * absent list stays null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.ClinicalChart
{
    [DataContract(Name = "TelephoneCallDetail", Namespace = "GalraNo.Contract.ClinicalChart")]
    public class TelephoneCallDetail
    {
        [DataMember]
        public Guid EncounterId { get; set; }

        [DataMember]
        public IEnumerable<ContactDetail> ContactDetails { get; set; }
    }
}

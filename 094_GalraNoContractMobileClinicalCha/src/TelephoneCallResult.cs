/*
 * Reports the outcome of a telephone call operation as a success flag, a template id and an
 * encounter id. SuccessFlag defaults to false when unset.
 */
using System;
using System.Runtime.Serialization;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.Contract.Mobile.ClinicalChart
{
    [DataContract(Name = "TelephoneCallResult", Namespace = "GalraNo.Contract.ClinicalChart")]
    public class TelephoneCallResult
    {
        [DataMember]
        public Boolean SuccessFlag { get; set; }

        [DataMember]
        [Column("template_id")]
        public string TemplateId { get; set; }

        [DataMember]
        public Guid EncounterId { get; set; }
    }
}

using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.ClinicalChart
{
    /// <summary>
    /// Patient Allergy Summary (Mobile)
    /// </summary>
    [DataContract(Name = "PatientAllergySummaryMobile", Namespace = GalraNo.iFX.Contract.Constant.DefaultNamespace + "Mobile.ClinicalChart")]
    public class PatientAllergySummaryMobile
    {
        /// <summary>
        /// Confirmation Messages
        /// </summary>
        [DataMember]
        public IEnumerable<ConfirmationMessage> ConfirmationMessages { get; set; }

        /// <summary>
        /// Patient Allergy Listing
        /// </summary>
        [DataMember]
        public IEnumerable<PatientAllergyListiixlaTra> Allergies { get; set; }
    }
}

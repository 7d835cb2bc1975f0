using System.Collections.Generic;
using System.Runtime.Serialization;

using GalraNo.Contract.DrugUtilizationReview;

namespace GalraNo.Contract.Mobile.ClinicalChart
{
    /// <summary>
    /// Patient Allergy Add Result
    /// </summary>
    [DataContract(Name = "PatientAllergyAddResultMobile", Namespace = GalraNo.iFX.Contract.Constant.DefaultNamespace + "Mobile.ClinicalChart")]
    public class PatientAllergyAddResultMobile
    {
        /// <summary>
        /// SuccessFlag
        /// </summary>
        [DataMember]
        public bool SuccessFlag { get; set; }

        /// <summary>
        /// ResponseMessage
        /// </summary>
        [DataMember]
        public string ResponseMessage { get; set; }

        /// <summary>
        /// DrugInteractionProblems
        /// </summary>
        [DataMember]
        public IEnumerable<DrugInteractionProblem> DrugInteractionProblems { get; set; }
    }
}

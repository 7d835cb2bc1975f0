using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.ClinicalChart
{
    /// <summary>
    /// PatientAllergyDeleteReasonResult
    /// </summary>
    [DataContract(Name = "PatientAllergyDeleteReasonResultMobile", Namespace = GalraNo.iFX.Contract.Constant.DefaultNamespace + "Mobile.ClinicalChart")]
    public class PatientAllergyDeleteReasonResultMobile
    {
        /// <summary>
        /// SuccessFlag
        /// </summary>
        [DataMember]
        public bool SuccessFlag { get; set; }

        /// <summary>
        /// ConfirmationMessages
        /// </summary>
        [DataMember]
        public IEnumerable<ConfirmationMessage> ConfirmationMessages { get; set; }

        /// <summary>
        /// Comments
        /// </summary>
        [DataMember]
        public IEnumerable<string> Comments { get; set; }
    }
}

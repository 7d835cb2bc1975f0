using GalraNo.Contract.PatientProblems;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.PatientProblems
{
    /// <summary>
    /// Mobile Version of PatientProblemSummary, adding returning Confirmation messages
    /// </summary>
    public class PatientProblemSummaryMobile : PatientProblemSummary
    {
        /// <summary>
        /// Gets or Sets the Confirmation Messages
        /// </summary>
        [DataMember]
        public IEnumerable<ConfirmationMessage> ConfirmationMessages { get; set; }
    }
}

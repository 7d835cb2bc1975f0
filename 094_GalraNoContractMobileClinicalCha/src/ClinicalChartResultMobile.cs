/*
 * Mobile form of the clinical chart result, which adds a list of confirmation messages to the
 * members inherited from ClinicalChartResult.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.ClinicalChart
{

    [DataContract(Name = "ClinicalChartResultMobile", Namespace = "GalraNo.Contract.Mobile.ClinicalChart")]
    public class ClinicalChartResultMobile : GalraNo.Contract.ClinicalChart.ClinicalChartResult
    {
        [DataMember]
        public IEnumerable<ConfirmationMessage> ConfirmationMessages { get; set; }
    }
}

using System.Runtime.Serialization;

namespace GalraNo.Contract.Mobile.ClinicalChart
{
    /// <summary>
    /// Mobile object to indicate IsReadOnly
    /// </summary>
    [DataContract(Name = "PatientProcedure", Namespace = GalraNo.iFX.Contract.Constant.DefaultNamespace + "ClinicalChart")]
    public class PatientProcedure : GalraNo.Contract.ClinicalChart.PatientProcedure
    {
        /// <summary>
        /// This contains IsReadOnly info.
        /// </summary>
        [DataMember]
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// This contains the unit fee.
        /// </summary>
        [DataMember]
        public decimal UnitFee { get; set; }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public PatientProcedure()
        {
        }
    }
}

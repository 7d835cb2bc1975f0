using System.Runtime.Serialization;

namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// How the result names of a <see cref="ResultsFilter"/> are matched (always ignoring case).
    /// </summary>
    [DataContract(Name = "ResultsMatchingMode", Namespace = "GalraNo.Contract.ClinicalChart")]
    public enum ResultsMatchingMode
    {
        /// <summary>
        /// The result name equals the filter name.
        /// </summary>
        [EnumMember]
        Exact = 0,
        /// <summary>
        /// The result name contains the filter name.
        /// </summary>
        [EnumMember]
        Contains = 1
    }
}

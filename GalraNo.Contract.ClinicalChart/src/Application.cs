using System.Runtime.Serialization;

namespace GalraNo.Contract.ClinicalChart
{
    /// <summary>
    /// The application that generated a patient order; Orders.Convert maps it to and from the
    /// stored application name.
    /// </summary>
    [DataContract(Name = "Application", Namespace = "GalraNo.Contract.ClinicalChart")]
    public enum Application
    {
        /// <summary>
        /// No application recorded.
        /// </summary>
        [EnumMember]
        NotApplicable = 0,
        [EnumMember]
        OrderModule,
        [EnumMember]
        LabAssign,
        [EnumMember]
        HoldingTank,
        [EnumMember]
        Interface,
        [EnumMember]
        CHS,
        [EnumMember]
        Template,
        [EnumMember]
        Other,
        /// <summary>
        /// Same value as OrderModule (the lab module): the default of an order with no generating
        /// application stored.
        /// </summary>
        Lab = OrderModule
    }
}

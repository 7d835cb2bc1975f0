/*
 * Carries an audit Guid and an integer audit mask as a two-member WCF data contract. Both members
 * are optional, so an absent one arrives as Guid.Empty or 0; unknown members are kept in
 * ExtensionData.
 */
using System;
using System.Runtime.Serialization;

namespace GalraNo.Contract.DrugUtilizationReview
{
    #region DURAuditInformation
    [DataContract(Name = "DURAuditInformation", Namespace = "GalraNo.Contract.DrugUtilizationReview")]
    public class DURAuditInformation :  IExtensibleDataObject
    {

        #region IExtensibleDataObject Members

        public ExtensionDataObject ExtensionData { get; set; }

        #endregion

        [DataMember()]
        public Guid AuditId { get; set; }

        [DataMember()]
        public int AuditMask { get; set; }

    }
    #endregion

}

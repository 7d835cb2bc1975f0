/*
 * Carries one pediatric precaution for a drug sequence number as a WCF data contract with Column
 * names on every property. It holds a code, description, severity level, age bounds and precaution
 * text, and has no constructor or logic.
 */
using System;
using System.Runtime.Serialization;
using GalraNo.iFX.Data.Entity;


namespace GalraNo.Contract.DrugUtilizationReview
{
    #region PediatricPrecaution

    [DataContract(Name = "PediatricPrecaution", Namespace = "GalraNo.Contract.DrugUtilizationReview")]
    public class PediatricPrecaution : IExtensibleDataObject
    {
        #region IExtensibleDataObject Members

        public ExtensionDataObject ExtensionData { get; set; }

        #endregion

        [Column("pedi_code")]
        [DataMember()]
        public int Code { get; set; }

        [Column("gcn_seqno")]
        [DataMember()]
        public int GcnSeqNo { get; set; }

        [Column("pedi_desc")]
        [DataMember()]
        public String Description { get; set; }

        [Column("pedi_sl")]
        [DataMember()]
        public int SeverityLevel { get; set; }

        /// <summary>
        /// MinAge and MaxAge are stored as given, and both are 0 when unset. Nothing here checks
        /// that MinAge does not exceed MaxAge.
        /// </summary>
        [Column("pedi_minag")]
        [DataMember()]
        public int MinAge { get; set; }

        [Column("pedi_maxag")]
        [DataMember()]
        public int MaxAge { get; set; }

        [Column("pedi_prctn")]
        [DataMember()]
        public String Precaution { get; set; }

    }
    #endregion

}

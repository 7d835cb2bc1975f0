/*
 * Carries one geriatric precaution for a drug sequence number as a WCF data contract, with a
 * Column name on each property. It holds a code, description, severity level, six organ-system
 * Boolean indicators and a comment. There are no constructors, so indicators default to false and
 * strings to null until set.
 */
using System;
using System.Runtime.Serialization;
using GalraNo.iFX.Data.Entity;


namespace GalraNo.Contract.DrugUtilizationReview
{
    #region GeriatricPrecaution
    [DataContract(Name = "GeriatricPrecaution", Namespace = "GalraNo.Contract.DrugUtilizationReview")]
    public class GeriatricPrecaution : IExtensibleDataObject
    {
        #region IExtensibleDataObject Members

        public ExtensionDataObject ExtensionData { get; set; }

        #endregion

        [Column("geri_code")]
        [DataMember()]
        public int Code { get; set; }

        [Column("gcn_seqno")]
        [DataMember()]
        public int GcnSeqNo { get; set; }

        [Column("geri_desc")]
        [DataMember()]
        public String Description { get; set; }

        [Column("geri_sl")]
        [DataMember()]
        public int SeverityLevel { get; set; }

        /// <summary>
        /// Each indicator is a separate Boolean, and any number of them can be true at once. No
        /// combined value is derived from them here.
        /// </summary>
        [Column("geri_rnl")]
        [DataMember()]
        public Boolean RenalIndicator { get; set; }

        [Column("geri_hep")]
        [DataMember()]
        public Boolean HepaticIndicator { get; set; }

        [Column("geri_card")]
        [DataMember()]
        public Boolean CardiovascularIndicator { get; set; }

        [Column("geri_pulm")]
        [DataMember()]
        public Boolean PulmonaryIndicator { get; set; }

        [Column("geri_neur")]
        [DataMember()]
        public Boolean NeurologicIndicator { get; set; }

        [Column("geri_end")]
        [DataMember()]
        public Boolean EndocrineIndicator { get; set; }

        [Column("geri_cmnt")]
        [DataMember()]
        public String Comment { get; set; }

    }
    #endregion
}

using System.Runtime.Serialization;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.Contract.MedicationMaster
{
    /// <summary>
    /// Adult dose range of a drug (by gcn_seqno); 999999.999999 in both bounds means no data.
    /// </summary>
    [DataContract(Name = "DosingInformation", Namespace = "GalraNo.Contract.MedicationMaster")]
    public class DosingInformation
    {
        [DataMember, Column("mma_mnd")]
        public double MinQuantity { get; set; }

        [DataMember, Column("mma_mxd")]
        public double MaxQuantity { get; set; }

        [DataMember, Column("mma_mndu")]
        public string DoseUnits { get; set; }
    }
}

using System.Runtime.Serialization;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.Contract.MedicationMaster
{
    /// <summary>
    /// Geriatric dose range of a drug (by gcn_seqno); 999999.999999 in both bounds means no data.
    /// </summary>
    [DataContract(Name = "GeriatricDosingInformation", Namespace = "GalraNo.Contract.MedicationMaster")]
    public class GeriatricDosingInformation
    {
        [DataMember, Column("mmg_mnd")]
        public double MinQuantity { get; set; }

        [DataMember, Column("mmg_mxd")]
        public double MaxQuantity { get; set; }

        [DataMember, Column("mmg_mndu")]
        public string DoseUnits { get; set; }
    }
}

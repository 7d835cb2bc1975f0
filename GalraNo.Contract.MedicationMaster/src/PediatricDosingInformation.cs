using System.Runtime.Serialization;
using GalraNo.iFX.Data.Entity;

namespace GalraNo.Contract.MedicationMaster
{
    /// <summary>
    /// Pediatric dose range of a drug for an age band in days, per kilogram (Min/MaxUnits in DrugForm)
    /// and as a dose, with the not-to-exceed limits.
    /// </summary>
    [DataContract(Name = "PediatricDosingInformation", Namespace = "GalraNo.Contract.MedicationMaster")]
    public class PediatricDosingInformation
    {
        /// <summary>Lower age bound in days (exclusive).</summary>
        [DataMember, Column("pdm_mnage")]
        public int MinAge { get; set; }

        /// <summary>Upper age bound in days (inclusive); both zero means every age.</summary>
        [DataMember, Column("pdm_mxage")]
        public int MaxAge { get; set; }

        [DataMember, Column("pdm_mnd")]
        public double MinQuantity { get; set; }

        [DataMember, Column("pdm_mxd")]
        public double MaxQuantity { get; set; }

        [DataMember, Column("doseu_desc")]
        public string DoseUnits { get; set; }

        [DataMember, Column("pdm_mnu")]
        public double MinUnits { get; set; }

        [DataMember, Column("pdm_mxu")]
        public double MaxUnits { get; set; }

        [DataMember, Column("unitf_desc")]
        public string DrugForm { get; set; }

        /// <summary>Not-to-exceed dose.</summary>
        [DataMember, Column("pdm_nted")]
        public double NteQuantity { get; set; }

        [DataMember, Column("ntedu_desc")]
        public string NteDoseUnits { get; set; }

        [DataMember, Column("pdm_nteu")]
        public double NteUnits { get; set; }

        [DataMember, Column("nteuf_desc")]
        public string NteUnitsForm { get; set; }
    }
}

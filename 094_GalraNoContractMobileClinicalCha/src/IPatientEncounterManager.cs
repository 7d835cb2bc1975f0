using GalraNo.iFX.Contract;
using GalraNo.Contract.ClinicalChart;
using System.ServiceModel;

namespace GalraNo.Contract.Mobile.ClinicalChart
{
    /// <summary>
    /// The PatientEncounter Manager exposes operations that deal with a Patient's Encounters.
    /// </summary>
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface IPatientEncounterManager : IService
    {
        #region Patient Encounter Tab

        /// <summary>
        /// Settings for the encounter tab; takes no arguments, so it depends on session state from
        /// the chart load.
        /// </summary>
        [OperationContract]
        PatientEncounterSettings GetSettings();
        #endregion
    }
}

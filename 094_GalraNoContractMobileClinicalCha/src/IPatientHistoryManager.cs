using GalraNo.iFX.Contract;
using GalraNo.Contract.ClinicalChart;
using System.ServiceModel;

namespace GalraNo.Contract.Mobile.ClinicalChart
{
    /// <summary>
    /// The PatientHistory Manager exposes operations that deal with a Patient's History.
    /// </summary>
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface IPatientHistoryManager : IService
    {
        #region Patient History
        ///<summary>
        ///Retrieves patients History info
        ///</summary>
        [OperationContract]
        PatientHistory GetHistory();
        #endregion
    }
}

/*
 * Declares a WCF service contract with one operation that looks up Sim records for a patient
 * procedure and encounter.
 */
using System.Collections.Generic;
using System.ServiceModel;
using GalraNo.iFX.Contract;
using GalraNo.Contract.ClinicalChart;


namespace GalraNo.Contract.ServiceItem
{
  /// <summary>
  /// Clients must use this same namespace for their SOAP messages to match this contract.
  /// </summary>
  [ServiceContract(Namespace = "http://www.galrano.com")]
  public interface IServiceItemManager : IService
  {
		#region Miscellaneous

    /// <summary>
    /// Both arguments are serialized into the request, so their types must be serializable by WCF.
    /// </summary>
    [OperationContract]
    IEnumerable<Sim> GetSimInfo(PatientProcedure procedure, PatientEncounter encounter);
		#endregion
  }
}

/*
 * Declares the WCF service contract for license lookups: license keys, active users, workstation
 * counts, per-limit counts and details, the limited-user licensing flag, and a single-value query.
 */
using System.Collections.Generic;
using System.ServiceModel;
using GalraNo.Contract.License;
using GalraNo.iFX.Contract;

namespace GalraNo.DataAccess.License
{
  [ServiceContract(Namespace = "http://www.galrano.com")]
  public interface ILicenseDataAccess : IService
  {
    [OperationContract]
    List<string> Key(string productID);

    [OperationContract]
    List<Limit> GetActiveWorkstations(string productID);

    /// <summary>
    /// Takes a product enum, unlike the string product IDs the other lookups take.
    /// </summary>
    [OperationContract]
    int GetWorkstations(eProduct eProdID);

    [OperationContract]
    List<Limit> GetLimits(string productID);

    [OperationContract]
    int GetLicenseDetail(string sProdName, string eLimitName, string sID);

    [OperationContract]
    bool UseLimitedUserLicensing();

    [OperationContract]
    string GetName(string sSQL);
  }
}

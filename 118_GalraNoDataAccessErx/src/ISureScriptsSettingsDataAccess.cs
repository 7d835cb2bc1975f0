/*
 * Exposes settings retrieval as a WCF service contract, so callers fetch the settings through it.
 */
using System.ServiceModel;

namespace GalraNo.DataAccess.Erx
{
    [ServiceContract(Namespace = "http://www.vendor.example")]
    public interface ISureScriptsSettingsDataAccess : GalraNo.iFX.Contract.IService
    {            
        [OperationContract]
        SureScriptsSettings GetSettings();            
    }
}

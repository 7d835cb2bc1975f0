/*
 * Declares a WCF service contract with a single operation that returns modifier master records;
 * implementers must also satisfy IService.
 */
using System.Collections.Generic;
using System.ServiceModel;
using GalraNo.iFX.Contract;

namespace GalraNo.DataAccess.ModifierMaster
{
    [ServiceContract(Namespace = "http://www.galrano.example")]
    public interface IModifierMasterDataAccess : IService
    {
        [OperationContract]
        IEnumerable<Contract.ModifierMaster.ModifierMaster> GetModifiers();
    }
}

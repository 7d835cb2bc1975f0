using System.Collections.Generic;
using System.ServiceModel;

namespace GalraNo.DataAccess.ModifierMaster
{
    /// <summary>
    /// The namespace is part of the wire contract, so changing it breaks existing clients.
    /// </summary>
    [ServiceContract(Namespace = "http://www.galrano.example")]
    public interface IModifierMasterDataAccess
    {
        [OperationContract]
        IEnumerable<Contract.ModifierMaster.ModifierMaster> GetModifiers();
    }
}

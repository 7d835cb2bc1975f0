using GalraNo.Contract.ModifierMaster;
using GalraNo.iFX.Contract;
using System.Collections.Generic;
using System.ServiceModel;

namespace GalraNo.Engine.Modifiers
{
    /// <summary>
    /// The modifiers a charge line may carry (ModifierMasterEngine).
    /// </summary>
    [ServiceContract(Namespace = "http://www.galrano.example")]
    public interface IModifierMasterEngine : IService
    {
        /// <summary>
        /// The modifiers not marked deleted, ordered by id.
        /// </summary>
        [OperationContract]
        IEnumerable<ModifierMaster> GetModifiers();
    }
}

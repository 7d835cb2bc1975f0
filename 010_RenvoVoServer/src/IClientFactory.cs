using GalraNo.iFX.Contract;

namespace RenvoVo.Server
{
    /// <summary>
    /// An abstraction on hosting iFX.
    /// </summary>
    public interface IClientFactory
    {
        /// <summary>
        /// Adds the service description to the client factory.
        /// </summary>
        /// <param name="description">The description.</param>
        void AddServiceDescription(InProcessServiceDescription description);

        /// <summary>
        /// Creates a dynamic client proxy for the specified contract.
        /// </summary>
        /// <param name="contractType">Type of the contract.</param>
        /// <returns>An object that implements the contract via a proxy.</returns>
        object Create(System.Type contractType);

        /// <summary>
        /// Creates a dynamic client proxy for the specified async contract.
        /// </summary>
        object CreateAsync(System.Type asyncContractType);

        /// <summary>
        /// Creates the in process service description.
        /// </summary>
        /// <param name="contractType">Type of the contract.</param>
        /// <param name="implementingType">Type of the implementing.</param>
        /// <param name="inProcBehavior">The in proc behavior.</param>
        InProcessServiceDescription CreateServiceDescription(System.Type contractType,
                                                             System.Type implementingType,
                                                             InProcServiceBehaviorAttribute inProcBehavior);
    }
}

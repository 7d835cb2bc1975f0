using System.ServiceModel;

using GalraNo.Contract.Vault;
using GalraNo.iFX.Contract;

namespace GalraNo.Engine.ElectronicContentLib
{
    /// <summary>
    /// Service contract for retrieving stored document files.
    /// </summary>
    [ServiceContract(Namespace = "GalraNo.Engine.ElectronicContentLib", Name = "FileMover")]
    public interface IFileMover : IService
    {
        /// <summary>
        /// Returns null when no file record exists for the request.
        /// </summary>
        [OperationContract]
        NGFileInfo Retrieve(FetchRequest request);
    }
}

using System.ServiceModel;

using GalraNo.Contract.Vault;

namespace GalraNo.Engine.ElectronicContentLib
{
    /// <summary>
    /// Service contract for retrieving stored document files.
    /// </summary>
    [ServiceContract(Namespace = "GalraNo.Engine.ElectronicContentLib", Name = "FileMover")]
    public interface IFileMover
    {
        [OperationContract]
        NGFileInfo Retrieve(FetchRequest request);
    }
}

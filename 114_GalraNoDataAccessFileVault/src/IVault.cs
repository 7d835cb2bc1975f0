/*
 * Defines the WCF service contract, named Vault, that DBVault and FileVault both implement: store
 * a file and retrieve one.
 */
using GalraNo.Contract.Vault;
using System.ServiceModel;

namespace GalraNo.DataAccess.FileVault
{
    [ServiceContract(Namespace = "GalraNo.DataAccess.FileVault", Name = "Vault")]
    public interface IVault
    {
        [OperationContract]
        void Store(NGFileInfo request);

        [OperationContract]
        NGFileInfo Retrieve(FileRequest request);
    }
}

/*
 * Exposes file storage as a WCF service: Store takes an NGFileInfo message, and Retrieve answers a
 * FetchRequest with one.
 */
namespace GalraNo.Contract.Vault
{
	using System.ServiceModel;
	using GalraNo.Contract.ImageProcessor;

	[ServiceContract(Namespace="GalraNo.Contract.Vault", Name="FileStorageService")]
	public interface IFileStorageService
	{
		[OperationContract]
		void Store(NGFileInfo request);

		[OperationContract]
		NGFileInfo Retrieve(FetchRequest request);
	}
}

/*
 * WCF contract for image lookup, storage and target location, implemented by EHRImageDataAccess.
 * Its contract name and the wire names of its first two operations are EHRDocument, GetEHRDocument
 * and SetEHRDocument.
 */
namespace GalraNo.DataAccess.ECLPatient
{
    using System.ServiceModel;
    using GalraNo.Contract.ECL;
    using GalraNo.Contract.ElectronicContentLib;
    using System;

    [ServiceContract(Namespace = "GalraNo.DataAccess.ECLPatient", Name = "EHRDocument")]
    public interface IEHRImageDataAccess
    {
        [OperationContract(Name = "GetEHRDocument")]
        FileProperty GetEHRImage(Guid documentId);

        [OperationContract(Name = "SetEHRDocument")]
        bool SetEHRImage(StoreImageRequest storeImageRequest);

        [OperationContract(Name ="GetStorageLocation")]
        FileProperty GetStorageLocation();
    }
}

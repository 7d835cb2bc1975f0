/*
 * WCF contract for fetching a patient document's file details by id and for saving a document
 * supplied as an in-memory stream, returning a FileProperty.
 */
namespace GalraNo.DataAccess.ECLPatient
{
    using System;
    using System.ServiceModel;
    using System.IO;
    using GalraNo.Contract.ElectronicContentLib;
    using GalraNo.Contract.ECL;

    [ServiceContract(Namespace = "GalraNo.DataAccess.ECLPatient", Name = "EHRDocument")]
    public interface IEHRDocumentDataAccess
    {
        [OperationContract(Name = "GetEHRDocument")]
        FileProperty GetEHRDocument(Guid documentId);

        [OperationContract(Name = "SaveEHRDocument")]
        FileProperty SaveEHRDocument(PatientDocument patientDocument, MemoryStream ehrDocument);
    }    
}

/*
 * Service contract that reads IndexValue definitions by field ID or description and saves a value
 * against a document and a person. It also resolves a person Guid from three kinds of identifying
 * string.
 */
namespace GalraNo.Contract.ICS
{
    using System;
    using System.ServiceModel;

    [ServiceContract(Namespace = "GalraNo.Contract.ICS", Name = "IndexValueEngine")]
    public interface IIndexValueEngine
    {
        [OperationContract]
        IndexValue GetByFieldID(Guid fieldID);

        [OperationContract]
        IndexValue GetByFieldDescription(string fieldDescription);

        /// <summary>
        /// encId is a nullable Guid, so a caller can save a value without passing one.
        /// </summary>
        [OperationContract]
        void Save(IndexValue iVal, Guid document_id, Guid person_id, Guid? encId);

        [OperationContract]
        Guid GetPersonIDByPersonNum(string personNum);

        [OperationContract]
        Guid GetPersonIDByMRN(string mrn);

        [OperationContract]
        Guid GetPersonIDByEncNum(string encNum);
    }
}

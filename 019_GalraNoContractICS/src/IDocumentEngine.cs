/*
 * Service contract for creating, looking up, saving and deleting Document objects, plus listing
 * pages and searching by person. GetDocumentByPersonID_DocTypeID puts its second key in the method
 * name because WCF operation names must be unique within a contract.
 */
namespace GalraNo.Contract.ICS
{
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;

    [ServiceContract(Namespace = "GalraNo.Contract.ICS", Name = "DocumentEngine")]
    public interface IDocumentEngine
    {
        [OperationContract]
        Document Create(string description, string enterpriseID, string practiceID, int userID, Guid batchID);

        [OperationContract]
        Document GetByID(Guid docID);

        [OperationContract]
        Document GetByNbr(int docNum);

        [OperationContract]
        void Save(Document doc);

        [OperationContract]
        IEnumerable<Page> GetPages(Guid docID);

        [OperationContract]
        IEnumerable<Document> GetDocumentByPersonID(Guid personID);

        [OperationContract]
        IEnumerable<Document> GetDocumentByPersonID_DocTypeID(Guid personID, Guid docTypeID);

        /// <summary>
        /// The result is a bool. The contract does not define what false means.
        /// </summary>
        [OperationContract]
        bool DeleteByID(Guid documentID);
    }
}

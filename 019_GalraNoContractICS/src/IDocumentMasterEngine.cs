/*
 * Lookups for DocumentMaster records by enterprise and practice, by Guid, by description or by
 * number, and for their IndexValue definitions. WCF passes data contracts by value. So after
 * LinkDocToDocMaster, callers must use the returned Document, because service-side changes to the
 * argument do not flow back.
 */
namespace GalraNo.Contract.ICS
{
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;

    [ServiceContract(Namespace = "GalraNo.Contract.ICS", Name = "DocumentMasterEngine")]
    public interface IDocumentMasterEngine
    {
        [OperationContract]
        IEnumerable<DocumentMaster> GetDocMaster(string entID, string pracID);

        [OperationContract]
        DocumentMaster GetByID(Guid docMstrID);

        [OperationContract]
        DocumentMaster GetByDescription(string docMstrDescription);

        [OperationContract]
        DocumentMaster GetByNbr(int docMstrNbr);

        [OperationContract]
        IndexValue GetDocIndex(Guid docMstrID, Guid indexValudID);

        [OperationContract]
        IEnumerable<IndexValue> GetDocIndexes(Guid docMstrID);

        [OperationContract]
        Document LinkDocToDocMaster(Document doc, DocumentMaster docMstr);
    }
}

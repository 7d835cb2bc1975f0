/*
 * WCF service contract named BatchEngine. It creates Batch objects, fetches them by Guid or by
 * number, saves and posts them, and lists a batch's documents. WCF forbids two operations with the
 * same name in one contract, so any new lookup needs a distinct method name or a Name on
 * OperationContract.
 */
namespace GalraNo.Contract.ICS
{
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;

    [ServiceContract(Namespace = "GalraNo.Contract.ICS", Name = "BatchEngine")]
    public interface IBatchEngine
    {
        [OperationContract]
        Batch Create(string description, string stationID, string enterpriseID, string practiceID, int userID);

        [OperationContract]
        Batch GetByID(Guid batchID);

        [OperationContract]
        Batch GetByNbr(int batchNum);

        [OperationContract]
        void Save(Batch batch);

        [OperationContract]
        IEnumerable<Document> GetDocuments(Guid batchID);

        [OperationContract]
        void Post(Batch batch);
    }
}

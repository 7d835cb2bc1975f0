/*
 * Create, read, save and delete operations for single Page objects; Create takes the user ID and
 * the owning document's ID.
 */
namespace GalraNo.Contract.ICS
{
    using System;
    using System.ServiceModel;

    [ServiceContract(Namespace = "GalraNo.Contract.ICS", Name = "PageEngine")]
    public interface IPageEngine
    {
        [OperationContract]
        Page Create(int userID, Guid docID);

        [OperationContract]
        Page GetByID(Guid pageID);

        [OperationContract]
        void Save(Page page);

        [OperationContract]
        void Delete(Page page);
    }
}

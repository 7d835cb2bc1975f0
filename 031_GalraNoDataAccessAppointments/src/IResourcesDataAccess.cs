/*
 * Declares, as a WCF service contract, operations to list, fetch, add, update, delete and destroy
 * Resource records keyed by Guid. GetResources takes a flag for whether deleted resources are
 * returned.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using GalraNo.iFX.Contract;
using GalraNo.Contract.Appointments;

namespace GalraNo.DataAccess.Appointments
{
    [ServiceContract(Namespace = "http://www.galrano.example")]
    public interface IResourcesDataAccess : IService
    {
        [OperationContract]
        IEnumerable<Resource> GetResources(bool includeDeleted);

        [OperationContract]
        Resource Get(Guid resourceId);

        [OperationContract]
        void Add(Resource resource);

        [OperationContract]
        void Update(Resource resource);

        [OperationContract]
        void Delete(Guid resourceId);

        [OperationContract]
        void Destroy(Guid resourceId);
    }
}

/*
 * Declares, as a WCF service contract, operations to list, fetch, add, update, delete and destroy
 * Event records keyed by Guid. GetEvents takes a flag for whether deleted events are included.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using GalraNo.iFX.Contract;
using GalraNo.Contract.Appointments;

namespace GalraNo.DataAccess.Appointments
{
    [ServiceContract(Namespace = "http://www.galrano.example")]
    public interface IEventsDataAccess : IService
    {
        [OperationContract]
        IEnumerable<Event> GetEvents(bool includeDeleted);

        [OperationContract]
        Event Get(Guid eventId);

        [OperationContract]
        void Add(Event evnt);

        [OperationContract]
        void Update(Event evnt);

        [OperationContract]
        void Delete(Guid eventId);

        [OperationContract]
        void Destroy(Guid eventId);
    }
}

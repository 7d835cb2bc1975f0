using System;
using System.ServiceModel;
using GalraNo.Contract.Persons;
using GalraNo.iFX.Contract;

namespace GalraNo.DataAccess.Persons
{
    /// <summary>
    /// Contract of the person data service: reads one person row and saves edits to it.
    /// </summary>
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface IPersonDataAccess : IService
    {
        /// <summary>Reads the person; Guid.Empty as transactionId runs on its own connection.</summary>
        [OperationContract]
        Person Get(Guid personId, Guid transactionId);

        /// <summary>Saves the person through ng_update_person; true when the procedure reports 0.</summary>
        [OperationContract]
        bool Update(Person person, int? userId, Guid transactionId);
    }
}

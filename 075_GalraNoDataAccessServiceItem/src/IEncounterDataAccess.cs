/*
 * WCF service contract exposing the encounter lookup, keyed by the encounter's Guid.
 */
using System;
using System.ServiceModel;
using GalraNo.Contract.ServiceItem;

namespace GalraNo.DataAccess.ServiceItem
{
    [ServiceContract(Namespace = "http://www.vendor.example")]
    public interface IEncounterDataAccess
    {
        [OperationContract]
        Encounter GetEncounter(Guid encounterId);
    }
}

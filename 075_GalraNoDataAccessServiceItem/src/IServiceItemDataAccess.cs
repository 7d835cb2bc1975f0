/*
 * WCF service contract for fetching one Sim by service item id and library, valid over a service
 * date range.
 */
using System;
using System.ServiceModel;
using GalraNo.Contract.ServiceItem;

namespace GalraNo.DataAccess.ServiceItem
{
    [ServiceContract(Namespace = "http://www.vendor.example")]
    public interface IServiceItemDataAccess
    {
        [OperationContract]
        Sim GetSim(string serviceItemId, Guid libraryId, DateTime beginDateOfService, DateTime endDateOfService);
    }
}

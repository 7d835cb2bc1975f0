/*
 * WCF service contract for exception pricing lookups: four methods resolve an exception id from a
 * practice, a provider and a date range, with an explicit or default payer and location, and
 * GetSimException reads one exception's detail for a service item. GetSimException takes its dates
 * as strings, while the id lookups take DateTime.
 */
using System;
using System.ServiceModel;

namespace GalraNo.DataAccess.ServiceItem
{
    [ServiceContract(Namespace = "http://www.vendor.example")]
    public interface ISimExceptionDataAccess
    {
        [OperationContract]
        SimException GetSimException(Guid exceptionId, Guid simLibraryId, string serviceItemId, string beginDateOfService, string endDateOfService);

        [OperationContract]
        Guid GetSimExceptionId(string practiceId, Guid providerId, Guid locationId, Guid payerId, DateTime beginDateOfService, DateTime endDateOfService);

        [OperationContract]
        Guid GetDefaultPayerSimExceptionId(string practiceId, Guid providerId, Guid locationId, DateTime beginDateOfService, DateTime endDateOfService);

        [OperationContract]
        Guid GetDefaultLocationSimExceptionId(string practiceId, Guid providerId, Guid payerId, DateTime beginDateOfService, DateTime endDateOfService);

        [OperationContract]
        Guid GetDefaultPayerDefaultLocationSimExceptionId(string practiceId, Guid providerId, DateTime beginDateOfService, DateTime endDateOfService);

    }
}

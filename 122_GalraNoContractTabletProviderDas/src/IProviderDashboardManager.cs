/*
 * Service contract with a single operation, GetSummary, which a client calls with a date-time and
 * a flag to receive a ProviderDashboardSummary.
 */
using System;
using GalraNo.iFX.Contract;
using System.ServiceModel;
using GalraNo.Contract.Appointments;

namespace GalraNo.Contract.Tablet.ProviderDashboard
{
    [ServiceContract(Namespace = "http://www.galrano.example")]
    public interface IProviderDashboardManager : IService
    {
        [OperationContract]
        ProviderDashboardSummary GetSummary(DateTime currentDateTime, bool onlyAppointmentsForCurrentProvider);
    }
}

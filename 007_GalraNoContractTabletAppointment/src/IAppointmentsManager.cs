using System;
using System.ServiceModel;

using GalraNo.iFX.Contract;

namespace GalraNo.Contract.Tablet.Appointments
{
  /// <summary>
  /// Appointments management service interface (WCF) for managing appointments.
  /// </summary>
  [ServiceContract(Namespace = "http://www.galrano.com")]
  public interface IAppointmentsManager : IService
  {
    /// <summary>
    /// Gets Appointment Summary.
    /// </summary>
    /// <param name="startDate">Start Date.</param>
    /// <param name="endDate">End Date.</param>
    /// <param name="onlyForCurrentProvider">True to include only for current provider.</param>
    /// <returns>Summary of appointments.</returns>
    [OperationContract]
    AppointmentsSummary GetAppointmentSummary(DateTime startDate, DateTime endDate, bool onlyForCurrentProvider);
  }
}

using System;
using System.ServiceModel;
using GalraNo.iFX.Contract;

namespace GalraNo.Contract.Mobile.ProviderDashboard
{
  /// <summary>
  /// The namespace forms part of each operation's action and message names, so changing it breaks
  /// existing clients.
  /// </summary>
  [ServiceContract(Namespace="http://www.galrano.example")]
  public interface IProviderDashboardManager: IService
  {
    /// <summary>
    ///   Get all setting for the Provider Dashboard page, such as "Add an Allergy" allow or not.
    /// </summary>
    /// <param name="appointmentDate">Date of the appointment</param>
    /// <param name="onlyAppointmentsForCurrentProvider">Return appointments for the current user only, otherwise all</param>
    /// <param name="taskStartDate">Start date for the task query</param>
    /// <param name="taskEndDate">End date for the task query</param>
    /// <remarks>
    ///  Also returns whether PAQ is accessible and the PAQ count for Abnormal Lab Results.
    /// </remarks>
    /// <returns>
    ///   ProviderDashboardSettings object.
    /// </returns>
    [OperationContract]
    ProviderDashboardSettings GetSettings(DateTime appointmentDate, bool onlyAppointmentsForCurrentProvider, DateTime taskStartDate, DateTime taskEndDate); 
  }
}

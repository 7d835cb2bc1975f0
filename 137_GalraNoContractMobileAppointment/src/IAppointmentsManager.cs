using System;
using System.Collections.Generic;
using System.ServiceModel;
using GalraNo.Contract.Appointments;
using GalraNo.iFX.Contract;

namespace GalraNo.Contract.Mobile.Appointments
{
	/// <summary>
	/// Represents the service interface
	/// </summary>
	[ServiceContract( Namespace = "http://www.galrano.com" )]
	public interface IAppointmentsManager : IService
	{
		/// <summary>
		/// Gets the appointment summary for the specified date.
		/// </summary>
		/// <param name="appointmentDate">The date to get the summary for.</param>
		/// <param name="onlyForCurrentProvider">If true, retrieve only appointments for the currently logged on provider. Otherwise, get all appointments.</param>
		/// <param name="stafs">The staf resource ids to get appointments for.</param>
		[OperationContract]
		AppointmentsSummary GetAppointmentSummary( DateTime appointmentDate, bool onlyForCurrentProvider, IEnumerable<Guid> stafs );

		/// <summary>
		/// Gets the settings for the appointments module.
		/// </summary>
		[OperationContract]
		AppointmentsSettings GetSettings();

		/// <summary>
		/// Gets the most recent and upcoming appointments for the specified person.
		/// </summary>
		/// <param name="personId">The person to get appointments for.</param>
		/// <param name="onlyForCurrentProvider">If true, retrieve only appointments for the currently logged on provider. Otherwise, get all appointments.</param>
		/// <param name="stafs">The staf resource ids to get appointments for.</param>
		[OperationContract]
		AppointmentsSummary GetPersonNextAndLastAppointments( Guid personId, bool onlyForCurrentProvider, IEnumerable<Guid> stafs );

		/// <summary>
		/// Gets the prictice providers
		/// </summary>
		[OperationContract]
		IEnumerable<PracticeProvider> GetPracticeProviders();

		/// <summary>
		/// Gets the practice resources
		/// </summary>
		[OperationContract]
		IEnumerable<PracticeProvider> GetPracticeResources();

		/// <summary>
		/// Gets the signed-in provider; null without a session
		/// </summary>
		[OperationContract]
		GalraNo.iFX.Cache.Provider GetCurrentProviderDetails();
	}
}

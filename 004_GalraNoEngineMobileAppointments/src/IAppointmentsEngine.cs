#region Namespace Imports

using System;
using System.Collections.Generic;
using System.ServiceModel;
using GalraNo.Contract.Appointments;
using GalraNo.iFX.Contract;

#endregion

namespace GalraNo.Engine.Mobile.Appointments
{
	/// <summary>
	/// Provides methods to access Appointment SOAP methods.
	/// </summary>
	[ServiceContract(Namespace = "http://www.vendor.example")]
	public interface IAppointmentsEngine : IService
	{
		/// <summary>
		/// Get Appointments
		/// </summary>
		/// <param name="onlyForCurrentProvider">only for current provider</param>
		/// <param name="startDate">startDate</param>
		/// <param name="stopDate">stopDate</param>
		/// <param name="showCancelled">show cancelled</param>
		/// <param name="stafs"> stafs</param>
		/// <returns>list of Appointment</returns>

		[OperationContract]
		IEnumerable<Appointment> GetAppointmentsByResource(bool onlyForCurrentProvider, DateTime startDate, DateTime stopDate,
			bool showCancelled, IEnumerable<Guid> stafs = null);

		/// <summary>
		/// Get Appointments
		/// </summary>
		/// <param name="onlyForCurrentProvider">only For Current Provider</param>
		/// <param name="appointmentDate">appointment Date</param>
		/// <param name="showCancelled">show cancelled</param>
		/// <param name="stafs">staffs list</param>
		/// <returns><see cref="List{Appointment}"/></returns>

		[OperationContract]
		IEnumerable<Appointment> GetAppointmentsByProvider(bool onlyForCurrentProvider, DateTime appointmentDate, bool showCancelled,
			IEnumerable<Guid> stafs = null);

		/// <summary>
		/// Check if a given privacy level is restricted.
		/// </summary>
		/// <param name="privacyLevel">int</param>
		/// <param name="includeInd">string</param>
		/// <param name="excludeInd">string</param>
		/// <returns>bool</returns>

		[OperationContract]
		bool IsPatientRestricted(int privacyLevel, string includeInd, string excludeInd);

		/// <summary>
		/// Space Cadet Mobile has the ability to show an appointment's status in 
		/// a color box.
		/// </summary>
		/// <returns>list of StatusColor</returns>

		[OperationContract]
		IEnumerable<StatusColor> GetStatusColors();

		/// <summary>
		/// Get Next & Last Appointments
		/// </summary>
		/// <param name="onlyForCurrentProvider">only for current provider</param>
		/// <param name="personId">person id</param>
		/// <param name="showCancelled">show cancelled</param>
		/// <param name="stafs">stafs</param>
		/// <returns>list of Appointment</returns>

		[OperationContract]
		IEnumerable<Appointment> GetNextAndLastAppointmentsByResource(bool onlyForCurrentProvider, Guid personId,
			bool showCancelled, IEnumerable<Guid> stafs);

		/// <summary>
		/// Get Next & Last Appointments of the current provider
		/// </summary>
		/// <param name="onlyForCurrentProvider">only For Current Provider</param>
		/// <param name="personId">person id</param>
		/// <param name="showCancelled">show cancelled</param>
		/// <returns><see cref="List{Appointment}"/></returns>

		[OperationContract]
		IEnumerable<Appointment> GetNextAndLastAppointmentsByProvider(bool onlyForCurrentProvider, Guid personId,
			bool showCancelled);
	}
}

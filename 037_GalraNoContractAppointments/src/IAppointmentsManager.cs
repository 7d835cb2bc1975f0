/*
 * Declares the service operations clients call for appointments: reading settings, querying and
 * changing appointments, listing resources, events and status colors, and saving view preferences.
 * Each method carries OperationContract, so it is exposed as an operation of the service contract.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

using GalraNo.iFX.Contract;

namespace GalraNo.Contract.Appointments
{
	[ServiceContract( Namespace = "http://www.galrano.example" )]
	public interface IAppointmentsManager : IService
	{
		[OperationContract]
		AppointmentsSettings GetSettings();

		/// <summary>
		/// The showCancelled argument is passed on each call, apart from the ShowCancelled value
		/// that UpdateShowCancelled saves and that settings return.
		/// </summary>
		[OperationContract]
		IEnumerable<Appointment> Get( IEnumerable<Guid> resources, DateTime startDate, DateTime stopDate, bool showCancelled );

		[OperationContract]
		Appointment Add( Appointment appt, IEnumerable<Guid> resourceIds );

		[OperationContract]
		void Update( Appointment appt );

		[OperationContract]
		Result Delete( Guid apptId );

		[OperationContract]
		int GetAppointmentCount( Guid resourceId );

		[OperationContract]
		IEnumerable<Guid> GetApptResources( Guid apptId );

		[OperationContract]
		IEnumerable<Resource> GetResources();

		[OperationContract]
		IEnumerable<Event> GetEvents();

		[OperationContract]
		IEnumerable<StatusColor> GetStatusColors();

		[OperationContract]
		void UpdateShowCancelled( bool showCancelled );

		[OperationContract]
		void UpdateRefreshInterval( int interval );

		[OperationContract]
		void UpdateStatusColors( IEnumerable<StatusColor> statusColors );

		[OperationContract]
		void UpdateUserResources( IEnumerable<Guid> resources );

		[OperationContract]
		void UpdateOpenTemplate( bool openTemplate );
	}
}

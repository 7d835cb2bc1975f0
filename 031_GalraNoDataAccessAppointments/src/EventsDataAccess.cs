using System;
using System.Collections.Generic;
using System.Linq;
using GalraNo.Contract.Appointments;
using GalraNo.Core;
using GalraNo.Data;
using GalraNo.iFX.Core;
using GalraNo.iFX.Data.Entity;
using RenvoVo.Server;

namespace GalraNo.DataAccess.Appointments
{
	/// <summary>
	/// This class is used to access event information.
	/// </summary>
	[IxlaTra]
	[InProcServiceBehavior(IsReusable = false)]
	public class EventsDataAccess : InProcServiceBase, IEventsDataAccess
	{
		#region Constants

		/// <summary>
		/// The basic select columns from the event table.
		/// </summary>
		private static readonly string GetEventsSelect = "SELECT event_id, event, event_short, duration, details, suc_event_id, suppress_appt_reminder_ind, " +
		                                                 "def_class_id, require_linked_appt_ind, print_og_ind, delete_ind, req_note_template_ind, req_marketing_data ";

		#endregion

		#region Public Methods

		/// <summary>
		/// This method is used to get list of all events for the current practice.
		/// </summary>
		/// <param name="includeDeleted">Indicates if the deleted events should or should not be returned.</param>
		/// <returns>List of retrieved events.</returns>
		public IEnumerable<Contract.Appointments.Event> GetEvents(bool includeDeleted)
		{
			using (DatabaseClient db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
			{
				// The {0} placeholder receives either the delete filter or nothing; events are
				// ordered by name.
				string sql = GetEventsSelect + "FROM events " +
							 "WHERE practice_id = @practice_id {0} ORDER BY event ";

				if (!includeDeleted)
				{
					// Excludes deleted events only when the caller did not ask for them.
					sql = String.Format(sql, "AND delete_ind = 'N'");
				}
				else
				{
					sql = String.Format(sql, String.Empty);
				}

				using (var dt = new SmartDataTable(sql, db, new SmartParam("@practice_id", Session.PracticeId)))
					return new EntityHelper<Contract.Appointments.Event>(dt);
			}
		}

		/// <summary>
		/// Gets the event for the given event Id for the current practice.
		/// </summary>
		/// <param name="eventId">The event to retrieve.</param>
		/// <returns>The event.</returns>
		public Contract.Appointments.Event Get(Guid eventId)
		{
			using (DatabaseClient db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
			{
				string sql = GetEventsSelect + "FROM events " +
							 "WHERE event_id = @event_id AND practice_id = @practice_id ";

				// Returns null when the event is not found in the current practice; deleted events
				// are still returned.
				using (var dt = new SmartDataTable(sql, db, new SmartParam("@event_id", eventId), new SmartParam("@practice_id", Session.PracticeId)))
					return new EntityHelper<Contract.Appointments.Event>(dt).FirstOrDefault();

			}
		}

		#endregion
	}
}

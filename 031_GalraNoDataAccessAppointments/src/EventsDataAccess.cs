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
	[InProcServiceBehavior]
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

		/// <summary>
		/// Adds the event to the current practice; an empty EventId is given a new one.
		/// </summary>
		public void Add(Contract.Appointments.Event evnt)
		{
			if (evnt.EventId == Guid.Empty)
				evnt.EventId = Guid.NewGuid();
			Execute("INSERT INTO events (event_id, practice_id, event, event_short, duration, details, suc_event_id, suppress_appt_reminder_ind, " +
			        "def_class_id, require_linked_appt_ind, print_og_ind, delete_ind, req_note_template_ind, req_marketing_data, color_code, text_color) " +
			        "VALUES (@event_id, @practice_id, @event, @event_short, @duration, @details, @suc_event_id, @suppress_appt_reminder_ind, " +
			        "@def_class_id, @require_linked_appt_ind, @print_og_ind, @delete_ind, @req_note_template_ind, @req_marketing_data, @color_code, @text_color)",
				evnt.EventId, Columns(evnt));
		}

		/// <summary>
		/// Updates the event's columns in the current practice.
		/// </summary>
		public void Update(Contract.Appointments.Event evnt)
		{
			Execute("UPDATE events SET event = @event, event_short = @event_short, duration = @duration, details = @details, " +
			        "suc_event_id = @suc_event_id, suppress_appt_reminder_ind = @suppress_appt_reminder_ind, def_class_id = @def_class_id, " +
			        "require_linked_appt_ind = @require_linked_appt_ind, print_og_ind = @print_og_ind, delete_ind = @delete_ind, " +
			        "req_note_template_ind = @req_note_template_ind, req_marketing_data = @req_marketing_data, color_code = @color_code, " +
			        "text_color = @text_color WHERE event_id = @event_id AND practice_id = @practice_id", evnt.EventId, Columns(evnt));
		}

		/// <summary>
		/// Marks the event deleted; GetEvents lists it only with includeDeleted.
		/// </summary>
		public void Delete(Guid eventId)
		{
			Execute("UPDATE events SET delete_ind = 'Y' WHERE event_id = @event_id AND practice_id = @practice_id", eventId);
		}

		/// <summary>
		/// Removes the event row.
		/// </summary>
		public void Destroy(Guid eventId)
		{
			Execute("DELETE FROM events WHERE event_id = @event_id AND practice_id = @practice_id", eventId);
		}

		#endregion

		#region Private Methods

		private void Execute(string sql, Guid eventId, params SmartParam[] columns)
		{
			using (DatabaseClient db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
			{
				db.ExecuteNonQuery(sql, new[] {new SmartParam("@event_id", eventId), new SmartParam("@practice_id", Session.PracticeId)}
					.Concat(columns).ToArray());
			}
		}

		private static SmartParam[] Columns(Contract.Appointments.Event evnt)
		{
			return new[]
			{
				new SmartParam("@event", evnt.Name),
				new SmartParam("@event_short", evnt.Abbreviation),
				new SmartParam("@duration", evnt.Duration),
				new SmartParam("@details", evnt.Details),
				new SmartParam("@suc_event_id", evnt.SuccessorEvent == Guid.Empty ? (object)null : evnt.SuccessorEvent),
				new SmartParam("@suppress_appt_reminder_ind", evnt.SuppressApptReminderInd ? "Y" : "N"),
				new SmartParam("@def_class_id", evnt.DefaultClassId == Guid.Empty ? (object)null : evnt.DefaultClassId),
				new SmartParam("@require_linked_appt_ind", evnt.RequireLinkedApptInd ? "Y" : "N"),
				new SmartParam("@print_og_ind", evnt.PrintOutguideInd ? "Y" : "N"),
				new SmartParam("@delete_ind", evnt.DeleteInd ? "Y" : "N"),
				new SmartParam("@req_note_template_ind", evnt.RequireNoteTemplateInd ? "Y" : "N"),
				new SmartParam("@req_marketing_data", evnt.RequireMarketingDataInd ? "Y" : "N"),
				new SmartParam("@color_code", evnt.BackgroundColor),
				new SmartParam("@text_color", evnt.ForegroundColor)
			};
		}

		#endregion
	}
}

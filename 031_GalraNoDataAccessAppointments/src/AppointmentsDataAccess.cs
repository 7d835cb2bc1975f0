using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using GalraNo.Contract.Appointments;
using GalraNo.Core;
using GalraNo.Data;
using GalraNo.iFX.Cache;
using GalraNo.iFX.Core;
using GalraNo.iFX.Data.Entity;
using RenvoVo.Server;

namespace GalraNo.DataAccess.Appointments
{
	/// <summary>
	/// This class is used to access appointments information.
	/// </summary>
	[IxlaTra]
	[InProcServiceBehavior]
	public class AppointmentsDataAccess 
		: InProcServiceBase, IAppointmentsDataAccess
	{
		/// <summary>
		/// Get a specific appointment
		/// </summary>
		/// <param name="apptId">The appointment to return</param>
		/// <param name="ehrDetailOverride">Indicates if the details should be returned as the appointments details or the event name</param>
		/// <returns>The Appointment</returns>
		public Contract.Appointments.Appointment GetAppointment(Guid apptId, bool ehrDetailOverride)
		{
			using (DatabaseClient db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
			{
				// Filtering applies whenever the patient share type is anything other than None.
				bool filtered = UserFilterHelper.GetPatientShareType(Session.EnterpriseId, Session.PracticeId, Session.UserId) != PatientShareType.None;
				// This single-row read uses no NOLOCK hints, and the filtered SELECT references
				// @enterprise_id and @user_id.
				string selectFromSql = GetAppointmentsSelectFrom(ehrDetailOverride, filtered);
				selectFromSql += "WHERE a.practice_id = @practice_id AND a.appt_id = @appt_id ";
				selectFromSql += "AND (a.delete_ind = 'N') ";

				List<SmartParam> paramList = new List<SmartParam>();
				if (filtered)
				{
					paramList.Add(new SmartParam("@enterprise_id", Session.EnterpriseId));
					paramList.Add(new SmartParam("@user_id", Session.UserId));
				}
				paramList.Add(new SmartParam("@practice_id", Session.PracticeId));
				paramList.Add(new SmartParam("@appt_id", apptId));

				using (var dt = new SmartDataTable(selectFromSql, db, paramList.ToArray()))
					return new EntityHelper<Contract.Appointments.Appointment>(dt).FirstOrDefault();
			}
		}

		/// <summary>
		/// This returns a list of appointments for the given list of resource Ids,
		/// filter by date.
		/// </summary>
		/// <param name="resources">List of resource Ids to get the appointments for.</param>
		/// <param name="apptDate">The day to return the appointment for.</param>
		/// <returns>A list of appointments for a specific day.</returns>
		public IEnumerable<Contract.Appointments.Appointment> GetAppointments(IEnumerable<Guid> resources, DateTime apptDate, bool ehrDetailOverride, bool showCancelled)
		{
			// An empty resource list returns an empty list without querying, since an empty IN
			// clause would be invalid SQL.
			if (resources == null || !resources.Any())
				return new List<Contract.Appointments.Appointment>();

			// The resource ids are written into the SQL text as quoted literals rather than bound
			// parameters; Guid.ToString only yields hex digits and dashes.
			string resourceInClause = GetResourceInClause(resources);
			using (DatabaseClient db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
			{
				bool filtered = UserFilterHelper.GetPatientShareType(Session.EnterpriseId, Session.PracticeId, Session.UserId) != PatientShareType.None;
				// The third argument adds NOLOCK hints, so this read can see uncommitted rows.
				string selectFromSql = GetAppointmentsSelectFrom(ehrDetailOverride, filtered, true);
				selectFromSql += "WHERE (a.practice_id = @practice_id) ";
				// Rows whose appt_type is 'D' are excluded; a NULL type is kept.
				selectFromSql += "AND (a.appt_type IS NULL OR a.appt_type <> 'D') ";

				if (!showCancelled)
					selectFromSql += "AND (a.cancel_ind = 'N') ";

				string apptDateShort = ApptsDAConverter.ToShortDateString(apptDate);
				// The date goes in as a yyyyMMdd literal, which SQL Server reads as a date
				// whatever the session language.
				selectFromSql += "AND (a.appt_date = '" + apptDateShort + "') ";
				// Appointments with no person are excluded here, and the inner join on person
				// would drop them anyway.
				selectFromSql += "AND (a.person_id IS NOT NULL) ";
				selectFromSql += "AND (a.delete_ind = 'N') ";
				selectFromSql += "AND " + resourceInClause;
				// Rows come back ordered by begin time within the one day.
				selectFromSql += "ORDER BY a.begintime";

				List<SmartParam> paramList = new List<SmartParam>();
				// The share columns and the user_person_filter join reference @enterprise_id and
				// @user_id only when filtered is true, so these parameters must be added under
				// exactly the same condition.
				if (filtered)
				{
					paramList.Add(new SmartParam("@enterprise_id", Session.EnterpriseId));
					paramList.Add(new SmartParam("@user_id", Session.UserId));
				}
				paramList.Add(new SmartParam("@practice_id", Session.PracticeId));

				using (var dt = new SmartDataTable(selectFromSql, db, paramList.ToArray()))
					return new EntityHelper<Contract.Appointments.Appointment>(dt);
			}
		}

		/// <summary>
		/// Get a list of appointments for the given range of dates.
		/// </summary>
		/// <param name="resources">List of resource Ids to get the appointments for.</param>
		/// <param name="startDate">The first day of the range to return appointments for.</param>
		/// <param name="endDate">The last day of the range to return appointments for.</param>
		/// <param name="ehrDetailOverride">Indicates if the details should be returned as the appointments details or the event name</param>
		public IEnumerable<Contract.Appointments.Appointment> GetAppointmentsInRange(IEnumerable<Guid> resources, DateTime startDate, DateTime endDate, bool ehrDetailOverride, bool showCancelled)
		{
			if (resources == null || !resources.Any())
				return new List<Contract.Appointments.Appointment>();

			string resourceInClause = GetResourceInClause(resources);

			using (DatabaseClient db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
			{
				bool filtered = UserFilterHelper.GetPatientShareType(Session.EnterpriseId, Session.PracticeId, Session.UserId) != PatientShareType.None;
				string selectFromSql = GetAppointmentsSelectFrom(ehrDetailOverride, filtered, true);
				selectFromSql += "WHERE (a.practice_id = @practice_id) ";
				selectFromSql += "AND (a.appt_type IS NULL OR a.appt_type <> 'D') ";

				if (!showCancelled)
					selectFromSql += "AND (a.cancel_ind = 'N') ";

				string startDateShort = ApptsDAConverter.ToShortDateString(startDate);
				string endDateShort = ApptsDAConverter.ToShortDateString(endDate);
				// Both ends of the range are inclusive, compared as yyyyMMdd literals.
				selectFromSql += "AND (a.appt_date >= '" + startDateShort + "') ";
				selectFromSql += "AND (a.appt_date <= '" + endDateShort + "') ";
				selectFromSql += "AND (a.person_id IS NOT NULL) ";
				selectFromSql += "AND (a.delete_ind = 'N') ";
				selectFromSql += "AND " + resourceInClause;
				// The most recent day comes first, and times run ascending within each day.
				selectFromSql += "ORDER BY a.appt_date DESC, a.begintime";

				List<SmartParam> paramList = new List<SmartParam>();
				if (filtered)
				{
					paramList.Add(new SmartParam("@enterprise_id", Session.EnterpriseId));
					paramList.Add(new SmartParam("@user_id", Session.UserId));
				}
				paramList.Add(new SmartParam("@practice_id", Session.PracticeId));

				using (var dt = new SmartDataTable(selectFromSql, db, paramList.ToArray()))
					return new EntityHelper<Contract.Appointments.Appointment>(dt);
			}
		}

		/// <summary>
		/// Get the next and last appoinment for the given patient, that is, the
		/// past appointment and the next upcoming appointment.
		/// </summary>
		/// <param name="resources">List of resource Ids to get the next and last appointments for.</param>
		/// <param name="personId">The patient person Id</param>
		/// <param name="ehrDetailOverride">Indicates if the details should be returned as the appointments details or the event name</param>
		/// <returns>The next and last appointments (maybe more than one of each since we're doing filtering over
		/// more than one provider).</returns>
		public IEnumerable<Contract.Appointments.Appointment> GetNextAndLastAppointments(IEnumerable<Guid> resources, Guid personId, bool ehrDetailOverride, bool showCancelled)
		{
			if (resources == null || !resources.Any())
				return new List<Contract.Appointments.Appointment>();

			string resourceInClause = GetResourceInClause(resources);

			using (DatabaseClient db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
			{
				bool filtered = UserFilterHelper.GetPatientShareType(Session.EnterpriseId, Session.PracticeId, Session.UserId) != PatientShareType.None;
				string selectFromSql = GetAppointmentsSelectFrom(ehrDetailOverride, filtered, true);
				selectFromSql += "WHERE (a.practice_id = @practice_id) ";
				selectFromSql += "AND (a.appt_type IS NULL OR a.appt_type <> 'D') ";

				if (!showCancelled)
					selectFromSql += "AND (a.cancel_ind = 'N') ";

				selectFromSql += "AND (a.person_id = @person_id) ";
				selectFromSql += "AND (a.delete_ind = 'N') ";

				selectFromSql += "AND " + resourceInClause;

				// Wraps the filtered query in a CTE that picks the latest date and time before now
				// and the earliest one from now on; every row matching either slot is returned, so
				// several resources can each yield a row for the same slot.
				selectFromSql = "WITH all_appointments as (" + selectFromSql + ")," +
				                "dates AS " +
				                "(SELECT * FROM (SELECT TOP 1 appt_date AS date, begintime AS time FROM all_appointments WHERE appt_date < GETDATE() " +
				                "ORDER BY date DESC, time DESC) last_appt " +
				                "UNION ALL SELECT * FROM (SELECT TOP 1 appt_date AS date, begintime AS time FROM all_appointments WHERE appt_date >= GETDATE() " +
				                "ORDER BY date, time) next_appt) " +
				                "SELECT * FROM all_appointments a WHERE " +
				                "EXISTS (SELECT * FROM dates d WHERE a.appt_date = d.date AND a.begintime = d.time)";

				List<SmartParam> paramList = new List<SmartParam>();
				if (filtered)
				{
					paramList.Add(new SmartParam("@enterprise_id", Session.EnterpriseId));
					paramList.Add(new SmartParam("@user_id", Session.UserId));
				}
				paramList.Add(new SmartParam("@practice_id", Session.PracticeId));
				paramList.Add(new SmartParam("@person_id", personId));

				using (var dt = new SmartDataTable(selectFromSql, db, paramList.ToArray()))
					return new EntityHelper<Contract.Appointments.Appointment>(dt);
			}
		}

		public void AddAppointment(Contract.Appointments.Appointment appt, IEnumerable<Guid> resourceIds)
		{
			// When there are no resources, an empty list is sent and the insert-resources flag is
			// set to N.
			string resourceIdList = string.Empty;
			if (resourceIds != null && resourceIds.Any())
			{
				// Gives a comma-separated list of Guids for the stored procedure to split.
				resourceIdList = string.Join(",", resourceIds);
			}

			using (DatabaseClient db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
			{
				string result = string.Empty;
				List<SmartParam> smParamList = new List<SmartParam>()
				{
					new SmartParam("po_result_code", DBCommand.DbDataTypes.NVarChar, ParameterDirection.Output),
					new SmartParam("po_result_message", result, ParameterDirection.Output),
					new SmartParam("pi_user_id", Session.UserId),
					new SmartParam("pi_insert_resources_ind", string.IsNullOrEmpty(resourceIdList) ? "N" : "Y"), // If any resources are available then Y else N
					new SmartParam("pi_resources_id", resourceIdList, DBCommand.DbDataTypes.VarChar, ParameterDirection.Input),
					new SmartParam("pi_practice_id", Session.PracticeId),
					new SmartParam("pi_appt_date", appt.ApptDateShort),
					new SmartParam("pi_begintime", appt.BeginTime),
					new SmartParam("pi_endtime", appt.EndTime),
					new SmartParam("pi_event_id", appt.EventId),
					new SmartParam("pi_duration", appt.Duration),
					new SmartParam("pi_appt_type", "U"),
					new SmartParam("pio_appt_id", appt.UniqueId, DBCommand.DbDataTypes.UniqueIdentifier, ParameterDirection.Output),
					new SmartParam("pi_location_id", appt.LocationId, DBCommand.DbDataTypes.UniqueIdentifier, ParameterDirection.Input),
					new SmartParam("pi_call_ng_update_slot_from_appt", 1)
				};

				// An empty provider or person Guid leaves the parameter off so the procedure gets
				// its default.
				if (appt.ProviderId != Guid.Empty)
					smParamList.Add(new SmartParam("pi_rendering_provider_id", appt.ProviderId, DBCommand.DbDataTypes.UniqueIdentifier, ParameterDirection.Input));
				smParamList.Add(new SmartParam("pi_workflow_status", appt.Status));
				smParamList.Add(new SmartParam("pi_details", appt.Reason));

				if (appt.PersonId != Guid.Empty)
					smParamList.Add(new SmartParam("pi_person_id", appt.PersonId, DBCommand.DbDataTypes.UniqueIdentifier, ParameterDirection.Input));

				db.ExecuteStoredProcedure("ng_add_appointment", smParamList.ToArray());
			}
		}

		/// <summary>
		/// Updates an appointment without updating any other fields.
		/// </summary>
		/// <param name="appt">The appointment to update.</param>
		public void UpdateAppointment(Contract.Appointments.Appointment appt)
		{
			using (DatabaseClient db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
			{
				// Only room, status and the audit columns change; the other columns stay as they
				// are.
				string sql = "UPDATE appointments SET workflow_room = @room, workflow_status = @status, modified_by = @modified_by, modify_timestamp = getdate() ";
				sql += "WHERE practice_id = @practice_id AND appt_id = @appt_id ";

				db.ExecuteNonQuery(sql,
					new SmartParam("@room", appt.Room),
					new SmartParam("@status", appt.Status),
					new SmartParam("@modified_by", Session.UserId),
					new SmartParam("@practice_id", Session.PracticeId),
					new SmartParam("@appt_id", appt.UniqueId));
			}
		}

		/// <summary>
		/// Delete an appointment.
		/// </summary>
		/// <param name="apptId">The appointment to delete.</param>
		public void DeleteAppointment(Guid apptId)
		{
			using (DatabaseClient db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
			{
				// This is a soft delete: the rows are flagged, and every read in this class
				// filters them out by delete_ind.
				string sql = "UPDATE appointments SET delete_ind = 'Y' ";
				sql += "WHERE practice_id = @practice_id AND appt_id = @appt_id ";

				db.ExecuteNonQuery(sql,
					new SmartParam("@practice_id", Session.PracticeId),
					new SmartParam("@appt_id", apptId));

				// The member rows are flagged by a separate statement with no shared transaction,
				// so a failure here leaves the appointment flagged but its members not.
				sql = "UPDATE appointment_members SET delete_ind = 'Y' ";
				sql += "WHERE practice_id = @practice_id AND appt_id = @appt_id ";

				db.ExecuteNonQuery(sql,
					new SmartParam("@practice_id", Session.PracticeId),
					new SmartParam("@appt_id", apptId));
			}
		}

		/// <summary>
		/// Gets the number of appointments for the specified resource on today's date.
		/// </summary>
		public int GetAppointmentCount(Guid resourceId)
		{
			using (DatabaseClient db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
			{
				// This uses the server's local clock, so "today" follows the host's time zone.
				DateTime currentTime = DateTime.Now;
				string sql = "SELECT COUNT(*) FROM appointments a INNER JOIN appointment_members am ON ";
				sql += "(a.appt_id = am.appt_id) AND (a.appt_date = am.appt_date) AND (a.practice_id = am.practice_id) ";

				sql += "INNER JOIN resources r ON ";
				sql += "(am.resource_id = r.resource_id) AND (am.practice_id = r.practice_id) ";

				sql += "INNER JOIN person p ON ";
				sql += "(a.person_id = p.person_id) ";

				sql += "INNER JOIN events e ON ";
				// Only rows that join to a person, resource and event are counted.
				sql += "(a.event_id = e.event_id) AND (a.practice_id = e.practice_id) ";		// No filtering here as it's a basic count
				sql += "WHERE (a.practice_id = @practice_id) ";
				sql += "AND (am.resource_id = @resource_id) ";

				sql += "AND (a.appt_type IS NULL OR a.appt_type <> 'D') ";
				sql += "AND (a.cancel_ind = 'N') ";
				sql += "AND (a.delete_ind = 'N') ";
				sql += "AND (a.appt_date = '" + currentTime.Date.ToString("yyyyMMdd") + "')";


				List<SmartParam> smParamList = new List<SmartParam>()
				{
					new SmartParam("@practice_id", Session.PracticeId),
					new SmartParam("@resource_id", resourceId)
				};

				// COUNT(*) always returns a row, so the result is 0, not null, when nothing
				// matches.
				return db.ExecuteSmartValue(sql, smParamList.ToArray()).GetInt32();
			}
		}

		/// <summary>
		/// Gets a list of the resources listed on the specified appointment.
		/// </summary>
		/// <param name="apptId">The appointmentId you wish to get the resources of.</param>
		public IEnumerable<Guid> GetApptResources(Guid apptId)
		{
			using (DatabaseClient db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
			{
				// Member rows flagged as deleted are still returned here.
				string selectSQL = "SELECT resource_id FROM appointment_members ";
				selectSQL += "WHERE practice_id = @practice_id AND appt_id = @appt_id ";

				using (var dt = new SmartDataTable(selectSQL, db,
					new SmartParam("@practice_id", Session.PracticeId),
					new SmartParam("@appt_id", apptId)))
				{
					List<Guid> resourceIds = new List<Guid>();

					foreach (SmartRow dr in dt)
					{
						Guid resourceId = dr["resource_id"].GetSysGuid();
						resourceIds.Add(resourceId);
					}

					return resourceIds;
				}
			}
		}

		/// <summary>
		/// Calculates the number of care coordination tasks tied to the specific appointment.
		/// </summary>
		/// <remarks>
		/// This is the Appointment.CareCoordinationTaskCount.
		/// </remarks>
		public int GetAssociatedTasksCount(Guid apptId, Guid personId)
		{
			using (DatabaseClient db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
			{
				List<SmartParam> insertParamList = new List<SmartParam>()
				{
					new SmartParam("@enterprise_id", Session.EnterpriseId),
					new SmartParam("@practice_id", Session.PracticeId),
					new SmartParam("@person_id", personId),
					new SmartParam("@appt_id", apptId)
				};

				string query = "SELECT COUNT(*) FROM task_mstr tm ";
				query += "INNER JOIN task_appointment_xref ta ON tm.task_id = ta.task_id AND tm.enterprise_id = ta.enterprise_id AND tm.practice_id = ta.practice_id ";
				// Only care-coordination tasks are counted, those with task_source_type 'CC'.
				query += "WHERE tm.enterprise_id = @enterprise_id AND tm.practice_id = @practice_id AND ta.person_id = @person_id AND ta.appointment_id = @appt_id ";
				query += "AND tm.task_source_type = 'CC' ";

				return db.ExecuteSmartValue(query, insertParamList.ToArray()).GetInt32();
			}
		}

		/// <summary>
		/// Calculates the number of linked encounters (ie visits) for a given appointment.
		/// </summary>
		/// <remarks>
		/// This is the Appointment.LinkedEncounters.
		/// </remarks>
		/// <param name="apptId">the appointment id (could be the parent or a seriesinstanceUID)</param>
		public int GetLinkedEncountersCount(Guid apptId)
		{
			using (DatabaseClient db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
			{
				// This count is not limited to the session's practice; it is 1 or 0 for each
				// appointment row with this id.
				string query = "SELECT COUNT(*) FROM appointments ";
				query += "WHERE enc_id IS NOT NULL ";
				query +=  "AND appt_id = @appt_id ";

				SmartValue encounters = db.ExecuteSmartValue(query, new SmartParam("@appt_id", apptId));

				return encounters.GetInt32();
			}
		}

		/// <summary>
		/// Calculates the number of associated notes attached to the appointment.
		/// </summary>
		/// <remarks>
		/// This is the Appointment.AppointmentNoteCount.
		/// </remarks>
		/// <param name="apptId">The Appointment.Id</param>
		public int GetAssociatedNotesCount(Guid apptId)
		{
			using (DatabaseClient db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
			{
				string query = "SELECT COUNT(*) FROM notes ";
				query += "WHERE appt_id IS NOT NULL ";
				query += "AND appt_id = @appt_id ";
				query += "AND practice_id = @practice_id ";
				query += "AND delete_ind = 'N' ";

				var param = new List<SmartParam>()
				{
					new SmartParam("@appt_id", apptId),
					new SmartParam("@practice_id", Session.PracticeId)
				};

				SmartValue result = db.ExecuteSmartValue(query, param.ToArray());

				return result.GetInt32();
			}
		}

		/// <summary>
		/// This will update an Appointment's slot based on the action provided.
		/// </summary>
		/// <param name="apptId">The appointment UID</param>
		/// <param name="action">The action passed to the stored procedure</param>
		public void UpdateSlotFromAppt(Guid apptId, string action)
		{
			using (DatabaseClient db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
			{
				List<SmartParam> spParamList = new List<SmartParam>()
				{
					new SmartParam("pi_practice_id", Session.PracticeId),
					new SmartParam("pi_appt_id", apptId, DBCommand.DbDataTypes.UniqueIdentifier, ParameterDirection.Input),
					new SmartParam("pi_action", action),
				};

				db.ExecuteStoredProcedure("ng_update_slot_from_appt", spParamList.ToArray());
			}
		}

		/// <summary>
		/// Gets the SQL select/from portion for getting appointments.
		/// </summary>
		/// <param name="ehrDetailOverride">Indicates if the details should be returned as the appointments details or the event name</param>
		/// <param name="share">indicator if we should include share columns</param>
		/// <param name="nolock">Indicator for nolock (allow dirty reads)</param>
		/// <returns>The select for the appointment select from as a string</returns>
		private static string GetAppointmentsSelectFrom(bool ehrDetailOverride, bool share, bool nolock = false)
		{
			// A leading space is needed so the hint does not run into the table alias.
			string nolockString = nolock ? " WITH(NOLOCK)" : String.Empty;

			string selectFromSql = "SELECT a.appt_id, e.event_id, a.appt_date, a.begintime, a.endtime, a.duration, a.cancel_ind, ";
			if (ehrDetailOverride)
				selectFromSql += "a.details, e.event, ";
			else
				selectFromSql += "e.event details, a.description event, ";

			selectFromSql += "a.workflow_room, a.workflow_status, p.last_name, p.first_name, p.date_of_birth, p.middle_name, p.person_id, p.address_line_1, ";
			selectFromSql += "p.address_line_2, p.city, p.state, p.zip, p.home_phone, p.day_phone, p.image_id, ";
			selectFromSql += "r.resource_id, r.description, a.rendering_provider_id, a.location_id, pt.privacy_level, l.location_name ";

			if (share)
			{
				selectFromSql += ", x.incl_ind, x.excl_ind ";
			}

			selectFromSql += "FROM appointments a" + nolockString + " ";
			selectFromSql += "INNER JOIN appointment_members am" + nolockString + " ON (a.appt_id = am.appt_id) AND (a.appt_date = am.appt_date) AND (a.practice_id = am.practice_id) ";
			selectFromSql += "INNER JOIN resources r" + nolockString + " ON (am.resource_id = r.resource_id) AND (am.practice_id = r.practice_id) ";
			selectFromSql += "INNER JOIN events e" + nolockString + " ON (a.event_id = e.event_id) AND (a.practice_id = e.practice_id) ";
			// Because these are inner joins, an appointment without a location, person, event or
			// member is dropped from every listing.
			selectFromSql += "INNER JOIN location_mstr l" + nolockString + " ON (a.location_id = l.location_id) ";
			selectFromSql += "INNER JOIN person p" + nolockString + " ON (a.person_id = p.person_id) ";
			// This is a left join, so a person with no patient row here still appears, with a null
			// privacy_level.
			selectFromSql += "LEFT OUTER JOIN patient pt" + nolockString + " ON (a.practice_id = pt.practice_id) AND (a.person_id = pt.person_id) ";

			if (share)
			{
				// These columns are only selected, not filtered on in SQL, so include and exclude
				// must be applied by the caller.
				selectFromSql += "LEFT OUTER JOIN user_person_filter x" + nolockString + " ON (x.enterprise_id = @enterprise_id) AND (x.practice_id = a.practice_id) AND (x.person_id = a.person_id) AND (x.user_id = @user_id) ";
			}

			return selectFromSql;
		}

		/// <summary>
		/// Builds out in clause for resource Ids to use for queries.
		/// </summary>
		/// <param name="resources">List of resource Ids to include in the in clause.</param>
		/// <returns>The in clause.</returns>
		private static string GetResourceInClause(IEnumerable<Guid> resources)
		{
			// A single resource uses an equality test; more than one builds an IN list such as
			// am.resource_id IN ('a','b').
			if (resources.Count() == 1)
				return string.Format("(am.resource_id = '{0}' )", resources.First());
			
			string resourceIdValue = string.Empty;
			int count = 0;
			foreach (Guid resourceId in resources)
			{
				if (count == 0)
					resourceIdValue = "'" + resourceId + "'";
				else
					resourceIdValue += ",'" + resourceId + "'";
				count++;
			}

			// The trailing space lets the caller append ORDER BY directly.
			resourceIdValue = "am.resource_id IN (" + resourceIdValue + ") ";
			return resourceIdValue;
		}
	}
}

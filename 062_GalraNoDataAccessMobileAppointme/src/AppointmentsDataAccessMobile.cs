/*
 * Reads appointment, provider and resource data for mobile and tablet clients from the main
 * database and shapes it into contract objects. Each query method opens its own DatabaseClient and
 * builds SQL text from fragments chosen by flags: patient filter sharing, cancelled appointments,
 * and the provider or resource list. It binds the session's enterprise, practice and user as
 * parameters and hands the resulting table or reader to EntityHelper or a manual mapping loop.
 * Provider and resource ids come from user preferences through GetUserProviders and
 * GetUserResources and can feed the provider and resource appointment queries. The Convert methods
 * then copy ProviderAppointment rows into the general or tablet Appointment contract.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ServiceModel.Activation;
using System.ServiceModel;
using RenvoVo.Server;
using GalraNo.Core;
using GalraNo.Data;
using GalraNo.iFX.Core;
using GalraNo.iFX.Cache;
using GalraNo.iFX.Data.Entity;
using GalraNo.Contract.Mobile.Appointments;
using GalraNo.Contract.Tablet.Appointments;
using GalraNo.Contract.Appointments;
using Appt = GalraNo.Contract.Tablet.Appointments.Appointment;

namespace GalraNo.DataAccess.Mobile.Appointments
{
	/// <summary>
	/// Runs as an in-process service, and every method reads its enterprise, practice and user
	/// scope from the inherited Session.
	/// </summary>
	[InProcServiceBehavior]
	[IxlaTra]
    public class AppointmentsDataAccessMobile: InProcServiceBase, IAppointmentsDataAccessMobile
	{
	    /// <summary>
	    /// Returns appointments for one calendar day, either for the listed providers or only for
	    /// providerId. A null providers list returns an empty list. An empty list, or
	    /// onlyForCurrentProvider, switches to the single providerId, and Guid.Empty then also
	    /// returns an empty list.
	    /// </summary>
	    [OperationBehavior(TransactionScopeRequired = false)]
	    public IEnumerable<ProviderAppointment> GetProviderAppointments(IEnumerable<Guid> providers, Guid providerId, DateTime apptDate, bool showCancelled, bool onlyForCurrentProvider)
	    {
	        if (null == providers)
                return new List<ProviderAppointment>();

            var providerSql = "";
	        var index = 0;
	        // For an input at 14:30 on any day, startDate is midnight of that day and stopDate is
	        // 23:59:59 of the same day; both are inclusive BETWEEN bounds.
	        var startDate = apptDate.Date;
	        var stopDate = apptDate.Date.Add(new TimeSpan(23, 59, 59));

            if (!onlyForCurrentProvider)
            {
                // Joins the ids into a quoted comma list; for two providers A and B this gives
                // "'A','B'", then "a.provider_id IN ('A','B') ".
                foreach (var provider in providers)
                {
                    if (index == 0)
	                    providerSql = "'" + provider + "'";
                    else
                        providerSql = providerSql + ",'" + provider + "'";

                    index++;
                }

                providerSql = "a.provider_id IN (" + providerSql + ") ";
            }

            // Runs after the loop and overwrites its result, so an empty providers list never
            // reaches the query as "IN ()".
            if (onlyForCurrentProvider || !providers.Any())
            {
                if (providerId == Guid.Empty)
                    return new List<ProviderAppointment>();

                providerSql = "a.provider_id = '" + providerId.ToString() + "' ";
            }

            using (var datbase = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
	            var sql = "SELECT a.pat_apt_hist_id, a.appointment_date, a.date_cancelled, a.reason, a.appt_subject, a.room, a.status, a.location_id, p.last_name person_last_name, p.first_name person_first_name, p.middle_name person_middle_name, p.date_of_birth person_date_of_birth, p.person_id, pt.privacy_level, p.date_of_birth, pv.description as provider_description, l.location_name ";
                // When the share type is anything but None, three pieces must stay in step: the
                // incl_ind/excl_ind columns, the user_person_filter join that uses @user_id, and
                // the @user_id parameter added below.
                var patientFilterCheck = (UserFilterHelper.GetPatientShareType(Session.EnterpriseId, Session.PracticeId, Session.UserId) != PatientShareType.None);
	            if (patientFilterCheck)
                    sql += ", x.incl_ind, x.excl_ind ";

	            // Provider_mstr is comma-joined and matched in the WHERE clause. Patient is
	            // left-joined, so appointments with no patient row still return, with a null
	            // privacy_level. The bracket opened here is closed at the start of the WHERE
	            // fragment.
	            sql += "FROM provider_mstr pv WITH(NOLOCK), ((pat_apt_hist a WITH(NOLOCK) INNER JOIN person p WITH(NOLOCK) ON (a.person_id = p.person_id)) INNER JOIN location_mstr l WITH(NOLOCK) ON (a.location_id = l.location_id)  LEFT OUTER JOIN patient pt WITH(NOLOCK) ON (pt.enterprise_id = a.enterprise_id) AND (pt.practice_id = a.practice_id) AND (pt.person_id = a.person_id) ";

	            if (patientFilterCheck)
	                sql += "LEFT OUTER JOIN user_person_filter x WITH(NOLOCK) ON (x.enterprise_id = a.enterprise_id) AND (x.practice_id = a.practice_id) AND (x.person_id = a.person_id) AND (x.user_id = @user_id) ";

	            sql += ") WHERE (a.enterprise_id = @enterprise_id) AND (a.practice_id = @practice_id) AND (a.provider_id = pv.provider_id) ";

	            // Check to see if we want cancelled appointments
	            if (!showCancelled)
	                sql += "AND (a.date_cancelled IS NULL OR a.date_cancelled BETWEEN @cancel_date_start AND @cancel_date_stop) ";

                // The provider clause is appended last and ends in a space, so ORDER BY can follow
                // directly. When cancelled rows are hidden, rows whose cancellation date falls
                // inside the same day window still pass the filter above.
                sql = sql + "AND (a.appointment_date BETWEEN @start_date AND @stop_date) AND (a.delete_ind = 'N') AND " + providerSql;
                sql += "ORDER BY a.appointment_date";

                var parms = new List<SmartParam>();

	            if (patientFilterCheck)
	                parms.Add(new SmartParam("@user_id", Session.UserId));

                // These four parameters are always referenced by the SQL, so they are bound
                // unconditionally.
                parms.Add(new SmartParam("@enterprise_id", Session.EnterpriseId));
                parms.Add(new SmartParam("@practice_id", Session.PracticeId));
                parms.Add(new SmartParam("@start_date", startDate));
                parms.Add(new SmartParam("@stop_date", stopDate));

                if (!providers.Any())
                    parms.Add(new SmartParam("@provider_id", providerId));

                // Check to see if we want cancelled appointments
                if (!showCancelled)
                {
                    // Both cancellation bounds reuse the appointment window, so hiding cancelled
                    // rows still keeps rows cancelled within that same window.
                    parms.Add(new SmartParam("@cancel_date_start", startDate));
                    parms.Add(new SmartParam("@cancel_date_stop", stopDate));
                }

                // EntityHelper is built from the table inside both using blocks, before the table
                // and the database client are disposed.
                using (var appointmentsData = new SmartDataTable(sql, datbase, parms.ToArray()))
                {
                    return new EntityHelper<ProviderAppointment>(appointmentsData);
                }
            }
	    }

	    /// <summary>
	    /// Same query as GetProviderAppointments over a span of days rather than one day, with the
	    /// same null, empty and Guid.Empty rules. It also selects p.sex as person_gender, which
	    /// ConvertProviderAppointmentForTablet copies into PersonGender.
	    /// </summary>
	    [OperationBehavior(TransactionScopeRequired = false)]
	    public IEnumerable<ProviderAppointment> GetProviderAppointmentsByRange(IEnumerable<Guid> providers, Guid providerId, DateTime startDate, DateTime stopDate, bool showCancelled, bool onlyForCurrentProvider)
	    {
	        if (null == providers)
                return new List<ProviderAppointment>();

            var providerSql = "";
	        var index = 0;

            if (!onlyForCurrentProvider)
            {
                foreach (var provider in providers)
                {
                    if (index == 0)
                        providerSql = "'" + provider + "'";
                    else
                        providerSql = providerSql + ",'" + provider + "'";

                    index++;
                }

                providerSql = "a.provider_id IN (" + providerSql + ") ";
            }

            if (onlyForCurrentProvider || !providers.Any())
            {
                if (providerId == Guid.Empty)
                    return new List<ProviderAppointment>();

                providerSql = "a.provider_id = '" + providerId.ToString() + "' ";
            }

	        // Widens the range to whole days: a start at any time on day 1 and a stop at any time
	        // on day 3 give day 1 00:00:00 through day 3 23:59:59. If stopDate falls before
	        // startDate, BETWEEN matches nothing.
	        startDate = startDate.Date;
	        stopDate = stopDate.Date.Add(new TimeSpan(23, 59, 59));

            using (var datbase = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
	            // Differs from the single-day SELECT only by adding p.sex person_gender.
	            var sql = "SELECT a.pat_apt_hist_id, a.appointment_date, a.date_cancelled, a.reason, a.appt_subject, a.room, a.status, a.location_id, p.last_name person_last_name, p.first_name person_first_name, p.middle_name person_middle_name, p.date_of_birth person_date_of_birth, p.person_id, p.sex person_gender, pt.privacy_level, p.date_of_birth, pv.description as provider_description, l.location_name ";
                var patientFilterCheck = (UserFilterHelper.GetPatientShareType(Session.EnterpriseId, Session.PracticeId, Session.UserId) != PatientShareType.None);
	            if (patientFilterCheck)
                    sql += ", x.incl_ind, x.excl_ind ";

	            sql += "FROM provider_mstr pv WITH(NOLOCK), ((pat_apt_hist a WITH(NOLOCK) INNER JOIN person p WITH(NOLOCK) ON (a.person_id = p.person_id)) INNER JOIN location_mstr l WITH(NOLOCK) ON (a.location_id = l.location_id)  LEFT OUTER JOIN patient pt WITH(NOLOCK) ON (pt.enterprise_id = a.enterprise_id) AND (pt.practice_id = a.practice_id) AND (pt.person_id = a.person_id) ";

	            if (patientFilterCheck)
	                sql += "LEFT OUTER JOIN user_person_filter x WITH(NOLOCK) ON (x.enterprise_id = a.enterprise_id) AND (x.practice_id = a.practice_id) AND (x.person_id = a.person_id) AND (x.user_id = @user_id) ";

	            sql += ") WHERE (a.enterprise_id = @enterprise_id) AND (a.practice_id = @practice_id) AND (a.provider_id = pv.provider_id) ";

	            // Check to see if we want cancelled appointments
	            if (!showCancelled)
	                sql += "AND (a.date_cancelled IS NULL OR a.date_cancelled BETWEEN @cancel_date_start AND @cancel_date_stop) ";

                sql = sql + "AND (a.appointment_date BETWEEN @start_date AND @stop_date) AND (a.delete_ind = 'N') AND " + providerSql;
                sql += "ORDER BY a.appointment_date";

	            var parms = new List<SmartParam>();

	            if (patientFilterCheck)
	                parms.Add(new SmartParam("@user_id", Session.UserId));

                parms.Add(new SmartParam("@enterprise_id", Session.EnterpriseId));
                parms.Add(new SmartParam("@practice_id", Session.PracticeId));
	            parms.Add(new SmartParam("@start_date", startDate));
	            parms.Add(new SmartParam("@stop_date", stopDate));

                if (!providers.Any())
                    parms.Add(new SmartParam("@provider_id", providerId));

                // Check to see if we want cancelled appointments
                if (!showCancelled)
                {
                    parms.Add(new SmartParam("@cancel_date_start", startDate));
                    parms.Add(new SmartParam("@cancel_date_stop", stopDate));
                }

                using (var appointmentsData = new SmartDataTable(sql, datbase, parms.ToArray()))
                {
                    return new EntityHelper<ProviderAppointment>(appointmentsData);
                }
            }
	    }

	    /// <summary>
	    /// Finds one person's most recent past and nearest upcoming appointment dates with the
	    /// chosen providers. Provider selection and the empty-result cases follow the same rules as
	    /// GetProviderAppointments.
	    /// </summary>
	    [OperationBehavior(TransactionScopeRequired = false)]
	    public IEnumerable<ProviderAppointment> GetNextAndLastProviderAppointments(IEnumerable<Guid> providers, Guid providerId, Guid personId, bool showCancelled, bool onlyForCurrentProvider)
	    {
	        if (null == providers)
                return new List<ProviderAppointment>();

            var providerSql = "";
	        var index = 0;

            if (!onlyForCurrentProvider)
            {
                foreach (var provider in providers)
                {
                    if (index == 0)
                        providerSql = "'" + provider + "'";
                    else
                        providerSql = providerSql + ",'" + provider + "'";

                    index++;
                }

                providerSql = "a.provider_id IN (" + providerSql + ") ";
            }

            if (onlyForCurrentProvider || !providers.Any())
            {
                if (providerId == Guid.Empty)
                    return new List<ProviderAppointment>();

                providerSql = "a.provider_id = '" + providerId.ToString() + "' ";
            }

            using (var datbase = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
	            var sql = "SELECT a.pat_apt_hist_id, a.appointment_date, a.date_cancelled, a.reason, a.appt_subject, a.room, a.status, a.location_id, p.last_name person_last_name, p.first_name person_first_name, p.middle_name person_middle_name, p.date_of_birth person_date_of_birth, p.person_id, pt.privacy_level, p.date_of_birth, pv.description as provider_description, l.location_name ";
                var patientFilterCheck = (UserFilterHelper.GetPatientShareType(Session.EnterpriseId, Session.PracticeId, Session.UserId) != PatientShareType.None);
	            if (patientFilterCheck)
                    sql += ", x.incl_ind, x.excl_ind ";

	            sql += "FROM provider_mstr pv WITH(NOLOCK), ((pat_apt_hist a WITH(NOLOCK) INNER JOIN person p WITH(NOLOCK) ON (a.person_id = p.person_id)) INNER JOIN location_mstr l WITH(NOLOCK) ON (a.location_id = l.location_id)  LEFT OUTER JOIN patient pt WITH(NOLOCK) ON (pt.enterprise_id = a.enterprise_id) AND (pt.practice_id = a.practice_id) AND (pt.person_id = a.person_id) ";

	            if (patientFilterCheck)
	                sql += "LEFT OUTER JOIN user_person_filter x WITH(NOLOCK) ON (x.enterprise_id = a.enterprise_id) AND (x.practice_id = a.practice_id) AND (x.person_id = a.person_id) AND (x.user_id = @user_id) ";

	            // This query always excludes cancelled and deleted rows and limits results to
	            // @person_id. It applies no date window; the CTE below picks the dates instead.
	            sql = sql + ") WHERE (a.enterprise_id = @enterprise_id) AND (a.practice_id = @practice_id) AND (a.provider_id = pv.provider_id) AND (a.person_id = @person_id) AND (a.date_cancelled IS NULL) AND (a.delete_ind = 'N') AND " + providerSql;

	            // Wraps the query as all_appointments. Last_date takes the latest appointment
	            // before the server's GETDATE(), and next_date takes the earliest at or after it.
	            // The outer SELECT keeps rows matching either value. With appointments yesterday
	            // 9:00, tomorrow 10:00 and next week 11:00, it returns the 9:00 and 10:00 rows.
	            // Several rows sharing one exact timestamp all return. A side with no rows yields
	            // NULL, which matches nothing.
	            sql = "WITH all_appointments as (" + sql + "),last_date AS (SELECT MAX(appointment_date) AS date FROM all_appointments WHERE (appointment_date < GETDATE())), next_date AS (SELECT MIN(appointment_date) AS date FROM all_appointments WHERE (appointment_date >= GETDATE())) SELECT * FROM all_appointments WHERE (appointment_date IN (SELECT date FROM next_date UNION ALL SELECT date FROM last_date))";

	            var parms = new List<SmartParam>();

	            if (patientFilterCheck)
	                parms.Add(new SmartParam("@user_id", Session.UserId));

                parms.Add(new SmartParam("@enterprise_id", Session.EnterpriseId));
                parms.Add(new SmartParam("@practice_id", Session.PracticeId));
                // @person_id is needed only by this query; the date parameters of the other
                // provider queries are not used here.
                parms.Add(new SmartParam("@person_id", personId));

                if (!providers.Any())
                    parms.Add(new SmartParam("@provider_id", providerId));

                using (var appointmentsData = new SmartDataTable(sql, datbase, parms.ToArray()))
                {
                    return new EntityHelper<ProviderAppointment>(appointmentsData);
                }
            }
	    }

        private static string GetResourceAppointmentsSelectFrom(bool ehrDetailOverride, bool share, bool nolock)
	    {
	        var noLockHint = (nolock ? " WITH(NOLOCK)" : string.Empty);
            var sqlCommand = "SELECT a.appt_id, e.event_id, a.appt_date, a.begintime, a.endtime, a.duration, a.cancel_ind, ";

            // With the override, a.details and e.event come back under their own names. Without it
            // the columns swap: e.event is aliased as details and a.description as event, so the
            // mapped fields take their text from different columns.
            if (ehrDetailOverride)
                sqlCommand += "a.details, e.event, ";
            else
                sqlCommand += "e.event details, a.description event, ";

	        sqlCommand += "a.workflow_room, a.workflow_status, p.last_name, p.first_name, p.date_of_birth, p.middle_name, p.person_id, p.address_line_1, p.address_line_2, p.city, p.sex person_gender, p.state, p.zip, p.home_phone, p.day_phone, p.image_id, r.resource_id, r.description, a.rendering_provider_id, a.location_id, pt.privacy_level, l.location_name ";

            if (share)
                sqlCommand += ", x.incl_ind, x.excl_ind ";

            // The {0} placeholder puts the same hint, or nothing, after every table alias in the
            // join chain.
            sqlCommand += string.Format("FROM appointments a{0} " +
                                        "INNER JOIN appointment_members am{0} ON (a.appt_id = am.appt_id) AND (a.appt_date = am.appt_date) AND (a.practice_id = am.practice_id) " +
                                        "INNER JOIN resources r{0} ON (am.resource_id = r.resource_id) AND (am.practice_id = r.practice_id) " +
                                        "INNER JOIN events e{0} ON (a.event_id = e.event_id) AND (a.practice_id = e.practice_id) " +
                                        "INNER JOIN location_mstr l{0} ON (a.location_id = l.location_id)  " +
                                        "INNER JOIN person p{0} ON (a.person_id = p.person_id) LEFT OUTER JOIN patient pt{0} ON (a.practice_id = pt.practice_id) AND (a.person_id = pt.person_id) ", noLockHint);

	        // The filter join compares x.enterprise_id with the @enterprise_id parameter, not with
	        // an appointment column.
	        if (share)
	            sqlCommand += string.Format("LEFT OUTER JOIN user_person_filter x{0} ON (x.enterprise_id = @enterprise_id) AND (x.practice_id = a.practice_id) AND (x.person_id = a.person_id) AND (x.user_id = @user_id) ", noLockHint);

	        return sqlCommand;
	    }

	    /// <summary>
	    /// Builds the resource filter. One id gives "(am.resource_id = 'X' )", and several give
	    /// "am.resource_id IN ('X','Y') ". The sequence is enumerated by Count, First and foreach.
	    /// An empty sequence would produce "IN () ", so callers check for empty first.
	    /// </summary>
	    private static string GetResourceInClause(IEnumerable<Guid> resources)
	    {
	        if (resources.Count() == 1)
	            return string.Format("(am.resource_id = '{0}' )", resources.First());

            var resourceIds = string.Empty;
            var index = 0;

            foreach (var resource in resources)
            {
                if (index == 0)
                    resourceIds = "'" + resource + "'";
                else
                    resourceIds = resourceIds + ",'" + resource + "'";

                index++;
            }

            resourceIds = "am.resource_id IN (" + resourceIds + ") ";

            return resourceIds;
	    }

        /// <summary>
        /// Formats only the date part as yyyyMMdd; month 3, day 5 ends in "0305", and the time of
        /// day is dropped.
        /// </summary>
        public static string ToShortDateString(DateTime date)
		{
			return date.ToString("yyyyMMdd");
		}

        /// <summary>
        /// Gets resource appointments.
        /// </summary>
        /// <param name="resources">Resources</param>
        /// <param name="startDate">Start date</param>
        /// <param name="endDate">End date</param>
        /// <param name="ehrDetailOverride">EHR Detail Override flag</param>
        /// <param name="showCancelled">Include cancelled appointments</param>
        /// <returns>Appointments</returns>
        public IEnumerable<Appt> GetResourceAppointmentsByRange(IEnumerable<Guid> resources, DateTime startDate, DateTime endDate, bool ehrDetailOverride, bool showCancelled)
	    {
	        // Also guards GetResourceInClause, which has no valid output for an empty sequence.
	        if ((null == resources) || (!resources.Any()))
                return new List<Appt>();

	        var resourceSql = GetResourceInClause(resources);

	        using (var database = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
	        {
	            // Decides whether the SELECT/FROM builder adds the user filter join and whether
	            // the two filter parameters are bound below.
	            var patientFilterCheck = (UserFilterHelper.GetPatientShareType(Session.EnterpriseId, Session.PracticeId, Session.UserId) != PatientShareType.None);

                var sqlCommand = GetResourceAppointmentsSelectFrom(ehrDetailOverride, patientFilterCheck, true);

                // Rows with a null appt_type are kept explicitly; only the value 'D' is excluded.
                sqlCommand += "WHERE (a.practice_id = @practice_id) AND (a.appt_type IS NULL OR a.appt_type <> 'D') ";

	            if (!showCancelled)
	                sqlCommand += "AND (a.cancel_ind = 'N') ";

	            // The bounds compare appt_date against yyyyMMdd literals, so whole days are
	            // inclusive at both ends and any time in the inputs is ignored.
	            var sStartDate = ToShortDateString(startDate);
	            var sEndDate = ToShortDateString(endDate);

	            sqlCommand += "AND (a.appt_date >= '" + sStartDate + "') AND (a.appt_date <= '" + sEndDate + "') " +
                              "AND (a.person_id IS NOT NULL) AND (a.delete_ind = 'N') AND " + resourceSql;

	            // Sorts the newest date first, then by begin time ascending within each day.
	            sqlCommand += "ORDER BY a.appt_date DESC, a.begintime";

	            var parms = new List<SmartParam>();

	            // Bound only in this case because only the share version of the FROM clause
	            // references these two parameters.
	            if (patientFilterCheck)
	            {
	                parms.Add(new SmartParam("@enterprise_id", Session.EnterpriseId));
	                parms.Add(new SmartParam("@user_id", Session.UserId));
	            }

                parms.Add(new SmartParam("@practice_id", Session.PracticeId));

                using (var appointmentsData = new SmartDataTable(sqlCommand, database, parms.ToArray()))
                {
                    return new EntityHelper<Appt>(appointmentsData);
                }
            }
	    }

	    [OperationBehavior(TransactionScopeRequired = false)]
	    public IEnumerable<Guid> GetUserProviders()
	    {
	        // Each preference entry is split on spaces, and every token longer than one character
	        // is parsed as a Guid; a token that is not a Guid makes new Guid throw a
	        // FormatException. For the entry "A B" with two Guid strings, the result gets two ids.
	        // Duplicates across entries are kept.
	        var userProviderPreferenceSetting = PreferenceHelper.GetUserPreferences<string>("ApptProviders", Session.EnterpriseId, Session.PracticeId, Session.UserId);

	        var uniqueIds = new List<Guid>();

	        foreach (var pp in userProviderPreferenceSetting)
	        {
	            uniqueIds.AddRange(from line in pp.Split(' ')
	                where !string.IsNullOrEmpty(line) && line.Length > 1
	                select new Guid(line));
	        }

	        return uniqueIds;
	    }

	    [OperationBehavior(TransactionScopeRequired = false)]
	    public IEnumerable<Guid> GetUserResources()
	    {
	        // Same parsing as GetUserProviders, applied to the resource preference instead.
	        var userResourcePreferenceSetting = PreferenceHelper.GetUserPreferences<string>("ApptResources", Session.EnterpriseId, Session.PracticeId, Session.UserId);

	        var uniqueIds = new List<Guid>();

	        foreach (var pp in userResourcePreferenceSetting)
	        {
	            uniqueIds.AddRange(from line in pp.Split(' ')
	                where !string.IsNullOrEmpty(line) && line.Length > 1
	                select new Guid(line));
	        }

	        return uniqueIds;
	    }

        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<Guid> GetUserResourceForCurrentProvider(Guid providerId)
        {
            // Returns at most one id: the resource_id of the first row whose phys_id equals
            // providerId. The query has no ORDER BY, so when several rows match, the database
            // decides which comes first. No match gives an empty list.
            var uniqueIds = new List<Guid>();

            using (var database = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                var dt = new SmartDataTable("SELECT resource_id FROM resources WHERE phys_id = @providerId",
                    database, new SmartParam("@providerId", providerId));

                if (dt.Count > 0)
                    uniqueIds.Add(dt[0]["resource_id"].GetSysGuidSafe());
            }

            return uniqueIds;
        }

        [OperationBehavior(TransactionScopeRequired = false)]
        public Dictionary<string, string> GetStatusColorMap()
        {
            var colorMap = new Dictionary<string, string>();
            // Reads the color map with -1 in the user position instead of Session.UserId. Each
            // entry is split on '|'. The key is trimmed and upper-cased, and the value trimmed:
            // "arrived | Green" maps "ARRIVED" to "Green". Entries without '|' are skipped, parts
            // after the second are ignored, and a repeated key keeps the last value.
            var statusColorMapPreferenceSetting = PreferenceHelper.GetUserPreferences<string>("ApptColorMap", Session.EnterpriseId, Session.PracticeId, -1);

            foreach (var sc in statusColorMapPreferenceSetting)
            {
                var line = sc.Split('|');
                if (line.Length > 1) colorMap[line[0].Trim().ToUpper()] = line[1].Trim();
            }

            return colorMap;
        }

        [OperationBehavior(TransactionScopeRequired = false)]
        public Contract.Appointments.Appointment ConvertProviderAppointment(ProviderAppointment appt)
        {
            // Copies the row into the general Appointment contract. Duration is fixed at 0,
            // DisplayColorString at empty and Restricted at false. Cancelled is true whenever
            // DateCancelled differs from DateTime.MinValue. ResourceDescription takes the provider
            // description.
            return new Contract.Appointments.Appointment
            {
                UniqueId = appt.UniqueId,

                PersonId = appt.PersonId,
                ApptDate = appt.ApptDate,
                Duration = 0,
                PersonLastName = appt.PersonLastName,
                PersonFirstName = appt.PersonFirstName,
                PersonMiddleName = appt.PersonMiddleName,
                PersonDateOfBirth = appt.PersonDateOfBirth,
                Reason = appt.Reason,
                Subject = appt.Subject,
                Room = appt.Room,
                Status = appt.Status,
                DisplayColorString = string.Empty,
                PrivacyLevel = appt.PrivacyLevel,
                IncludeInd = appt.IncludeInd,
                ExcludeInd = appt.ExcludeInd,
                Cancelled = appt.DateCancelled != DateTime.MinValue,
                Restricted = false,
                ResourceDescription = appt.ProviderDescription,
                LocationId = appt.LocationId,
                Location = appt.Location
            };
        }

        [OperationBehavior(TransactionScopeRequired = false)]
        public Contract.Tablet.Appointments.Appointment ConvertProviderAppointmentForTablet(ProviderAppointment appt)
        {
            // Same mapping as ConvertProviderAppointment, plus PersonGender. Among the provider
            // queries here, only GetProviderAppointmentsByRange selects person_gender.
            return new Contract.Tablet.Appointments.Appointment
            {
                UniqueId = appt.UniqueId,

                PersonId = appt.PersonId,
                ApptDate = appt.ApptDate,
                Duration = 0,
                PersonLastName = appt.PersonLastName,
                PersonFirstName = appt.PersonFirstName,
                PersonMiddleName = appt.PersonMiddleName,
                PersonDateOfBirth = appt.PersonDateOfBirth,
                Reason = appt.Reason,
                Subject = appt.Subject,
                Room = appt.Room,
                Status = appt.Status,
                DisplayColorString = string.Empty,
                PrivacyLevel = appt.PrivacyLevel,
                IncludeInd = appt.IncludeInd,
                ExcludeInd = appt.ExcludeInd,
                Cancelled = appt.DateCancelled != DateTime.MinValue,
                Restricted = false,
                ResourceDescription = appt.ProviderDescription,
                LocationId = appt.LocationId,
                Location = appt.Location,
                PersonGender = appt.PersonGender
            };
        }

        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<PracticeProvider> GetPracticeProviders()
        {
            // Lists the attending, non-deleted providers of the session practice, sorted by last,
            // first and middle name. DISTINCT collapses repeated joins for the same provider.
            var providers = new List<PracticeProvider>();

            using (var db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                var parms = new List<SmartParam> {new SmartParam("@x_practiceId", Session.PracticeId)};

                using (var sdr = new SmartDataReader(
                                " SELECT DISTINCT pp.provider_id, pm.last_name, pm.first_name, pm.middle_name, pm.degree " + 
                                " FROM provider_practice_mstr pp " + 
                                " INNER JOIN provider_mstr pm ON pp.provider_id = pm.provider_id " + 
                                " WHERE pp.practice_id = @x_practiceId AND pp.attending_ind = 'Y' AND pp.delete_ind = 'N' AND pm.delete_ind = 'N' " + 
                                " ORDER BY pm.last_name, pm.first_name, pm.middle_name ", db, parms.ToArray()))
                {
                    // read results
                    while (sdr.Read())
                    {
                        // Each name part carries its own separator and is dropped with it when
                        // null. Degree "MD", last "Last", first "First" and no middle give "MD
                        // Last, First " with a trailing space. A null id becomes Guid.Empty.
                        var item = new PracticeProvider()
                        {
                            ProviderId = sdr["provider_id"].IsDBNull ? Guid.Empty : sdr["provider_id"].GetSysGuidSafe(),
                            Description = (sdr["degree"].IsDBNull ? string.Empty : sdr["degree"].GetString() + " ") + (sdr["last_name"].IsDBNull ? string.Empty : sdr["last_name"].GetString() + ", ") + (sdr["first_name"].IsDBNull ? string.Empty : sdr["first_name"].GetString() + " ") + (sdr["middle_name"].IsDBNull ? string.Empty : sdr["middle_name"].GetString())
                        };

                        providers.Add(item);
                    }
                }
            }

            return providers;
        }

        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<PracticeProvider> GetPracticeResources()
        {
            // Returns the practice's non-deleted resources in the PracticeProvider shape, sorted
            // by description. ProviderId holds the resource_id, and a null description becomes an
            // empty string.
            var resources = new List<PracticeProvider>();

            using (var db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                var parms = new List<SmartParam> {new SmartParam("@x_practiceId", Session.PracticeId)};

                using (var sdr = new SmartDataReader(
                                " SELECT r.phys_id, r.description, r.resource_id " + 
                                " FROM resources r " +
                                " WHERE r.practice_id = @x_practiceId AND r.delete_ind = 'N' " +
                                " ORDER BY r.description ", db, parms.ToArray()))
                {
                    // read results
                    while (sdr.Read())
                    {
                        var item = new PracticeProvider()
                        {
                            ProviderId = sdr["resource_id"].IsDBNull ? Guid.Empty : sdr["resource_id"].GetSysGuidSafe(),
                            Description = sdr["description"].IsDBNull ? string.Empty : sdr["description"].GetString()
                        };

                        resources.Add(item);
                    }
                }
            }

            return resources;
        }
	}
}

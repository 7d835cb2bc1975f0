/*
 * Returns appointment lists for the signed-in mobile session along two paths. The resource path
 * reads appointments through IAppointmentsDataAccess and finishes them in NormalizeAppointments,
 * which takes status colors from user preferences and rebuilds ApptDate from short date and time
 * strings. The provider path reads through IAppointmentsDataAccessMobile and finishes them in
 * NormalizeProviderAppointments, which takes colors from that service's status map. Both paths set
 * each appointment's Restricted flag through IsPatientRestricted, which uses the cached user and
 * the session's patient share type. The session supplies the practice, enterprise, user and
 * provider ids, and each data-access service is created and disposed within a single call.
 */
#region Namespace Imports

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using GalraNo.Contract.Appointments;
using GalraNo.Contract.Mobile;
using GalraNo.Contract.Mobile.Appointments;
using GalraNo.DataAccess.Appointments;
using GalraNo.DataAccess.Mobile.Appointments;
using GalraNo.DataAccess.UserPreferences;
using GalraNo.iFX.Cache;
using GalraNo.iFX.Contract;
using RenvoVo.Server;

#endregion

namespace GalraNo.Engine.Mobile.Appointments
{
	/// <summary>
	/// Provides methods to access Appointment SOAP methods.
	/// </summary>
	[InProcServiceBehavior]
	[IxlaTra]
	public class AppointmentsEngine : InProcServiceBase, IAppointmentsEngine
	{
		#region Constants

		/// <summary>
		/// Key of the user preference that GetStatusColors reads; each stored value is expected to
		/// hold a status and a color separated by '|'.
		/// </summary>
		internal static string AppointmentStatusColorMapPref = "ApptColorMap";
		#endregion

		/// <summary>
		/// Releases resources held by the engine.
		/// </summary>
		public void Dispose()
		{
		}

		/// <summary>
		/// Get Appointments
		/// </summary>
		/// <param name="onlyForCurrentProvider"> only for current provider</param>
		/// <param name="startDate">start date</param>
		/// <param name="stopDate">stop date</param>
		/// <param name="showCancelled">show cancelled</param>
		/// <param name="stafs"> stafs</param>
		/// <returns>list of Appointment</returns>
		public IEnumerable<Appointment> GetAppointmentsByResource(bool onlyForCurrentProvider, DateTime startDate,
			DateTime stopDate,
			bool showCancelled, IEnumerable<Guid> stafs = null)
		{
			List<Appointment> apptList;
			// When onlyForCurrentProvider is true, stafs is ignored and the current provider's
			// user resources are queried instead; otherwise stafs is passed on as given, including
			// null.
			IEnumerable<Guid> curStafs = onlyForCurrentProvider ? GetResources() : stafs;
            
			using (var dataAccess = CreateService<IAppointmentsDataAccess>())
			{
				// Check for cobranded practice.
				PracticePreference practicePreference = PreferenceCache.Groups.Practice.SingleOrDefault(
					p => p.PracticeId == this.Session.PracticeId);
				// Cobranding is on only when the session's practice has a preference entry with
				// EnableCobranding set; a missing entry means false, and SingleOrDefault throws if
				// more than one entry matches the practice.
				bool cobranded = practicePreference != null &&
				                                  practicePreference.Preference<bool>(PracticePreferenceKey.EnableCobranding);

				var shortStartDate = GalraNo.DataAccess.Appointments.ApptsDAConverter.ToShortDateString(startDate);
				var shortStopDate = GalraNo.DataAccess.Appointments.ApptsDAConverter.ToShortDateString(stopDate);

				// When both dates convert to the same short date string, only startDate goes to
				// the single-day query and stopDate is not used; any other pair takes the range
				// query.
				if (shortStartDate == shortStopDate)
				{
					apptList = dataAccess.GetAppointments(curStafs, startDate, cobranded, showCancelled).ToList();
				}
				else
				{
					apptList = dataAccess.GetAppointmentsInRange(curStafs, startDate, stopDate, cobranded, showCancelled).ToList();
				}
			}

			// Runs after the data-access service is disposed and changes the appointments in
			// place, so the returned list is the normalized one.
			NormalizeAppointments(apptList);

			return apptList;
		}

		/// <summary>
		/// Get Next & Last Appointments
		/// </summary>
		/// <param name="onlyForCurrentProvider">only for current provider</param>
		/// <param name="personId">person id</param>
		/// <param name="showCancelled">show cancelled</param>
		/// <param name="stafs">stafs</param>
		/// <returns>list of Appointment</returns>
		public IEnumerable<Appointment> GetNextAndLastAppointmentsByResource(bool onlyForCurrentProvider,
			Guid personId, bool showCancelled, IEnumerable<Guid> stafs)
		{
			IEnumerable<Guid> curStafs = onlyForCurrentProvider ? GetResources() : stafs;
			List<Appointment> apptList;

			using (var audits = CreateService<IAppointmentsDataAccess>())
			{
				// Check for cobranded practice.
				PracticePreference practicePreference = PreferenceCache.Groups.Practice.SingleOrDefault(
					p => p.PracticeId == this.Session.PracticeId);
				bool cobranded = practicePreference != null &&
																  practicePreference.Preference<bool>(PracticePreferenceKey.EnableCobranding);

				apptList = audits.GetNextAndLastAppointments(curStafs, personId, cobranded, showCancelled).ToList();
			}
			// Rows that share a UniqueId are reduced to one, but only when the caller's staff list
			// was used and more than one row came back.
			if (!onlyForCurrentProvider && apptList.Count > 1)
			{
				// GroupBy reads the whole list when the foreach starts, so the RemoveAll and Add
				// calls inside the loop do not change the groups being iterated.
				var recurringAppt = from a in apptList group a by a.UniqueId into grp where grp.Count() > 1 select grp;
				IEnumerable<Guid> providerResource = GetResources();
				foreach (var dup in recurringAppt)
				{
					// A row on one of the current provider's resources wins; otherwise the first
					// row with that UniqueId is kept. For example, rows A on res1 and A on res2,
					// where res2 belongs to the provider, leave only A on res2, appended at the
					// end of the list.
					var current = apptList.FirstOrDefault(a => a.UniqueId == dup.Key && providerResource.Contains(a.ResourceId)) ??
					              apptList.FirstOrDefault(a => a.UniqueId == dup.Key);
					apptList.RemoveAll(a => a.UniqueId == dup.Key);
					apptList.Add(current);
				}
			}

			NormalizeAppointments(apptList);
            
			return apptList;
		}
        
		/// <summary>
		/// Get Appointments of the current provider
		/// </summary>
		/// <param name="onlyForCurrentProvider">only For Current Provider</param>
		/// <param name="appointmentDate">appointment Date</param>
		/// <param name="showCancelled">show cancelled</param>
		/// <param name="stafs">staffs list</param>
		/// <returns><see cref="List{Appointment}"/></returns>
		public IEnumerable<Appointment> GetAppointmentsByProvider(bool onlyForCurrentProvider, DateTime appointmentDate, bool showCancelled,
			IEnumerable<Guid> stafs = null)
		{
			List<Appointment> appointmentList;
			// The provider id from the mobile context goes to the query with stafs and the flag,
			// leaving the data-access layer to apply onlyForCurrentProvider; stafs may be null.
			Guid providerId = this.Session.GetContext<MobileContext>().ProviderId;
			using (var dataAccess = CreateService<IAppointmentsDataAccessMobile>())
			{
				var providerIds = stafs;
				IEnumerable<ProviderAppointment> providerAppts = dataAccess.GetProviderAppointments(providerIds, providerId,
					appointmentDate, showCancelled, onlyForCurrentProvider).ToList();
				appointmentList = NormalizeProviderAppointments(providerAppts, dataAccess);
			}
			return appointmentList;
		}

		/// <summary>
		/// Get Next & Last Appointments of the current provider
		/// </summary>
		/// <param name="onlyForCurrentProvider">only For Current Provider</param>
		/// <param name="personId">person id</param>
		/// <param name="showCancelled">show cancelled</param>
		/// <returns><see cref="List{Appointment}"/></returns>
		public IEnumerable<Appointment> GetNextAndLastAppointmentsByProvider(bool onlyForCurrentProvider, Guid personId,
			bool showCancelled)
		{
			List<Appointment> appointmentList;
			Guid providerId = this.Session.GetContext<MobileContext>().ProviderId;
			using (var dataAccess = CreateService<IAppointmentsDataAccessMobile>())
			{
				// Unlike GetAppointmentsByProvider, the candidate providers are not taken from the
				// caller but built from the cached attending providers of the session's enterprise
				// and practice.
				var providerIds = GetProvidersByEnterprise(this.Session.EnterpriseId, this.Session.PracticeId);
				IEnumerable<ProviderAppointment> providerAppts = dataAccess.GetNextAndLastProviderAppointments(providerIds,
					providerId,
					personId, showCancelled, onlyForCurrentProvider).ToList();
				appointmentList = NormalizeProviderAppointments(providerAppts, dataAccess);
			}
			return appointmentList;
		}

		/// <summary>
		/// Check if a given privacy level is restricted.
		/// </summary>
		/// <param name="privacyLevel">int</param>
		/// <param name="includeInd">string</param>
		/// <param name="excludeInd">string</param>
		/// <returns>bool</returns>
		public bool IsPatientRestricted(int privacyLevel, string includeInd, string excludeInd)
		{
			// Only an exact "Y" counts as set; null, "y" or "N" all give false.
			bool excludeIndicator = excludeInd == "Y";

			// always disallow viewing of records with a more restrictive privacy level.
			User user = ListCache.Lists.Users.SingleOrDefault(u => u.UserId == this.Session.UserId);
			// The privacy level is checked before the share type, so a level above the user's,
			// such as 3 against a user at 2, is restricted whatever the indicators say; if the
			// user is not in the cache, this check is skipped.
			if (user != null && privacyLevel > user.PrivacyLevel)
				return true;

			PatientShareType pst = UserFilterHelper.GetPatientShareType(this.Session.EnterpriseId, this.Session.PracticeId,
				this.Session.UserId);
			// None and any unlisted share type fall through to not restricted. Include types
			// restrict unless includeInd is "Y" and excludeInd is not, so "Y" and "N" give false
			// while a null includeInd gives true. ExcludeProviders restricts only when excludeInd
			// is "Y".
			switch (pst)
			{
				case PatientShareType.None:
					break;
				case PatientShareType.IncludeProviders:
				case PatientShareType.BothStaffAndProvider:
					return excludeIndicator || includeInd != "Y";
				case PatientShareType.ExcludeProviders:
					return excludeIndicator;
			}

			return false;
		}

		/// <summary>
		/// Space Cadet Mobile has the ability to show an appointment's status in 
		/// a color box.
		/// </summary>
		/// <returns>list of StatusColor</returns>
		public IEnumerable<StatusColor> GetStatusColors()
		{
			IEnumerable<string> preferences;
			using (var preferenceDA = CreateService<IUserPreferencesDataAccess>())
			{
				preferences = preferenceDA.GetValues(AppointmentStatusColorMapPref, -1, true);
			}

			// Empty values are dropped, and a value needs at least two non-empty parts after
			// splitting on '|'; parts after the second are ignored. For example, " Arrived | Green
			// " becomes Status "Arrived" and Color "Green", and "Arrived|" is skipped.
			return preferences.Where(value => !string.IsNullOrEmpty(value))
				.Select(value => value.Split('|'))
				.Where(keyValue => keyValue.Length > 1 && !string.IsNullOrEmpty(keyValue[0]) && !string.IsNullOrEmpty(keyValue[1]))
				.Select(keyValue => new StatusColor {Status = keyValue[0].Trim(), Color = keyValue[1].Trim()})
				.ToList();
		}

		/// <summary>
		/// Get providers information by enterprise and practice
		/// </summary>
		/// <param name="enterpriseId">enterprise</param>
		/// <param name="practiceId">practice</param>
		/// <returns>list of Guid</returns>
		private static IEnumerable<Guid> GetProvidersByEnterprise(string enterpriseId, string practiceId)
		{
			// Keeps only attending, non-deleted practice mappings to non-deleted providers,
			// ordered by name and degree; ToArray runs the cache join once, here.
			var providers = (from ppm in ListCache.Lists.ProviderPractices
				join p in ListCache.Lists.Providers on ppm.ProviderId equals p.ProviderId
				where ppm.EnterpriseId == enterpriseId && ppm.PracticeId == practiceId && ppm.AttendingIndicator &&
				      !ppm.DeleteIndicator && !p.DeleteInd
				orderby p.LastName, p.FirstName, p.MiddleName, p.Degree
				select p.ProviderId).ToArray();
			return providers;
		}

		private IEnumerable<Guid> GetResources()
		{
			IEnumerable<Guid> resList;

			using (var audits = CreateService<IAppointmentsDataAccessMobile>())
			{
				// Resources are looked up by the mobile context's provider id, the same id the
				// provider-based queries use.
				resList = audits.GetUserResourceForCurrentProvider(this.Session.GetContext<MobileContext>().ProviderId);
			}

			return resList;
		}

		/// <summary>
		/// Normalize provider Appointment List
		/// </summary>
		/// <param name="providerAppts">provider appointment list</param>
		/// <param name="appointmentsDataAccessMobile">Appointment data accesss</param>
		/// <returns><see cref="Appointment"/></returns>
		private List<Appointment> NormalizeProviderAppointments(IEnumerable<ProviderAppointment> providerAppts,
			IAppointmentsDataAccessMobile appointmentsDataAccessMobile)
		{
			Dictionary<string, string> statusColorMapDictionary = null;
			// The color map is fetched only when there are appointments; with an empty list it
			// stays null, and the coloring below is skipped.
			if (providerAppts.Any())
			{
				statusColorMapDictionary = appointmentsDataAccessMobile.GetStatusColorMap();
			}
			var apptList =
				providerAppts.Select(appointmentsDataAccessMobile.ConvertProviderAppointment).ToList();

			foreach (Appointment item in apptList)
			{
				item.Restricted = IsPatientRestricted(item.PrivacyLevel, item.IncludeInd, item.ExcludeInd);
				// The status is uppercased before the lookup, so a map keyed in uppercase matches
				// any casing of the status; a status with no entry leaves DisplayColorString as it
				// was.
				if (item.Status != null && statusColorMapDictionary != null && statusColorMapDictionary.ContainsKey(item.Status.ToUpper()))
				{
					item.DisplayColorString = statusColorMapDictionary[item.Status.ToUpper()];
				}
			}

			return apptList;
		}

		/// <summary>
		/// Normalize appointment list
		/// </summary>
		/// <param name="apptList">Appointment list</param>
		[SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", MessageId="System.Int32.Parse(System.String)")]    
		private void NormalizeAppointments(List<Appointment> apptList)
		{
			// Colors are read once per call and only for a non-empty list, instead of once per
			// appointment.
			List<StatusColor> statusColorList = null;
			if (apptList.Count > 0)
			{
				statusColorList = GetStatusColors().ToList();
			}
			foreach (Appointment appt in apptList)
			{
				appt.Restricted = IsPatientRestricted(appt.PrivacyLevel, appt.IncludeInd, appt.ExcludeInd);
				// A cancelled appointment has its stored status replaced before the color lookup,
				// so a preference entry for "Cancelled" in any casing colors it.
				if (appt.Cancelled)
				{
					appt.Status = "Cancelled";
				}

				if (appt.Status != null && statusColorList != null)
				{
					// Both sides are uppercased, so the match ignores case; when several
					// preference entries share a status, the first one wins.
					var triple = statusColorList.FirstOrDefault(sc => sc.Status.ToUpper()==appt.Status.ToUpper());
					if (triple != null)
					{
						appt.DisplayColorString = triple.Color;
					}
				}
				// ApptDate is rebuilt only when the trimmed short date has 8 characters and the
				// trimmed begin time has 4; otherwise it keeps its loaded value. For example, a
				// begin time of "0930" gives hour 9 and minute 30, and non-digit characters make
				// int.Parse throw.
				if (appt.ApptDateShort != null && appt.ApptDateShort.Trim().Length == 8 &&
				    appt.BeginTime != null && appt.BeginTime.Trim().Length == 4)
				{
					appt.ApptDate = new DateTime(int.Parse(appt.ApptDateShort.Substring(0, 4)),
						int.Parse(appt.ApptDateShort.Substring(4, 2)),
						int.Parse(appt.ApptDateShort.Substring(6, 2)),
						int.Parse(appt.BeginTime.Substring(0, 2)),
						int.Parse(appt.BeginTime.Substring(2, 2)), 0);
				}
			}
		}
	}
}

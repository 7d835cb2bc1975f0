/*
 * Builds tablet appointment lists for the session user, either by scheduling resource or by
 * provider, and marks each appointment with a privacy flag and a display color. Both list methods
 * read rows inside disposable data-access services and then loop over the results calling
 * IsPatientRestricted. The resource path takes its colors from GetStatusColors, and the provider
 * path takes them from a data-access map; both match statuses in upper case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalraNo.Contract.Appointments;
using GalraNo.Contract.Mobile;
using GalraNo.Contract.Tablet.Appointments;
using GalraNo.DataAccess.Appointments;
using GalraNo.DataAccess.Mobile.Appointments;
using GalraNo.DataAccess.UserPreferences;
using GalraNo.iFX.Cache;
using RenvoVo.Server;
using Appointment = GalraNo.Contract.Tablet.Appointments.Appointment;

namespace GalraNo.Engine.Tablet.Appointments
{
    [InProcServiceBehavior]
    [IxlaTra]
    public class AppointmentsEngine : InProcServiceBase, IAppointmentsEngine
    {
        /// <summary>
        /// Preference key for the values that GetStatusColors splits on '|' into status and color.
        /// </summary>
        internal static string AppointmentStatusColorMapPref = "ApptColorMap";

        public void Dispose()
        {
        }

        #region New Get Appointments
        public IEnumerable<Appointment> GetAppointmentsByResource(bool onlyForCurrentProvider, DateTime startDate, DateTime stopDate, bool showCancelled)
        {
            IEnumerable<Guid> resources;
            List<Appointment> appointments;
            using (IAppointmentsDataAccessMobile dataAccess = CreateService<IAppointmentsDataAccessMobile>())
            {
                // True narrows the resources to those of the session provider; false uses every
                // resource of the user.
                resources = !onlyForCurrentProvider ? dataAccess.GetUserResources() : dataAccess.GetUserResourceForCurrentProvider(Session.GetContext<MobileContext>().ProviderId);
                using (var da = CreateService<IAppointmentsDataAccess>())
                {
                    var practPrefList = PreferenceCache.Groups.Practice;
                    // With no cached preference for the session practice, past appointments stay
                    // hidden; more than one match makes SingleOrDefault throw.
                    var practPref = practPrefList.SingleOrDefault(p => p.PracticeId == Session.PracticeId);
                    bool isShowPastAppt = practPref != null ? practPref.Preference<bool>(PracticePreferenceKey.ShowPastAppts) : false;
                    appointments = dataAccess.GetResourceAppointmentsByRange(resources, startDate, stopDate, isShowPastAppt, showCancelled).ToList();
                }
            }
            List<StatusColor> apptColors = null;
            // The color preferences are read only when at least one appointment came back.
            if (appointments.Count > 0)
                apptColors = GetStatusColors().ToList();
            foreach (Appointment appt in appointments)
            {
                appt.Restricted = IsPatientRestricted(appt.PrivacyLevel, appt.IncludeInd, appt.ExcludeInd);
                if (appt.Status != null && apptColors != null)
                {
                    // The first status that matches wins; an unmatched status leaves
                    // DisplayColorString untouched.
                    StatusColor statusColor = apptColors.FirstOrDefault(
                        sc => sc.Status.ToUpper() == appt.Status.ToUpper());
                    if (statusColor != null)
                        appt.DisplayColorString = statusColor.Color;
                }

                // ApptDate is rebuilt only when ApptDateShort trims to 8 characters and BeginTime
                // to 4. The first four characters are the year, then two for month and two for
                // day; BeginTime gives hours then minutes, and seconds are 0. Non-digits make
                // Int32.Parse throw.
                if (appt.ApptDateShort != null && appt.ApptDateShort.Trim().Length == 8 && appt.BeginTime != null && appt.BeginTime.Trim().Length == 4)
                    appt.ApptDate = new DateTime(Int32.Parse(appt.ApptDateShort.Substring(0, 4)),
                        Int32.Parse(appt.ApptDateShort.Substring(4, 2)),
                        Int32.Parse(appt.ApptDateShort.Substring(6, 2)),
                        Int32.Parse(appt.BeginTime.Substring(0, 2)),
                        Int32.Parse(appt.BeginTime.Substring(2, 2)),
                        0);
            }
            return appointments;
        }


        public IEnumerable<Appointment> GetAppointmentsByProvider(bool onlyForCurrentProvider, DateTime startDate, DateTime stopDate, bool showCancelled)
        {
            // This provider id is passed along with onlyForCurrentProvider to the range query.
            Guid providerId = Session.GetContext<MobileContext>().ProviderId;
            Dictionary<string, string> apptColors = null;

            List<Appointment> appointments;
            using (IAppointmentsDataAccessMobile da = CreateService<IAppointmentsDataAccessMobile>())
            {
                var userProviders = da.GetUserProviders();
                var providerAppointments = da.GetProviderAppointmentsByRange(userProviders, providerId, startDate, stopDate, showCancelled, onlyForCurrentProvider).ToList();
                // The map is fetched only when some appointment exists; its keys are looked up
                // with upper-cased statuses below.
                if (providerAppointments.Any())
                    apptColors = da.GetStatusColorMap();
                appointments = providerAppointments.Select(da.ConvertProviderAppointmentForTablet).ToList();
            }

            foreach (Appointment appt in appointments)
            {
                appt.Restricted = IsPatientRestricted(appt.PrivacyLevel, appt.IncludeInd, appt.ExcludeInd);
                // ContainsKey guards the indexer, so a status missing from the map leaves the
                // color unset.
                if (appt.Status != null && apptColors != null && apptColors.ContainsKey(appt.Status.ToUpper()))
                    appt.DisplayColorString = apptColors[appt.Status.ToUpper()];
            }

            return appointments;
        }
        #endregion

        /// <summary>
        /// Returns true at once if privacyLevel exceeds the session user's level; that check is
        /// skipped when the user is not in the cache. After that, the share type decides. Cpf or
        /// Patient restrict unless includeInd is "Y" and excludeInd is not "Y". Ssn restricts only
        /// when excludeInd is "Y". Any other type never restricts. For example, level 3 for a
        /// level-2 user returns true.
        /// </summary>
        public bool IsPatientRestricted(int privacyLevel, string includeInd, string excludeInd)
        {
            User user = ListCache.Lists.Users.SingleOrDefault(u => u.UserId == Session.UserId);
            if (user != null && privacyLevel > user.PrivacyLevel)
                return true;

            bool excluded = excludeInd == "Y";

            var patientShareType = UserFilterHelper.GetPatientShareType(Session.EnterpriseId, Session.PracticeId, Session.UserId);
            if (patientShareType != PatientShareType.None)
            {
                switch (patientShareType)
                {
                    case PatientShareType.Cpf:
                    case PatientShareType.Patient:
                        return excluded || includeInd != "Y";
                    case PatientShareType.Ssn:
                        return excluded;
                }
            }
            return false;
        }

        /// <summary>
        /// Keeps only the values whose first two '|'-separated parts are non-empty, trims both
        /// parts, and ignores any further parts; " Arrived | Green " yields Arrived/Green.
        /// </summary>
        public IEnumerable<StatusColor> GetStatusColors()
        {
            IEnumerable<string> resourceStatusColors;

            using (var da = CreateService<IUserPreferencesDataAccess>())
            {
                resourceStatusColors = da.GetValues(AppointmentStatusColorMapPref, -1, true);
            }

            IEnumerable<StatusColor> listStatusColor = resourceStatusColors
               .Where(value => !string.IsNullOrEmpty(value))
               .Select(value => value.Split('|'))
               .Where(keyValue => keyValue.Length > 1 && !string.IsNullOrEmpty(keyValue[0]) && !string.IsNullOrEmpty(keyValue[1]))
               .Select(keyValue => new StatusColor { Status = keyValue[0].Trim(), Color = keyValue[1].Trim() });

            return listStatusColor.ToList();
        }
    }
}

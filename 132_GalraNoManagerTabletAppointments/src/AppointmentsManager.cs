/*
 * Returns a user's appointments for a date range, but only if the session user has the tablet
 * schedule-access permission. It reads a practice preference and user preferences to choose
 * between resource-based and provider-based retrieval. The query itself goes to an engine service
 * that is created for each call and disposed afterward when it is disposable.
 */
using GalraNo.Contract.Tablet.Appointments;
using GalraNo.Engine.Tablet.Appointments;
using GalraNo.iFX.Cache;
using GalraNo.iFX.Contract;
using GalraNo.iFX.PermissionSets;
using RenvoVo.Server;
using System;
using System.Linq;
using System.ServiceModel;

namespace GalraNo.Manager.Tablet.Appointments
{
    [IntranetServiceBehavior]
    public class AppointmentsManager : ServiceBase, IAppointmentsManager
    {
        #region "override functions"

        /// <summary>
        /// Dispose
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public override void Dispose()
        {
            // Skips the base dispose when it has already run, so a second call does nothing.
            if (!base.Disposed)
                base.Dispose();
        }

        #endregion "override functions"

        /// <summary>
        /// Gets the summary of the providers and service categories appointments for the date range.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public AppointmentsSummary GetAppointmentSummary(DateTime startDate, DateTime endDate, bool onlyForCurrentProvider)
        {

            var summary = new AppointmentsSummary()
            {
                ViewAllowed = Session.User.HasPermission(GalraNo.iFX.PermissionSets.PermissionType.Tablet, GalraNo.iFX.PermissionSets.PermissionTokenType.Global, GalraNo.iFX.PermissionSets.PermPos.TabletHasScheduleAccess)
            };

            // Without the permission, the summary comes back with Appointments left at its
            // default, and no preferences or engine are touched.
            if (summary.ViewAllowed)
            {
                // SingleOrDefault throws if more than one practice entry matches the user's
                // practice id.
                var practicePreference = PreferenceCache.Groups.Practice.SingleOrDefault(p => p.PracticeId == Session.User.PracticeId);
                // Resource view needs both the practice flag and the user preference, which
                // defaults to false. A missing practice entry gives false, and the user preference
                // is read only when the practice flag is on.
                var viewByResource = practicePreference != null && practicePreference.Preference<Boolean>(PracticePreferenceKey.PracticeEnableResourceScheduling);
                if (viewByResource)
                    viewByResource = PreferenceHelper.GetUserPreference<Boolean>(false, "View Appts By Resource", Session.User.EnterpriseId, Session.User.PracticeId, Session.User.UserId);

                // Cancelled appointments are included unless the user has set this preference to
                // false.
                var showCancelledAppts = PreferenceHelper.GetUserPreference<Boolean>(true, "Show Cancelled Appts", Session.User.UserId);

                var engine = base.CreateService<IAppointmentsEngine>();
                // The as-cast yields null when the engine isn't IDisposable, and using with null
                // simply skips disposal.
                using (engine as IDisposable)
                {
                    if (viewByResource)
                    {
                        summary.Appointments = engine.GetAppointmentsByResource(onlyForCurrentProvider, startDate, endDate, showCancelledAppts);
                    }
                    else
                    {
                        summary.Appointments = engine.GetAppointmentsByProvider(onlyForCurrentProvider, startDate, endDate, showCancelledAppts);
                    }
                }
            }

            return summary;
        }
    }
}

/*
 * Serves appointment data to mobile clients: the day's appointments, a person's next and last
 * appointments, practice providers and resources, and the current provider. GetSettings combines a
 * permission check on the session user with flags from GetAppointmentParams, which reads license
 * checks first and then practice and user preferences. The summary methods use those flags to
 * choose between resource-based and provider-based engine queries. Each engine, license or
 * data-access service is created through CreateService and disposed only if it implements
 * IDisposable. Session user and MobileContext state is read throughout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalraNo.Contract.License;
using GalraNo.Contract.Mobile;
using GalraNo.Contract.Mobile.Appointments;
using GalraNo.DataAccess.Mobile.Appointments;
using GalraNo.Engine.License;
using GalraNo.Engine.Mobile.Appointments;
using GalraNo.iFX.Cache;
using GalraNo.iFX.PermissionSets;
using RenvoVo.Server;

namespace GalraNo.Manager.Mobile.Appointments
{
    [IntranetServiceBehavior]
    public class AppointmentsManager : ServiceBase, IAppointmentsManager
    {
        [System.ServiceModel.OperationBehavior(TransactionScopeRequired = false)]
        public override void Dispose()
        {
            // Delegates to the base only while not yet disposed, so repeated calls do nothing more
            // here.
            if (!this.Disposed)
                base.Dispose();
        }

        [System.ServiceModel.OperationBehavior(TransactionScopeRequired = false)]
        public AppointmentsSummary GetAppointmentSummary(DateTime appointmentDate, bool onlyForCurrentProvider, IEnumerable<Guid> stafs)
        {
            // Runs the permission check and the license and preference lookups; the resulting
            // flags drive the branch below.
            var appointmentSettings = this.GetSettings();
            var requestResult = new AppointmentsSummary {ViewAllowed = appointmentSettings.CanViewAppointments};
            // CurrentProvider is never null: without a session it stays an empty PracticeProvider.
            // Only degree and name fields are copied from the context provider.
            var currentProvider = new PracticeProvider();
            if (base.Session != null)
            {
                var provider = base.Session.GetContext<MobileContext>().Provider;
                currentProvider.Degree = provider.Degree;
                currentProvider.FirstName = provider.FirstName;
                currentProvider.LastName = provider.LastName;
                currentProvider.MiddleName = provider.MiddleName;
            }
            requestResult.CurrentProvider = currentProvider;
            // When viewing is not allowed, Appointments is left unset and the caller gets only
            // ViewAllowed false and the provider.
            if (requestResult.ViewAllowed)
            {
                var engine = base.CreateService<IAppointmentsEngine>();
                // The cast yields null when the engine is not IDisposable, and the using block
                // then disposes nothing.
                using (engine as IDisposable)
                {
                    // The resource branch takes OnlyForCurrentProvider from the settings, while
                    // the provider branch takes the caller's parameter; the same date is passed
                    // for both date arguments.
                    if (appointmentSettings.ViewByResources)
                        requestResult.Appointments = engine.GetAppointmentsByResource(appointmentSettings.OnlyForCurrentProvider,
                            appointmentDate, appointmentDate, appointmentSettings.ShowCancelled, stafs);
                    else
                        requestResult.Appointments = engine.GetAppointmentsByProvider(onlyForCurrentProvider, appointmentDate,
                            appointmentSettings.ShowCancelled, stafs);
                }
            }
            return requestResult;
        }
        [System.ServiceModel.OperationBehavior(TransactionScopeRequired = false)]
        public AppointmentsSettings GetSettings()
        {
            var viewByResource = false;
            var showCancelled = false;
            var onlyForCurrentProvider = false;
            // Only viewByResources is always assigned; onlyForCurrentProvider and showCancelled
            // keep these false defaults when their branches are skipped.
            GetAppointmentParams(ref viewByResource, ref onlyForCurrentProvider, ref showCancelled);
            var appSettings =
                new AppointmentsSettings
                {
                    CanViewAppointments = Session.User != null && Session.User.HasPermission(PermissionType.InteractiveSingleEntity, PermissionTokenType.None,
                        PermPos.ViewVisitInformationSystemApp)
                    ,
                    ViewByResources = viewByResource,
                    OnlyForCurrentProvider = onlyForCurrentProvider,
                    ShowCancelled = showCancelled
                };
            return appSettings;
        }

        [System.ServiceModel.OperationBehavior(TransactionScopeRequired = false)]
        public AppointmentsSummary GetPersonNextAndLastAppointments(Guid personId,
            bool onlyForCurrentProvider, IEnumerable<Guid> stafs)
        {
            // Checks the same permission as GetSettings, so the license and preference lookups run
            // only for permitted users.
            var requestResult = new AppointmentsSummary {
                ViewAllowed = this.Session.User != null && this.Session.User.HasPermission(PermissionType.InteractiveSingleEntity, PermissionTokenType.None, PermPos.ViewVisitInformationSystemApp)
            };
            if (requestResult.ViewAllowed)
            {
                bool viewByResource = false, showCancelled = false;
                // The caller's onlyForCurrentProvider goes in by ref and is kept unless the
                // license rules force it to true.
                GetAppointmentParams(ref viewByResource, ref onlyForCurrentProvider, ref showCancelled);

                var engine = base.CreateService<IAppointmentsEngine>();
                using (engine as IDisposable)
                {
                    // stafs is used only for resource-based lookups.
                    if (viewByResource)
                        requestResult.Appointments = engine.GetNextAndLastAppointmentsByResource(onlyForCurrentProvider,
                            personId, showCancelled, stafs);
                    else
                        requestResult.Appointments = engine.GetNextAndLastAppointmentsByProvider(onlyForCurrentProvider, personId, showCancelled);
                }
            }

            return requestResult;
        }

        [System.ServiceModel.OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<PracticeProvider> GetPracticeProviders()
        {
            var dataAccessComponent =
                base.CreateService<IAppointmentsDataAccessMobile>();
            using (dataAccessComponent as IDisposable)
            {
                // The result is returned before the data-access component is disposed on leaving
                // the using block.
                return dataAccessComponent.GetPracticeProviders();
            }
        }

        [System.ServiceModel.OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<PracticeProvider> GetPracticeResources()
        {
            var dataAccessComponent =
                base.CreateService<IAppointmentsDataAccessMobile>();
            using (dataAccessComponent as IDisposable)
            {
                return dataAccessComponent.GetPracticeResources();
            }
        }

        [System.ServiceModel.OperationBehavior(TransactionScopeRequired = false)]
        public Provider GetCurrentProviderDetails()
        {
            Provider prov = null;
            // Returns null when there is no session.
            if (base.Session != null)
                prov = base.Session.GetContext<MobileContext>().Provider;
            return prov;
        }

        /// <summary>
        /// Forces resource view and current-provider-only when the IxlaTra product fails
        /// validation, or when it is valid but none of the four license details exist for this user
        /// or provider. Otherwise viewByResources becomes true only if both the practice preference
        /// and the user preference are true.
        /// </summary>
        private void GetAppointmentParams(ref bool viewByResources, ref bool onlyForCurrentProvider, ref bool showCancelled)
        {
            viewByResources = false;
            var licenseEngine = base.CreateService<ILicenseEngine>();
            using (licenseEngine as IDisposable)
            {
                var validationResult = licenseEngine.ValidateProduct(eProduct.IxlaTra);
                if (!validationResult.Valid)
                {
                    viewByResources = true;
                    onlyForCurrentProvider = true;
                }
                else
                {
                    // A single existing license detail is enough to skip the forcing; with no
                    // session or user nothing is forced here either.
                    if (base.Session != null && base.Session.User != null && 
                        (!licenseEngine.ValidateLicenseDetailExists(eProduct.IxlaTra, eLimit.ViewApptsProvUser,
                             Convert.ToString(Session.User.UserId))
                             && !licenseEngine.ValidateLicenseDetailExists(eProduct.IxlaTra, eLimit.ViewApptsProvPerson,
                                        Convert.ToString(Session.GetContext<MobileContext>().ProviderId))
                                && !licenseEngine.ValidateLicenseDetailExists(eProduct.IxlaTra, eLimit.ApptSchedAllowedProvider,
                                        Convert.ToString(Session.GetContext<MobileContext>().ProviderId))
                            && !licenseEngine.ValidateLicenseDetailExists(eProduct.IxlaTra, eLimit.ViewApptsByResOrRoom,
                                     Convert.ToString(Session.GetContext<MobileContext>().ProviderId))
                        )
                    )
                    {
                        viewByResources = true;
                        onlyForCurrentProvider = true;
                    }
                }

            }
            // Without a user the preference lookups are skipped and the flags stay as set above.
            if (Session.User == null)
                return;
            // When the license rules already forced resource view, the preference lookups are
            // skipped.
            if (!viewByResources)
            {
                // SingleOrDefault throws if more than one practice group has this PracticeId; no
                // match gives null and so false.
                var practicePref = PreferenceCache.Groups.Practice.SingleOrDefault(p => p.PracticeId == Session.User.PracticeId);
                // Example: practice preference true and user preference "View Appts By Resource"
                // false gives false; both true gives true.
                viewByResources = practicePref != null && practicePref.Preference<bool>(PracticePreferenceKey.ViewApptsByRsrc);
                // The user preference defaults to false, so a missing user setting turns resource
                // view off even when the practice enables it.
                if (viewByResources)
                    viewByResources = PreferenceHelper.GetUserPreference<bool>(false, "View Appts By Resource", Session.User.EnterpriseId, Session.User.PracticeId, Session.User.UserId);
            }
            // Defaults to true when the user has no "Show Cancelled Appts" preference.
            showCancelled = PreferenceHelper.GetUserPreference<bool>(true, "Show Cancelled Appts", Session.User.UserId);
        }
    }
}

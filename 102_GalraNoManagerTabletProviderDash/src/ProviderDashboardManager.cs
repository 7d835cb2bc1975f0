/*
 * Builds the tablet provider dashboard summary by combining action items with one day's
 * appointments for the signed-in user. GetSummary calls two private helpers. GetActionItems
 * collects up to 25 pending approval-queue items and the open tasks that are assigned to the user
 * or unassigned, then has the dashboard engine turn them into action items. GetAppointments checks
 * the scheduling-view permission and reads practice and user preferences to choose resource or
 * provider scheduling and whether to include cancelled appointments. It then asks the appointments
 * engine for the appointments. Each engine or data-access service is created inside a using block
 * and disposed when that block exits.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GalraNo.Contract.ClinicalTasking;
using GalraNo.Contract.Mobile.Appointments;
using GalraNo.Contract.Tablet.ProviderDashboard;
using GalraNo.DataAccess.ClinicalTasking;
using GalraNo.DataAccess.Mobile.Appointments;
using GalraNo.Engine.Mobile.Appointments;
using GalraNo.Engine.Mobile.ProviderApprovalQueue;
using GalraNo.Engine.Tablet.ProviderDashboard;
using GalraNo.iFX.Cache;
using GalraNo.iFX.PermissionSets;
using RenvoVo.Server;
using System.ServiceModel;

namespace GalraNo.Manager.Tablet.ProviderDashboard
{
  [IntranetServiceBehavior]
  public class ProviderDashboardManager : ServiceBase, IProviderDashboardManager
  {

    #region IService Implementation

    [OperationBehavior(TransactionScopeRequired = false)]
    public override void Dispose()
    {
      if (this.Disposed)
      {
        return;
      }
      base.Dispose();
    }

    #endregion

    #region IProviderDashboardManager Implementation

    [OperationBehavior(TransactionScopeRequired = false)]
    public ProviderDashboardSummary GetSummary(DateTime appointmentsDate, bool onlyAppointmentsForCurrentProvider)
    {
      ProviderDashboardSummary summary =
         new ProviderDashboardSummary
         {
           ActionItems = GetActionItems(),
           Appointments = GetAppointments(appointmentsDate, onlyAppointmentsForCurrentProvider),           
         };
      return summary;
    }

    private IEnumerable<ActionItem> GetActionItems()
    {
      IEnumerable<Contract.Mobile.ProviderApprovalQueue.QueueItemListing> queueItems;
      using (IProviderApprovalQueueEngine providerApprovalQueueEngine = CreateService<IProviderApprovalQueueEngine>())
      {
        // The limit of 25 caps pending queue items across all item types before they are combined
        // with tasks.
        queueItems = providerApprovalQueueEngine.GetPendingItemsLimit(Contract.Mobile.ProviderApprovalQueue.QueueItemType.All, 25);
      }
      IEnumerable<ToDoTask> tasks;
      using (IClinicalTaskingDataAccess tasksAccess = this.CreateService<IClinicalTaskingDataAccess>())
      {
        // Only tasks that are neither completed nor dismissed are fetched.
        tasks = tasksAccess.GetTasks(isCompleted: false, isDismissed: false, isForMeOrUnassigned: true);
      }
      using (IProviderDashboardEngine engine = this.CreateService<IProviderDashboardEngine>())
      {
        // The engine receives the queue items and tasks as fetched and builds the action items
        // that are returned.
        return engine.CreateActionItems(queueItems, tasks);
      }
    }

    private IEnumerable<Contract.Appointments.Appointment> GetAppointments(DateTime appointmentsDate, bool onlyAppointmentsForCurrentProvider)
    {
      AppointmentsSummary viewModel = new AppointmentsSummary();
      viewModel.ViewAllowed = this.Session.User.HasPermission(PermissionType.Secure, PermissionTokenType.Clinical,
        PermPos.SchedulingView);
      // Without the scheduling-view permission the caller gets an empty list rather than an error.
      // AppointmentsSummary is used only to hold this flag.
      if (!viewModel.ViewAllowed)
      {
        return new List<Contract.Appointments.Appointment>();
      }

      // When the practice allows scheduling by resource, a user preference controls
      // whether resource scheduled or provider scheduled appointments are shown.
      bool viewByResource = GalraNo.iFX.Cache.PreferenceCache.Groups.Practice
        .SingleOrDefault(p => p.PracticeId == this.Session.User.PracticeId)
        ?.Preference<bool>(PracticePreferenceKey.AllowSchedulingByResource)??false;
      // The user preference, which defaults to false, is consulted only when the practice allows
      // resource scheduling. A missing practice entry or preference leaves viewByResource false.
      if (viewByResource)
        viewByResource = PreferenceHelper.GetUserPreference(false, "View Appts By Resource", 
          this.Session.User.EnterpriseId, this.Session.User.PracticeId, this.Session.User.UserId);

      // Cancelled appointments are included unless the user has turned this off, because the
      // default passed here is true.
      var includeCancelled = PreferenceHelper.GetUserPreference(true, "Show Cancelled Appts", this.Session.User.UserId);

      using (IAppointmentsEngine appointmentsEngine = this.CreateService<IAppointmentsEngine>())
      {
        if (viewByResource)
        {
          // The same date is passed as both start and end, so the query covers the single
          // requested day.
          return appointmentsEngine.GetAppointmentsByResource(onlyAppointmentsForCurrentProvider, appointmentsDate, appointmentsDate, includeCancelled);
        }
        // The provider-based lookup needs the providers linked to the current user, which are read
        // from a separate data-access service before the engine call.
        IEnumerable<Guid> providerIds;
        using (IAppointmentsDataAccessMobile dataAccess = this.CreateService<IAppointmentsDataAccessMobile>())
        {
          providerIds = dataAccess.GetUserProviders();
        }
        return appointmentsEngine.GetAppointmentsByProvider(onlyAppointmentsForCurrentProvider, appointmentsDate, includeCancelled, providerIds);
      }
    }

    #endregion

  }
}

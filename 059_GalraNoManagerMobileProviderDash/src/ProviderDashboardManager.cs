/*
 * Builds the settings object behind a mobile provider dashboard for the signed-in user.
 * GetSettings fills it in a fixed sequence: appointments for one date, up to three tasks from the
 * first task tab, EMR add and update permission flags, up to three provider approval queue items
 * with per-item view rights, a queue display option from a user preference, and the telephone call
 * flag. Each data source is opened through CreateService in a using block and disposed before the
 * next step. Session permissions and user or practice preferences decide both what is fetched and
 * which flags are set.
 */
using GalraNo.Contract.Appointments;
using GalraNo.Contract.ClinicalTasking;
using GalraNo.Contract.Mobile.Appointments;
using GalraNo.Contract.ProviderApprovalQueue;

namespace GalraNo.Manager.Mobile.ProviderDashboard
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using GalraNo.Contract.Mobile.ProviderApprovalQueue;
	using GalraNo.DataAccess.Mobile.Appointments;
	using GalraNo.DataAccess.ClinicalChart;
	using GalraNo.Contract.Mobile.ProviderDashboard;
    using GalraNo.Engine.ClinicalTasking;
    using GalraNo.DataAccess.ClinicalTasking;
    using GalraNo.Engine.Mobile.ProviderApprovalQueue;
	using GalraNo.iFX.PermissionSets;
	using GalraNo.iFX.Cache;
    using GalraNo.Contract.Mobile;
    using GalraNo.Engine.Appointments;
    using GalraNo.iFX.Core;
	using RenvoVo.Server;

	/// <summary>
	/// ProviderDashboardManager class implements specific ProviderDashboard logic.
	/// </summary>
	[IntranetServiceBehaviorAttribute]
	public class ProviderDashboardManager : ServiceBase, GalraNo.Contract.Mobile.ProviderDashboard.IProviderDashboardManager
	{
		private const int LabFlag = 1;
		/// <summary>
		/// Raw EMR permission positions that GetDocumentPermission checks for documents from
		/// particular creating applications, or for documents with no permission position of their
		/// own.
		/// </summary>
		private const int IDDMR_DOCUMENTS_ROSETTA = 664;
		private const int IDDMR_DOCUMENTS_RTF = 662;
		private const int IDDMR_DOCUMENTS_UNASSIGNED = 663;

		/// <summary>
		/// Gets all information for the provider dashboard.
		/// </summary>
		/// <param name="appointmentDate">Date of appointments to return.</param>
		/// <param name="onlyAppointmentsForCurrentProvider">Limit appointment display to those connected to the logged in provider.</param>
		/// <param name="taskStartDate">start date time of the tasks to return.</param>
		/// <param name="taskEndDate">end date time of the tasks to return.</param>
		/// <returns>ProviderDashboardSettings with all information needed for the Provider Dashboard.</returns>
		public ProviderDashboardSettings GetSettings(DateTime appointmentDate, bool onlyAppointmentsForCurrentProvider, DateTime taskStartDate, DateTime taskEndDate)
		{
			var settings = new ProviderDashboardSettings();

			// appointment permissions
			this.GetAppointmentSettings(settings, appointmentDate, onlyAppointmentsForCurrentProvider);

			// Task permissions
			this.GetTaskSettings(settings, taskStartDate, taskEndDate);

			// add permissions
			settings.AddAllergyAllowd = this.Session.User.HasPermission(PermissionType.Write, PermissionTokenType.EMR, PermPos.Add_Allergies_Assigned);

			settings.AddDiagnosisAllowed = this.Session.User.HasPermission(PermissionType.Write, PermissionTokenType.EMR, PermPos.Create_Dx);

			settings.AddProcedureAllowed = this.Session.User.HasPermission(PermissionType.Write, PermissionTokenType.EMR, PermPos.Create_Proc);

			settings.AddMedicationAllowed = this.Session.User.HasPermission(PermissionType.Write, PermissionTokenType.EMR, PermPos.Add_Medications_Assigned);

			settings.AddPatientAllowed = this.Session.User.HasPermission(PermissionType.Write, PermissionTokenType.EMR, PermPos.Add_Patient);

			// Update rights reuse the Add_Patient position with PermissionType.Update, so adding
			// and updating patients are separate checks on the same token.
			settings.UpdatePatientAllowed = this.Session.User.HasPermission(PermissionType.Update, PermissionTokenType.EMR, PermPos.Add_Patient);

			List<QueueItemListing> abnormalItems;
			List<QueueItemListing> pendingItems;
			AccessInformation paqAccess;
			// Abnormal items are fetched with a limit of 1000 so they can also feed
			// PaqAbnormalCount, while pending items only fill the shortlist and are capped at 3.
			using (IProviderApprovalQueueEngine queueEngine = this.CreateService<IProviderApprovalQueueEngine>())
			{
				abnormalItems = queueEngine.GetAbnormalItemsLimit(QueueItemType.ProviderAction, 1000).ToList();

				pendingItems = queueEngine.GetPendingItemsLimit(QueueItemType.ProviderAction, 3).ToList();

				paqAccess = queueEngine.GetAccessInformation();
			}

			// The shortlist holds at most three items, abnormal ones first; for example 2 abnormal
			// and 5 pending items give both abnormal items plus 3 - 2 = 1 pending item.
			List<QueueItemListing> totalPendingItems = new List<QueueItemListing>();
			totalPendingItems.AddRange(abnormalItems.Take(3));

			if (totalPendingItems.Count < 3)
			{
				totalPendingItems.AddRange(pendingItems.Take(3 - totalPendingItems.Count).ToList());
			}

			settings.PaqPendingItems = totalPendingItems.ToArray();

			// Both read flags are looked up once here rather than once per item inside the lambda.
			var imagesViewAllowed = this.Session.User.HasPermission(PermissionType.Read, PermissionTokenType.EMR, PermPos.View_Images);
			var labOrdersViewAllowed = this.Session.User.HasPermission(PermissionType.Read, PermissionTokenType.EMR, PermPos.View_Lab_Orders);

			// Documents go through GetDocumentPermission with the item's permission position and
			// creating application, consult and non-dictated items use the image permission, lab
			// items use the lab order permission, and other types keep the ViewAllowed they
			// already had.
			settings.PaqPendingItems.Update(l =>
			{
				switch (l.ItemType)
				{
					case ItemType.Document:
						l.ViewAllowed = this.GetDocumentPermission(l.PermPos, l.AppCreatedBy);
						break;
					case ItemType.Consult:
					case ItemType.Non_Dictated:
						l.ViewAllowed = imagesViewAllowed;
						break;
					case ItemType.Lab:
						l.ViewAllowed = labOrdersViewAllowed;
						break;
					default:
						break;
				}
			});

			// The count comes from the full abnormal list fetched above, not from the three-item
			// shortlist.
			settings.PaqAbnormalCount = abnormalItems.Count();
			// A null access result counts as no access.
			settings.PaqAccessAllowed = paqAccess != null && paqAccess.AccessAllowed;

			int paqSettings = 0;
			// The character at index 40 of the PAQ Settings string is read as an integer; a
			// missing preference or one shorter than 41 characters leaves 0, and a '1' at index 40
			// turns PaqDisplayTestDesc on.
			var paqPreference = GalraNo.iFX.Cache.PreferenceHelper.GetUserPreference<string>("0", "PAQ Settings", this.Session.User.UserId);
			if (paqPreference != null && paqPreference.Length >= 41)
			{
				paqSettings = Convert.ToInt32(paqPreference[40].ToString());
			}

			settings.PaqDisplayTestDesc = paqSettings != 0;

			// Telephone call permissions
			using (ITelephoneCallDataAccess dataAccess = this.CreateService<ITelephoneCallDataAccess>())
			{
				// The add flag comes from the data layer's telephone call view check, not from a
				// session permission.
				settings.AddTelephoneCallAllowed = dataAccess.ViewTelephoneCallsAllowed();
			}

			return settings;
		}

		private void GetAppointmentSettings(ProviderDashboardSettings settings, DateTime appointmentDate, bool onlyAppointmentsForCurrentProvider)
		{
			// This flag gates the fetch below; when it is false, Appointments is left unset.
			settings.ViewAppointmentsAllowed = this.Session.User.HasPermission(PermissionType.Read, PermissionTokenType.EMR, PermPos.View_Appointments);

			// Viewing by resource needs the practice preference ApptShowResources, and then the
			// user's own View Appts By Resource preference, which defaults to false and is only
			// read when the practice allows it.
			settings.ViewAppointmentsByResources = PreferenceCache.Groups.Practice.SingleOrDefault(p => p.PracticeId == this.Session.User.PracticeId).Preference<bool>(PracticePreferenceKey.ApptShowResources);
			if (settings.ViewAppointmentsByResources)
			{
				settings.ViewAppointmentsByResources = PreferenceHelper.GetUserPreference<bool>(false, "View Appts By Resource", this.Session.User.EnterpriseId, this.Session.User.PracticeId, this.Session.User.UserId);
			}

			if (settings.ViewAppointmentsAllowed)
			{
				settings.Appointments = GetAppointments(appointmentDate, settings.ViewAppointmentsByResources, onlyAppointmentsForCurrentProvider);
			}
		}

		private IEnumerable<Appointment> GetAppointments(DateTime apptDate, bool viewByResources, bool onlyForCurrentProvider)
		{
			// The permission is checked again here, so a caller without it gets an empty list.
			if (!this.Session.User.HasPermission(PermissionType.Read, PermissionTokenType.EMR, PermPos.View_Appointments))
			{
				return new List<Appointment>();
			}

			// Cancelled appointments are included unless the user preference turns them off.
			bool viewCancelledAppts = GalraNo.iFX.Cache.PreferenceHelper.GetUserPreference<bool>(true, "Show Cancelled Appts", this.Session.User.UserId);

			if (viewByResources)
			{
				// In resource mode the engine's result for the user's resources on the single date
				// is returned as is, without the status colours or restriction marking of the
				// provider path.
				IEnumerable<Guid> resourceIds = null;
				using (var dataAccess = this.CreateService<IAppointmentsDataAccessMobile>())
				{
					resourceIds = dataAccess.GetUserResources();
				}

				using (var appointmentsEngine = this.CreateService<IAppointmentsEngine>())
				{
					return appointmentsEngine.Get(resourceIds, apptDate, apptDate, viewCancelledAppts);
				}
			}
			else
			{
				// In provider mode the context ProviderId, the user's provider list and
				// onlyForCurrentProvider all go to the data access query.
				var providerId = this.Session.GetContext<MobileContext>().ProviderId;

				var mobileAppointments = new List<Appointment>();

				IEnumerable<ProviderAppointment> appts = null;
				Dictionary<string, string> colorMap = null;  // key: status string, value: color string.
				using (var dataAccess = this.CreateService<IAppointmentsDataAccessMobile>())
				{
					var providerIds = dataAccess.GetUserProviders();

					appts = dataAccess.GetProviderAppointments(providerIds, providerId, apptDate, viewCancelledAppts, onlyForCurrentProvider);
					// The status colour map is only loaded when at least one appointment was
					// found, so colorMap stays null for an empty day.
					if (appts.Count() > 0)
					{
						colorMap = dataAccess.GetStatusColorMap();
					}

					foreach (ProviderAppointment appt in appts)
					{
						Appointment a = dataAccess.ConvertProviderAppointment(appt);
						mobileAppointments.Add(a);
					}
				}

				// Each converted appointment is marked restricted from its privacy level and
				// include/exclude indicators, then given its status colour; lookups use the
				// upper-cased status, so only upper-case map keys can match, and an unmapped
				// status leaves DisplayColorString unchanged.
				using (var appointmentsEngine = this.CreateService<IAppointmentsEngine>())
				{
					foreach (Appointment appt in mobileAppointments)
					{
						appt.Restricted = appointmentsEngine.IsPatientRestricted(appt.PrivacyLevel, appt.IncludeInd, appt.ExcludeInd);
						if (appt.Status != null && colorMap != null && colorMap.ContainsKey(appt.Status.ToUpper()))
						{
							appt.DisplayColorString = colorMap[(appt.Status.ToUpper())];
						}
					}

					return mobileAppointments;
				}
			}
		}

		private void GetTaskSettings(ProviderDashboardSettings settings, DateTime startDate, DateTime endDate)
		{
			using (IClinicalTaskingEngine engine = this.CreateService<IClinicalTaskingEngine>())
			{
				var tabs = engine.GetTabs();
				// Tasks always come from the first tab GetTabs returns; First throws when there
				// are no tabs.
				var firstTab = tabs.First().UniqueId;
				// Completed tasks are excluded and at most three are requested.
				settings.Tasks = GetTasks(startDate, endDate, false, tabs, firstTab, 3);
			}
		}

		private IEnumerable<ToDoTask> GetTasks(DateTime startDate, DateTime endDate, bool showCompleted, IEnumerable<TaskTab> allTabs, Guid selectedTab, int limitTasks)
		{
			using (IClinicalTaskingEngine engine = this.CreateService<IClinicalTaskingEngine>())
			{
				// The selected tab is turned into category ids that filter the task query.
				IEnumerable<Guid> selectedCategoryIds = engine.GetCategoriesByTab(allTabs, selectedTab);
				using (IClinicalTaskingDataAccess dataAccess = this.CreateService<IClinicalTaskingDataAccess>())
				{
					// Deleted tasks are hidden and tasks assigned to others are shown unless the
					// user's preferences say otherwise.
					var showDeletedTasks = PreferenceHelper.GetUserPreference<bool>(false, "Show Deleted Tasks", this.Session.User.UserId);
					var viewOtherUserTasks = PreferenceHelper.GetUserPreference<bool>(true, "Show Tasks Assigned To Others", this.Session.User.UserId);
					IEnumerable<ToDoTask> tasks = dataAccess.GetTasks(startDate, endDate, showCompleted, showDeletedTasks, viewOtherUserTasks, selectedCategoryIds, limitTasks);

					foreach (ToDoTask task in tasks)
					{
						// A task has a patient only when AttachedPersonId is neither null nor
						// Guid.Empty; without one, "Y" replaces the task's IncludeInd in the
						// restriction check.
						bool attachedPatient = (task.AttachedPersonId != null && task.AttachedPersonId != Guid.Empty);

						task.IsRestricted = engine.IsPatientRestricted(task.PrivacyLevel, attachedPatient ? task.IncludeInd : "Y", task.ExcludeInd);
					}

					return tasks;
				}
			}
		}

		#region Helpers
		/// <summary>
		/// Checks whether the permission for the document in the provider approval queue.
		/// </summary>
		/// <param name="docPermPos">Document permission</param>
		/// <param name="appName">Application in the QA_REVIEW that created the document by.</param>
		public bool GetDocumentPermission(int docPermPos, string appName)
		{
			// Access starts as allowed and is then replaced by exactly one permission check,
			// chosen from the creating application.
			var viewAllowed = true;
			if (!string.IsNullOrEmpty(appName))
			{
				appName = appName.ToUpper();
			}

			// Comparisons ignore case; a null or empty appName matches neither name and falls
			// through to the permission-position branch, while FILEMON and DOCMON share the RTF
			// position.
			if (string.Compare(appName, "ROSETTA", true) == 0)
			{
				viewAllowed = this.Session.User.HasPermission(PermissionType.Read, PermissionTokenType.EMR, IDDMR_DOCUMENTS_ROSETTA);
			}
			else if (string.Compare(appName, "FILEMON", true) == 0 || string.Compare(appName, "DOCMON", true) == 0)
			{
				viewAllowed = this.Session.User.HasPermission(PermissionType.Read, PermissionTokenType.EMR, IDDMR_DOCUMENTS_RTF);
			}
			else
			{
				// For any other application a positive position is checked against the Patient
				// token, for example 25 checks Patient position 25, while zero or a negative value
				// falls back to the unassigned-documents EMR position.
				if (docPermPos > 0)
				{
					viewAllowed = this.Session.User.HasPermission(PermissionType.Read, PermissionTokenType.Patient, docPermPos);
				}
				else
				{
					viewAllowed = this.Session.User.HasPermission(PermissionType.Read, PermissionTokenType.EMR, IDDMR_DOCUMENTS_UNASSIGNED);
				}
			}

			return viewAllowed;
		}

		#endregion
	}
}

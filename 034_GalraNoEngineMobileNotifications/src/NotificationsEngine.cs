/*
 * Builds mobile notification summaries for a batch of users. For each user, four helpers query the
 * notifications data access for approval queue, inbox, prescription inbox and task items. Each
 * helper reduces its items to a count plus the newest timestamp, or returns null when nothing
 * applies. The queue helper also needs a system preference set to 'Y', a provider linked to the
 * user in the cached lists, and per-user permissions that filter document items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using GalraNo.Contract.ClinicalTasking;
using GalraNo.Contract.Mobile.Notifications;
using GalraNo.Contract.Mobile.PatientPortal;
using GalraNo.Contract.ProviderApprovalQueue;
using GalraNo.DataAccess.Mobile.Notifications;
using GalraNo.DataAccess.Mobile.UserSecurity;
using GalraNo.iFX.Cache;
using GalraNo.iFX.PermissionSets;
using RenvoVo.Server;

namespace GalraNo.Engine.Mobile.Notifications
{
	[IxlaTra]
	[InProcServiceBehavior]
	public class NotificationsEngine : InProcServiceBase, INotificationsEngine
	{
		/// <summary>
		/// Returns one entry per input user, in input order. The notifications data access is
		/// opened once, shared by every helper call and disposed after the loop.
		/// </summary>
		public IEnumerable<UserNotification> GetNotifications(IEnumerable<UserInfo> userList)
		{
			var notificationList = new List<UserNotification>();

			var userSecurityDataAccess = CreateService<IUserSecurityDataAccess>();

			using (var dataAccess = CreateService<INotificationsDataAccess>())
			{
				foreach (var request in userList)
				{
					notificationList.Add(new UserNotification
					                     {
						                     UserId = request.UserId,
						                     ProviderApprovalQueue = GetQueueNotification(request, dataAccess, userSecurityDataAccess),
						                     Inbox = GetInboxNotification(request, dataAccess),
																 PrescriptionInbox = GetPrescriptionNotification(request, dataAccess),
						                     Task = GetTaskNotification(request, dataAccess)
					                     });
				}
			}

			return notificationList;
		}

		private NotificationInfo GetQueueNotification(UserInfo request, INotificationsDataAccess dataAccess, IUserSecurityDataAccess userDataAccess)
		{
			// The queue category stays null unless the first system preference group has
			// EnableProviderQueues equal to 'Y'.
			if (PreferenceCache.Groups.System.First()
				.Preference<char>(SystemInformationKey.EnableProviderQueues) != 'Y')
				return null;

			var userId = request.UserId;
			// Without a provider linked to this user in this practice, there is no queue to
			// report.
			var linkedProviderId = GetLinkedProviderId(request.EnterpriseId, request.PracticeId, userId);

            if (!linkedProviderId.HasValue)
				return null;

		    var permissions = userDataAccess.LoadPermissions(userId, request.PracticeId);
		    var permSet = new PermissionSet(permissions.ToArray());

            // Tokens 28 and 60 are passed to the query as flags; the same permission set later
            // filters the document items.
            bool hasViewPermission = permSet.ViewPermission(PermissionTokenType.Dam, 28L);
            bool hasViewPatientPortalPermission = permSet.ViewPermission(PermissionTokenType.Dam, 60L);
            
		    // Only document items are checked by ViewDocumentsAllowed; other types pass. Sorting
		    // newest first makes items[0] the latest timestamp.
		    var items =
		        dataAccess.GetProviderApprovalQueueItems(request.EnterpriseId, request.PracticeId, linkedProviderId.Value, hasViewPermission, hasViewPatientPortalPermission)
		            .Where(q => q.ItemType != ItemType.Documents || ViewDocumentsAllowed(permSet, q.PermPos, q.ApplicationCreatedBy))
		            .OrderByDescending(q => q.CreateTimeStamp)
		            .ToList();

			if (items.Count == 0)
				return null;

			return new NotificationInfo
			       {
				       Count = items.Count,
				       LatestTimestamp = items[0].CreateTimeStamp
			       };
		}

		private NotificationInfo GetInboxNotification(UserInfo request, INotificationsDataAccess dataAccess)
		{
			// No sorting happens here, so LatestTimestamp comes from whichever item the data
			// access returns first.
			var items = dataAccess.GetInboxItems(request.PracticeId, request.UserId.ToString()).ToList();

			if (items.Count == 0)
				return null;

			return new NotificationInfo
			       {
				       Count = items.Count,
				       LatestTimestamp = items[0].ReceivedWhen
			       };
		}

		private NotificationInfo GetPrescriptionNotification(UserInfo request, INotificationsDataAccess dataAccess)
		{
            var items = dataAccess.GetPrescriptionInboxItems(request.PracticeId, request.UserId.ToString()).ToList();

			if (items.Count == 0)
				return null;

			// RequestDate is a string. If the first value doesn't parse, for example with three
			// items, Count is 3 and LatestTimestamp is null.
			DateTime requestDate;
			bool isParsed = DateTime.TryParse(items[0].RequestDate, out requestDate);

			return new NotificationInfo
							 {
								 Count = items.Count,
								 LatestTimestamp = isParsed ? requestDate : (DateTime?)null
							 };
		}

		private NotificationInfo GetTaskNotification(UserInfo request, INotificationsDataAccess dataAccess)
		{
			var items = dataAccess.GetTaskItems(request.EnterpriseId, request.PracticeId, request.UserId)
								.OrderByDescending(t => t.CreateTimestamp)
								.ToList();

			if (items.Count == 0)
				return null;

			return new NotificationInfo
							 {
								 Count = items.Count,
								 LatestTimestamp = items[0].CreateTimestamp
							 };
		}

		/// <summary>
		/// Joins providers to the user's cross-references and keeps pairs whose provider is also
		/// tied to that practice. Relationships are left-joined, so rows without one are kept. Rows
		/// must match the user, enterprise and practice, and fall inside the effective and end
		/// window, where MinValue means no bound. Neither side may be deleted, and the PAQ flag
		/// must be on. SingleOrDefault throws if more than one row matches.
		/// </summary>
		private static Guid? GetLinkedProviderId(string enterpriseId, string practiceId, int userId)
		{
			var providerId = ListCache.Lists.Providers
				.Join(ListCache.Lists.UserProviderXrefs, p => p.ProviderId, x => x.ProviderId, (p, x) => new
				{
					p,
					x
				})
				.Join(ListCache.Lists.ProviderPractices, p => new
				{
					p.p.ProviderId,
					p.x.PracticeId
				}, pp => new
				{
					pp.ProviderId,
					pp.PracticeId
				}, (p, pp) => new
				{
					p,
					pp
				})
				.GroupJoin(ListCache.Lists.UserProviderRelationships, p => p.p.x.RelationshipId, u => u.RelationshipId, (p, r) => new
				{
					p,
					r
				})
				.SelectMany(p => p.r.DefaultIfEmpty(), (p, upr) => new
				{
					p,
					upr
				}).Where(p => p.p.p.p.x.UserId == userId &&
											p.p.p.p.x.EnterpriseId == enterpriseId &&
											p.p.p.p.x.PracticeId == practiceId &&
											(p.p.p.p.x.EffectiveDate == DateTime.MinValue || p.p.p.p.x.EffectiveDate < DateTime.Now) &&
											(p.p.p.p.x.EndDate == DateTime.MinValue || p.p.p.p.x.EndDate > DateTime.Now) &&
											!p.p.p.p.p.DeleteInd &&
											!p.p.p.pp.DeleteIndicator &&
											p.p.p.pp.EnablePaqIndicator)
				.Select(p => p.p.p.p.p.ProviderId)
				.SingleOrDefault();

			// An empty match yields Guid.Empty, which becomes null so callers can test HasValue.
			return providerId == Guid.Empty ? (Guid?)null : providerId;
		}

	    /// <summary>
	    /// Creator checks win over permPos: ROSETTA needs token 664, and FILEMON or DOCMON need
	    /// 662. Any other or null creator falls through. A permPos of zero or less checks token
	    /// 663; otherwise permPos itself is a Queue token, so 5 checks Queue 5.
	    /// </summary>
	    private bool ViewDocumentsAllowed(PermissionSet permissionSet, int permPos, string appCreatedBy)
		{
			if (!string.IsNullOrEmpty(appCreatedBy))
				appCreatedBy = appCreatedBy.ToUpper();

			if (string.Compare(appCreatedBy, "ROSETTA", StringComparison.OrdinalIgnoreCase) == 0)
                return permissionSet.ViewPermission(PermissionTokenType.Dam, 664L);

			if (string.Compare(appCreatedBy, "FILEMON", StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(appCreatedBy, "DOCMON", StringComparison.OrdinalIgnoreCase) == 0)
                return permissionSet.ViewPermission(PermissionTokenType.Dam, 662L);

			if (permPos <= 0)
                return permissionSet.ViewPermission(PermissionTokenType.Dam, 663L);

			return permissionSet.ViewPermission(PermissionTokenType.Queue, permPos);
		}
		/// <summary>
		/// The engine holds nothing of its own to release.
		/// </summary>
		public void Dispose()
		{

		}
	}
}

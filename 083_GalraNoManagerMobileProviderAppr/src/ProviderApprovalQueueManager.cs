/*
 * Serves the mobile provider approval queue for the session user: it reads settings and queue
 * listings, accepts, rejects and reassigns items, and reads and adds sign-off comments. Accept,
 * reject and reassign each rebuild per-item-type permission maps with PopulateOperationPermissions
 * and return after only a trace when the item type is not allowed. Otherwise they copy the mobile
 * sign-off data into the data-access contract, stamp it with the user's full name from the list
 * cache, save it, and write an audit entry chosen by item type. Listings come from the engine, and
 * their ViewAllowed flags are then recomputed from session permissions, with documents going
 * through GetDocumentPermission. User, practice and provider data come from Session, its
 * MobileContext and ListCache, not from parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalraNo.Core.Logging;
using GalraNo.Contract.Mobile;
using GalraNo.Contract.Mobile.ProviderApprovalQueue;
using GalraNo.Contract.ProviderApprovalQueue;
using GalraNo.Core;
using GalraNo.DataAccess.ProviderApprovalQueue;
using GalraNo.Engine.Mobile.ProviderApprovalQueue;
using GalraNo.iFX.Contract;
using GalraNo.iFX.Cache;
using GalraNo.iFX.Core;
using GalraNo.iFX.Formatter;
using RenvoVo.Server;
using GalraNo.Audit.Client;
using GalraNo.iFX.PermissionSets;
using SignoffInformation = GalraNo.Contract.Mobile.ProviderApprovalQueue.SignoffInformation;
using SignOffComment = GalraNo.Contract.Mobile.ProviderApprovalQueue.SignOffComment;

namespace GalraNo.Manager.Mobile.ProviderApprovalQueue
{
	/// <summary>
	/// Service entry point whose operations all act for Session.User; no instance state is kept
	/// between calls apart from what ServiceBase holds.
	/// </summary>
	[IntranetServiceBehavior]
	public class ProviderApprovalQueueManager : ServiceBase, IProviderApprovalQueueManager
	{
		#region Public Methods
		/// <summary>
		/// Disposes this instance.
		/// </summary>
		/// <seealso cref="RenvoVo.Server.ServiceBase" />
		[System.ServiceModel.OperationBehavior(TransactionScopeRequired = false)]
		public override void Dispose()
		{
		    // The Disposed guard makes a second Dispose call do nothing instead of running base
		    // disposal again.
		    if (!Disposed)
		    {
		        base.Dispose();
		    }
		}

        /// <summary>
        /// Builds the settings the client needs before showing the queue; when access is denied or
        /// missing, only AccessInformation is filled and every other member keeps its default.
        /// </summary>
        public ProviderApprovalQueueSettings GetSettings()
        {
            var providerApprovalQueueSettings = new ProviderApprovalQueueSettings();

            using (var engine = CreateService<IProviderApprovalQueueEngine>())
            {
                // The engine is disposed as soon as access information is read, so it is not held
                // open during the data-access calls below.
                providerApprovalQueueSettings.AccessInformation = engine.GetAccessInformation();
            }

            // A null AccessInformation counts the same as AccessAllowed being false, so quick
            // comments, rules and permissions are skipped.
            if (providerApprovalQueueSettings.AccessInformation != null
                && providerApprovalQueueSettings.AccessInformation.AccessAllowed)
            {

                using (var dataAccess = CreateService<IProviderApprovalQueueDataAccess>())
                {
                    providerApprovalQueueSettings.QuickComments = dataAccess.GetQuickComments(Session.User.PracticeId, Session.User.UserId);
                    var customRules = dataAccess.GetCustomRules(Session.User.PracticeId, Session.User.UserId);
                    // Keeps only rules whose ActionType is Action and whose ItemType is Document,
                    // ImageAttachment, ICS, LaboratoryTest or Lab; rules for any other type never
                    // reach the client.
                    providerApprovalQueueSettings.CustomRules = customRules.Where(cr => cr.ActionType == ActionType.Action 
                        && (cr.ItemType == ItemType.Document
                        || cr.ItemType == ItemType.ImageAttachment 
                        || cr.ItemType == ItemType.ICS 
                        || cr.ItemType == ItemType.LaboratoryTest
                        || cr.ItemType == ItemType.Lab)).ToArray();

                    int showTestDescription = 0;
                    // Reads the user's "PAQ Settings" preference value as a string of per-position
                    // flags, with "0" as the first argument to the helper.
                    string queueMode = PreferenceHelper.GetUserPreference<string>("0", PaqSettings, Session.User.UserId);
                    // Position 40 exists only when the string has at least 41 characters; shorter
                    // or null values leave showTestDescription at 0.
                    if (queueMode != null && queueMode.Length >= 41)
                    {
                        // Example: if the character at index 40 is '1', showTestDescription
                        // becomes 1 and ShowTestDescription is true; a '0' there gives false.
                        showTestDescription = Convert.ToInt32(queueMode[40].ToString());
                    }

                    providerApprovalQueueSettings.ShowTestDescription = showTestDescription == 0 ? false : true;

                }

                // Permission maps are filled only for users who passed the access check; denied
                // users get settings without them.
                PopulateOperationPermissions(providerApprovalQueueSettings);
            }

            return providerApprovalQueueSettings;
        }

        /// <summary>
        /// Returns up to 25 pending, 25 rejected and 25 abnormal listings for the requested queue
        /// item type, with ViewAllowed set per listing, and logs a queue-viewed audit entry.
        /// </summary>
        public QueueItemSummary GetQueueItemSummary(QueueItemType queueItemType)
		{
            QueueItemSummary queueItemListing = null;

            // The three limited reads are turned into arrays inside the using block, so the
            // results no longer depend on the engine after it is disposed.
            using (var engine = CreateService<IProviderApprovalQueueEngine>()){
                queueItemListing = new QueueItemSummary
                {
                    PendingQueueListings = engine.GetPendingItemsLimit(queueItemType, 25).ToArray(),
                    RejectedQueueListings = engine.GetRejectedItemsLimit(queueItemType, 25).ToArray(),
                    AbnormalQueueListings = engine.GetAbnormalItemsLimit(queueItemType, 25).ToArray()
                };
            }

            // Image and lab-order read permissions are checked once here and reused by the lambda
            // for every listing, rather than once per item.
            bool imagesViewAllowed = Session.User.HasPermission(PermissionType.Read, PermissionTokenType.Global, 
                PermPos.K_PERM_POS_MD_DOCUMENTS_IMAGE);
            bool labOrdersViewAllowed = Session.User.HasPermission(PermissionType.Read, PermissionTokenType.Global,
                PermPos.K_PERM_POS_MD_LAB_ORDERS);
            // ImageAttachment and ICS share the image permission, Lab uses the lab-orders
            // permission, and documents are checked one by one from their PermPos and
            // AppCreatedBy. InboundCommunication and any type without a case keep whatever
            // ViewAllowed the engine returned.
            Action<QueueItemListing> updateViewAllowed = l =>
            {
                switch (l.ItemType)
                {
                    case ItemType.Document:
                        l.ViewAllowed = GetDocumentPermission(l.PermPos, l.AppCreatedBy);
                        break;
                    case ItemType.ImageAttachment:
                    case ItemType.ICS:
                        l.ViewAllowed = imagesViewAllowed;
                        break;
                    case ItemType.Lab:
                        l.ViewAllowed = labOrdersViewAllowed;
                        break;
                    case ItemType.InboundCommunication:
                        break;
                }
            };

            // The same action is passed for all three arrays, so pending, rejected and abnormal
            // listings follow identical view rules.
            queueItemListing.PendingQueueListings.Update(updateViewAllowed);
            queueItemListing.RejectedQueueListings.Update(updateViewAllowed);
            queueItemListing.AbnormalQueueListings.Update(updateViewAllowed);

            var mobileContext = Session.GetContext<MobileContext>();
            // The audit entry records the provider from the mobile context, not the session user,
            // together with that provider's formatted full name.
            AuditLog.Context[Session.SessionId].Paq.QueueViewed(
                mobileContext.Provider.ProviderId,
                Formatter.ToFullName(mobileContext.Provider.LastName, mobileContext.Provider.FirstName,
                    mobileContext.Provider.MiddleName));

            return queueItemListing;
        }

        #region AcceptItem
        /// <summary>
        /// Accepts one queue item for the session user; a missing permission ends the call quietly
        /// with a trace and no exception.
        /// </summary>
        public void AcceptDocument(SignoffInformation signoffInformation)
		{

            var settings = new ProviderApprovalQueueSettings();
            // A fresh settings object is used only as a holder for the permission maps; nothing
            // else in it is read here.
            PopulateOperationPermissions(settings);

            // The null test covers a user without the mobile permission, for whom
            // PopulateOperationPermissions assigns no map. ContainsKey then rejects item types
            // absent from the map, and the indexer rejects types whose permission is false.
            if(settings.AcceptAllowed == null || !settings.AcceptAllowed.ContainsKey(signoffInformation.ItemType) || !settings.AcceptAllowed[signoffInformation.ItemType])
            {
                Logger.Trace(
                    string.Format("user ({0}) does not have permission to accept paq item of type {1}", 
                        Session.User.UserId, signoffInformation.ItemType));

                return;
            }

            // The display name stored with the item comes from the cached user list, matched on
            // the session user's id.
            iFX.Cache.User user = ListCache.Lists.Users.Where(u => u.UserId == Session.User.UserId).SingleOrDefault();
            string userName = Formatter.ToFullName(user.LastName, user.FirstName, user.MiddleInitial);

            // Maps the mobile contract onto the data-access contract field by field, replacing any
            // client-supplied user name with the server-side userName.
            var si = new GalraNo.Contract.ProviderApprovalQueue.SignoffInformation
            {
                ItemId = signoffInformation.ItemId,
                ItemType = signoffInformation.ItemType,
                UserName = userName,
                ProviderId = signoffInformation.ProviderId,
                PersonId = signoffInformation.PersonId,
                EncounterId = signoffInformation.EncounterId,
                ItemName = signoffInformation.ItemName,
                ItemFile = signoffInformation.ItemFile,
                ItemFormat = signoffInformation.ItemFormat,
                AppCreatedBy = signoffInformation.AppCreatedBy
            };

		    // The data access is built directly with enterprise, practice, user id as a string and
		    // time zone, so the write is scoped to the session user.
		    using (var dataAccess = new ProviderApprovalQueueDataAccess(
		            Session.User.EnterpriseId, Session.User.PracticeId, Session.User.UserId.ToString(), Session.TimeZone))
		    {
		        dataAccess.AcceptItem(si);
		    }

            // The audit runs only after AcceptItem returns; if the save throws, nothing is
            // audited.
            var mobileContext = Session.GetContext<MobileContext>();
            if (signoffInformation.ItemType == ItemType.Document)
            {
                AuditLog.Context[Session.SessionId].Paq.DocumentAccepted(mobileContext.PersonId, userName, signoffInformation.ItemId,
                    mobileContext.Provider.ProviderId,
                    Formatter.ToFullName(mobileContext.Provider.LastName, mobileContext.Provider.FirstName, mobileContext.Provider.MiddleName));
            }
            else if (signoffInformation.ItemType == ItemType.ImageAttachment)
            {
                AuditLog.Context[Session.SessionId].Paq.ImageAccepted(mobileContext.PersonId, userName, signoffInformation.ItemId,
                mobileContext.Provider.ProviderId,
                Formatter.ToFullName(mobileContext.Provider.LastName, mobileContext.Provider.FirstName, mobileContext.Provider.MiddleName));
            }
            else if (signoffInformation.ItemType == ItemType.ICS)
            {
                // The ICS audit call receives ItemId twice, once in the common position and once
                // as its final argument.
                AuditLog.Context[Session.SessionId].Paq.ICSImageAccepted(mobileContext.PersonId, userName, signoffInformation.ItemId,
                mobileContext.Provider.ProviderId,
                Formatter.ToFullName(mobileContext.Provider.LastName, mobileContext.Provider.FirstName,
                    mobileContext.Provider.MiddleName), signoffInformation.ItemId);
            }
            else if (signoffInformation.ItemType == ItemType.LaboratoryTest)
            {
                // LaboratoryTest has its own order-accepted audit entry; Lab, InboundCommunication
                // and ntuc items are saved without an audit call in this method.
                AuditLog.Context[Session.SessionId].Paq.OrderAccepted(mobileContext.PersonId, userName, signoffInformation.ItemId,
                mobileContext.Provider.ProviderId,
                Formatter.ToFullName(mobileContext.Provider.LastName, mobileContext.Provider.FirstName, mobileContext.Provider.MiddleName));
            }
        }

		#endregion

		#region RejectItem

		/// <summary>
		/// Rejects one queue item for the session user, using the same gate, mapping, save and
		/// audit sequence as AcceptDocument.
		/// </summary>
		public void RejectDocument(SignoffInformation signoffInformation)
		{
            var settings = new ProviderApprovalQueueSettings();
            PopulateOperationPermissions(settings);

            // RejectAllowed holds entries only for Document, ntuc, ICS, ImageAttachment and
            // InboundCommunication, so LaboratoryTest and Lab items always fail the ContainsKey
            // test here and return after the trace.
            if (settings.RejectAllowed == null || !settings.RejectAllowed.ContainsKey(signoffInformation.ItemType) || !settings.RejectAllowed[signoffInformation.ItemType])
            {
                Logger.Trace(
                    string.Format("user ({0}) does not have permission to reject paq item of type {1}",
                        Session.User.UserId, signoffInformation.ItemType));

                return;
            }

            iFX.Cache.User user = ListCache.Lists.Users.Where(u => u.UserId == Session.User.UserId).SingleOrDefault();
            string userName = Formatter.ToFullName(user.LastName, user.FirstName, user.MiddleInitial);

            var si = new GalraNo.Contract.ProviderApprovalQueue.SignoffInformation
            {
                ItemId = signoffInformation.ItemId,
                ItemType = signoffInformation.ItemType,
                UserName = userName,
                ProviderId = signoffInformation.ProviderId,
                PersonId = signoffInformation.PersonId,
                EncounterId = signoffInformation.EncounterId,
                ItemName = signoffInformation.ItemName,
                ItemFile = signoffInformation.ItemFile,
                ItemFormat = signoffInformation.ItemFormat,
                AppCreatedBy = signoffInformation.AppCreatedBy
            };

            using (var dataAccess = new ProviderApprovalQueueDataAccess(
                Session.User.EnterpriseId, Session.User.PracticeId, Session.User.UserId.ToString(), Session.TimeZone))
            {
                // Only the Document, ImageAttachment and ICS branches below write an audit entry
                // after the reject is saved.
                dataAccess.RejectItem(si);
            }


            var mobileContext = Session.GetContext<MobileContext>();
            if (signoffInformation.ItemType == ItemType.Document)
            {
                AuditLog.Context[Session.SessionId].Paq.DocumentRejected(mobileContext.PersonId, userName, signoffInformation.ItemId,
                mobileContext.Provider.ProviderId,
                Formatter.ToFullName(mobileContext.Provider.LastName, mobileContext.Provider.FirstName, mobileContext.Provider.MiddleName));
            }
            else if (signoffInformation.ItemType == ItemType.ImageAttachment)
            {
                AuditLog.Context[Session.SessionId].Paq.ImageRejected(mobileContext.PersonId, userName, signoffInformation.ItemId,
                mobileContext.Provider.ProviderId,
                Formatter.ToFullName(mobileContext.Provider.LastName, mobileContext.Provider.FirstName, mobileContext.Provider.MiddleName));
            }
            else if (signoffInformation.ItemType == ItemType.ICS)
            {
                AuditLog.Context[Session.SessionId].Paq.ICSImageRejected(mobileContext.PersonId, userName, signoffInformation.ItemId,
                mobileContext.Provider.ProviderId,
                Formatter.ToFullName(mobileContext.Provider.LastName, mobileContext.Provider.FirstName,
                    mobileContext.Provider.MiddleName), signoffInformation.ItemId);
            }
        }

		#endregion

		#region Reassign Item
		
		/// <summary>
		/// Reassigns one queue item to another provider; besides the shared gate and mapping, it
		/// resolves the target provider's display name from the cached provider list.
		/// </summary>
		public void ReassignDocument(SignoffInformation signoffInformation)
		{
            var settings = new ProviderApprovalQueueSettings();
            PopulateOperationPermissions(settings);

            if (settings.ReassignAllowed == null || !settings.ReassignAllowed.ContainsKey(signoffInformation.ItemType) || !settings.ReassignAllowed[signoffInformation.ItemType])
            {
                Logger.Trace(
                    string.Format("user ({0}) does not have permission to reassign paq item of type {1}",
                        Session.User.UserId, signoffInformation.ItemType));

                return;
            }

            iFX.Cache.User user = ListCache.Lists.Users.Where(u => u.UserId == Session.User.UserId).SingleOrDefault();
            string userName = Formatter.ToFullName(user.LastName, user.FirstName, user.MiddleInitial);

            // The target is matched on ReassignedProviderId from the request, and its name is
            // stored on the item together with the id.
            iFX.Cache.Provider reassinedProvider = ListCache.Lists.Providers.Where(p => p.ProviderId == signoffInformation.ReassignedProviderId).SingleOrDefault();
            // The degree is appended after a space without trimming. Example: a formatted name
            // followed by " MD"; an empty degree leaves a trailing space, unlike
            // GetReassignmentUsers, which trims.
            string reassignedProviderName = Formatter.ToFullName(reassinedProvider.LastName, reassinedProvider.FirstName, reassinedProvider.MiddleName) + " " + reassinedProvider.Degree;

            var si = new GalraNo.Contract.ProviderApprovalQueue.SignoffInformation
            {
                ItemId = signoffInformation.ItemId,
                ItemType = signoffInformation.ItemType,
                UserName = userName,
                ProviderId = signoffInformation.ProviderId,
                PersonId = signoffInformation.PersonId,
                ReassignedProviderId = signoffInformation.ReassignedProviderId,
                ReassignedToProviderName = reassignedProviderName,
                EncounterId = signoffInformation.EncounterId,
                ItemName = signoffInformation.ItemName,
                ItemFile = signoffInformation.ItemFile,
                ItemFormat = signoffInformation.ItemFormat,
                AppCreatedBy = signoffInformation.AppCreatedBy
            };

            using (var dataAccess = new ProviderApprovalQueueDataAccess(
                Session.User.EnterpriseId, Session.User.PracticeId, Session.User.UserId.ToString(), Session.TimeZone))
            {
                // ReassignItem receives both the current ProviderId and the ReassignedProviderId,
                // plus the resolved display name.
                dataAccess.ReassignItem(si);
            }

            // Audit entries name the provider from the mobile context; the new provider's id and
            // name are not passed to the audit calls.
            var mobileContext = Session.GetContext<MobileContext>();
            if (signoffInformation.ItemType == ItemType.Document)
            {
                AuditLog.Context[Session.SessionId].Paq.DocumentReassigned(mobileContext.PersonId, userName, signoffInformation.ItemId,
                mobileContext.Provider.ProviderId,
                Formatter.ToFullName(mobileContext.Provider.LastName, mobileContext.Provider.FirstName, mobileContext.Provider.MiddleName));
            }
            else if (signoffInformation.ItemType == ItemType.ImageAttachment)
            {
                AuditLog.Context[Session.SessionId].Paq.ImageReassigned(mobileContext.PersonId, userName, signoffInformation.ItemId,
                mobileContext.Provider.ProviderId,
                Formatter.ToFullName(mobileContext.Provider.LastName, mobileContext.Provider.FirstName, mobileContext.Provider.MiddleName));
            }
            else if (signoffInformation.ItemType == ItemType.ICS)
            {
                AuditLog.Context[Session.SessionId].Paq.ICSImageReassigned(mobileContext.PersonId, userName, signoffInformation.ItemId,
                mobileContext.Provider.ProviderId,
                Formatter.ToFullName(mobileContext.Provider.LastName, mobileContext.Provider.FirstName,
                    mobileContext.Provider.MiddleName), signoffInformation.ItemId);
            }
        }

		#endregion

		/// <summary>
		/// Reads the comments for one queue item straight from data access with no permission check
		/// or audit; the result is returned after the data access is disposed.
		/// </summary>
		public IEnumerable<GalraNo.Contract.ProviderApprovalQueue.SignOffComment> GetSignoffComments(Guid queueItemId)
		{
			IEnumerable<GalraNo.Contract.ProviderApprovalQueue.SignOffComment> signOffComments;

			using (var dataAccess = CreateService<IProviderApprovalQueueDataAccess>())
			{
				signOffComments = dataAccess.GetSignoffComments(queueItemId);
			}

			return signOffComments;
		}

		/// <summary>
		/// Validates the length of a new sign-off comment and saves it. It returns 3999 and saves
		/// nothing when the computed length reaches 4000, and returns 0 after saving otherwise.
		/// </summary>
		public int AddSignOffComment(Guid itemId, SignOffComment mobileSignOffComment, ItemType itemType)
		{
			// Single requires exactly one cached user with the session user's id and throws
			// otherwise, unlike the SingleOrDefault lookups in the other methods.
			iFX.Cache.User user = ListCache.Lists.Users.Where(u => u.UserId == Session.User.UserId).Single();
			string authorName = Formatter.ToFullName(user.LastName, user.FirstName, user.MiddleInitial);
			string noteText = mobileSignOffComment.NoteText;
			// For Lab items the length checked is just the raw note length.
			int signOffTextLength = noteText.Length;

			if (itemType != ItemType.Lab)
			{
				// For other types a header of author, tab, local time as "MM/dd/yyyy hh:mm tt", a
				// space, the literal "TMZ" and CRLF is put in front of the note. This string is
				// used only for the length check.
				noteText = string.Format("{0}\t{1} {2}\r\n{3}",
					authorName,  // author name
					DateTime.Now.ToString("MM/dd/yyyy hh:mm tt"), // time
					"TMZ", //time zone
					mobileSignOffComment.NoteText);
				// The total is NoteTextLength plus the whole formatted string, which already
				// contains the note. Example: a 10-character author gives a 36-character header
				// (10 + 1 + 19 + 1 + 3 + 2); with a 100-character note and NoteTextLength 100, the
				// total is 100 + 136 = 236.
				signOffTextLength = mobileSignOffComment.NoteTextLength + noteText.Length;
			}

			// The limit is inclusive: a total of exactly 4000 is refused, while 3999 passes.
			if (signOffTextLength >= 4000)
			{
				return 3999;
			}

			// The stored comment carries the raw NoteText, not the formatted header version, with
			// the author name from the cache and the provider from the mobile context.
			var signOffComment = new GalraNo.Contract.ProviderApprovalQueue.SignOffComment()
			{
				AuthorName = authorName,
				DelegateIndicator = false,
				NoteText = mobileSignOffComment.NoteText,
				ProviderId = Session.GetContext<MobileContext>().ProviderId,
			};

			using (var dataAccess = new ProviderApprovalQueueDataAccess(
				Session.User.EnterpriseId, Session.User.PracticeId, Session.User.UserId.ToString(), Session.TimeZone))
			{
				dataAccess.AddSignOffComment(itemId, signOffComment, itemType);
			}

			return 0;
		}

		/// <summary>
		/// Lists the providers an item can be reassigned to in the session user's practice, sorted
		/// by last, first and middle name.
		/// </summary>
		public IEnumerable<ReassignmentUser> GetReassignmentUsers()
		{
            // The join keeps only provider-practice rows for this practice that are attending,
            // PAQ-enabled and not deleted, and drops deleted providers. A provider appears once
            // for each matching practice row.
            return (
                    from pm in ListCache.Lists.Providers
                    join pp in ListCache.Lists.ProviderPractices on pm.ProviderId equals pp.ProviderId
                    where pp.PracticeId == Session.User.PracticeId && pp.AttendingIndicator && pp.EnablePaqIndicator && pp.DeleteIndicator == false && pm.DeleteInd == false
                    orderby pm.LastName, pm.FirstName, pm.MiddleName
                    select new ReassignmentUser
                    {
                        // DisplayName is the formatted name plus degree, trimmed so that an empty
                        // degree leaves no trailing space.
                        ProviderId = pm.ProviderId,
                        DisplayName = (Formatter.ToFullName(pm.LastName, pm.FirstName, pm.MiddleName) + " " + pm.Degree)
						.Trim(),
					})
                .ToList()
                .ToArray();
        }

		/// <summary>
		/// Gets the document permission.
		/// </summary>
		/// <param name="docPermPos">The document permission position.</param>
		/// <param name="appName">Name of the application.</param>
		/// <returns></returns>
		public bool GetDocumentPermission(int docPermPos, string appName)
		{

			// Uppercasing is redundant with the case-insensitive comparisons below; a null or
			// empty name is left as is and matches none of them.
			if (!string.IsNullOrEmpty(appName))
			{
				appName = appName.ToUpper();
			}

			// Application checks come before the position check, so a ROSETTA document uses the
			// Rosetta permission even when docPermPos is positive.
			if (string.Compare(appName, "ROSETTA", true) == 0)
			{
				//user has rosetta permission
				return Session.User.HasPermission(PermissionType.Read, PermissionTokenType.Global,
					IDDMR_DOCUMENTS_ROSETTA);
			}

			// FILEMON and DOCMON documents share the RTF permission.
			if (string.Compare(appName, "FILEMON", true) == 0 || string.Compare(appName, "DOCMON", true) == 0)
			{
				//user has rtf permission
				return Session.User.HasPermission(PermissionType.Read, PermissionTokenType.Global,
					IDDMR_DOCUMENTS_RTF);
			}

			// A zero or negative position means no document rule applies, so the
			// unassigned-document permission decides; positive values are used as custom
			// permission tokens below.
			if (docPermPos <= 0)
			{
				//user has unassigned permission
				return Session.User.HasPermission(PermissionType.Read, PermissionTokenType.Global,
					IDDMR_DOCUMENTS_UNASSIGNED);
			}

			//check for mobile custom perm on doc_rule_id
			return Session.User.HasPermission(PermissionType.Read, PermissionTokenType.Custom, docPermPos);
		}

		#endregion

		#region Private Methods



        /// <summary>
        /// Global permission positions used by GetDocumentPermission for Rosetta, RTF and
        /// unassigned documents.
        /// </summary>
        private const int IDDMR_DOCUMENTS_ROSETTA = 664; 
        private const int IDDMR_DOCUMENTS_RTF = 662;    
        private const int IDDMR_DOCUMENTS_UNASSIGNED = 663;
        /// <summary>
        /// Preference name read in GetSettings for the queue mode flag string.
        /// </summary>
        private const string PaqSettings = "PAQ Settings";

        /// <summary>
        /// Fills the accept, reassign and reject maps for the session user; without the global
        /// mobile permission the maps are not assigned at all, which the callers test for with
        /// null.
        /// </summary>
        private void PopulateOperationPermissions(ProviderApprovalQueueSettings providerApprovalQueueSettings)
        {
            // All mobile checks here use PermissionType.All, while the view checks in
            // GetQueueItemSummary and GetDocumentPermission use PermissionType.Read.
            var hasMobilePermission = Session.User.HasPermission(PermissionType.All, PermissionTokenType.Global, PermPos.K_PERM_POS_MOBILE);
            if (hasMobilePermission)
            {
                // LaboratoryTest and Lab are both governed by the lab-orders accept permission.
                providerApprovalQueueSettings.AcceptAllowed = new Dictionary<ItemType, bool>()
                {
                    { ItemType.Document, Session.User.HasPermission(PermissionType.All, PermissionTokenType.Global, PermPos.K_PERM_POS_MOBILE_PAQ_DOCUMENTS_ACCEPT) },
                    { ItemType.ntuc, Session.User.HasPermission(PermissionType.All, PermissionTokenType.Global, PermPos.K_PERM_POS_MOBILE_PAQ_UCVIEWER_ACCEPT) },
                    { ItemType.ICS, Session.User.HasPermission(PermissionType.All, PermissionTokenType.Global, PermPos.K_PERM_POS_MOBILE_PAQ_ICS_ACCEPT) },
                    { ItemType.ImageAttachment, Session.User.HasPermission(PermissionType.All, PermissionTokenType.Global, PermPos.K_PERM_POS_MOBILE_PAQ_ATTACHMENTS_ACCEPT) },
                    { ItemType.InboundCommunication, Session.User.HasPermission(PermissionType.All, PermissionTokenType.Global, PermPos.K_PERM_POS_MOBILE_PAQ_INBOUND_COMM_ACCEPT) },
                    { ItemType.LaboratoryTest, Session.User.HasPermission(PermissionType.All, PermissionTokenType.Global, PermPos.K_PERM_POS_MOBILE_PAQ_LAB_ORDERS_ACCEPT) },
                    { ItemType.Lab, Session.User.HasPermission(PermissionType.All, PermissionTokenType.Global, PermPos.K_PERM_POS_MOBILE_PAQ_LAB_ORDERS_ACCEPT) }
                };

                // LaboratoryTest and Lab again share the lab-orders reassign permission.
                providerApprovalQueueSettings.ReassignAllowed = new Dictionary<ItemType, bool>()
                {
                    { ItemType.Document, Session.User.HasPermission(PermissionType.All, PermissionTokenType.Global, PermPos.K_PERM_POS_MOBILE_PAQ_DOCUMENTS_REASSIGN) },
                    { ItemType.ntuc, Session.User.HasPermission(PermissionType.All, PermissionTokenType.Global, PermPos.K_PERM_POS_MOBILE_PAQ_UCVIEWER_REASSIGN) },
                    { ItemType.ICS, Session.User.HasPermission(PermissionType.All, PermissionTokenType.Global, PermPos.K_PERM_POS_MOBILE_PAQ_ICS_REASSIGN) },
                    { ItemType.ImageAttachment, Session.User.HasPermission(PermissionType.All, PermissionTokenType.Global, PermPos.K_PERM_POS_MOBILE_PAQ_ATTACHMENTS_REASSIGN) },
                    { ItemType.InboundCommunication, Session.User.HasPermission(PermissionType.All, PermissionTokenType.Global, PermPos.K_PERM_POS_MOBILE_PAQ_INBOUND_COMM_REASSIGN) },
                    { ItemType.LaboratoryTest, Session.User.HasPermission(PermissionType.All, PermissionTokenType.Global, PermPos.K_PERM_POS_MOBILE_PAQ_LAB_ORDERS_REASSIGN) },
                    { ItemType.Lab, Session.User.HasPermission(PermissionType.All, PermissionTokenType.Global, PermPos.K_PERM_POS_MOBILE_PAQ_LAB_ORDERS_REASSIGN) }
                };

                // This map has no LaboratoryTest or Lab key, so lookups for those types fail
                // ContainsKey in RejectDocument.
                providerApprovalQueueSettings.RejectAllowed = new Dictionary<ItemType, bool>()
                {
                    { ItemType.Document, Session.User.HasPermission(PermissionType.All, PermissionTokenType.Global, PermPos.K_PERM_POS_MOBILE_PAQ_DOCUMENTS_REJECT) },
                    { ItemType.ntuc, Session.User.HasPermission(PermissionType.All, PermissionTokenType.Global, PermPos.K_PERM_POS_MOBILE_PAQ_UCVIEWER_REJECT) },
                    { ItemType.ICS, Session.User.HasPermission(PermissionType.All, PermissionTokenType.Global, PermPos.K_PERM_POS_MOBILE_PAQ_ICS_REJECT) },
                    { ItemType.ImageAttachment, Session.User.HasPermission(PermissionType.All, PermissionTokenType.Global, PermPos.K_PERM_POS_MOBILE_PAQ_ATTACHMENTS_REJECT) },
                    { ItemType.InboundCommunication, Session.User.HasPermission(PermissionType.All, PermissionTokenType.Global, PermPos.K_PERM_POS_MOBILE_PAQ_INBOUND_COMM_REJECT) }
                };
            }
        }
        #endregion
    }
}

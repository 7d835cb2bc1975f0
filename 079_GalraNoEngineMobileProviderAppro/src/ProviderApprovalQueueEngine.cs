/*
 * Builds the provider approval queue lists for a mobile client: pending, rejected and abnormal
 * items for the provider linked to the session user. Each public list call first runs
 * GetAccessInformation and returns an empty list when access is denied. Otherwise it reads the
 * user's PAQ preference string, fetches items from the data-access service, filters and optionally
 * truncates them, converts each one to a QueueItemListing with a localized timestamp and a
 * priority label, and finally orders them by the sort column and direction in that preference
 * string. The user-provider link comes from cached lists joined against the session's user,
 * enterprise and practice.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.ServiceModel;
using GalraNo.Contract.Mobile.ProviderApprovalQueue;
using GalraNo.Contract.ProviderApprovalQueue;
using GalraNo.Core;
using GalraNo.Data;
using GalraNo.DataAccess.ProviderApprovalQueue;
using GalraNo.iFX.Cache;
using GalraNo.iFX.Core;
using GalraNo.iFX.Formatter;
using RenvoVo.Server;
using SortOrder = GalraNo.Contract.ProviderApprovalQueue.SortOrder;

namespace GalraNo.Engine.Mobile.ProviderApprovalQueue
{
    /// <summary>
    /// In-process service engine that serves queue listings; it holds no per-request state besides
    /// the static description flag below.
    /// </summary>
    [InProcServiceBehavior]
    [IxlaTra]
    public class ProviderApprovalQueueEngine : InProcServiceBase, IProviderApprovalQueueEngine
    {
        /// <summary>
        /// Preference name passed with the user id to PreferenceHelper.GetUserPreference to read
        /// the user's PAQ settings string.
        /// </summary>
        private const string PaqSettings = "PAQ Settings";

        /// <summary>
        /// Passed to GetUserPreference with the setting name. The string that call returns is read
        /// by position: index 3 picks the sort column, index 4 the direction, and index 9, if
        /// present, the timestamp shown.
        /// </summary>
        private const string DefaultPaqSettings = "1103D0014M";

        /// <summary>
        /// Status flag sent to the data layer for both Pending and Abnormal requests, because
        /// abnormal items are a filtered subset of pending ones.
        /// </summary>
        private const char PendingFlag = 'P';

        /// <summary>
        /// Status flag sent to the data layer only for Rejected requests.
        /// </summary>
        private const char RejectedFlag = 'R';

        /// <summary>
        /// Static, so it is shared by every engine instance in the process. It is null until the
        /// first lab order goes through GetItemFile, and true from then on.
        /// </summary>
        private static bool? _showTestDescription;

        /// <summary>
        /// ItemFile codes that count as abnormal for lab orders. Through GetLabPriority these are
        /// Abnormal, Low, High and VeryHigh; only "1" (Normal) is left out.
        /// </summary>
        private readonly string[] _abnormalPriorities = new[] { "2", "3", "4", "5" };

        /// <summary>
        /// Nothing to release; the data-access service and database clients are disposed where they
        /// are created.
        /// </summary>
        public void Dispose()
        {
        }

        #region Providers API

        /// <summary>
        ///     Returns a list of pending QueueItemListing's. The list will be empty if no items are found.
        /// </summary>
        /// <param name="queueItemType">Type of the QueueItem being request.</param>
        /// <param name="limit">The number of items to retrieve. If not provided then all items are retrieved.</param>
        /// <returns>
        ///     List of QueueItemListing. Empty list if none are found. Matching provider name may also be empty if it could
        /// not be determined.
        /// </returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<QueueItemListing> GetPendingItemsLimit(QueueItemType queueItemType, int limit)
        {
            // A limit of 0 means no truncation; see ConvertToIQueueItemListing.
            return ConvertToIQueueItemListing(QueueItemStatus.Pending, queueItemType, limit);
        }

        /// <summary>
        ///     Returns a list of rejected QueueItemListing's. The list will be empty if no items are found.
        /// </summary>
        /// <param name="queueItemType">Type of the QueueItem being request.</param>
        /// <param name="limit">The number of items to retrieve. If not provided then all items are retrieved.</param>
        /// <returns>
        ///     List of QueueItemListing. Empty list if none are found. Matching provider name may also be empty if it could
        /// not be determined.
        /// </returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<QueueItemListing> GetRejectedItemsLimit(QueueItemType queueItemType, int limit)
        {
            // Fetched with RejectedFlag, the only status that does not use PendingFlag.
            return ConvertToIQueueItemListing(QueueItemStatus.Rejected, queueItemType, limit);
        }

        /// <summary>
        ///     Returns a list of abnormal QueueItemListing's. The list will be empty if no items are found.
        /// </summary>
        /// <param name="queueItemType">Type of the QueueItem being request.</param>
        /// <param name="limit">The number of items to retrieve. If not provided then all items are retrieved.</param>
        /// <returns>List of QueueItemListing. Empty list if none are found.</returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<QueueItemListing> GetAbnormalItemsLimit(QueueItemType queueItemType, int limit)
        {
            // Fetched as pending items and then narrowed to lab orders with an abnormal priority
            // code.
            return ConvertToIQueueItemListing(QueueItemStatus.Abnormal, queueItemType, limit);
        }

        #endregion

        /// <summary>
        ///     Determines whether a user has PAQ access
        /// </summary>
        /// <returns>AccessInformation containing whether or not the user has access.</returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public AccessInformation GetAccessInformation()
        {
            // The checks below run in order, and the first one that fails sets the denial reason,
            // so a user can get only one reason per call.
            var info = new AccessInformation();
            // Null when the session user has no provider cross-reference in this enterprise and
            // practice. It throws if the join yields more than one row.
            var providerLinkedToUser = GetUserProviderLink();

            // System-wide switch: any value other than 'Y' denies every user before the provider
            // link is checked.
            if (PreferenceCache.Groups.System.First().Preference<char>(SystemInformationKey.AllowProviderApprovalQueue) !=
                'Y')
            {
                // Denied by the system-wide setting.
                info.AccessAllowed = false;
                info.ReasonDenied = AccessInformation.ReasonDeniedType.ProviderApprovalQueueIsNotAllowed;
            }
            else if (providerLinkedToUser == null)
            {
                // Denied because the user has no provider link in the session's enterprise and
                // practice.
                info.AccessAllowed = false;
                info.ReasonDenied = AccessInformation.ReasonDeniedType.UserHasNoProviderLink;
            }
            else if (providerLinkedToUser.EffectiveDate != DateTime.MinValue &&
                     DateTime.Now < providerLinkedToUser.EffectiveDate)
            {
                // DateTime.MinValue means no effective date was set; otherwise access starts only
                // once the current local time reaches that date.
                info.AccessAllowed = false;
                // Denied because the link's effective date is still in the future.
                info.ReasonDenied = AccessInformation.ReasonDeniedType.UserProviderLinkEffectiveDateExceeded;
            }
            else if (providerLinkedToUser.EndDate != DateTime.MinValue &&
                     DateTime.Now > providerLinkedToUser.EndDate)
            {
                // DateTime.MinValue means no end date; otherwise access ends once the current
                // local time passes it.
                info.AccessAllowed = false;
                // Denied because the link's end date has passed.
                info.ReasonDenied = AccessInformation.ReasonDeniedType.UserProviderLinkEndDateExceeded;
            }
            else if (providerLinkedToUser.DeleteInd)
            {
                // DeleteInd is copied from the provider record, not from the cross-reference.
                info.AccessAllowed = false;
                // Denied because the linked provider is marked deleted.
                info.ReasonDenied = AccessInformation.ReasonDeniedType.UserProviderLinkDeleted;
            }
            else if (
                ListCache.Lists.ProviderPractices.Where(
                    ppm =>
                        ppm.DeleteIndicator == false 
                        && ppm.PracticeId == Session.PracticeId 
                        && ppm.ProviderId == providerLinkedToUser.ProviderId)
                    .Select(ppm => ppm.EnablePaqIndicator)
                    .SingleOrDefault() == false)
            {
                // If no active provider-practice row matches, SingleOrDefault yields false and
                // access is denied. Two or more matching rows make it throw instead.
                info.AccessAllowed = false;
                // Denied because PAQ is not enabled for this provider in the session practice.
                info.ReasonDenied = AccessInformation.ReasonDeniedType.UserProviderPracticeEnablePaqNotEnabled;
            }
            else
            {
                // Every check passed, so the user may use the queue.
                info.AccessAllowed = true;
            }

            // ReasonDenied is set only on the denial branches.
            return info;
        }

        /// <summary>
        /// Returns the listing for one status and item type, or an empty list when access is
        /// denied. Type filtering and the limit are applied before conversion, and sorting is
        /// applied after it.
        /// </summary>
        private IEnumerable<QueueItemListing> ConvertToIQueueItemListing(
            QueueItemStatus status,
            QueueItemType queueItemType, 
            int limit)
        {
            // Stays empty when access is denied, so callers never receive null.
            var response = new List<QueueItemListing>();

            // This repeats the full access check, including a second provider-link lookup, on
            // every list request.
            if (GetAccessInformation().AccessAllowed)
            {
                // GetSortOrder and GetSortColumn index this string at positions 4 and 3 without a
                // length check, so a string shorter than five characters throws later in
                // SortResults.
                var userDefaultSort = PreferenceHelper.GetUserPreference(DefaultPaqSettings, PaqSettings, Session.UserId);

                // Read once per request and applied to every item's display timestamp.
                var QItemDateTimeDisplayType = GetDateDisplayType(userDefaultSort);
                // Not null here, because GetAccessInformation has just denied access when no link
                // exists.
                var providerLinkedToUser = GetUserProviderLink();

                // The service is disposed when the using block ends, and only if it implements
                // IDisposable.
                var dalQueueItems = CreateService<IProviderApprovalQueueDataAccess>();
                // Fully qualified to use the contract QueueItem type rather than another type of
                // the same name.
                var queueItems = new List<Contract.ProviderApprovalQueue.QueueItem>();
                using (dalQueueItems as IDisposable)
                {
                    // Abnormal requests reach here with PendingFlag, because only Rejected selects
                    // RejectedFlag.
                    queueItems.AddRange(
                        dalQueueItems.GetItems(
                            Session.EnterpriseId,
                            Session.PracticeId,
                            providerLinkedToUser.ProviderId,
                            Session.UserId,
                            status == QueueItemStatus.Rejected ? RejectedFlag : PendingFlag));
                }

                // For lab orders ItemFile holds the priority code, which is why it is compared
                // against _abnormalPriorities.
                if (status == QueueItemStatus.Abnormal)
                {
                    // We need to limit to the items that are true Abnormal items
                    queueItems = queueItems.Where(l => l.ItemType == ItemType.LABORDER && _abnormalPriorities.Contains(l.ItemFile)).ToList();
                }

                // UNKNOWN means no filtering by type.
                var dataRowItemType = ItemType.UNKNOWN;
                if (queueItemType != QueueItemType.UNKNOWN)
                {
                    // Maps the contract enum to the data enum by member name. A QueueItemType name
                    // with no ItemType member of the same name makes Enum.Parse throw
                    // ArgumentException.
                    dataRowItemType = (ItemType)Enum.Parse(typeof(ItemType), queueItemType.ToString());
                }

                // For example, a LABORDER request keeps only LABORDER rows, and UNKNOWN keeps all
                // rows.
                queueItems = queueItems.Where(l => queueItemType == QueueItemType.UNKNOWN || l.ItemType == dataRowItemType).ToList();

                // just take the number requested in sort order
                if (limit != default(int) && queueItems.Any())
                {
                    // Chooses which items survive by ItemFile descending, as a string comparison:
                    // lab items with code "5" are kept before "2". The order of the final response
                    // still comes from SortResults.
                    queueItems =
                        queueItems.Where(l => queueItemType == QueueItemType.UNKNOWN || l.ItemType == dataRowItemType)
                            .OrderByDescending(l => l.ItemFile)
                            .Take(limit)
                            .ToList();
                }

                // convert the items to QueueItemListing
                response.AddRange(queueItems.Select(item => CreateQueueItemListing(item, QItemDateTimeDisplayType, providerLinkedToUser, status)));

                // now sort it
                var sorted = SortResults(response, userDefaultSort);
                // The list is cleared and refilled rather than replaced, so the caller still
                // receives this same List instance.
                response.Clear();
                response.AddRange(sorted);
            }

            // The items are already sorted by the user's preference.
            return response;
        }

        /// <summary>
        /// Joins cached providers to user-provider cross-references by provider id, then left-joins
        /// relationships so that a missing relationship gives an empty RelationshipDesc. Rows are
        /// filtered to the session user, enterprise and practice. Returns null when nothing
        /// matches, and throws if more than one row matches, for example when one cross-reference
        /// joins several relationships.
        /// </summary>
        private UserProviderLink GetUserProviderLink()
        {
            return ListCache.Lists.Providers
                .Join(
                    ListCache.Lists.UserProviderXrefs,
                    p => p.ProviderId,
                    xref => xref.ProviderId,
                    (p, xref) => new {p, xref})
                .GroupJoin(
                    ListCache.Lists.UserProviderRelationships,
                    l => l.xref.RelationshipId,
                    upr => upr.RelationshipId,
                    (l, uprxref) => new {l, uprxref})
                .SelectMany(l => l.uprxref.DefaultIfEmpty(), (l, xrefrelation) => new {l, xrefrelation})
                .Where(l =>
                    l.l.l.xref.UserId == Session.UserId 
                    && l.l.l.xref.EnterpriseId == Session.EnterpriseId
                    && l.l.l.xref.PracticeId == Session.PracticeId)
                .Select(
                    l =>
                        new UserProviderLink {
                            ProviderId = l.l.l.p.ProviderId,
                            LastName = l.l.l.p.LastName,
                            FirstName = l.l.l.p.FirstName,
                            MiddleName = l.l.l.p.MiddleName,
                            Degree = l.l.l.p.Degree,
                            DeleteInd = l.l.l.p.DeleteInd,
                            EffectiveDate = l.l.l.xref.EffectiveDate,
                            EndDate = l.l.l.xref.EndDate,
                            UserId = l.l.l.xref.UserId,
                            RelationshipDesc = l.xrefrelation != null ? l.xrefrelation.RelationshipDesc : string.Empty
                        })
                .SingleOrDefault();
        }

        /// <summary>
        /// Decodes the sort column and direction from the preference string and orders the items to
        /// match. Any column value without a case here leaves the input order unchanged; the
        /// results are materialized as arrays.
        /// </summary>
        private static IEnumerable<QueueItemListing> SortResults(IEnumerable<QueueItemListing> queueItems, string userPreferenceString)
        {
            var newDescending = GetSortOrder(userPreferenceString);
            var newSortColumn = GetSortColumn(userPreferenceString);
            switch (newSortColumn)
            {
                // This column orders by DisplayTimestamp, then by ItemName ascending as the
                // tie-breaker in both directions.
                case SortColumn.PROVIDERNAME:
                    {
                        if (newDescending == SortOrder.Ascending)
                        {
                            queueItems =
                                queueItems.OrderBy(qi => qi.DisplayTimestamp)
                                    .ThenBy(qi => qi.ItemName)
                                    .ToArray();
                        }
                        else
                        {
                            queueItems =
                                queueItems.OrderByDescending(qi => qi.DisplayTimestamp)
                                    .ThenBy(qi => qi.ItemName)
                                    .ToArray();
                        }
                        break;
                    }
                // Orders by DisplayString alone, with no tie-breaker.
                case SortColumn.ITEMNAME:
                    {
                        if (newDescending == SortOrder.Ascending)
                        {
                            queueItems = queueItems.OrderBy(qi => qi.DisplayString)
                                .ToArray();
                        }
                        else
                        {
                            queueItems = queueItems.OrderByDescending(qi => qi.DisplayString)
                                .ToArray();
                        }
                        break;
                    }
                // ItemType is always ascending here; the direction applies only to DisplayString
                // inside each type.
                case SortColumn.ITEMTYPE:
                    {
                        if (newDescending == SortOrder.Ascending)
                        {
                            queueItems =
                                queueItems.OrderBy(qi => qi.ItemType)
                                    .ThenBy(qi => qi.DisplayString)
                                    .ToArray();
                        }
                        else
                        {
                            queueItems =
                                queueItems.OrderBy(qi => qi.ItemType)
                                    .ThenByDescending(qi => qi.DisplayString)
                                    .ToArray();
                        }
                        break;
                    }
                // Orders by the formatted full patient name, with DisplayTimestamp ascending as
                // the tie-breaker in both directions.
                case SortColumn.PATIENT:
                    {
                        if (newDescending == SortOrder.Ascending)
                        {
                            queueItems =
                                queueItems.OrderBy(qi => Formatter.ToFullName(qi.PatientLastName, qi.PatientFirstName, qi.PatientMiddleName))
                                    .ThenBy(qi => qi.DisplayTimestamp)
                                    .ToArray();
                        }
                        else
                        {
                            queueItems =
                                queueItems.OrderByDescending(qi => Formatter.ToFullName(qi.PatientLastName, qi.PatientFirstName, qi.PatientMiddleName))
                                    .ThenBy(qi => qi.DisplayTimestamp)
                                    .ToArray();
                        }
                        break;
                    }
            }

            return queueItems;
        }

        /// <summary>
        /// Builds the label shown for an item. For lab orders it combines the priority label with
        /// the raw ItemFile code; any other type returns ItemFile unchanged.
        /// </summary>
        private static string GetItemFile(ItemType itemtype, string itemFile, LabPriority labPriority)
        {
            string itemFileStringObj;
            if (itemtype == ItemType.LABORDER)
            {
                // The logic for the _showTestDescription was originally to read from a config file 
                // or registry key, this determined whether to  show the abnormal/critical values 
                // with the test or the test individually
                // we currently have no use for the registery keys etc anymore, however, we may 
                // want to use this logic further down the road.
                if (_showTestDescription == null)
                {
                    // The flag is set to true straight afterwards, so the first branch below is
                    // the one taken once this has run.
                    _showTestDescription = false;
                    _showTestDescription = true;
                }

                if (_showTestDescription != null && ((bool)_showTestDescription) && (bool)_showTestDescription)
                {
                    // With no priority, GetPriorityString returns empty, giving "Order: <code>".
                    // Otherwise the label is followed by ": ", so ItemFile "4" becomes "<High>: 4"
                    // and Normal ("1") becomes ": 1".
                    var extraSpace = labPriority == LabPriority.None ? $"{ProviderApprovalQueue.Order}: " : ": ";
                    itemFileStringObj = $"{GetPriorityString(labPriority)}{extraSpace}{itemFile}";
                }
                else
                {
                    // Produces the Order text alone when there is no priority, and otherwise
                    // Order, ": " and the priority label.
                    var extraSpace = labPriority == LabPriority.None ? "" : ": ";
                    itemFileStringObj = $"{ProviderApprovalQueue.Order}{extraSpace}{GetPriorityString(labPriority)}";
                }
            }
            else
            {
                itemFileStringObj = itemFile;
            }

            return itemFileStringObj;
        }

        /// <summary>
        /// Returns the localized label for Abnormal, High, Low and VeryHigh. Normal, None and any
        /// other value return an empty string.
        /// </summary>
        private static string GetPriorityString(LabPriority labPriority)
        {
            var itemFile = string.Empty;
            switch (labPriority)
            {
                case LabPriority.Abnormal:
                {
                    itemFile = ProviderApprovalQueue.Abnormal;
                    break;
                }

                case LabPriority.High:
                {
                    itemFile = ProviderApprovalQueue.High;
                    break;
                }

                case LabPriority.Low:
                {
                    itemFile = ProviderApprovalQueue.Low;
                    break;
                }

                case LabPriority.VeryHigh:
                {
                    itemFile = ProviderApprovalQueue.VeryHigh;
                    break;
                }
            }

            return itemFile;
        }

        /// <summary>
        /// Maps lab order codes "1" to "5" to Normal, Abnormal, Low, High and VeryHigh. Any other
        /// type, or an unknown code such as "6" or null, returns None.
        /// </summary>
        private static LabPriority GetLabPriority(ItemType itemType, string priority)
        {
            if (itemType != ItemType.LABORDER)
            {
                return LabPriority.None;
            }

            switch (priority)
            {
                case "1":
                    {
                        return LabPriority.Normal;
                    }

                case "2":
                    {
                        return LabPriority.Abnormal;
                    }

                case "3":
                    {
                        return LabPriority.Low;
                    }

                case "4":
                    {
                        return LabPriority.High;
                    }

                case "5":
                    {
                        return LabPriority.VeryHigh;
                    }
            }

            return LabPriority.None;
        }

        /// <summary>
        /// Picks the timestamp and matching time zone value chosen by the preference, and lets the
        /// database helper localize it. Any unrecognized display type falls back to the created
        /// timestamp. The time zone abbreviation comes back through the out parameter.
        /// </summary>
        private static DateTime GetDisplayTime(DatabaseClient client,
            DateTimeDisplayType dateTimeDisplayType,
            DateTime createdTimestamp,
            DateTime modifyTimestamp,
            DateTime encounterTimestamp,
            int createTimeStampTimeZone,
            int modifyTimeStampTimeZone,
            int encounterTimeStampTimeZone,
            out string timeZoneAbbreviation)
        {
            DateTime returnedTimestamp;
            switch (dateTimeDisplayType)
            {
                case DateTimeDisplayType.CreatedTimeStamp:
                {
                    client.TimeZoneDbHelper.GetLocalizedInfo(createdTimestamp, createTimeStampTimeZone, out returnedTimestamp, out timeZoneAbbreviation);
                    break;
                }

                case DateTimeDisplayType.ModifyTimeStamp:
                {
                    client.TimeZoneDbHelper.GetLocalizedInfo(modifyTimestamp, modifyTimeStampTimeZone, out returnedTimestamp, out timeZoneAbbreviation);
                    break;
                }

                case DateTimeDisplayType.EncounterTimestamp:
                {
                    client.TimeZoneDbHelper.GetLocalizedInfo(encounterTimestamp, encounterTimeStampTimeZone, out returnedTimestamp, out timeZoneAbbreviation);
                    break;
                }

                default:
                {
                    client.TimeZoneDbHelper.GetLocalizedInfo(createdTimestamp, createTimeStampTimeZone, out returnedTimestamp, out timeZoneAbbreviation);

                    break;
                }
            }

            return returnedTimestamp;
        }

        /// <summary>
        /// Copies the queue item into a listing, adding the localized display time, the lab
        /// priority, the formatted ItemFile label and the signing provider. Status is the requested
        /// one, so abnormal items carry Abnormal even though they were fetched as pending.
        /// </summary>
        private static QueueItemListing CreateQueueItemListing(
            Contract.ProviderApprovalQueue.QueueItem qi,
            DateTimeDisplayType qitemDateTimeDisplayType,
            UserProviderLink providerLinkedToUser,
            QueueItemStatus status)
        {
            // we need a database client to convert UTC to local time.
            var client = new DatabaseClient(
                InstanceMgr.ProcessInstance,
                Settings.MainDbDriver,
                Settings.MainDbConnectionString);

            // timeZoneAbbreviation is assigned by GetDisplayTime when DisplayTimestamp is
            // initialized, before it is read further down this same initializer.
            var item = new QueueItemListing
                {
                    UniqueId = qi.UniqueId,
                    DisplayTimestamp = GetDisplayTime(
                        client,
                        qitemDateTimeDisplayType,
                        qi.CreateTimeStamp,
                        qi.ModifyTimeStamp,
                        qi.EncounterTimeStamp,
                        qi.CreateTimeStampTimeZone,
                        qi.ModifyTimeStampTimeZone,
                        qi.EncounterTimeStampTimeZone,
                        out var timeZoneAbbreviation),
                    LabPriority = GetLabPriority(qi.ItemType, qi.ItemFile),
                    ItemFile = GetItemFile(qi.ItemType, qi.ItemFile, GetLabPriority(qi.ItemType, qi.ItemFile)),
                    DisplayTimestampTimeZoneAbbreviation = timeZoneAbbreviation,
                    ItemName = qi.ItemName,
                    ItemDescription = qi.ItemDescription,
                    Format = qi.Format,
                    ItemType = qi.ItemType,
                    PersonId = qi.PersonId,
                    EncounterId = qi.EncounterId,
                    SignoffProviderId = providerLinkedToUser.ProviderId,
                    PatientFirstName = qi.FirstName,
                    PatientMiddleName = qi.MiddleName,
                    PatientLastName = qi.LastName,
                    AppCreatedBy = qi.ApplicationCreatedBy,
                    PermPos = qi.PermPos,
                    Status = status
                };
            // Each item opens and disposes its own client, so a request opens one client per
            // returned item.
            client.Dispose();
            return item;
        }

        /// <summary>
        /// Position 4 equal to 'A' means ascending; any other character means descending.
        /// </summary>
        private static SortOrder GetSortOrder(string preferenceString)
        {
            // Throws IndexOutOfRangeException for strings shorter than five characters, and
            // NullReferenceException for null.
            var getDescendingFromPreference = preferenceString[4];
            if (getDescendingFromPreference == 'A')
            {
                return SortOrder.Ascending;
            }

            return SortOrder.Descending;
        }

        /// <summary>
        /// Position 3: '0' gives ITEMTYPE, '1' ITEMNAME, '2' PATIENT, and '3' or any other
        /// character gives PROVIDERNAME.
        /// </summary>
        private static SortColumn GetSortColumn(string preferenceString)
        {
            var getSortColumnFromPreference = preferenceString[3];
            switch (getSortColumnFromPreference)
            {
                case '0':
                    return SortColumn.ITEMTYPE;
                case '1':
                    return SortColumn.ITEMNAME;
                case '2':
                    return SortColumn.PATIENT;
                case '3':
                    return SortColumn.PROVIDERNAME;
                default:
                    return SortColumn.PROVIDERNAME;
            }
        }

        /// <summary>
        /// Position 9 selects the timestamp: 'C' created, 'M' modified, 'E' encounter. 'D' or any
        /// other character gives created.
        /// </summary>
        private static DateTimeDisplayType GetDateDisplayType(string preferenceString)
        {
            // Strings of nine characters or fewer fall back to 'M', the modify timestamp, so older
            // or shorter strings still work here.
            var getDateDisplayTypeFromPreference = preferenceString.Length > 9 ? preferenceString[9] : 'M';
            switch (getDateDisplayTypeFromPreference)
            {
                case 'C':
                    {
                        return DateTimeDisplayType.CreatedTimeStamp;
                    }

                case 'M':
                    {
                        return DateTimeDisplayType.ModifyTimeStamp;
                    }

                case 'E':
                    {
                        return DateTimeDisplayType.EncounterTimestamp;
                    }

                case 'D':
                default:
                    {
                        return DateTimeDisplayType.CreatedTimeStamp;
                    }
            }
        }
    }
}

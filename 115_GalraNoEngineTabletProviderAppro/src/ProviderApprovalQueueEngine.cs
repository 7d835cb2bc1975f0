/*
 * Serves a provider's approval queue to a tablet client. Each public query first calls
 * GetAccessInformation, then reads the user's queue preference string and loads queue rows through
 * IProviderApprovalQueueDataAccess using a pending or rejected flag. Each row becomes a
 * QueueItemListing: CreateQueueItemListing pairs GetDisplayTime, which gives a localized
 * timestamp, with GetLabPriority and GetItemFile, which give lab result text. SortResults then
 * orders the listings by positions 3 and 4 of the preference string, while position 9 picks which
 * timestamp is shown. When access is denied, each query returns an empty collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using GalraNo.Core;
using GalraNo.Data;
using GalraNo.Contract.Mobile.ProviderApprovalQueue;
using GalraNo.Contract.ProviderApprovalQueue;
using GalraNo.DataAccess.ProviderApprovalQueue;
using GalraNo.iFX.Cache;
using GalraNo.iFX.Core;
using GalraNo.iFX.Formatter;
using RenvoVo.Server;
using ItemType = GalraNo.Contract.ProviderApprovalQueue.ItemType;


namespace GalraNo.Engine.Tablet.ProviderApprovalQueue
{
    [IxlaTra]
    [InProcServiceBehavior]
    public class ProviderApprovalQueueEngine : InProcServiceBase, IProviderApprovalQueueEngine
    {
        /// <summary>
        /// Preference key passed with DefaultPaqSettings to PreferenceHelper.GetUserPreference. The
        /// returned string is parsed by character position in GetSortColumn, GetSortOrder and
        /// GetDateDisplayType.
        /// </summary>
        private const string PaqSettings = "PAQ Settings";
        /// <summary>
        /// Fallback preference string handed to GetUserPreference. Traced through the parsers:
        /// index 3 is '3', giving the Date column; index 4 is 'D', which is not 'A', so the order
        /// is descending; index 9 is 'M', so the Modified timestamp is shown.
        /// </summary>
        private const string DefaultPaqSettings = "1103D0014M";
        /// <summary>
        /// Status flag passed to GetItems to select pending rows; RejectedFlag below selects
        /// rejected rows.
        /// </summary>
        private const char PendingFlag = 'P';
        private const char RejectedFlag = 'R';
        /// <summary>
        /// Static, so every engine instance shares it. GetItemFile sets it to true the first time
        /// it finds it null, and nothing here sets it to false.
        /// </summary>
        private static bool? _showTestDescription;

        #region IDisposable Members

        /// <summary>
        /// Holds nothing to release: each data-access service is disposed by its using block, and
        /// each DatabaseClient is disposed in the method that created it.
        /// </summary>
        public void Dispose()
        {
        }
        #endregion

        /// <summary>
        /// Returns pending items for providerId, optionally narrowed to one item type, mapped to
        /// listings and sorted by the user's preferences.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<QueueItemListing> GetPendingItems(Guid providerId, QueueItemType queueItemType)
        {
            var queueItemListingCollection = new List<QueueItemListing>();
            // A denied caller gets an empty list, and no preference read or data-access call is
            // made.
            if (GetAccessInformation().AccessAllowed)
            {
                List<QueueItem> queueItems = new List<QueueItem>();

                // Read once per call and reused both to choose the timestamp and to sort.
                var preferenceString = PreferenceHelper.GetUserPreference(DefaultPaqSettings, PaqSettings, this.Session.UserId);

                var dateTimeDisplayType = GetDateDisplayType(preferenceString);

                using (IProviderApprovalQueueDataAccess dataAccess = CreateService<IProviderApprovalQueueDataAccess>())
                {
                    // The data-access service is disposed once the rows are copied into
                    // queueItems, before any mapping runs.
                    queueItems.AddRange(dataAccess.GetItems(Session.EnterpriseId, Session.PracticeId, providerId, Session.UserId, PendingFlag));
                }

                // When queueItemType is All, type keeps this placeholder value, but the filter
                // never compares against it because the All test short-circuits first.
                ItemType type = ItemType.Message;
                if (queueItemType != QueueItemType.All)
                {
                    // Converts by name, so each QueueItemType value other than All must have an
                    // ItemType member with the same name, or Enum.Parse throws ArgumentException.
                    type = (ItemType)Enum.Parse(typeof(ItemType), queueItemType.ToString());
                }

                // Each kept row is mapped through CreateQueueItemListing, which opens and disposes
                // its own DatabaseClient per row.
                queueItemListingCollection.AddRange(queueItems.Where(item => queueItemType == QueueItemType.All || item.ItemType == type)
                    .Select(item => CreateQueueItemListing(item, dateTimeDisplayType, providerId, QueueItemStatus.Pending)));

                // SortResults returns a materialized array for every column GetSortColumn can
                // produce, so clearing the list next does not empty the results being re-added.
                var results = SortResults(queueItemListingCollection, preferenceString);
                queueItemListingCollection.Clear();
                queueItemListingCollection.AddRange(results);
            }
            return queueItemListingCollection;
        }

        /// <summary>
        /// Same pipeline as GetPendingItems, but rows are loaded with RejectedFlag and listings are
        /// marked Rejected.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<QueueItemListing> GetRejectedItems(Guid providerId, QueueItemType queueItemType)
        {
            var queueItemListingCollection = new List<QueueItemListing>();
            if (GetAccessInformation().AccessAllowed)
            {
                List<QueueItem> queueItems = new List<QueueItem>();

                var preferenceString = PreferenceHelper.GetUserPreference(DefaultPaqSettings, PaqSettings, this.Session.UserId);

                var dateTimeDisplayType = GetDateDisplayType(preferenceString);

                using (IProviderApprovalQueueDataAccess dataAccess = CreateService<IProviderApprovalQueueDataAccess>())
                {
                    queueItems.AddRange(dataAccess.GetItems(Session.EnterpriseId, Session.PracticeId, providerId, Session.UserId, RejectedFlag));
                }

                ItemType type = ItemType.Message;
                if (queueItemType != QueueItemType.All)
                {
                    type = (ItemType)Enum.Parse(typeof(ItemType), queueItemType.ToString());
                }

                queueItemListingCollection.AddRange(queueItems.Where(item => queueItemType == QueueItemType.All || item.ItemType == type)
                    .Select(item => CreateQueueItemListing(item, dateTimeDisplayType, providerId, QueueItemStatus.Rejected)));

                var results = SortResults(queueItemListingCollection, preferenceString);
                queueItemListingCollection.Clear();
                queueItemListingCollection.AddRange(results);
            }
            return queueItemListingCollection;
        }

        /// <summary>
        /// Overload with no type filter. It keeps only Message, Task, Protocol and LabResult rows
        /// and builds listings inline, leaving Status, AppCreatedBy and PermPos unset.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<QueueItemListing> GetRejectedItems(Guid providerId)
        {
            // Stays an empty list when access is denied.
            IEnumerable<QueueItemListing> rejectedItems = new List<QueueItemListing>();

            if (GetAccessInformation().AccessAllowed)
            {
                var preferenceString = PreferenceHelper.GetUserPreference(DefaultPaqSettings, PaqSettings, this.Session.UserId);
                var dateTimeDisplayType = GetDateDisplayType(preferenceString);
                using (var dataAccess = CreateService<IProviderApprovalQueueDataAccess>())
                {
                    // One DatabaseClient serves every row in this call, whereas
                    // CreateQueueItemListing creates one per row.
                    var client = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString);
                    // The ToArray at the end forces the Select to run now; without it the lambdas
                    // would run lazily after client.Dispose below and use a disposed client.
                    rejectedItems = dataAccess.GetItems(Session.EnterpriseId, Session.PracticeId, providerId, Session.UserId, RejectedFlag)
                        .Where(qi => qi.ItemType == ItemType.Message || qi.ItemType == ItemType.Task || qi.ItemType == ItemType.Protocol || qi.ItemType == ItemType.LabResult)
                                                            .Select(qi =>
                                                           {
                                                               // Filled by GetDisplayTime through its out parameter
                                                               // and read later in the same initializer.
                                                               // Initializer assignments run in order, so
                                                               // DisplayTimestamp must stay above
                                                               // DisplayTimestampTimeZoneAbbreviation.
                                                               string displayTimeZoneAbbreviation;
                                                               return new QueueItemListing
                                                               {
                                                                   UniqueId = qi.UniqueId,
                                                                   DisplayTimestamp = GetDisplayTime(client, dateTimeDisplayType, qi.CreateTimeStamp, qi.ModifyTimeStamp, qi.EncounterTimeStamp, qi.CreateTimeStampTimeZone, qi.ModifyTimeStampTimeZone, qi.EncounterTimeStampTimeZone, out displayTimeZoneAbbreviation),
                                                                   LabPriority = GetLabPriority(qi.ItemType, qi.ItemFile),
                                                                   ItemFile = GetItemFile(qi.ItemType, qi.ItemFile, GetLabPriority(qi.ItemType, qi.ItemFile)),
                                                                   DisplayTimestampTimeZoneAbbreviation = displayTimeZoneAbbreviation,
                                                                   ItemName = qi.ItemName,
                                                                   ItemDescription = qi.ItemDescription,
                                                                   Format = qi.Format,
                                                                   ItemType = qi.ItemType,
                                                                   PersonId = qi.PersonId,
                                                                   EncounterId = qi.EncounterId,
                                                                   SignoffProviderId = providerId,
                                                                   PatientFirstName = qi.FirstName,
                                                                   PatientMiddleName = qi.MiddleName,
                                                                   PatientLastName = qi.LastName
                                                               };
                                                           }).ToArray();
                    // Disposed only after ToArray has finished every time-zone lookup.
                    client.Dispose();
                }
                rejectedItems = SortResults(rejectedItems, preferenceString).ToArray();
            }
            return rejectedItems;
        }

        /// <summary>
        /// Collects both rejected and pending rows and marks them Results. It keeps only lab
        /// results whose priority is Abnormal, Low, High or VeryHigh.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<QueueItemListing> GetAbnormalItems(Guid providerId, QueueItemType queueItemType)
        {
            var queueItemListingCollection = new List<QueueItemListing>();
            if (GetAccessInformation().AccessAllowed)
            {
                List<QueueItem> queueItems = new List<QueueItem>();
                var preferenceString = PreferenceHelper.GetUserPreference(DefaultPaqSettings, PaqSettings, Session.UserId);
                var dateTimeDisplayType = GetDateDisplayType(preferenceString);
                UserProviderLink userProviderLink = GetUserProviderLink();

                using (var dataAccess = CreateService<IProviderApprovalQueueDataAccess>())
                {
                    // Rejected rows are added first, but the later sort decides the final order.
                    queueItems.AddRange(dataAccess.GetItems(Session.EnterpriseId, Session.PracticeId, providerId, Session.UserId, RejectedFlag));
                    queueItems.AddRange(dataAccess.GetItems(Session.EnterpriseId, Session.PracticeId, providerId, Session.UserId, PendingFlag));
                }

                ItemType type = ItemType.Message;
                if (queueItemType != QueueItemType.All)
                {
                    type = (ItemType)Enum.Parse(typeof(ItemType), queueItemType.ToString());
                }

                var finalCollectionQueued = queueItems.Where(item => queueItemType == QueueItemType.All || item.ItemType == type)
                    .Select(item => CreateQueueItemListing(item, dateTimeDisplayType, providerId, QueueItemStatus.Results));

                // Normal and Unknown are dropped; Unknown also covers ItemFile codes outside "1"
                // to "5". If queueItemType parses to any ItemType other than LabResult, nothing
                // survives this filter.
                queueItemListingCollection.AddRange(finalCollectionQueued
                    .Where(qil => qil.ItemType == ItemType.LabResult && (qil.LabPriority != LabPriority.Normal && qil.LabPriority != LabPriority.Unknown)).ToArray());

                var results = SortResults(queueItemListingCollection, preferenceString);
                queueItemListingCollection.Clear();
                queueItemListingCollection.AddRange(results);
            }
            return queueItemListingCollection;
        }

        /// <summary>
        /// Runs the checks in order: system queue switch, user-provider link, the link's effective
        /// and end dates, the provider's delete flag, then the practice enable flag. The first
        /// failing check sets AccessAllowed to false and records its reason; later checks are
        /// skipped.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public AccessInformation GetAccessInformation()
        {
            var accessInfo = new AccessInformation();

            var providerLinkedToUser = GetUserProviderLink();
            // Reads the preference from the first cached System group; only the character 'Y'
            // turns the queue on.
            var queueSystemSwitch = PreferenceCache.Groups.System.First().Preference<char>(SystemInformationKey.ProviderApprovalQueue);

            if (queueSystemSwitch != 'Y')
            {
                accessInfo.AccessAllowed = false;
                accessInfo.ReasonDenied = AccessInformation.ReasonDeniedType.QueueSystemPreferenceSwitchDisabled;
            }
            else if (providerLinkedToUser == null)
            {
                accessInfo.AccessAllowed = false;
                accessInfo.ReasonDenied = AccessInformation.ReasonDeniedType.UserLinkedToProvider;
            }
            else
            {
                // A date equal to DateTime.MinValue means no bound. Otherwise access is denied
                // before EffectiveDate or after EndDate, both compared against local DateTime.Now.
                if (providerLinkedToUser.EffectiveDate != DateTime.MinValue && DateTime.Now < providerLinkedToUser.EffectiveDate)
                {
                    accessInfo.AccessAllowed = false;
                    accessInfo.ReasonDenied = AccessInformation.ReasonDeniedType.UserLinkNotYetEffective;
                }
                else if (providerLinkedToUser.EndDate != DateTime.MinValue && DateTime.Now > providerLinkedToUser.EndDate)
                {
                    accessInfo.AccessAllowed = false;
                    accessInfo.ReasonDenied = AccessInformation.ReasonDeniedType.UserLinkHasExpired;
                }
                else if (providerLinkedToUser.DeleteInd)
                {
                    accessInfo.AccessAllowed = false;
                    accessInfo.ReasonDenied = AccessInformation.ReasonDeniedType.ProviderIsDeleted;
                }
                else if (ListCache.Lists.ProviderPractices.Where(ppm => !ppm.DeleteIndicator
                                                     && ppm.PracticeId == this.Session.PracticeId
                                                     && ppm.ProviderId == providerLinkedToUser.ProviderId)
                                           .Select(ppm => ppm.EnablePaqIndicator).SingleOrDefault() == false)
                {
                    // Reached when EnablePaqIndicator on the undeleted practice-provider row for
                    // the session's practice compares equal to false. SingleOrDefault throws if
                    // more than one such row matches.
                    accessInfo.AccessAllowed = false;
                    accessInfo.ReasonDenied = AccessInformation.ReasonDeniedType.EnablePaqIndicatorOffForPractice;
                }
                else
                {
                    // Reached only when every earlier check passed.
                    accessInfo.AccessAllowed = true;
                }
            }
            return accessInfo;
        }


        /// <summary>
        /// Finds the provider linked to the session user within the session's enterprise and
        /// practice. The relationship is a left join, so a missing relationship gives an empty
        /// RelationshipDesc. Returns null when no link exists, and SingleOrDefault throws if the
        /// user has more than one link in that practice.
        /// </summary>
        private UserProviderLink GetUserProviderLink()
        {
            var userProviderLink = (from p in ListCache.Lists.Providers
                                    join xref in ListCache.Lists.UserProviderXrefs on p.ProviderId equals xref.ProviderId
                                    join upr in ListCache.Lists.UserProviderRelationships on xref.RelationshipId equals upr.RelationshipId
                                    into uprxref
                                    from xrefrelation in uprxref.DefaultIfEmpty()
                                    where xref.UserId == Session.UserId
                                        && xref.EnterpriseId == Session.EnterpriseId
                                        && xref.PracticeId == Session.PracticeId
                                    select new UserProviderLink
                                    {
                                        ProviderId = p.ProviderId,
                                        LastName = p.LastName,
                                        FirstName = p.FirstName,
                                        MiddleName = p.MiddleName,
                                        Degree = p.Degree,
                                        DeleteInd = p.DeleteInd,
                                        EffectiveDate = xref.EffectiveDate,
                                        EndDate = xref.EndDate,
                                        UserId = xref.UserId,
                                        RelationshipDesc = xrefrelation != null ? xrefrelation.RelationshipDesc : string.Empty
                                    }).SingleOrDefault();
            return userProviderLink;
        }

        /// <summary>
        /// Orders listings by the column and direction read from the preference string, and returns
        /// a new array in each case.
        /// </summary>
        private static IEnumerable<QueueItemListing> SortResults(IEnumerable<QueueItemListing> queueItems, string userPreferenceString)
        {
            // Both parsers index into the same string, so it needs at least five characters here.
            var sortOrder = GetSortOrder(userPreferenceString);
            var sortColumn = GetSortColumn(userPreferenceString);

            switch (sortColumn)
            {
                case SortColumn.Date:
                    if (sortOrder == SortOrder.Ascending)
                    {
                        // Ties on the timestamp are broken by ItemName ascending in both
                        // directions.
                        queueItems = queueItems.OrderBy(qi => qi.DisplayTimestamp).ThenBy(qi => qi.ItemName).ToArray();
                    }
                    else
                    {
                        queueItems = queueItems.OrderByDescending(qi => qi.DisplayTimestamp).ThenBy(qi => qi.ItemName).ToArray();
                    }
                    break;
                case SortColumn.ItemName:
                    if (sortOrder == SortOrder.Ascending)
                    {
                        queueItems = queueItems.OrderBy(qi => qi.DisplayString).ToArray();
                    }
                    else
                    {
                        queueItems = queueItems.OrderByDescending(qi => qi.DisplayString).ToArray();
                    }
                    break;
                // This case always orders item types ascending; only the DisplayString tie-break
                // follows the preferred direction.
                case SortColumn.ItemType:
                    if (sortOrder == SortOrder.Ascending)
                    {
                        queueItems = queueItems.OrderBy(qi => qi.ItemType).ThenBy(qi => qi.DisplayString).ToArray();
                    }
                    else
                    {
                        queueItems = queueItems.OrderBy(qi => qi.ItemType).ThenByDescending(qi => qi.DisplayString).ToArray();
                    }
                    break;
                // Orders by the name built by Formatter.ToFullName from last, first and middle
                // name. Ties are broken by DisplayTimestamp ascending in both directions.
                case SortColumn.PatientName:
                    if (sortOrder == SortOrder.Ascending)
                    {
                        queueItems = queueItems.OrderBy(qi => Formatter.ToFullName(qi.PatientLastName, qi.PatientFirstName, qi.PatientMiddleName)).ThenBy(qi => qi.DisplayTimestamp).ToArray();
                    }
                    else
                    {
                        queueItems = queueItems.OrderByDescending(qi => Formatter.ToFullName(qi.PatientLastName, qi.PatientFirstName, qi.PatientMiddleName)).ThenBy(qi => qi.DisplayTimestamp).ToArray();
                    }
                    break;
            }
            return queueItems;
        }

        /// <summary>
        /// For lab results, builds display text from the priority label plus either itemFile or the
        /// Order label; other item types pass itemFile through unchanged. Example: a lab result
        /// with priority Unknown and itemFile "X" gives the Order label followed by ": X", because
        /// GetPriorityString returns an empty string for Unknown.
        /// </summary>
        private static String GetItemFile(ItemType itemtype, String itemFile, LabPriority labPriority)
        {
            var finalItemFile = String.Empty;
            if (itemtype == ItemType.LabResult)
            {
                // Defaults to showing the test description the first time this runs.
                if (_showTestDescription == null)
                {
                    //Default
                    _showTestDescription = true;
                }

                if (_showTestDescription != null && (bool)_showTestDescription)
                {
                    var tempItemFile = labPriority == LabPriority.Unknown ? ProviderApprovalQueue.Order + ": " : ": ";
                    finalItemFile = GetPriorityString(labPriority) + tempItemFile + itemFile;
                }
                else
                {
                    // In this branch an Unknown priority also drops the separator, leaving only
                    // the Order label.
                    var tempItemFile = labPriority == LabPriority.Unknown ? "" : ": ";
                    finalItemFile = ProviderApprovalQueue.Order + tempItemFile + GetPriorityString(labPriority);
                }
            }
            else
            {
                finalItemFile = itemFile;
            }

            return finalItemFile;
        }

        /// <summary>
        /// Maps a priority to its label. Normal and Unknown have no case and yield an empty string.
        /// </summary>
        private static String GetPriorityString(LabPriority labPriority)
        {
            string itemFile = string.Empty;
            switch (labPriority)
            {
                case LabPriority.Abnormal:
                    itemFile = ProviderApprovalQueue.Abnormal;
                    break;

                case LabPriority.High:
                    itemFile = ProviderApprovalQueue.High;
                    break;

                case LabPriority.Low:
                    itemFile = ProviderApprovalQueue.Low;
                    break;

                case LabPriority.VeryHigh:
                    itemFile = ProviderApprovalQueue.VeryHigh;
                    break;
            }

            return itemFile;
        }

        /// <summary>
        /// Reads the lab priority code from the item's ItemFile text. Non-lab items get Unknown, as
        /// does any code other than "1" to "5", including null, which falls to the default case.
        /// </summary>
        private static LabPriority GetLabPriority(ItemType itemType, String priority)
        {
            if (itemType != ItemType.LabResult)
                return LabPriority.Unknown;

            switch (priority)
            {
                case "1":
                    return LabPriority.Normal;

                case "2":
                    return LabPriority.Abnormal;

                case "3":
                    return LabPriority.Low;

                case "4":
                    return LabPriority.High;

                case "5":
                    return LabPriority.VeryHigh;

                default:
                    return LabPriority.Unknown;
            }
        }

        /// <summary>
        /// Picks one of three timestamp and time-zone pairs and asks
        /// TimeZoneDbHelper.GetLocalizedInfo for the localized time and its zone abbreviation. Any
        /// display type not listed falls through to Created.
        /// </summary>
        private static DateTime GetDisplayTime(DatabaseClient client, DateTimeDisplayType dateTimeDisplayType, DateTime createdTimestamp, DateTime modifyTimestamp,
                                                               DateTime encounterTimestamp, int createTimeStampTimeZone, int modifyTimeStampTimeZone, int encounterTimeStampTimeZone, out string timeZoneAbbreviation)
        {
            DateTime displayTime;
            switch (dateTimeDisplayType)
            {
                default:
                case DateTimeDisplayType.Created:

                    client.TimeZoneDbHelper.GetLocalizedInfo(createdTimestamp, createTimeStampTimeZone, out displayTime, out timeZoneAbbreviation);
                    break;
                case DateTimeDisplayType.Modified:

                    client.TimeZoneDbHelper.GetLocalizedInfo(modifyTimestamp, modifyTimeStampTimeZone, out displayTime, out timeZoneAbbreviation);
                    break;
                case DateTimeDisplayType.Encounter:

                    client.TimeZoneDbHelper.GetLocalizedInfo(encounterTimestamp, encounterTimeStampTimeZone, out displayTime, out timeZoneAbbreviation);
                    break;
            }
            return displayTime;
        }

        /// <summary>
        /// Maps one QueueItem to a listing with the given status and sign-off provider. It uses a
        /// DatabaseClient created and disposed within this call for the time-zone lookup.
        /// GetLabPriority is evaluated twice on the same inputs, so LabPriority and the value
        /// passed to GetItemFile always agree.
        /// </summary>
        private static QueueItemListing CreateQueueItemListing(QueueItem qi, DateTimeDisplayType dateTimeDisplayType, Guid providerId, QueueItemStatus status)
        {
            QueueItemListing item;
            var client = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString);

            string displayTimeZoneAbbreviation;

            item = new QueueItemListing
            {
                UniqueId = qi.UniqueId,
                DisplayTimestamp = GetDisplayTime(client, dateTimeDisplayType, qi.CreateTimeStamp, qi.ModifyTimeStamp, qi.EncounterTimeStamp, qi.CreateTimeStampTimeZone, qi.ModifyTimeStampTimeZone, qi.EncounterTimeStampTimeZone, out displayTimeZoneAbbreviation),
                LabPriority = GetLabPriority(qi.ItemType, qi.ItemFile),
                ItemFile = GetItemFile(qi.ItemType, qi.ItemFile, GetLabPriority(qi.ItemType, qi.ItemFile)),
                DisplayTimestampTimeZoneAbbreviation = displayTimeZoneAbbreviation,
                ItemName = qi.ItemName,
                ItemDescription = qi.ItemDescription,
                Format = qi.Format,
                ItemType = qi.ItemType,
                PersonId = qi.PersonId,
                EncounterId = qi.EncounterId,
                SignoffProviderId = providerId,
                PatientFirstName = qi.FirstName,
                PatientMiddleName = qi.MiddleName,
                PatientLastName = qi.LastName,
                AppCreatedBy = qi.ApplicationCreatedBy,
                PermPos = qi.PermPos,
                Status = status
            };
            client.Dispose();
            return item;
        }

        /// <summary>
        /// Index 4 of the preference string sets the direction: only 'A' means ascending, any other
        /// character descending. The string must have at least five characters, or the indexer
        /// throws IndexOutOfRangeException.
        /// </summary>
        private static SortOrder GetSortOrder(string preferenceString)
        {
            if (preferenceString[4] != 'A')
                return SortOrder.Descending;
            return SortOrder.Ascending;
        }

        /// <summary>
        /// Index 3 selects the column: '0' item type, '1' item name, '2' patient name, and '3' or
        /// any other character the date. The string must therefore have at least four characters.
        /// </summary>
        private static SortColumn GetSortColumn(string preferenceString)
        {
            SortColumn sortCol;
            switch (preferenceString[3])
            {
                case '0':
                    sortCol = SortColumn.ItemType;
                    break;
                case '1':
                    sortCol = SortColumn.ItemName;
                    break;
                case '2':
                    sortCol = SortColumn.PatientName;
                    break;
                case '3':
                    sortCol = SortColumn.Date;
                    break;
                default:
                    sortCol = SortColumn.Date;
                    break;
            }
            return sortCol;
        }

        /// <summary>
        /// Index 9 selects the timestamp, and strings shorter than ten characters fall back to 'M',
        /// which gives Modified. Traced: 'C' gives Created, 'M' Modified, 'E' Encounter, and 'D' or
        /// any other character Created.
        /// </summary>
        private static DateTimeDisplayType GetDateDisplayType(string preferenceString)
        {
            char qdt = preferenceString.Length > 9 ? preferenceString[9] : 'M';
            DateTimeDisplayType qddt;

            switch (qdt)
            {
                case 'C':
                    qddt = DateTimeDisplayType.Created;
                    break;

                case 'M':
                    qddt = DateTimeDisplayType.Modified;
                    break;

                case 'E':
                    qddt = DateTimeDisplayType.Encounter;
                    break;

                case 'D':
                default:
                    qddt = DateTimeDisplayType.Created;
                    break;
            }

            return qddt;
        }
    }
     
}

/*
 * Serves mobile person searches. Find first checks that the filter names at least one search
 * field. The engine then turns the filter into criteria, which are stamped with the caller's
 * privacy level and permissions and written to the audit log. Rules are fetched for those
 * criteria, and at most 50 matches from the data-access lookup are shaped into results by the
 * engine. All three services are created and disposed within the single call.
 */
using System;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using GalraNo.Audit.Client;
using GalraNo.Contract.Mobile.PersonLookup;
using GalraNo.Contract.PersonLookup;
using GalraNo.DataAccess.PersonAccessibility;
using GalraNo.DataAccess.PersonLookup;
using GalraNo.Engine.Mobile.PersonLookup;
using GalraNo.iFX.Cache;
using GalraNo.iFX.Contract;
using GalraNo.iFX.PermissionSets;
using RenvoVo.Server;

namespace GalraNo.Manager.Mobile.PersonLookup
{
	[IntranetServiceBehavior]
	public class PersonLookupManager : ServiceBase, IPersonLookupManager, IService
	{
		/// <summary>
		/// Caps Find's output; Take stops reading the lookup's results after 50 items.
		/// </summary>
		private const int MaximumAllowedSearchResults = 50;

		#region OperationContract methods

		[OperationBehavior(TransactionScopeRequired = false)]
		public override void Dispose()
		{
			// base.Dispose runs only while Disposed is still false.
			if (!Disposed)
				base.Dispose();
		}


		[OperationBehavior(TransactionScopeRequired = false)]
		public System.Collections.Generic.IEnumerable<GalraNo.Contract.Mobile.PersonLookup.LookupResult> Find(LookupFilter lookupFilter)
		{
			using (var rulesSvc = CreateService<IPersonRules>())
			{
				using (var svc = CreateService<GalraNo.DataAccess.PersonLookup.IPersonLookup>())
				{
					// An empty filter is rejected with an ApplicationException before the engine
					// service is created.
					if (!ValidateFilter(lookupFilter))
						throw new ApplicationException(string.Format(CultureInfo.CurrentUICulture, Resources.ExceptionPersonLookupFindCriteria));

						using (var engine = CreateService<GalraNo.Engine.Mobile.PersonLookup.IPersonLookup>())
						{
							FilterCriteria criteria = engine.PopulateFilterCriteria(lookupFilter);
							criteria.ReturnPatientsOnly = false;
							// The privacy level comes from the cached user entry whose UserId
							// matches the session user; SingleOrDefault throws if two entries
							// share that id.
							criteria.PrivacyLevel = ListCache.Lists.Users.Where(u => u.UserId == this.Session.User.UserId).SingleOrDefault().PrivacyLevel;
							criteria.HasSecureLookupPermission = this.Session.User.HasPermission(PermissionType.Secure, PermissionTokenType.All, PermPos.FindPerson);
							criteria.HasAdd2InclusionPermission = this.Session.User.HasPermission(PermissionType.Change, PermissionTokenType.All, PermPos.PersonLookupsColumns);
							// The audit record is written before the GaldaRel enrollment status is
							// set, so the logged criteria never carry that status.
							AuditLog.Context[this.Session.SessionId].SystemAudit.PersonLookupSearchCriteria(criteria.ToDataTrail(OmitType.Revealable));

							if (lookupFilter.IsGaldaRelEnabled)
							{
								criteria.EnrollmentStatus = GaldaRelEnrollmentStatus.Included;
							}
							// Rules depend on both the criteria and the GaldaRel flag.
							Rules rules = rulesSvc.GetRules(criteria, lookupFilter.IsGaldaRelEnabled);
							return
								engine.PopulateSearchResults(
									svc.Find(criteria, rules).Select(p => p).Take(MaximumAllowedSearchResults).ToArray());
						}
					}
				}
		}

		/// <summary>
		/// Checks if the person lookup filter has search parameters.
		/// </summary>
		private bool ValidateFilter(LookupFilter lookupFilter)
		{
			bool hasValidFilter = false;
			// The first non-empty field ends the chain; a filter with only SSN set passes five
			// checks before returning true.
			if (!string.IsNullOrEmpty(lookupFilter.LastName))
			{
				hasValidFilter = true;
			}
			else if (!string.IsNullOrEmpty(lookupFilter.FirstName))
			{
				hasValidFilter = true;
			}
			else if (!string.IsNullOrEmpty(lookupFilter.MiddleName))
			{
				hasValidFilter = true;
			}
			else if (lookupFilter.DateOfBirth.Ticks > 0)
			{
				hasValidFilter = true;
			}
			else if (!string.IsNullOrEmpty(lookupFilter.HomePhone))
			{
				hasValidFilter = true;
			}
			else if (!string.IsNullOrEmpty(lookupFilter.SSN))
			{
				hasValidFilter = true;
			}
			return hasValidFilter;
		}
	#endregion
}
}

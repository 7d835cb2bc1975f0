/*
 * Builds a mobile user's settings and the pick lists for enterprise, practice, location, provider
 * and time zone. Most of it joins in-memory lists from ListCache.Lists and projects the rows into
 * contract types. Get reads identity from Session.User and the MobileContext and looks up display
 * names in the cached lists. When a provider is set, Get also resolves time zone settings, stores
 * them back in the MobileContext and copies two of the values onto Session. The enterprise and
 * practice lists are limited to the current user's security groups, and both provider queries
 * switch between a practice-based join and a location cross-reference join according to a user
 * preference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

using GalraNo.Contract.Mobile;
using GalraNo.Contract.Mobile.UserSettings;
using GalraNo.Contract.OrganizationalUnits;
using GalraNo.Contract.Providers;
using GalraNo.Contract.TimeZones;
using GalraNo.Engine.OrganizationalUnits;
using GalraNo.Engine.Mobile.UserTimeZone;
using GalraNo.iFX.Cache;

using RenvoVo.Server;

using Enterprise = GalraNo.Contract.OrganizationalUnits.Enterprise;
using Practice = GalraNo.Contract.OrganizationalUnits.Practice;
using Location = GalraNo.Contract.OrganizationalUnits.Location;
using Provider = GalraNo.Contract.Providers.Provider;
using TimeZone = GalraNo.Contract.TimeZones.TimeZone;

namespace GalraNo.Manager.Mobile.UserSettings
{
	/// <summary>
	/// Every operation here is marked TransactionScopeRequired = false and reads cached lists or
	/// delegates to engines created with CreateService.
	/// </summary>
	[IntranetServiceBehavior]
	public class UserSettingsManager : ServiceBase, IUserSettingsManager
	{
		/// <summary>
		/// Releases all resources used by this service.
		/// </summary>
		[OperationBehavior(TransactionScopeRequired = false)]
		public override void Dispose()
		{
			// Calls base Dispose only while Disposed is false, so a second Dispose call does
			// nothing here.
			if (!Disposed)
				base.Dispose();
		}

		/// <summary>
		/// Get the user settings. Use the authenticated credentials to derive the user settings.
		/// </summary>
		/// <returns>Return a user settngs.</returns>
		[OperationBehavior(TransactionScopeRequired = false)]
		public Contract.Mobile.UserSettings.UserSettings Get()
		{
			// The enterprise comes from the authenticated session user, not from any argument.
			var settings = new Contract.Mobile.UserSettings.UserSettings
			{
				EnterpriseId = Session.User.EnterpriseId
			};

			// SingleOrDefault leaves EnterpriseName null when no cached enterprise matches, and
			// throws if two cached enterprises share the id.
			settings.EnterpriseName = ListCache.Lists.Enterprises
				.Where(e => e.EnterpriseId == settings.EnterpriseId)
				.Select(e => e.EnterpriseName)
				.SingleOrDefault();

			settings.PracticeId = Session.User.PracticeId;

			settings.PracticeName = ListCache.Lists.Practices
				.Where(p => p.PracticeId == settings.PracticeId)
				.Select(p => p.PracticeName)
				.SingleOrDefault();

			// The location comes from the MobileContext, and Guid.Empty means none is chosen, so
			// the name lookup is skipped and LocationName keeps its default.
			settings.LocationId = Session.GetContext<MobileContext>().LocationId;

			if (settings.LocationId != Guid.Empty)
			{
				settings.LocationName = ListCache.Lists.Locations
					.Where(l => l.LocationId == settings.LocationId)
					.Select(l => l.LocationName)
					.SingleOrDefault();
			}

			// All time zone work sits inside the provider branch. Without a provider, no time zone
			// field is filled and the Session time zone values stay as they were.
			settings.ProviderId = Session.GetContext<MobileContext>().ProviderId;

			if (settings.ProviderId != Guid.Empty)
			{
				// SingleOrDefault throws if more than one cached provider has this id.
				var provider = ListCache.Lists.Providers.Where(p => p.ProviderId == settings.ProviderId).SingleOrDefault();
				

				if (provider != null)
				{
					// Example: LastName "Doe", FirstName "Jane", MiddleName "" and Degree "MD"
					// give "Doe, Jane  MD". Trim removes only the trailing spaces left by an empty
					// middle name or degree, never the inner double space.
					settings.ProviderName = (provider.LastName + ", " + provider.FirstName + " " + provider.MiddleName + " " + provider.Degree).Trim();
				}
				else
				{
					// An id with no cached provider is cleared. Execution is still inside the
					// outer branch, so the time zone block below runs anyway.
					settings.ProviderId = Guid.Empty;
					settings.ProviderName = string.Empty;
				}

				var tzSettings = Session.GetContext<MobileContext>().TimeZoneSettings;

				// Settings are reloaded when none are cached or when Session.TimeZone no longer
				// matches the cached TimeZoneName. Otherwise the cached copy is reused without an
				// engine call.
				if (tzSettings == null || tzSettings.TimeZoneName != Session.TimeZone)
				{
					using (ITimeZoneSettingsEngine engine = CreateService<ITimeZoneSettingsEngine>())
					{
						tzSettings = engine.GetTimeZoneSettings(Session.TimeZone);
						// Stores the result in the MobileContext, so the next Get with the same
						// time zone name skips the engine.
						Session.GetContext<MobileContext>().TimeZoneSettings = tzSettings;
					}
				}

				// Session values are set for backward compatibility with existing iFX Engines

				Session.TimeZonesEnabled = tzSettings.TimeZonesEnabled;
				Session.TimeZoneReferenceId = tzSettings.TimeZoneReferenceId;

				// Mobile user settings contract

				settings.TimeZonesEnabled = tzSettings.TimeZonesEnabled;
				// These fields come from the same tzSettings object that set the Session values
				// above, so the returned contract and the Session agree.
				settings.TimeZoneName = tzSettings.TimeZoneName;
				settings.WindowsTimeZone = tzSettings.WindowsTimeZone;
				settings.ServerUTCOffset = tzSettings.ServerUTCOffset;
				settings.TimeZoneReferenceId = tzSettings.TimeZoneReferenceId;
				settings.TimeZoneAbbreviation = tzSettings.TimeZoneAbbreviation;
				settings.LocalTimeZoneOffset = tzSettings.LocalTimeZoneOffset;
			}

			// Fields not set above, such as LocationName when no location is chosen, keep their
			// defaults.
			return settings;
		}

		/// <summary>
		/// Get a list of all the supported countries.
		/// </summary>
		/// <returns>Return a list of supported countries.</returns>
		[OperationBehavior(TransactionScopeRequired = false)]
		public IEnumerable<Country> GetCountries()
		{
			// A country appears only if at least one of its time zone locations has a ZoneName
			// that is also in TimezoneXrefs and its CountryCode is in CountryCodes. Each matching
			// pair produces its own row, so a country with several zones appears several times
			// before grouping.
			var countries = ListCache.Lists.TimeZoneLocations.Join(ListCache.Lists.TimezoneXrefs,
				tlz => tlz.ZoneName,
				tzx => tzx.ZoneName,
				(tlz, tzx) => new
				{
					tlz, tzx
				})
				.Join(ListCache.Lists.CountryCodes,
				zones => zones.tlz.CountryCode,
				countryCodes => countryCodes.Code,
				(e, cc) => new
				{
					e, cc
				})
				.OrderBy(e => e.cc.DisplayName)
				.Select(e => new Country
				{
					CountryName = e.cc.DisplayName,
					CountryCode = e.cc.Code
				});

			// GroupBy keeps groups in order of first appearance, so the DisplayName ordering
			// survives. Taking First collapses, for example, three rows for one code into a single
			// Country.
			var r = countries.GroupBy(c => c.CountryCode).Select(g => g.First()).ToArray();
			return r;
		}

		/// <summary>
		/// Get a list of all the supported timezones for a given country code.
		/// </summary>
		/// <param name="countryCode">The country whose timezones to return.</param>
		/// <returns>Return a list of supported timezones.</returns>
		[OperationBehavior(TransactionScopeRequired = false)]
		public IEnumerable<TimeZone> GetTimeZones(string countryCode)
		{
			// Zone Name Monstrosity Here! Avoid touching unless needed.
			// TimeZone Location Zone Name (TimeZoneLocation.ZoneName) text('America/Vancouver', etc) is OLSON ZONE NAME
			// TimeZone Xref Zone Name (TimeZoneXref.ZoneName) (TimeZoneXref.TimeZone) is WINDOWS ZONE NAME


			var timeZones = ListCache.Lists.TimeZoneLocations.Join(ListCache.Lists.TimezoneXrefs,
					tlz => tlz.ZoneName,
					tzx => tzx.ZoneName,
					(tlz, tzx) => new
					{
						tlz, tzx
					})
				.Where(e => e.tlz.CountryCode == countryCode)
				.OrderBy(e => e.tzx.WindowsZoneName)
				.Select(e => new TimeZone
				{
					ZoneName = e.tlz.ZoneName, // Yes, this is the OLSON ZONE NAME (it really doesn't apply to Windows!)
					CountryCode = countryCode,
					WindowsZoneName = e.tzx.WindowsZoneName // For Your Reference
				});

			// A country code that matches nothing, including null, gives an empty array. A
			// location zone matching several xref rows yields one TimeZone per match.
			return timeZones.ToArray();
		}

		/// <summary>
		/// Get a list of enterprises for the list of enterprises.
		/// </summary>
		/// <returns>Return a list of enterprises.</returns>
		[OperationBehavior(TransactionScopeRequired = false)]
		public IEnumerable<Enterprise> GetEnterprises()
		{
			// Goes from the user's group memberships to security groups and then to the enterprise
			// each group belongs to. The Where keeps only rows for the current session user and
			// drops enterprises whose DeleteIndicator is 'Y'.
			var enterprises = ListCache.Lists.UserGroupXrefs.Join(ListCache.Lists.SecurityGroups,
					ugx => ugx.GroupId,
					sg => sg.GroupId,
					(ugx, sg) =>
						new
						{
							ugx, sg
						})
				.Join(ListCache.Lists.Enterprises,
					e => e.sg.EnterpriseId,
					e => e.EnterpriseId,
					(l, e) =>
						new
						{
							l, e
						})
				.Where(e => e.l.ugx.UserId == Session.User.UserId && e.e.DeleteIndicator != 'Y')
				.OrderBy(e => e.e.EnterpriseName)
				.Select(e => new Enterprise
				{
					EnterpriseId = e.e.EnterpriseId,
					Name = e.e.EnterpriseName
				})
				.Distinct(new EnterpriseComparer());

			// This is returned without ToArray, so the query runs, and reads Session.User.UserId,
			// only when the result is enumerated.
			return enterprises;
		}

		/// <summary>
		/// Get a list of practices for the enterprise identifier.
		/// </summary>
		/// <param name="enterpriseId">The enterprise whose practices to return.</param>
		/// <returns>Return a list of practices.</returns>
		[OperationBehavior(TransactionScopeRequired = false)]
		public IEnumerable<Practice> GetPractices(string enterpriseId)
		{
			// Same path as GetEnterprises, but the security group's PracticeId is joined to
			// Practices, and the enterpriseId argument must match the practice's own EnterpriseId.
			var practices = ListCache.Lists.UserGroupXrefs.Join(ListCache.Lists.SecurityGroups,
					ugx => ugx.GroupId,
					sg => sg.GroupId,
					(ugx, sg) =>
						new
						{
							ugx, sg
						})
				.Join(ListCache.Lists.Practices,
					e => e.sg.PracticeId,
					p => p.PracticeId,
					(e, p) =>
						new
						{
							e, p
						})
				.Where(e => e.e.ugx.UserId == Session.User.UserId && e.p.EnterpriseId == enterpriseId &&
				            e.p.DeleteIndicator != 'Y')
				.OrderBy(e => e.p.PracticeName)
				.Select(e => new Practice
				{
					EnterpriseId = enterpriseId,
					PracticeId = e.p.PracticeId,
					Name = e.p.PracticeName
				})
				.Distinct(new PracticeComparer());

			// This is also returned unmaterialised. The EnterpriseId on each result is copied from
			// the argument rather than read from the practice row.
			return practices;
		}

		/// <summary>
		/// Two practices count as equal when their PracticeId values are equal, whatever their
		/// names. The hash is taken from the same id, so Distinct groups consistently.
		/// </summary>
		private class PracticeComparer : IEqualityComparer<Practice>
		{
			public bool Equals(Practice x, Practice y)
			{
				// Distinct runs after OrderBy, so when one practice arrives through several
				// groups, the first one in name order is kept.
				return x.PracticeId == y.PracticeId;
			}

			public int GetHashCode(Practice obj)
			{
				return obj.PracticeId.GetHashCode();
			}
		}

		/// <summary>
		/// Compares enterprises by EnterpriseId alone, so the same enterprise reached through
		/// several security groups comes out once.
		/// </summary>
		private class EnterpriseComparer : IEqualityComparer<Enterprise>
		{
			public bool Equals(Enterprise x, Enterprise y)
			{
				return x.EnterpriseId == y.EnterpriseId;
			}

			public int GetHashCode(Enterprise obj)
			{
				return obj.EnterpriseId.GetHashCode();
			}
		}

		/// <summary>
		/// Get a list of locations for the practice identifier.
		/// </summary>
		/// <param name="practiceId">The practice whose locations to return.</param>
		/// <returns>Return a list of locations.</returns>
		[OperationBehavior(TransactionScopeRequired = false)]
		public IEnumerable<Location> GetLocations(string practiceId)
		{
			// The engine filters locations by practice and user, and it is disposed as soon as
			// GetUserLocations returns.
			using (var engine = CreateService<IOrganizationalUnitsEngine>())
			{
				return engine.GetUserLocations(practiceId);
			}
		}

	    /// <summary>
	    /// Gets a list of providers for a given enterprise, practice and location.
	    /// </summary>
	    /// <param name="enterpriseId">
	    /// An enterprise identifier.
	    /// </param>
	    /// <param name="practiceId">
	    /// A practice identifier.
	    /// </param>
	    /// <param name="locationId">
	    /// A location identifier.
	    /// </param>
	    /// <returns>
	    /// Returns a list of providers.
	    /// </returns>
	    [OperationBehavior(TransactionScopeRequired = false)]
	    public IEnumerable<Provider> GetProviders(string enterpriseId, string practiceId, Guid locationId)
	    {
            // The preference defaults to false. When it is off, locationId is ignored entirely and
            // only enterprise and practice filter the list.
            bool useXref = PreferenceHelper.GetUserPreference(false, "Use Provider Location XRef", Session.User.UserId);

	        var r = useXref
		        ? GetProvidersUsingLocationXref(enterpriseId, practiceId, locationId)
		        : GetProviders(enterpriseId, practiceId);

	        return r;
	    }

        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<Provider> GetReferingProviders (string enterpriseId, string practiceId, Guid locationId)
        {
		    // Uses the same preference key as GetProviders, so one setting controls location
		    // filtering for both provider lists.
		    var useXref = PreferenceHelper.GetUserPreference(false, "Use Provider Location XRef", Session.User.UserId);

            var r = useXref
		        ? GetReferingProvidersUsingLocationXref(enterpriseId, practiceId, locationId)
		        : GetReferingProviders(enterpriseId, practiceId);

			return r;
        }

	    /// <summary>
	    /// Keeps rows where the provider is attending in this enterprise and practice and neither
	    /// the mapping nor the provider is marked deleted. Each matching mapping row yields one
	    /// entry, and the result is not grouped by ProviderId.
	    /// </summary>
	    private static IEnumerable<Provider> GetProviders(string enterpriseId, string practiceId)
	    {
	        var providers = ListCache.Lists.ProviderPractices
	            .Join(
	                ListCache.Lists.Providers,
	                ppm => ppm.ProviderId,
	                p => p.ProviderId,
	                (ppm, p) => new { ppm, p })
	            .Where(e =>
	                e.ppm.EnterpriseId == enterpriseId &&
	                e.ppm.PracticeId == practiceId &&
	                e.ppm.AttendingIndicator &&
	                !e.ppm.DeleteIndicator &&
	                !e.p.DeleteInd)
	            .OrderBy(e => e.p.LastName)
	            .ThenBy(e => e.p.FirstName)
	            .ThenBy(e => e.p.MiddleName)
	            .ThenBy(e => e.p.Degree)
	            .Select(e => new Provider
	            {
	                FirstName = e.p.FirstName,
	                LastName = e.p.LastName,
	                MiddleName = e.p.MiddleName,
	                Degree = e.p.Degree,
	                Description = e.p.Description,
	                ProviderId = e.p.ProviderId
	            });

	        var r = providers.ToArray();

	        return r;
	    }

	    /// <summary>
	    /// The extra join with ProviderLocationXrefs produces one row for each pair of practice
	    /// mapping and location cross-reference. A provider with two cross-reference rows for the
	    /// chosen location therefore appears twice before grouping.
	    /// </summary>
	    private static IEnumerable<Provider> GetProvidersUsingLocationXref(string enterpriseId, string practiceId, Guid locationId)
	    {
	        var providers = ListCache.Lists.ProviderPractices
	            .Join(
	                ListCache.Lists.Providers,
	                ppm => ppm.ProviderId,
	                p => p.ProviderId,
	                (ppm, p) => new { ppm, p })
                .Join (
                    ListCache.Lists.ProviderLocationXrefs,
                    e => e.p.ProviderId,
                    plx => plx.ProviderId,
                    (e, plx) => new {e, plx})
	            .Where(e =>
	                e.e.ppm.EnterpriseId == enterpriseId &&
	                e.e.ppm.PracticeId == practiceId &&
	                e.plx.LocationId == locationId &&
	                e.e.ppm.AttendingIndicator &&
	                !e.e.ppm.DeleteIndicator &&
	                !e.e.p.DeleteInd)
	            .OrderBy(e => e.e.p.LastName)
	            .ThenBy(e => e.e.p.FirstName)
	            .ThenBy(e => e.e.p.MiddleName)
	            .ThenBy(e => e.e.p.Degree)
	            .Select(e => new Provider
	            {
	                FirstName = e.e.p.FirstName,
	                LastName = e.e.p.LastName,
	                MiddleName = e.e.p.MiddleName,
	                Degree = e.e.p.Degree,
	                Description = e.e.p.Description,
	                ProviderId = e.e.p.ProviderId
	            });

	        // Grouping by ProviderId keeps the first row of each provider, so the last, first,
	        // middle name and degree order is preserved.
	        var r = providers
	            .GroupBy(z => z.ProviderId)
	            .Select(y => y.First()).ToArray();

	        return r;
	    }

	    /// <summary>
	    /// Filters by enterprise alone, so a provider attending in any practice of the enterprise
	    /// qualifies. City and State are added to the projection.
	    /// </summary>
	    private static IEnumerable<Provider> GetReferingProviders(string enterpriseId, string practiceId)
	    {
	        var providers = ListCache.Lists.ProviderPractices
	            .Join(
	                ListCache.Lists.Providers,
	                ppm => ppm.ProviderId,
	                p => p.ProviderId,
	                (ppm, p) => new { ppm, p })
	            .Where(e =>
	                e.ppm.EnterpriseId == enterpriseId &&
	                e.ppm.AttendingIndicator &&
	                !e.ppm.DeleteIndicator &&
	                !e.p.DeleteInd)
	            .OrderBy(e2 => e2.p.LastName)
	            .ThenBy(e2 => e2.p.FirstName)
	            .ThenBy(e2 => e2.p.MiddleName)
	            .ThenBy(e2 => e2.p.Degree)
	            .Select(e => new Provider
	            {
	                FirstName = e.p.FirstName,
	                LastName = e.p.LastName,
	                MiddleName = e.p.MiddleName,
	                Degree = e.p.Degree,
	                Description = e.p.Description,
	                ProviderId = e.p.ProviderId,
                    City = e.p.City,
                    State = e.p.State
	            });

	        // One provider mapped to several practices of the enterprise would otherwise appear
	        // once per practice. Grouping keeps one row per provider in sorted order.
	        var r = providers
	            .GroupBy(z => z.ProviderId)
                .Select(y => y.First()).ToArray();

	        return r;
	    }

        /// <summary>
        /// Like GetReferingProviders, with the practice left out of the filter, but the provider
        /// must also have a cross-reference row for locationId.
        /// </summary>
        private static IEnumerable<Provider> GetReferingProvidersUsingLocationXref(string enterpriseId, string practiceId, Guid locationId)
        {
            var providers = ListCache.Lists.ProviderPractices
                .Join(
                    ListCache.Lists.Providers,
                    ppm => ppm.ProviderId,
                    p => p.ProviderId,
                    (ppm, p) => new { ppm, p })
                .Join(
                    ListCache.Lists.ProviderLocationXrefs,
                    e => e.p.ProviderId,
                    plx => plx.ProviderId,
                    (e, plx) => new {e, plx})
                .Where(e =>
                    e.e.ppm.EnterpriseId == enterpriseId &&
                    e.plx.LocationId == locationId &&
                    e.e.ppm.AttendingIndicator &&
                    !e.e.ppm.DeleteIndicator &&
                    !e.e.p.DeleteInd)
                .OrderBy(e2 => e2.e.p.LastName)
                .ThenBy(e2 => e2.e.p.FirstName)
                .ThenBy(e2 => e2.e.p.MiddleName)
                .ThenBy(e2 => e2.e.p.Degree)
                .Select(e => new Provider
                {
                    FirstName = e.e.p.FirstName,
                    LastName = e.e.p.LastName,
                    MiddleName = e.e.p.MiddleName,
                    Degree = e.e.p.Degree,
                    Description = e.e.p.Description,
                    ProviderId = e.e.p.ProviderId,
                    City = e.e.p.City,
                    State = e.e.p.State
                });

            // Collapses the rows produced by multiple practice mappings and cross-references into
            // one entry per ProviderId.
            var r = providers
                .GroupBy (z => z.ProviderId)
                .Select(y => y.First()).ToArray();

            return r;
        }

    }
}

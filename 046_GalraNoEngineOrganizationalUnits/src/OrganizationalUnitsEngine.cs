/*
 * Serves location lists from an in-memory list cache, skipping locations flagged as deleted and
 * projecting each one to a Location with only its id and name. GetUserLocations first reads a
 * universal boolean preference. When it is false, every non-deleted location is returned, sorted
 * by name. When it is true, the result is limited to locations linked to a practice through
 * cross-reference rows. GetLocation looks up a single location by id.
 */
namespace GalraNo.Engine.OrganizationalUnits
{
    using GalraNo.Contract.OrganizationalUnits;
    using GalraNo.iFX.Cache;
    using Location = GalraNo.Contract.OrganizationalUnits.Location;
    using RenvoVo.Server;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;

    /// <summary>
    /// Defines the <see cref="OrganizationalUnitsEngine" />.
    /// </summary>
    [InProcServiceBehavior]
    [IxlaTra]
    public class OrganizationalUnitsEngine : InProcServiceBase, IOrganizationalUnitsEngine
    {
        /// <summary>
        /// Gets a list of locations for the current user.
        /// </summary>
        /// <returns>An IEnumerable of <see cref="Location"/> containing the ILocation data.</returns>
        [OperationBehavior(TransactionScopeRequired = false)]

        public IEnumerable<Location> GetUserLocations(string practiceId)
        {
            // Check to see if multiple locations are enabled
            if (!PreferenceHelper.GetUniversalPreference<bool>(true, UniversalPreferenceKey.EPM))
            {
                // get all locations
                return (from l in ListCache.Lists.Locations
                        where !l.DeleteIndicator
                        orderby l.LocationName
                        select new Location()
                        {
                            LocationId = l.LocationId,
                            Name = l.LocationName
                        }).ToArray();
            }

            // The null-or-empty test is evaluated inside the filter, so both null and "" select
            // rows for Session.PracticeId. Because this is a join, a location appears once for
            // each matching cross-reference row.
            var locations = (from plx in ListCache.Lists.PracticeLocationXrefs
                     join l in ListCache.Lists.Locations on plx.LocationId equals l.LocationId
                     where plx.PracticeId == (string.IsNullOrEmpty(practiceId) ? Session.PracticeId : practiceId) && !l.DeleteIndicator
                     orderby l.LocationName
                     select new Location()
                     {
                         LocationId = l.LocationId,
                         Name = l.LocationName
                     }).ToArray();
            // ToArray runs the query here, so the caller gets a fixed snapshot rather than a query
            // re-run against the cache on each enumeration.
            return locations;
        }

        /// <summary>
        /// Gets the specified location if it exists.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public Location GetLocation(System.Guid locationId)
        {
            // A deleted location, or no match at all, yields null. If several cached rows share
            // the id, the first in cache order wins.
            return (from l in ListCache.Lists.Locations where !l.DeleteIndicator && l.LocationId == locationId
                    select new Location()
                    {
                        LocationId = l.LocationId,
                        Name = l.LocationName
                    }).FirstOrDefault();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using GalraNo.Contract.Appointments;
using GalraNo.Core;
using GalraNo.iFX.Cache;
using GalraNo.iFX.Data.Entity;
using RenvoVo.Server;

namespace GalraNo.DataAccess.Appointments
{
	/// <summary>
	/// Class containing methods for performing CRUD operations for Resource object(s).
	/// </summary>
	[IxlaTra]
	[InProcServiceBehavior(IsReusable = false)]
	public class ResourcesDataAccess : InProcServiceBase, IResourcesDataAccess
	{
		/// <summary>
		/// Gets the Resources by practice.
		/// </summary>
		/// <param name="includeDeleted">Indicates if the deleted resources should or should not be returned.</param>
		/// <returns>Resource List in WCF Data Contract class</returns>
		public IEnumerable<Contract.Appointments.Resource> GetResources(bool includeDeleted)
		{
			// Get the resources, filter out any from a different practice
			IEnumerable<iFX.Cache.Resource> resources = ListCache.Lists.Resources.Where(res => res.PracticeId == Session.PracticeId);
			// Reads from the in-memory cache rather than the database, so recent changes show only
			// after the cache refreshes.
			if (!includeDeleted)
				resources = resources.Where(res => !res.DeleteInd);

			// The list is materialised here so the session-based filter is not evaluated later.
			return resources.Select(res => ResourcesDAConverter.ToResource(res)).ToList();
		}

		/// <summary>
		/// This method is used to get resource by given id.
		/// </summary>
		public Contract.Appointments.Resource Get(Guid resourceId)
		{
			// Returns null when the id is unknown or belongs to another practice, even if it is
			// deleted.
			iFX.Cache.Resource resource = ListCache.Lists.Resources.Where(r => r.ResourceId == resourceId && r.PracticeId == Session.PracticeId).FirstOrDefault();

			return (resource == null ? null : ResourcesDAConverter.ToResource(resource));
		}
	}
}

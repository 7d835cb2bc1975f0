using System;
using System.Collections.Generic;
using System.Linq;
using GalraNo.Contract.Appointments;
using GalraNo.Core;
using GalraNo.Data;
using GalraNo.iFX.Core;
using GalraNo.iFX.Cache;
using GalraNo.iFX.Data.Entity;
using RenvoVo.Server;

namespace GalraNo.DataAccess.Appointments
{
	/// <summary>
	/// Class containing methods for performing CRUD operations for Resource object(s).
	/// </summary>
	[IxlaTra]
	[InProcServiceBehavior]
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

		/// <summary>
		/// Adds the resource to the current practice; an empty ResourceId is given a new one.
		/// </summary>
		public void Add(Contract.Appointments.Resource resource)
		{
			if (resource.ResourceId == Guid.Empty)
				resource.ResourceId = Guid.NewGuid();
			Execute("INSERT INTO resources (resource_id, practice_id, description, details, resource_type, phys_id, user_id, interval, " +
			        "avail_holiday_ind, daily_template_ind, delete_ind) VALUES (@resource_id, @practice_id, @description, @details, " +
			        "@resource_type, @phys_id, @user_id, @interval, @avail_holiday_ind, @daily_template_ind, @delete_ind)",
				resource.ResourceId, Columns(resource));
		}

		/// <summary>
		/// Updates the resource's columns in the current practice.
		/// </summary>
		public void Update(Contract.Appointments.Resource resource)
		{
			Execute("UPDATE resources SET description = @description, details = @details, resource_type = @resource_type, " +
			        "phys_id = @phys_id, user_id = @user_id, interval = @interval, avail_holiday_ind = @avail_holiday_ind, " +
			        "daily_template_ind = @daily_template_ind, delete_ind = @delete_ind " +
			        "WHERE resource_id = @resource_id AND practice_id = @practice_id", resource.ResourceId, Columns(resource));
		}

		/// <summary>
		/// Marks the resource deleted; it stays listed with includeDeleted.
		/// </summary>
		public void Delete(Guid resourceId)
		{
			Execute("UPDATE resources SET delete_ind = 'Y' WHERE resource_id = @resource_id AND practice_id = @practice_id", resourceId);
		}

		/// <summary>
		/// Removes the resource row.
		/// </summary>
		public void Destroy(Guid resourceId)
		{
			Execute("DELETE FROM resources WHERE resource_id = @resource_id AND practice_id = @practice_id", resourceId);
		}

		private void Execute(string sql, Guid resourceId, params SmartParam[] columns)
		{
			using (var db = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
			{
				db.ExecuteNonQuery(sql, new[] {new SmartParam("@resource_id", resourceId), new SmartParam("@practice_id", Session.PracticeId)}
					.Concat(columns).ToArray());
			}
		}

		private static SmartParam[] Columns(Contract.Appointments.Resource resource)
		{
			return new[]
			{
				new SmartParam("@description", resource.Description),
				new SmartParam("@details", resource.Details),
				new SmartParam("@resource_type", ResourcesDAConverter.ToString(resource.ResourceType)),
				new SmartParam("@phys_id", resource.ProviderId == Guid.Empty ? (object)null : resource.ProviderId),
				new SmartParam("@user_id", resource.UserId),
				new SmartParam("@interval", resource.Interval),
				new SmartParam("@avail_holiday_ind", resource.AvailHolidayInd ? "Y" : "N"),
				new SmartParam("@daily_template_ind", resource.DailyTemplateInd ? "Y" : "N"),
				new SmartParam("@delete_ind", resource.DeleteInd ? "Y" : "N")
			};
		}
	}
}

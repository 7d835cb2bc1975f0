/*
 * Reads procedure rows from the main database for two lookups. Search builds parameterized SQL
 * through BuildSQL and BuildWhere, limited to the session practice's default service library from
 * the preference cache. GetTopNPerformed passes location, user, count, day window and that same
 * library id to a table-valued function. Each call opens its own DatabaseClient, loads a
 * SmartDataTable and returns it wrapped in an EntityHelper.
 */
using GalraNo.Contract.ProcedureMaster;
using GalraNo.Core;
using GalraNo.Data;
using GalraNo.iFX.Core;
using GalraNo.iFX.Data.Entity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel;
using GalraNo.iFX.Cache;
using RenvoVo.Server;

namespace GalraNo.DataAccess.ProcedureMaster
{
	[InProcServiceBehavior]
	[IxlaTra]
	public class ProcedureMasterDataAccess : InProcServiceBase, IProcedureMasterDataAccess
	{
		[OperationBehavior(TransactionScopeRequired = false)]
		public IEnumerable<Contract.ProcedureMaster.ProcedureMaster> Search(SearchCriteria searchCriteria)
		{
			List<SmartParam> parameters = new List<SmartParam>();
			// BuildSQL adds every parameter its text refers to into this list, so the SQL and the
			// parameter array must come from the same call.
			String sql = BuildSQL(searchCriteria, ref parameters);

			IEnumerable<Contract.ProcedureMaster.ProcedureMaster> entityHelper = null;

			using (var client = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver,
				Settings.MainDbConnectionString))
			{
				using (var dt = new SmartDataTable(sql.ToString(), client, parameters.ToArray()))
				{
					entityHelper = new EntityHelper<Contract.ProcedureMaster.ProcedureMaster>(dt);
				}
			}

			return entityHelper;
		}

		public IEnumerable<Contract.ProcedureMaster.ProcedureMaster> GetTopNPerformed(Guid locationId, Int32 userId,
			Int32 topN, Int32 daysBack)
		{
			using (var client = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver,
				Settings.MainDbConnectionString))
			{
				var practicePrefGroup = PreferenceCache.Groups.Practice;
				// Finds the practice preference entry whose PracticeId matches the session's
				// practice and reads its default service library id.
				var defaultServiceLibPref =
					practicePrefGroup.SingleOrDefault(p => p.PracticeId == Session.PracticeId)
						.Preference<System.Guid>(PracticePreferenceKey.DefaultServiceLibId);

				List<SmartParam> parameters =
					new List<SmartParam>()
					{
						new SmartParam("@locationId", locationId, ParameterDirection.Input),
						new SmartParam("@TopN", topN, ParameterDirection.Input),
						new SmartParam("@UserId", userId, ParameterDirection.Input),
						new SmartParam("@DaysBack", daysBack, ParameterDirection.Input),
						new SmartParam("@ServiceItemLibIdParam", defaultServiceLibPref, ParameterDirection.Input)
					};

				// The output columns match those Search produces, so both methods fill the same
				// ProcedureMaster fields.
				const string GET_TOP_N_PERFORMED =
					"SELECT o.service_item_desc, o.service_item_id, o.cpt4_code_id\r\n" +
					"FROM dbo.fn_GetTopPatientProcedures(@locationId, @TopN, @UserId, @DaysBack, @ServiceItemLibIdParam) AS O ";


				using (var dt = new SmartDataTable(GET_TOP_N_PERFORMED, client, parameters.ToArray()))
				{
					return new EntityHelper<Contract.ProcedureMaster.ProcedureMaster>(dt);
				}
			}
		}
		#region Private Methods

		private String BuildSQL(SearchCriteria searchCriteria, ref List<SmartParam> parameters)
		{
			const int TOP = 100;
			string sql = "";
			string sWhere = "";

			// The current local date as yyyyMMdd text, compared later with sim.eff_date and
			// sim.exp_date, with both ends inclusive.
			var today = DateTime.Now.ToString("yyyyMMdd");

			sWhere = "WHERE sim.service_item_lib_id = @serviceItemLibIdParam1 ";
			var defaultServiceLib =
				PreferenceCache.Groups.Practice.SingleOrDefault(p => p.PracticeId == Session.PracticeId)
					.Preference<System.Guid>(PracticePreferenceKey.DefaultServiceLibId);
			parameters.Add(new SmartParam("@serviceItemLibIdParam1", defaultServiceLib, ParameterDirection.Input));

			// Postfix 1 gives this call's parameters names such as @descriptionParam1, so they
			// cannot clash with the postfix 2 set.
			BuildWhere(searchCriteria, ref parameters, ref sWhere, "1");

			// With no category, the result is a UNION of group rows from sim_groups and item rows
			// from service_item_mstr. Group rows report their group name as service_item_id and a
			// blank cpt4_code_id. BuildWhere already rewrote the criteria, so input card becomes
			// card% in the first call and stays card% in the second.
			if (searchCriteria.ServiceCategoryId == Guid.Empty)
			{
				string subWhere = "WHERE sim.service_item_lib_id = @serviceItemLibIdParam2 ";
				parameters.Add(new SmartParam("@serviceItemLibIdParam2", defaultServiceLib, ParameterDirection.Input));
				BuildWhere(searchCriteria, ref parameters, ref subWhere, "2");
				// Need modifying because service_item_group_name is in this table, not in svc_xref_mstr
				subWhere = subWhere.Replace("service_item_id ", "service_item_group_name ");
				sql = "SELECT sim.description AS service_item_desc" +
					  ", sim.service_item_group_name" +
					  " AS service_item_id" +
					  ", ' ' AS cpt4_code_id" +
					  " FROM sim_groups sim " +
					  subWhere +
					  " AND sim.delete_ind <> 'Y' UNION " +
					  "SELECT sim.description AS service_item_desc" +
					  ", sim.service_item_id AS service_item_id" +
					  ", sim.cpt4_code_id AS cpt4_code_id" +
					  " FROM service_item_mstr sim" +
					  " LEFT OUTER JOIN code_tables ct ON sim.place_of_service = ct.code AND ct.delete_ind <> 'Y' AND ct.code_type = 'place_serv' ";
			}
			else
			{
				sql = "SELECT DISTINCT sim.description AS service_item_desc" +
					  ", sim.service_item_id AS service_item_id" +
					  ", sim.cpt4_code_id AS cpt4_code_id" +
					  " FROM svc_xref_mstr x, service_item_mstr sim" +
					  " LEFT OUTER JOIN code_tables ct ON sim.place_of_service = ct.code AND ct.delete_ind <> 'Y' AND ct.code_type = 'place_serv' ";
			}

			// These filters are appended to the end of the text, so in the UNION case they
			// restrict only the service_item_mstr branch.
			sql += sWhere;
			sql += " AND (" + "'" + today + "'" + " >= sim.eff_date " + " AND " + "'" + today + "'" +
				   " <= sim.exp_date ) ";

			// With a category, svc_xref_mstr rows are matched to items by service_item_id and
			// filtered on the category under a third parameter name.
			if (searchCriteria.ServiceCategoryId != Guid.Empty)
			{
				var subSql = " AND x.svc_category_id = @svc_category_idParam4Category ";
				parameters.Add(new SmartParam("@svc_category_idParam4Category", searchCriteria.ServiceCategoryId,
					ParameterDirection.Input));
				sql += subSql;

				sql += " AND sim.service_item_id = x.service_item_id ";
			}
			sql += " AND sim.delete_ind <> 'Y' ";
			// ORDER BY 1 sorts on the first column, service_item_desc, so TOP keeps the first 100
			// descriptions in that order.
			sql = "SELECT TOP " +
				  TOP.ToString() +
				  " * FROM (" + sql + ") AS service_item_mstr ";
			sql += "ORDER BY 1 ";


			return sql;
		}

		/// <summary>
		/// Adds an AND clause and a parameter named with sPostfix for each criterion that is set;
		/// empty criteria add nothing. It writes the adjusted strings back into searchCriteria,
		/// which changes the caller's object.
		/// </summary>
		private void BuildWhere(SearchCriteria searchCriteria, ref List<SmartParam> parameters, ref string sWhere,
			string sPostfix)
		{
		
			if (searchCriteria.ServiceItemDescription != null && searchCriteria.ServiceItemDescription != string.Empty)
			{
				// Asterisks become LIKE wildcards and a trailing % is ensured, so 99*3 becomes
				// 99%3%.
				searchCriteria.ServiceItemDescription = searchCriteria.ServiceItemDescription.Replace("*", "%");
				if (!searchCriteria.ServiceItemDescription.EndsWith("%"))
				{
					searchCriteria.ServiceItemDescription += '%';
				}
				sWhere += "AND sim.description" + " " + "LIKE @descriptionParam" + sPostfix + " ";
				parameters.Add(new SmartParam("@descriptionParam" + sPostfix, searchCriteria.ServiceItemDescription, ParameterDirection.Input));
			}

			if (searchCriteria.ServiceItemId != null && searchCriteria.ServiceItemId != string.Empty)
			{
				searchCriteria.ServiceItemId = searchCriteria.ServiceItemId.Replace("*", "%");
				if (!searchCriteria.ServiceItemId.EndsWith("%"))
				{
					searchCriteria.ServiceItemId += '%';
				}

				sWhere += "AND sim.service_item_id LIKE @service_item_idParam" + sPostfix + " ";
				parameters.Add(new SmartParam("@service_item_idParam" + sPostfix, searchCriteria.ServiceItemId,ParameterDirection.Input));
			}

			// Alias x is declared only in the category branch's FROM list, which is the only
			// branch where this clause is added.
			if (searchCriteria.ServiceCategoryId != Guid.Empty)
			{
				sWhere += "AND x.svc_category_id = @svc_category_idParam" + sPostfix + " ";
				parameters.Add(new SmartParam("@svc_category_idParam" + sPostfix, searchCriteria.ServiceCategoryId,
					ParameterDirection.Input));
				sWhere += "AND sim.service_item_id = x.service_item_id ";
			}
		}

		#endregion Private Methods
	}
}

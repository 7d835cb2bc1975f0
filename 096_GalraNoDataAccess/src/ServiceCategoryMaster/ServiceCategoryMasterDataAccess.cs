/*
 * Loads the service categories assigned to one provider by joining the provider,
 * provider-to-category link and category tables, and leaves out a provider or category whose
 * delete flag is 'Y'. The rows are copied into a list and sorted by description. An entry whose
 * only set value is the description All is put first, so a provider with no categories still
 * yields one entry.
 */
using GalraNo.Contract.ProcedureMaster;
using GalraNo.Core;
using GalraNo.Data;
using GalraNo.iFX.Core;
using GalraNo.iFX.Data.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel;
using RenvoVo.Server;

namespace GalraNo.DataAccess.ServiceCategoryMaster
{
    [IxlaTra]
    [InProcServiceBehavior]
    public class ServiceCategoryMasterDataAccess : InProcServiceBase, IServiceCategoryMasterDataAccess
    {
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<Contract.ProcedureMaster.ServiceCategoryMaster> Get(Guid providerId)
        {
            IEnumerable<Contract.ProcedureMaster.ServiceCategoryMaster> entityHelper = null;

            // The comma joins with WHERE equalities act as inner joins, so a category appears once
            // for each link row to the provider.
            const string GET_SERVICE_CATEGORY =
            "SELECT scm.svc_category_id, scm.description "
            + "FROM provider_mstr pm, provider_svc_category_mstr pscm, svc_category_mstr scm "
            + "WHERE pm.provider_id = pscm.provider_id "
            + "AND pscm.svc_category_id = scm.svc_category_id "
            + "AND pm.provider_id = @providerId "
            + "AND pm.delete_ind <> 'Y' "
            + "AND scm.delete_ind <> 'Y' ";
            var parameters = new List<SmartParam>();
            parameters.Add(new SmartParam("@providerId", providerId, ParameterDirection.Input));

            using (var client = new DatabaseClient(InstanceMgr.ProcessInstance, Settings.MainDbDriver, Settings.MainDbConnectionString))
            {
                using (var dt = new SmartDataTable(GET_SERVICE_CATEGORY.ToString(), client, parameters.ToArray()))
                {
                    entityHelper = new EntityHelper<Contract.ProcedureMaster.ServiceCategoryMaster>(dt);
                }
            }
            // Copying into a List holds the rows so they can be sorted and the extra entry
            // inserted.
            var categories = new List<Contract.ProcedureMaster.ServiceCategoryMaster>(entityHelper);
            if (categories.Any())
            {
                categories = categories.OrderBy(m => m.Description).ToList();
            }

            var category = new Contract.ProcedureMaster.ServiceCategoryMaster();
            category.Description = "All";
            // Inserting at index 0 after sorting keeps All at the top wherever it would sort;
            // categories B and A come out as All, A, B.
            categories.Insert(0, category);

            return categories;
        }
    }
}

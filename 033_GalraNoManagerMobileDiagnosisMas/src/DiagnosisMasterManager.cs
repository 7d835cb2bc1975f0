/*
 * Serves mobile diagnosis lookups: Search asks a data-access service for diagnoses matching a
 * phrase and, when startWith is set, keeps only Rank 1 results, while Dispose releases the base
 * service once.
 */
using GalraNo.DataAccess.DiagnosisMaster;
using GalraNo.Contract.DiagnosisMaster;
using RenvoVo.Server;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using GalraNo.iFX.Contract;


namespace GalraNo.Manager.Mobile.DiagnosisMaster
{
    /// <summary>
    /// DiagnosisMasterManager
    /// </summary>
    [IntranetServiceBehavior]
    public class DiagnosisMasterManager : ServiceBase, IDiagnosisMasterManager
    {
        #region Methods

        [OperationBehavior(TransactionScopeRequired = false)]
        public override void Dispose()
        {
            // Checking Disposed keeps a repeated Dispose call from reaching the base twice.
            if (!base.Disposed)
            {
                base.Dispose();
            }
        }

        public IEnumerable<global::GalraNo.Contract.DiagnosisMaster.DiagnosisMaster> Search(string searchPhrase, bool startWith)
        {
            IDiagnosisMasterDataAccess dataSvc = this.CreateService<IDiagnosisMasterDataAccess>();
            // The as cast gives null when the service is not IDisposable, and using then skips
            // disposal instead of failing.
            using (dataSvc as System.IDisposable)
            {
                var searchResults = dataSvc.SearchDiagnoses(searchPhrase);
                // ng_search_diagnosis gives Rank 1 to the codes and descriptions that start with the phrase.
                return startWith ? searchResults.Where(d => d.Rank == 1) : searchResults;
            }
        }

        #endregion
    }
}

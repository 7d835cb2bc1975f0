#undef DEBUG
#define aRELEASE

using System;
using System.Collections.Generic;
using System.ServiceModel;
using GalraNo.Contract.Mobile;
using GalraNo.Contract.ProcedureMaster;
using GalraNo.DataAccess.ProcedureMaster;
using GalraNo.DataAccess.ServiceCategoryMaster;
using RenvoVo.Server;


namespace GalraNo.Manager.Mobile.ProcedureMaster
{
    /// <summary>
    /// Class to handle requests for ProcedureMaster related application logic
    /// </summary>
    [IntranetServiceBehavior]
    public class ProcedureMasterManager : ServiceBase, IProcedureMasterManager
    {

        /// <summary>
        /// Dispose(TransactionScopeRequired = false)
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public override void Dispose()
        {
            // The guard lets repeated Dispose calls reach base.Dispose only while Disposed is
            // false.
            if (!Disposed)
            {
                base.Dispose();
            }
        }       

        /// <summary>
        /// Gets the service categories for the current provider.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<ServiceCategoryMaster> Load()
        {
            var dataAccess = CreateService<IServiceCategoryMasterDataAccess>();
            // The "as" cast yields null when the data access object does not implement
            // IDisposable, and using on null is allowed, so the object is disposed only if it
            // supports it.
            using (dataAccess as IDisposable)
            {
                // The provider filter comes from the session context, not from the caller.
                var pacInfo = Session.GetContext<MobileContext>();
                // The result is returned from inside the using block, so the data access object is
                // disposed before the caller enumerates it; a deferred sequence would then run
                // against a disposed object.
                return dataAccess.Get(pacInfo.ProviderId);
            }
        }

        /// <summary>
        /// Searches the specified Procedure List
        /// </summary>
        /// <param name="searchCriteria">The procedure master search criteria</param>
        /// <returns></returns>
        public IEnumerable<GalraNo.Contract.ProcedureMaster.ProcedureMaster> Search(SearchCriteria searchCriteria)
        {
            var dataAccess = CreateService<IProcedureMasterDataAccess>();
            using (dataAccess as IDisposable)
            {
                return dataAccess.Search(searchCriteria);
            }
        }

    }
}

/*
 * Serves allergy master searches and base-ingredient lookups by passing each call to a data access
 * object obtained through CreateService for that call alone, then disposing it when the call
 * returns; the class declares no fields of its own.
 */
namespace GalraNo.Manager.Mobile.AllergyMaster
{
    using GalraNo.Contract.AllergyMaster;
    using GalraNo.DataAccess.AllergyMaster;
    using RenvoVo.Server;
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;

    [IntranetServiceBehavior]
    public class AllergyMasterManager : ServiceBase, IAllergyMasterManager
    {

        #region Constructors and Destructors

        /// <summary>
        /// WCF runs this operation without requiring a transaction scope.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public override void Dispose()
        {
            // base.Dispose runs only while Disposed is false, so repeated Dispose calls skip it.
            if (Disposed == false)
            {
                base.Dispose();
            }
        }

        public IEnumerable<AllergyMaster> Search(string searchPhrase, bool startWith)
        {
            IAllergyMasterDataAccess allergyMasterDataAccess = CreateService<IAllergyMasterDataAccess>();
            // The as cast yields null when the data access isn't disposable, and using then
            // disposes nothing instead of throwing.
            using (allergyMasterDataAccess as IDisposable)
            {
                return allergyMasterDataAccess.Search(searchPhrase, startWith);
            }
        }
        public IEnumerable<AllergyMaster> GetBaseIngredients(AllergyMaster allergyMaster)
        {
            // Uses the same per-call create-and-dispose pattern as Search.
            IAllergyMasterDataAccess allergyMasterDataAccess = CreateService<IAllergyMasterDataAccess>();
            using (allergyMasterDataAccess as IDisposable)
            {
                return allergyMasterDataAccess.GetBaseIngredients(allergyMaster);
            }
        }
        #endregion
    }
}

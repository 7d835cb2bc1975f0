/*
 * Serves mobile medication-master requests by creating an engine for each call, mapping mobile
 * types to contract types and back around it, and disposing the engine afterwards. For dosing
 * checks, the provider id comes from the session's mobile context rather than from the request.
 */
namespace GalraNo.Manager.Mobile.MedicationMaster
{
    using GalraNo.Contract.MedicationMaster;
    using GalraNo.Contract.Mobile;
    using GalraNo.Contract.Mobile.MedicationMaster;
    using GalraNo.Engine.MedicationMaster;
    using GalraNo.iFX.Core;
    using RenvoVo.Server;
    using System;
    using System.ServiceModel;

    [IntranetServiceBehavior]
    public class MedicationMasterManager : ServiceBase, IMedicationMasterManager
    {
        [OperationBehavior(TransactionScopeRequired = false)]
        public override void Dispose()
        {
            // Base disposal is skipped once Disposed is set, so repeated Dispose calls do nothing.
            if (!Disposed)
            {
                base.Dispose();
            }
        }

        [OperationBehavior(TransactionScopeRequired = false)]
        public MedicationMasterMobile GetMedicationFromSearchResult(SearchResultMobile msd)
        {
            MedicationMasterMobile result = null;

            IMedicationMasterEngine instance = CreateService<IMedicationMasterEngine>();
            // If the engine does not implement IDisposable, the as-cast yields null and the using
            // block disposes nothing.
            using (instance as IDisposable)
            {
                result = instance.GetMedicationFromSearchResult(msd.MapUp<SearchResultMobile, MedicationMasterSearchResult>()).MapDown<MedicationMaster, MedicationMasterMobile>();

                // Overwrites the name carried by the mapped engine result with the search result's
                // description.
                result.MedicationName = ((MedicationMasterSearchResult)msd).MedIdDesc;
            }

            return result;
        }

        [OperationBehavior(TransactionScopeRequired = false)]
        public string ValidateDosing(DosingCriteria criteria)
        {
            string result = null;

            IMedicationMasterEngine instance = CreateService<IMedicationMasterEngine>();
            using (instance as IDisposable)
            {
                // The typed null passes no custom dosage order, so only the criteria are
                // validated.
                result = instance.ValidateDosing(Session.GetContext<MobileContext>().ProviderId, criteria, (CustomDosageOrder)null);
            }

            return result;
        }
    }
}

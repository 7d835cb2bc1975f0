/*
 * Serves mobile favorite-medication lookups in process. Each operation opens a fresh data access
 * service, makes one query and disposes that service before returning, so no state is kept between
 * calls. The two searches pass the master search rows through FilterSearchResults, which copies
 * each row field by field into a numbered SearchResultMobile. Favorite groups are returned as the
 * data access layer gives them.
 */
using RenvoVo.Server;
using GalraNo.Contract.Mobile.FavoriteMedicationSearch;
using System;
using System.Collections.Generic;
using System.Linq;
using GalraNo.Contract.MedicationMaster;
using GalraNo.Contract.Mobile.MedicationMaster;
using GalraNo.DataAccess.Mobile.FavoriteMedicationSearch;
using System.ServiceModel;

namespace GalraNo.Engine.Mobile.FavoriteMedicationSearch
{
    [IxlaTra]
    [InProcServiceBehavior]
    public class FavoriteMedicationSearchEngine : InProcServiceBase, IFavoriteMedicationSearchEngine
    {
        /// <summary>
        /// I will handle the search requests for the Mobile Favorites Group
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<SearchResultMobile> SearchAllFavorites(string medName, Guid providerId)
        {
            IEnumerable<MedicationMasterSearchResult> searchResults = null;
            // The service is held only as IDisposable so the using block disposes it, then cast
            // back to the data access interface to run the query.
            using (var dao = CreateService<IFavoriteMedicationSearchDataAccess>() as IDisposable)
            {
                searchResults = (dao as IFavoriteMedicationSearchDataAccess).SearchAllFavorites(medName, providerId);
            }
            // A null result from the query is passed back as null, not as an empty sequence.
            return FilterSearchResults(searchResults);

        }

        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<SearchResultMobile> SearchByFavoritesGroup(string medName, Guid favoritesGroupId)
        {
            IEnumerable<MedicationMasterSearchResult> searchResults = null;
            using (var dao = CreateService<IFavoriteMedicationSearchDataAccess>() as IDisposable)
            {
                searchResults = (dao as IFavoriteMedicationSearchDataAccess).SearchByFavoritesGroup(medName, favoritesGroupId);
            }
            return FilterSearchResults(searchResults);
        }

        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<FavoriteGroup> GetFavoriteGroups(Guid providerId)
        {
            IEnumerable<FavoriteGroup> favoriteGroups = null;
            IFavoriteMedicationSearchDataAccess dao = CreateService<IFavoriteMedicationSearchDataAccess>();
            // Unlike the searches, this keeps the typed reference and feeds only the cast to the
            // using block; if the service is not disposable the cast yields null and using just
            // skips disposal.
            using (dao as IDisposable)
            {
                favoriteGroups = dao.GetFavoriteGroups(providerId);
            }
            return favoriteGroups;
        }


        /// <summary>
        /// Nothing to release here: each operation disposes its own data access service.
        /// </summary>
        public void Dispose()
        {
        }

        private static IEnumerable<SearchResultMobile> FilterSearchResults(IEnumerable<MedicationMasterSearchResult> searchResults)
        {
            if (searchResults == null)
            {
                return null;
            }
            // The lambda captures this counter and Select runs lazily, so Ids are handed out in
            // the order the caller reads the results: three rows read once become Ids 0, 1 and 2.
            int id = 0;
            IEnumerable<SearchResultMobile> mobileSearchResults = searchResults.Select((s) =>

                 new SearchResultMobile()
                 {
                     Id = id++,
                     GcnSeqNo = s.GcnSeqNo,
                     GenericMedId = s.GenericMedId,
                     GenericMedName = s.GenericMedName,
                     HiclSeqNo = s.HiclSeqNo,
                     IsGenericInd = s.IsGenericInd,
                     MedDosageFormId = s.MedDosageFormId,
                     MedIdDesc = s.MedIdDesc,
                     MedNameId = s.MedNameId,
                     MedRefDeaClassCode = s.MedRefDeaClassCode,
                     MedRouteDesc = s.MedRouteDesc,
                     MedRouteId = s.MedRouteId,
                     MedStrengthUom = s.MedStrengthUom,
                     MedId = s.MedId,
                     NdcId = s.NdcId,
                     MedName = s.MedName,
                     Units = s.Units,
                     MedStrength = s.MedStrength,
                     MedDosageFormDesc = s.MedDosageFormDesc,
                     ProviderOrderId = s.ProviderOrderId,
                     SigDesc = s.SigDesc
                 });

            return mobileSearchResults;
        }
    }
}

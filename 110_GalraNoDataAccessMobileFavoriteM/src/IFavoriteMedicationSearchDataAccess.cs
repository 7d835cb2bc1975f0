/*
 * Declares the WCF service contract for favorite medication searches: search all of a provider's
 * favorites by name, search one favorites group by name, and list a provider's favorite groups.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

using GalraNo.Contract.MedicationMaster;
using GalraNo.Contract.Mobile.FavoriteMedicationSearch;

namespace GalraNo.DataAccess.Mobile.FavoriteMedicationSearch
{
    [ServiceContract(Namespace = "http://www.ehrvendor.example")]
    public interface IFavoriteMedicationSearchDataAccess
    {
        [OperationContract]
        IEnumerable<MedicationMasterSearchResult> SearchAllFavorites(string medName, Guid currentProviderId);

        [OperationContract]
        IEnumerable<MedicationMasterSearchResult> SearchByFavoritesGroup(string medName, Guid favoritesGroupId);

        [OperationContract]
        IEnumerable<FavoriteGroup> GetFavoriteGroups(Guid providerId);
    }
}

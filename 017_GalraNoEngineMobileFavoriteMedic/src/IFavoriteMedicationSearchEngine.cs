/*
 * Declares the service contract for the mobile favorite-medication engine: two searches by
 * medication name, one scoped to a provider and one to a favorites group, plus a listing of a
 * provider's favorite groups, each exposed as a service operation.
 */
using GalraNo.Contract.MedicationMaster;
using GalraNo.Contract.Mobile.FavoriteMedicationSearch;
using GalraNo.Contract.Mobile.MedicationMaster;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using GalraNo.iFX.Contract;
using RenvoVo.Server;

namespace GalraNo.Engine.Mobile.FavoriteMedicationSearch
{
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface IFavoriteMedicationSearchEngine : IService
    {
        [OperationContract]
        IEnumerable<SearchResultMobile> SearchAllFavorites(string medName, Guid providerId);

        [OperationContract]
        IEnumerable<SearchResultMobile> SearchByFavoritesGroup(string medName, Guid favoritesGroupId);

        [OperationContract]
        IEnumerable<FavoriteGroup> GetFavoriteGroups(Guid providerId);
    }
}

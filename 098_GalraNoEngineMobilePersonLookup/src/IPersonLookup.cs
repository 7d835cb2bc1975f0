/*
 * Declares the service operations that reshape person lookup data between the general and mobile
 * contracts: general search results become mobile results, and a mobile filter becomes general
 * filter criteria.
 */
using System.Collections.Generic;
using System.ServiceModel;
using GalraNo.Contract.Mobile.PersonLookup;
using GalraNo.iFX.Contract;

using GalranoContract = GalraNo.Contract.PersonLookup;
using GalraNoMobileContract = GalraNo.Contract.Mobile.PersonLookup;

namespace GalraNo.Engine.Mobile.PersonLookup
{
  [ServiceContract(Namespace = "http://www.galrano.com")]
  public interface IPersonLookup : IService
  {
    [OperationContract]
    IEnumerable<GalraNoMobileContract.LookupResult> PopulateSearchResults(IEnumerable<GalranoContract.LookupResult> personList);

    [OperationContract]
    GalranoContract.FilterCriteria PopulateFilterCriteria(GalraNoMobileContract.LookupFilter lookupFilter);
  }
}

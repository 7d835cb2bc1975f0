/*
 * Implements the lookup contract as in-process operations that only reshape data and need no
 * transaction. Search results are projected into mobile results, and a mobile filter is copied
 * into the general filter criteria. The only outside state read is the session's enterprise id,
 * which selects a cached enterprise preference while the results are built.
 */
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

using GalraNo.Contract.Mobile.PersonLookup;

using RenvoVo.Server;

using GalraNo.iFX.Cache;

using GalranoContract = GalraNo.Contract.PersonLookup;
using GalraNoMobileContract = GalraNo.Contract.Mobile.PersonLookup;

namespace GalraNo.Engine.Mobile.PersonLookup
{
  [InProcServiceBehavior]
  [IxlaTra]
  public class PersonLookup : InProcServiceBase, IPersonLookup
  {
    [OperationBehavior(TransactionScopeRequired = false)]
    public IEnumerable<GalraNoMobileContract.LookupResult> PopulateSearchResults(IEnumerable<GalranoContract.LookupResult> personList)
    {
      // Each input yields one result with the same fields in the same order. The enterprise-chart
      // flag is true only when the person's EnterpriseChart is true and the current enterprise has
      // patient matching enabled; for example, true and a disabled preference gives false. Because
      // && short-circuits, the preference cache is read only for enterprise-chart rows.
      var lookups = from pl in personList
                    select new GalraNoMobileContract.LookupResult(pl.PersonId, pl.PatientPersonId,
                                                                 pl.EnterpriseChart &&
                                                                     PreferenceCache
                                                                       .Groups
                                                                       .Enterprise.SingleOrDefault(
                                                                         p => p.EnterpriseId == this.Session.EnterpriseId)
                                                                       .Preference<bool>(EnterprisePreferenceKey.EnterprisePatientMatchingEnabled),
                                                                 pl.LastName,
                                                                 pl.FirstName,
                                                                 pl.MiddleName,
                                                                 pl.AddressLine1,
                                                                 pl.AddressLine2,
                                                                 pl.City,
                                                                 pl.State,
                                                                 pl.ZipCode,
                                                                 pl.Sex,
                                                                 pl.DateOfBirth,
                                                                 pl.HomePhone,
                                                                 pl.SSN);

      // ToArray runs the deferred query here, so the cache and session are read during this call
      // rather than whenever the caller enumerates.
      return lookups.ToArray();
    }

    [OperationBehavior(TransactionScopeRequired = false)]
    public GalranoContract.FilterCriteria PopulateFilterCriteria(LookupFilter lookupFilter)
    {
      // Only these six fields are set, and any other criteria keep their default values.
      var filter=new GalranoContract.FilterCriteria
      {
        DateOfBirth = lookupFilter.DateOfBirth,
        FirstName = lookupFilter.FirstName,
        HomePhone = lookupFilter.HomePhone,
        LastName = lookupFilter.LastName,
        MiddleName = lookupFilter.MiddleName, 
        SSN = lookupFilter.SSN
      };

      return filter;
    }
  }
}

using System.Collections.Generic;
using System.ServiceModel;
using GalraNo.Contract.PersonLookup;
using GalraNo.DataAccess.PersonAccessibility;
using GalraNo.iFX.Contract;

namespace GalraNo.DataAccess.PersonLookup
{
    /// <summary>
    /// Person searches on the person table: by a user's criteria, and for the duplicates of a new person.
    /// </summary>
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface IPersonLookup : IService
    {
        /// <summary>The enterprise's persons matching the criteria that the rules let the user see, by name.</summary>
        [OperationContract]
        IEnumerable<LookupResult> Find(FilterCriteria criteria, Rules rules);

        /// <summary>The enterprise's persons a new person would duplicate, by the checks the request turns on.</summary>
        [OperationContract]
        IEnumerable<DuplicateCheckResult> PerformDuplicateCheck(DuplicateCheckRequest request);
    }
}

using System.Collections.Generic;
using System.ServiceModel;
using GalraNo.iFX.Contract;

namespace GalraNo.Contract.Mobile.PersonLookup
{
    /// <summary>
    /// Person search for the mobile client.
    /// </summary>
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface IPersonLookupManager : IService
    {
        /// <summary>Finds persons by the filter, at most 50; a filter with no criterion is refused.</summary>
        [OperationContract]
        IEnumerable<LookupResult> Find(LookupFilter lookupFilter);
    }
}

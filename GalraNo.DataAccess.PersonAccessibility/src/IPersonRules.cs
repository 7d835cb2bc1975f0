using System;
using System.ServiceModel;
using GalraNo.Contract.PersonLookup;
using GalraNo.iFX.Contract;

namespace GalraNo.DataAccess.PersonAccessibility
{
    /// <summary>
    /// Rules on how a person's records may be reached across the practices of an enterprise.
    /// </summary>
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface IPersonRules : IService
    {
        /// <summary>
        /// True when the person's chart is shared by every practice of the enterprise, so chart
        /// reads are not limited to the current practice.
        /// </summary>
        [OperationContract]
        bool IsEnterpriseChart(string enterpriseId, Guid personId);

        /// <summary>
        /// The limits of the session user's person search, from the privacy level and lookup
        /// permissions the criteria carry; a portal search (isGaldaRelEnabled) keeps to the practice.
        /// </summary>
        [OperationContract]
        Rules GetRules(FilterCriteria criteria, bool isGaldaRelEnabled);
    }
}

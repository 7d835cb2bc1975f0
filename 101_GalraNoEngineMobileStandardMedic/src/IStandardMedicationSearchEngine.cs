/*
 * Declares the service operations for searching standard medications with filter criteria and for
 * listing medication class types.
 */
using System.Collections.Generic;
using System.ServiceModel;
using GalraNo.Contract.Mobile.MedicationMaster;
using GalraNo.Contract.Mobile.StandardMedicationSearch;

namespace GalraNo.Engine.Mobile.StandardMedicationSearch
{
    using iFX.Contract;

    [ServiceContract(Namespace = "http://www.medsearch.example")]
    public interface IStandardMedicationSearchEngine : IService
    {
        /// <summary>
        /// Results reflect the generic and brand flags carried in the criteria.
        /// </summary>
        [OperationContract]
        IEnumerable<SearchResultMobile> Search(FilterCriteria criteria);

        [OperationContract]
        IEnumerable<MedicationClassType> GetMedicationClassTypes();
    }
}

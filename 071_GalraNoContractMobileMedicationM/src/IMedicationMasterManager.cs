/*
 * Declares the WCF service contract for the mobile client, which turns a search result into a full
 * medication record and checks dosing criteria.
 */
using System.ServiceModel;
using GalraNo.Contract.MedicationMaster;
using GalraNo.iFX.Contract;

namespace GalraNo.Contract.Mobile.MedicationMaster
{
    [ServiceContract(Namespace = "http://www.galrano.example")]
    public interface IMedicationMasterManager : IService
    {
        [OperationContract]
        MedicationMasterMobile GetMedicationFromSearchResult(SearchResultMobile msd);

        /// <summary>
        /// Returns a plain string instead of a structured result, so callers must know what the
        /// implementation puts in it.
        /// </summary>
        [OperationContract]
        string ValidateDosing(DosingCriteria criteria);
    }
}

/*
 * Declares the WCF service contract for the mobile standard medication search: a medication search
 * filtered by criteria, and a lookup of medication class types.
 */
using GalraNo.Contract.Mobile.StandardMedicationSearch;
using System.Collections.Generic;
using System.ServiceModel;
using GalraNo.Contract.MedicationMaster;

namespace GalraNo.DataAccess.Mobile.StandardMedicationSearch
{
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface IStandardMedicationSearchDataAccess
    {
        [OperationContract]
        IEnumerable<MedicationMasterSearchResult> Search(FilterCriteria criteria);
        [OperationContract]
        IEnumerable<MedicationClassType> GetMedicationClassTypes();
    }
}

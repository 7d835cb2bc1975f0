/*
 * Runs the medication search service in process, and each operation creates its own data-access
 * service, calls it, then disposes it if it supports IDisposable. Search fetches medication
 * records, keeps generic or brand rows according to the criteria flags, and copies each row into a
 * mobile result with a sequential Id and a derived controlled-substance flag. The class has no
 * fields, so calls share no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using GalraNo.Contract.Mobile.MedicationMaster;
using GalraNo.Contract.MedicationMaster;
using GalraNo.Contract.Mobile.StandardMedicationSearch;
using GalraNo.DataAccess.Mobile.StandardMedicationSearch;
using RenvoVo.Server;

namespace GalraNo.Engine.Mobile.StandardMedicationSearch
{
    using iFX.Contract;

    [IxlaTra]
    [InProcServiceBehavior]
    public class StandardMedicationSearchEngine : InProcServiceBase, IStandardMedicationSearchEngine
    {

        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<SearchResultMobile> Search(FilterCriteria criteria)
        {
            IEnumerable<SearchResultMobile> result = null;

            IEnumerable<MedicationMasterSearchResult> searchResults = null;

            // The as-cast yields null when the instance does not implement IDisposable, and the
            // using block then skips disposal.
            IStandardMedicationSearchDataAccess data = CreateService<IStandardMedicationSearchDataAccess>();
            using (data as IDisposable)
            {
                // criteria must not be null, since its flags are read right after this call.
                searchResults = data.Search(criteria);
            }

            // Numbering starts at 0 and is counted after filtering, so the returned Ids run 0..n-1
            // in result order. Each Select below is deferred and shares this counter. Ids are
            // assigned once, when the results are materialized before returning.
            var id = 0;

            // A subset is chosen only when exactly one flag is set: GenericOnly alone keeps rows
            // with IsGenericInd true, and BrandOnly alone keeps the rest. When both flags are set
            // or both are clear, the else branch returns every row. For example, rows flagged
            // true, false, true with GenericOnly alone give two results, with Ids 0 and 1. A null
            // searchResults makes Where or Select throw ArgumentNullException.
            if (criteria.GenericOnly && !criteria.BrandOnly)
            {
                // IsControlledSubstance is false when MedRefDeaClassCode is null, empty or exactly
                // "0", and true for any other string such as "2"; the remaining fields are copied
                // one for one.
                result = searchResults.Where(s => s.IsGenericInd).Select(s => new SearchResultMobile
                {
                    Id = id++,
                    IsControlledSubstance = (string.IsNullOrEmpty(s.MedRefDeaClassCode) || s.MedRefDeaClassCode == "0")
                        ? false
                        : true,
                    GcnSeqNo = s.GcnSeqNo,
                    GenericMedId = s.GenericMedId,
                    GenericMedName = s.GenericMedName,
                    HiclSeqNo = s.HiclSeqNo,
                    IsGenericInd = s.IsGenericInd,
                    MedDosageFormId = s.MedDosageFormId,
                    MedIdDesc = s.MedIdDesc,
                    MedNameId = s.MedNameId,
                    MedRefDeaClassCode = s.MedRefDeaClassCode,
                    MedRouteDesc = s.MedRouteDesc,
                    MedRouteId = s.MedRouteId,
                    MedStrengthUom = s.MedStrengthUom,
                    MedId = s.MedId,
                    NdcId = s.NdcId,
                    MedName = s.MedName,
                    MedStrength = s.MedStrength,
                    MedDosageFormDesc = s.MedDosageFormDesc
                });
            }
            else if (criteria.BrandOnly && !criteria.GenericOnly)
            {
                // This is the same mapping for rows whose IsGenericInd is false; any change to the
                // field list must be repeated in all three branches.
                result = searchResults.Where(s => !s.IsGenericInd).Select(s => new SearchResultMobile
                {
                    Id = id++,
                    IsControlledSubstance = (string.IsNullOrEmpty(s.MedRefDeaClassCode) || s.MedRefDeaClassCode == "0")
                        ? false
                        : true,
                    GcnSeqNo = s.GcnSeqNo,
                    GenericMedId = s.GenericMedId,
                    GenericMedName = s.GenericMedName,
                    HiclSeqNo = s.HiclSeqNo,
                    IsGenericInd = s.IsGenericInd,
                    MedDosageFormId = s.MedDosageFormId,
                    MedIdDesc = s.MedIdDesc,
                    MedNameId = s.MedNameId,
                    MedRefDeaClassCode = s.MedRefDeaClassCode,
                    MedRouteDesc = s.MedRouteDesc,
                    MedRouteId = s.MedRouteId,
                    MedStrengthUom = s.MedStrengthUom,
                    MedId = s.MedId,
                    NdcId = s.NdcId,
                    MedName = s.MedName,
                    MedStrength = s.MedStrength,
                    MedDosageFormDesc = s.MedDosageFormDesc
                });
            }
            else
            {
                // Every row is mapped, and the Ids follow the order returned by data access.
                result = searchResults.Select(s => new SearchResultMobile
                {
                    Id = id++,
                    IsControlledSubstance = (string.IsNullOrEmpty(s.MedRefDeaClassCode) || s.MedRefDeaClassCode == "0")
                        ? false
                        : true,
                    GcnSeqNo = s.GcnSeqNo,
                    GenericMedId = s.GenericMedId,
                    GenericMedName = s.GenericMedName,
                    HiclSeqNo = s.HiclSeqNo,
                    IsGenericInd = s.IsGenericInd,
                    MedDosageFormId = s.MedDosageFormId,
                    MedIdDesc = s.MedIdDesc,
                    MedNameId = s.MedNameId,
                    MedRefDeaClassCode = s.MedRefDeaClassCode,
                    MedRouteDesc = s.MedRouteDesc,
                    MedRouteId = s.MedRouteId,
                    MedStrengthUom = s.MedStrengthUom,
                    MedId = s.MedId,
                    NdcId = s.NdcId,
                    MedName = s.MedName,
                    MedStrength = s.MedStrength,
                    MedDosageFormDesc = s.MedDosageFormDesc
                });
            }


            // ToList runs the deferred query once, so the caller gets a fixed list and enumerating
            // it again does not advance id.
            return result.ToList();
        }

        /// <summary>
        /// Passes the data-access result through without filtering or mapping, using the same
        /// create-and-dispose pattern as Search.
        /// </summary>
        public IEnumerable<MedicationClassType> GetMedicationClassTypes()
        {
            IStandardMedicationSearchDataAccess data = CreateService<IStandardMedicationSearchDataAccess>();
            using (data as IDisposable)
            {
                return data.GetMedicationClassTypes();
            }
        }

        /// <summary>
        /// Empty because the class keeps no state and each data-access instance is disposed by the
        /// operation that created it.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

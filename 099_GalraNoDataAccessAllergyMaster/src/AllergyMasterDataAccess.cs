/*
 * Looks up allergy entries in the in-memory lists held by ListCache.Lists and exposes the lookups
 * as a WCF service contract. Search joins drug allergies, and allergy master rows of type 5 that
 * have DeleteIndicator 'N', to their allergy types. It matches descriptions case-insensitively by
 * prefix or by substring and returns the union of both sets. GetBaseIngredients follows a concept
 * id through the medication-to-ingredient and ingredient list tables to ingredient codes. Neither
 * method keeps state of its own, and both return deferred LINQ queries, so the cache is read only
 * when the caller enumerates the result.
 */
using GalraNo.Contract.AllergyMaster;
using System.Linq;
using System;
using System.Collections.Generic;
using RenvoVo.Server;
using System.ServiceModel;
using GalraNo.iFX.Cache;
using GalraNo.iFX.Contract;

namespace GalraNo.DataAccess.AllergyMaster
{
    [ServiceContract(Namespace = "http://www.galrano.example")]
    public interface IAllergyMasterDataAccess : IService
    {
        [OperationContract]
        IEnumerable<Contract.AllergyMaster.AllergyMaster> Search(string searchPhrase, bool startWith);

        [OperationContract]
        IEnumerable<Contract.AllergyMaster.AllergyMaster> GetBaseIngredients(Contract.AllergyMaster.AllergyMaster allergyMaster);
    }

    [InProcServiceBehavior]
    [IxlaTra]
    public class AllergyMasterDataAccess : InProcServiceBase, IAllergyMasterDataAccess    
    {
        /// <summary>
        /// The operation only reads cached lists, so it runs without a transaction scope.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<Contract.AllergyMaster.AllergyMaster> Search(string searchPhrase, bool startWith)
        {
            IEnumerable<Contract.AllergyMaster.AllergyMaster> drugAllergyResult;
            IEnumerable<Contract.AllergyMaster.AllergyMaster> allergyResult;

            // Both sides of the comparison are uppercased, which makes matching case-insensitive;
            // for example, "pen" becomes "PEN" and matches "Penicillin". A null searchPhrase
            // throws here, before any query is built.
            string searchPhraseParam = searchPhrase.ToUpper();
            
            // The two branches build the same pair of queries and differ only in StartsWith versus
            // Contains.
            if (startWith)
            {
                // DRUG - filter by search phrase with is start with to the drug allergy description
                drugAllergyResult = from m in ListCache.Lists.DrugAllergies
                                    join d in ListCache.Lists.AllergyTypes on m.AllergyTypeId equals d.AllergyTypeId
                                    where m.Description.ToUpper().StartsWith(searchPhraseParam)
                                    orderby m.Description
                                    select (new Contract.AllergyMaster.AllergyMaster(
                                        m.DrugAllergyId.ToString(),
                                        d.Description,
                                        (AllergyTypeId)d.AllergyTypeId,
                                        m.Description,
                                        d.LegacyDescription,
                                        d.LegacyTypeId));

                
                
                // allergy master
                allergyResult = (from am in ListCache.Lists.Allergies
                                join d in ListCache.Lists.AllergyTypes on am.AllergyTypeId equals d.AllergyTypeId
                                where am.AllergyTypeId == 5 
                                && am.DeleteIndicator.CompareTo('N') == 0 
                                && am.Description.ToUpper().StartsWith(searchPhraseParam)
                                orderby am.Description
                                select (new Contract.AllergyMaster.AllergyMaster(
                                    am.AllergyId,
                                    d.Description,
                                    (AllergyTypeId)d.AllergyTypeId,
                                    am.Description,
                                    d.LegacyDescription,
                                    d.LegacyTypeId)));

            }
            else
            {
                // search phrase contain 
                drugAllergyResult = from m in ListCache.Lists.DrugAllergies
                                    join d in ListCache.Lists.AllergyTypes on m.AllergyTypeId equals d.AllergyTypeId
                                    where m.Description.ToUpper().Contains(searchPhraseParam)
                                    orderby m.Description
                                    select (new Contract.AllergyMaster.AllergyMaster(
                                        m.DrugAllergyId.ToString(),
                                        d.Description,
                                        (AllergyTypeId)d.AllergyTypeId,
                                        m.Description,
                                        d.LegacyDescription,
                                        d.LegacyTypeId));
                
                // Allergy master ids are passed through as strings, while drug allergy ids are
                // converted with ToString. Rows are kept only when the type id is 5 and
                // DeleteIndicator equals 'N'.
                allergyResult = (from am in ListCache.Lists.Allergies
                                join d in ListCache.Lists.AllergyTypes on am.AllergyTypeId equals d.AllergyTypeId
                                where am.AllergyTypeId == 5 && am.DeleteIndicator.CompareTo('N') == 0 && am.Description.ToUpper().Contains(searchPhraseParam)
                                orderby am.Description
                                select (new Contract.AllergyMaster.AllergyMaster(
                                    am.AllergyId,
                                    d.Description,
                                    (AllergyTypeId)d.AllergyTypeId,
                                    am.Description,
                                    d.LegacyDescription,
                                    d.LegacyTypeId)));
            }                

            // Union drops items that AllergyMaster's default equality treats as duplicates. The
            // drug allergy results come first, each part keeps its own description order, and the
            // combined list is not sorted again.
            return drugAllergyResult.Union(allergyResult);
        }

        [OperationBehavior(TransactionScopeRequired = false)]
        public IEnumerable<Contract.AllergyMaster.AllergyMaster> GetBaseIngredients(Contract.AllergyMaster.AllergyMaster allergyMaster)
        {
            IEnumerable<Contract.AllergyMaster.AllergyMaster> base_ingredients = null;

            // This starting value is always replaced by the conversion below, or the method
            // returns before it is used.
            int allergyId = -1;
            try
            {
                // A numeric string such as "123" gives 123, and Convert.ToInt32 turns a null
                // string into 0. Non-numeric or overflowing text throws, and so does a null
                // allergyMaster.
                allergyId = Convert.ToInt32(allergyMaster.AllergyId);
            }
            catch
            {
                // Every conversion failure reaches the caller as null, not as an empty sequence.
                return null;
            }

            //  med to ingredient
            base_ingredients = (from am in ListCache.Lists.AllergyTypes
                                join m in ListCache.Lists.MedicationToIngredients on am.LegacyTypeId equals m.AllergyTypeId
                                join i in ListCache.Lists.IngredientToListEntries on m.HicListSequenceNumber equals i.ListSequenceNumber
                                join h in ListCache.Lists.IngredientCodes on i.IngredientCodeSequenceNumber equals h.SequenceNumber
                                where am.LegacyTypeId == 1 && m.ConceptId == allergyId
                                select (new Contract.AllergyMaster.AllergyMaster(
                                    h.SequenceNumber.ToString(),
                                    am.Description,
                                    (AllergyTypeId)am.AllergyTypeId,
                                    h.Description,
                                    am.LegacyDescription,
                                    am.LegacyTypeId))
                                 ).GroupBy(z => z.AllergyId).Select(z => z.First());

            // The query joins each allergy type's LegacyTypeId to the medication rows, then list
            // entries, then ingredient codes, keeping LegacyTypeId 1 and ConceptId equal to
            // allergyId. Grouping by AllergyId, which holds the ingredient sequence number, keeps
            // the first row per ingredient, so an ingredient reached through several list entries
            // appears once.
            return base_ingredients;
        }
    }
}

/*
 * Reads rows from ListCache.Lists.Modifiers, keeps those whose DeleteIndicator is 'N', and
 * projects each into a new contract ModifierMaster ordered by ModifierId.
 */
using System.Collections.Generic;
using System.Linq;
using GalraNo.iFX.Cache;

namespace GalraNo.DataAccess.ModifierMaster
{
    public class ModifierMasterDataAccess : IModifierMasterDataAccess
    {
        public IEnumerable<Contract.ModifierMaster.ModifierMaster> GetModifiers()
        {
            // Only rows whose DeleteIndicator is exactly 'N' pass, so any other value, including
            // lowercase 'n', is excluded; because the indicator is copied, every returned item
            // carries 'N'.
            IEnumerable<Contract.ModifierMaster.ModifierMaster> modifiers = from m in ListCache.Lists.Modifiers
                                                                            where m.DeleteIndicator == 'N'
                                                                            orderby m.ModifierId
                                                                            select new Contract.ModifierMaster.ModifierMaster
                                                                            {
                                                                                ModifierId = m.ModifierId,
                                                                                Description = m.Description,
                                                                                DeleteIndicator = m.DeleteIndicator
                                                                            };
            // The query is lazy: the cache is read, filtered and sorted each time the caller
            // enumerates the result, not when this method returns.
            return modifiers;
        }

        /// <summary>
        /// Holds nothing to release: the rows come from the list cache.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

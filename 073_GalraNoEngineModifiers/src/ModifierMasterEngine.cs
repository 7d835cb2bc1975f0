/*
 * Returns modifier master records by opening a data-access service from the base class, reading
 * the modifiers, and disposing that service before returning.
 */
using GalraNo.Contract.ModifierMaster;
using GalraNo.DataAccess.ModifierMaster;
using RenvoVo.Server;
using System.Collections.Generic;

namespace GalraNo.Engine.Modifiers
{
    public class ModifierMasterEngine : InProcServiceBase, IModifierMasterEngine
    {
        public IEnumerable<ModifierMaster> GetModifiers()
        {
            IEnumerable<ModifierMaster> modifierMaster = null;
            // The using block disposes the service once the read finishes.
            using (var service = base.CreateService<IModifierMasterDataAccess>())
            {
                modifierMaster = service.GetModifiers();
            }
            return modifierMaster;
        }

        /// <summary>
        /// Empty because the engine keeps no fields; each call creates and disposes its own
        /// service.
        /// </summary>
        public void Dispose()
        {

        }

    }
}

using System;
using StructureMap;

namespace RenvoVo.Server
{
    public class InProcessServiceHostRegistry : Registry
    {
        /// <summary>
        /// This class is meant to capture all required registrations for in-process services.
        /// </summary>
        /// <param name="parentContainer">The process' root container which owns the registered services</param>
        public InProcessServiceHostRegistry(StructureMap.IContainer parentContainer)
        {
            // Only the argument is checked; this registry adds no registrations itself.
            if (parentContainer == null)
            {
                throw new ArgumentNullException(nameof(parentContainer));
            }
        }
    }
}

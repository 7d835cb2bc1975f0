using System;
using System.Linq;
using System.Reflection;
using StructureMap;
using StructureMap.Graph;
using StructureMap.TypeRules;

namespace RenvoVo.Server
{
    /// <summary>
    /// A single set of conventions for mapping a specific interface to
    /// a specific implementation.  Allows the IoC container to work without
    /// explicit mappings between a requriested type and the concrete implementaion
    /// </summary>
    public sealed class InterfaceConventionRegistry : Registry
    {
        /// <summary>
        /// Creates--and if needed configures--conventions for mapping in the given assembly
        /// </summary>
        public InterfaceConventionRegistry()
        {
            // Scans the application base directory for the listed assemblies and maps interfaces
            // to implementations by the default naming convention.
            Scan(scanner =>
                {
                    scanner.AssembliesFromApplicationBaseDirectory(new Func<Assembly, bool>(RootServiceContainer.GalraNoAssemblies));
                    scanner.Include(t => IncludeType(t));
                    scanner.With(new DefaultConventionScanner());
                });
        }
        /// <summary>
        /// Creates--and if needed configures--conventions for mapping types from the asembly.
        /// </summary>
        /// <param name="asm">The assembly to inspect</param>
        /// <exception cref="ArgumentNullException">If 'asm' is 'null'</exception>
        public InterfaceConventionRegistry(Assembly asm)
        {
            if (asm == null)
            {
                throw new ArgumentNullException(nameof(asm));
            }
            // Same conventions, limited to one given assembly.
            Scan(scanner =>
            {
                scanner.Assembly(asm);
                scanner.Include(t => IncludeType(t));
                scanner.With(new DefaultConventionScanner());
            });
        }
        /// <summary>
        /// Checks whether the given type takes part in the conventions, excluding intranet and mobile service types.
        /// </summary>
        /// <param name="t">The type to check</param>
        /// <returns>'true' if the type carries neither attribute, else 'false'.</returns>
        private bool IncludeType(Type t)
        {
            // Inherited attributes count too, so a type whose base carries either attribute is
            // also left out.
            bool canLoadIntranetInProcess = t.GetCustomAttributes(true).Count(x => (x is IntranetServiceBehaviorAttribute)) > 0;
            bool canLoadNGWS = t.GetCustomAttributes(true).Count(x => (x is IxlaTraAttribute)) > 0;
            // A type is registered only when it carries neither attribute.
            return (!canLoadIntranetInProcess && !canLoadNGWS);
        }
    }
}

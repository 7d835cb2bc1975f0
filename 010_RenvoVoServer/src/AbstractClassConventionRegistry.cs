/*
 * Registers concrete classes with StructureMap under their abstract base classes. Either
 * constructor sets up a scan of some assemblies. IncludeType keeps a class only if its base type
 * is abstract and is named after the class plus "Base". The nested Scanner then maps each kept
 * class's base type to that class. Every resolution of the base yields a fresh instance.
 */
using System;
using System.Linq;
using System.Reflection;
using StructureMap.Graph;
using StructureMap;
using StructureMap.Pipeline;
using GalraNo.iFX.Core;

namespace RenvoVo.Server
{
    public sealed class AbstractClassConventionRegistry : Registry
    {
        public AbstractClassConventionRegistry()
        {
            Scan(scanner =>
            {
                // Scans only the assemblies selected by RootServiceContainer.GalraNoAssemblies in
                // the application base directory.
                scanner.AssembliesFromApplicationBaseDirectory(new Func<Assembly, bool>(RootServiceContainer.GalraNoAssemblies));
                scanner.Include(IncludeType);
                scanner.With(new Scanner());
            });
        }

        /// <summary>
        /// Scans only the given assembly. A null argument throws before any scan is set up.
        /// </summary>
        public AbstractClassConventionRegistry(Assembly asm)
        {
            if(asm == null)
            {
                throw new ArgumentNullException("asm");
            }

            Scan(scanner =>
            {
                scanner.Assembly(asm);
                scanner.Include(IncludeType);
                scanner.With(new Scanner());
            });
        }

        /// <summary>
        /// Only include non abstract classes with the correct naming convention
        /// </summary>
        /// <param name="t">item</param>
        /// <returns>if class is for inclusion</returns>
        private bool IncludeType(Type t)
        {
            bool flag0 = t.IsClass;
            bool flag1 = !t.IsAbstract;
            // The match ignores case, so class Order with base ORDERBASE passes, while a base
            // named OrderCoreBase fails. A null BaseType counts as no match.
            bool flag2 = t.BaseType == null ? false : t.BaseType.Name.Equals(t.Name + "Base", StringComparison.OrdinalIgnoreCase);
            bool flag3 = t.BaseType == null ? false : t.BaseType.IsAbstract;
            // GetCustomAttributes(true) also looks at inherited attributes. A class whose base
            // carries IntranetServiceBehaviorAttribute is therefore excluded too.
            bool excludedBehaviour = t.GetCustomAttributes(true).Count(x => x is IntranetServiceBehaviorAttribute) > 0;

            return flag0 && flag1 && flag2 && flag3 && !excludedBehaviour;
        }

        /// <summary>
        /// Registry scanner for the abstract types
        /// </summary>
        private class Scanner : IRegistrationConvention
        {
            public void ScanTypes(StructureMap.Graph.Scanning.TypeSet types, Registry registry)
            {
                foreach (var type in types.AllTypes()) Process(type, registry);
            }

            /// <summary>
            /// type.BaseType is never null here, because IncludeType rejects types without one.
            /// UniquePerRequestLifecycle makes StructureMap build a new instance each time the base
            /// type is requested.
            /// </summary>
            public void Process(Type type, Registry registry)
            {
                //add for abstract base class
                registry.For(type.BaseType)
                    .LifecycleIs(new UniquePerRequestLifecycle())
                    .Use(type);
            }
        }
    }
}

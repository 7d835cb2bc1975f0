using System;
using System.Linq;
using System.Reflection;
using GalraNo.iFX.Contract;
using StructureMap;
using StructureMap.Configuration.DSL;
using StructureMap.Graph;
using StructureMap.Pipeline;

namespace RenvoVo.Server
{
    /// <summary> Intranet Service Registry - types with <see cref="IntranetServiceBehaviorAttribute"/> </summary>
    public sealed class IntranetServiceRegistry : Registry
    {
        /// <summary> Scan assemblies in the application base directory </summary>
        public IntranetServiceRegistry()
        {
            Scan
            (
                scanner =>
                {
                    // Only assemblies whose full name starts with "GalraNo.Manager" are scanned,
                    // so service classes in other assemblies are never picked up by this registry.
                    scanner.AssembliesFromApplicationBaseDirectory(new Func<Assembly, bool>(RootServiceContainer.GalraNoIntranetAssemblies));
                    scanner.Include(IncludeType);
                    // The convention runs only for types that pass IncludeType, so Scanner can
                    // assume a concrete IService class carrying the intranet attribute.
                    scanner.With(new Scanner());
                }
            );
        }

        /// <summary> Scan the given assembly </summary>
        /// <param name="asm"></param>
        public IntranetServiceRegistry(Assembly asm)
        {
            if (asm == null)
            {
                throw new ArgumentNullException("asm");
            }
            Scan
            (
                scanner =>
                {
                    scanner.Assembly(asm);
                    scanner.Include(IncludeType);
                    scanner.With(new Scanner());
                }
            );
        }

        /// <summary> Is type to include </summary>
        /// <param name="type"></param>
        /// <returns>true if the type is to be included</returns>
        private bool IncludeType(Type type)
        {
            // A type is included only when it is a non-abstract class, carries
            // IntranetServiceBehaviorAttribute (inherited attributes count) and implements
            // IService.
            Func<Type, bool> isConcreteClass = t => t.IsClass && !t.IsAbstract;
            Func<Type, bool> hasIntranetServiceBehaviorAttribute = t => t.GetCustomAttributes(true).Count(x => x is IntranetServiceBehaviorAttribute) > 0;
            Func<Type, bool> descendsFromIService = t => typeof(IService).IsAssignableFrom(t);
            Func<Type, bool> fn = t => isConcreteClass(t) && hasIntranetServiceBehaviorAttribute(t) && descendsFromIService((Type)t);
            return fn(type);
        }

        /// <summary> Scanner </summary>
        private class Scanner : IRegistrationConvention
        {
            public void ScanTypes(StructureMap.Graph.Scanning.TypeSet types, Registry registry)
            {
                foreach (var type in types.AllTypes()) Process(type, registry);
            }

            /// <summary>
            /// Hooks up concrete types to every service interface they implement
            /// </summary>
            /// <param name = "type">Type to scan</param>
            /// <param name="registry"> </param>
            private void Process(Type type, Registry registry)
            {
                // IService itself is excluded so that resolving the bare IService never returns an
                // arbitrary service; only derived contracts get registered.
                var interfaces = type.GetInterfaces().Where(x => typeof(IService).IsAssignableFrom(x) && x != typeof(IService));
                foreach (var implementedInterface in interfaces)
                {
                        // UniquePerRequestLifecycle gives a new instance on every resolve, even
                        // within one request, so services must not rely on sharing state through
                        // the container.
                        registry.For(implementedInterface).LifecycleIs (new UniquePerRequestLifecycle()).Use (type);
                        // The concrete type is registered as well so it can be resolved directly;
                        // repeating this for each interface only re-applies the same lifecycle.
                        registry.For(type).LifecycleIs (new UniquePerRequestLifecycle());
                }
            }
        }
    }
}

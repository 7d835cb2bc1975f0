using System;
using System.Linq;
using System.Reflection;
using StructureMap;
using StructureMap.Configuration.DSL;
using StructureMap.Graph;
using StructureMap.Pipeline;

namespace RenvoVo.Server
{
    /// <summary> Adds only types with <see cref="IxlaTraAttribute"/> </summary>
    public sealed class MobileServiceRegistry : Registry
    {
        /// <summary> Scan assemblies in the application base directory </summary>
        public MobileServiceRegistry()
        {
            Scan
            (
                scanner =>
                {
                    // Only assemblies starting with "GalraNo.DataAccess" or "GalraNo.Engine" are
                    // scanned here, not the Manager assemblies used by the intranet registry.
                    scanner.AssembliesFromApplicationBaseDirectory(new Func<Assembly, bool>(RootServiceContainer.GalraNoInProcAssemblies));
                    scanner.Include(IncludeType);
                    scanner.With(new Scanner());
                }
            );
        }

        /// <summary> Scan the given assembly </summary>
        /// <param name="asm"></param>
        public MobileServiceRegistry(Assembly asm)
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
            Func<Type, bool> isConcreteClass = t => t.IsClass && !t.IsAbstract;
            // Unlike the intranet registry, there is no IService check: any concrete class with
            // IxlaTraAttribute is included.
            Func<Type, bool> hasMobileAttribute = t => t.GetCustomAttributes(true).Count(x => x is IxlaTraAttribute) > 0;
            Func<Type, bool> fn = t => isConcreteClass(t) && hasMobileAttribute(t);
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
            /// Hooks up concrete types to every interface they implement
            /// </summary>
            /// <param name = "type">Type to scan</param>
            /// <param name="registry"> </param>
            private void Process(Type type, Registry registry)
            {
                // Every implemented interface is mapped, including framework ones such as
                // IDisposable, so two mobile types sharing an interface both register against it.
                var interfaces = type.GetInterfaces().Select(x => x);
                foreach (var implementedInterface in interfaces)
                {
                    // A new instance is built on every resolve; nothing is shared between
                    // consumers.
                    registry.For(implementedInterface).LifecycleIs(new UniquePerRequestLifecycle()).Use(type);
                    registry.For(type).LifecycleIs(new UniquePerRequestLifecycle());
                }
            }
        }
    }
}

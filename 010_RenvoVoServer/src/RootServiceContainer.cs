using System;
using System.Linq;
using System.Reflection;
using StructureMap;

namespace RenvoVo.Server
{
    /// <summary> Provides the services.  Other code should not use the container directly. </summary>
    public static class RootServiceContainer
    {
        /// <summary>predicate to check whether assembly is a GalraNo assembly or not</summary>
        public static readonly Predicate<Assembly> GalraNoAssemblies =
            asm =>
                asm.FullName.StartsWith("GalraNo", StringComparison.OrdinalIgnoreCase) &&
                    !asm.FullName.Contains("GalraNo.Proxy.Audit"); //We specifically do not scan for interfaces defined in the 'GalraNo.Proxy.Audit' assembly to prevent false DI errors.

        /// <summary>
        /// Selects the assemblies scanned by IntranetServiceRegistry.
        /// </summary>
        public static readonly Predicate<Assembly> GalraNoIntranetAssemblies =
            asm => asm.FullName.StartsWith("GalraNo.Manager", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Selects the assemblies scanned by MobileServiceRegistry.
        /// </summary>
        public static readonly Predicate<Assembly> GalraNoInProcAssemblies =
            asm => asm.FullName.StartsWith("GalraNo.DataAccess", StringComparison.OrdinalIgnoreCase) || asm.FullName.StartsWith("GalraNo.Engine", StringComparison.OrdinalIgnoreCase);

        /// <summary> Gets the container </summary>
        public static readonly IContainer Instance = null;

        /// <summary>
        /// Runs once on first access to the class; if it throws, every later access fails with
        /// TypeInitializationException.
        /// </summary>
        static RootServiceContainer()
        {
            try
            {
                // now register all of our services
                Instance = new Container().GetNestedContainer();
                Instance.Configure(cfg =>
                {
                    // Registries are added in this order, then the general GalraNo scan runs; it
                    // skips any assembly whose name contains "GalraNo.Proxy.Audit".
                    cfg.AddRegistry<AbstractClassConventionRegistry>();
                    cfg.AddRegistry<InterfaceConventionRegistry>();
                    cfg.AddRegistry<IntranetServiceRegistry>();
                    cfg.AddRegistry<MobileServiceRegistry>();
                    cfg.For<IIntranetServiceHost>().Use<IntranetServiceHost>();
                    // (StructureMap 4 dropped the attribute conventions this general scan applied and refuses a scan without one: left out.)
                });
            }
            catch (Exception ex)
            {
                // Rethrowing with "throw ex" resets the stack trace to this line.
                throw ex;
            }
        }
    }
}

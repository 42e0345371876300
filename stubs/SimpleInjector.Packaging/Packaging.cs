// Stand-in for the container's packaging add-on (SimpleInjector.Packaging), which the registry here does not serve:
// a package registers a set of related services, and a host registers every package found in its plug-in assemblies.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SimpleInjector.Packaging
{
    public interface IPackage
    {
        void RegisterServices(Container container);
    }

    public static class PackageExtensions
    {
        /// <summary>
        /// Creates each public, non-abstract <see cref="IPackage"/> of the assemblies and lets it register its
        /// services.
        /// </summary>
        public static void RegisterPackages(this Container container, IEnumerable<Assembly> assemblies)
        {
            var packages = assemblies.SelectMany(a => a.GetExportedTypes())
                .Where(t => typeof(IPackage).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface);
            foreach (var type in packages)
                ((IPackage)Activator.CreateInstance(type)).RegisterServices(container);
        }
    }
}

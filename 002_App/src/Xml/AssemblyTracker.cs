using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Xml
{
    /// <summary>
    /// Finds the concrete classes derived from a base type in the engine assembly and in the
    /// assemblies registered with Track (add-ins), so step and element types can be listed
    /// without a hand-kept registry.
    /// </summary>
    internal static class AssemblyTracker
    {
        private static readonly object gate = new object();
        private static readonly List<Assembly> assemblies = new List<Assembly> { typeof(AssemblyTracker).Assembly };
        private static readonly Dictionary<Assembly, Type[]> typesByAssembly = new Dictionary<Assembly, Type[]>();
        private static bool traceDiscovery;

        /// <summary>
        /// True when type discovery writes what it finds and what fails to the console.
        /// </summary>
        public static bool GetTraceDiscovery()
        {
            return traceDiscovery;
        }

        public static void SetTraceDiscovery(bool value)
        {
            traceDiscovery = value;
        }

        /// <summary>
        /// Adds an assembly whose types are searched from now on; adding one twice has no effect.
        /// </summary>
        public static void Track(Assembly assembly)
        {
            if (assembly == null)
                throw new ArgumentNullException(nameof(assembly));
            lock (gate)
            {
                if (!assemblies.Contains(assembly))
                    assemblies.Add(assembly);
            }
        }

        /// <summary>
        /// Calls found for every non-abstract, non-generic class derived from T, in assembly
        /// order and then by full name, so the order does not change between calls.
        /// </summary>
        public static void ForEachDerivedType<T>(Action<Type> found)
        {
            if (found == null)
                throw new ArgumentNullException(nameof(found));
            Assembly[] searched;
            lock (gate)
            {
                searched = assemblies.ToArray();
            }
            foreach (var assembly in searched)
            {
                foreach (var type in GetTypes(assembly))
                {
                    if (type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters && typeof(T).IsAssignableFrom(type) && type != typeof(T))
                        found(type);
                }
            }
        }

        /// <summary>
        /// Types of an assembly sorted by full name; types that can't be loaded are left out.
        /// </summary>
        private static Type[] GetTypes(Assembly assembly)
        {
            lock (gate)
            {
                if (typesByAssembly.TryGetValue(assembly, out var cached))
                    return cached;
            }
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                if (traceDiscovery)
                {
                    foreach (var loaderException in ex.LoaderExceptions.Where(e => e != null))
                        Console.WriteLine($"Problem loading types of {assembly.GetName().Name}: {loaderException.Message}");
                }
                types = ex.Types.Where(type => type != null).ToArray();
            }
            types = types.OrderBy(type => type.FullName, StringComparer.Ordinal).ToArray();
            lock (gate)
            {
                typesByAssembly[assembly] = types;
            }
            return types;
        }
    }
}

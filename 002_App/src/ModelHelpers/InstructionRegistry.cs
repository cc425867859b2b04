namespace ModelHelpers;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Scheduling;
using Xml;

/// <summary>
/// A static instantiator for creating known instruction objects.
/// </summary>
internal static class InstructionRegistry {
    // The factories keyed on category and name, built on first use.
    private static Dictionary<InstructionKey, Func<int, Operation>> factories = null;
    // object used for locking when building the infos.
    private static object syncRoot = new object();

    /// <summary>
    /// Creates an instruction from the factories dictionary.
    /// </summary>
    /// <param name="categoryName">Category of the instruction.</param>
    /// <param name="name">Header of the instruction.</param>
    /// <param name="precedence">Precedence of the instruction.</param>
    /// <returns>The instruction for the specified names, or null if none is known.</returns>
    public static Operation CreateInstruction(string categoryName, string name, int precedence)
    {
        Operation instruction = null;
        Func<int, Operation> factory = null;
        var key = new InstructionKey(categoryName, name);
        // A key that was registered with a null factory is treated the same as an unknown key, and
        // the method returns null.
        if (GetFactories().TryGetValue(key, out factory) && factory != null)
        {
            instruction = factory(precedence);
            // The infix text is always rebuilt from the caller's names as given, so it keeps the
            // caller's casing even though the lookup ignores case.
            instruction.InfixText = string.Format("{0}.{1}", categoryName, name);
                
        }
        return instruction;
    }

    /// <summary>
    /// Gets (building if not built) the factories dictionary keyed on category and name.
    /// </summary>
    /// <returns>The factories dictionary.</returns>
    [System.Runtime.CompilerServices.SpecialName]
    private static Dictionary<InstructionKey, Func<int, Operation>> GetFactories()
    {
        // This null check runs outside the lock, and the lock body does not check again, so two
        // threads that arrive together can each build and assign the dictionary.
        if (factories == null)
        {
            lock (syncRoot)
            {
                var infos = new Dictionary<InstructionKey, Func<int, Operation>>();
                // Every Operation type found is handed to RegisterType. Types without an
                // InstructionAttribute are skipped without any error.
                AssemblyTracker.ForEachDerivedType<Operation>(RegisterType);
                void RegisterType(Type type)
                {
                    if (AssemblyTracker.GetTraceDiscovery())
                        System.Console.WriteLine("Found instruction type '" + type.Name + "'");
                    var attributes = type.GetCustomAttributes(false);
                    if (attributes != null)
                    {
                        var attribute = attributes.OfType<InstructionAttribute>().FirstOrDefault();
                        if (attribute != null)
                        {
                            if (AssemblyTracker.GetTraceDiscovery())
                                System.Console.WriteLine("It has a named instruction attribute");
                            // This name labels the generated factory and the log output; it is
                            // built from the namespace and the first alias only.
                            var instructionName = attribute.InstructionNamespace.ToString() + attribute.Aliases.First();
                            if (AssemblyTracker.GetTraceDiscovery())
                                System.Console.WriteLine("Named instruction is: '" + instructionName + "'");
                            Func<int, Operation> f;
                            // A constructor that takes the precedence is preferred. Otherwise the
                            // parameterless constructor is used and the precedence argument is
                            // ignored.
                            var cons = type.GetConstructor(new Type[] { typeof(int) });
                            if (cons != null)
                            {
                                var factory = ConstructorDelegateFactory.CreateFactory<int, Operation>(cons, instructionName.Replace(".", string.Empty) + "Factory");
                                f = (int precededence) => { return factory.Invoke(precededence); };
                            }
                            else
                            {
                                // If the type has neither constructor, consn is null and is still
                                // passed to the parameterless factory builder.
                                var consn = type.GetConstructor(Type.EmptyTypes);
                                var f1 = ConstructorDelegateFactory.CreateParameterlessFactory<Operation>(consn, instructionName.Replace(".", string.Empty) + "Factory");
                                f = (int precededence) => { return f1.Invoke(); };
                            }

                            // for each of the names that generate this type, add it to the list.
                            foreach (var name in attribute.Aliases)
                            {
                                var key = new InstructionKey(attribute.InstructionNamespace.ToString(), name);
                                // Assigning by indexer means a later type that registers the same
                                // namespace and alias replaces the earlier one, with no error.
                                infos[key] = f;
                                if (AssemblyTracker.GetTraceDiscovery()) System.Console.WriteLine("Added to infos for name '" + name + "'");
                            }
                        }
                    }
                }
                // The dictionary is published only after it is fully built, so a reader that does
                // not take the lock never sees a partly filled one.
                factories = infos;
            }
        }
        return factories;
    }

    /// <summary>
    /// Defines an instruction key.
    /// </summary>
    private struct InstructionKey : IEquatable<InstructionKey>
    {
        public readonly string ScopeName; public readonly string InstructionName; private readonly int hashCode;

        public InstructionKey(string categoryName, string name)
        {
            // Both parts are lower-cased, so lookups ignore case. A null category or name throws
            // here.
            ScopeName = categoryName.ToLower(); InstructionName = name.ToLower();
            // The hash is taken from the two parts joined, so "ab"+"c" and "a"+"bc" hash the same;
            // Equals still compares the parts separately.
            hashCode = (ScopeName + InstructionName).GetHashCode();
        }

        public override int GetHashCode() =>
            hashCode;

        public override bool Equals(Object obj) =>
            Equals((InstructionKey)obj);
        
        public bool Equals(InstructionKey other) =>
            other.InstructionName == InstructionName && other.ScopeName == ScopeName;
    }
}

/*
 * Looks up, matches and lists the functions held in the name-to-function maps of element
 * definitions and state variable definitions. Each public entry point takes either an element
 * definition or a state definition and passes its map to a private worker. For a state, the map
 * comes from GetBuiltInFunctions with an optional context. GetFunction has a side effect: when a
 * found function's type info has a system type but no data type, it resolves a definition from the
 * context for a fixed set of types and stores it on that type info. The listing methods filter the
 * map by flags, narrow it to a dotted namespace prefix and sort it; callers then keep either the
 * undotted names or the distinct first segments. BuildDescriptionKey builds a resource key from a
 * type's expression identifier and a function name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace App.Collections
{
    internal static class FunctionLookup
    {
        /// <summary>
        /// Attempts to get a function by name.
        /// </summary>
        /// <param name="definition"></param>
        /// <param name="functionName"></param>
        /// <returns></returns>
        public static FunctionInfo GetFunction(Hosting.ElementDefinition definition, string functionName)
        {
            // The definition's own Context is used to resolve data types for the function found in
            // its map.
            return GetFunction(definition.NameToFunctionHashmap, functionName, definition.Context);
        }

        /// <summary>
        /// Attempts to get a function of a state by name.
        /// </summary>
        /// <param name="stateDefinition"></param>
        /// <param name="functionName"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static FunctionInfo GetFunctionFromState(Bindings.StateVariableDefinition stateDefinition, string functionName, Constraints.ServiceContainer context = null)
        {
            // The map is fetched with the given context, which may be null, but type resolution
            // falls back to the owner's Context when no context is passed.
            return GetFunction(stateDefinition.GetBuiltInFunctions(context), functionName, context ?? stateDefinition.GetOwner().Context);
        }

        /// <summary>
        /// Finds a function by key in the given map and, if needed, completes its type info with a
        /// definition resolved from the context.
        /// </summary>
        private static FunctionInfo GetFunction(ReadOnlyDictionary<string, FunctionInfo> functionsHashmap, string functionName, Constraints.ServiceContainer context)
        {
            // If the name is null or empty, the lookup is skipped and FunctionInfo.Empty is
            // returned unchanged; otherwise result takes whatever TryGetValue writes out.
            FunctionInfo result = FunctionInfo.Empty;
            if (!string.IsNullOrEmpty(functionName) && functionsHashmap.TryGetValue(functionName, out result))
            {
                var typeInfo = result.typeInfo;
                // Resolution runs only when the type info has a system type and no data type yet;
                // a type info that already has a data type is left as it is.
                if (typeInfo?.GetSystemType() != null)
                {
                    if (typeInfo?.GetDataType() == null)
                    {
                        Hosting.ElementDefinition definition = null;
                        System.Type type = typeInfo.GetSystemType();
                        // The checks compare exact types, so a subclass of any listed type matches
                        // no branch.
                        if (type == typeof(Storage.ObjectDefinition))
                        {
                            definition = Storage.ObjectDefinition.GetDefinition(context);
                        }
                        else if (type == typeof(Textures.FixedObjectDefinition))
                        {
                            definition = Textures.FixedObjectDefinition.GetOrCreate(context);
                        }
                        else if (type == typeof(Nodes.LinkElement))
                        {
                            definition = Nodes.LinkElement.GetOrCreate(context);
                        }
                        else if (type == typeof(Nodes.NodeObject))
                        {
                            definition = Nodes.NodeObject.GetOrCreate(context);
                        }
                        else if (type == typeof(Textures.NestedCollection))
                        {
                            definition = Textures.NestedCollection.GetOrAddDefinition(context);
                        }
                        else if (type == typeof(Nodes.EntityDefinition))
                        {
                            definition = Nodes.EntityDefinition.GetOrAddDefinition(context);
                        }
                        else if (type == typeof(Nodes.TransporterDefinition))
                        {
                            definition = Nodes.TransporterDefinition.GetOrAddDefinition(context);
                        }
                        else if (type == typeof(Definitions.TokenDefinition))
                        {
                            definition = Definitions.TokenDefinition.GetDefinition(context);
                        }
                        // Any other system type leaves definition null, and then the data type
                        // stays unset.
                        if (definition != null)
                        {
                            // The definition is written onto the type info reached through the
                            // returned entry, so callers see it through result.
                            typeInfo.SetDataType(definition);
                        }
                    }
                }
            }
            return result;
        }

        public static ChoiceInfo FindFunctionMatch(Hosting.ElementDefinition definition, string functionName)
        {
            return FindFunctionMatch(definition.NameToFunctionHashmap, functionName);
        }

        /// <summary>
        /// Returns the choice info of the first entry whose choice name equals the text ignoring
        /// case. Failing that, it returns a partial-match marker if any key starts with the text.
        /// </summary>
        private static ChoiceInfo FindFunctionMatch(IDictionary<string, FunctionInfo> functionsHashmap, string functionName)
        {
            ChoiceInfo result = ChoiceInfo.Empty;
            if (!string.IsNullOrEmpty(functionName))
            {
                // Dictionary enumeration order decides which entry wins when several choice names
                // match.
                foreach (var pair in functionsHashmap)
                {
                    // This pass compares against each entry's choiceInfo.name, not against the
                    // dictionary key.
                    if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(pair.Value.choiceInfo.name, functionName))
                    {
                        result = pair.Value.choiceInfo;
                        break;
                    }
                }
                // The prefix pass runs only when the exact pass left result with a null or empty
                // name.
                if (string.IsNullOrEmpty(result.name))
                {
                    foreach (var pair in functionsHashmap)
                    {
                        if (pair.Key.StartsWith(functionName, StringComparison.OrdinalIgnoreCase))
                        {
                            // Rank -1 marks a prefix hit and echoes the typed text. For example,
                            // text "cap" with a key "Capacity.Max" and no choice named "cap" gives
                            // name "cap", rank -1.
                            result = new ChoiceInfo() { name = functionName, rank = -1 };
                            break;
                        }
                    }
                }
            }
            return result;
        }

        public static List<string> ListFunctionNames(Hosting.ElementDefinition definition, string startingFunctionNamespace = null, bool bIncludeNormalFunctions = true, bool bIncludeStatisticFunctions = true, bool bIncludeRelationalFunctions = true, bool bIncludeElementFunctions = true, bool bIncludePopulationFunctions = true, bool bIncludeExpressionFunctions = true)
        {
            return ListFunctionNames(definition.NameToFunctionHashmap, startingFunctionNamespace, bIncludeNormalFunctions, bIncludeStatisticFunctions, bIncludeRelationalFunctions, bIncludeElementFunctions, bIncludePopulationFunctions, bIncludeExpressionFunctions);
        }

        public static List<string> ListStateFunctionNames(Bindings.StateVariableDefinition stateDefinition, string startingFunctionNamespace = null, bool bIncludeNormalFunctions = true, bool bIncludeStatisticFunctions = true, bool bIncludeRelationalFunctions = true, bool bIncludeElementFunctions = true, bool bIncludePopulationFunctions = true, bool bIncludeExpressionFunctions = true, Constraints.ServiceContainer context = null)
        {
            return ListFunctionNames(stateDefinition.GetBuiltInFunctions(context), startingFunctionNamespace, bIncludeNormalFunctions, bIncludeStatisticFunctions, bIncludeRelationalFunctions, bIncludeElementFunctions, bIncludePopulationFunctions, bIncludeExpressionFunctions);
        }

        /// <summary>
        /// Gathers the keys that pass every flag filter, optionally narrows them to one namespace,
        /// and returns them sorted.
        /// </summary>
        private static List<string> ListFunctionNames(IDictionary<string, FunctionInfo> functionsHashmap, string startingFunctionNamespace, bool bIncludeNormalFunctions = true, bool bIncludeStatisticFunctions = true, bool bIncludeRelationalFunctions = true, bool bIncludeElementFunctions = true, bool bIncludePopulationFunctions = true, bool bIncludeExpressionFunctions = true)
        {
            // local variable
            string startingNamespace = startingFunctionNamespace;

            List<string> result = new List<string>();
            foreach (var entry in functionsHashmap)
            {
                // Entries that use dimensions are always left out, whatever the flags.
                if (!entry.Value.usesDimensions)
                {
                    // When a flag is false it acts as a requirement. Here, a false
                    // bIncludeNormalFunctions keeps only entries that allow null.
                    if (bIncludeNormalFunctions || entry.Value.allowsNull)
                    {
                        // A false bIncludeStatisticFunctions keeps only statistic entries, while
                        // the next check with a false bIncludeRelationalFunctions drops them. If
                        // both are false, no entry passes.
                        if (bIncludeStatisticFunctions || entry.Value.isStatistic)
                        {
                            if (bIncludeRelationalFunctions || !entry.Value.isStatistic)
                            {
                                // The remaining flags each drop one group when false: optional
                                // entries, entries with helpInfo or a validator, and advanced
                                // entries.
                                if (bIncludeElementFunctions || !entry.Value.isOptional)
                                {
                                    if (bIncludePopulationFunctions || ((entry.Value.helpInfo == null) && (entry.Value.validator == null)))
                                    {
                                        if (bIncludeExpressionFunctions || !entry.Value.isAdvanced)
                                        {
                                            result.Add(entry.Key);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Keeps only names under "namespace." (ignoring case) and strips that prefix. With
            // "Math": "Math.Max" gives "Max", "Math.Trig.Sin" gives "Trig.Sin", and "Math" or
            // "Mathx.Y" are dropped.
            if (!string.IsNullOrEmpty(startingNamespace))
            {
                result.RemoveAll(x => !x.StartsWith(startingNamespace + ".", StringComparison.OrdinalIgnoreCase));
                result = result.ConvertAll(x => x.Remove(0, startingNamespace.Length + 1));
            }

            // Sorts with the default string comparer, so the ordering is culture-sensitive.
            result.Sort();

            return result;
        }

        /// <summary>
        /// Gets the names of the functions directly within the specified namespace, or of the functions
        /// without a namespace if the namespace is null or empty.
        /// </summary>
        /// <param name="functionNamespace"></param>
        /// <returns></returns>
        public static ICollection<string> GetFunctionNames(Hosting.ElementDefinition definition, string functionNamespace = null, bool bIncludeNormalFunctions = true, bool bIncludeStatisticFunctions = true, bool bIncludeRelationalFunctions = true, bool bIncludeElementFunctions = true, bool bIncludePopulationFunctions = true, bool bIncludeExpressionFunctions = true)
        {
            return GetFunctionNames(definition, null, functionNamespace, bIncludeNormalFunctions, bIncludeStatisticFunctions, bIncludeRelationalFunctions, bIncludeElementFunctions, bIncludePopulationFunctions, bIncludeExpressionFunctions);
        }

        /// <summary>
        /// Gets the names of the functions directly within the specified namespace, or of the functions
        /// without a namespace if the namespace is null or empty.
        /// </summary>
        /// <param name="functionNamespace"></param>
        /// <returns></returns>
        public static ICollection<string> GetStateFunctionNames(Bindings.StateVariableDefinition stateDefinition, string functionNamespace = null, bool bIncludeNormalFunctions = true, bool bIncludeStatisticFunctions = true, bool bIncludeRelationalFunctions = true, bool bIncludeElementFunctions = true, bool bIncludePopulationFunctions = true, bool bIncludeExpressionFunctions = true)
        {
            return GetFunctionNames(null, stateDefinition, functionNamespace, bIncludeNormalFunctions, bIncludeStatisticFunctions, bIncludeRelationalFunctions, bIncludeElementFunctions, bIncludePopulationFunctions, bIncludeExpressionFunctions);
        }

        /// <summary>
        /// A non-null definition takes precedence; otherwise the state path runs, so at least one
        /// of the two arguments must be non-null.
        /// </summary>
        private static ICollection<string> GetFunctionNames(Hosting.ElementDefinition definition, Bindings.StateVariableDefinition stateDefinition, string functionNamespace, bool bIncludeNormalFunctions, bool bIncludeStatisticFunctions, bool bIncludeRelationalFunctions, bool bIncludeElementFunctions, bool bIncludePopulationFunctions, bool bIncludeExpressionFunctions)
        {
            List<string> result;
            if (definition != null)
            {
                result = ListFunctionNames(definition, functionNamespace, bIncludeNormalFunctions, bIncludeStatisticFunctions, bIncludeRelationalFunctions, bIncludeElementFunctions, bIncludePopulationFunctions, bIncludeExpressionFunctions);
            }
            else
            {
                result = ListStateFunctionNames(stateDefinition, functionNamespace, bIncludeNormalFunctions, bIncludeStatisticFunctions, bIncludeRelationalFunctions, bIncludeElementFunctions, bIncludePopulationFunctions, bIncludeExpressionFunctions);
            }

            // Only names with no remaining dot lie directly in the namespace. For example, "Max"
            // stays and "Trig.Sin" is removed.
            result.RemoveAll(x => x.Contains("."));
            return result;
        }

        /// <summary>
        /// Gets all the root namespaces
        /// </summary>
        /// <param name="functionNamespace"></param>
        /// <param name="bIncludeNormalFunctions"></param>
        /// <param name="bIncludeStatisticFunctions"></param>
        /// <param name="bIncludeRelationalFunctions"></param>
        /// <param name="bIncludeElementFunctions"></param>
        /// <param name="bIncludePopulationFunctions"></param>
        /// <param name="bIncludeExpressionFunctions"></param>
        /// <returns></returns>
        public static ICollection<string> GetUniqueFunctionNames(Hosting.ElementDefinition definition, string functionNamespace = null, bool bIncludeNormalFunctions = true, bool bIncludeStatisticFunctions = true, bool bIncludeRelationalFunctions = true, bool bIncludeElementFunctions = true, bool bIncludePopulationFunctions = true, bool bIncludeExpressionFunctions = true)
        {
            return GetUniqueFunctionNames(definition, null, functionNamespace, bIncludeNormalFunctions, bIncludeStatisticFunctions, bIncludeRelationalFunctions, bIncludeElementFunctions, bIncludePopulationFunctions, bIncludeExpressionFunctions);
        }
        /// <summary>
        /// Gets all the root namespaces
        /// </summary>
        /// <param name="functionNamespace"></param>
        /// <param name="bIncludeNormalFunctions"></param>
        /// <param name="bIncludeStatisticFunctions"></param>
        /// <param name="bIncludeRelationalFunctions"></param>
        /// <param name="bIncludeElementFunctions"></param>
        /// <param name="bIncludePopulationFunctions"></param>
        /// <param name="bIncludeExpressionFunctions"></param>
        /// <returns></returns>
        public static ICollection<string> GetUniqueStateFunctionNames(Bindings.StateVariableDefinition stateDefinition, string functionNamespace = null, bool bIncludeNormalFunctions = true, bool bIncludeStatisticFunctions = true, bool bIncludeRelationalFunctions = true, bool bIncludeElementFunctions = true, bool bIncludePopulationFunctions = true, bool bIncludeExpressionFunctions = true)
        {
            return GetUniqueFunctionNames(null, stateDefinition, functionNamespace, bIncludeNormalFunctions, bIncludeStatisticFunctions, bIncludeRelationalFunctions, bIncludeElementFunctions, bIncludePopulationFunctions, bIncludeExpressionFunctions);
        }

        /// <summary>
        /// Returns the distinct first segments of the dotted names under the namespace, that is,
        /// its child namespaces.
        /// </summary>
        private static ICollection<string> GetUniqueFunctionNames(Hosting.ElementDefinition definition, Bindings.StateVariableDefinition stateDefinition, string functionNamespace, bool bIncludeNormalFunctions, bool bIncludeStatisticFunctions, bool bIncludeRelationalFunctions, bool bIncludeElementFunctions, bool bIncludePopulationFunctions, bool bIncludeExpressionFunctions)
        {
            // local variables
            List<string> functionNames = null;

            if (definition != null)
            {
                functionNames = ListFunctionNames(definition, functionNamespace, bIncludeNormalFunctions, bIncludeStatisticFunctions, bIncludeRelationalFunctions, bIncludeElementFunctions, bIncludePopulationFunctions, bIncludeExpressionFunctions);
            }
            else
            {
                functionNames = ListStateFunctionNames(stateDefinition, functionNamespace, bIncludeNormalFunctions, bIncludeStatisticFunctions, bIncludeRelationalFunctions, bIncludeElementFunctions, bIncludePopulationFunctions, bIncludeExpressionFunctions);
            }

            // Undotted names are plain functions, not namespaces, so they are removed before the
            // names are cut.
            functionNames.RemoveAll(x => !x.Contains("."));
            // Each name is cut at its first dot, so "Trig.Sin" and "Trig.Cos" both become "Trig".
            functionNames = functionNames.ConvertAll(x => x.Remove(x.IndexOf('.')));

            List<string> result = new List<string>();
            // Removes duplicates while keeping first-occurrence order; each Contains call scans
            // the list, so the cost grows with the square of the count.
            functionNames.ForEach(x =>
            {
                if (!result.Contains(x))
                {
                    result.Add(x);
                }
            });

            return result;
        }

        /// <summary>
        /// Gets the description key for a function, finding the definition by its type. If no match can be found,
        /// we'll return an empty key.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="functionName"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static string BuildDescriptionKey(Type type, string functionName, Constraints.ServiceContainer context)
        {
            // local variables
            Hosting.ElementDefinition function = Hosting.ElementDefinition.GetAllDefinitions(context).Find(x => { return x.GetType() == type; });

            // A type missing from the registered definitions is resolved directly from the context
            // for the same fixed set of types that GetFunction handles; this check also compares
            // exact types.
            if (function == null)
            {
                // Add any functions that we know are not registered in getting TokenFactories
                if (type == typeof(Storage.ObjectDefinition))
                {
                    function = Storage.ObjectDefinition.GetDefinition(context);
                }
                else if (type == typeof(Textures.FixedObjectDefinition))
                {
                    function = Textures.FixedObjectDefinition.GetOrCreate(context);
                }
                else if (type == typeof(Textures.NestedCollection))
                {
                    function = Textures.NestedCollection.GetOrAddDefinition(context);
                }
                else if (type == typeof(Nodes.LinkElement))
                {
                    function = Nodes.LinkElement.GetOrCreate(context);
                }
                else if (type == typeof(Nodes.EntityDefinition))
                {
                    function = Nodes.EntityDefinition.GetOrAddDefinition(context);
                }
                else if (type == typeof(Nodes.NodeObject))
                {
                    function = Nodes.NodeObject.GetOrCreate(context);
                }
                else if (type == typeof(Nodes.TransporterDefinition))
                {
                    function = Nodes.TransporterDefinition.GetOrAddDefinition(context);
                }
                else if (type == typeof(Definitions.TokenDefinition))
                {
                    function = Definitions.TokenDefinition.GetDefinition(context);
                }
            }

            string result = null;
            // Without a definition, state types get a fixed prefix. Only the type itself or its
            // direct base type is checked, so deeper subclasses get no prefix.
            if (function == null)
            {
                if (type == typeof(ModelElements.QueueStateBase) || type.BaseType == typeof(ModelElements.QueueStateBase))
                {
                    result = "QueueState";
                }
                else if (type == typeof(ModelElements.ConveyorElement) || type.BaseType == typeof(ModelElements.ConveyorElement))
                {
                    result = "ListState";
                }
                else if (type == typeof(Bindings.StateVariableDefinition) || type.BaseType == typeof(Bindings.StateVariableDefinition))
                {
                    result = "State";
                }
            }
            else
            {
                // A found definition supplies its ExpressionIdentifier as the key prefix.
                result = function.ExpressionIdentifier;
            }

            if (result != null)
            {
                // Dots in the function name become underscores. For example, prefix "QueueState"
                // and function "Stats.Count" give "QueueState_Stats_Count_Description". A null
                // function name would throw at Replace.
                return result + "_" + functionName.Replace('.', '_') + "_Description";
            }
            else
            {
                // An unknown type yields an empty key rather than null.
                return string.Empty;
            }
        }

    }
}

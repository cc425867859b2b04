/*
 * A property definition whose values are lists of named sub-property defaults, kept per run
 * context: one default list, plus lists on property nodes looked up by key and context.
 * FindValuesFor walks from a context's node up through its parents to the first non-empty list,
 * while GetOwnValues takes the context's own list. LoadDefaultValueFrom and RestoreDefaultValue
 * work as a pair. The first replaces the context's own list with values loaded from a rule's inner
 * property bag and returns a tuple holding both arrays. The second puts the saved entries back.
 */
using System;
using System.Linq;

using Tuple = System.Tuple;

namespace Tables
{
    abstract class PropertyBagDefinition : Properties2.PropertyDefinition
    {
        global::Properties.DefaultSubPropertyValueList DefaultValues;

        public PropertyBagDefinition(string FileName) : base(FileName)
        {
            // The default list is created against DefaultContext and is returned whenever no node
            // supplies values.
            SetDefaultValues(new global::Properties.DefaultSubPropertyValueList(this, DefaultContext));
        }

        internal global::Properties.DefaultSubPropertyValueList GetDefaultValues()
        {
            return DefaultValues;
        }

        internal void SetDefaultValues(global::Properties.DefaultSubPropertyValueList Value)
        {
            DefaultValues = Value;
        }

        public global::Properties.DefaultSubPropertyValueList FindValuesFor(Bindings.ContextFlags RunContext)
        {
            // The first node, from the context's own up through its parents, with a non-empty list
            // wins.
            for (var Rule = FindPropertyNode(propertyKey, RunContext); Rule != null; Rule = Rule.GetParent())
            {
                if (Rule.GetValues() != null && Rule.GetValues().Count > 0)
                    return Rule.GetValues();
            }

            return GetDefaultValues();
        }

        public global::Properties.DefaultSubPropertyValueList GetOwnValues(Bindings.ContextFlags RunContext)
        {
            // The default context always maps to the default list, without a node lookup.
            if (RunContext == DefaultContext)
                return GetDefaultValues();

            var rule = FindPropertyNode(propertyKey, RunContext);
            // A node that is found returns its own list as is, even when that list is null or
            // empty.
            return rule != null ? rule.GetValues() : GetDefaultValues();
        }

        internal abstract Bindings.ObjectDefinition FindPropBagDefByName(string name);

        public override object LoadDefaultValueFrom(Properties2.PropertyInstance RuleBagDefinition, Bindings.ContextFlags RunContext)
        {
            var ReturnedTuple = base.LoadDefaultValueFrom(RuleBagDefinition, RunContext);
            var rule = RuleBagDefinition as global::Properties.IRulePropertySource;
            // The null arrays mark that nothing was swapped. RestoreDefaultValue then leaves the
            // lists as they are.
            if (rule.InnerRulePropertyBag == null)
                return Tuple.Create<Bindings.DefaultSubPropertyValue[], Bindings.DefaultSubPropertyValue[], Bindings.ContextFlags, object>(null, null, null, ReturnedTuple);

            // Collects the rows produced when each inner property loads its default value.
            Properties2.PropertyRowCollection BagSpawnCheck = new Properties2.PropertyRowCollection(null, false, null, null);
            foreach (Properties2.PropertyInstance Property in rule.InnerRulePropertyBag.PropertyValues.GetInstances())
                Property.LoadInitialPropertyValue(BagSpawnCheck, null, Properties2.PropertyInstance.InstanceDefaults.Default);
            var Inputs = GetOwnValues(RunContext);
            // The backup is taken before Clear, because the list is cleared and refilled in place.
            Bindings.DefaultSubPropertyValue[] backupInputRefs = Inputs.ToArray();
            Inputs.Clear();
            foreach (Properties2.PropertyRow replacement in BagSpawnCheck.GetRowsView())
                Inputs.Add(new Bindings.DefaultSubPropertyValue(this, RunContext) { Name = replacement.GetName(), Value = replacement.CellValue });
            Bindings.DefaultSubPropertyValue[] replacementInputs = Inputs.ToArray();
            // Tuple layout: saved entries, replacement entries, context, then the base class's own
            // instruction.
            return Tuple.Create<Bindings.DefaultSubPropertyValue[], Bindings.DefaultSubPropertyValue[], Bindings.ContextFlags, object>(backupInputRefs, replacementInputs, RunContext, ReturnedTuple);
        }

        public override object RestoreDefaultValue(object Instruction)
        {
            var unpackedTuple = Instruction as Tuple<Bindings.DefaultSubPropertyValue[], Bindings.DefaultSubPropertyValue[], Bindings.ContextFlags, object>;
            if (unpackedTuple != null)
            {
                Bindings.DefaultSubPropertyValue[] backupList = unpackedTuple.Item1;
                Bindings.DefaultSubPropertyValue[] replacementList = unpackedTuple.Item2;
                Bindings.ContextFlags CA = unpackedTuple.Item3;
                var ReturnedTuple = unpackedTuple.Item4;
                // Puts back the saved entries. A null backup array marks that nothing was swapped,
                // so no list is touched.
                if (backupList != null)
                {
                    // The same context's own list is cleared and refilled, so it ends up with
                    // exactly the saved entries.
                    var Inputs = GetOwnValues(CA);
                    Inputs.Clear();
                    foreach (var iv2 in backupList)
                        Inputs.Add(iv2);
                }
                ReturnedTuple = base.RestoreDefaultValue(ReturnedTuple);
                // The two arrays are returned in swapped order, so passing this result back in
                // would restore the replacement entries.
                return Tuple.Create<Bindings.DefaultSubPropertyValue[], Bindings.DefaultSubPropertyValue[], Bindings.ContextFlags, object>(replacementList, backupList, CA, ReturnedTuple);
            }

            // Any other instruction gives null, and the base restore is not called.
            return null;
        }

    }
}

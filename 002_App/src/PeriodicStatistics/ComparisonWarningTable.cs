/*
 * Caches compiled expressions for comparisons. Each entry is keyed by the expression text, a
 * resolver, a definition context and three flags, and holds the compiled node plus any text
 * produced alongside it. GetValue and SetValue read and write the cache directly, and a missing
 * key yields ComparisonValue.Empty. ApplyToEntries hands each entry in turn to a single
 * ComparisonTracker that shares the same dictionary. When change or refresh callbacks reach the
 * tracker, it recompiles that entry's expression and writes the result back under its key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Expressions2;
using Properties2;
using PropertyGrid;
using Storage;
using ReferenceResolver = Properties2.ReferenceResolver;

namespace PeriodicStatistics
{
    class ComparisonWarningTable
    {
        public ComparisonWarningTable(ObjectDefinition context)
        {
            Context = context;
        }

        /// <summary>
        /// The definition against which the tracker compiles every cached expression.
        /// </summary>
        ObjectDefinition Context { get; }

        Dictionary<ComparisonKey, ComparisonValue> Entries { get; } = new Dictionary<ComparisonKey, ComparisonValue>();

        public void ApplyToEntries(Action<IParentChangeListener> action)
        {
            // Iterate through a copy of dictionary
            List<KeyValuePair<ComparisonKey, ComparisonValue>> entries = this.Entries.ToList();
            // The tracker writes into this same dictionary while action runs, so the loop walks
            // the snapshot taken above rather than the live dictionary; entries added meanwhile
            // are not visited.
            var tracker = new ComparisonTracker(null, this.Context, this.Entries);
            // One tracker is reused for every entry. Before each call it is loaded with that
            // entry's compiled node, key and value, so action should only use it during that call.
            foreach (var item in entries)
            {
                ComparisonKey key = item.Key;
                ComparisonValue value = item.Value;
                tracker.SetEvaluator(value.GetValue());
                tracker.SetCurrentKey(key);
                tracker.SetCurrentValue(value);
                action(tracker);
            }
        }

        public ComparisonValue GetValue(ComparisonKey key)
        {
            ComparisonValue value;
            // A missing key yields ComparisonValue.Empty instead of throwing, so callers test
            // IsEmpty rather than catching an exception.
            return this.Entries.TryGetValue(key, out value) ? value : ComparisonValue.Empty;
        }

        public void SetValue(ComparisonKey key, ComparisonValue value)
        {
            // Overwrites any entry with an equal key, where equality covers all six key fields.
            this.Entries[key] = value;
        }

        /// <summary>
        /// Identifies one compiled comparison. Two keys match only if the expression text,
        /// resolver, context and all three flags match.
        /// </summary>
        public readonly struct ComparisonKey
        {
            readonly ReferenceResolver resolver;
            readonly ObjectDefinition context;
            readonly bool isLocal;
            readonly bool isRelative;
            readonly bool isStrict;

            /// <summary>
            /// The default value, with every reference field null and every flag false.
            /// </summary>
            public static readonly ComparisonKey Empty;

            public ComparisonKey(string expression, ReferenceResolver resolver, ObjectDefinition context, bool isLocal, bool isRelative, bool isStrict)
            {
                Expression = expression;
                this.resolver = resolver;
                this.context = context;
                this.isLocal = isLocal;
                this.isRelative = isRelative;
                this.isStrict = isStrict;
            }

            public string Expression { get; }

            public ReferenceResolver GetEvaluator() => resolver;

            public ObjectDefinition GetContext() => context;

            public bool GetIsLocal() => isLocal;

            public bool GetIsRelative() => isRelative;

            public bool GetIsStrict() => isStrict;

            /// <summary>
            /// Resolver and context are compared with their default equality comparers, so their
            /// own Equals decides; a boxed object of any other type is never equal.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj is ComparisonKey other)
                {
                    return Expression == other.Expression &&
                           EqualityComparer<ReferenceResolver>.Default.Equals(GetEvaluator(), other.GetEvaluator()) &&
                           EqualityComparer<ObjectDefinition>.Default.Equals(GetContext(), other.GetContext()) &&
                           GetIsLocal() == other.GetIsLocal() &&
                           GetIsRelative() == other.GetIsRelative() &&
                           GetIsStrict() == other.GetIsStrict();
                }
                return false;
            }

            /// <summary>
            /// Combines the same six fields that Equals compares, so equal keys always hash
            /// equally, as Dictionary requires.
            /// </summary>
            public override int GetHashCode()
            {
                int hashCode = 862977835;
                hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Expression);
                hashCode = hashCode * -1521134295 + EqualityComparer<ReferenceResolver>.Default.GetHashCode(GetEvaluator());
                hashCode = hashCode * -1521134295 + EqualityComparer<ObjectDefinition>.Default.GetHashCode(GetContext());
                hashCode = hashCode * -1521134295 + GetIsLocal().GetHashCode();
                hashCode = hashCode * -1521134295 + GetIsRelative().GetHashCode();
                hashCode = hashCode * -1521134295 + GetIsStrict().GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// Pairs a compiled expression node with a text; the tracker stores the compiler's error
        /// text here.
        /// </summary>
        public readonly struct ComparisonValue
        {
            readonly IExpressionNode value;
            readonly string text;

            public ComparisonValue(IExpressionNode value, string text)
            {
                this.value = value;
                this.text = text;
            }

            public IExpressionNode GetValue() => value;

            public string GetText() => text;

            /// <summary>
            /// Empty means both parts are null; a value with only one of them set is not empty.
            /// </summary>
            public bool IsEmpty() => this.GetValue() == null && this.GetText() == null;

            public static readonly ComparisonValue Empty = new ComparisonValue(null, null);
        }

        /// <summary>
        /// Exposes the current table entry to the change-listener machinery. ApplyToEntries resets
        /// its key, value and evaluator before each entry.
        /// </summary>
        private class ComparisonTracker : ReferenceUpdateFactory.ReferenceUpdaterBase
        {
            ComparisonKey currentKey;
            ComparisonValue currentValue;

            /// <summary>
            /// Built without an evaluator, because ApplyToEntries calls SetEvaluator before each
            /// entry.
            /// </summary>
            public ComparisonTracker(IExpressionNode evaluator, ObjectDefinition context, Dictionary<ComparisonKey, ComparisonValue> entries) : base(evaluator)
            {
                Context = context;
                this.Entries = entries;
            }

            private ObjectDefinition Context { get; }
            private Dictionary<ComparisonKey, ComparisonValue> Entries { get; }

            public ComparisonKey GetCurrentKey() => currentKey;

            public void SetCurrentKey(ComparisonKey key)
            {
                currentKey = key;
            }

            public ComparisonValue GetCurrentValue() => currentValue;

            public void SetCurrentValue(ComparisonValue value)
            {
                currentValue = value;
            }

            public IExpressionNode GetEvaluator() => referencedObject;

            /// <summary>
            /// Stores the node in the base class's referencedObject field, which GetEvaluator reads
            /// back.
            /// </summary>
            public void SetEvaluator(IExpressionNode evaluator)
            {
                referencedObject = evaluator;
            }

            protected override void Update(ChangeScope scope)
            {
                // Either scope recompiles the current key's expression against the table's context
                // and replaces that entry under the same key.
                if (scope == ChangeScope.Scope1 || scope == ChangeScope.Scope2)
                {
                    var key = GetCurrentKey();
                    var evaluator = ExpressionCompiler.CompileWithParse(key.Expression, Context, key.GetEvaluator(), key.GetContext(), key.GetIsLocal(), key.GetIsRelative(), key.GetIsStrict(), out var errorText);
                    Entries[key] = new ComparisonValue(evaluator, errorText);
                    return;
                }
                if (scope == ChangeScope.Scope1)
                {
                    var key = GetCurrentKey();
                    var newKey = new ComparisonKey(GetCurrentValue().GetValue().ToString(), key.GetEvaluator(), key.GetContext(), key.GetIsLocal(), key.GetIsRelative(), key.GetIsStrict());
                    Entries.Remove(key);
                    Entries[newKey] = GetCurrentValue();
                }
            }

            public override void Refresh(RefreshReason reason)
            {
                // A partial refresh recompiles every entry it is applied to. A full refresh
                // recompiles only entries whose stored text is non-null and leaves the others as
                // they are.
                if (reason == RefreshReason.Partial ||
                    (reason == RefreshReason.Full && GetCurrentValue().GetText() != null))
                {
                    var key = GetCurrentKey();
                    var evaluator = ExpressionCompiler.CompileWithParse(key.Expression, Context, key.GetEvaluator(), key.GetContext(), key.GetIsLocal(), key.GetIsRelative(), key.GetIsStrict(), out var errorText);
                    Entries[key] = new ComparisonValue(evaluator, errorText);
                }
            }
        }
    }
}

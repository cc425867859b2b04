/*
 * Keeps table-reference trackers for a model run, either one shared root tracker or one tracker
 * per parent run space, and routes row lookups, counts, link formatting and link clearing to the
 * right one. GetOrCreateTracker picks or lazily creates the tracker for a run space, while
 * HasTracker lets read-only queries return a fallback value without creating one. The lastTracker
 * field remembers the tracker most recently written through by FormatTable, FormatRepeating or
 * MergeFrom, and LastCount and LastSize read from it. Results from all trackers are merged into
 * reference lists, keyed count dictionaries and trace text. Small value types carry lookup
 * results, reference entries and foreign-key links, and a static switch holds one global flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Experiments;
using Bindings;
using Calendars;
using Localization;
using ModelElements;
using Properties;
using Scheduling;
using Storage;
using Tables;
using ExecutionContext = Calendars.ExecutionContext;

namespace Descriptors
{
    /// <summary>
    /// Whether it uses one shared tracker or one per run space is fixed in the constructor and
    /// never changes afterwards.
    /// </summary>
    internal class RunSpaceTableCache
    {
        private readonly ModelRun modelRun;
        private readonly bool useSharedTracker;

        /// <summary>
        /// Handed to every tracker this cache creates.
        /// </summary>
        private readonly LogExpressions.ElementRunSpace elementRunSpace;

        /// <summary>
        /// Serves a null run space, and every run space in shared mode; it is created on first use.
        /// </summary>
        private TableReferenceTracker rootTracker;
        /// <summary>
        /// Only set when a tracker is written through, so it can still point at a tracker that
        /// Release has reset.
        /// </summary>
        private TableReferenceTracker lastTracker;

        /// <summary>
        /// Filled only in per-run-space mode, because GetOrCreateTracker sends shared-mode requests
        /// to rootTracker before reaching this dictionary.
        /// </summary>
        private readonly Dictionary<ObjectRunSpace, TableReferenceTracker> trackers = new Dictionary<ObjectRunSpace, TableReferenceTracker>();

        public RunSpaceTableCache(ModelRun run, LogExpressions.ElementRunSpace element = null)
        {
            modelRun = run;
            // Shared mode is on only when TableRowReferencesScopedToParent() returns false; a null
            // run leaves it off, so each run space then gets its own tracker.
            useSharedTracker = modelRun?.TableRowReferencesScopedToParent() == false;
            elementRunSpace = element;
        }

        /// <summary>
        /// The root tracker is reset but kept, so HasTracker(null) is still true afterwards;
        /// per-run-space trackers are dropped entirely.
        /// </summary>
        public void Release()
        {
            rootTracker?.Reset();
            foreach (var impl in trackers.Values)
            {
                impl.Reset();
            }

            trackers.Clear();
        }

        /// <summary>
        /// Each tracker of the other cache is copied into the tracker this cache picks for the same
        /// key, with the other root going in under a null run space. If this cache is in shared
        /// mode, every source tracker is copied into the single rootTracker one after another.
        /// </summary>
        public void MergeFrom(RunSpaceTableCache other)
        {
            if (other != null)
            {
                if (other.rootTracker != null)
                {
                    this.CopyTracker(null, other.rootTracker, other.lastTracker);
                }
                foreach (var kvp in other.trackers)
                {
                    this.CopyTracker(kvp.Key, kvp.Value, other.lastTracker);
                }
            }   
        }

        /// <summary>
        /// Creates the run space's tracker if it is missing, unlike the query methods guarded by
        /// HasTracker.
        /// </summary>
        public FenceHandle ResolveTable(BoundTable table, ObjectRunSpace runSpace, FenceToken token, ExecutionContext context, FencePool tableStuffCache)
        {
            return this.GetOrCreateTracker(runSpace).OpenRowReference(table, runSpace, token, context, tableStuffCache);
        }

        internal FenceHandle ResolveRepeating(RepeatGroup group, ObjectRunSpace runSpace, FenceToken token, FencePool tableStuffCache)
        {
            return this.GetOrCreateTracker(runSpace).OpenOutputReference(group, token, tableStuffCache);
        }

        /// <summary>
        /// Marks the tracker as last-written so that LastCount and LastSize report on this table,
        /// and always asks it to validate.
        /// </summary>
        public string FormatTable(BoundTable table, ObjectRunSpace runSpace, FenceToken token, ExecutionContext context)
        {
            TableReferenceTracker newImpl = this.GetOrCreateTracker(runSpace);
            lastTracker = newImpl;
            return newImpl.ValidateReferenceRow(table, runSpace, token, context, true);
        }

        /// <summary>
        /// A non-null Group means a table-row link; otherwise the repeating-group path is used,
        /// with the token's value as the row index.
        /// </summary>
        public string FormatLink(ItemReference reference, ObjectRunSpace runSpace, FenceToken token, ExecutionContext context)
        {
            if (reference.Group != null)
            {
                return this.FormatTable(reference.Group, runSpace, token, context);
            }
            return this.FormatRepeating(reference.Table, runSpace, token.Value());
        }

        /// <summary>
        /// The tracker is chosen by reference.Parent, not by runSpace, which is only passed through
        /// to validation together with a null token. The repeating path returns null after removing
        /// the output references.
        /// </summary>
        public string ClearLink(ItemReference reference, ExecutionContext context, ObjectRunSpace runSpace,  bool validate = true)
        {
            if (reference.Group != null)
            {
                return this.GetOrCreateTracker(reference.Parent).ValidateReferenceRow(reference.Group, runSpace, null, context, validate);
            }
            this.GetOrCreateTracker(reference.Parent).RemoveOutputReferences(reference.Table);
            return null;
        }

        /// <summary>
        /// Also updates lastTracker, like FormatTable.
        /// </summary>
        private string FormatRepeating(RepeatGroup group, ObjectRunSpace runSpace, int index)
        {
            TableReferenceTracker newImpl = this.GetOrCreateTracker(runSpace);
            lastTracker = newImpl;
            return newImpl.AddOutputReference(group, index);
        }

        /// <summary>
        /// Creates a tracker for reference.Parent if none exists yet.
        /// </summary>
        public FenceToken GetLinkValue(ItemReference reference)
        {
            return this.GetOrCreateTracker(reference.Parent).GetReferenceOf(reference);
        }

        /// <summary>
        /// Returns null instead of creating a tracker when none exists for the run space.
        /// </summary>
        internal TableRow FindRepeating(RepeatGroup repeatingProperty, ObjectRunSpace runSpace)
        {
            if (!this.HasTracker(runSpace))
            {
                return null;
            }
            return this.GetOrCreateTracker(runSpace).GetOutputRow(repeatingProperty);
        }

        /// <summary>
        /// The root tracker wins whenever it has a current table. In per-run-space mode the first
        /// tracker with a current table in dictionary enumeration order is returned; in shared mode
        /// only the root is checked.
        /// </summary>
        private TableReferenceTracker ActiveTracker
        {
            get
            {
                if (rootTracker?.CurrentTable() != null)
                {
                    return rootTracker;
                }
                if (useSharedTracker == false)
                {
                    foreach (var impl in trackers.Values)
                    {
                        if (impl.CurrentTable() != null)
                        {
                            return impl;
                        }
                    }
                } 
                return null;
            }
        }

        public BoundTable PrimaryTable()
        {
            return ActiveTracker?.CurrentTable();
        }

        public BoundTable SecondaryTable()
        {
            return ActiveTracker?.CurrentRelatedTable();
        }

        public ObjectRunSpace ActiveRunSpace()
        {
            return ActiveTracker?.CurrentContext();
        }

        /// <summary>
        /// -1 signals that no tracker has been written through yet.
        /// </summary>
        public int LastCount()
        {
            if (this.lastTracker == null)
            {
                return -1;
            }

            return this.lastTracker.LastReferencedRow();
        }

        /// <summary>
        /// 0 when no tracker has been written through yet.
        /// </summary>
        public int LastSize()
        {
            if (this.lastTracker == null)
            {
                return 0;
            }

            return this.lastTracker.CurrentTableRowCount();
        }

        /// <summary>
        /// Without a tracker for the run space the lookup yields LookupResult.Missing, whose
        /// IsMissing() is true.
        /// </summary>
        public LookupResult Locate(BoundTable table, ExecutionContext tokenRunSpace, ObjectRunSpace runSpace, IErrorReporter errorReporter)
        {
            if (!this.HasTracker(runSpace))
            {
                return LookupResult.Missing;
            }

            return this.GetOrCreateTracker(runSpace).GetReferencedRow(table, tokenRunSpace, runSpace, errorReporter);
        }

        public int[] GetRowIndexes(BoundTable table, ObjectRunSpace runSpace)
        {
            if (!this.HasTracker(runSpace))
            {
                return null;
            }
            return this.GetOrCreateTracker(runSpace).GetReferencedRows(table);
        }

        /// <summary>
        /// A null table counts 0 rows; with no tracker the count comes from the table itself rather
        /// than from tracked references.
        /// </summary>
        public int CountRows(BoundTable table, ObjectRunSpace tableOwnerRunSpace)
        {
            if (table == null)
            {
                return 0;
            }
            if (!this.HasTracker(tableOwnerRunSpace))
            {
                return table.CountTableRows(tableOwnerRunSpace);
            }
            return this.GetOrCreateTracker(tableOwnerRunSpace).CountReferencedRows(table, tableOwnerRunSpace);
        }

        /// <summary>
        /// The repeat group is found in the run space's own element definition at the definition's
        /// property index, but its row count is then taken in the parent run space.
        /// </summary>
        public int ResolveTableIndex(RepeatingPropertyDefinition definition, ExecutionContext context, ObjectRunSpace runSpace)
        {
            RepeatGroup repeatingProperty = runSpace.ElementDefinition.propertyGroup[definition.PropertyIndex] as RepeatGroup;
            runSpace = runSpace.ParentRunSpace;
            return repeatingProperty.GetRowCount(context as Definitions.TokenRunSpace2, runSpace, null);
        }

        /// <summary>
        /// Root entries come first, then those of each per-run-space tracker; the result is null,
        /// not an empty array, when no tracker returns entries.
        /// </summary>
        public TableReference[] CollectEntries()
        {
            List<TableReference> list = null;
            if (this.rootTracker != null)
            {
                TableReference[] impl = this.rootTracker.GetRowReferenceStates();
                if (impl != null)
                {
                    (list ?? (list = new List<TableReference>())).AddRange(impl);
                }
            }
            foreach (var item in trackers.Values)
            {
                TableReference[] array = item.GetRowReferenceStates();
                if (array != null)
                {
                    (list ?? (list = new List<TableReference>())).AddRange(array);
                }
            }
            return list?.ToArray();
        }

        /// <summary>
        /// In shared mode, run spaces A and B both receive rootTracker; in per-run-space mode each
        /// gets its own tracker, created and stored on first request.
        /// </summary>
        private TableReferenceTracker GetOrCreateTracker(ObjectRunSpace parentRunSpace)
        {
            if (parentRunSpace == null || useSharedTracker)
            {
                if (rootTracker == null)
                {
                    rootTracker = new TableReferenceTracker(modelRun, elementRunSpace);
                }
                return rootTracker;
            }
            if (!trackers.TryGetValue(parentRunSpace, out var val))
            {
                val = new TableReferenceTracker(modelRun, elementRunSpace);
                trackers[parentRunSpace] = val;
            }
            return val;
        }

        /// <summary>
        /// Uses the same key choice as GetOrCreateTracker, so a true result means that call will
        /// find an existing tracker.
        /// </summary>
        private bool HasTracker(ObjectRunSpace runSpace)
        {
            if (runSpace == null || useSharedTracker)
            {
                return rootTracker != null;
            }
            return trackers.ContainsKey(runSpace);
        }

        /// <summary>
        /// True when there is no root tracker or it is empty, and every per-run-space tracker
        /// reports empty; an empty dictionary counts as all empty.
        /// </summary>
        public bool IsEmpty()
        {
            bool num = rootTracker == null || rootTracker.IsEmpty();
            bool allEmpty = true;
            foreach (var impl in trackers.Values)
            {
                if (impl.IsEmpty() == false)
                {
                    allEmpty = false;
                }
            }

            return num & allEmpty;
        }

        /// <summary>
        /// Short-circuits, so no tracker is created when none exists.
        /// </summary>
        internal bool ContainsTable(BoundTable table, ObjectRunSpace tableOwnerRunSpace, StatisticsLevel level = StatisticsLevel.Level0)
        {
            return this.HasTracker(tableOwnerRunSpace) && this.GetOrCreateTracker(tableOwnerRunSpace).HasReferenceKind(table, level);
        }

        /// <summary>
        /// Root names get no prefix and per-run-space names get the run space's display path plus a
        /// dot; each key must be a LogExpressions.ElementRunSpace for the cast to succeed. Null is
        /// returned when all three lists are empty; otherwise three formatted lines are returned,
        /// and an empty list is shown as the no-reference text.
        /// </summary>
        public string[] BuildDescription()
        {
            var (first, second, fourth) = (Enumerable.Empty<string>(), Enumerable.Empty<string>(), Enumerable.Empty<string>());
            AppendDescriptions(rootTracker, string.Empty, ref first, ref second, ref fourth);
            foreach (var kvp in trackers)
            {
                AppendDescriptions(kvp.Value, ((LogExpressions.ElementRunSpace)kvp.Key).GetDisplayPath() + ".", ref first, ref second, ref fourth);
            }

            if (first.Any() || second.Any() || fourth.Any())
            {
                return new[]
                {
                    string.Format(ResourceStrings.TraceTableReferencesReferences(), JoinOrDefault(first)),
                    string.Format(ResourceStrings.TraceTableReferencesExplicitSelections(), JoinOrDefault(second)),
                    string.Format(ResourceStrings.TraceTableReferencesPotentialRows(), JoinOrDefault(fourth))
                };
            }
            return null;
        }

        /// <summary>
        /// Flattens each tracker's table counts into (table, run space) keys, with root entries
        /// keyed by a null run space. Keys cannot collide for Add, because each tracker appears
        /// once and its tables are distinct dictionary keys. The result is null when no tracker
        /// returns a dictionary.
        /// </summary>
        private Dictionary<Tuple<BoundTable, ObjectRunSpace>, int> CollectRefs(Func<TableReferenceTracker, Dictionary<BoundTable, int>> getRefsFunc)
        {
            Dictionary<Tuple<BoundTable, ObjectRunSpace>, int> dictionary = null;
            if (rootTracker != null)
            {
                Dictionary<BoundTable, int> dictionary2 = getRefsFunc(rootTracker);
                if (dictionary2 != null)
                {
                    foreach (var item in dictionary2)
                    {
                        (dictionary ?? (dictionary = new Dictionary<Tuple<BoundTable, ObjectRunSpace>, int>())).Add(Tuple.Create(item.Key, default(ObjectRunSpace)), item.Value);
                    }
                }
            }
            foreach (var kvp in trackers)
            {
                Dictionary<BoundTable, int> dictionary3 = getRefsFunc(kvp.Value);
                if (dictionary3 != null)
                {
                    foreach (var item2 in dictionary3)
                    {
                        (dictionary ?? (dictionary = new Dictionary<Tuple<BoundTable, ObjectRunSpace>, int>())).Add(Tuple.Create(item2.Key, kvp.Key), item2.Value);
                    }
                }
            }
            return dictionary;
        }

        /// <summary>
        /// Keyed by table and run space, with counts taken from each tracker's row reference
        /// indexes.
        /// </summary>
        public Dictionary<Tuple<BoundTable, ObjectRunSpace>, int> GetIncomingRefs()
        {
            return this.CollectRefs(tracker => tracker.GetRowReferenceIndexes());
        }

        /// <summary>
        /// Same keying, with counts from each tracker's reference entry indexes.
        /// </summary>
        public Dictionary<Tuple<BoundTable, ObjectRunSpace>, int> GetOutgoingRefs()
        {
            return this.CollectRefs(tracker => tracker.GetReferenceEntryIndexes());
        }

        /// <summary>
        /// Same keying, with counts from each tracker's potential row counts.
        /// </summary>
        public Dictionary<Tuple<BoundTable, ObjectRunSpace>, int> GetAllRefs()
        {
            return this.CollectRefs(tracker => tracker.GetPotentialRowCounts());
        }

        /// <summary>
        /// Remaps the source cache's last-written tracker onto the local tracker that received its
        /// copy.
        /// </summary>
        private void CopyTracker(ObjectRunSpace runSpace, TableReferenceTracker sourceImpl, TableReferenceTracker sourceLast)
        {
            TableReferenceTracker newImpl = this.GetOrCreateTracker(runSpace);
            newImpl.CopyFrom(sourceImpl);
            if (sourceLast == sourceImpl)
            {
                lastTracker = newImpl;
            }
        }

        /// <summary>
        /// The root tracker may be null and is skipped; the sequences are concatenated lazily and
        /// are not materialized here.
        /// </summary>
        private static void AppendDescriptions(TableReferenceTracker impl, string prefix, ref IEnumerable<string> references, ref IEnumerable<string> selections, ref IEnumerable<string> potentialRows)
        {
            if (impl == null)
            {
                return;
            }
            references = references.Concat(impl.NameRowReferences(prefix));
            selections = selections.Concat(impl.NameReferenceEntries(prefix));
            potentialRows = potentialRows.Concat(impl.NamePotentialRowTables(prefix));
        }

        /// <summary>
        /// For ["a", "b"] this gives "a, b". The sequence is enumerated twice, once by Any and once
        /// by Join, so the lazy tracker naming calls run again each time.
        /// </summary>
        internal static string JoinOrDefault(IEnumerable<string> items)
        {
            if (items.Any())
            {
                return string.Join(", ", items);
            }
            return ResourceStrings.TraceTableReferencesNoReference();
        }
    }

    /// <summary>
    /// Target, Index and Context returned by a tracker lookup.
    /// </summary>
    internal struct LookupResult
    {
        public readonly TableRow Target;

        public readonly int Index;

        internal readonly Definitions.ElementRunSpace Context;

        internal LookupResult(TableRow target, int index, Definitions.ElementRunSpace context = null)
        {
            this.Target = target;
            this.Index = index;
            this.Context = context;
        }

        /// <summary>
        /// A non-null Target is never missing, and Index -1 with a null Target is always missing.
        /// For any other index the result is missing only when Context exists and has no target, so
        /// (null, 3, null) counts as present.
        /// </summary>
        public bool IsMissing()
        {
            if (Target == null)
            {
                if (this.Index != -1)
                {
                    return this.Context?.HasTarget() == false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Null target with index -1; also the value returned by Locate when no tracker exists.
        /// </summary>
        public static readonly LookupResult Missing = new LookupResult(null, -1);

    }

    /// <summary>
    /// Holds either a bound table or a plain name, together with a count.
    /// </summary>
    internal struct TableReference
    {
        readonly object value;

        private readonly int count;

        internal TableReference(BoundTable table, int count)
        {
            this.value = table;
            this.count = count;
        }

        internal TableReference(string name, int count)
        {
            this.value = name;
            this.count = count;
        }

        public BoundTable AsTable()
        {
            return this.value as BoundTable;
        }

        /// <summary>
        /// Prefers the stored name, then the table's Name, and returns an empty string for a
        /// default-constructed value holding neither.
        /// </summary>
        public string AsName()
        {
            string text = this.value as string;
            if (text == null)
            {
                BoundTable val = this.value as BoundTable;
                if (val == null)
                {
                    return string.Empty;
                }
                text = val.Name;
            }
            return text;
        }

        public int Count()
        {
            return this.count;
        }
    }

    /// <summary>
    /// Pairs a parent table and a child table with a read-only view of row numbers.
    /// </summary>
    internal readonly struct ForeignKeyLink
    {
        readonly BoundTable parent;

        readonly BoundTable child;

        readonly ReadOnlySetView<int> rows;

        public BoundTable Parent()
        {
            return this.parent;
        }

        public BoundTable Child()
        {
            return this.child;
        }

        public ReadOnlySetView<int> Rows
        {
            get
            {
                return this.rows;
            }
        }

        public ForeignKeyLink(BoundTable parent, BoundTable child, ReadOnlySetView<int> rows)
        {
            this.parent = parent;
            this.child = child;
            this.rows = rows;
        }
    }

    /// <summary>
    /// A process-wide flag that starts as false and is not synchronized between threads.
    /// </summary>
    internal static class ValidationSwitch
    {
        static bool enabled;

        public static bool GetEnabled()
        {
            return ValidationSwitch.enabled;
        }

        public static void SetEnabled(bool value)
        {
            ValidationSwitch.enabled=value;
        }
    }
}

/*
 * Keeps the tables of one ObjectDefinition in a BindingList and reports every insert, removal and
 * replacement to that definition. After each of these it renumbers the tables the definition owns.
 * Name lookups use a dictionary of buckets that is rebuilt only when needed. Any list notification
 * or table rename clears bucketsValid, and the next FindTable or GetBucket call rebuilds the
 * dictionary under a lock. Import and export orders come from SortBySequence, which puts the
 * tables named in an explicit sequence first and the rest after them in dependency order. WriteXml
 * and ReadXml save and load the import flag, both sequences and the owned tables under a "Tables"
 * element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using App.Experiments;
using ComponentExtensions;
using DataTable2;
using Expressions2;
using Localization;
using ModelElements;
using Storage;
using Support;
using Xml;
using GalteZa;
using System.Collections;
using System.ComponentModel;
using BoundTable = Tables.BoundTable;
using StringExtensions = ComponentExtensions.StringExtensions;

namespace Descriptors {
    internal class TableCollection : BindingList<BoundTable>, ITables, INamedDorvetecCollection<ITable>, IDorvetecCollection<ITable>, IEnumerable<ITable>, IEnumerable, INamedMutableDorvetecCollection<ITable>, IMutableDorvetecCollection<ITable> {
        /// <summary>
        /// Immutable value that groups every table stored under one dictionary key. It holds one
        /// table in single, two or more in multiple, or neither when empty. Append returns a new
        /// bucket and leaves the old one unchanged, so callers must store the result back.
        /// </summary>
        public struct TableBucket {
            private TableBucket(BoundTable table, BoundTable[] tables) {
                single = table;
                multiple = tables;
            }

            /// <summary>
            /// Each call returns a new bucket: empty becomes single, single becomes a two-element
            /// array, and an array is copied into a new array one element longer. For example,
            /// appending C to [A, B] gives a new [A, B, C], and the original bucket still holds [A,
            /// B].
            /// </summary>
            public TableCollection.TableBucket Append(BoundTable table) {
                if (single == null && multiple == null) {
                    return new TableCollection.TableBucket(table, null);
                }
                if (single != null && multiple == null) {
                    return new TableCollection.TableBucket(null, new BoundTable[]
                    {
                        single,
                        table
                    });
                }
                if (multiple != null) {
                    BoundTable[] array = new BoundTable[multiple.Length + 1];
                    Array.Copy(multiple, array, multiple.Length);
                    array[array.Length - 1] = table;
                    return new TableCollection.TableBucket(null, array);
                }
                throw new InvalidOperationException();
            }

            /// <summary>
            /// Returns the table appended most recently. Because RebuildBuckets appends in list
            /// order, this is the last table in the list under this key.
            /// </summary>
            public BoundTable GetLast() {
                if (single != null) {
                    return single;
                }
                if (multiple != null) {
                    return multiple[multiple.Length - 1];
                }
                return null;
            }

            /// <summary>
            /// Returns the table appended earliest, which is the first one in list order.
            /// </summary>
            public BoundTable GetFirst() {
                if (single != null) {
                    return single;
                }
                if (multiple != null) {
                    return multiple[0];
                }
                return null;
            }

            /// <summary>
            /// Compares each table's Parent to owner by reference. It checks single first, then
            /// scans multiple in order and returns the first match, or null if there is none.
            /// </summary>
            public BoundTable GetOwnedTable(ObjectDefinition owner) {
                bool flag = single != null;
                BoundTable result;
                if (flag) {
                    BoundTable n = single;
                    bool flag2 = (object)((n != null) ? n.Parent : null) == (object)owner;
                    if (flag2) {
                        result = single;
                        return result;
                    }
                }
                bool flag3 = multiple != null;
                if (flag3) {
                    foreach (BoundTable n2 in multiple) {
                        bool flag4 = (object)n2.Parent == (object)owner;
                        if (flag4) {
                            return n2;
                        }
                    }
                }
                result = null;
                return result;
            }

            private readonly BoundTable single;

            private readonly BoundTable[] multiple;

            /// <summary>
            /// Same state as default(TableBucket). GetBucket returns it for a null or unknown name.
            /// </summary>
            public static readonly TableCollection.TableBucket Empty = new TableCollection.TableBucket(null, null);
        }

        /// <summary>
        /// Owner passed to the constructor. New tables get it as their parent, and insert, remove
        /// and replace operations are reported to it.
        /// </summary>
        private ObjectDefinition definition;

        /// <summary>
        /// False means buckets may be out of date. OnListChanged and OnTableNameChanged set it to
        /// false, and only RebuildBuckets sets it to true.
        /// </summary>
        private bool bucketsValid;

        /// <summary>
        /// Null means no explicit import order. The setter stores the reference it is given.
        /// </summary>
        private IEnumerable<string> importSequence;

        private IEnumerable<string> exportSequence;

        private const string XmlElementName = "Tables";

        /// <summary>
        /// Serializes bucket rebuilds. FindTable and GetBucket read the dictionary without taking
        /// this lock.
        /// </summary>
        private readonly object bucketLock = new object();

        /// <summary>
        /// Keyed by table name using the comparer from StringExtensions.IgnoreCaseComparer, so that
        /// comparer decides which names share a bucket.
        /// </summary>
        private readonly Dictionary<string, TableCollection.TableBucket> buckets = new Dictionary<string, TableCollection.TableBucket>(StringExtensions.IgnoreCaseComparer());

        /// <summary>
        /// Starts true. WriteXml writes the attribute only when this is false.
        /// </summary>
        private bool automaticImport = true;

        /// <summary>
        /// Adding an id that is already present has no effect.
        /// </summary>
        private readonly HashSet<Guid> registeredIds = new HashSet<Guid>();

        public TableCollection(ObjectDefinition definition) {
            this.definition = definition;
        }

        private ObjectDefinition Definition {
            get {
                return definition;
            }
        }

        /// <summary>
        /// Creates an input table with a unique name based on "SequenceTable" and adds it through
        /// InsertItem. Only then does it add a "Sequence" destination property to the table's
        /// model.
        /// </summary>
        public BoundTable CreateSequenceTable() {
            BoundTable table = CreateTable(definition.GetUniqueName("SequenceTable"), true);
            table.GetModel().AddProperty(new DestinationPropertyDefinition("Sequence"));
            return table;
        }

        public BoundTable AddOutputTable() {
            return CreateTable(definition.GetUniqueName("OutputTable"), false);
        }

        /// <summary>
        /// Used by BindingList.AddNew and by Create(). It makes an input table with a unique name
        /// based on "Table".
        /// </summary>
        protected override object AddNewCore() {
            return CreateTable(definition.GetUniqueName("Table"), true);
        }

        /// <summary>
        /// base.Add goes through InsertItem, which subscribes to name changes, attaches the table,
        /// notifies the definition and renumbers.
        /// </summary>
        private BoundTable CreateTable(string name, bool isInputTable = true) {
            BoundTable table = new BoundTable(name, definition, isInputTable);
            base.Add(table);
            return table;
        }

        /// <summary>
        /// index counts every table, including ones not owned, so an owned table's build state is
        /// its position in the whole list. For [owned A, foreign B, owned C], A gets 0 and C gets
        /// 2.
        /// </summary>
        internal void RenumberTables() {
            int index = 0;
            foreach (BoundTable table in this) {
                if (table.IsOwnedBy(definition)) {
                    table.SetBuildState(index);
                }
                index++;
            }
        }

        private void OnTableNameChanged(object sender, EventArgs e) {
            bucketsValid = false;
        }

        /// <summary>
        /// Null items skip the subscription and Attach but are still passed to AddRestoredElement.
        /// An item that already has a parent keeps it and is not attached to this definition.
        /// </summary>
        protected override void InsertItem(int index, BoundTable item) {
            if (item != null) {
                item.SubscribeNameChanged(new EventHandler<Descriptors.NameEventArgs>(OnTableNameChanged));
            }
            base.InsertItem(index, item);
            if (item?.HasParent() == false) {
                item.Attach(index, definition);
            }
            definition.AddRestoredElement(item, index);
            RenumberTables();
        }

        /// <summary>
        /// The item is read before base.RemoveItem shifts the later entries down. After removal it
        /// is reset with Initialize and reported to the definition.
        /// </summary>
        protected override void RemoveItem(int index) {
            BoundTable item = base[index];
            if (item != null) {
                item.UnsubscribeNameChanged(new EventHandler<Descriptors.NameEventArgs>(OnTableNameChanged));
            }
            base.RemoveItem(index);
            item?.Initialize();
            definition.NotifyElementChanged(item);
            RenumberTables();
        }

        public void ReplaceAt(int index, BoundTable table) {
            BoundTable previous = base[index];
            if ((object)previous != (object)table) {
                // When list-change events are raised, this assignment fires ItemChanged, so
                // OnListChanged passes the new table to ReleaseTableName before ReplaceElementAt
                // runs below. Renumbering runs even when the same table is passed in.
                previous?.UnsubscribeNameChanged(new EventHandler<Descriptors.NameEventArgs>(OnTableNameChanged));
                table?.SubscribeNameChanged(new EventHandler<Descriptors.NameEventArgs>(OnTableNameChanged));
                base[index] = table;
                // previous may be null here, and so may table.
                definition.ReplaceElementAt(index, previous, table);
            }
            RenumberTables();
        }

        /// <summary>
        /// Every kind of list notification, including resets, invalidates the buckets. Only
        /// ItemChanged releases a name, and it uses the table now at NewIndex.
        /// </summary>
        protected override void OnListChanged(ListChangedEventArgs e) {
            if (e.ListChangedType == ListChangedType.ItemChanged) {
                BoundTable table = base[e.NewIndex];
                if (table != null) {
                    definition.ReleaseTableName(table);
                }
            }
            bucketsValid = false;
            base.OnListChanged(e);
        }

        /// <summary>
        /// The unlocked check avoids the lock when buckets are current. RebuildBuckets checks again
        /// under the lock, so two callers who both see false rebuild only once.
        /// </summary>
        private void EnsureBuckets() {
            if (bucketsValid) {
                return;
            }
            RebuildBuckets();
        }

        private void RebuildBuckets() {
            lock (bucketLock) {
                if (bucketsValid) {
                    return;
                }
                buckets.Clear();
                // Tables are appended in list order, and each result is stored back because Append
                // returns a new struct. For tables named A, B, A, key "A" goes from empty to the
                // first A, then to [first A, second A].
                foreach (BoundTable table in this) {
                    TableCollection.TableBucket bucket = default(TableCollection.TableBucket);
                    // When the key is missing, TryGetValue sets bucket to default, which is the
                    // same as Empty.
                    buckets.TryGetValue(table.Name, out bucket);
                    bucket = bucket.Append(table);
                    buckets[table.Name] = bucket;
                }
                bucketsValid = true;
            }
        }

        /// <summary>
        /// Returns null for a null name. When several tables share a name, the last one in list
        /// order wins, while the string indexer returns the first match.
        /// </summary>
        public BoundTable FindTable(string name) {
            if (name == null) {
                return null;
            }
            EnsureBuckets();
            TableCollection.TableBucket bucket;
            if (buckets.TryGetValue(name, out bucket)) {
                return bucket.GetLast();
            }
            return null;
        }

        /// <summary>
        /// Returns Empty rather than null for a null or missing name, so callers can call GetFirst
        /// or GetLast directly and get null.
        /// </summary>
        public TableCollection.TableBucket GetBucket(string name) {
            if (name == null) {
                return TableCollection.TableBucket.Empty;
            }
            EnsureBuckets();
            TableCollection.TableBucket bucket;
            if (buckets.TryGetValue(name, out bucket)) {
                return bucket;
            }
            return TableCollection.TableBucket.Empty;
        }

        /// <summary>
        /// The cache is created without a model run, and every table calls MarkRowsForProcess into
        /// it under name.
        /// </summary>
        public RunSpaceTableCache CreateTableRunSpace(string name) {
            RunSpaceTableCache cache = new RunSpaceTableCache(null, null);
            foreach (BoundTable table in this.Items) {
                table.MarkRowsForProcess(name, cache);
            }
            return cache;
        }

        /// <summary>
        /// Like CreateTableRunSpace, but the cache gets modelRunSpace and each table calls
        /// MarkFirstRowForProcess with the owner's run space.
        /// </summary>
        public RunSpaceTableCache BuildRunSpace(string name, ModelRun modelRunSpace, ObjectRunSpace tableOwnerRunSpace) {
            RunSpaceTableCache cache = new RunSpaceTableCache(modelRunSpace, null);
            foreach (BoundTable table in this.Items) {
                table.MarkFirstRowForProcess(name, cache, tableOwnerRunSpace);
            }
            return cache;
        }

        [Obfuscation(Exclude = true)]
        public bool EnableAutomaticBoundTableImporting {
            get {
                return automaticImport;
            }
            // Every set, even to the same value, calls ApplyChanges with ChangeFlags.None.
            set {
                automaticImport = value;
                definition.ApplyChanges(ObjectDefinition.ChangeFlags.None);
            }
        }

        public IEnumerable<string> GetImportSequence() {
            return importSequence;
        }

        public void SetImportSequence(IEnumerable<string> sequence) {
            importSequence = sequence;
        }

        public IEnumerable<string> GetExportSequence() {
            return exportSequence;
        }

        public void SetExportSequence(IEnumerable<string> sequence) {
            exportSequence = sequence;
        }

        /// <summary>
        /// A table depends on the KeyTable of each of its key columns, but only when that table is
        /// in the input set, so outside tables never affect the order. With a sequence, tables
        /// whose names appear in it come first, ordered by their position in it. The remaining
        /// tables follow in the order SortByDependencies produced. Name matching uses default
        /// string equality, sequence names with no matching table are ignored, and a repeated name
        /// counts at its first position. For tables A, B, C and the sequence ["C", "A"], the result
        /// is C, A, then B.
        /// </summary>
        public static BoundTable[] SortBySequence(IEnumerable<BoundTable> tables, IEnumerable<string> tableImportExportSequence) {
            HashSet<BoundTable> inputTables = new HashSet<BoundTable>(tables);
            BoundTable[] sorted = CollectionHelper.SortByDependencies<BoundTable>(tables, table =>
                from calculatedTable in table.GetModel().GetKeyColumns().Select(key => key.KeyTable)
                where calculatedTable != null && inputTables.Contains(calculatedTable)
                select calculatedTable).ToArray();
            if (tableImportExportSequence != null) {
                sorted = sorted.Where(table => !tableImportExportSequence.Contains(table.Name)).ToArray();
                List<BoundTable> ordered = tables.Where(table => tableImportExportSequence.Contains(table.Name))
                                                 .OrderBy(table => tableImportExportSequence.ToList().IndexOf(table.Name))
                                                 .ToList();
                ordered.AddRange(sorted.ToList());
                return ordered.ToArray();
            }
            return sorted;
        }

        /// <summary>
        /// OfType drops any null entries before sorting.
        /// </summary>
        public BoundTable[] GetImportOrderedTables() {
            return SortBySequence(this.OfType<BoundTable>(), GetImportSequence());
        }

        public BoundTable[] GetExportOrderedTables() {
            return SortBySequence(this.OfType<BoundTable>(), GetExportSequence());
        }

        public void RegisterId(Guid id) {
            registeredIds.Add(id);
        }

        public bool IsRegisteredId(Guid id) {
            return registeredIds.Contains(id);
        }

        /// <summary>
        /// Returns true as soon as one table reports HasAlwaysKeepRow, and false for an empty
        /// collection.
        /// </summary>
        public bool HasAnyBoundTable() {
            foreach (BoundTable table in this) {
                if (table.HasAlwaysKeepRow()) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Writes nothing when the collection is empty. Sequences are joined with ";" and omitted
        /// when the joined text is empty. Only tables owned by definition are written, so the
        /// element can be written with no tables inside it.
        /// </summary>
        internal void WriteXml(XmlWriter writer, ItemsDocumentWriter context) {
            if (Count > 0) {
                writer.WriteStartElement(XmlElementName);
                if (!EnableAutomaticBoundTableImporting) {
                    XmlFormatter.WriteAttribute(writer, "AutomaticallyImportBoundTables", "False");
                }
                if (GetImportSequence() != null) {
                    XmlFormatter.WriteAttributeIfNotEmpty(writer, "TableImportSequence", string.Join(";", GetImportSequence()));
                }
                if (GetExportSequence() != null) {
                    XmlFormatter.WriteAttributeIfNotEmpty(writer, "TableExportSequence", string.Join(";", GetExportSequence()));
                }
                foreach (BoundTable table in this) {
                    if (table.IsOwnedBy(definition)) {
                        table.WriteXml(writer, context);
                    }
                }
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Sequence attributes are split on ";", the reverse of WriteXml: "A;B" becomes ["A", "B"].
        /// </summary>
        public bool ReadXml(XmlReader reader, XmlReadContext context) {
            return XmlFormatter.ReadElementWithoutEmptyBody(reader, XmlElementName,
                attributeReader => {
                    XmlFormatter.ReadBoolAttribute(attributeReader, "AutomaticallyImportBoundTables", (bool value) => EnableAutomaticBoundTableImporting = value);
                    XmlFormatter.ReadBoolAttribute(attributeReader, "TableImportSequence", (string value) => SetImportSequence(value.Split(';').ToArray<string>()));
                    XmlFormatter.ReadBoolAttribute(attributeReader, "TableExportSequence", (string value) => SetExportSequence(value.Split(';').ToArray<string>()));
                },
                bodyReader => {
                    // The element count and event flag are saved, and list-change events are
                    // turned off while tables load. The scope's callback restores the flag and, if
                    // the count changed and events are on, calls ResetBindings once. The returned
                    // group also holds the bulk-change and suspended-update scopes.
                    int numItemsAdded = Definition.Elements.Count;
                    bool RaiseListChangedEvents = Definition.Elements.RaiseListChangedEvents;
                    Definition.Elements.RaiseListChangedEvents = false;
                    NestingCounter.CounterScope resetBindingsDisposable = new NestingCounter(delegate () {
                        Definition.Elements.RaiseListChangedEvents = RaiseListChangedEvents;
                        bool flag = Definition.Elements.Count != numItemsAdded && Definition.Elements.RaiseListChangedEvents;
                        if (flag) {
                            Definition.Elements.ResetBindings();
                        }
                    }).CreateScope();
                    return new DisposableGroup(new IDisposable[]
                    {
                        Definition.BeginBulkChange(),
                        resetBindingsDisposable,
                        Definition.SuspendUpdates()
                    });
                },
                bodyReader => {
                    // Tries to read the table as a fragment entry first, then falls back to
                    // reading it directly from reader. The result is whether a table was read.
                    bool x = XmlFormatter.ReadFragmentEntry(reader, context, (XmlReader fragmentReader, XmlReadContext fragmentContext) => BoundTable.ReadTable(fragmentReader, fragmentContext, definition) != null, false);
                    bool result;
                    if (x) {
                        result = true;
                    }
                    else {
                        result = (BoundTable.ReadTable(reader, context, definition) != null);
                    }
                    return result;
                },
                null);
        }

        /// <summary>
        /// A null or blank name gives an automatically named output table. Otherwise the name must
        /// pass NameValidator and must not match an existing table through the string indexer. The
        /// table is created as an output table.
        /// </summary>
        public ITable CreateOutputTable(string name) {
            if (!string.IsNullOrWhiteSpace(name)) {
                string error = null;
                if (!NameValidator.IsValidName(name, ref error)) {
                    throw new ArgumentException(error, "name");
                }
                if (this[name] != null) {
                    throw new ArgumentException(string.Format(ResourceStrings.ErrorRenamingTableToExistingName(), "name"));
                }
                return CreateTable(name, false);
            }
            return AddOutputTable();
        }

        /// <summary>
        /// A null or empty name throws. Otherwise it scans in list order with IsSameIgnoreCaseAlt
        /// and returns the first match, or null.
        /// </summary>
        public ITable this[string name] {
            get {
                if (name == null) {
                    throw new ArgumentNullException("name");
                }
                if (name.Length == 0) {
                    throw new ArgumentException(NameValidator.EmptyNameMessage, "name");
                }
                foreach (BoundTable table in this) {
                    if (StringExtensions.IsSameIgnoreCaseAlt(table.Name, name)) {
                        return table;
                    }
                }
                return null;
            }
        }

        ITable IDorvetecCollection<ITable>.this[int index] {
            get {
                return base[index];
            }
        }

        /// <summary>
        /// Wraps Items so BoundTable entries are returned as ITable.
        /// </summary>
        IEnumerator<ITable> IEnumerable<ITable>.GetEnumerator() {
            return new CastingEnumerator<BoundTable, ITable>(this.Items);
        }

        /// <summary>
        /// Same checks as CreateOutputTable, but it creates an input table. A blank name falls back
        /// to Create().
        /// </summary>
        public ITable Create(string name) {
            if (!string.IsNullOrWhiteSpace(name)) {
                string error = null;
                if (!NameValidator.IsValidName(name, ref error)) {
                    throw new ArgumentException(error, "name");
                }
                if (this[name] != null) {
                    throw new ArgumentException(string.Format(ResourceStrings.ErrorRenamingTableToExistingName(), "name"));
                }
                return CreateTable(name, true);
            }
            return Create();
        }

        public ITable Create() {
            return AddNewCore() as ITable;
        }

        /// <summary>
        /// A null argument throws ArgumentNullException, and an ITable that is not a BoundTable
        /// throws InvalidOperationException. It returns false when the table is not in the list.
        /// </summary>
        public bool Remove(ITable table) {
            if (table == null) {
                throw new ArgumentNullException();
            }
            BoundTable boundTable = table as BoundTable;
            if (boundTable == null) {
                throw new InvalidOperationException();
            }
            return base.Remove(boundTable);
        }

        /// <summary>
        /// Removes at the same index count times, because each removal shifts the later items down.
        /// For [A, B, C, D], index 1 and count 2 removes B, then C, leaving [A, D]. Each removal
        /// goes through RemoveItem.
        /// </summary>
        public void RemoveRange(int index, int count) {
            if (index < 0) {
                throw new ArgumentOutOfRangeException("index");
            }
            if (count < 0) {
                throw new ArgumentOutOfRangeException("count");
            }
            if (index + count > Count) {
                throw new ArgumentException("index and count do not denote a valid range within the collection");
            }
            for (int i = 0; i < count; i++) {
                RemoveAt(index);
            }
        }
    }
}

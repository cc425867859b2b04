/*
 * Keeps track, for one element run, of which row of each bound table is selected, and lets callers
 * open row selections that are undone when the returned handle is disposed. Explicit selections
 * form a stack of ReferenceEntry values. Each entry also puts reference-counted row references on
 * the tables named by its sort keys, and adds candidate-row contributions to potentialRows from
 * multi-row key groups and foreign-key links; the intersection of those contributions narrows
 * later relative row indexes. The sizes of tracked tables are recorded, and several entry points
 * compare them with live sizes and replay every entry from scratch when one changed. Registration
 * of an entry can be deferred in pendingRebuild, so readers call ApplyPendingRebuild before
 * looking at state.
 */
using App.Experiments;
using Bindings;
using Calendars;
using Localization;
using ModelElements;
using Scheduling;
using Storage;
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Linq;
using Tables;
using ExecutionContext = Calendars.ExecutionContext;

namespace Descriptors
{
  /// <summary>
  /// Mutable and not synchronized; scopes it hands out write straight back into its private fields.
  /// </summary>
  internal class TableReferenceTracker {
    private readonly ModelRun run;
    private readonly global::LogExpressions.ElementRunSpace element;
    /// <summary>
    /// Selected row per table, with a count of how many registrations currently hold that same row;
    /// the entry is removed when the count drops to zero.
    /// </summary>
    private readonly Dictionary<BoundTable, RowReference> rowReferences = new Dictionary<BoundTable, RowReference>();
    /// <summary>
    /// Candidate-row contributions per referenced table; GetReferencedRows intersects them into the
    /// sorted rows a relative index is resolved against.
    /// </summary>
    private readonly Dictionary<BoundTable, PotentialRowSet> potentialRows = new Dictionary<BoundTable, PotentialRowSet>();
    /// <summary>
    /// Row count and row capacity last seen per (table, context), compared by
    /// RefreshIfTablesChanged to detect changed tables.
    /// </summary>
    private readonly Dictionary<TableKey, RowCounts> tableSizes = new Dictionary<TableKey, RowCounts>();
    /// <summary>
    /// Stack of explicit selections in the order they were made; UnregisterRows and
    /// RebuildReferences both depend on that order.
    /// </summary>
    private readonly List<ReferenceEntry> referenceEntries = new List<ReferenceEntry>();
    /// <summary>
    /// Number of open ReferenceScope and TableScope objects; while nonzero, CanReferenceTable may
    /// refuse tables that already have a row reference.
    /// </summary>
    private int openScopeCount;
    /// <summary>
    /// -1 while no entry has been added since the last Reset.
    /// </summary>
    private int lastReferencedRow = -1;
    private readonly List<OutputReference> outputReferences = new List<OutputReference>();

    /// <summary>
    /// Keys and entry whose RegisterEntry call was postponed; an empty value (null Conflicts) means
    /// nothing is pending.
    /// </summary>
    private PendingRebuild pendingRebuild;
    private BoundTable lastReferencedTable;
    /// <summary>
    /// The three current* fields move together; SetCurrentTable sets them only for tables whose
    /// model reports a related table, and every clearing site resets all three.
    /// </summary>
    private BoundTable currentTable;
    private BoundTable currentRelatedTable;
    private ObjectRunSpace currentContext;

    /// <summary>
    /// run and element may be null; every use of them below goes through a null-conditional or a
    /// fallback.
    /// </summary>
    internal TableReferenceTracker(ModelRun run, global::LogExpressions.ElementRunSpace element) {
      this.run = run;
      this.element = element;
    }

    private void WarnInvalidRowReferences(ObjectRunSpace context) {
      foreach (KeyValuePair<BoundTable, RowReference> pair in this.rowReferences) {
        RowReference reference = pair.Value;
        // Data() is null when no element run space was found for the row, and null == false is
        // false, so only references whose run space exists but has lost its target are warned
        // about.
        if (reference.Data()?.HasTarget() == false) {
          BoundTable table = pair.Key;
          // The row is shown 1-based (row 0 prints as 1); with a null run nothing is reported.
          this.run?.runtimeWarningHandler(context, new RuntimeWarning(table.Name + "_OutputTable_ReferenceToInvalidRows"), null, global::Localization.ResourceStrings.WarningTableRowRemovedHeading, string.Format(global::Localization.ResourceStrings.WarningTableRowRemoved, (object)(this.element?.HierarchicalName ?? "[Unknown]"), (object)(reference.Row() + 1), (object)table.Name), null);
        }
      }
    }

    /// <summary>
    /// Brings the reference state up to date before a caller reads or changes it. warn only
    /// controls whether invalid references are reported before a rebuild; ApplyPendingRebuild runs
    /// in every case.
    /// </summary>
    private void RefreshIfTablesChanged(ObjectRunSpace context = null, bool warn = true) {
      foreach (KeyValuePair<TableKey, RowCounts> pair in this.tableSizes) {
        TableKey key = pair.Key;
        RowCounts counts = pair.Value;
        int rowCount = key.Table.CountTableRows(key.Context);
        int slotCount = key.Table.GetRowCapacity(key.Context);
        // A change in either the row count or the capacity counts as a change.
        if (rowCount != counts.RowCount() || slotCount != counts.SlotCount()) {
          if (warn) {
            this.WarnInvalidRowReferences(context);
          }
          this.RebuildReferences(key.Table);
          // RebuildReferences calls Reset, which clears tableSizes while this loop is enumerating
          // it, so the loop must stop at once or the enumerator would throw. The replay records
          // fresh sizes for the tables it touches, so one rebuild covers every changed table.
          break;
        }
      }
      this.ApplyPendingRebuild();
    }

    /// <summary>
    /// Replays every explicit selection against the current table contents, keeping the
    /// current-table fields and output references as they were. The table argument only names the
    /// profiler scope.
    /// </summary>
    private void RebuildReferences(BoundTable table) {
      BoundTable savedTable = this.currentTable;
      BoundTable savedRelatedTable = this.currentRelatedTable;
      ObjectRunSpace savedContext = this.currentContext;
      using (ProfilerHost.ProfilerScope? scope = this.run?.ExpressionObserverAccessor()?.BeginScope(ProfilerHost.InternalScopePrefix + " Rebuilding table references for updated output table '" + table.Name + "'", null)) {
        // The entries are reduced to (table, token, context) before Reset releases their buffers
        // and clears the list; their options are not kept, and null is passed on replay.
        List<Tuple<BoundTable, FenceToken, ObjectRunSpace>> list = this.referenceEntries.ConvertAll<Tuple<BoundTable, FenceToken, ObjectRunSpace>>(DelegateCache.TupleSelector ?? (DelegateCache.TupleSelector = new Converter<ReferenceEntry, Tuple<BoundTable, FenceToken, ObjectRunSpace>>(DelegateCache.Instance.ToTuple)));
        OutputReference[] array = this.outputReferences.ToArray();

        this.Reset();
        foreach (Tuple<BoundTable, FenceToken, ObjectRunSpace> tuple in list) {
          // Replayed bottom of the stack first, so each entry sees the earlier ones as it did
          // originally, and relative tokens are remapped against the candidate rows rebuilt so
          // far. A replay that now conflicts returns a message that is ignored here, so that
          // selection is dropped.
          this.ValidateReferenceRowCore(tuple.Item1, new FenceToken?(tuple.Item2), (ExecutionContext) null, tuple.Item3);
        }
        // Replay calls SetCurrentTable with force, so the fields saved before Reset are put back
        // afterwards.
        this.currentTable = savedTable;
        this.currentRelatedTable = savedRelatedTable;
        this.currentContext = savedContext;
        // Reset cleared the output references, and replaying entries does not recreate them, so
        // the saved copies are appended again.
        this.outputReferences.AddRange((IEnumerable<OutputReference>) array);
      }
    }

    /// <summary>
    /// Removes the top entry and undoes everything it registered. On an empty stack it returns the
    /// default entry, whose IsEmptyEntry is true.
    /// </summary>
    private ReferenceEntry PopReferenceEntry() {
      ReferenceEntry entry = new ReferenceEntry();
      if (this.referenceEntries.Count > 0) {
        int index = this.referenceEntries.Count - 1;
        entry = this.referenceEntries[index];
        // UnregisterEntry reads the entry's buffer lists (Matches, Tables, Dependents), so it must
        // run before Release hands the buffer back.
        this.UnregisterEntry(entry);
        this.referenceEntries.RemoveAt(index);
        // Any deferred registration is discarded with the pop.
        this.pendingRebuild = PendingRebuild.Empty;
        entry.Release();
      }
      return entry;
    }

    /// <summary>
    /// True when a table reached through one of this table's referencing key columns already has a
    /// direct row reference.
    /// </summary>
    private bool HasKeyColumnReference(BoundTable table) {
      foreach (TableKeyProperty column in table.GetReferencingKeyColumns()) {
        if (this.HasReferenceKind(column.KeyTable, StatisticsLevel.Level1)) {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// With no open scope anything may be selected. Inside a scope, a table without a row reference
    /// is allowed; a table with one is allowed only when the run's option allows it (assumed true
    /// with no run) and none of its key-column tables has a row reference.
    /// </summary>
    private bool CanReferenceTable(BoundTable table) {
      if (this.openScopeCount == 0) {
        return true;
      }
      if (!this.HasReferenceKind(table, StatisticsLevel.Level1)) {
        return true;
      }
      if ((this.run?.AllowExplicitRowSelectionsOfPreviouslyRowSelectedTablesWithoutActiveDetailSelections() ?? true) && !this.HasKeyColumnReference(table)) {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Linear search by reference identity; returns the first match, or -1.
    /// </summary>
    private int IndexOfEntry(BoundTable table) {
      int index = 0;
      while (index < this.referenceEntries.Count) {
        if ((object)this.referenceEntries[index].Table == (object)table) {
          return index;
        }
        ++index;
      }
      return -1;
    }

    /// <summary>
    /// Selects a row of table for the lifetime of the returned handle. When the table already has a
    /// selected row, a full snapshot of the tracker is taken and restored on dispose. Otherwise a
    /// ReferenceScope records just enough to pop the new entry again. The handle carries the
    /// resulting row and any conflict message; a table refused by CanReferenceTable gets a default
    /// handle and no change.
    /// </summary>
    public FenceHandle OpenRowReference(BoundTable table, ObjectRunSpace context, FenceToken token, ExecutionContext options, FencePool tableStuffCache)
    {
      this.RefreshIfTablesChanged(context, true);
      if (!this.CanReferenceTable(table)) {
        return default(FenceHandle);
      }

      // row ends as the table's existing selection: the row reference's row, or, when the table
      // has its own entry, the token value that entry was opened with; -1 means nothing was
      // selected.
      int row = -1;
      RowReference existing;
      if (this.rowReferences.TryGetValue(table, out existing)) {
        row = existing.Row();
      }

      BoundTable previousTable = this.currentTable;
      BoundTable previousRelatedTable = this.currentRelatedTable;
      ObjectRunSpace previousContext = this.currentContext;
      int entryIndex = this.IndexOfEntry(table);
      bool hasEntry = entryIndex != -1;
      if (hasEntry)
      {
        ReferenceEntry entry = this.referenceEntries[entryIndex];
        row = entry.Reference.Value();
      }

      TableScope tableScope = null;
      string message = null;
      // A table with a prior row gets a TableScope whose snapshot copies the whole tracker now,
      // before the change below; CopyFrom also applies any pending registration on this tracker
      // first.
      if (row != -1) {
        if (tableStuffCache != null)
        {
          tableScope = tableStuffCache.RentFenceWrapper(this);
        }
        else
        {
          tableScope = new TableScope(null, this);
        }
        tableScope.GetSnapshot().CopyFrom(this);
      }
      // A row held only through another entry's sort keys is swapped directly: one count is taken
      // off the old row and the new row is added, with no entry pushed. Option0 tokens are
      // positions in the candidate list and are mapped first; for candidates [2, 5, 9], token 1
      // selects row 5.
      if (row != -1 && !hasEntry) {
        this.RemoveRowReference(table, row);
        if (token.Kind() == StatisticsOption.Option0) {
          token = (FenceToken) this.MapRowIndex(table, token.Value());
        }
        this.AddRowReference(table, token, context);
      } else {
        // Every other case goes through validation, which pushes or replaces an entry and returns
        // a message on conflict.
        message = this.ValidateReferenceRow(table, context, new FenceToken?(token), options, true);
      }

      RowReference current;
      // When the table ends with no row reference, current keeps its default value.
      this.rowReferences.TryGetValue(table, out current);

      ReferenceScope referenceScope = null;
      // Only one of the two scope kinds is created, and it is the handle's disposable.
      if (tableScope == null) {
        if (tableStuffCache != null)
        {
          referenceScope = tableStuffCache.RentFence(this, table, context, row, current.Row(), options, hasEntry, previousTable, previousRelatedTable, previousContext, message);
        }
        else
        {
          referenceScope = new ReferenceScope(this, table, context, row, current.Row(), options, hasEntry, previousTable, previousRelatedTable, previousContext, message, null);
        }
      }

      return new FenceHandle((IDisposable) tableScope ?? (IDisposable) referenceScope, current.Row(), message);
    }

    /// <summary>
    /// Refreshes first, using refresh only as the warning switch, then validates; returns null on
    /// success or a localized error message.
    /// </summary>
    public string ValidateReferenceRow(BoundTable table, ObjectRunSpace context, FenceToken? token, ExecutionContext options, bool refresh = true) {
      this.RefreshIfTablesChanged(context, refresh);
      return this.ValidateReferenceRowCore(table, token, options, context);
    }

    /// <summary>
    /// Makes token the selected row of table. A table that already has an entry is re-selected in
    /// place with the entries above it replayed; a new table is checked against implicit
    /// selections, then pushed with deferred registration. A null token clears the current-table
    /// fields when they point at this table.
    /// </summary>
    private string ValidateReferenceRowCore(BoundTable table, FenceToken? token, ExecutionContext options, ObjectRunSpace context) {
      RowSearchContext search = new RowSearchContext();
      search.Table = table;

      int entryIndex = this.IndexOfEntry(search.Table);
      if (entryIndex != -1) {
        Stack<ReferenceEntry> removedEntries = new Stack<ReferenceEntry>();
        // Pops down to and including the table's entry, keeping the ones above it. For entries [A,
        // B, C, D] with B at index 1, D and C are pushed onto removedEntries, and B is popped but
        // not kept because the count then equals entryIndex.
        while (this.referenceEntries.Count > entryIndex) {
          ReferenceEntry removed = this.PopReferenceEntry();
          if (this.referenceEntries.Count != entryIndex)
            removedEntries.Push(removed);
        }

        BoundTable savedTable = this.currentTable;
        // The target is re-added without deferring, so its current-table choice is known before
        // the later entries are replayed.
        if (token.HasValue && !this.TryAddReferenceEntry(search.Table, context, token.Value, options, false))
        {
          // On conflict the method returns here, before the entries popped above it are re-added;
          // the row in the message is 1-based.
          return string.Format(global::Localization.ResourceStrings.ErrorTableRowConflict(), (object)(token.Value.Value() + 1), (object)search.Table.Name);
        }
        bool changed = (object) this.currentTable != (object) savedTable;
        BoundTable newTable = this.currentTable;
        BoundTable newRelatedTable = this.currentRelatedTable;
        ObjectRunSpace newContext = this.currentContext;
        // The stack yields C then D, restoring the original order A, B', C, D. Each is re-added
        // without deferring, and its result is ignored.
        while (removedEntries.Count > 0) {
          ReferenceEntry entry = removedEntries.Pop();
          this.TryAddReferenceEntry(entry.Table, entry.Context, entry.Reference, entry.Options, false);
        }

        // Later re-adds force their own current table, so the target's choice is put back when
        // re-adding the target changed it.
        if (changed) {
          this.currentTable = newTable;
          this.currentRelatedTable = newRelatedTable;
          this.currentContext = newContext;
        }
      } else {
        // A table with a row reference but no entry of its own is held through another entry's
        // sort key, so an explicit selection is refused. The message names that entry when one of
        // its matches is for this table, and falls back to a generic message otherwise.
        if (token.HasValue && this.rowReferences.ContainsKey(search.Table)) {
          foreach (ReferenceEntry entry in this.referenceEntries) {
            // The predicate is created once per search and reused for every entry.
            int keyIndex = entry.Matches().FindIndex(search.Matcher ?? (search.Matcher = new Predicate<TableSortKey>(search.MatchesTable)));
            if (keyIndex != -1) {
              object[] arguments = new object[5];
              arguments[0] = (object)(token.Value.Value() + 1);
              arguments[1] = search.Table.Name;
              arguments[2] = (object)(entry.Matches()[keyIndex].RowIndex + 1);
              arguments[3] = (object)(entry.Reference.Value() + 1);
              arguments[4] = entry.Table.Name;
              return string.Format(global::Localization.ResourceStrings.ErrorRowAlreadyImplicitlySelectedThroughOtherTable(), arguments);
            }
          }
          return string.Format(global::Localization.ResourceStrings.ErrorRowAlreadyImplicitlySelected(), (object)search.Table.Name);
        }

        if (token.HasValue)
        {
          // Registration is deferred here; ApplyPendingRebuild completes it on the next read.
          if (!this.TryAddReferenceEntry(search.Table, context, token.Value, options, true))
          {
            return string.Format(global::Localization.ResourceStrings.ErrorTableRowConflict(), (object)(token.Value.Value() + 1), (object)search.Table.Name);
          }
        } else if (!token.HasValue && (object)this.currentTable == (object)search.Table) {
          this.currentTable = (BoundTable)null;
          this.currentRelatedTable = (BoundTable)null;
          this.currentContext = (ObjectRunSpace)null;
        }
      }
      return (string) null;
    }

    /// <summary>
    /// Returns the sorted rows every contribution group allows for table. null means the table has
    /// no contributions (no restriction); an empty array means the groups share no row.
    /// </summary>
    public int[] GetReferencedRows(BoundTable table) {
      this.RefreshIfTablesChanged((ObjectRunSpace) null, true);
      if (table != null) {
        PotentialRowSet rowSet;
        if (this.potentialRows.TryGetValue(table, out rowSet)) {
          rowSet = rowSet.ComputeCommonRows();
          int[] rows = rowSet.RowIndexes();
          // PotentialRowSet is a struct, so the set with its computed rows must be stored back for
          // the cache to persist.
          this.potentialRows[table] = rowSet;
          return rows;
        }
      }
      return (int[]) null;
    }

    /// <summary>
    /// Turns a position in the candidate list into a table row. With candidates [2, 5, 9], index 1
    /// gives 5 and index 3 gives -1; with no candidates (null) the index is returned unchanged, and
    /// with an empty list any index gives -1.
    /// </summary>
    private int MapRowIndex(BoundTable table, int index) {
      int[] rows = this.GetReferencedRows(table);
      return rows == null ? index : (index >= 0 && index < rows.Length ? rows[index] : -1);
    }

    /// <summary>
    /// Only tables whose model has a related table can become current. Without force, an existing
    /// current table is kept; returns whether the fields were set.
    /// </summary>
    private bool SetCurrentTable(BoundTable table, ObjectRunSpace context, bool force) {
      if (table.GetModel().GetRelatedTable() != null && (force || this.currentTable == null)) {
        this.currentTable = table;
        this.currentRelatedTable = table.GetModel().GetRelatedTable();
        this.currentContext = context;
        return true;
      }
      return false;
    }

    /// <summary>
    /// Completes a registration deferred by TryAddReferenceEntry. Most readers call this first so
    /// that row references and candidates include the newest entry.
    /// </summary>
    private void ApplyPendingRebuild() {
      if (this.pendingRebuild.Conflicts == null) {
        return;
      }
      this.RegisterEntry(this.pendingRebuild.Conflicts, this.pendingRebuild.Entry);
      this.pendingRebuild = PendingRebuild.Empty;
    }

    private bool HasPendingRebuild() => this.pendingRebuild.Conflicts != null;

    private void DeferRegistration(List<TableSortKey> keys, ReferenceEntry entry) {
      this.pendingRebuild = new PendingRebuild(keys, entry);
    }

    /// <summary>
    /// Registers everything an entry implies. The entry must already be on the stack, which is why
    /// the count passed excludes it. Dependent links are computed first, then sort-key rows and
    /// dependents are registered, then the affected tables are size-tracked so later changes
    /// trigger a rebuild.
    /// </summary>
    private void RegisterEntry(List<TableSortKey> keys, ReferenceEntry entry) {
      entry.UnregisterRows(this.referenceEntries, this.referenceEntries.Count - 1);
      this.RegisterSortKeys(entry.Table, entry.Context, entry.Row, entry, keys);
      this.RegisterDependents(entry.Table, entry.Row, entry.Context, entry);

      // PendingTables holds the children of links that had no rows, and Dependents the links kept
      // by UnregisterRows; both need size tracking because their rows can appear later.
      foreach (BoundTable table in entry.PendingTables())
        this.TrackTableSize(table, entry.Context);

      foreach (ForeignKeyLink link in entry.Dependents())
        this.TrackTableSize(link.Child(), entry.Context);
    }

    /// <summary>
    /// Resolves the token to a row and, if it fits every existing selection, records a row
    /// reference and pushes a new entry. Registration happens now or is deferred. Returns false on
    /// conflict or on a row that could not be resolved.
    /// </summary>
    private bool TryAddReferenceEntry(BoundTable table, ObjectRunSpace context, FenceToken token, ExecutionContext options, bool defer = false) {
      // The token is first treated as relative and mapped through the candidates; Option1 tokens
      // are taken as absolute rows instead.
      int row = this.MapRowIndex(table, token.Value());
      if (token.Kind() == StatisticsOption.Option1)
        row = token.Value();

      // For a table that has a related table, resolving to no row still counts as success, with
      // the table made current and no entry pushed.
      if (this.SetCurrentTable(table, context, true) && row == -1)
        return true;

      // The entry acquires its pooled buffer as soon as it is constructed.
      ReferenceEntry entry = new ReferenceEntry(table, context, token, row, options, this.run?.ServiceModule());

      List<TableSortKey> keys = new List<TableSortKey>();
      table.CollectReferencedRows(row, context, keys);
      // The row must be valid, must match any existing reference on the table, and each single
      // sort key must match its table's existing reference.
      if (row != -1 && this.CanReferenceRows(table, row, keys)) {
        this.AddRowReference(table, (FenceToken) row, context);
        this.referenceEntries.Add(entry);
        if (defer) {
          this.DeferRegistration(keys, entry);
        } else {
          this.RegisterEntry(keys, entry);
        }
        this.lastReferencedRow = row;
        this.lastReferencedTable = table;
        return true;
      }

      // On failure, a table with a related table may already have become current at the
      // SetCurrentTable call above.
      return false;
    }

    /// <summary>
    /// Sorts keys and walks runs of adjacent keys that share a table. A table met once is passed to
    /// singleFilter and must match any existing row reference. A run of several keys is handed to
    /// groupFilter as distinct rows in ascending order. Returns false as soon as a filter or a
    /// check fails; a null key list passes.
    /// </summary>
    private bool VisitSortKeys(
      List<TableSortKey> keys,
      RowFilter<TableSortKey> singleFilter,
      RowFilter<TableSortKey[]> groupFilter)
    {
      if (keys != null) {
        keys.Sort();
        for (int index = 0; index < keys.Count; ++index) {
          TableSortKey key = keys[index];
          // The key is alone for its table when it is the last key or the next key belongs to
          // another table.
          if (index + 1 >= keys.Count || (object) keys[index + 1].Table != (object) key.Table) {
            if (singleFilter != null)
            {
              if (!singleFilter(key))
                return false;
            }
            if (!this.IsCompatibleRow(key.Table, key.RowIndex))
              return false;
          } else {
            if (groupFilter != null) {
              List<TableSortKey> group = new List<TableSortKey>();
              group.Add(key);
              while (index + 1 < keys.Count && (object) keys[index + 1].Table == (object) key.Table) {
                ++index;
                key = keys[index];
                group.Add(key);
              }
              // Ordering the run by row index lets duplicates be skipped by looking only at the
              // next key.
              group.Sort(DelegateCache.RowComparison ?? (DelegateCache.RowComparison = new Comparison<TableSortKey>(DelegateCache.Instance.CompareRows)));

              // For row indexes [4, 2, 4], the sorted group is [2, 4, 4] and distinct becomes [2,
              // 4].
              List<TableSortKey> distinct = new List<TableSortKey>();
              for (int groupIndex = 0; groupIndex < group.Count; ++groupIndex) {
                distinct.Add(group[groupIndex]);
                while (groupIndex + 1 < group.Count && group[groupIndex + 1].RowIndex == group[groupIndex].RowIndex)
                  ++groupIndex;
              }
              if (!groupFilter(distinct.ToArray()))
                return false;
            }
          }
        }
      }
      return true;
    }

    /// <summary>
    /// Check-only pass: no filters are given, so nothing is registered.
    /// </summary>
    private bool CanReferenceRows(BoundTable table, int row, List<TableSortKey> keys) {
      return this.IsCompatibleRow(table, row) && this.VisitSortKeys(keys, (RowFilter<TableSortKey>) null, (RowFilter<TableSortKey[]>) null);
    }

    /// <summary>
    /// A table with no row reference accepts any row; otherwise only the row already held.
    /// </summary>
    private bool IsCompatibleRow(BoundTable table, int row)
    {
      RowReference reference;
      return !this.rowReferences.TryGetValue(table, out reference) || reference.Row() == row;
    }

    /// <summary>
    /// Registration pass over the same keys. Single keys become row references recorded in the
    /// entry's matches, and multi-row groups become candidate contributions recorded in the entry's
    /// tables.
    /// </summary>
    private void RegisterSortKeys(
      BoundTable table,
      ObjectRunSpace context,
      int row,
      ReferenceEntry entry,
      List<TableSortKey> keys)
    {
      ReferenceRegistrar registrar = new ReferenceRegistrar();
      registrar.Owner = this;
      registrar.Context = context;
      registrar.Entry = entry;
      registrar.Table = table;
      registrar.Row = row;
      this.VisitSortKeys(keys, new RowFilter<TableSortKey>(registrar.AddRow), new RowFilter<TableSortKey[]>(registrar.AddRows));
    }

    /// <summary>
    /// Each foreign-key link adds its child's allowed rows as a Single-kind contribution.
    /// </summary>
    private void RegisterDependents(BoundTable table, int row, ObjectRunSpace context, ReferenceEntry entry) {
      if (entry.Dependents() != null) {
        foreach (ForeignKeyLink link in entry.Dependents())
          this.AddPotentialRows(table, row, context, link.Parent(), link.Child(), link.Rows, ReferenceKind.Single);
      }
    }

    /// <summary>
    /// Uses the run's pool when there is one, otherwise the shared pool; the same pool must rent
    /// and return the contribution arrays.
    /// </summary>
    private ArrayPool<PotentialRow> GetPool() => this.run?.ArrayPoolAccessor() ?? ArrayPool<PotentialRow>.Shared;

    /// <summary>
    /// Adds one contribution to referencedTable's candidates, makes that table current if nothing
    /// is current, and size-tracks the contributing table.
    /// </summary>
    private void AddPotentialRows(
      BoundTable table,
      int row,
      ObjectRunSpace context,
      BoundTable parentTable,
      BoundTable referencedTable,
      ReadOnlySetView<int> potentialRows,
      ReferenceKind kind)
    {
      PotentialRowSet rowSet;
      this.potentialRows.TryGetValue(referencedTable, out rowSet);
      // The contributor key is the original table when the run's union option is on, otherwise
      // parentTable. RemoveDependents uses the same rule, so removal finds the contribution that
      // was added.
      rowSet = this.run != null && this.run.HarvestAvailableRowsViaUnionAcrossAllRowsReferencedFromOriginalTable() ? rowSet.AppendPotentialRow(table, row, potentialRows, kind, this.GetPool()) : rowSet.AppendPotentialRow(parentTable, row, potentialRows, kind, this.GetPool());
      this.potentialRows[referencedTable] = rowSet;
      this.SetCurrentTable(referencedTable, context, false);
      this.TrackTableSize(table, context);
    }

    /// <summary>
    /// A repeat reference to the same row raises its count. A reference to a different row leaves
    /// the existing reference unchanged. A new reference starts at count 1, with its element run
    /// space looked up through the context's behaviors (null without a context).
    /// </summary>
    private void AddRowReference(BoundTable table, FenceToken token, ObjectRunSpace context) {
      RowReference reference;
      if (this.rowReferences.TryGetValue(table, out reference)) {
        if (reference.Row() == token.Value()) {
          reference = reference.Increment();
        }
      } else {
        global::Definitions.ElementRunSpace data = context?.Behaviors?[table.GetBuildState()].GetRunSpace(token.Value()) as global::Definitions.ElementRunSpace;
        reference = new RowReference(token.Value(), data, 1);
      }
      this.rowReferences[table] = reference;
      this.TrackTableSize(table, context);
    }

    private void TrackTableSize(BoundTable table, ObjectRunSpace context) {
      // Tables whose model reports IsInputTable() are not size-tracked, so their size changes never trigger
      // a rebuild.
      if (table.GetModel().IsInputTable())
        return;
      // Overwrites any earlier record for this (table, context), so the baseline is the size at
      // the latest registration.
      TableKey key = new TableKey(table, context);
      RowCounts counts = new RowCounts(table.CountTableRows(context), table.GetRowCapacity(context));
      this.tableSizes[key] = counts;
    }

    /// <summary>
    /// Mirrors RegisterEntry: removes the sort-key row references, the multi-row and dependent
    /// contributions, and the entry's own row reference, then clears the current-table fields when
    /// they point at the entry's table.
    /// </summary>
    private void UnregisterEntry(ReferenceEntry entry) {
      foreach (TableSortKey key in entry.Matches())
        this.RemoveRowReference(key.Table, key.RowIndex);
      int row = entry.Row;
      if (row != -1) {
        foreach (BoundTable table in entry.Tables())
          this.RemovePotentialRows(entry.Table, row, table);
        this.RemoveDependents(entry.Table, row, entry);
        this.RemoveRowReference(entry.Table, row);
      }
      if ((object) this.currentTable == (object) entry.Table) {
        this.currentTable = (BoundTable) null;
        this.currentRelatedTable = (BoundTable) null;
        this.currentContext = (ObjectRunSpace) null;
      }
    }

    /// <summary>
    /// Drops one count of the reference to row. At count 1 the whole reference is removed. A
    /// mismatched row is ignored unless the validation switch is on, in which case it throws.
    /// </summary>
    private void RemoveRowReference(BoundTable table, int row) {
      RowReference reference;
      if (!this.rowReferences.TryGetValue(table, out reference))
        return;
      if (reference.Row() == row) {
        if (reference.Count() == 1) {
          this.rowReferences.Remove(table);
          return;
        }
        reference = reference.Decrement();
        this.rowReferences[table] = reference;
        return;
      }
      if (!ValidationSwitch.GetEnabled())
        return;
      throw new InvalidOperationException(string.Format("Error trying to remove reference to table {0}, row {1}, the existing reference is to row {2}", (object) table.Name, (object) row, (object) reference.Row()));
    }

    /// <summary>
    /// Removes each dependent contribution under the same contributor key AddPotentialRows used,
    /// chosen by the run's union option.
    /// </summary>
    private void RemoveDependents(BoundTable table, int row, ReferenceEntry entry) {
      if (entry.Dependents() != null) {
        foreach (ForeignKeyLink link in entry.Dependents()) {
          if (this.run == null || !this.run.HarvestAvailableRowsViaUnionAcrossAllRowsReferencedFromOriginalTable()) {
            this.RemovePotentialRows(link.Parent(), row, link.Child());
          } else {
            this.RemovePotentialRows(table, row, link.Child());
          }
        }
      }
    }

    /// <summary>
    /// Removes one contribution from referencedTable's candidates. When none remain, the array is
    /// returned to the pool, the key is dropped, and the table stops being current.
    /// </summary>
    private void RemovePotentialRows(BoundTable table, int row, BoundTable referencedTable)
    {
      PotentialRowSet rowSet;
      if (this.potentialRows.TryGetValue(referencedTable, out rowSet))
      {
        rowSet = rowSet.RemoveRow(table, row);
        if (rowSet.Count() > 0)
        {
          this.potentialRows[referencedTable] = rowSet;
          return;
        }
        rowSet.Release(this.GetPool());
        this.potentialRows.Remove(referencedTable);
        if ((object) this.currentTable == (object) referencedTable)
        {
          this.currentTable = null;
          this.currentRelatedTable = null;
          this.currentContext = null;
        }
      }
    }

    /// <summary>
    /// Returns the table row, its index and run space for the table's selected row, or
    /// LookupResult.Missing when none is selected. A removed run space is reported but still
    /// returned.
    /// </summary>
    public LookupResult GetReferencedRow(BoundTable table, ExecutionContext options, ObjectRunSpace context, global::Properties.IErrorReporter errorReporter)
    {
      // A pending registration for a different table is completed first; one for this same table
      // is left pending.
      if (this.HasPendingRebuild() && (object) this.pendingRebuild.Entry.Table != (object) table)
        this.ApplyPendingRebuild();

      RowReference reference;
      if (this.rowReferences.TryGetValue(table, out reference))
      {
        if (reference.Data()?.HasTarget() == false && errorReporter != null)
          errorReporter.ReportError(string.Format(global::Localization.ResourceStrings.RuntimeErrorTableRowRemovedException(), (object) table.Name, (object)(reference.Row() + 1)), options, context, null);
        // The stored row may lie past the table's current rows, in which case the result has a
        // null row but keeps the index.
        if (reference.Row() < table.GetTableInfo().Rows.Count)
          return new LookupResult(table.GetTableInfo().Rows[reference.Row()], reference.Row(), reference.Data());
        return new LookupResult(null, reference.Row(), null);
      }
      return LookupResult.Missing;
    }

    /// <summary>
    /// Counts the candidate rows when the table has contributions; otherwise it defers to the
    /// table's own LocateRow.
    /// </summary>
    public int CountReferencedRows(BoundTable table, ObjectRunSpace context) {
      this.RefreshIfTablesChanged(context, true);
      int[] rows = this.GetReferencedRows(table);
      if (rows != null)
        return rows.Length;
      return table.LocateRow((ExecutionContext) null, (global::LogExpressions.ElementRunSpace) null, context);
    }

    /// <summary>
    /// Returns the number of rows in the group's table when the group has an output reference, not
    /// the selected row; 0 otherwise.
    /// </summary>
    public int CountOutputReferences(RepeatGroup group)
    {
      OutputTableSearch search = new OutputTableSearch();
      search.Table = group;
      this.ApplyPendingRebuild();
      int index = this.outputReferences.FindIndex(new Predicate<OutputReference>(search.MatchesOutputTable));
      if (index != -1)
        return this.outputReferences[index].Table.Rows.Count;
      return 0;
    }

    /// <summary>
    /// Releases every entry's buffer before clearing, and drops any pending registration with them.
    /// </summary>
    private void ClearEntries()
    {
      foreach (ReferenceEntry entry in this.referenceEntries)
        entry.Release();
      this.referenceEntries.Clear();
      this.pendingRebuild = PendingRebuild.Empty;
    }

    /// <summary>
    /// Returns each contribution array to the pool before the dictionary forgets it.
    /// </summary>
    private void ClearPotentialRows()
    {
      if (this.potentialRows.Count == 0)
        return;
      foreach (PotentialRowSet rowSet in this.potentialRows.Values)
        rowSet.Release(this.GetPool());
      this.potentialRows.Clear();
    }

    /// <summary>
    /// Returns the tracker to its initial state; openScopeCount is not touched, since open scopes
    /// still decrement it on dispose.
    /// </summary>
    public void Reset() {
      this.ClearEntries();
      this.rowReferences.Clear();
      this.ClearPotentialRows();
      this.tableSizes.Clear();
      this.outputReferences.Clear();
      this.lastReferencedRow = -1;
      this.lastReferencedTable = (BoundTable)null;
      this.currentTable = (BoundTable)null;
      this.currentRelatedTable = (BoundTable)null;
      this.currentContext = (ObjectRunSpace)null;
    }

    /// <summary>
    /// Replaces this tracker's state with a copy of source; a null source changes nothing. Entries
    /// share their pooled buffer with the source and acquire it again. Contribution arrays are
    /// cloned into newly rented arrays, and structs and lists are copied by value.
    /// </summary>
    public void CopyFrom(TableReferenceTracker source)
    {
      if (source == null)
        return;

      // Completes the source's pending registration first, so the copy is whole and has nothing
      // pending of its own.
      source.ApplyPendingRebuild();
      this.ClearEntries();
      if (source.referenceEntries.Count > 0) {
        foreach (ReferenceEntry entry in source.referenceEntries)
          this.referenceEntries.Add(entry.Copy());
      }
      this.rowReferences.Clear();
      if (source.rowReferences.Count > 0)
      {
        foreach (KeyValuePair<BoundTable, RowReference> pair in source.rowReferences)
          this.rowReferences.Add(pair.Key, pair.Value.Copy());
      }

      this.ClearPotentialRows();

      if (source.potentialRows.Count > 0)
      {
        ArrayPool<PotentialRow> pool = source.GetPool();
        foreach (KeyValuePair<BoundTable, PotentialRowSet> pair in source.potentialRows)
          this.potentialRows.Add(pair.Key, pair.Value.Clone(pool));
      }

      this.tableSizes.Clear();
      if (source.tableSizes.Count > 0)
      {
        foreach (KeyValuePair<TableKey, RowCounts> pair in source.tableSizes)
          this.tableSizes.Add(pair.Key, pair.Value);
      }

      this.outputReferences.Clear();
      if (source.outputReferences.Count > 0) {
        this.outputReferences.AddRange((IEnumerable<OutputReference>) source.outputReferences);
      }

      this.lastReferencedRow = source.lastReferencedRow;
      this.lastReferencedTable = source.lastReferencedTable;
      this.currentTable = source.currentTable;
      this.currentRelatedTable = source.currentRelatedTable;
      this.currentContext = source.currentContext;
    }

    public int LastReferencedRow()
    {
      this.ApplyPendingRebuild();
      return this.lastReferencedRow;
    }

    /// <summary>
    /// Counts rows of the last table an entry was added for, not of the current table; 0 when there
    /// is none.
    /// </summary>
    public int CurrentTableRowCount()
    {
      this.ApplyPendingRebuild();
      return this.lastReferencedTable != null ? this.lastReferencedTable.GetTableInfo().Rows.Count : 0;
    }

    internal BoundTable CurrentTable()
    {
      this.ApplyPendingRebuild();
      return this.currentTable;
    }

    internal BoundTable CurrentRelatedTable()
    {
      this.ApplyPendingRebuild();
      return this.currentRelatedTable;
    }

    internal ObjectRunSpace CurrentContext()
    {
      this.ApplyPendingRebuild();
      return this.currentContext;
    }

    /// <summary>
    /// Replaces any existing reference for the group with the new row; always returns null.
    /// </summary>
    public string AddOutputReference(RepeatGroup group, int row)
    {
      this.ApplyPendingRebuild();
      this.RemoveOutputReferences(group);
      this.outputReferences.Add(new OutputReference(group, row));
      return null;
    }

    private int IndexOfOutputReference(RepeatGroup group) {
      int index = 0;
      while (index < this.outputReferences.Count) {
        if ((object) this.outputReferences[index].Table == (object) group) {
          return index;
        }
        ++index;
      }
      return -1;
    }

    internal TableRow GetOutputRow(RepeatGroup group) {
      this.ApplyPendingRebuild();
      int index = this.IndexOfOutputReference(group);
      if (index != -1) {
        return this.outputReferences[index].GetRow();
      }
      return (TableRow) null;
    }

    /// <summary>
    /// Walks backwards so RemoveAt does not shift an unvisited element into the current slot.
    /// </summary>
    public void RemoveOutputReferences(RepeatGroup group) {
      int index = this.outputReferences.Count - 1;
      while (index >= 0) {
        if ((object) this.outputReferences[index].Table == (object) group) {
          this.outputReferences.RemoveAt(index);
        }
        --index;
      }
    }

    /// <summary>
    /// Selects row token.Value() of an output group until the handle is disposed. The previous
    /// reference, or a placeholder with row -1, is kept so the scope can restore or remove it.
    /// </summary>
    public FenceHandle OpenOutputReference(RepeatGroup group, FenceToken token, FencePool tableStuffCache)
    {
      this.RefreshIfTablesChanged((ObjectRunSpace)null, true);
      OutputReference previous = new OutputReference(group, -1);
      int index = this.IndexOfOutputReference(group);
      if (index != -1)
        previous = this.outputReferences[index];
      this.AddOutputReference(group, token.Value());
      OutputReferenceScope scope;
      if (tableStuffCache != null)
      {
        scope = tableStuffCache.RentCursor(this, previous);
      }
      else
      {
        scope = new OutputReferenceScope(this, previous, null);
      }
      return new FenceHandle(scope, token.Value(), null);
    }

    /// <summary>
    /// Snapshot of (table, row) pairs after refreshing; null when nothing is selected.
    /// </summary>
    public TableReference[] GetRowReferenceStates()
    {
      this.RefreshIfTablesChanged((ObjectRunSpace)null, true);
      if (this.rowReferences.Count == 0)
        return (TableReference[])null;
      TableReference[] states = new TableReference[this.rowReferences.Count];
      int count = 0;
      foreach (KeyValuePair<BoundTable, RowReference> pair in this.rowReferences)
        states[count++] = new TableReference(pair.Key, pair.Value.Row());
      return states;
    }

    /// <summary>
    /// Level0 asks for either kind of reference, Level1 for a direct row reference, Level2 for
    /// candidate contributions; a null table or any other level gives false.
    /// </summary>
    internal bool HasReferenceKind(BoundTable table, StatisticsLevel level) {
      this.ApplyPendingRebuild();
      switch (level) {
        case StatisticsLevel.Level0:
          if (table != null && (this.potentialRows.ContainsKey(table) || this.rowReferences.ContainsKey(table)))
            return true;
          break;
        case StatisticsLevel.Level1:
          if (table != null && this.rowReferences.ContainsKey(table))
            return true;
          break;
        case StatisticsLevel.Level2:
          if (table != null && this.potentialRows.ContainsKey(table))
            return true;
          break;
      }
      return false;
    }

    /// <summary>
    /// True when there are no explicit entries, even if row references remain.
    /// </summary>
    internal bool IsEmpty() {
      this.ApplyPendingRebuild();
      return this.referenceEntries == null || this.referenceEntries.Count == 0;
    }

    /// <summary>
    /// Prefers the group's row reference and falls back to the output reference for item.Table; -1
    /// when neither exists.
    /// </summary>
    internal FenceToken GetReferenceOf(ItemReference item) {
      this.ApplyPendingRebuild();
      RowReference reference;
      if (item.Group != null && this.rowReferences.TryGetValue(item.Group, out reference))
        return new FenceToken(reference.Row(), StatisticsOption.Option0);
      if (item.Table != null) {
        foreach (OutputReference output in this.outputReferences) {
          if ((object) output.Table == (object) item.Table)
            return new FenceToken(output.GetRow().RowIndex, StatisticsOption.Option0);
        }
      }
      return new FenceToken(-1, StatisticsOption.Option0);
    }

    /// <summary>
    /// The Select is lazy, so the strings reflect the dictionary when enumerated, not when this
    /// returns; each reads prefix, table name and the 1-based row.
    /// </summary>
    public IEnumerable<string> NameRowReferences(string prefix) {
      PrefixedRowFormatter formatter = new PrefixedRowFormatter();
      formatter.Prefix = prefix;
      this.ApplyPendingRebuild();
      return this.rowReferences.Count == 0 ? Enumerable.Empty<string>() :
        this.rowReferences.Select<KeyValuePair<BoundTable, RowReference>, string>(new Func<KeyValuePair<BoundTable, RowReference>, string>(formatter.FormatRow));
    }

    public Dictionary<BoundTable, int> GetRowReferenceIndexes()
    {
      // Maps each selected table to its 1-based row; null rather than empty when nothing is
      // selected.
      return this.rowReferences.Count == 0 ? (Dictionary<BoundTable, int>)null : this.rowReferences.ToDictionary<KeyValuePair<BoundTable, RowReference>, BoundTable, int>(DelegateCache.ReferenceTableSelector ?? (DelegateCache.ReferenceTableSelector = new Func<KeyValuePair<BoundTable, RowReference>, BoundTable>(DelegateCache.Instance.SelectReferenceTable)), DelegateCache.ReferenceRowSelector ?? (DelegateCache.ReferenceRowSelector = new Func<KeyValuePair<BoundTable, RowReference>, int>(DelegateCache.Instance.SelectReferenceRow)));
    }

    /// <summary>
    /// Lazy like NameRowReferences; each entry prints its 1-based token value plus a one-letter tag
    /// chosen by ReferenceEntryFormatter.
    /// </summary>
    public IEnumerable<string> NameReferenceEntries(string prefix) {
      ReferenceEntryFormatter formatter = new ReferenceEntryFormatter();
      formatter.Prefix = prefix;
      formatter.Owner = this;
      this.ApplyPendingRebuild();
      return this.referenceEntries.Count == 0 ? Enumerable.Empty<string>() :
        this.referenceEntries.Select<ReferenceEntry, string>(new Func<ReferenceEntry, string>(formatter.FormatEntry));
    }

    public Dictionary<BoundTable, int> GetReferenceEntryIndexes()
    {
      this.ApplyPendingRebuild();
      return this.referenceEntries.Count == 0 ? (Dictionary<BoundTable, int>)null : this.referenceEntries.ToDictionary<ReferenceEntry, BoundTable, int>(DelegateCache.EntryTableSelector ?? (DelegateCache.EntryTableSelector = new Func<ReferenceEntry, BoundTable>(DelegateCache.Instance.SelectEntryTable)), DelegateCache.EntryRowSelector ?? (DelegateCache.EntryRowSelector = new Func<ReferenceEntry, int>(DelegateCache.Instance.SelectEntryRow)));
    }

    public IEnumerable<string> NamePotentialRowTables(string prefix) {
      PotentialTableFormatter formatter = new PotentialTableFormatter();
      formatter.Prefix = prefix;
      this.ApplyPendingRebuild();
      // The empty result is taken only when all three collections are empty; otherwise the names
      // of tables with contributions are produced.
      return this.rowReferences.Count == 0 && this.referenceEntries.Count == 0 && this.potentialRows.Count == 0
        ? Enumerable.Empty<string>()
        : this.potentialRows.Select<KeyValuePair<BoundTable, PotentialRowSet>, string>(new Func<KeyValuePair<BoundTable, PotentialRowSet>, string>(formatter.FormatPotentialTable));
    }

    /// <summary>
    /// Candidate counts per table are computed on copies of the sets, so their caches are not
    /// stored and every call recomputes them.
    /// </summary>
    public Dictionary<BoundTable, int> GetPotentialRowCounts()
    {
      this.ApplyPendingRebuild();
      return this.potentialRows.Count == 0 ? (Dictionary<BoundTable, int>)null : this.potentialRows.ToDictionary<KeyValuePair<BoundTable, PotentialRowSet>, BoundTable, int>(DelegateCache.PotentialTableSelector ?? (DelegateCache.PotentialTableSelector = new Func<KeyValuePair<BoundTable, PotentialRowSet>, BoundTable>(DelegateCache.Instance.SelectPotentialTable)), DelegateCache.PotentialCountSelector ?? (DelegateCache.PotentialCountSelector = new Func<KeyValuePair<BoundTable, PotentialRowSet>, int>(DelegateCache.Instance.CountPotentialRows)));
    }

    /// <summary>
    /// Immutable selected-row record; changes produce new values that callers store back into the
    /// dictionary.
    /// </summary>
    private readonly struct RowReference {
      private readonly int row;
      private readonly global::Definitions.ElementRunSpace data;
      private readonly int count;

      public RowReference(int row, global::Definitions.ElementRunSpace data, int count) {
        this.row = row;
        this.data = data;
        this.count = count;
      }

      public int Row() {
        return this.row;
      }

      public global::Definitions.ElementRunSpace Data() {
        return this.data;
      }

      public int Count() {
        return this.count;
      }

      /// <summary>
      /// Being a struct, returning this already yields an independent copy.
      /// </summary>
      internal RowReference Copy() {
        return this;
      }

      internal RowReference Increment() {
        return new RowReference(this.Row(), this.Data(), this.Count() + 1);
      }

      internal RowReference Decrement() {
        return new RowReference(this.Row(), this.Data(), this.Count() - 1);
      }
    }

    /// <summary>
    /// One contribution: the contributing table and row, the rows it allows in the referenced
    /// table, and its kind.
    /// </summary>
    internal readonly struct PotentialRow {
      private readonly BoundTable table;
      private readonly int row;
      private readonly ReadOnlySetView<int> potentialRows;
      private readonly ReferenceKind kind;

      public BoundTable Table {
        get {
          return this.table;
        }
      }

      public int Row() => this.row;

      private ReadOnlySetView<int> PotentialRows() => this.potentialRows;

      public ReferenceKind Kind() => this.kind;

      public PotentialRow(BoundTable table, int row, ReadOnlySetView<int> potentialRows, ReferenceKind kind) {
        this.table = table;
        this.row = row;
        this.potentialRows = potentialRows;
        this.kind = kind;
      }

      /// <summary>
      /// Unions this contribution's allowed rows into rows; a null set contributes nothing.
      /// </summary>
      public void CollectRows(HashSet<int> rows) {
        if (this.PotentialRows().IsNullSet)
          return;

        using (ReadOnlySetView<int>.SetViewEnumerator enumerator = this.PotentialRows().GetEnumeratorView()) {
          while (enumerator.MoveNext()) {
            int current = enumerator.Current;
            rows.Add(current);
          }
        }
      }
    }

    /// <summary>
    /// Contributions for one referenced table held in a pooled array that may be longer than count,
    /// plus a cached sorted intersection that is reset whenever the contributions change.
    /// </summary>
    private readonly struct PotentialRowSet {
      private readonly PotentialRow[] entries;
      private readonly int count;
      private readonly int[] rowIndexes;

      private PotentialRowSet(PotentialRow[] entries, int count, int[] rowIndexes) {
        this.entries = entries;
        this.count = count;
        this.rowIndexes = rowIndexes;
      }

      private PotentialRow[] Entries() {
        return this.entries;
      }

      public int Count() => this.count;

      public int[] RowIndexes() => this.rowIndexes;

      /// <summary>
      /// Returns a new set with one more contribution. If the array is full, a larger one is
      /// rented, filled and the old one returned; if there is room, the same array is reused. With
      /// count 3 and an array of length 4, slot 3 is written and count becomes 4, and the next
      /// append rents a new array.
      /// </summary>
      public PotentialRowSet AppendPotentialRow(BoundTable table, int row, ReadOnlySetView<int> potentialrows, ReferenceKind kind, ArrayPool<PotentialRow> pool) {
        PotentialRow potentialRow = new PotentialRow(table, row, potentialrows, kind);

        PotentialRow[] newEntries = this.Entries();
        if (this.Entries() != null && this.Count() + 1 > this.Entries().Length) {
          newEntries = pool.Rent(this.Count() + 1);
          Array.Copy((Array) this.Entries(), (Array) newEntries, this.Count());
          pool.Return(this.Entries());
        } else if (this.Entries() == null) {
          newEntries = pool.Rent(this.Count() + 1);
        }
        newEntries[this.Count()] = potentialRow;
        return new PotentialRowSet(newEntries, this.Count() + 1, null);
      }

      /// <summary>
      /// Removes the last contribution matching table and row by shifting later slots left; when
      /// the match is the last slot, lowering the count alone drops it. The array is changed in
      /// place and the cache is reset.
      /// </summary>
      public PotentialRowSet RemoveRow(BoundTable table, int row) {
        if (this.Entries() == null)
          return this;
        for (int index = this.Count() - 1; index >= 0; --index) {
          PotentialRow entry = this.Entries()[index];
          if ((object) entry.Table == (object) table && entry.Row() == row) {
            if (index == this.Count() - 1)
              break;
            Array.Copy((Array) this.Entries(), index + 1, (Array) this.Entries(), index, this.Count() - 1 - index);
            break;
          }
        }
        return new PotentialRowSet(this.Entries(), this.Count() - 1, null);
      }

      /// <summary>
      /// Groups contributions by (table, row, kind), unions the rows within each group and
      /// intersects across groups, then caches the sorted result. Example: (T,1,{2,3}), (T,1,{5})
      /// and (U,4,{3,5,7}) form the groups {2,3,5} and {3,5,7}, giving [3, 5].
      /// </summary>
      public PotentialRowSet ComputeCommonRows() {
        if (this.RowIndexes() != null)
          return this;
        HashSet<int> common = null;
        if (this.Entries() != null) {
          // The rented array may be longer than count, so only the first count flags are cleared
          // and used.
          bool[] visited = ArrayPool<bool>.Shared.Rent(this.Count());
          Array.Clear((Array)visited, 0, this.Count());
          int visitedCount = 0;
          while (visitedCount < this.Count()) {
            BoundTable groupTable = null;
            int groupRow = -1;
            ReferenceKind groupKind = ReferenceKind.Single;
            HashSet<int> groupRows = new HashSet<int>();
            // Each pass takes the first unvisited contribution as the group key and collects every
            // unvisited contribution that equals it in table, row and kind.
            for (int index = 0; index < this.Count(); ++index) {
              if (!visited[index]) {
                bool matches = false;
                if (groupTable == null) {
                  groupTable = this.Entries()[index].Table;
                  groupRow = this.Entries()[index].Row();
                  groupKind = this.Entries()[index].Kind();
                  matches = true;
                }
                else if ((object) groupTable == (object) this.Entries()[index].Table && groupRow == this.Entries()[index].Row() && groupKind == this.Entries()[index].Kind()) {
                  matches = true;
                }
                if (matches) {
                  this.Entries()[index].CollectRows(groupRows);
                  visited[index] = true;
                  ++visitedCount;
                }
              }
            }
            // A single group covering every contribution is used as the result directly; otherwise
            // the first group is copied before its set is cleared, and each later group narrows it
            // with IntersectWith.
            if (common == null && visitedCount == this.Count()) {
              common = groupRows;
            } else {
              if (common == null) {
                common = new HashSet<int>((IEnumerable<int>)groupRows);
              } else {
                common.IntersectWith((IEnumerable<int>)groupRows);
              }
              groupRows.Clear();
            }
          }
          ArrayPool<bool>.Shared.Return(visited);
        }
        int[] rows = null;
        if (common != null) {
          rows = common.ToArray<int>();
          Array.Sort<int>(rows);
        }
        // Without contributions the cache stays null; with contributions it is a sorted array,
        // possibly empty.
        return new PotentialRowSet(this.Entries(), this.Count(), rows);
      }

      /// <summary>
      /// Copies the contributions into a newly rented array so the clone and the source can be
      /// released on their own; the cached row array is shared.
      /// </summary>
      internal PotentialRowSet Clone(ArrayPool<PotentialRow> pool) {
        PotentialRow[] copy = pool.Rent(this.Count());
        Array.Copy((Array) this.Entries(), (Array) copy, this.Count());
        return new PotentialRowSet(copy, this.Count(), this.RowIndexes());
      }

      public void Release(ArrayPool<PotentialRow> pool) {
        if (this.Entries() != null)
          pool.Return(this.Entries());
      }
    }

    /// <summary>
    /// Key for tableSizes comparing table and context by identity; the same table under two
    /// contexts is tracked twice.
    /// </summary>
    private struct TableKey : IEquatable<TableKey> {
      public readonly BoundTable Table;
      public readonly ObjectRunSpace Context;

      public TableKey(BoundTable table, ObjectRunSpace context) {
        this.Table = table;
        this.Context = context;
      }

      public bool Equals(TableKey other) => (object) this.Table == (object) other.Table && (object) this.Context == (object) other.Context;

      public override bool Equals(object other) => this.Equals((TableKey)other);

      /// <summary>
      /// A null context hashes as 0.
      /// </summary>
      public override int GetHashCode() => this.Table.GetHashCode() ^ (this.Context?.GetHashCode() ?? 0);
    }

    private struct RowCounts {
      private readonly int rowCount;
      private readonly int slotCount;

      public RowCounts(int rowCount, int slotCount) {
        this.rowCount = rowCount;
        this.slotCount = slotCount;
      }

      public readonly int RowCount() {
        return this.rowCount;
      }

      public readonly int SlotCount() {
        return this.slotCount;
      }
    }

    /// <summary>
    /// One explicit selection: what was asked (table, context, token, options), the resolved row,
    /// and a pooled buffer holding the sort keys, tables and links registered for it. Copies share
    /// that buffer, and each copy calls Acquire once and Release once on it.
    /// </summary>
    private readonly struct ReferenceEntry {
      public readonly BoundTable Table;
      public readonly ObjectRunSpace Context;
      public readonly FenceToken Reference;
      public readonly int Row;
      public readonly ExecutionContext Options;
      private readonly PooledSortBuffer buffer;
      public static readonly ReferenceEntry Empty;

      public ReferenceEntry(BoundTable table, ObjectRunSpace context, FenceToken reference, int row, ExecutionContext options, ObjectPool pool)
      {
        this.Table = table;
        this.Context = context;
        this.Reference = reference;
        this.Row = row;
        this.Options = options;
        // Without an object pool a new unpooled buffer is made; either way it is acquired once for
        // this entry.
        if (pool == null)
          this.buffer = new PooledSortBuffer(null);
        else
          this.buffer = pool.Acquire();
        this.buffer.Acquire();
      }

      /// <summary>
      /// Fills the buffer's links for this row and prunes them. Links to the entry's own table, or
      /// to a table of one of the first count entries, are dropped. Kept links with no rows record
      /// their child in UniqueTables. The loop runs backwards so RemoveAt does not skip elements.
      /// </summary>
      public void UnregisterRows(List<ReferenceEntry> entries, int count) {
        this.Table.CollectDependentRows(this.Row, this.Options, this.Context, this.buffer.RowRefs);
        for (int index = this.buffer.RowRefs.Count - 1; index >= 0; --index) {
          ForeignKeyLink link = this.buffer.RowRefs[index];
          bool referencedEarlier = false;
          if (count > 0) {
            for (int entryIndex = 0; entryIndex < count; ++entryIndex) {
              if ((object) entries[entryIndex].Table == (object) link.Child()) {
                referencedEarlier = true;
                break;
              }
            }
          }
          if (referencedEarlier || (object) link.Child() == (object) this.Table)
            this.buffer.RowRefs.RemoveAt(index);
          else if (link.Rows.Count == 0)
            this.buffer.UniqueTables.Add(link.Child());
        }
      }

      /// <summary>
      /// Used by Copy: shares the existing buffer and acquires it again, so the copy's Release is
      /// balanced.
      /// </summary>
      private ReferenceEntry(BoundTable table, ObjectRunSpace context, FenceToken reference, int row, ExecutionContext options, PooledSortBuffer buffer)
      {
        this.Table = table;
        this.Context = context;
        this.Reference = reference;
        this.Row = row;
        this.Options = options;
        this.buffer = buffer;
        if (this.buffer == null)
          return;
        this.buffer.Acquire();
      }

      public ReferenceEntry Copy() => new ReferenceEntry(this.Table, this.Context, this.Reference, this.Row, this.Options, this.buffer);

      public void Release() {
        if (this.buffer == null)
          return;
        this.buffer.Release();
      }

      public List<TableSortKey> Matches()
      {
        return this.buffer == null ? (List<TableSortKey>)null : this.buffer.SortKeys;
      }

      public List<BoundTable> Tables()
      {
        return this.buffer == null ? (List<BoundTable>)null : this.buffer.Tables;
      }

      public List<ForeignKeyLink> Dependents()
      {
        return this.buffer == null ? (List<ForeignKeyLink>)null : this.buffer.RowRefs;
      }

      public HashSet<BoundTable> PendingTables()
      {
        return this.buffer == null ? (HashSet<BoundTable>)null : this.buffer.UniqueTables;
      }

      /// <summary>
      /// Identifies the default entry that PopReferenceEntry returns on an empty stack.
      /// </summary>
      public bool IsEmptyEntry() => this.Table == null;
    }

    /// <summary>
    /// Undo record for a selection opened without a prior row; pooled instances are reused through
    /// Initialize.
    /// </summary>
    internal class ReferenceScope : IDisposable {
      private TableReferenceTracker owner;
      private BoundTable table;
      private int row;
      private int currentRow;
      private ExecutionContext options;
      private ObjectRunSpace context;
      private bool hadEntry;
      private BoundTable previousTable;
      private BoundTable previousRelatedTable;
      private ObjectRunSpace previousContext;
      private string message;
      private readonly FencePool cache;

      public ReferenceScope(TableReferenceTracker owner, BoundTable table, ObjectRunSpace context, int row, int currentRow, ExecutionContext options, bool hadEntry, BoundTable previousTable, BoundTable previousRelatedTable, ObjectRunSpace previousContext, string message, FencePool cache)
      {
        this.cache = cache;
        this.Initialize(owner, table, context, row, currentRow, options, hadEntry, previousTable, previousRelatedTable, previousContext, message);
      }

      internal void Initialize(
        TableReferenceTracker owner,
        BoundTable table,
        ObjectRunSpace context,
        int row,
        int currentRow,
        ExecutionContext options,
        bool hadEntry,
        BoundTable previousTable,
        BoundTable previousRelatedTable,
        ObjectRunSpace previousContext,
        string message) {
        this.owner = owner;
        this.table = table;
        this.row = row;
        this.currentRow = currentRow;
        this.options = options;
        this.context = context;
        this.hadEntry = hadEntry;
        this.previousTable = previousTable;
        this.previousRelatedTable = previousRelatedTable;
        this.previousContext = previousContext;
        this.message = message;
        // Every Initialize is matched by one decrement in Dispose.
        ++this.owner.openScopeCount;
      }

      /// <summary>
      /// Undoes the selection in one of three ways. A prior row with no entry has its row reference
      /// moved back from currentRow to row. A prior entry is revalidated with its old row. No prior
      /// row and no message means validation pushed an entry, which is popped. The scope count and
      /// current-table fields are then restored and the object returns to its pool, if any.
      /// </summary>
      public void Dispose() {
        if (this.row != -1) {
          if (!this.hadEntry) {
            this.owner.RemoveRowReference(this.table, this.currentRow);
            this.owner.AddRowReference(this.table, (FenceToken) this.row, this.context);
          } else {
            this.owner.ValidateReferenceRow(this.table, this.context, new FenceToken?((FenceToken) this.row), this.options, true);
          }
        } else if (this.message == null)
          this.owner.PopReferenceEntry();
        --this.owner.openScopeCount;
        this.owner.currentTable = this.previousTable;
        this.owner.currentRelatedTable = this.previousRelatedTable;
        this.owner.currentContext = this.previousContext;
        if (this.cache == null)
          return;
        this.cache.ReturnFence(this);
      }
    }

    /// <summary>
    /// Whole-state undo: OpenRowReference copies the owner into snapshot when the scope opens.
    /// </summary>
    internal class TableScope : IDisposable {
      private readonly FencePool cache;
      private readonly TableReferenceTracker snapshot;
      private TableReferenceTracker owner;

      public TableScope(FencePool cache, TableReferenceTracker owner) {
        this.cache = cache;
        // The snapshot is a separate tracker bound to the same run and element, so it uses the
        // same pool.
        this.snapshot = new TableReferenceTracker(owner.run, owner.element);
        this.Attach(owner);
      }

      public void Attach(TableReferenceTracker owner) {
        this.SetOwner(owner);
        ++this.GetOwner().openScopeCount;
      }

      public FencePool GetCache()
      {
        return this.cache;
      }

      public TableReferenceTracker GetSnapshot()
      {
        return this.snapshot;
      }

      public TableReferenceTracker GetOwner()
      {
        return this.owner;
      }

      private void SetOwner(TableReferenceTracker owner) {
        this.owner = owner;
      }

      /// <summary>
      /// CopyFrom replaces all of the owner's state with the snapshot, discarding every change made
      /// while the scope was open, before the scope count is lowered.
      /// </summary>
      public void Dispose()
      {
        this.GetOwner().CopyFrom(this.GetSnapshot());
        --this.GetOwner().openScopeCount;
        this.GetCache()?.ReturnFenceWrapper(this);
      }
    }

    private struct PendingRebuild {
      public readonly List<TableSortKey> Conflicts;
      public readonly ReferenceEntry Entry;

      /// <summary>
      /// The default value, with null Conflicts, is what HasPendingRebuild treats as nothing
      /// pending.
      /// </summary>
      public static readonly PendingRebuild Empty;

      public PendingRebuild(List<TableSortKey> conflicts, ReferenceEntry entry) {
        this.Conflicts = conflicts;
        this.Entry = entry;
      }
    }

    internal class OutputReferenceScope : IDisposable {
      private TableReferenceTracker owner;
      private OutputReference reference;
      private readonly FencePool cache;

      public OutputReferenceScope(TableReferenceTracker owner, OutputReference reference, FencePool cache)
      {
        this.cache = cache;
        this.Attach(owner, reference);
      }

      internal void Attach(TableReferenceTracker owner, OutputReference reference)
      {
        this.owner = owner;
        this.reference = reference;
      }

      /// <summary>
      /// Restores the previous row of the group, or removes the group's reference when there was
      /// none (row -1).
      /// </summary>
      public void Dispose()
      {
        if (this.reference.Row != -1) {
          this.owner.AddOutputReference(this.reference.Table, this.reference.Row);
        } else {
          this.owner.RemoveOutputReferences(this.reference.Table);
        }

        if (this.cache == null)
          return;
        this.cache.ReturnCursor(this);
      }
    }

    internal struct OutputReference {
      public readonly RepeatGroup Table;
      public readonly int Row;

      public OutputReference(RepeatGroup table, int row) {
        this.Table = table;
        this.Row = row;
      }

      /// <summary>
      /// Indexes the group's rows directly, so Row must be a valid row index.
      /// </summary>
      public TableRow GetRow()
      {
        return this.Table.Rows[this.Row];
      }

      public static readonly OutputReference Empty = new OutputReference((RepeatGroup)null, -1);
    }

    /// <summary>
    /// Holds delegates created on first use and reused on later calls, so the hot paths do not
    /// allocate a new delegate each time.
    /// </summary>
    [Serializable]
    private sealed class DelegateCache
    {
      public static readonly DelegateCache Instance = new DelegateCache();
      public static Converter<ReferenceEntry, Tuple<BoundTable, FenceToken, ObjectRunSpace>> TupleSelector;
      public static Comparison<TableSortKey> RowComparison;
      public static Func<TableSortKey, int> RowIndexSelector;
      public static Func<KeyValuePair<BoundTable, RowReference>, BoundTable> ReferenceTableSelector;
      public static Func<KeyValuePair<BoundTable, RowReference>, int> ReferenceRowSelector;
      public static Func<ReferenceEntry, BoundTable> EntryTableSelector;
      public static Func<ReferenceEntry, int> EntryRowSelector;
      public static Func<KeyValuePair<BoundTable, PotentialRowSet>, BoundTable> PotentialTableSelector;
      public static Func<KeyValuePair<BoundTable, PotentialRowSet>, int> PotentialCountSelector;

      internal Tuple<BoundTable, FenceToken, ObjectRunSpace> ToTuple(ReferenceEntry entry) => Tuple.Create<BoundTable, FenceToken, ObjectRunSpace>(entry.Table, entry.Reference, entry.Context);

      internal int CompareRows(TableSortKey first, TableSortKey second) => first.RowIndex.CompareTo(second.RowIndex);

      internal int SelectRowIndex(TableSortKey key) => key.RowIndex;

      internal BoundTable SelectReferenceTable(KeyValuePair<BoundTable, RowReference> pair) => pair.Key;

      /// <summary>
      /// Row numbers are exposed 1-based here, as in the entry selector below.
      /// </summary>
      internal int SelectReferenceRow(KeyValuePair<BoundTable, RowReference> pair) => pair.Value.Row() + 1;

      internal BoundTable SelectEntryTable(ReferenceEntry entry) => entry.Table;

      internal int SelectEntryRow(ReferenceEntry entry) => entry.Reference.Value() + 1;

      internal BoundTable SelectPotentialTable(KeyValuePair<BoundTable, PotentialRowSet> pair) => pair.Key;

      /// <summary>
      /// Works on a copy of the set, so the computed rows are not cached in the dictionary.
      /// </summary>
      internal int CountPotentialRows(KeyValuePair<BoundTable, PotentialRowSet> pair)
      {
        PotentialRowSet rowSet = pair.Value;
        rowSet = rowSet.ComputeCommonRows();
        return rowSet.RowIndexes()?.Length ?? 0;
      }
    }

    /// <summary>
    /// Carries the searched table into the match predicate for ValidateReferenceRowCore.
    /// </summary>
    private sealed class RowSearchContext {
      public BoundTable Table;
      public Predicate<TableSortKey> Matcher;

      internal bool MatchesTable(TableSortKey key) => (object) key.Table == (object) this.Table;
    }

    private sealed class ReferenceRegistrar {
      public TableReferenceTracker Owner;
      public ObjectRunSpace Context;
      public ReferenceEntry Entry;
      public BoundTable Table;
      public int Row;

      /// <summary>
      /// Single-key callback: adds the row reference and records the key in the entry's matches so
      /// UnregisterEntry can remove it; it never stops the walk.
      /// </summary>
      internal bool AddRow(TableSortKey key)
      {
        this.Owner.AddRowReference(key.Table, (FenceToken) key.RowIndex, this.Context);
        this.Entry.Matches().Add(key);
        return true;
      }

      /// <summary>
      /// Group callback: turns the distinct row indexes into an allowed-row set on the group's
      /// table, with the entry's table and row as contributor, and records that table in the
      /// entry's tables for removal.
      /// </summary>
      internal bool AddRows(TableSortKey[] keys)
      {
        ReadOnlySetView<int> rows = new ReadOnlySetView<int>(new HashSet<int>(((IEnumerable<TableSortKey>) keys).Select<TableSortKey, int>(DelegateCache.RowIndexSelector ?? (DelegateCache.RowIndexSelector = new Func<TableSortKey, int>(DelegateCache.Instance.SelectRowIndex)))));
        this.Owner.AddPotentialRows(this.Table, this.Row, this.Context, this.Table, keys[0].Table, rows, ReferenceKind.Multiple);
        this.Entry.Tables().Add(keys[0].Table);
        return true;
      }
    }

    private sealed class OutputTableSearch {
      public RepeatGroup Table;

      internal bool MatchesOutputTable(OutputReference reference)
      {
        return (object) reference.Table == (object) this.Table;
      }
    }

    private sealed class PrefixedRowFormatter {
      public string Prefix;

      internal string FormatRow(KeyValuePair<BoundTable, RowReference> pair)
      {
        return $"{this.Prefix}{pair.Key.Name}[{pair.Value.Row() + 1}]";
      }
    }

    private sealed class ReferenceEntryFormatter
    {
      public string Prefix;
      public TableReferenceTracker Owner;

      internal string FormatEntry(ReferenceEntry entry)
      {
        // The tag is "A" when the token is of kind Option1 or the table has no candidate
        // contributions, and "R" otherwise.
        return $"{this.Prefix}{entry.Table.Name}[{entry.Reference.Value() + 1}] ({(entry.Reference.Kind() == StatisticsOption.Option1 || !this.Owner.potentialRows.ContainsKey(entry.Table) ? "A" : "R")})";
      }
    }

    private sealed class PotentialTableFormatter {
      public string Prefix;

      internal string FormatPotentialTable(KeyValuePair<BoundTable, PotentialRowSet> pair)
      {
        return this.Prefix + pair.Key.Name;
      }
    }

    /// <summary>
    /// Returning false stops VisitSortKeys and makes it return false.
    /// </summary>
    private delegate bool RowFilter<T>(T item);

    /// <summary>
    /// Single marks contributions from foreign-key links and Multiple those from multi-row sort-key
    /// groups; ComputeCommonRows keeps the two kinds in separate groups.
    /// </summary>
    internal enum ReferenceKind
    {
      Single,
      Multiple
    }
  }
}

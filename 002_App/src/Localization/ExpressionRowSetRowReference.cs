/*
 * Holds one row reference into a table or repeat group and turns it into something the caller can
 * run against. The reference is a 1-based row index, an optional known row count, an
 * absolute-index flag and the ResolvedReference naming the target. ResolveRowSetRowReference
 * yields an ArgumentScope: from a table row and column, through a RowSetFence, or from a repeat
 * group's row scope. LoadTableRow instead yields the per-row run space from the owner's Behaviors.
 * ResolvedReference.ResolveRowSetReference builds one of these with an absolute index when it
 * finds an index but no row itself.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;

namespace Localization {
    /// <summary>
    /// Mutable through its setters, yet its hash code covers every field, so an instance held as a
    /// dictionary key or set member must not be changed while stored.
    /// </summary>
    internal class ExpressionRowSetRowReference : IEquatable<ExpressionRowSetRowReference>
    {
        /// <summary>
        /// 1-based: every lookup subtracts 1 before indexing rows or run spaces, so 1 addresses the
        /// first row.
        /// </summary>
        private int _rowIndex;
        /// <summary>
        /// When set, both resolution methods check the index against 1..RowCount; null skips that
        /// check.
        /// </summary>
        private int? _rowCount;
        /// <summary>
        /// Selects StatisticsOption.Option1 instead of Option0 in the FenceToken built by
        /// ResolveRowSetRowReference; ResolvedReference always sets it true.
        /// </summary>
        private bool _isAbsoluteRowIndex;
        /// <summary>
        /// Table or repeat group the index points into; both resolution methods dereference it
        /// without a null check.
        /// </summary>
        private ResolvedReference _tableReference;

        public ExpressionRowSetRowReference(int rowIndex, int? rowCount, bool isAbsoluteRowIndex, ResolvedReference tableReference)
        {
            _rowIndex = rowIndex;
            _rowCount = rowCount;
            _isAbsoluteRowIndex = isAbsoluteRowIndex;
            _tableReference = tableReference;
        }

        /// <summary>
        /// Compared in Equals and mixed into GetHashCode, so a subclass instance that overrides
        /// this never equals a base instance with the same fields.
        /// </summary>
        protected virtual Type ReferenceType => typeof(ExpressionRowSetRowReference);

        public int GetRowIndex()
        {
            return _rowIndex;
        }

        public void SetRowIndex(int value)
        {
            _rowIndex = value;
        }

        public int? GetRowCount()
        {
            return _rowCount;
        }

        public void SetRowCount(int? value)
        {
            _rowCount = value;
        }

        public bool GetIsAbsoluteRowIndex()
        {
            return _isAbsoluteRowIndex;
        }

        public void SetIsAbsoluteRowIndex(bool value)
        {
            _isAbsoluteRowIndex = value;
        }

        public ResolvedReference GetTableReference()
        {
            return _tableReference;
        }

        public void SetTableReference(ResolvedReference value)
        {
            _tableReference = value;
        }

        /// <summary>
        /// Tries three routes in order: a direct column hit on a table without foreign keys, then a
        /// fenced row lookup on any table, then a repeat group row. It throws
        /// InvalidOperationException when the reference has neither a table nor an owned repeat
        /// group. Range problems go to errorReporter, and the code after each report still runs if
        /// ReportError returns.
        /// </summary>
        public ArgumentScope ResolveRowSetRowReference(Calendars.ExecutionContext tokenRunSpace, Storage.ObjectRunSpace objectRunSpace, LogExpressions.ElementRunSpace tableElementRunSpace, int? columnIndex, Properties.IErrorReporter errorReporter)
        {
            int? rowCount = GetRowCount();
            // Row 0 or row RowCount+1 is reported here; e.g. index 5 with RowCount 4 reports row 5
            // of 4, naming the table or, lacking one, the repeat group.
            if (rowCount != null)
            {
                int rowIndex = GetRowIndex();
                if (rowIndex < 1 || rowIndex > rowCount.GetValueOrDefault())
                {
                    errorReporter.ReportError(string.Format(ResourceStrings.RuntimeErrorTableRowOutOfRange(), GetRowIndex(), GetTableReference().GetTable()?.Name ?? GetTableReference().GetRepeatGroupProperty()?.Name, GetRowCount()), tokenRunSpace, objectRunSpace, null);
                }
            }
            if (GetTableReference().GetTable() != null)
            {
                // The column shortcut applies only when the model has no foreign keys and a column
                // was asked for; otherwise the fenced lookup below runs.
                if (!GetTableReference().GetTable().GetModel().HasForeignKeys() && columnIndex != null)
                {
                    Bindings.TableRow tableRow = null;
                    // Picks the zero-based row rowIndex-1; with index 0 or an empty table,
                    // tableRow stays null and only the state columns are in range.
                    if (GetRowIndex() >= 1 && GetTableReference().GetTable().GetTableInfo().Rows.Count > 0)
                    {
                        tableRow = GetTableReference().GetTable().GetTableInfo().Rows[GetRowIndex() - 1];
                    }
                    int propertyCount = (tableRow != null) ? tableRow.Count : 0;
                    // Columns list row properties first and state variables after: with 3
                    // properties and 2 states, columns 0-2 hit properties and columns 3-4 map to
                    // states 0-1.
                    if (columnIndex >= 0 && columnIndex < propertyCount + GetTableReference().GetTable().GetModel().GetStateCount())
                    {
                        Properties2.PropertyInstance property = null;
                        Bindings.StateVariableDefinition stateVariable = null;
                        if (columnIndex < propertyCount && tableRow != null)
                        {
                            property = tableRow[columnIndex.Value];
                        }
                        else
                        {
                            stateVariable = GetTableReference().GetTable().GetModel().GetState(columnIndex.Value - propertyCount);
                        }
                        // Only a writable property or a state variable returns here, with row
                        // index -1 and no fence; a read-only property falls through to the fenced
                        // lookup.
                        if (property != null && !property.IsReadOnly() || stateVariable != null)
                        {
                            return new ArgumentScope(tableRow, GetTableReference().GetTableOwnerRunSpace(), -1, null);
                        }
                    }
                    else
                    {
                        // The reported column is 1-based (columnIndex + 1), and the count shown is
                        // the property count alone, without states.
                        errorReporter.ReportError(string.Format(ResourceStrings.ErrorTableIndexColumnIndexOutOfRange(), columnIndex + 1, GetTableReference().GetTable().Name, propertyCount), tokenRunSpace, objectRunSpace, null);
                    }
                }
                LogExpressions.ElementRunSpace scopeRunSpace = null;
                // When objectRunSpace is null the test defaults to true, so the fence is scoped to
                // tableElementRunSpace; a run context answering false leaves the scope null.
                if (((LogExpressions.ElementRunSpace)objectRunSpace)?.GetRunContext().AlwaysCheckSpecificRunSpaceContextWhenResolvingTableRowReferences() ?? true)
                {
                    scopeRunSpace = tableElementRunSpace;
                }
                // The fence carries the zero-based row and the absolute flag; preferred row
                // references, when present, are passed both as a value and as a has-references
                // flag.
                Descriptors.RowSetFence fence = new Descriptors.RowSetFence(tokenRunSpace, GetTableReference().GetPreferredTableRowReferences(), GetTableReference().GetPreferredTableRowReferences() != null, GetTableReference().GetTable(), GetTableReference().GetTableOwnerRunSpace(), scopeRunSpace, null, new Descriptors.FenceToken(GetRowIndex() - 1, GetIsAbsoluteRowIndex() ? Descriptors.StatisticsOption.Option1 : Descriptors.StatisticsOption.Option0), null);
                // A non-null FenceLabel is reported as the error message, but the method still
                // goes on to resolve the row.
                if (fence.FenceLabel != null)
                {
                    errorReporter.ReportError(fence.FenceLabel, tokenRunSpace, objectRunSpace, null);
                }
                Bindings.TableRow resolvedRow = null;
                // Without an execution context or a fence handle, the row is taken straight from
                // the table rows by position, with no range check beyond the RowCount one above.
                if (tokenRunSpace != null && fence.HasHandle())
                {
                    Descriptors.LookupResult lookup = GetTableReference().GetTable().ResolveRow(tokenRunSpace, GetTableReference().GetTableOwnerRunSpace(), null, GetTableReference().GetPreferredTableRowReferences(), GetTableReference().GetPreferredTableRowReferences() != null, ((LogExpressions.ElementRunSpace)objectRunSpace)?.GetRunContext(), errorReporter, "ResolvePropertyGroupInstance");
                    // A missing lookup leaves resolvedRow null, and a scope with a null row is
                    // still returned.
                    if (!lookup.IsMissing())
                    {
                        resolvedRow = lookup.Target;
                    }
                }
                else
                {
                    resolvedRow = GetTableReference().GetTable().GetTableInfo().Rows[GetRowIndex() - 1];
                }
                // Unlike the column shortcut, this scope keeps the zero-based row index and the
                // fence.
                return new ArgumentScope(resolvedRow, GetTableReference().GetTableOwnerRunSpace(), GetRowIndex() - 1, fence);
            }
            if (GetTableReference().GetRepeatGroupProperty() != null && GetTableReference().GetTableOwnerRunSpace() != null)
            {
                // The repeat group value is read from the owner's element definition at the
                // property's index. The parent run space, or the owner if it has none, then
                // becomes the context for counting rows, creating the scope and building the
                // result.
                objectRunSpace = GetTableReference().GetTableOwnerRunSpace();
                Tables.RepeatGroup repeatGroup = (Tables.RepeatGroup)objectRunSpace.ElementDefinition.PropertyValues[GetTableReference().GetRepeatGroupProperty().PropertyIndex];
                objectRunSpace = (objectRunSpace.ParentRunSpace ?? objectRunSpace);
                // The count is evaluated at run time, so RowCount plays no part on this route;
                // e.g. index 4 with 3 group rows reports an index error and still creates the
                // scope.
                int groupRowCount = repeatGroup.GetRowCount(tokenRunSpace, objectRunSpace, null);
                if (GetRowIndex() < 1 || GetRowIndex() > groupRowCount)
                {
                    errorReporter.ReportError(ResourceStrings.RuntimeErrorIndexOutOfRange(), tokenRunSpace, objectRunSpace, null);
                }
                AllocationModel.ResolutionScope scope = repeatGroup.CreateRowScope(GetRowIndex() - 1, tokenRunSpace, objectRunSpace, null, Descriptors.StatisticsOption.Option0);
                return new ArgumentScope(scope.GetRows(), objectRunSpace, GetRowIndex() - 1, scope);
            }
            throw new InvalidOperationException("Could not resolve either table or repeat group!");
        }

        /// <summary>
        /// Returns one table row's run space from the owner's Behaviors entry for the table's build
        /// state. It returns null when the table, owner, Behaviors or that entry is missing. With
        /// foreign keys, the index is first translated through a related-rows map.
        /// </summary>
        public LogExpressions.ElementRunSpace LoadTableRow(Calendars.ExecutionContext tokenRunSpace, Storage.ObjectRunSpace objectRunSpace, LogExpressions.ElementRunSpace tableElementRunSpace, Properties.IErrorReporter errorReporter)
        {
            if (GetTableReference().GetTableOwnerRunSpace() == null || GetTableReference().GetTable() == null || GetTableReference().GetTableOwnerRunSpace().Behaviors == null)
            {
                return null;
            }
            // objectRunSpace is cast to ElementRunSpace here, so it must be one; a null run
            // context counts as not allowing indexing past related rows, so the RowCount check
            // runs.
            if (((LogExpressions.ElementRunSpace)objectRunSpace).GetRunContext()?.AllowIndexingPastRelatedRowsForTableStateIndexing() != true)
            {
                int? rowCount = GetRowCount();
                if (rowCount != null && (GetRowIndex() < 1 || GetRowIndex() > rowCount.GetValueOrDefault()))
                {
                    errorReporter.ReportError(string.Format(ResourceStrings.RuntimeErrorTableRowOutOfRange(), GetRowIndex(), GetTableReference().GetTable().Name, GetRowCount()), tokenRunSpace, objectRunSpace, null);
                }
            }
            // From here on the index is zero-based.
            int rowIndex = GetRowIndex() - 1;
            App.Experiments.ModelRun modelRun = ((LogExpressions.ElementRunSpace)objectRunSpace).GetRunContext();
            // Remapping applies only to models with foreign keys, and only when the run context
            // does not ask to ignore table references; a null run context does not ask.
            if (GetTableReference().GetTable().GetModel().HasForeignKeys() && modelRun?.IgnoreTableReferencesWhenResolvingTableStatesIndexedByRow() != true)
            {
                Descriptors.RunSpaceTableCache tableRowReferences;
                // Preferred references supply the cache directly. If that cache lacks this table
                // and owner pair and the run context allows it (or is null), a TransferNode's
                // input context may supply one that has it.
                if (GetTableReference().GetPreferredTableRowReferences() != null)
                {
                    tableRowReferences = GetTableReference().GetPreferredTableRowReferences()?.tableRowReferences;
                    if (modelRun?.SearchAssociatedObjectsOfCandidateObjectsForTableReferences() ?? true)
                    {
                        if (tableRowReferences?.ContainsTable(GetTableReference().GetTable(), GetTableReference().GetTableOwnerRunSpace(), Descriptors.StatisticsLevel.Level0) != true)
                        {
                            Textures.FixedObjectRunSpace fixedObject = (GetTableReference().GetPreferredTableRowReferences() as Nodes.TransferNode)?.GetNodeInput()?.GetContext();
                            if (fixedObject != null && fixedObject.tableRowReferences.ContainsTable(GetTableReference().GetTable(), GetTableReference().GetTableOwnerRunSpace(), Descriptors.StatisticsLevel.Level0))
                            {
                                tableRowReferences = fixedObject.tableRowReferences;
                            }
                        }
                    }
                }
                else
                {
                    // Without preferred references the cache comes from FindFenceOut; when that
                    // yields null, the index is used unmapped.
                    tableRowReferences = Descriptors.FenceLookup.FindFenceOut(GetTableReference().GetTable(), GetTableReference().GetTableOwnerRunSpace(), tokenRunSpace, tableElementRunSpace, ((LogExpressions.ElementRunSpace)objectRunSpace).GetRunContext(), Descriptors.StatisticsLevel.Level0, "LoadTableRow Instruction Get Best References");
                }
                if (tableRowReferences != null)
                {
                    int[] rowIndexes = tableRowReferences.GetRowIndexes(GetTableReference().GetTable(), GetTableReference().GetTableOwnerRunSpace());
                    if (rowIndexes != null)
                    {
                        // Maps a position among related rows to a table row: with rowIndexes {4,
                        // 7, 9}, row 2 (zero-based 1) becomes row 7. A position outside the map
                        // keeps its value, and an error is reported unless the run context allows
                        // indexing past related rows.
                        if (rowIndex >= 0 && rowIndex < rowIndexes.Length)
                        {
                            rowIndex = rowIndexes[rowIndex];
                        }
                        else if (modelRun?.AllowIndexingPastRelatedRowsForTableStateIndexing() != true)
                        {
                            // The message shows the 1-based row and the number of related rows,
                            // not the table size.
                            errorReporter.ReportError(string.Format(ResourceStrings.RuntimeErrorTableRowOutOfRange(), rowIndex + 1, GetTableReference().GetTable().Name, rowIndexes.Length), tokenRunSpace, objectRunSpace, null);
                        }
                    }
                }
            }
            // The Behaviors entry for the table's build state holds the per-row run spaces; a
            // missing entry yields null without an error.
            if (GetTableReference().GetTableOwnerRunSpace().Behaviors[GetTableReference().GetTable().GetBuildState()] == null)
            {
                return null;
            }
            return GetTableReference().GetTableOwnerRunSpace().Behaviors[GetTableReference().GetTable().GetBuildState()]!.GetRunSpace(rowIndex);
        }

        /// <summary>
        /// Produces record-style text such as ExpressionRowSetRowReference { RowIndex = 2, RowCount
        /// = , IsAbsoluteRowIndex = True, TableReference = ... }; a null RowCount prints as empty.
        /// </summary>
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("ExpressionRowSetRowReference");
            stringBuilder.Append(" { ");
            if (AppendFields(stringBuilder))
            {
                stringBuilder.Append(' ');
            }
            stringBuilder.Append('}');
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Returns true to tell ToString a field list was written, so a space goes before the
        /// closing brace. EnsureSufficientExecutionStack throws InsufficientExecutionStackException
        /// when nested ToString calls run too deep.
        /// </summary>
        protected virtual bool AppendFields(StringBuilder builder)
        {
            RuntimeHelpers.EnsureSufficientExecutionStack();
            builder.Append("RowIndex = ");
            builder.Append(GetRowIndex().ToString());
            builder.Append(", RowCount = ");
            builder.Append(GetRowCount().ToString());
            builder.Append(", IsAbsoluteRowIndex = ");
            builder.Append(GetIsAbsoluteRowIndex().ToString());
            builder.Append(", TableReference = ");
            // Appended through ResolvedReference's own ToString, which lists its four members.
            builder.Append(GetTableReference());
            return true;
        }

        public static bool operator !=(ExpressionRowSetRowReference left, ExpressionRowSetRowReference right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Two nulls are equal; a null left side against a non-null right side is unequal without
        /// calling Equals.
        /// </summary>
        public static bool operator ==(ExpressionRowSetRowReference left, ExpressionRowSetRowReference right)
        {
            return ReferenceEquals(left, right) || left is not null && left.Equals(right);
        }

        public override int GetHashCode()
        {
            // Combines the type and every field with the same multiplier so equal instances hash
            // alike; the table reference part uses ResolvedReference's own value-based hash.
            return ((((EqualityComparer<Type>.Default.GetHashCode(ReferenceType) * -1521134295 + EqualityComparer<int>.Default.GetHashCode(_rowIndex)) * -1521134295 + EqualityComparer<int?>.Default.GetHashCode(_rowCount)) * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(_isAbsoluteRowIndex)) * -1521134295) + EqualityComparer<ResolvedReference>.Default.GetHashCode(_tableReference);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ExpressionRowSetRowReference);
        }

        public virtual bool Equals(ExpressionRowSetRowReference other)
        {
            // Compares field by field, including the runtime ReferenceType; the table reference
            // uses ResolvedReference.Equals, so two distinct but equal references match.
            return ReferenceEquals(this, other) || other is not null && ReferenceType == other.ReferenceType && EqualityComparer<int>.Default.Equals(_rowIndex, other._rowIndex) && EqualityComparer<int?>.Default.Equals(_rowCount, other._rowCount) && EqualityComparer<bool>.Default.Equals(_isAbsoluteRowIndex, other._isAbsoluteRowIndex) && EqualityComparer<ResolvedReference>.Default.Equals(_tableReference, other._tableReference);
        }

        /// <summary>
        /// Shallow copy: the clone shares the same ResolvedReference instance, so setters called on
        /// that reference affect both.
        /// </summary>
        public virtual ExpressionRowSetRowReference Clone()
        {
            return new ExpressionRowSetRowReference(this);
        }

        protected ExpressionRowSetRowReference(ExpressionRowSetRowReference original)
        {
            _rowIndex = original._rowIndex;
            _rowCount = original._rowCount;
            _isAbsoluteRowIndex = original._isAbsoluteRowIndex;
            _tableReference = original._tableReference;
        }

        /// <summary>
        /// Enables positional deconstruction, e.g. var (row, count, absolute, target) = reference.
        /// </summary>
        public void Deconstruct(out int rowIndex, out int? rowCount, out bool isAbsoluteRowIndex, out ResolvedReference tableReference)
        {
            rowIndex = GetRowIndex();
            rowCount = GetRowCount();
            isAbsoluteRowIndex = GetIsAbsoluteRowIndex();
            tableReference = GetTableReference();
        }
    }
}

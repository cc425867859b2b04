/*
 * Names the target of a row-set reference: a bound table or a repeating property, the run space
 * that owns it, and optional preferred row references. It resolves the row currently active for
 * that target. ResolveRowSetReference asks the table or the repeat group property for the current
 * row. It either returns an ArgumentScope on that row or hands the found index to an absolute
 * ExpressionRowSetRowReference. LoadTableRow turns the table's current row into the owner's
 * per-row run space.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;

namespace Localization {
    /// <summary>
    /// Its hash covers all four mutable fields, so it must not be changed while held in a hashed
    /// collection, including inside a stored ExpressionRowSetRowReference.
    /// </summary>
    internal class ResolvedReference : IEquatable<ResolvedReference>
    {
        /// <summary>
        /// When set, both resolution methods take the table route and ignore the repeat group
        /// property.
        /// </summary>
        private Tables.BoundTable _table;
        /// <summary>
        /// Used only when no table is set, and then only together with an owner run space.
        /// </summary>
        private ModelElements.RepeatingPropertyDefinition _repeatGroupProperty;
        private Storage.ObjectRunSpace _tableOwnerRunSpace;
        /// <summary>
        /// When non-null, passed to BoundTable.ResolveRow along with a true flag saying preferred
        /// references exist.
        /// </summary>
        private LogExpressions.ElementRunSpace _preferredTableRowReferences;

        public ResolvedReference(Tables.BoundTable table, ModelElements.RepeatingPropertyDefinition repeatGroupProperty, Storage.ObjectRunSpace tableOwnerRunSpace, LogExpressions.ElementRunSpace preferredTableRowReferences)
        {
            _table = table;
            _repeatGroupProperty = repeatGroupProperty;
            _tableOwnerRunSpace = tableOwnerRunSpace;
            _preferredTableRowReferences = preferredTableRowReferences;
        }

        /// <summary>
        /// Checked in Equals and hashed, so a subclass that overrides it never equals a base
        /// instance.
        /// </summary>
        protected virtual Type ReferenceType => typeof(ResolvedReference);

        public Tables.BoundTable GetTable()
        {
            return _table;
        }

        public void SetTable(Tables.BoundTable value)
        {
            _table = value;
        }

        public ModelElements.RepeatingPropertyDefinition GetRepeatGroupProperty()
        {
            return _repeatGroupProperty;
        }

        public void SetRepeatGroupProperty(ModelElements.RepeatingPropertyDefinition value)
        {
            _repeatGroupProperty = value;
        }

        public Storage.ObjectRunSpace GetTableOwnerRunSpace()
        {
            return _tableOwnerRunSpace;
        }

        public void SetTableOwnerRunSpace(Storage.ObjectRunSpace value)
        {
            _tableOwnerRunSpace = value;
        }

        public LogExpressions.ElementRunSpace GetPreferredTableRowReferences()
        {
            return _preferredTableRowReferences;
        }

        public void SetPreferredTableRowReferences(LogExpressions.ElementRunSpace value)
        {
            _preferredTableRowReferences = value;
        }

        /// <summary>
        /// Finds the active row. A found TableRow returns an ArgumentScope with row index -1 and no
        /// fence. Otherwise the zero-based index becomes a 1-based absolute
        /// ExpressionRowSetRowReference with no RowCount, and resolution continues there, where the
        /// column path is still possible.
        /// </summary>
        internal ArgumentScope ResolveRowSetReference(Calendars.ExecutionContext tokenRunSpace, Storage.ObjectRunSpace objectRunSpace, LogExpressions.ElementRunSpace tableElementRunSpace, int? columnIndex, Properties.IErrorReporter errorReporter)
        {
            int rowIndex = -1;
            Bindings.TableRow tableRow = null;
            Storage.ObjectRunSpace ownerRunSpace = null;
            if (GetTable() != null)
            {
                bool hasPreferredReferences = GetPreferredTableRowReferences() != null;
                // objectRunSpace is cast to ElementRunSpace and dereferenced, so this route needs
                // a non-null ElementRunSpace.
                Descriptors.LookupResult lookup = GetTable().ResolveRow(tokenRunSpace, GetTableOwnerRunSpace(), tableElementRunSpace, GetPreferredTableRowReferences(), hasPreferredReferences, ((LogExpressions.ElementRunSpace)objectRunSpace).GetRunContext(), errorReporter, "ResolvePropertyGroupInstance");
                if (!lookup.IsMissing())
                {
                    // A lookup with an index but no Target leaves tableRow null and falls through
                    // to the row reference below.
                    rowIndex = lookup.Index;
                    tableRow = lookup.Target;
                    ownerRunSpace = GetTableOwnerRunSpace();
                }
            }
            else if (GetRepeatGroupProperty() != null && GetTableOwnerRunSpace() != null)
            {
                // The key supplies both the rows and the run space that owns them, which replaces
                // the table owner in the returned scope.
                AllocationModel.ResolutionKey key = GetRepeatGroupProperty().ResolveToken(tokenRunSpace, GetTableOwnerRunSpace());
                tableRow = key.rows;
                rowIndex = ((tableRow != null) ? tableRow.RowIndex : -1);
                ownerRunSpace = key.context;
            }
            // -1 means no row was found, or neither route applied; the error names the table, else
            // the group, else <nothing>.
            if (rowIndex == -1)
            {
                errorReporter.ReportError(string.Format(ResourceStrings.RuntimeErrorTableRowReferenceException(), GetTable()?.Name ?? GetRepeatGroupProperty()?.Name ?? "<nothing>", string.Empty, Tables.BoundTable.BuildResolutionTrace(tokenRunSpace, tableElementRunSpace, ((LogExpressions.ElementRunSpace)objectRunSpace).GetRunContext())), tokenRunSpace, objectRunSpace, null);
            }
            if (tableRow != null)
            {
                return new ArgumentScope(tableRow, ownerRunSpace, -1, null);
            }
            // rowIndex + 1 converts to 1-based, so lookup index 2 becomes row 3; a null RowCount
            // skips the range check there, and true marks the index absolute.
            ExpressionRowSetRowReference rowReference = new ExpressionRowSetRowReference(rowIndex + 1, null, true, this);
            return rowReference.ResolveRowSetRowReference(tokenRunSpace, objectRunSpace, tableElementRunSpace, columnIndex, errorReporter);
        }

        /// <summary>
        /// Maps the table's active row to the owner's per-row run space. It returns null when there
        /// is no table or owner, and it requires objectRunSpace to be an ElementRunSpace.
        /// </summary>
        internal LogExpressions.ElementRunSpace LoadTableRow(Calendars.ExecutionContext tokenRunSpace, Storage.ObjectRunSpace objectRunSpace, LogExpressions.ElementRunSpace tableElementRunSpace, Properties.IErrorReporter errorReporter)
        {
            if (GetTable() == null || GetTableOwnerRunSpace() == null)
            {
                return null;
            }
            Descriptors.LookupResult lookup = GetTable().ResolveRow(tokenRunSpace, GetTableOwnerRunSpace(), tableElementRunSpace, GetPreferredTableRowReferences(), GetPreferredTableRowReferences() != null, ((LogExpressions.ElementRunSpace)objectRunSpace).GetRunContext(), errorReporter, "LoadTableRow Instruction Get Active Row");
            // A missing row is reported, yet lookup.Index is still used afterwards if ReportError
            // returns.
            if (lookup.IsMissing())
            {
                errorReporter.ReportError(string.Format(ResourceStrings.RuntimeErrorTableRowReferenceException(), GetTable().Name, string.Empty, Tables.BoundTable.BuildResolutionTrace(tokenRunSpace, tableElementRunSpace, ((LogExpressions.ElementRunSpace)objectRunSpace).GetRunContext())), tokenRunSpace, objectRunSpace, null);
            }
            int rowIndex = lookup.Index;
            // Missing Behaviors is reported as an unresolved table reference and yields null.
            if (GetTableOwnerRunSpace().Behaviors == null)
            {
                errorReporter.ReportError(ResourceStrings.ErrorCouldNotResolveTableReference(), tokenRunSpace, objectRunSpace, null);
                return null;
            }
            // Indexes Behaviors by the table's build state and asks that entry for the run space
            // at the zero-based row index.
            return GetTableOwnerRunSpace().Behaviors[GetTable().GetBuildState()]!.GetRunSpace(rowIndex);
        }

        /// <summary>
        /// Prints under the name ExpressionRowSetReference rather than the class name, with null
        /// members appended as empty text.
        /// </summary>
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("ExpressionRowSetReference");
            stringBuilder.Append(" { ");
            if (AppendFields(stringBuilder))
            {
                stringBuilder.Append(' ');
            }
            stringBuilder.Append('}');
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Returns true so ToString adds a space before the closing brace; each member is appended
        /// through its own ToString, and EnsureSufficientExecutionStack stops runaway nesting.
        /// </summary>
        protected virtual bool AppendFields(StringBuilder builder)
        {
            RuntimeHelpers.EnsureSufficientExecutionStack();
            builder.Append("Table = ");
            builder.Append(GetTable());
            builder.Append(", RepeatGroupProperty = ");
            builder.Append(GetRepeatGroupProperty());
            builder.Append(", TableOwnerRunSpace = ");
            builder.Append(GetTableOwnerRunSpace());
            builder.Append(", PreferredTableRowReferences = ");
            builder.Append(GetPreferredTableRowReferences());
            return true;
        }

        public static bool operator !=(ResolvedReference left, ResolvedReference right)
        {
            return !(left == right);
        }

        public static bool operator ==(ResolvedReference left, ResolvedReference right)
        {
            // Two nulls are equal, and Equals is only called on a non-null left side.
            return ReferenceEquals(left, right) || left is not null && left.Equals(right);
        }

        public override int GetHashCode()
        {
            // Uses the same combine as ExpressionRowSetRowReference, whose hash in turn includes
            // this value.
            return ((((EqualityComparer<Type>.Default.GetHashCode(ReferenceType) * -1521134295 + EqualityComparer<Tables.BoundTable>.Default.GetHashCode(_table)) * -1521134295 + EqualityComparer<ModelElements.RepeatingPropertyDefinition>.Default.GetHashCode(_repeatGroupProperty)) * -1521134295 + EqualityComparer<Storage.ObjectRunSpace>.Default.GetHashCode(_tableOwnerRunSpace)) * -1521134295) + EqualityComparer<LogExpressions.ElementRunSpace>.Default.GetHashCode(_preferredTableRowReferences);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ResolvedReference);
        }

        public virtual bool Equals(ResolvedReference other)
        {
            // Each member is compared with its type's default equality comparer, after an identity
            // shortcut and the runtime type check.
            return ReferenceEquals(this, other) || other is not null && ReferenceType == other.ReferenceType && EqualityComparer<Tables.BoundTable>.Default.Equals(_table, other._table) && EqualityComparer<ModelElements.RepeatingPropertyDefinition>.Default.Equals(_repeatGroupProperty, other._repeatGroupProperty) && EqualityComparer<Storage.ObjectRunSpace>.Default.Equals(_tableOwnerRunSpace, other._tableOwnerRunSpace) && EqualityComparer<LogExpressions.ElementRunSpace>.Default.Equals(_preferredTableRowReferences, other._preferredTableRowReferences);
        }

        /// <summary>
        /// Shallow copy: the table, property and run spaces are shared with the original.
        /// </summary>
        public virtual ResolvedReference Clone()
        {
            return new ResolvedReference(this);
        }

        protected ResolvedReference(ResolvedReference original)
        {
            _table = original._table;
            _repeatGroupProperty = original._repeatGroupProperty;
            _tableOwnerRunSpace = original._tableOwnerRunSpace;
            _preferredTableRowReferences = original._preferredTableRowReferences;
        }

        /// <summary>
        /// Enables positional deconstruction into table, group property, owner and preferred
        /// references.
        /// </summary>
        public void Deconstruct(out Tables.BoundTable table, out ModelElements.RepeatingPropertyDefinition repeatGroupProperty, out Storage.ObjectRunSpace tableOwnerRunSpace, out LogExpressions.ElementRunSpace preferredTableRowReferences)
        {
            table = GetTable();
            repeatGroupProperty = GetRepeatGroupProperty();
            tableOwnerRunSpace = GetTableOwnerRunSpace();
            preferredTableRowReferences = GetPreferredTableRowReferences();
        }
    }
}

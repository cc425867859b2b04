/*
 * Holds a text value that names a row of a key table by that table's key column. CompileValue
 * looks the text up and caches the matching row in resolvedRow. StringValue, GetTableReference and
 * GetValueCore then read from that cached row, and fall back to the base value or an empty key
 * when no row was resolved, so CompileValue must run first. Changes to the referenced table, its
 * key column or the resolved row's key under scope Scope0 clear the stored value through
 * SetStringValue(null).
 */
using Bindings;
using Calendars;
using DataTable2;
using Descriptors;
using Expressions2;
using Hosting;
using Localization;
using Properties2;
using PropertyGrid;
using Storage;
using BoundTable = Tables.BoundTable;
using ExecutionContext = Calendars.ExecutionContext;

namespace ModelElements
{
    internal class IReferenceSupport : PropertyInstance
    {
        /// <summary>
        /// Row matched by the last successful CompileValue; each compile resets it to null before
        /// looking up again.
        /// </summary>
        private TableRow resolvedRow;

        public IReferenceSupport(TableKeyProperty definition, TableRow row) : base(definition, row)
        {
        }

        public TableRow GetResolvedRow()
        {
            return resolvedRow;
        }

        /// <summary>
        /// Pairs the definition's key table with the resolved row's RowIndex, or gives
        /// TableSortKey.Empty when nothing resolved or there is no key table.
        /// </summary>
        public TableSortKey GetTableReference()
        {
            if (resolvedRow != null)
            {
                BoundTable table = (GetDefinition() as TableKeyProperty).KeyTable;
                if (table != null)
                {
                    return new TableSortKey(table, resolvedRow.RowIndex);
                }
            }
            return TableSortKey.Empty;
        }

        protected override Dorvetec.PropertyGridFeel DefaultFeelName
        {
            get
            {
                return Dorvetec.PropertyGridFeel.list;
            }
        }

        /// <summary>
        /// With a resolved row, the getter shows that row's current key column text rather than the
        /// stored text; the setter only writes the raw value and leaves resolvedRow alone until
        /// CompileValue runs again.
        /// </summary>
        public override string StringValue
        {
            get
            {
                TableKeyProperty definition = GetDefinition() as TableKeyProperty;
                if (definition != null && definition.KeyTable != null && definition.KeyColumn != null && resolvedRow != null)
                {
                    return resolvedRow[definition.KeyColumn.ColumnIndex].RawValue;
                }
                return base.RawValue;
            }
            set
            {
                base.RawValue = value;
            }
        }

        /// <summary>
        /// Returns null on success, otherwise an error message.
        /// </summary>
        public override string CompileValue()
        {
            ClearError();
            resolvedRow = null;
            TrimEnumQualifier(ValueText);
            // An empty value is an error only when the definition marks it required, and
            // resolvedRow stays null either way.
            if (expectRequiredValueThatIsEmpty(null))
            {
                if (GetDefinition().RequiredValue)
                {
                    return ResourceStrings.ErrorPropertyValueIsRequired();
                }
                return null;
            }
            TableKeyProperty definition = GetDefinition() as TableKeyProperty;
            // A missing key table or key column gives the same key-not-found error as a key that
            // matches no row.
            if (definition.KeyTable != null && definition.KeyColumn != null)
            {
                // The text is first normalised by the key column's ToKeyValue, so the lookup
                // compares in that column's key form.
                string keyValue = definition.KeyColumn.ToKeyValue(ValueText);
                TableRow row = definition.KeyTable.GetRowByKey(definition.KeyColumn, keyValue);
                if (row != null)
                {
                    resolvedRow = row;
                    return null;
                }
            }
            return ResourceStrings.CompileErrorKeyNotFound;
        }

        /// <summary>
        /// Clears the value when the changed table is this property's key table under scope Scope0;
        /// every other change goes to the base handling.
        /// </summary>
        public override void UpdateForParentObjectTableChange(BoundTable table, ChangeScope scope)
        {
            if ((GetDefinition() as TableKeyProperty).KeyTable == table && scope == ChangeScope.Scope0)
            {
                SetStringValue(null);
                return;
            }
            base.UpdateForParentObjectTableChange(table, scope);
        }

        /// <summary>
        /// Clears the value only when both the key table and its key column are the changed ones
        /// under scope Scope0.
        /// </summary>
        public override void UpdateForParentObjectTableColumnChange(BoundTable table, PropertyDefinition column, ChangeScope scope)
        {
            TableKeyProperty definition = GetDefinition() as TableKeyProperty;
            if (definition.KeyTable == table && definition.KeyColumn == column && scope == ChangeScope.Scope0)
            {
                SetStringValue(null);
                return;
            }
            base.UpdateForParentObjectTableColumnChange(table, column, scope);
        }

        /// <summary>
        /// Clears the value only when the changed key belongs to the same row this instance
        /// resolved, in the key column, under scope Scope0.
        /// </summary>
        public override void UpdateForParentObjectTableKeyChange(BoundTable table, TableRow row, PropertyInstance keyProperty, ChangeScope scope)
        {
            TableKeyProperty definition = GetDefinition() as TableKeyProperty;
            if (definition.KeyTable == table && definition.KeyColumn == keyProperty.GetDefinition() && resolvedRow == row && scope == ChangeScope.Scope0)
            {
                SetStringValue(null);
                return;
            }
            base.UpdateForParentObjectTableKeyChange(table, row, keyProperty, scope);
        }

        /// <summary>
        /// With a key table and column set, a resolved row yields its key column cell evaluated in
        /// the given context. An unresolved reference whose definition has a DefaultString yields a
        /// value wrapping a null run space. Every other case uses the base result.
        /// </summary>
        protected override ExpressionValue GetValueCore(ExecutionContext context, ObjectRunSpace objectRunSpace, LogExpressions.ElementRunSpace element, LogExpressions.ElementRunSpace callerElement, bool evaluateExpression)
        {
            TableKeyProperty definition = GetDefinition() as TableKeyProperty;
            if (definition != null && definition.KeyTable != null && definition.KeyColumn != null)
            {
                if (resolvedRow != null)
                {
                    return (ExpressionValue)resolvedRow[definition.KeyColumn.ColumnIndex].Evaluate(context, objectRunSpace, element, callerElement, evaluateExpression, -1);
                }
                if (definition.DefaultString != null)
                {
                    return new ExpressionValue((LogExpressions.ElementRunSpace)null);
                }
            }
            return base.GetValueCore(context, objectRunSpace, element, callerElement, evaluateExpression);
        }
    }
}

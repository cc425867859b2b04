/*
 * Defines an integer state cell that stores a row index into its TableIndexProperty's key table.
 * GetTableReference and ExportTableValue turn that index into a table key or the row's key-column
 * text. Change notifications first invalidate the parent run space's behavior for the owning
 * element's output table build state.
 */
using System;
using App.Collections;
using Bindings;
using DataTable2;
using Descriptors;
using Hosting;
using ModelElements;
using Properties;

namespace Properties2
{
    internal class IndexedValue : IntegerCell
    {
        public IndexedValue(TableLookupDefinition definition, LogExpressions.ElementRunSpace runSpace) : base(definition, runSpace)
        {
        }

        /// <summary>
        /// A negative stored index means no row, and so does a missing key table; both give
        /// TableSortKey.Empty.
        /// </summary>
        public TableSortKey GetTableReference()
        {
            int index = StoredValue.Integer;
            if (index >= 0)
            {
                Tables.BoundTable table = (GetStateVariable().Definition as TableIndexProperty).KeyTable;
                if (table != null)
                {
                    return new TableSortKey(table, index);
                }
            }
            return TableSortKey.Empty;
        }

        /// <summary>
        /// Other run space types skip the invalidation and go straight to the base notification.
        /// </summary>
        protected override void NotifyRunSpaceSubscribersOfChangeCore(StateInstance.ChangeKind kind, int index, StateInstance.NotificationScope scope)
        {
            Definitions.ElementRunSpace runSpace = GetRunSpace() as Definitions.ElementRunSpace;
            if (runSpace != null)
            {
                Tables.BoundTable table = ((Definitions.TableStateDefinition)runSpace.ElementDefinition.Definition).GetParentElement().GetOutputTable();
                runSpace.ParentRunSpace.Behaviors[table.GetBuildState()].Invalidate();
            }
            base.NotifyRunSpaceSubscribersOfChangeCore(kind, index, scope);
        }

        /// <summary>
        /// Exports the index together with a label. With 5 rows, index 2 takes row 2's key column
        /// reference string. An index of 5 or -1 keeps the decimal text "5" or "-1".
        /// </summary>
        public override object ExportTableValue()
        {
            TableIndexProperty definition = GetStateVariable().Definition as TableIndexProperty;
            string text = ReadIntegerValue().ToString();
            int index = ReadIntegerValue();
            if (definition.KeyTable != null && definition.KeyColumn != null && index >= 0 && index < definition.KeyTable.GetTableInfo().Rows.Count)
            {
                try
                {
                    text = (string)definition.KeyTable.GetTableInfo().Rows[index].GetReferenceStringValueFor(definition.KeyColumn.Name);
                }
                catch (ArgumentException)
                {
                    text = "(Unknown)";
                }
            }
            return new TableRowKey(ReadIntegerValue(), text);
        }
    }
}

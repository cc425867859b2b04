using System;
using Bindings;
using Calendars;
using Expressions2;
using ModelElements;
using Properties2;
using PropertyGrid;
using Recording;
using Storage;

namespace Tables
{
    /// <summary>
    /// The table's schema as a listener of its parent object: the owning definition tells each
    /// table and then its model about changes of its members (ObjectDefinition.NotifyAllChildren),
    /// and the model passes them on to its column definitions, which keep their references to
    /// properties, tables, columns, lists and library definitions up to date. Member kinds no
    /// column refers to need nothing here.
    /// </summary>
    internal partial class TableModel : IParentChangeListener
    {
        /// <summary>
        /// Runs the action on every column of the current schema. Every forwarding method below
        /// goes through here, so all of them share the same null guard and the same copied column
        /// list.
        /// </summary>
        private void ForEachColumn(Action<PropertyDefinition> action)
        {
            // A model whose definition is not set has no columns to update. In that state every
            // notification does nothing, reference collection included.
            if (definition == null)
            {
                return;
            }
            // A column may change the schema while it updates, so the list is copied first.
            foreach (PropertyDefinition column in GetColumnList().ToArray())
            {
                action(column);
            }
        }

        public void Refresh(RefreshReason reason)
        {
            ForEachColumn(column => column.Refresh(reason));
        }

        public void UpdateForParentObjectPropertyChange(PropertyDefinition property, ChangeScope scope)
        {
            ForEachColumn(column => column.UpdateForParentObjectPropertyChange(property, scope));
        }

        /// <summary>
        /// Column definitions hold no references to states, so nothing is forwarded. If a column
        /// kind ever refers to one of the member kinds left empty in this class, its method must
        /// forward through ForEachColumn like the others.
        /// </summary>
        public void UpdateForParentObjectStateChange(StateVariableDefinition state, ChangeScope scope)
        {
        }

        public void UpdateForParentObjectEventChange(EventDefinition eventDefinition, ChangeScope scope)
        {
        }

        public void UpdateForParentObjectMemberElementChange(LogExpressions.ModelElement element, ChangeScope scope)
        {
        }

        public void UpdateForParentObjectListChange(ObjectList list, ChangeScope scope)
        {
            ForEachColumn(column => column.UpdateForParentObjectListChange(list, scope));
        }

        public void UpdateForParentObjectListTupleChange(ObjectList list, TableRow row, ChangeScope scope)
        {
            ForEachColumn(column => column.UpdateForParentObjectListTupleChange(list, row, scope));
        }

        public void UpdateForParentObjectTableChange(BoundTable changedTable, ChangeScope scope)
        {
            ForEachColumn(column => column.UpdateForParentObjectTableChange(changedTable, scope));
        }

        public void UpdateForParentObjectTableColumnChange(BoundTable changedTable, PropertyDefinition changedColumn, ChangeScope scope)
        {
            ForEachColumn(column => column.UpdateForParentObjectTableColumnChange(changedTable, changedColumn, scope));
        }

        /// <summary>
        /// Key changes are not forwarded, although table and column changes are. Columns hear only
        /// about the table and the column themselves.
        /// </summary>
        public void UpdateForParentObjectTableKeyChange(BoundTable changedTable, TableRow row, PropertyInstance key, ChangeScope scope)
        {
        }

        public void UpdateForParentObjectWorkScheduleChange(CalendarDefinition workSchedule, ChangeScope scope)
        {
        }

        public void UpdateForParentObjectDayPatternChange(DayPattern2 dayPattern, ChangeScope scope)
        {
        }

        public void UpdateForParentObjectChangeoverMatrixChange(ChangeoverMatrix matrix, ChangeScope scope)
        {
        }

        public void UpdateForParentObjectLookupTableChange(LookupTable lookupTable, ChangeScope scope)
        {
        }

        public void UpdateForParentObjectRateTableChange(RateTable rateTable, ChangeScope scope)
        {
        }

        public void UpdateForParentObjectNeuralNetworkModelChange(NeuralNetworkModel model, ChangeScope scope)
        {
            ForEachColumn(column => column.UpdateForParentObjectNeuralNetworkModelChange(model, scope));
        }

        public void UpdateForParentObjectTokenDefinitionChange(Definitions.TokenDefinition tokenDefinition, ChangeScope scope)
        {
        }

        public void UpdateForParentObjectTransferPointChange(ExternalNodeElement transferPoint, ChangeScope scope)
        {
        }

        public void UpdateForParentObjectExpressionFunctionChange(ExpressionFunction function, ChangeScope scope)
        {
        }

        public void UpdateForParentObjectInputParameterChange(InputParameter inputParameter, ChangeScope scope)
        {
        }

        public void UpdateForParentElementFunctionHasDuplicateName(string parentName)
        {
        }

        public void UpdateForParentObjectLibraryDefinitionChange(Storage.ObjectDefinition changedDefinition, ChangeScope scope)
        {
            ForEachColumn(column => column.UpdateForParentObjectLibraryDefinitionChange(changedDefinition, scope));
        }

        /// <summary>
        /// References are gathered from the columns only, and the model adds none of its own. A
        /// model without a definition reports no references.
        /// </summary>
        public void CollectReferencedObjects(IReferenceCollector collector)
        {
            ForEachColumn(column => column.CollectReferencedObjects(collector));
        }
    }
}

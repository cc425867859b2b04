/*
 * Tracks which list-like source a property refers to: either a named ObjectList of the owning
 * definition, or an expression reference to a table column or state variable. It also relays
 * changes to that source. Resolve fills the selection from a name, HasSelection, GetSelectionName
 * and ContainsValue read it back, and Clear drops it. As a parent-change listener, the class
 * invokes the refreshDependent callback when the selected list, state or column changes. Listeners
 * supplies a second listener built from the resolved expression, so changes reached through that
 * expression flow into the same two callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AddInLoading;
using Bindings;
using Calendars;
using ComponentExtensions;
using Definitions;
using Expressions2;
using Localization;
using LogExpressions;
using ModelElements;
using PropertyGrid;
using Recording;
using Schedules;
using Dorvetec;
using Tables;
using Xml;
using EventDefinition = Recording.EventDefinition;
using ResolvedReference = AddInLoading.ResolvedReference;

namespace Properties2
{
    internal class ListReferenceNotifier : IParentChangeListener, IListenerSource
    {
        /// <summary>
        /// Called with the change scope when the selected list, state or column changes, either
        /// directly here or through the expression listener from Listeners.
        /// </summary>
        private readonly System.Action<ChangeScope> _refreshDependent;

        /// <summary>
        /// Called by Refresh and by the expression listener with the reason for a refresh.
        /// </summary>
        private readonly System.Action<RefreshReason> _refreshListener;

        /// <summary>
        /// Set only when the name matched a list; the expression, table, column and state fields
        /// then stay null.
        /// </summary>
        private ObjectList _list;

        /// <summary>
        /// Set by Resolve together with _table and exactly one of _column or _state when the name
        /// resolved as a table reference.
        /// </summary>
        private IExpressionNode _expr;

        private BoundTable _table;

        private PropertyDefinition _column;

        private StateVariableDefinition _state;

        public ListReferenceNotifier(System.Action<ChangeScope> refreshDependent, System.Action<RefreshReason> refreshListener)
        {
            _refreshDependent = refreshDependent;
            _refreshListener = refreshListener;
        }

        public ObjectList GetList() => _list;

        public IExpressionNode GetObjectReference() => _expr;

        public BoundTable GetTable() => _table;

        public PropertyDefinition GetColumn() => _column;

        public StateVariableDefinition GetState() => _state;

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so a list alone counts as a selection, while an
        /// expression counts only with a column or state beside it.
        /// </summary>
        public bool HasSelection() => _list != null || _expr != null && (_column != null || _state != null);

        /// <summary>
        /// Example: an expression printing as T with a column named C gives "T.C". Without an
        /// expression, or with one but neither a column nor a state, the list name or null is
        /// returned.
        /// </summary>
        public string GetSelectionName() => _expr is IExpressionNode expr ? (_column != null ? expr.ToString() + "." + _column.Name : (_state != null ? expr.ToString() + "." + _state.Name : _list?.Name)) : _list?.Name;

        public void Clear()
        {
            _list = null;
            _expr = null;
            _table = null;
            _column = null;
            _state = null;
        }

        /// <summary>
        /// Returns an error text when a matching source has the wrong list type, and null
        /// otherwise. Null with tryConvertToExpression set means the name matched no usable list,
        /// column or state, so the caller may treat the name as an expression instead.
        /// </summary>
        public string Resolve(string name, Storage.ObjectDefinition tableElement, ListType listType, out bool tryConvertToExpression)
        {
            tryConvertToExpression = false;
            // The earlier selection is dropped up front so a failed lookup never leaves a
            // stale list, column or state.
            _list = null;
            _expr = null;
            _table = null;
            _column = null;
            _state = null;
            Storage.ObjectDefinition owner = tableElement;
            // Lists are tried first, and the first one whose name matches decides. A type mismatch
            // there returns an error without trying later lists or a table reference.
            foreach (ObjectList list in owner.GetProcessHelper())
            {
                if (!StringExtensions.IsSameIgnoreCaseAlt(list.Name, name))
                {
                    continue;
                }

                if (!ListTypeExtensions.IsCompatibleWith(list.ListType, listType))
                {
                    return ResourceStrings.ErrorInvalidListType();
                }

                this._list = list;
                return null;
            }

            // Reached only when no list name matched. The name is parsed and resolved as a table
            // reference, and the returned token's text names the column or state in the referenced
            // table's model.
            if (ResolvedReference.TryResolveTableReference(ExpressionParser.Parse(name, (List<Token2>)null), tableElement, default(ReferenceKind?), 2, out IExpressionNode result, out Operand? referencedObject, out Token2? token, out string _))
            {
                // The column lookup runs before the state lookup, so a column and a state sharing
                // a name resolve to the column.
                PropertyDefinition column = (referencedObject?.Source as BoundTable)?.GetModel().FindProperty(token?.Text);
                if (column != null)
                {
                    ListType? columnListType = column.TableColumnListType;
                    if (columnListType.HasValue && ListTypeExtensions.IsCompatibleWith(columnListType.GetValueOrDefault(), listType))
                    {
                        this._expr = result;
                        _table = referencedObject?.Source as BoundTable;
                        _column = column;
                        return null;
                    }

                    // A column with no list type or an incompatible one is reported as an error,
                    // unlike the state case below.
                    return ResourceStrings.ErrorInvalidListType();
                }

                StateVariableDefinition state = (referencedObject?.Source as BoundTable)?.GetModel().FindState(token?.Text);
                if (state != null)
                {
                    ListType? stateListType = state.TableColumnListType;
                    if (stateListType.HasValue && ListTypeExtensions.IsCompatibleWith(stateListType.GetValueOrDefault(), listType))
                    {
                        this._expr = result;
                        _table = referencedObject?.Source as BoundTable;
                        _state = state;
                        return null;
                    }
                }
            }

            // An incompatible state, a failed resolution or a referenced source that is not a
            // BoundTable all end here without an error text.
            tryConvertToExpression = true;
            return null;
        }

        /// <summary>
        /// A list answers from its item values. A state selection with an expression accepts any
        /// value. A column selection scans the rows of the table, matching the cell at the column's
        /// property index by its raw value.
        /// </summary>
        public bool ContainsValue(string value)
        {
            if (_list != null && _list.GetItemValues().Contains(value))
            {
                return true;
            }

            IExpressionNode expr = _expr;
            if (_state != null)
            {
                if (expr != null)
                {
                    return true;
                }
            }
            else if (expr != null && _column != null && expr.EndingScope.Source is BoundTable table)
            {
                // The table is taken from the expression's ending scope, not from _table.
                foreach (TableRow row in table.GetTableInfo().Rows)
                {
                    if (row[_column.PropertyIndex] is PropertyInstance cell && cell.RawValue == value)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private void RaiseDependentRefresh(ChangeScope scope)
        {
            _refreshDependent?.Invoke(scope);
        }

        /// <summary>
        /// Handed to the expression listener in Listeners as its dependent-refresh callback.
        /// </summary>
        private void ForwardDependentRefresh(ChangeScope scope)
        {
            RaiseDependentRefresh(scope);
        }

        private void RaiseListenerRefresh(RefreshReason reason)
        {
            _refreshListener?.Invoke(reason);
        }

        public void Refresh(RefreshReason reason)
        {
            _refreshListener?.Invoke(reason);
        }

        /// <summary>
        /// This handler and the other empty ones leave those kinds of parent change without effect.
        /// Only list, state and table column changes reach the callbacks.
        /// </summary>
        public void CollectReferencedObjects(IReferenceCollector parentChecker)
        {
        }

        public void UpdateForParentElementFunctionHasDuplicateName(string s)
        {
        }

        public void UpdateForParentObjectChangeoverMatrixChange(ChangeoverMatrix matrix, ChangeScope reason)
        {
        }

        public void UpdateForParentObjectDayPatternChange(DayPattern2 dayPattern, ChangeScope reason)
        {
        }

        public void UpdateForParentObjectEventChange(EventDefinition eventDefinition, ChangeScope reason)
        {
        }

        public void UpdateForParentObjectExpressionFunctionChange(ExpressionFunction function, ChangeScope reason)
        {
        }

        public void UpdateForParentObjectInputParameterChange(InputParameter parameter, ChangeScope reason)
        {
        }

        public void UpdateForParentObjectLibraryDefinitionChange(Storage.ObjectDefinition definition, ChangeScope reason)
        {
        }

        /// <summary>
        /// Only a change to the selected list is forwarded, with its scope passed on unchanged.
        /// </summary>
        public void UpdateForParentObjectListChange(ObjectList list, ChangeScope reason)
        {
            if (GetList() == list)
            {
                RaiseDependentRefresh(reason);
            }
        }

        public void UpdateForParentObjectListTupleChange(ObjectList list, TableRow row, ChangeScope reason)
        {
        }

        public void UpdateForParentObjectLookupTableChange(LookupTable lookupTable, ChangeScope reason)
        {
        }

        public void UpdateForParentObjectMemberElementChange(ModelElement element, ChangeScope reason)
        {
        }

        public void UpdateForParentObjectPropertyChange(PropertyDefinition property, ChangeScope reason)
        {
        }

        public void UpdateForParentObjectRateTableChange(RateTable rateTable, ChangeScope reason)
        {
        }

        public void UpdateForParentObjectNeuralNetworkModelChange(NeuralNetworkModel model, ChangeScope reason)
        {
        }

        /// <summary>
        /// Only a change to the selected state is forwarded, with its scope passed on unchanged.
        /// </summary>
        public void UpdateForParentObjectStateChange(StateVariableDefinition state, ChangeScope reason)
        {
            if (GetState() == state)
            {
                RaiseDependentRefresh(reason);
            }
        }

        public void UpdateForParentObjectTableChange(BoundTable table, ChangeScope reason)
        {
        }

        /// <summary>
        /// Only the column is compared; the table argument plays no part.
        /// </summary>
        public void UpdateForParentObjectTableColumnChange(BoundTable table, PropertyDefinition column, ChangeScope reason)
        {
            if (GetColumn() == column)
            {
                RaiseDependentRefresh(reason);
            }
        }

        public void UpdateForParentObjectTableKeyChange(BoundTable table, TableRow row, PropertyInstance key, ChangeScope reason)
        {
        }

        public void UpdateForParentObjectTokenDefinitionChange(TokenDefinition token, ChangeScope reason)
        {
        }

        public void UpdateForParentObjectTransferPointChange(ExternalNodeElement transferPoint, ChangeScope reason)
        {
        }

        public void UpdateForParentObjectWorkScheduleChange(CalendarDefinition schedule, ChangeScope reason)
        {
        }

        /// <summary>
        /// Yields nothing until Resolve has set an expression. Each enumeration creates a new
        /// listener for the current expression.
        /// </summary>
        public IEnumerable<IParentChangeListener> Listeners
        {
            get
            {
                if (_expr != null)
                {
                    yield return ReferenceUpdateFactory.Create(_expr, ForwardDependentRefresh, RaiseListenerRefresh);
                }
            }
        }
    }
}

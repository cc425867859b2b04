using System;
using System.Collections.Generic;
using System.ComponentModel;
using Bindings;
using Calendars;
using ComponentExtensions;
using DataTable2;
using Expressions2;
using Hosting;
using Localization;
using ModelElements;
using PropertyGrid;
using Recording;
using Resources2;
using Dorvetec.DorvetecEnums;
using GalteZa;
using Support;
using BoundTable = Tables.BoundTable;
using StringExtensions = ComponentExtensions.StringExtensions;

namespace Properties2;

internal abstract partial class LogExpressionBase
{
    /// <summary>Sets enumeration typed values in replay-state manner.</summary>
    /// <typeparam name="T">The object type</typeparam>
    /// <param name="v">The vector value (a <see cref="List{Tuple}"/>)</param>
    /// <param name="list">The binding list</param>
    /// <param name="propertyValueSetter">The action to set the property when a supplied object is matched against a binding entry</param>
    public static void ApplyStoredValues<T>(object v, BindingList<T> list, Action<T, object> propertyValueSetter)
    {
        // Any other payload shape is ignored, so unrelated or missing stored state changes
        // nothing.
        if (v is List<Tuple<object, List<object>>> p)
        {
            foreach (var x in p)
            {
                // Entries are matched to this binding list by Equals, so several lists can share
                // one stored vector.
                if (list.Equals(x?.Item1))
                {
                    var vals = x.Item2;
                    if (vals?.Count > 0)
                    {
                        var i = 0;
                        foreach (var item in list)
                        {
                            // Values are applied in list order; if the list has grown since they
                            // were stored, the extra items are left as they are.
                            if (i == vals.Count)
                            {
                                break;
                            }

                            object value = vals[i];
                            propertyValueSetter(item, value);
                            ++i;
                        }
                    }
                }
            }
        }
    }

    /// <summary>Gets enumeration typed values in replay-state manner.</summary>
    /// <typeparam name="T">The object type</typeparam>
    /// <param name="list">The list of items to read values from</param>
    /// <param name="valueGetter">The function to retrieve the value of type object from a supplied object type</param>
    /// <param name="v">The change vector (a <see cref="List{Tuple}"/>) to modify</param>
    /// <returns>The original or newly-created object containing the collected values</returns>
    public static object CollectValues<T>(BindingList<T> list, Func<T, Tuple<bool, IExpressionValue>> valueGetter, object v)
    {
        // Items whose getter reports false are skipped, so stored positions shift and do not line
        // up with list indices when any are skipped.
        var altTuple = new List<object>();

        foreach (var item in list)
        {
            var tpl = valueGetter(item);
            if (tpl.Item1)
            {
                altTuple.Add(tpl.Item2);
            }
        }

        // A missing or differently shaped vector is replaced with a new one; the caller must use
        // the returned object.
        if (!(v is List<Tuple<object, List<object>>> p))
        {
            p = new List<Tuple<object, List<object>>>();
        }

        // Each call appends an entry, so collecting the same list twice yields two entries, and
        // ApplyStoredValues applies both.
        p.Add(new Tuple<object, List<object>>(list, altTuple));
        return p;
    }

    #region String values

    /// <summary>Gets the class name of the object</summary>
    public string GetGridObjectClassName()
    {
        return ResourceStrings.LogExpressionColumnClassName();
    }

    /// <summary>Gets the display description of the foreign object</summary>
    public string GetGridObjectDescription()
    {
        return ResourceStrings.LogExpressionColumnClassDescription();
    }

    /// <summary>Gets the display instance name of the object</summary>
    public string GetGridObjectInstanceName()
    {
        return GetExpressionName();
    }

    #endregion String values

    #region Grid definition

    /// <summary>Gets the list of grid property items</summary>
    /// <param name="list">The preceding list</param>
    /// <param name="owner"></param>
    public TreeItemList GetGridPropertyItemList(TreeItemList list, Bindings.ObjectDefinition owner)
    {
        var objNameItem = list.FindOrAdd(ResourceStrings.CategoryName_LogEntryLogic);
        var displayItem = list.FindOrAdd(ResourceStrings.CategoryName_Appearance);
        var descrItem = list.FindOrAdd(ResourceStrings.CategoryName_General);
        list.Add(new TreeItem(ResourceStrings.DisplayNameProp, displayItem, GetExpressionName(), GetExpressionName(), Dorvetec.PropertyGridFeel.edit, ResourceStrings.LogExpressionPropertyDescriptionDisplayName(),
            new DelegatedProperty<string>(() => GetExpressionName(),
                                          value => SetExpressionName(value),
                                          ValidateName, null, null, null, null, null, null)));

        list.Add(new TreeItem(ResourceStrings.InstanceDescriptionPropertyName(), descrItem, Description, string.Empty, Dorvetec.PropertyGridFeel.multilineedit, ResourceStrings.LogExpressionPropertyDescriptionDescription(),
            new DelegatedProperty<string>(() => Description,
                                          value => Description = value,
                                          null, null, null, null, null, null, null)));

        var exprItem = new TreeItem(ResourceStrings.LogExpressionPropertyDisplayNameExpression(), objNameItem, Expression, string.Empty,
            Dorvetec.PropertyGridFeel.editWithAutoComplete, ExpressionPropertyDescription,
            new DelegatedProperty<string>(() => Expression,
                                          value => Expression = value,
                                          null, null,
                                          () => GetExpressionError(),
                                          null, null, null, null));
        list.Add(exprItem);

        // Units are editable only once a unit type is chosen; the choices come from the unit type
        // and the library's currency filter.
        list.Add(new TreeItem(ResourceStrings.LogExpressionPropertyDisplayNameExpressionUnits(), exprItem, GetUnitsText(), GetUnitsText(), Dorvetec.PropertyGridFeel.list, ResourceStrings.LogExpressionPropertyDescriptionExpressionUnits(),
            new DelegatedProperty<string>(() => GetUnitsText(),
                                          value => SetUnitsText(value),
                                          null,
                                          () => ComponentExtensions.UnitConversions.UnitNames(GetUnitType(), (ICurrencyFilterProvider)GetDefinition().GetCurrencySettings(), ComponentExtensions.UnitConversions.UnitNameStyle.Default),
                                          null,
                                          () => GetUnitType() != UnitType.None,
                                          null, null, null)));

        list.Add(new TreeItem(ResourceStrings.LogExpressionPropertyDisplayNameDataFormat(), objNameItem, DataFormat, ExpressionDataFormat.Double, Dorvetec.PropertyGridFeel.list, ResourceStrings.LogExpressionPropertyDescriptionDataFormat(),
            new DelegatedProperty<ExpressionDataFormat>(() => DataFormat,
                                                        value => DataFormat = value,
                                                        null, null, null, null, null, null, null)));

        // The unit type row is enabled only for Double and Integer, the formats where units apply.
        list.Add(new TreeItem(ResourceStrings.UnitTypeProp(), objNameItem, GetUnitType(), UnitType.None, Dorvetec.PropertyGridFeel.list, ResourceStrings.LogExpressionPropertyDescriptionUnitType(),
            new DelegatedProperty<UnitType>(() => GetUnitType(),
                                            value => SetUnitType(value),
                                            null, null, null,
                                            () => HasRelevantUnits(),
                                            null, null, null)));

        if (SupportsEvaluationType)
        {
            list.Add(new TreeItem(ResourceStrings.LogExpressionPropertyDisplayNameEvaluationType(), objNameItem, EvaluationType, LogExpressionEvaluationType.DiscreteChangeDaily, Dorvetec.PropertyGridFeel.list, ResourceStrings.LogExpressionPropertyDescriptionEvaluationType(),
                new DelegatedProperty<LogExpressionEvaluationType>(() => EvaluationType,
                                                                   value => EvaluationType = value,
                                                                   null, null, null, null, null, null, null)));
        }

        if (SupportsGanttDisplayType)
        {
            list.Add(new TreeItem(ResourceStrings.LogExpressionPropertyDisplayNameGanttDisplayType(), displayItem, GetGanttDisplayType(), ExpressionGanttDisplayType.None, Dorvetec.PropertyGridFeel.list, ResourceStrings.LogExpressionPropertyDescriptionGanttDisplayType(),
                new DelegatedProperty<ExpressionGanttDisplayType>(() => GetGanttDisplayType(),
                                                                  value => SetGanttDisplayType(value),
                                                                  null, null, null, null, null, null, null)));
        }

        // Color and item-text options follow the Gantt display capability; each is enabled only
        // for the matching data format.
        if (SupportsGanttDisplayType)
        {
            list.Add(new TreeItem(ResourceStrings.LogExpressionPropertyDisplayNameGanttColorType(), displayItem, GanttColorType, LogExpressionGanttColorType.SingleColor, Dorvetec.PropertyGridFeel.list, ResourceStrings.LogExpressionPropertyDescriptionGanttColorType(),
                new DelegatedProperty<GalteZa.LogExpressionGanttColorType>(() => GanttColorType,
                                                                            value => GanttColorType = value,
                                                                            null, null, null,
                                                                            () => DataFormat == ExpressionDataFormat.Color,
                                                                            null, null, null)));

            list.Add(new TreeItem(ResourceStrings.LogExpressionPropertyDisplayNameGanttItemTextType(), displayItem, GanttItemTextType, LogExpressionItemTextType.ObjectName, Dorvetec.PropertyGridFeel.list, ResourceStrings.LogExpressionPropertyDescriptionGanttItemTextType(),
                new DelegatedProperty<GalteZa.LogExpressionItemTextType>(() => GanttItemTextType,
                                                                          value => GanttItemTextType = value,
                                                                          null, null, null,
                                                                          () => DataFormat == ExpressionDataFormat.String,
                                                                          null, null, null)));
        }

        if (SupportsGanttShowInTooltips)
        {
            list.Add(new TreeItem(ResourceStrings.LogExpressionPropertyDisplayNameShowInTooltips(), displayItem, GetShowInTooltips(), false, Dorvetec.PropertyGridFeel.list, ResourceStrings.LogExpressionPropertyDescriptionShowInTooltips(),
                new DelegatedProperty<bool>(() => GetShowInTooltips(),
                                            value => SetShowInTooltips(value),
                                            null, null, null, null, null, null, null)));
        }

        if (SupportsGanttShowInDropdowns)
        {
            list.Add(new TreeItem(ResourceStrings.LogExpressionPropertyDisplayNameShowInDropdowns(), displayItem, GetShowInDropdowns(), false, Dorvetec.PropertyGridFeel.list, ResourceStrings.LogExpressionPropertyDescriptionShowInDropdowns(),
                new DelegatedProperty<bool>(() => GetShowInDropdowns(),
                                            value => SetShowInDropdowns(value),
                                            null, null, null, null, null, null, null)));
        }

        list.Add(new TreeItem(ResourceStrings.LogExpressionPropertyDisplayNameTraitFilter(), displayItem, GetTraitFilter(), string.Empty, Dorvetec.PropertyGridFeel.edit, ResourceStrings.LogExpressionPropertyDescriptionTraitFilter(),
            new DelegatedProperty<string>(() => GetTraitFilter(),
                                          value => SetTraitFilter(value),
                                          null, null, null, null, null, null, null)));
        return list;
    }

    /// <summary>
    /// Gets a value indicating whether the log expression units are relevant.
    /// </summary>
    /// <remarks>
    /// Yes, if it's a double or an integer.
    /// </remarks>
    private bool HasRelevantUnits()
    {
        return DataFormat == ExpressionDataFormat.Double || DataFormat == ExpressionDataFormat.Integer;
    }

    #endregion Grid definition

    #region ILogExpression

    /// <summary>
    /// Called via the Name property, validates the input for this object.
    /// </summary>
    /// <param name="value">The input value to apply</param>
    /// <param name="message">The error message for invalid input (with actual values), might not be null if returns false</param>
    /// <returns>True if the input is valid to the object</returns>
    public bool ValidateName(string value, ref string message)
    {
        // Renaming to the current name, including a change of case only, is always allowed, and
        // without an owning library no duplicate check is made.
        if (!StringExtensions.IsSameIgnoreCaseAlt(GetExpressionName(), value) && (_parentLibraryDef != null) && HasNamedExpression(_parentLibraryDef, value))
        {
            message = string.Format(ResourceStrings.ErrorDuplicateLogExpressionName(), value);
            return false;
        }

        return true;
    }

    string ILogExpression.DisplayName
    {
        get => GetExpressionName();

        set
        {
            string message = null;
            if (!ValidateName(value, ref message))
            {
                // The API path throws because it has no message channel, unlike the grid
                // validator.
                throw new InvalidOperationException(message);
            }

            SetExpressionName(value);
        }
    }

    DorvetecUnitType ILogExpression.UnitType
    {
        get => UnitTypeMapper.ToApiUnitType(GetUnitType());

        set => SetUnitType(UnitTypeMapper.ToUnitType(value));
    }

    bool ILogExpression.VisibleInEntityGantt
    {
        get => GetGanttDisplayType() == ExpressionGanttDisplayType.EntityGantt;

        // Setting false clears the display type even if the other Gantt kind was chosen.
        set => SetGanttDisplayType(value ? ExpressionGanttDisplayType.EntityGantt : ExpressionGanttDisplayType.None);
    }

    bool ILogExpression.VisibleInResourceGantt
    {
        get => GetGanttDisplayType() == ExpressionGanttDisplayType.ResourceGantt;

        set => SetGanttDisplayType(value ? ExpressionGanttDisplayType.ResourceGantt : ExpressionGanttDisplayType.None);
    }

    #endregion ILogExpression

    /// <summary>
    /// Re-evaluates display, usually because the units have changed.
    /// </summary>
    /// <param name="event"></param>
    public void Refresh(RefreshReason @event)
    {
        // Recompiles on a partial refresh, or when the last compile reported an error, in case
        // references have since resolved.
        if (@event == RefreshReason.Partial ||
            _networkReferencedObjectName != null)
        {
            // Assigning the property to itself forces a recompile with the current text.
            Expression = Expression;
        }
    }

    /// <summary>
    /// Passes a change notification to the compiled expression, if any.
    /// </summary>
    /// <param name="action"></param>
    private void ApplyToExpression(Action<IParentChangeListener> action)
    {
        if (_expression != null)
        {
            // Uncompiled expressions get no notification, because there are no resolved references
            // to update.
            action(ReferenceUpdateFactory.Create(_expression, RecompileExpression, null));
        }
    }

    /// <summary>
    /// Recompiles the expression after a referenced item has changed.
    /// </summary>
    /// <param name="scope"></param>
    private void RecompileExpression(ChangeScope scope)
    {
        // Self-assignment recompiles so renamed or removed references show in the text and the
        // error state.
        Expression = Expression;
    }

    /// <summary>
    /// Invoked when the parameter whose expression is being inspected has changed.
    /// Passes this message to applicable sub-expression processors.
    /// </summary>
    /// <param name="parentParameterElementDefinition">The parameter causing the update</param>
    /// <param name="parentProperty">The property on the parameter that has changed</param>
    public void UpdateForParentObjectPropertyChange(PropertyDefinition parentParameterElementDefinition, ChangeScope parentProperty)
    {
        ApplyToExpression(a => a.UpdateForParentObjectPropertyChange(parentParameterElementDefinition, parentProperty));
    }

    /// <summary>
    /// Invoked when the workflow state that an expression is using has been touched.
    /// Passes this message to applicable sub-expression processors.
    /// </summary>
    /// <param name="parentState">The state causing the update</param>
    /// <param name="parentProperty">The property on the state that has changed</param>
    public void UpdateForParentObjectStateChange(StateVariableDefinition parentState, ChangeScope parentProperty)
    {
        ApplyToExpression(a => a.UpdateForParentObjectStateChange(parentState, parentProperty));
    }

    /// <summary>
    /// Invoked when the code event definition that an expression is using has been touched.
    /// Passes this message to applicable sub-expression processors.
    /// </summary>
    /// <param name="parentEvent">The event causing the update</param>
    /// <param name="parentProperty">The property on the event that has changed</param>
    public void UpdateForParentObjectEventChange(EventDefinition parentEvent, ChangeScope parentProperty)
    {
        ApplyToExpression(a => a.UpdateForParentObjectEventChange(parentEvent, parentProperty));
    }

    /// <summary>
    /// Invoked when the custom element type definition's member that an expression is using has been touched.
    /// Passes this message to applicable sub-expression processors.
    /// </summary>
    /// <param name="parentElement">The member causing the update</param>
    /// <param name="parentProperty">The property on the member that has changed</param>
    public void UpdateForParentObjectMemberElementChange(LogExpressions.ModelElement parentElement, ChangeScope parentProperty)
    {
        ApplyToExpression(a => a.UpdateForParentObjectMemberElementChange(parentElement, parentProperty));
    }

    /// <summary>
    /// Invoked when the list that an expression is using has been touched.
    /// Passes this message to applicable sub-expression processors.
    /// </summary>
    /// <param name="parentList">The list causing the update</param>
    /// <param name="parentProperty">The property on the list that has changed</param>
    public void UpdateForParentObjectListChange(ObjectList parentList, ChangeScope parentProperty)
    {
        ApplyToExpression(a => a.UpdateForParentObjectListChange(parentList, parentProperty));
    }

    /// <summary>
    /// Invoked when a list tuple definition that an expression is using has been touched.
    /// Passes this message to applicable sub-expression processors.
    /// </summary>
    /// <param name="parentList">The list definition causing the update</param>
    /// <param name="parentTuple">The tuple definition causing the update</param>
    /// <param name="parentProperty">The property on the list tuple that has changed</param>
    public void UpdateForParentObjectListTupleChange(ObjectList parentList, TableRow parentTuple, ChangeScope parentProperty)
    {
        ApplyToExpression(a => a.UpdateForParentObjectListTupleChange(parentList, parentTuple, parentProperty));
    }

    /// <summary>
    /// Invoked when the table that an expression is using has been touched.
    /// Passes this message to applicable sub-expression processors.
    /// </summary>
    /// <param name="parentTable">The table causing the update</param>
    /// <param name="parentProperty">The property on the table that has changed</param>
    public void UpdateForParentObjectTableChange(BoundTable parentTable, ChangeScope parentProperty)
    {
        ApplyToExpression(a => a.UpdateForParentObjectTableChange(parentTable, parentProperty));
    }

    /// <summary>
    /// Invoked when the table's column that an expression is using has been touched.
    /// Passes this message to applicable sub-expression processors.
    /// </summary>
    /// <param name="parentTable">The table causing the update</param>
    /// <param name="parentColumn">The column causing the update</param>
    /// <param name="parentProperty">The property on the table's column that has changed</param>
    public void UpdateForParentObjectTableColumnChange(BoundTable parentTable, PropertyDefinition parentColumn, ChangeScope parentProperty)
    {
        ApplyToExpression(a => a.UpdateForParentObjectTableColumnChange(parentTable, parentColumn, parentProperty));
    }

    /// <summary>
    /// Invoked when the table's key that an expression is using has been touched.
    /// Passes this message to applicable sub-expression processors.
    /// </summary>
    /// <param name="parentTable">The table causing the update</param>
    /// <param name="parentKey">The key causing the update</param>
    /// <param name="parentColumn">The column that the key is on</param>
    /// <param name="parentProperty">The property on the table's key that has changed</param>
    public void UpdateForParentObjectTableKeyChange(BoundTable parentTable, TableRow parentKey, PropertyInstance parentColumn, ChangeScope parentProperty)
    {
        ApplyToExpression(a => a.UpdateForParentObjectTableKeyChange(parentTable, parentKey, parentColumn, parentProperty));
    }

    /// <summary>
    /// Invoked when the work schedule that an expression is using has been touched.
    /// Passes this message to applicable sub-expression processors.
    /// </summary>
    /// <param name="parentSchedule">The work schedule causing the update</param>
    /// <param name="parentProperty">The property on the work schedule that has changed</param>
    public void UpdateForParentObjectWorkScheduleChange(CalendarDefinition parentSchedule, ChangeScope parentProperty)
    {
        ApplyToExpression(a => a.UpdateForParentObjectWorkScheduleChange(parentSchedule, parentProperty));
    }

    /// <summary>
    /// Invoked when the day pattern that an expression is using has been touched.
    /// Passes this message to applicable sub-expression processors.
    /// </summary>
    /// <param name="parentDayPattern">The day pattern causing the update</param>
    /// <param name="parentProperty">The property on the day pattern that has changed</param>
    public void UpdateForParentObjectDayPatternChange(DayPattern2 parentDayPattern, ChangeScope parentProperty)
    {
        ApplyToExpression(a => a.UpdateForParentObjectDayPatternChange(parentDayPattern, parentProperty));
    }

    /// <summary>
    /// Invoked when the changeover matrix that an expression is using has been touched.
    /// Passes this message to applicable sub-expression processors.
    /// </summary>
    /// <param name="parentMatrix">The changeover matrix causing the update</param>
    /// <param name="parentProperty">The property on the matrix that has changed</param>
    public void UpdateForParentObjectChangeoverMatrixChange(ChangeoverMatrix parentMatrix, ChangeScope parentProperty)
    {
        ApplyToExpression(a => a.UpdateForParentObjectChangeoverMatrixChange(parentMatrix, parentProperty));
    }

    /// <summary>
    /// Invoked when the lookup table that an expression is using has been touched.
    /// Passes this message to applicable sub-expression processors.
    /// </summary>
    /// <param name="parentLookupTable">The lookup table causing the update</param>
    /// <param name="parentProperty">The property on the lookup table that has changed</param>
    public void UpdateForParentObjectLookupTableChange(LookupTable parentLookupTable, ChangeScope parentProperty)
    {
        ApplyToExpression(a => a.UpdateForParentObjectLookupTableChange(parentLookupTable, parentProperty));
    }

    /// <summary>
    /// Invoked when the rate table that an expression is using has been touched.
    /// Passes this message to applicable sub-expression processors.
    /// </summary>
    /// <param name="parentRateTable">The rate table causing the update</param>
    /// <param name="parentProperty">The property on the rate table that has changed</param>
    public void UpdateForParentObjectRateTableChange(RateTable parentRateTable, ChangeScope parentProperty)
    {
        ApplyToExpression(a => a.UpdateForParentObjectRateTableChange(parentRateTable, parentProperty));
    }

    /// <summary>
    /// Invoked when the neural network model that an expression uses has been touched.
    /// Passes this message to applicable sub-expression processors.
    /// </summary>
    /// <param name="parentNeuralNetwork">The neural network causing the update</param>
    /// <param name="parentProperty">The property on the neural network that has changed</param>
    public void UpdateForParentObjectNeuralNetworkModelChange(NeuralNetworkModel parentNeuralNetwork, ChangeScope parentProperty)
    {
        ApplyToExpression(a => a.UpdateForParentObjectNeuralNetworkModelChange(parentNeuralNetwork, parentProperty));
    }

    /// <summary>
    /// Invoked when the token that an expression uses has been touched.
    /// Passes this message to applicable sub-expression processors.
    /// </summary>
    /// <param name="parentTokenDef">The token definition causing the update</param>
    /// <param name="parentProperty">The property on the token definition that has changed</param>
    public void UpdateForParentObjectTokenDefinitionChange(Definitions.TokenDefinition parentTokenDef, ChangeScope parentProperty)
    {
        ApplyToExpression(a => a.UpdateForParentObjectTokenDefinitionChange(parentTokenDef, parentProperty));
    }

    /// <summary>
    /// Invoked when the library definition that an expression is using has been touched.
    /// Passes this message to applicable sub-expression processors.
    /// </summary>
    /// <param name="parentLibraryDef">The library definition causing the update</param>
    /// <param name="parentProperty">The property on the library definition that has changed</param>
    public void UpdateForParentObjectLibraryDefinitionChange(Storage.ObjectDefinition parentLibraryDef, ChangeScope parentProperty)
    {
        ApplyToExpression(a => a.UpdateForParentObjectLibraryDefinitionChange(parentLibraryDef, parentProperty));
    }

    /// <summary>
    /// Invoked when the transfer point that an expression uses has been touched.
    /// Passes this message to applicable sub-expression processors.
    /// </summary>
    /// <param name="parentTransferPoint">The transfer point causing the update</param>
    /// <param name="parentProperty">The property on the transfer point that has changed</param>
    public void UpdateForParentObjectTransferPointChange(ExternalNodeElement parentTransferPoint, ChangeScope parentProperty)
    {
        ApplyToExpression(a => a.UpdateForParentObjectTransferPointChange(parentTransferPoint, parentProperty));
    }

    /// <summary>
    /// Invoked when the expression function that an expression is using has been touched.
    /// Passes this message to applicable sub-expression processors.
    /// </summary>
    /// <param name="parentExpressionFunction">The expression function causing the update</param>
    /// <param name="parentProperty">The property on the expression function that has changed</param>
    public void UpdateForParentObjectExpressionFunctionChange(ExpressionFunction parentExpressionFunction, ChangeScope parentProperty)
    {
        ApplyToExpression(a => a.UpdateForParentObjectExpressionFunctionChange(parentExpressionFunction, parentProperty));
    }

    /// <summary>
    /// Invoked when the input parameter that an expression is using has been touched.
    /// Passes this message to applicable sub-expression processors.
    /// </summary>
    /// <param name="parentInputParameter">The input parameter causing the update</param>
    /// <param name="parentProperty">The property on the input parameter that has changed</param>
    public void UpdateForParentObjectInputParameterChange(InputParameter parentInputParameter, ChangeScope parentProperty)
    {
        ApplyToExpression(a => a.UpdateForParentObjectInputParameterChange(parentInputParameter, parentProperty));
    }

    /// <summary>
    /// Invoked when the legacy "Function" element that is utilizing an expression's name has been touched.
    /// </summary>
    /// <param name="functionName">The name used by the legacy element definition</param>
    public void UpdateForParentElementFunctionHasDuplicateName(string functionName)
    {
        ApplyToExpression(a => a.UpdateForParentElementFunctionHasDuplicateName(functionName));
    }

    /// <summary>
    /// Invoked to allow a sub-expression to participate in recollected use of the expression by an element associated
    /// with a definition.
    /// passes this to sub-expression processors
    /// </summary>
    /// <param name="referenceCollector"></param>
    public void CollectReferencedObjects(IReferenceCollector referenceCollector)
    {
        ApplyToExpression(a => a.CollectReferencedObjects(referenceCollector));
    }

    /// <summary>
    /// Indicates that the log expression is owned by a library.
    /// </summary>
    /// <param name="libraryDefinition"></param>
    public bool IsOwnedBy(Bindings.ObjectDefinition libraryDefinition)
    {
        // Reference equality: an equal but separate definition does not count as the owner.
        return ReferenceEquals(_parentLibraryDef, libraryDefinition);
    }
}

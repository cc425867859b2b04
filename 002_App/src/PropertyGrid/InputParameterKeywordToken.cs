/*
 * Declares change-notification contracts. IParentChangeListener receives one callback per kind of
 * parent-object member, each with a ChangeScope, plus a full or partial Refresh. Alongside it sit
 * small numbered enums and interfaces for state sources, defaults providers, reference collection
 * and typed expression evaluation.
 */
namespace PropertyGrid;

using Bindings;
using Calendars;
using Definitions;
using Descriptors;
using LogExpressions;
using ModelElements;
using Properties2;
using Recording;
using Storage;
using Tables;
using EventDefinition = Recording.EventDefinition;

internal enum RefreshReason
{
    /// <summary>
    /// Full is 0, so it is the default value of a RefreshReason field.
    /// </summary>
    Full = 0,
    Partial = 1
}

internal interface IParentChangeListener
{
    void Refresh(RefreshReason refreshReason);
    void UpdateForParentObjectPropertyChange(PropertyDefinition property, ChangeScope status);
    void UpdateForParentObjectStateChange(StateVariableDefinition state, ChangeScope status);
    /// <summary>
    /// EventDefinition here means Recording.EventDefinition, through the using alias at the top of
    /// the file.
    /// </summary>
    void UpdateForParentObjectEventChange(EventDefinition eventDefinition, ChangeScope status);
    void UpdateForParentObjectMemberElementChange(ModelElement mprt, ChangeScope status);
    void UpdateForParentObjectListChange(ObjectList list, ChangeScope status);
    void UpdateForParentObjectListTupleChange(ObjectList list, TableRow item, ChangeScope status);
    void UpdateForParentObjectTableChange(BoundTable table, ChangeScope status);
    void UpdateForParentObjectTableColumnChange(BoundTable table, PropertyDefinition column, ChangeScope status);
    void UpdateForParentObjectTableKeyChange(BoundTable table, TableRow rowElement, PropertyInstance keyProperty, ChangeScope status);
    void UpdateForParentObjectWorkScheduleChange(CalendarDefinition workSchedule, ChangeScope status);
    void UpdateForParentObjectDayPatternChange(DayPattern2 dayPattern, ChangeScope status);
    void UpdateForParentObjectChangeoverMatrixChange(ChangeoverMatrix matrix, ChangeScope status);
    void UpdateForParentObjectLookupTableChange(LookupTable table, ChangeScope status);
    void UpdateForParentObjectRateTableChange(RateTable table, ChangeScope status);
    void UpdateForParentObjectNeuralNetworkModelChange(NeuralNetworkModel model, ChangeScope status);
    void UpdateForParentObjectTokenDefinitionChange(TokenDefinition definition, ChangeScope status);
    void UpdateForParentObjectTransferPointChange(ExternalNodeElement transferPoint, ChangeScope status);
    void UpdateForParentObjectExpressionFunctionChange(ExpressionFunction function, ChangeScope status);
    void UpdateForParentObjectInputParameterChange(InputParameter parameter, ChangeScope status);
    /// <summary>
    /// This is the only callback without a ChangeScope; it takes just the parent's name as a
    /// string.
    /// </summary>
    void UpdateForParentElementFunctionHasDuplicateName(string parentName);
    void UpdateForParentObjectLibraryDefinitionChange(Storage.ObjectDefinition definition, ChangeScope status);
    /// <summary>
    /// Takes an IReferenceCollector, whose single method ObjectReferenced accepts a
    /// Storage.ObjectDefinition.
    /// </summary>
    void CollectReferencedObjects(IReferenceCollector collector);
}

internal enum ChangeScope
{
    Scope0 = 0,
    Scope1 = 1,
    Scope2 = 2
}

internal enum ListOperationKind : int
{
    Operation0 = 0,
    Operation1 = 1,
    Operation2 = 2
}

/// <summary>
/// Values start at 1, so a default PriorityTier holds 0, which matches no named member.
/// </summary>
internal enum PriorityTier : int
{
    Tier1 = 1,
    Tier2 = 2,
    Tier3 = 3
}

internal interface IStateSource
{
    int GetPreviousStateValue();
    int GetCurrentStateValue();
    string GetPreviousStateName();
    string GetCurrentStateName();

    /// <summary>
    /// Uses a plain EventHandler with no state in its arguments, so handlers read the previous and
    /// current values through the getters above.
    /// </summary>
    event System.EventHandler StateChanged;
}

internal interface IDefaultsProvider
{
    void LoadDefaultsFromInstance(IExportContext2 instance);
    /// <summary>
    /// Returns an object, so callers should use the returned defaults rather than assume the one
    /// passed in was changed in place.
    /// </summary>
    object UpdateDefaultsFromInstance(IExportContext2 instance, object defaults);
}

internal interface IReferenceCollector
{
    void ObjectReferenced(Storage.ObjectDefinition definition);
}

/// <summary>
/// Returns object, so callers cast the result; the IStatisticsSettings argument is passed to every
/// evaluation.
/// </summary>
internal interface IExpressionEvaluator<A>
{
    object GetExpressionValue(A value, IStatisticsSettings locale);
}

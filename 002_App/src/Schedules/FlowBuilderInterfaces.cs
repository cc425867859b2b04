/*
 * Declares fluent builders for assembling a process from steps, plus search, interval and
 * step-context types. Each IFlowBuilder step method returns the builder, so calls chain, while
 * GoTo and End return void and end the chain. IFlowSequenceBuilder mirrors it, but its End returns
 * the built ProcessElement, and it adds a Create overload with a limit. IBeginStepProvider.Begin
 * is where a sequence starts, and IStepFactory turns a ProcessElement into a StepContext.
 */
namespace Schedules;

using App.Experiments;
using Calendars;
using Definitions;
using Dorvetec.DorvetecEnums;
using Storage;

/// <summary>
/// The connectors on either side of a step, stored in StepContext.Endpoints.
/// </summary>
internal struct StepEndpoints
{
    public ModelElements.Connector Origin;
    public ModelElements.Connector Destination;
}

internal interface IStepFactory
{
    StepContext CreateAndInitStep(ProcessElement p, MergeLabelResolver context);
}

internal interface IFlowBuilder
{
    /// <summary>
    /// T must derive from SeededDefinitionBase&lt;V&gt;, and V must be a SingletonStepDefinition of
    /// itself, so each step type names its own definition type.
    /// </summary>
    IFlowBuilder Step<T, V>()
        where T : SeededDefinitionBase<V>
        where V : SingletonStepDefinition<V>;
    /// <summary>
    /// Same as the parameterless form, but init receives the typed step before chaining continues.
    /// </summary>
    IFlowBuilder Step<T, V>(System.Action<T> init) where T : SeededDefinitionBase<V>
        where V : SingletonStepDefinition<V>;

    /// <summary>
    /// init receives a BranchBuilder, and the call returns this builder so the main path continues.
    /// </summary>
    IFlowBuilder BranchTo(System.Action<BranchBuilder> init);
    IFlowBuilder Label(string label);
    /// <summary>
    /// Targets a label by the same string passed to Label; it returns void, so nothing can be
    /// chained after it.
    /// </summary>
    void GoTo(string label);
    void End();

    IFlowBuilder Decide(string expression);
    IFlowBuilder Assign(string stateVariableName, string newValue);
    /// <summary>
    /// Overload that adds an int priority to the assignment.
    /// </summary>
    IFlowBuilder Assign(string stateVariableName, string newValue, int priority);
    IFlowBuilder Delay(string duration);
    IFlowBuilder DelayUntil(string until);

    IFlowBuilder Create(string numberToCreate);
    IFlowBuilder Destroy();
    IFlowBuilder Destroy(string objectReference);
    IFlowBuilder DestroyParent();

    IFlowBuilder SetNode(string nodeAddress);
    IFlowBuilder SetNode(string objectReference, string nodeAddress);
    IFlowBuilder SetNodeById(string idInteger);
    IFlowBuilder SetNodeByCondition(string expression);
    IFlowBuilder SetNodeBySequence();

    /// <summary>
    /// Only the table name is required: the object type defaults to AssociatedObject and both name
    /// arguments to null. SetRow below instead needs the key expression as its second argument.
    /// </summary>
    IFlowBuilder AddRow(string tableName, SetTableObjectType objectType = SetTableObjectType.AssociatedObject, string objectOrElementName = null,
        string keyColumnExpressionValue = null);
    IFlowBuilder SetRow(string tableName, string keyColumnExpressionValue,
        SetTableObjectType objectType = SetTableObjectType.AssociatedObject, string objectOrElementName = null);
    IFlowBuilder RemoveRows(string tableName, RemoveRowsType type = RemoveRowsType.All,
        RemoveRowsObjectType objectType = RemoveRowsObjectType.AssociatedObject, string objectOrElementName = null);

    IFlowBuilder EndTransfer();
    /// <summary>
    /// With one trailing string, the call binds to this overload and sets toName; with two strings,
    /// it binds to the next overload as fromName then toName.
    /// </summary>
    IFlowBuilder Transfer(TransferFromType fromType, TransferToType toType, string toName = null);
    IFlowBuilder Transfer(TransferFromType fromType, TransferToType toType, string fromName, string toName);

    IFlowBuilder Execute(string when);
    IFlowBuilder ExecuteWithoutWait(string executeCommand);
    IFlowBuilder Fire(string fireEvent);
    IFlowBuilder Wait(string waitUntil);

    IFlowBuilder Seize(OwnerType owner, ObjectSeizeType objectType, string what);
    IFlowBuilder Release(OwnerType owner, ObjectSeizeType objectType, string what);

    /// <summary>
    /// category is a nullable int, so leaving it out passes null, not 0.
    /// </summary>
    IFlowBuilder Tally(string name, string value, int? category = null, string numberOfObservations = null);
    IFlowBuilder TallyTimeBetween(string name, string numberOfObservations = null);
}

internal interface IBeginStepProvider
{
    /// <summary>
    /// Entry point for a sequence: calls start from Begin and finish with IFlowSequenceBuilder.End.
    /// </summary>
    IFlowSequenceBuilder Begin { get; }
}

internal interface IFlowSequenceBuilder
{
    IFlowSequenceBuilder Step<T, V>()
        where T : SeededDefinitionBase<V>
        where V : SingletonStepDefinition<V>;
    IFlowSequenceBuilder Step<T, V>(System.Action<T> init) where T : SeededDefinitionBase<V>
        where V : SingletonStepDefinition<V>;

    IFlowSequenceBuilder BranchTo(System.Action<BranchBuilder> init);
    IFlowSequenceBuilder Label(string label);
    /// <summary>
    /// Unlike IFlowBuilder.End, this End returns the built ProcessElement.
    /// </summary>
    ProcessElement End();

    IFlowSequenceBuilder Decide(string expression);
    IFlowSequenceBuilder Assign(string stateVariableName, string newValue);
    IFlowSequenceBuilder Assign(string stateVariableName, string newValue, int priority);
    IFlowSequenceBuilder Delay(string duration);
    IFlowSequenceBuilder DelayUntil(string until);

    IFlowSequenceBuilder Create(string numberToCreate);
    /// <summary>
    /// Only the sequence builder offers this Create overload with an int limit.
    /// </summary>
    IFlowSequenceBuilder Create(string numberToCreate, int limit);
    IFlowSequenceBuilder Destroy();
    IFlowSequenceBuilder Destroy(string objectReference);
    IFlowSequenceBuilder DestroyParent();

    IFlowSequenceBuilder SetNode(string nodeAddress);
    IFlowSequenceBuilder SetNode(string objectReference, string nodeAddress);
    IFlowSequenceBuilder SetNodeById(string idInteger);
    IFlowSequenceBuilder SetNodeByCondition(string expression);
    IFlowSequenceBuilder SetNodeBySequence();

    IFlowSequenceBuilder AddRow(string tableName, SetTableObjectType objectType = SetTableObjectType.AssociatedObject, string objectOrElementName = null,
        string keyColumnExpressionValue = null);
    IFlowSequenceBuilder SetRow(string tableName, string keyColumnExpressionValue,
        SetTableObjectType objectType = SetTableObjectType.AssociatedObject, string objectOrElementName = null);
    IFlowSequenceBuilder RemoveRows(string tableName, RemoveRowsType type = RemoveRowsType.All,
        RemoveRowsObjectType objectType = RemoveRowsObjectType.AssociatedObject, string objectOrElementName = null);

    IFlowSequenceBuilder EndTransfer();
    IFlowSequenceBuilder Transfer(TransferFromType fromType, TransferToType toType, string toName = null);
    IFlowSequenceBuilder Transfer(TransferFromType fromType, TransferToType toType, string fromName, string toName);
    
    IFlowSequenceBuilder Execute(string when);
    IFlowSequenceBuilder ExecuteWithoutWait(string executeCommand);
    IFlowSequenceBuilder Fire(string fireEvent);
    IFlowSequenceBuilder Wait(string waitUntil);

    IFlowSequenceBuilder Seize(OwnerType owner, ObjectSeizeType objectType, string what);
    IFlowSequenceBuilder Release(OwnerType owner, ObjectSeizeType objectType, string what);

    IFlowSequenceBuilder Tally(string name, string value, int? category = null, string numberOfObservations = null);
    IFlowSequenceBuilder TallyTimeBetween(string name, string numberOfObservations = null);
}

internal interface ISearchItemReceiver
{
    void SetSearchItem(ISearchableItem source, object objectToSearch, ModelSession errorReporter);
}

internal interface ISearchableItem
{
    string ProjectItemName();
    string ItemName();
    string ItemTypeName();

    string GetNameForKey(object key);
    string GetDisplayNameForKey(object key);
    string SearchableValueFor(object value);

    /// <summary>
    /// Takes the receiver whose SetSearchItem accepts a searchable item, the object to search and a
    /// ModelSession passed as errorReporter.
    /// </summary>
    void SubmitToSearch(ISearchItemReceiver callback, ModelSession errorReporter);
}

/// <summary>
/// Start and End bound an interval. GetValue and GetCostMultiplier are evaluated against a token
/// run space and an object run space, so the results can vary between entities.
/// </summary>
internal interface IIntervalValue
{
    System.DateTime Start { get; }
    System.DateTime End { get; }

    double GetValue(ExecutionContext tokenRunSpace, ObjectRunSpace associatedObjectRunSpace);
    double GetCostMultiplier(ExecutionContext tokenRunSpace, ObjectRunSpace associatedObjectRunSpace);
}

internal enum SeizeMode : int
{
    Mode0 = 0,
    Mode1 = 1,
    Mode2 = 2
}

/// <summary>
/// The DisplayName attributes supply the labels that ComponentModel-aware views show for each
/// property, and INotifyPropertyChanged lets a bound view refresh when a value changes.
/// </summary>
internal interface ISearchableEntry : System.ComponentModel.INotifyPropertyChanged
{
    [System.ComponentModel.DisplayName("Value")]
    string DisplayValue { get; }
    [System.ComponentModel.DisplayName("Property")]
    string DisplayProperty { get; }
    [System.ComponentModel.DisplayName("Item Name")]
    string DisplayItemName { get; }
    [System.ComponentModel.DisplayName("Item Type")]
    string DisplayItemType { get; }
    [System.ComponentModel.DisplayName("Project Item")]
    string DisplayProjectItem { get; }

    ISearchableItem GetSearchableObject();
    string GetKeyName();
}

/// <summary>
/// The value IStepFactory.CreateAndInitStep returns: the step's definition, its two connectors and
/// its label.
/// </summary>
internal struct StepContext
{
    public LogExpressions.EntryPointPropertyInstance Definition;
    public StepEndpoints Endpoints;
    public string Label;
}

/// <summary>
/// ElapsedValue is a plain double, while StartTime and EndTime are TimeSpans; SampleCount is an int
/// count.
/// </summary>
internal struct TimingRecord
{
    public double ElapsedValue;
    public System.TimeSpan StartTime;
    public System.TimeSpan EndTime;
    public int SampleCount;
}

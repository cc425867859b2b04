/*
 * Declares shared enumerations and interfaces across several namespaces: entity locations and
 * transitions, expression result kinds, list, schedule and table kinds, queue and
 * interface-process names, chart and display settings, and rendering contracts. Nothing here runs;
 * members count up from the first unless given explicit values. All enums except
 * StatusChartBarType and StatusChartPieType name a zero member, so default(T) lands on a named
 * value. The status chart bar, pie and plot enums reuse the numbers of StatusChartType, so an
 * integer cast between them lands on the like-named member.
 */
namespace Dorvetec
{
    /// <summary>
    /// Values count up from None = 0, so TransferringToFreeSpace is 1 and Destroying is 8, and None
    /// is what an unassigned field holds. Inserting a member before Destroying renumbers it and
    /// every later member, which changes any value stored or compared as an integer.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum EntityLocationTransitionState
    {
        None = 0,
        TransferringToFreeSpace,
        FlowingThroughRegulator,
        WaitingToTransferToNode,
        WaitingToTransferToStation,
        WaitingToTransferToLink,
        WaitingToTransferToBatchMembersQueue,
        WaitingToFlowThroughRegulator,
        Destroying,
    }
    /// <summary>
    /// None = 0 is the default and the other seven run 1 to 7, ending with Container. The numbers
    /// differ from the similarly named WaitingToTransferTo members of
    /// EntityLocationTransitionState: Node is 2 here, while WaitingToTransferToNode is 3 there.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum EntityLocationType
    {
        None = 0,
        FreeSpace,
        Node,
        Station,
        Link,
        EndOfLink,
        BatchMembersQueue,
        Container,
    }
    /// <summary>
    /// PrimaryExit is 0 and so the default, and MidAlternate is 3. There is no None member, so zero
    /// already means the primary exit, and casting StepExitType.Main (1) here would give
    /// FirstAlternate.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum ExitLocation
    {
        PrimaryExit = 0,
        FirstAlternate,
        SecondAlternate,
        MidAlternate,
    }
    /// <summary>
    /// Seventeen members numbered 0 to 16 in source order: Number is 0, Nothing is 8, Any is 9 and
    /// ResourceSeizureReference is 16. Because Number is the zero value, an unset result type reads
    /// as Number, not Nothing.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum ExpressionResultType
    {
        Number = 0,
        String,
        ElementReference,
        Location,
        ListReference,
        ScheduleReference,
        TaskReference,
        StockReplenishmentOrderReference,
        Nothing,
        Any,
        TableOrRepeatGroupOrImplicitRowReference,
        ExplicitRowReference,
        StockRequirementReference,
        StorageStockReservationReference,
        InventoryStockReservationReference,
        ResourceReservationReference,
        ResourceSeizureReference,
    }
    /// <summary>
    /// IsReadOnly is declared apart from the IsReadOnly that ListData already carries through
    /// IList, so the two can disagree unless an implementation ties them together.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] internal interface IHasListData
    {
        global::System.ComponentModel.IBindingList ListData { get; }
        bool IsReadOnly { get; }
    }
    /// <summary>
    /// CanRenameTo takes failureReason by ref, so callers must assign the variable before the call
    /// and then read whatever reason the implementation writes back. Rename returns nothing, so it
    /// gives no outcome of its own.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] interface IItemDescriptor
    {
        object Item { get; }
        string Name { get; }
        string Group { get; }
        int GroupImportance { get; }
        string DisplayName { get; }
        string Description { get; }
        string ObjectType { get; }
        string Category { get; }
        int IconIndex { get; }
        int StateIconIndex { get; }
        global::System.Drawing.Image Icon { get; }
        string Summary { get; }
        void Rename(string newName);
        bool CanRenameTo(string newName, ref string failureReason);
    }
    // this interface provides the ability to remove items and restore items
    // from/to a list.  The call to RestoreItemAt() should be in reverse order
    // of the call(s) to GetRestoreHandleForRemovalOfItemAt() such that we
    // meet a stack-like behavior for the handles.
    [System.Reflection.Obfuscation(Exclude = true)] interface IListWithRestorableItems
    {
        /// <summary>
        /// The returned handle is opaque to callers and is handed back as restoreHandle to
        /// RestoreItemAt, together with the index and the removed item.
        /// </summary>
        object GetRestoreHandleForRemovalOfItemAt(int index);
        void RestoreItemAt(int index, object item, object restoreHandle);
    }
    /// <summary>
    /// RowNumbersAreZeroBased is exposed separately from IsANumberedList, and the interface itself
    /// does not tie the two together.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] interface IMayBeANumberedList
    {
        bool IsANumberedList { get; }
        bool RowNumbersAreZeroBased { get; }
    }
    /// <summary>
    /// The DisplayName attributes give descriptor-based views a caption equal to each property
    /// name. Type and Color carry none, so such views fall back to their plain property names.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] interface ITraceInfo
    {
        [global::System.ComponentModel.DisplayName("DateTime")]
        global::System.DateTime DateTime { get; }

        [global::System.ComponentModel.DisplayName("Time")]
        double Time { get; }

        [global::System.ComponentModel.DisplayName("Entity")]
        string Entity { get; }

        [global::System.ComponentModel.DisplayName("Object")]
        string Object { get; }

        [global::System.ComponentModel.DisplayName("Process")]
        string Process { get; }

        [global::System.ComponentModel.DisplayName("Token")]
        int Token { get; }

        [global::System.ComponentModel.DisplayName("Step")]
        string Step { get; }

        [global::System.ComponentModel.DisplayName("Action")]
        string Action { get; }

        [global::System.ComponentModel.DisplayName("StepUniqueID")]
        int StepUniqueID { get; }

        global::Xml.ArchiveFormat Type { get; }

        global::System.Drawing.Color Color { get; }
    }
    /// <summary>
    /// Default is 0, so a value never set reads as Default rather than PipeFlow.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum LinkFlowConstraintMode
    {
        Default = 0,
        PipeFlow
    }
    /// <summary>
    /// String is 0 and the default, and Object, declared last, is 3.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    enum ListType
    {
        String = 0,
        Node,
        Transporter,
        Object,
    }
    /// <summary>
    /// None = 0 is the default, followed by Reset 1, Step 2, Run 3 and FastForward 4.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum ModelLoadAction
    {
        None = 0,
        Reset,
        Step,
        Run,
        FastForward
    }
    /// <summary>
    /// Object = 0 is the default and Node is 6; only the declaration order fixes each value.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    enum ObjectClass
    {
        Object = 0,
        Fixed,
        Entity,
        Transporter,
        Link,
        Agent,
        Node
    }
    /// <summary>
    /// RunInitialization is 0, so an unassigned reason reads as RunInitialization rather than
    /// CreateStep.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum ObjectCreationReason
    {
        RunInitialization = 0,
        CreateStep,
        RegulatorElement,
    }
    /// <summary>
    /// Eighteen members numbered 0 to 17. The zero value and default is list, not none, which sits
    /// last at 17, so an unset feel reads as list.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum PropertyGridFeel
    {
        list = 0,
        editlist,
        editlistWithAutoComplete,
        button,
        buttonedit,
        buttoneditlist,
        edit,
        editWithAutoComplete,
        editWithAutoCompleteNoForeignEntries,
        editWithAutoCompleteJustForExperimentResponses,
        editWithAutoCompleteJustForStatusObjects,
        editWithCheckBox,
        multilineedit,
        credentialEdit,
        dateTime,
        date,
        color,
        none
    }
    /// <summary>
    /// Main is 0. ActivityTime is 6 here but 8 in TableType, so a cast between the two enums does
    /// not map like-named members.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum PropertyGroupClass
    {
        Main = 0,
        DataSet,
        List,
        Schedule,
        Function,
        Experiment,
        ActivityTime,
    }
    /// <summary>
    /// FrontToBack is 0 and the default order; BackToFront is 1.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    enum QueueOrder
    {
        FrontToBack = 0,
        BackToFront
    }
    /// <summary>
    /// Fixed is 0 and the default spacing; Vertices is 1.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    enum QueueSpacing
    {
        Fixed = 0,
        Vertices
    }
    /// <summary>
    /// The four Work members (0 to 3) and four Pattern members (4 to 7) follow the same Day, Week,
    /// Cycle, Exceptions order. So each Pattern value is its Work counterpart plus 4, for example
    /// WorkCycle 2 and PatternCycle 6.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    enum ScheduleTableType
    {
        WorkDay = 0,
        WorkWeek,
        WorkCycle,
        WorkExceptions,
        PatternDay,
        PatternWeek,
        PatternCycle,
        PatternExceptions,
    }
    /// <summary>
    /// CapacitySchedule = 0 is the default; UnitCapacitySchedule is 1.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum ScheduleType
    {
        CapacitySchedule = 0,
        UnitCapacitySchedule,
    }
    /// <summary>
    /// Terminating is 0, so an unset value reads as Terminating rather than SteadyState.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    enum SystemType
    {
        Terminating = 0,
        SteadyState
    }
    /// <summary>
    /// DataTable = 0 is the default, and the nine members run to ActivityTime at 8.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum TableType
    {
        DataTable = 0,
        JobTable,
        SequenceTable,
        MaterialArrivalTable,
        ListTable,
        FunctionTable,
        ExperimentTable,
        ScheduleTable,
        ActivityTime,
    }
    /// <summary>
    /// LeadingEdge is 0 and the default; TrailingEdge is 1.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    enum TravelerEdgeType
    {
        LeadingEdge = 0,
        TrailingEdge
    }
    /// <summary>
    /// Values rise in declaration order: Disabled 0, OnlyToTrace 1, ShowPopup 2 and
    /// ReportAsRuntimeError 3. Because Disabled is zero, an unset level reads as disabled.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum WarningNotificationLevel
    {
        Disabled = 0,
        OnlyToTrace,
        ShowPopup,
        ReportAsRuntimeError
    }
}
namespace Dorvetec.Containers
{
    /// <summary>
    /// WithinBounds is 0, so an unassigned result reads as within bounds; NoValue is a separate
    /// member at 3, not the default.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum BoundsType
    {
        WithinBounds = 0,
        AboveBounds,
        BelowBounds,
        NoValue
    }
    /// <summary>
    /// WhenTrue = 0 is the default; WhenChanged is 1.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum BreakpointExpressionEvaluation
    {
        WhenTrue = 0,
        WhenChanged
    }
    /// <summary>
    /// Always is 0, so an unset condition reads as Always; EqualTo is 1 and AtLeast is 2.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum BreakpointHitCountCondition
    {
        Always = 0,
        EqualTo,
        AtLeast
    }
    /// <summary>
    /// OnVisitingNode = 0 is the default and OnEnteredFreeSpace, declared last, is 4.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    enum EntityInterfaceProcess
    {
        OnVisitingNode = 0,
        OnEvaluatingRide,
        OnEvaluatingMoveRequest,
        OnMoveRequestAccepted,
        OnEnteredFreeSpace,
    }
    /// <summary>
    /// Extending IComparable of its own type lets sorting code call CompareTo directly without a
    /// separate comparer. Each statistic comes twice, as a double and as a decimal ForDisplay form,
    /// and StatisticType and TimePeriod have string ForDisplay forms.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal interface IStatisticsReturnValueSummary
        : global::System.IComparable<IStatisticsReturnValueSummary>
    {
        string ScenarioName { get; }
        string ObjectType { get; }
        string ObjectName { get; }
        string DisplayName { get; }
        string DataSource { get; }
        string TimePeriod { get; }
        string StatisticCategory { get; }
        string StatisticType { get; }
        string DataItem { get; }
        double Average { get; }
        double Minimum { get; }
        double Maximum { get; }
        double HalfWidth { get; }
        double StandardDeviation { get; }
        string StatisticTypeForDisplay { get; }
        string TimePeriodForDisplay { get; }
        decimal AverageForDisplay { get; }
        decimal MinimumForDisplay { get; }
        decimal MaximumForDisplay { get; }
        decimal HalfWidthForDisplay { get; }
        decimal StandardDeviationForDisplay { get; }
    }
    /// <summary>
    /// Always is 0 and so the default. IExternalObject exposes a value of this type as
    /// ObjectDefinitionLibraryVisibility.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum LibraryVisibility
    {
        Always = 0,
        Never,
        Deprecated
    }
    /// <summary>
    /// Seven members, from OnEntered 0 to OnTurnedAround 6.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    enum LinkInterfaceProcess
    {
        OnEntered = 0,
        OnExited,
        OnReachedEnd,
        OnCollided,
        OnCollisionCleared,
        OnTrailingEdgeEntered,
        OnTurnedAround,
    }
    /// <summary>
    /// OnEntered and OnExited are 0 and 1 here and in LinkInterfaceProcess, but later members
    /// differ, so a cast between the two enums lines up only for those two.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    enum NodeInterfaceProcess
    {
        OnEntered = 0,
        OnExited,
        OnEnteredToAssociatedObject,
        OnEnteredFromAssociatedObject,
        OnEnteredParking,
        OnExitedParking,
    }
    /// <summary>
    /// Diamond is 0 and the default; FlowRegulator is 1.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    enum NodeShapeType
    {
        Diamond = 0,
        FlowRegulator,
    }
    /// <summary>
    /// Eleven members, from OnRunInitialized 0 to OnNewSeizeRequest 10.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    enum ObjectInterfaceProcess
    {
        OnRunInitialized = 0,
        OnCreated,
        OnDestroying,
        OnCapacityAllocated,
        OnCapacityReleased,
        OnEvaluatingSeizeRequest,
        OnCapacityChanged,
        OnRunEnding,
        OnRunWarmUpEnding,
        OnCapacityReservationCancelled,
        OnNewSeizeRequest,
    }
    /// <summary>
    /// Undefined = 0 is the default, and the eighteen queue kinds follow as 1 to 18, ending with
    /// PathPlannerRequestQueue.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum QueueStateType
    {
        Undefined = 0,
        ResourceAllocationQueue,
        MaterialAllocationQueue,
        StationEntryQueue,
        LinkEntryQueue,
        NodeEntryQueue,
        NodeRidePickupQueue,
        EntityVisitRequestQueue,
        NetworkVisitRequestQueue,
        RoutingGroupRouteRequestQueue,
        BatchLogicParentQueue,
        BatchLogicMemberQueue,
        StorageQueue,
        RegulatorFlowRequestQueue,
        EntityBatchMembersQueue,
        StationContentsQueue,
        LinkContentsQueue,
        ContainerContentsQueue,
        PathPlannerRequestQueue,
    }
    /// <summary>
    /// None = 0 stands for no exit, so Main is 1, Alternate 2 and SecondAlternate 3. This is offset
    /// by one from ExitLocation, where the primary exit is 0.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum StepExitType
    {
        None = 0,
        Main,
        Alternate,
        SecondAlternate
    }
    /// <summary>
    /// Default = 0, so an unset level reads as Default instead of Always or Never.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum StepTraceLevel
    {
        Default = 0,
        Always,
        Never
    }
    /// <summary>
    /// Percent is 0 and the default; Total is 1.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum TableTargetPerformanceSummaryStatistics
    {
        Percent = 0,
        Total
    }
    /// <summary>
    /// Seven members, from OnRiderReservationAccepted 0 to OnRiderUnloaded 6.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum TransporterInterfaceProcess
    {
        OnRiderReservationAccepted = 0,
        OnEvaluatingRiderReservation,
        OnEvaluatingRiderAtPickup,
        OnRiderLoading,
        OnRiderUnloading,
        OnRiderLoaded,
        OnRiderUnloaded,
    }
}
namespace Dorvetec.Containers.Instructions
{
    /// <summary>
    /// String = 0 is the default, and the eight members run to Stock at 7.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum NamedInstructionNamespace
    {
        String = 0,
        Math,
        Random,
        Run,
        Color,
        DateTime,
        LocationAt,
        Stock
    }
}
namespace Dorvetec.Engine.Expressions.Instructions
{
    /// <summary>
    /// Exact is 0 and the default; Approximate is 1 and Warn is 2.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum FloatingPointComparisonMode
    {
        Exact = 0,
        Approximate,
        Warn
    }
    /// <summary>
    /// Six operators numbered 0 to 5 in declaration order. Equal is 0, so an unset operator reads
    /// as Equal.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum FloatingPointComparisonOperatorType
    {
        Equal = 0,
        NotEqual,
        LessThan,
        GreaterThan,
        LessThanOrEqual,
        GreaterThanOrEqual
    }
}
namespace Dorvetec.Engine.Libraries
{
    /// <summary>
    /// ObjectDefinitionUniqueID, ObjectDefinitionIncrementalVersion and
    /// ObjectDefinitionLibraryVisibility are members in their own right beside ObjectDefinition, so
    /// callers can read them without going through the definition object.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal interface IExternalObject
    {
        string Name { get; }
        string Description { get; }
        global::System.Drawing.Image Icon { get; }
        global::Storage.ObjectDefinition ObjectDefinition { get; }
        global::System.Guid ObjectDefinitionUniqueID { get; }
        int ObjectDefinitionIncrementalVersion { get; }
        Dorvetec.Containers.LibraryVisibility ObjectDefinitionLibraryVisibility { get; }
        bool Available { get; }
        string DragDropID { get; }
    }
}
namespace Dorvetec.Engine.LibraryObjectUpdating
{
    /// <summary>
    /// Equal is 0 and NotEqual 1. There are only two members here, against six in
    /// FloatingPointComparisonOperatorType.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum PropertyValueComparisonOperator
    {
        Equal = 0,
        NotEqual
    }
}
namespace Dorvetec.Engine.Materials.Inventory
{
    /// <summary>
    /// Unrestricted is 0, so an unset restriction reads as Unrestricted.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum AllocationRestrictionType
    {
        Unrestricted = 0,
        RestrictedToReserved,
    }
    /// <summary>
    /// Never is 0, so an unset value reads as Never; Always is 1 and Conditional is 2.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum AllowPartialAllocationType
    {
        Never = 0,
        Always,
        Conditional,
    }
}
namespace Dorvetec.Engine.Materials.Storage
{
    /// <summary>
    /// Putaway is 0 and the default; Removal is 1.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum StockReservationType
    {
        Putaway = 0,
        Removal
    }
}
namespace Dorvetec.Engine.NeuralNetworks
{
    /// <summary>
    /// Identity is 0 and Tanh 1 here, but 2 and 3 in OnnxOpType, so the two enums do not convert
    /// into each other by value.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum ActivationFunctionType
    {
        Identity = 0,
        Tanh,
    }
    /// <summary>
    /// Add is 0 and MatMul 1, which pushes Identity and Tanh to 2 and 3.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum OnnxOpType
    {
        Add = 0,
        MatMul,
        Identity,
        Tanh,
    }
    /// <summary>
    /// Adam is 0 and the default; SGDM is 1.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum OptimizerType
    {
        Adam = 0,
        SGDM,
    }
}
namespace Dorvetec.Engine.Resources
{
    /// <summary>
    /// Specific = 0 is the default; All is 1 and Deficient is 2.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum QuantityType
    {
        Specific = 0,
        All,
        Deficient
    }
    /// <summary>
    /// Starved is 0, so an unassigned state reads as Starved; OffShift is 4.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum ResourceAutoState
    {
        Starved = 0,
        Busy,
        Blocked,
        Failed,
        OffShift
    }
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum ResourceUtilizationType
    {
        NotUtilized = 0,
        Utilized
    }
}
namespace Dorvetec.Engine.Statistics
{
    /// <summary>
    /// Unspecified = 0 is the default reason.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum RecordStateSnapshotReason
    {
        Unspecified = 0,
        ValueOrParameterChanged,
        AccelerationDurationEnded,
    }
}
namespace Dorvetec.Engine.Tables
{
    /// <summary>
    /// Never is 0, so an unset option keeps no values; OnRunRestart is 2.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    enum KeepValuesBetweenRunsOption
    {
        Never = 0,
        Always,
        OnRunRestart
    }
    /// <summary>
    /// SameAsRun is 0 and the default; Specific is 1.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum TableStartTimeType
    {
        SameAsRun = 0,
        Specific
    }
}
namespace Dorvetec.Engine.TaskSequences
{
    /// <summary>
    /// Inactive = 0 is the default, and the states run through to Finished 5 and Cancelled 6.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum TaskState
    {
        Inactive = 0,
        NotReady,
        Executing,
        Suspended,
        Constrained,
        Finished,
        Cancelled
    }
}
namespace Dorvetec.Nodes
{
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum NodeOccupancyChangeType
    {
        EnteredNode = 0,
        ExitedNode
    }
}
namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// Private is 0, so an unset scope reads as Private.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum ElementScope
    {
        Private = 0,
        Public
    }
    /// <summary>
    /// Every member has an explicit value, so reordering these lines would not change the numbers.
    /// None 0 is the default and DateTime is 5.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum NumericDataType
    {
        None = 0,
        Real = 1,
        Integer = 2,
        Boolean = 3,
        List = 4,
        DateTime = 5
    }
}
namespace EvlaRex
{
    /// <summary>
    /// None = 0 is the default, and the members run to Year at 5.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum Aggregation
    {
        None = 0,
        Hour,
        Day,
        MonthWithYear,
        QuarterWithYear,
        Year
    }
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum DataSourceType
    {
        Table = 0,
        ListState,
        QueueState
    }
    /// <summary>
    /// Explicit values 0 to 2, with None as the default.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum DefaultAnimationAction
    {
        None = 0,
        Moving = 1,
        MovingAndIdle = 2,
    }
    /// <summary>
    /// Explicit values: Top 0, which is also the default, Ortho 1 and Perspective 2.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum DisplayOrientation
    {
        Top = 0,
        Ortho = 1,
        Perspective = 2
    }
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum EntityDrawType
    {
        Single = 0,
        Segmented = 1
    }
    /// <summary>
    /// Solid = 0 is the default. IShapeRenderer.DrawPolyline takes this type as its lineStyle
    /// argument.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum LineStyle
    {
        Solid = 0,
        Dot = 1,
        Dash = 2
    }
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum LinkSegmentTransitionType
    {
        Smooth = 0,
        Immediate = 1,
    }
    /// <summary>
    /// Merge is 0 and None is 1, so the default is Merge, not None.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum NodeLinkMergeType
    {
        Merge = 0,
        None = 1,
    }
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum RichLabelDefaultFont
    {
        Proportional = 0,
        Monospaced = 1,
    }
    /// <summary>
    /// None = 0 is the default; Dynamic is 3.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum SkyType
    {
        None = 0,
        Static,
        StaticNoFloor,
        Dynamic
    }
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum StackedBarFloorDisplayType
    {
        None = 0,
        Left,
        Right,
    }
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum StackedBarScaleType
    {
        None = 0,
        Volume,
    }
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum StackedBarShape
    {
        Rectangle = 0,
        Ellipse,
    }
    /// <summary>
    /// Container is 0 and the default; StorageArea is 4.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum StackedBarType
    {
        Container = 0,
        Queue,
        Expressions,
        StorageBin,
        StorageArea,
    }
    /// <summary>
    /// Automatic = 0 is the default; DateTime is 3.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum StatusChartArgumentType
    {
        Automatic = 0,
        String,
        Numeric,
        DateTime
    }
    /// <summary>
    /// No member is 0, so default(StatusChartBarType) has no name. Bar 1, StackedBar 2 and
    /// FullStackedBar 3 equal the StatusChartType members of the same names.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum StatusChartBarType
    {
        Bar = 1,
        StackedBar,
        FullStackedBar
    }
    /// <summary>
    /// Starts at 6 with no zero member. Pie 6, Doughnut 7 and NestedDoughnut 8 match the same-named
    /// StatusChartType values.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum StatusChartPieType
    {
        Pie = 6,
        Doughnut,
        NestedDoughnut
    }
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum StatusChartPlotType
    {
        Legacy = 0,
        Point = 10,
        Line = 12,
        StackedLine,
        FullStackedLine,
        StepLine,
        Area = 19,
        StackedArea = 22,
        FullStackedArea = 25,
        StepArea = 20,
        StackedStepArea = 23,
        FullStackedStepArea = 27,
    }
    /// <summary>
    /// Unnumbered members continue from the one before. Pie follows SideBySideFullStackedBar 5 to
    /// land on 6, and Area follows SwiftPlot 18 to land on 19, then StepArea 20, SplineArea 21 and
    /// StackedArea 22. __Reserved holds 0, so no chart kind is the default.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum StatusChartType
    {
        __Reserved = 0,
        Bar = 1,
        StackedBar,
        FullStackedBar,
        SideBySideStackedBar,
        SideBySideFullStackedBar,
        Pie,//6
        Doughnut,
        NestedDoughnut,
        Funnel,
        Point = 10,
        Bubble = 11,
        Line = 12,
        StackedLine,
        FullStackedLine,
        StepLine,
        Spline = 16,
        ScatterLine = 17,
        SwiftPlot = 18,
        Area,//19
        StepArea,
        SplineArea,
        StackedArea, // 22
        StackedStepArea,
        StackedSplineArea = 24,
        FullStackedArea = 25,
        FullStackedSplineArea = 26,
        FullStackedStepArea = 27,
        RangeArea = 28,
        SideBySideRangeBar = 29,
        RangeBar = 30,
        PolarPoint = 31,
        PolarLine = 32,
        ScatterPolarLine = 33,
        PolarArea = 34,
        PolarRangeArea = 35,
        RadarPoint = 36,
        RadarLine = 37,
        ScatterRadarLine = 38,
        RadarArea = 39,
        RadarRangeArea = 40,
        Waterfall = 41,
        SwiftPoint = 42,
    }
    /// <summary>
    /// None = 0 is the default, and the members run to Count at 5.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal enum Summarization
    {
        None = 0,
        Minimum,
        Maximum,
        Sum,
        Average,
        Count
    }
}
namespace Visuals
{
    /// <summary>
    /// Colours arrive as uint values here, unlike ITraceInfo.Color, which uses
    /// System.Drawing.Color, so callers holding one form must convert to the other.
    /// </summary>
    interface IShapeRenderer : global::Expressions.IDrawable, global::App.Geometry.IVisualTransform
    {
        void DrawPolyline(double lineWidth, EvlaRex.LineStyle lineStyle, uint color, global::System.Collections.Generic.IList<global::Behaviors.Extrusion> extrusions, double height, global::App.Geometry.VisualKind visualKind, double startValue, double endValue, bool closed);
        void DrawQuad(DorvetecTypes.Vector3 corner1, DorvetecTypes.Vector3 corner2, DorvetecTypes.Vector3 corner3, DorvetecTypes.Vector3 corner4);
    }
    /// <summary>
    /// Bounds is an axis-aligned box, so its faces stay parallel to the coordinate axes whatever
    /// the item's orientation.
    /// </summary>
    interface IBoundedItem : global::App.Tools.IDisplayContainer, global::App.Geometry.IPositionable
    {
        DorvetecTypes.AxisAlignedBox Bounds { get; }
    }
    /// <summary>
    /// DrawPath takes one point list with separate line and fill colours, both as uint.
    /// </summary>
    interface IPolylineRenderer : global::Expressions.IDrawable, global::App.Geometry.IVisualTransform
    {
        void DrawPath(global::System.Collections.Generic.IList<DorvetecTypes.Vector3> points, uint lineColor, uint fillColor);
    }
    /// <summary>
    /// Through IEquatable of IRenderableItem, implementations supply Equals. If items go into
    /// hash-based collections, GetHashCode must agree with that Equals.
    /// </summary>
    internal interface IRenderableItem : global::App.Tools.IRestorable, global::App.Geometry.IPositionable, global::System.IEquatable<IRenderableItem>
    {
        global::App.Tools.IDisplayContainer Parent { get; }
    }
}

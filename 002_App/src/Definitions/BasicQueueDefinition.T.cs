/*
 * Defines queue state variables whose run-time form is QueueState<T>. CreateInstance returns a
 * QueueStateInstance<T>, which in turn creates one QueueState<T> per element run space. Insert and
 * remove permissions are kept as bit flags, and the queue type is fixed at construction. The
 * static methods tagged with StateFunction are the functions that expressions can call on a queue.
 * Each one casts the given StateInstance to QueueState<T> and reads its count, its statistics or
 * its items. Positions in these functions are 1-based, and 0 means not found.
 */
using System;
using Bindings;
using Expressions2;
using Hosting;
using Localization;
using ModelElements;
using Properties;
using Storage;
using DorvetecEnums = Dorvetec.DorvetecEnums;
using DorvetecContainers = Dorvetec.Containers;

namespace Definitions;

internal class QueueStateDefinition<T> : QueueStateBase
    where T : class
{
    /// <summary>
    /// Set only by the constructor; the second constructor always stores Undefined. QueueState
    /// reads it through QueueStateType to choose the labels for its reported statistics.
    /// </summary>
    private readonly DorvetecContainers.QueueStateType queueStateType;
    /// <summary>
    /// Backing bits for CanInsert and CanRemove; they start at zero, so both properties are false
    /// until set.
    /// </summary>
    private QueueStateFlags flags;

    /// <summary>
    /// The base is told to include the state in results but not in tooltips.
    /// </summary>
    public QueueStateDefinition(string name, DorvetecContainers.QueueStateType queueStateType = DorvetecContainers.QueueStateType.Undefined)
        : base(name, true, false)
    {
        // Real matches the queue's expression value, which is its item count converted to a
        // double.
        DataType = DorvetecEnums.NumericDataType.Real;
        this.queueStateType = queueStateType;
    }

    public QueueStateDefinition(string name, bool defaultIncludeInResults, bool defaultIncludeToolTip)
        : base(name, defaultIncludeInResults, defaultIncludeToolTip)
    {
        DataType = DorvetecEnums.NumericDataType.Real;
        this.queueStateType = DorvetecContainers.QueueStateType.Undefined;
    }

    /// <summary>
    /// Each instance later creates its own QueueState&lt;T&gt; for each run space through
    /// CreateStateRunSpace.
    /// </summary>
    public override StateVariable2 CreateInstance(StateTableList propertyManager)
    {
        return new QueueStateInstance<T>(this, propertyManager);
    }

    public override string GetGridObjectClassName()
    {
        return ResourceStrings.QueueStateClassName();
    }

    public override string GetGridObjectDescription()
    {
        return ResourceStrings.QueueStateClassDescription();
    }

    public override int IconIndex => 5;

    protected override bool SupportsDimensions => false;
    protected override bool SupportsUnitType => false;

    public override DorvetecContainers.QueueStateType QueueStateType => queueStateType;

    /// <summary>
    /// True only when every bit of the given flag is set.
    /// </summary>
    private bool GetFlag(QueueStateFlags flag)
    {
        return (flags & flag) == flag;
    }

    /// <summary>
    /// Sets or clears just the bits of the given flag and leaves the other bits unchanged.
    /// </summary>
    private void SetFlag(QueueStateFlags flag, bool value)
    {
        if (value)
            this.flags |= flag;
        else
            this.flags &= ~flag;
    }

    public override bool CanInsert
    {
        get => GetFlag(QueueStateFlags.CanInsertFlag);
        set => SetFlag(QueueStateFlags.CanInsertFlag, value);
    }

    public override bool CanRemove
    {
        get => GetFlag(QueueStateFlags.CanRemoveFlag);
        set => SetFlag(QueueStateFlags.CanRemoveFlag, value);
    }

    /// <summary>
    /// Despite its name, this method returns the current number of items, not an initial value.
    /// </summary>
    [DorvetecContainers.StateFunction("NumberWaiting")]
    public static double EvaluateInitialValue(StateInstance state)
    {
        // The cast expects the queue state to have the same T as this definition.
        return (state as QueueState<T>).NumberInQueue;
    }

    /// <summary>
    /// The statistic functions return NaN until statistics have been enabled on the queue with
    /// EnsureStatistics.
    /// </summary>
    [DorvetecContainers.StateFunction("MinimumNumberWaiting", IsStatisticFunction = true)]
    public static double MinimumNumberWaiting(StateInstance state)
    {
        return (state as QueueState<T>).MinimumNumberWaitingStatistic();
    }

    [DorvetecContainers.StateFunction("MaximumNumberWaiting", IsStatisticFunction = true)]
    public static double MaximumNumberWaiting(StateInstance state)
    {
        return (state as QueueState<T>).MaximumNumberWaitingStatistic();
    }

    [DorvetecContainers.StateFunction("AverageNumberWaiting", IsStatisticFunction = true)]
    public static double AverageNumberWaiting(StateInstance state)
    {
        return (state as QueueState<T>).AverageNumberWaitingStatistic();
    }

    [DorvetecContainers.StateFunction("MinimumTimeWaiting", IsStatisticFunction = true, UnitType = DorvetecEnums.UnitType.Time)]
    public static double MinimumTimeWaiting(StateInstance state)
    {
        return (state as QueueState<T>).MinimumTimeWaitingStatistic();
    }

    [DorvetecContainers.StateFunction("MaximumTimeWaiting", IsStatisticFunction = true, UnitType = DorvetecEnums.UnitType.Time)]
    public static double MaximumTimeWaiting(StateInstance state)
    {
        return (state as QueueState<T>).MaximumTimeWaitingStatistic();
    }

    [DorvetecContainers.StateFunction("AverageTimeWaiting", IsStatisticFunction = true, UnitType = DorvetecEnums.UnitType.Time)]
    public static double AverageTimeWaiting(StateInstance state)
    {
        return (state as QueueState<T>).AverageTimeWaitingStatistic();
    }

    /// <summary>
    /// Returns the object of the head node; an empty queue gives ExpressionValue.ElementValue.
    /// </summary>
    [DorvetecContainers.StateFunction("FirstItem", ElementReferenceReturnType = typeof(Storage.ObjectDefinition))]
    public static ExpressionValue FirstItem(StateInstance state)
    {
        var instance = state as QueueState<T>;
        if (instance.NumberInQueue > 0)
            return (ExpressionValue)(LogExpressions.ElementRunSpace)instance.GetItemQueue().Head().AssociatedObjectRunSpace;
        return ExpressionValue.ElementValue;
    }

    /// <summary>
    /// Same as FirstItem, but reads the tail node.
    /// </summary>
    [DorvetecContainers.StateFunction("LastItem", ElementReferenceReturnType = typeof(Storage.ObjectDefinition))]
    public static ExpressionValue LastItem(StateInstance state)
    {
        var instance = state as QueueState<T>;
        if (instance.NumberInQueue > 0)
            return (ExpressionValue)(LogExpressions.ElementRunSpace)instance.GetItemQueue().Tail().AssociatedObjectRunSpace;
        return ExpressionValue.ElementValue;
    }

    /// <summary>
    /// The index is 1-based and fractions are truncated by the int cast. For example, 2.7 becomes
    /// 2, which reads GetAt(1), the second item.
    /// </summary>
    [DorvetecContainers.StateFunction("ItemAtIndex", new string[] {"index"}, ElementReferenceReturnType = typeof(Storage.ObjectDefinition))]
    public static ExpressionValue ItemAtIndex(StateInstance state, ExpressionValue[] args)
    {
        var instance = state as QueueState<T>;
        int x = (int)args[0].GetNumber();
        var item = instance.GetItemQueue().GetAt(x - 1);
        if (item != null)
            return (ExpressionValue)(LogExpressions.ElementRunSpace)item.AssociatedObjectRunSpace;

        // When GetAt finds no item, the run context decides between throwing and returning
        // ElementValue.
        if (state.GetRunSpace().GetRunContext().ThrowErrorIfIndexOutOfRangeWhenEvaluatingAnItemAtIndexFunction())
            throw new ReportFailedException(string.Format(ResourceStrings.ErrorRuntimeReferenceIndexOutOfRangeException(), "ItemAtIndex"));

        return ExpressionValue.ElementValue;
    }

    /// <summary>
    /// Returns the object's 1-based position from the head. It returns 0 when the argument is not
    /// an object or is not in the queue.
    /// </summary>
    [DorvetecContainers.StateFunction("IndexOfItem", new[] {"object"})]
    public static double IndexOfItem(StateInstance state, ExpressionValue[] args)
    {
        var instance = state as QueueState<T>;
        if (args[0].GetElement() is not ObjectRunSpace item)
            return 0;
        return instance.IndexOf(item);
    }

    [DorvetecContainers.StateFunction("MinimumCostWaiting", IsStatisticFunction = true, UnitType = DorvetecEnums.UnitType.Money)]
    public static double MinimumCostWaiting(StateInstance state)
    {
        return (state as QueueState<T>).MinimumCostWaitingStatistic();
    }

    [DorvetecContainers.StateFunction("MaximumCostWaiting", IsStatisticFunction = true, UnitType = DorvetecEnums.UnitType.Money)]
    public static double MaximumCostWaiting(StateInstance state)
    {
        return (state as QueueState<T>).MaximumCostWaitingStatistic();
    }

    [DorvetecContainers.StateFunction("AverageCostWaiting", IsStatisticFunction = true, UnitType = DorvetecEnums.UnitType.Money)]
    public static double AverageCostWaiting(StateInstance state)
    {
        return (state as QueueState<T>).AverageCostWaitingStatistic();
    }

    /// <summary>
    /// Gives 1 or 0 so the answer can be used as a number in expressions; a non-object argument
    /// gives 0.
    /// </summary>
    [DorvetecContainers.StateFunction("Contains", new[] { "object" })]
    public static double Contains(StateInstance state, ExpressionValue[] args)
    {
        var instance = state as QueueState<T>;
        if (args[0].GetElement() is not ObjectRunSpace item)
            return 0;
        return instance.Contains(item) ? 1 : 0;
    }

    /// <summary>
    /// Returns the current time in hours minus the node's entry time. For example, an entry at 2.5
    /// read at 4.0 gives 1.5. It returns NaN for a non-object argument or one that is not in the
    /// queue.
    /// </summary>
    [DorvetecContainers.StateFunction("TimeWaiting", new[] { "object" }, UnitType = DorvetecEnums.UnitType.Time)]
    public static Double TimeWaiting(StateInstance state, ExpressionValue[] args)
    {
        var instance = state as QueueState<T>;
        if (args[0].GetElement() is ObjectRunSpace item)
        {
            var node = instance.GetItemQueue().FindByRunSpace(item);
            if (node != null)
                return instance.GetRunSpace().GetModelContext().CurrentHours() - node.GetEntryTime();
        }

        return Double.NaN;
    }

    /// <summary>
    /// Bit values combined in the flags field; each property owns one bit.
    /// </summary>
    [Flags]
    private enum QueueStateFlags
    {
        CanInsertFlag = 0x01,
        CanRemoveFlag = 0x02,
    }
}

/*
 * Two timelines that tell TimelineBase which number to read from each kind of calendar entry, and
 * which value fills time no entry covers. ZeroDefaultTimeline reads the value methods
 * (EvaluateValue, StartValue, GetValue) and fills gaps with 0. UnitDefaultTimeline reads the
 * cost-multiplier methods and the EndValue of intervals, and fills gaps with 1. TimelineBase calls
 * these overrides from its own constructor while it builds blocks and exception intervals. They
 * therefore run before any derived constructor body and must not rely on anything a derived
 * constructor sets.
 */
using Schedules;

namespace Calendars;

internal class ZeroDefaultTimeline : TimelineBase
{
    public ZeroDefaultTimeline(CalendarDefinition calendar, ExecutionContext tokenRunSpace, Storage.ObjectRunSpace runSpace, WorkDayException[]? additionalWorkDayExceptions = null, WorkPeriodException[]? additionalWorkPeriodExceptions = null) 
        : base(calendar, tokenRunSpace, runSpace, additionalWorkDayExceptions, additionalWorkPeriodExceptions) { }

    protected override double GetValueForWorkPeriod(WorkPeriod workingHours, ExecutionContext tokenRunSpace, Storage.ObjectRunSpace runSpace)
    {
        return workingHours.EvaluateValue(tokenRunSpace, runSpace);
    }

    /// <summary>
    /// Time covered by no entry gets 0, and neighbouring gap blocks of this value are merged into
    /// one record.
    /// </summary>
    internal override double DefaultValue => 0;

    protected override double GetValueForWorkPeriodInfo(DateInterval workPeriodInfo)
    {
        return workPeriodInfo.StartValue();
    }

    protected override double GetValueForWorkPeriodCycleInfo(TimeInterval workCyclePeriod)
    {
        return workCyclePeriod.StartValue();
    }

    protected override double GetValueFromWorkPeriodException(IIntervalValue workPeriodException, ExecutionContext tokenRunSpace, Storage.ObjectRunSpace runSpace)
    {
        return workPeriodException.GetValue(tokenRunSpace, runSpace);
    }

    protected override double GetValueForWorkPeriod(WorkPeriod y)
    {
        return y.GetStaticValue();
    }
}

internal class UnitDefaultTimeline : TimelineBase
{
    public UnitDefaultTimeline(CalendarDefinition calendar, ExecutionContext tokenRunSpace, Storage.ObjectRunSpace runSpace, WorkDayException[]? additionalWorkDayExceptions = null, WorkPeriodException[]? additionalWorkPeriodExceptions = null)
        : base(calendar, tokenRunSpace, runSpace, additionalWorkDayExceptions, additionalWorkPeriodExceptions) { }

    protected override double GetValueForWorkPeriod(WorkPeriod workingHours, ExecutionContext tokenRunSpace, Storage.ObjectRunSpace runSpace)
    {
        return workingHours.EvaluateCostMultiplier(tokenRunSpace, runSpace);
    }

    /// <summary>
    /// Uncovered time gets 1, the neutral value for the multipliers that the other overrides
    /// return.
    /// </summary>
    internal override double DefaultValue => 1;

    protected override double GetValueForWorkPeriodInfo(DateInterval workPeriodInfo)
    {
        // Reads the interval's end value, where the zero-default timeline reads its start value.
        return workPeriodInfo.EndValue();
    }

    protected override double GetValueForWorkPeriodCycleInfo(TimeInterval workCyclePeriod)
    {
        return workCyclePeriod.EndValue();
    }

    protected override double GetValueFromWorkPeriodException(IIntervalValue workPeriodException, ExecutionContext tokenRunSpace, Storage.ObjectRunSpace runSpace)
    {
        return workPeriodException.GetCostMultiplier(tokenRunSpace, runSpace);
    }

    protected override double GetValueForWorkPeriod(WorkPeriod y)
    {
        return y.GetStaticCostMultiplier();
    }
}

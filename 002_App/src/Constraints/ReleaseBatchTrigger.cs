/*
 * Decides, for a batch matcher, when a waiting batch may be released early. Configure resolves the
 * trigger kind. A time trigger rents a pooled calendar event and schedules it after a wait; an
 * event trigger subscribes to a resolved event source. Each firing runs Evaluate, which applies
 * the configured decision rule and sets the active state; activation traces and removes the
 * parent's queue watcher. Suspend and Resume pause and restore the timer or subscription. Reset
 * returns the timer to the pool and clears the subscription and the active flag.
 */
using System;
using Dorvetec.DorvetecEnums;
using App.Experiments;
using AllocationModel;
using Calendars;
using Localization;
using LogExpressions;
using PeriodicStatistics;
using Properties;
using Properties2;
using Storage;
using Tables;
using DataTable2;
using ErrorReporter = Properties.ErrorReporter;

namespace Constraints
{
  internal class ReleaseBatchTrigger
  {
    private readonly ModelRun run;
    private readonly BatchMatcher batchMatcher;
    private readonly TableRowHandler timerCallback;
    private readonly EventHandler<ScheduledEventArgs> eventHandler;
    private ReleaseBatchEarlyTriggerType triggerType;
    private double waitDuration;
    private CalendarEvent timer;
    private EventSource eventSource;
    private ScheduledEvent subscription;
    private ReleaseBatchEarlyDecisionType decisionType;
    /// <summary>
    /// The expression is kept unevaluated, so each firing reads its current value.
    /// </summary>
    private ElementHandle<NumericExpression> conditionOrProbability;
    private int tokenIndex;
    private bool isActive;

    internal ReleaseBatchTrigger(ModelRun parent, BatchMatcher processLogic)
    {
      this.run = parent;
      this.batchMatcher = processLogic;
      this.timerCallback = new TableRowHandler(this.OnTimerFired);
      this.eventHandler = new EventHandler<ScheduledEventArgs>(this.OnEventFired);
    }

    internal void Configure(
      ElementHandle<EnumGridProperty> triggerTypePropertyInstance,
      ElementHandle<NumericExpression> waitDurationPropertyInstance,
      ElementHandle<LogExpressions.EventDefinition> triggeringEventNamePropertyInstance,
      ElementHandle<EnumGridProperty> releaseDecisionTypePropertyInstance,
      ElementHandle<NumericExpression> releaseConditionOrProbabilityPropertyInstance,
      int tokenIndex)
    {
      // The pooled run space supplies the location, parent and table rows that the properties
      // resolve against; it is disposed when the block ends.
      using (PooledRunSpace context = this.run.GetTokenRunSpacePool().Acquire((ObjectRunSpace) this.batchMatcher.CurrentLocation, (ElementRunSpace) this.batchMatcher.CurrentLocation.CurrentLocationParent, this.batchMatcher.ParentEntity().ParentRunSpace, this.batchMatcher.RunSpace().GetTableRowReferences()))
      {
        this.triggerType = (ReleaseBatchEarlyTriggerType) triggerTypePropertyInstance.ResolveEnum(context, this.batchMatcher.ParentEntity().ParentRunSpace, tokenIndex);
        switch (this.triggerType)
        {
          case ReleaseBatchEarlyTriggerType.Time:
            this.waitDuration = waitDurationPropertyInstance.Resolve((ExecutionContext) context, this.batchMatcher.ParentEntity().ParentRunSpace, tokenIndex).GetNumber();
            // A negative wait is reported, but setup continues. Because the value is below
            // double.Epsilon, the timer is then scheduled for now.
            if (this.waitDuration < 0.0)
              ErrorReporter.ReportPropertyError((ExecutionContext) this.batchMatcher.ParentEntity(), waitDurationPropertyInstance.GetTarget(), string.Format(ResourceStrings.ErrorNegativeValueException(), (object) this.run.ScaleToDisplayUnits(this.waitDuration, UnitType.Time).ToString(), (object) (this.run.GetDisplayUnitName(UnitType.Time) + " "), (object) waitDurationPropertyInstance.GetTarget().GetDisplayName()));
            this.timer = this.run.GetEventPool().Rent();
            this.timer.SetCallback(this.timerCallback);
            // Example: at 10 hours with a wait of 2.5, the timer fires at 12.5. A zero wait is
            // scheduled at the current time instead.
            if (this.waitDuration > double.Epsilon)
            {
              this.timer.SetPriority(this.run.Clock().CurrentHours() + this.waitDuration);
              this.run.Clock().Schedule(this.timer);
            }
            else
              this.run.Clock().ScheduleNormalNow(this.timer);
            break;
          case ReleaseBatchEarlyTriggerType.Event:
            // If the resolver returns null, nothing is subscribed, and Resume cannot subscribe
            // later either.
            this.eventSource = ElementResolver.ResolveEventByProperty((ExecutionContext) context, triggeringEventNamePropertyInstance, tokenIndex);
            this.subscription = this.eventSource?.Subscribe((ExecutionContext) null, this.eventHandler, false);
            break;
        }
        this.decisionType = (ReleaseBatchEarlyDecisionType) releaseDecisionTypePropertyInstance.ResolveEnum(context, this.batchMatcher.ParentEntity().ParentRunSpace, tokenIndex);
        // The expression is stored with the token index, so EvaluateCondition and
        // EvaluateProbability later resolve it for the same token.
        this.conditionOrProbability = releaseConditionOrProbabilityPropertyInstance;
        this.tokenIndex = tokenIndex;
      }
    }

    internal void Suspend()
    {
      switch (this.triggerType)
      {
        case ReleaseBatchEarlyTriggerType.Time:
          this.timer?.Suspend();
          break;
        case ReleaseBatchEarlyTriggerType.Event:
          if (this.eventSource == null || this.subscription == null)
            break;
          this.eventSource.Unsubscribe(this.subscription);
          // Clearing the field lets Resume tell a paused event trigger from a live one.
          this.subscription = null;
          break;
      }
    }

    internal void Resume()
    {
      switch (this.triggerType)
      {
        case ReleaseBatchEarlyTriggerType.Time:
          this.timer?.Resume();
          break;
        case ReleaseBatchEarlyTriggerType.Event:
          // The subscription check keeps a repeated Resume from subscribing twice.
          if (this.eventSource == null || this.subscription != null)
            break;
          this.subscription = this.eventSource.Subscribe((ExecutionContext) null, this.eventHandler, false);
          break;
      }
    }

    internal bool IsActive() => this.isActive;

    /// <summary>
    /// Acts only when the state changes, so repeated activation asks for one queue check and
    /// traces once.
    /// </summary>
    private void SetActive(bool value)
    {
      if (this.isActive == value)
        return;
      this.isActive = value;
      if (this.isActive)
      {
        if (this.batchMatcher.RunSpace().TraceFlag)
        {
          string text = string.Format(ResourceStrings.ReleaseBatchEarlyTriggerActivated(), (object) this.Describe(), (object) this.batchMatcher.CurrentLocation.HierarchicalName, (object) this.batchMatcher.ParentEntity().HierarchicalName);
          this.batchMatcher.RunSpace().traceMethod(this.batchMatcher.RunSpace(), ScopeKind.Scope0, text);
        }
        this.batchMatcher.ParentEntity().RemoveQueueWatcher();
      }
      else
      {
        // Deactivation only traces.
        if (!this.batchMatcher.RunSpace().TraceFlag)
          return;
        string text = string.Format(ResourceStrings.ReleaseBatchEarlyTriggerDeactivated(), (object) this.Describe(), (object) this.batchMatcher.CurrentLocation.HierarchicalName, (object) this.batchMatcher.ParentEntity().HierarchicalName);
        this.batchMatcher.RunSpace().traceMethod(this.batchMatcher.RunSpace(), ScopeKind.Scope0, text);
      }
    }

    internal void Reset()
    {
      // Only a pending timer is still held here; it is unscheduled and returned to the pool.
      if (this.timer != null)
      {
        this.run.Clock().Unschedule(this.timer);
        this.run.GetEventPool().Return(this.timer);
      }
      if (this.eventSource != null && this.subscription != null)
        this.eventSource.Unsubscribe(this.subscription);
      this.timer = null;
      this.eventSource = null;
      this.subscription = null;
      // Sets the flag directly rather than through SetActive, so a reset neither traces nor
      // touches the queue watcher.
      this.isActive = false;
    }

    private void Evaluate()
    {
      switch (this.decisionType)
      {
        // Yes activates on every firing, while Condition and Probability can also deactivate an
        // active trigger.
        case ReleaseBatchEarlyDecisionType.Yes:
          this.SetActive(true);
          break;
        case ReleaseBatchEarlyDecisionType.Condition:
          this.SetActive(this.EvaluateCondition());
          break;
        case ReleaseBatchEarlyDecisionType.Probability:
          double num = this.EvaluateProbability();
          // Example: with probability 0.3, a draw of 0.25 activates and a draw of 0.5 deactivates.
          // A probability of 0 never activates, even for a draw of 0.
          double draw = this.run.EventRegistry().GetStream(0).Uniform(0.0, 1.0, this.run.RandomnessDisabled());
          this.SetActive(num > 0.0 && draw <= num);
          break;
      }
    }

    private bool EvaluateCondition()
    {
      using (PooledRunSpace context = this.run.GetTokenRunSpacePool().Acquire((ObjectRunSpace) this.batchMatcher.CurrentLocation, (ElementRunSpace) this.batchMatcher.CurrentLocation.CurrentLocationParent, this.batchMatcher.ParentEntity().ParentRunSpace, this.batchMatcher.RunSpace().GetTableRowReferences()))
      {
        Expressions2.ExpressionValue value = this.conditionOrProbability.Resolve((ExecutionContext) context, this.batchMatcher.ParentEntity().ParentRunSpace, this.tokenIndex);
        // Any positive number counts as true; zero and negatives are false.
        return value.GetNumber() > 0.0;
      }
    }

    private double EvaluateProbability()
    {
      using (PooledRunSpace context = this.run.GetTokenRunSpacePool().Acquire((ObjectRunSpace) this.batchMatcher.CurrentLocation, (ElementRunSpace) this.batchMatcher.CurrentLocation.CurrentLocationParent, this.batchMatcher.ParentEntity().ParentRunSpace, this.batchMatcher.RunSpace().GetTableRowReferences()))
      {
        double num = this.conditionOrProbability.Resolve((ExecutionContext) context, this.batchMatcher.ParentEntity().ParentRunSpace, this.tokenIndex).GetNumber();
        // An out-of-range value is reported but still returned and used for the draw.
        if (num < 0.0 || num > 1.0)
          ErrorReporter.ReportPropertyError((ExecutionContext) this.batchMatcher.ParentEntity(), this.conditionOrProbability.GetTarget(), string.Format(ResourceStrings.ErrorProbabilityValueOutOfRangeException(), (object) num.ToString()));
        return num;
      }
    }

    private void OnTimerFired(CalendarEvent calendarEvent)
    {
      // The rented event has fired, so the field is cleared before evaluation, and Reset then
      // skips it.
      this.timer = null;
      this.Evaluate();
    }

    private void OnEventFired(object sender, ScheduledEventArgs eventObject) => this.Evaluate();

    private string Describe()
    {
      // Example: a Time trigger whose wait shows as 5 gives "[Time]5 " followed by the display
      // unit name. An Event trigger appends the source's hierarchical name, or nothing when there
      // is no source.
      string str = "[" + this.triggerType.ToString() + "]";
      switch (this.triggerType)
      {
        case ReleaseBatchEarlyTriggerType.Time:
          str = str + this.run.ScaleToDisplayUnits(this.waitDuration, UnitType.Time).ToString() + " " + this.run.GetDisplayUnitName(UnitType.Time);
          break;
        case ReleaseBatchEarlyTriggerType.Event:
          str += this.eventSource?.GetHierarchicalName();
          break;
      }
      return str;
    }
  }
}

/*
 * Holds the run-time contents of a queue state for one element run space, as an EntryQueue<X> of
 * QueueEntry<X> nodes. An insert first computes the node's rank, then places the node, then
 * notifies in a fixed order: the object's own queue-item list, the statistics, the event, a
 * virtual hook and a change notification. Every removal passes through RemoveQueueItemAndNotify.
 * That method either hands the node to a scripted removal callback, or removes the node, notifies
 * in the same order and returns the node to the queue's pool. The statistics object exists only
 * after EnsureStatistics is called; before that, every statistic getter returns NaN. Item
 * positions are 1-based, and 0 means not found.
 */
using System;
using System.Collections.Generic;
using App.Experiments;
using Bindings;
using Calendars;
using Descriptors;
using Expressions2;
using Hosting;
using Localization;
using ModelElements;
using Properties;
using Routing;
using Schedules;
using Storage;
using DorvetecEnums = Dorvetec.DorvetecEnums;
using DorvetecContainers = Dorvetec.Containers;
using ExecutionContext = Calendars.ExecutionContext;
using ErrorReporter = Properties.ErrorReporter;

namespace Definitions;

internal class QueueState<X> : EntityKind
    where X : class
{
    /// <summary>
    /// Taken from the state variable's definition; it supplies the queue type and the CanInsert and
    /// CanRemove settings.
    /// </summary>
    private readonly QueueStateBase definition;
    /// <summary>
    /// Created once in the constructor with this state as its owner; every other member reaches it
    /// through GetItemQueue.
    /// </summary>
    private readonly EntryQueue<X> queueX;
    /// <summary>
    /// While this is null, every computed rank is 0 and UpdateRankings changes nothing.
    /// </summary>
    private NumericExpression rankingExpressionPropertyInstance;
    private EventHandler<EntityEventArgs> queueItemInserted;
    /// <summary>
    /// When set, and a removal asks for the script, removal is handed entirely to this callback.
    /// The queue then neither removes the node nor notifies.
    /// </summary>
    private Action<ExecutionContext, QueueEntry<X>> doScriptRemoval;
    private EventHandler<ResourceEventArgs> queueItemRemoved;
    /// <summary>
    /// Null until EnsureStatistics runs.
    /// </summary>
    private QueueStatistics<X> statistics;

    public QueueState(QueueStateInstance<X> def, LogExpressions.ElementRunSpace processSpace)
        : base(def, processSpace)
    {
        queueX = new EntryQueue<X>(this);
        this.definition = GetStateVariable().Definition as QueueStateBase;
    }

    public override DorvetecContainers.QueueStateType QueueStateType => definition.QueueStateType;

    public EntryQueue<X> GetItemQueue() => queueX;

    public virtual void SetRanking(DorvetecEnums.QueueRanking queueRanking, NumericExpression rankingExpressionPropertyInstance)
    {
        SetRankingWithCallback(queueRanking, rankingExpressionPropertyInstance, null);
    }

    /// <summary>
    /// The queue is drained with the new ranking before the new expression and callback are stored.
    /// SetRanking passes null here, which turns scripted removal off.
    /// </summary>
    public virtual void SetRankingWithCallback(DorvetecEnums.QueueRanking queueRanking, NumericExpression rankingExpressionPropertyInstance, Action<ExecutionContext, QueueEntry<X>> doScriptRemoval)
    {
        GetItemQueue().Drain(queueRanking);
        this.rankingExpressionPropertyInstance = rankingExpressionPropertyInstance;
        this.doScriptRemoval = doScriptRemoval;
    }

    /// <summary>
    /// Relies on IndexOf returning 0 only when the item is absent.
    /// </summary>
    public override bool Contains(ObjectRunSpace item)
    {
        return IndexOf(item) != 0;
    }

    /// <summary>
    /// A linear walk from the head that counts from 1, so the third node gives 3.
    /// </summary>
    public override int IndexOf(ObjectRunSpace item)
    {
        var index = 1;
        for (var node = GetItemQueue().Head(); node != null; node = node.GetNext())
        {
            if (node.AssociatedObjectRunSpace == item)
                return index;
            ++index;
        }

        return 0;
    }

    /// <summary>
    /// Refreshes the ranks for all of the queue items.
    /// </summary>
    public bool UpdateRankings()
    {
        // Works only with a ranking expression and a value-based ranking. It re-evaluates the rank
        // of every node and resorts only if at least one rank changed. The result is Resort's
        // return value, or false when nothing was resorted.
        if (rankingExpressionPropertyInstance is not null)
        {
            if (GetItemQueue().Ranking() == DorvetecEnums.QueueRanking.LargestValueFirst || GetItemQueue().Ranking() == DorvetecEnums.QueueRanking.SmallestValueFirst)
            {
                var changed = false;
                using (var enumerator = GetItemQueue().CreateEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        var node = enumerator.Current;
                        var newRank = GetRankValue(node.TokenRunSpace, node.AssociatedObjectRunSpace);
                        // Exact comparison; a node whose rank is unchanged is left as it is.
                        if (newRank != node.GetRank())
                        {
                            node.SetRank(newRank);
                            changed = true;
                        }
                    }
                }
                // The resort runs after the enumerator is disposed, so the queue is not reordered
                // while it is being walked.
                if (changed)
                    return GetItemQueue().Resort();
            }
        }

        return false;
    }

    /// <summary>
    /// Returns 0 when there is no ranking expression or the ranking is FIFO or LIFO.
    /// </summary>
    private double GetRankValue(TokenRunSpace2 tokenRunSpace, ObjectRunSpace associatedObjectRunSpace)
    {
        if (rankingExpressionPropertyInstance is not null)
        {
            if (GetItemQueue().Ranking() == DorvetecEnums.QueueRanking.LargestValueFirst || GetItemQueue().Ranking() == DorvetecEnums.QueueRanking.SmallestValueFirst)
            {
                // A pooled context is acquired and then disposed at the end of the method by the
                // using declaration. The parent is ParentOverride if set, otherwise
                // DataSourceParent. The token's table row references are passed only when the run
                // context allows them and a token exists.
                using var context = Owner.GetRunContext().GetTokenRunSpacePool().Acquire(associatedObjectRunSpace, (LogExpressions.ElementRunSpace)(Owner.ParentOverride ?? Owner.DataSourceParent),
                        Owner.ParentRunSpace, Owner.GetRunContext().AllowTokenBasedTableRowReferencesInQueueRankingExpressions() ? (tokenRunSpace != null ? tokenRunSpace.tableRowReferences : null) : null);
                return (double)rankingExpressionPropertyInstance.Evaluate(context, Owner.ParentRunSpace);
            }
        }

        return 0;
    }

    public override bool CanInsert => definition.CanInsert;

    /// <summary>
    /// The as cast turns any item that is not a QueueEntry&lt;X&gt; into null, and such an item is
    /// then ignored.
    /// </summary>
    public override void InsertQueueItem(QueueItemLink item, double rank)
    {
        InsertItemWithRank(item as QueueEntry<X>, rank);
    }

    /// <summary>
    /// The node's rank comes from the ranking expression, or is 0 when there is none. The rank
    /// argument is passed to Insert unchanged.
    /// </summary>
    public void InsertItemWithRank(QueueEntry<X> queueItem, double rank)
    {
        if (queueItem is not null)
        {
            queueItem.SetRank(GetRankValue(queueItem.TokenRunSpace, queueItem.AssociatedObjectRunSpace));
            GetItemQueue().Insert(queueItem, rank);
            InsertQueueItemAndNotify(queueItem);
        }
    }

    public override void InsertQueueItem(QueueItemLink item, double rank, ExecutionContext presetExecutionContext,
        NumericExpression computedRankInstance)
    {
        InsertItemWithRanking(item as QueueEntry<X>, rank, presetExecutionContext, computedRankInstance);
    }

    /// <summary>
    /// For FIFO and LIFO, the evaluated number is a 1-based position and is floored. For example,
    /// 2.9 gives index 2 and InsertAt(1). The valid range is 1 to NumberInQueue+1, and a value
    /// outside it is reported through ErrorReporter. For value-based rankings, the number becomes
    /// the node's rank.
    /// </summary>
    public void InsertItemWithRanking(QueueEntry<X> queueItem, double rank, ExecutionContext presetExecutionContext,
        NumericExpression computedRankInstance)
    {
        if (queueItem is not null)
        {
            var rankNumber = (double)computedRankInstance.Evaluate(presetExecutionContext, presetExecutionContext.ParentObjectRunSpace);

            switch (GetItemQueue().Ranking())
            {
                case DorvetecEnums.QueueRanking.FirstInFirstOut:
                case DorvetecEnums.QueueRanking.LastInFirstOut:
                {
                    var index = (int)Math.Floor(rankNumber);
                    if (index < 1 || index > NumberInQueue + 1)
                    {
                        ErrorReporter.ReportErrorInContext(presetExecutionContext, string.Format(ResourceStrings.ErrorQueueStateInsertQueueItemInvalidRankIndex(), queueItem.AssociatedObjectRunSpace.HierarchicalName, GetHierarchicalName(), index, NumberInQueue + 1));
                    }

                    GetItemQueue().InsertAt(queueItem, index - 1, rank);
                    break;
                }
                // Here the computed rank replaces the ranking expression; the expression is not
                // evaluated for this node.
                case DorvetecEnums.QueueRanking.SmallestValueFirst:
                case DorvetecEnums.QueueRanking.LargestValueFirst:
                    queueItem.SetRank(rankNumber);
                    GetItemQueue().Insert(queueItem, rank);
                    break;
            }

            InsertQueueItemAndNotify(queueItem);
        }
    }

    /// <summary>
    /// The object's link is added first, so event handlers and the hook see an object that already
    /// knows its queue entry. The change notification comes last.
    /// </summary>
    private void InsertQueueItemAndNotify(QueueEntry<X> queueItem)
    {
        queueItem.AssociatedObjectRunSpace?.AddQueueItem(queueItem);
        statistics?.RecordRemoval(queueItem);
        queueItemInserted?.Invoke(this, new EntityEventArgs(this, queueItem));
        NotifyQueueItemInsertedCore(queueItem);
        base.NotifyChange(StateInstance.ChangeKind.None, -1);
    }

    /// <summary>
    /// Explicit accessors so the event uses the private delegate field that
    /// InsertQueueItemAndNotify invokes.
    /// </summary>
    public override event EventHandler<EntityEventArgs> QueueItemInserted
    {
        add => queueItemInserted += value;
        remove => queueItemInserted -= value;
    }

    /// <summary>
    /// Override point for subclasses; it runs after the event handlers and before the change
    /// notification.
    /// </summary>
    protected virtual void NotifyQueueItemInsertedCore(QueueEntry<X> queueItem)
    {
    }

    /// <summary>
    /// Appends in head-to-tail order without clearing the list first, and skips nodes that have no
    /// object.
    /// </summary>
    public override void AddInsertedObjectsToList(List<ObjectRunSpace> objectsToList)
    {
        for (var node = GetItemQueue().Head(); node != null; node = node.GetNext())
        {
            if (node.AssociatedObjectRunSpace != null)
                objectsToList.Add(node.AssociatedObjectRunSpace);
        }
    }
    /// <summary>
    /// Finds the place where an item with this object's rank would go. It returns the found node's
    /// item and the item after it. If no position is found in a non-empty queue, it returns (null,
    /// head item). An empty queue gives (null, null). Under FIFO or LIFO the rank used is always 0.
    /// </summary>
    public Tuple<X, X> GetNeighbors(TokenRunSpace2 tokenRunSpace, ObjectRunSpace worldObject)
    {
        double rankValue = GetRankValue(tokenRunSpace, worldObject);
        var thisNode = GetItemQueue().FindPosition(rankValue);
        if (thisNode is not null)
        {
            var frontNeighbor = thisNode.GetItem();
            X backNeighbor = null;
            if (thisNode.GetNext() is not null)
                backNeighbor = thisNode.GetNext().GetItem();
            return Tuple.Create(frontNeighbor, backNeighbor);
        }
        else if (GetItemQueue().Count() > 0)
            return Tuple.Create<X, X>(null, GetItemQueue().Head().GetItem());

        return Tuple.Create<X, X>(null, null);
    }

    public override bool CanRemove => definition.CanRemove;

    public void RemoveItem(QueueEntry<X> item)
    {
        RemoveItemOptionalCallback(item, false);
    }
    /// <summary>
    /// A null item is ignored. When invokeScript is true and a callback is set, the callback does
    /// the removal.
    /// </summary>
    public void RemoveItemOptionalCallback(QueueEntry<X> item, bool invokeScript)
    {
        if (item is not null)
        {
            RemoveQueueItemAndNotify(null, item, invokeScript);
        }
    }

    public override ObjectRunSpace RemoveQueueItem(int index)
    {
        return RemoveQueueItem(index, false);
    }

    public override ObjectRunSpace RemoveQueueItem(int index, bool invokeScript)
    {
        return RemoveQueueItem((ExecutionContext)null, index, invokeScript);
    }

    /// <summary>
    /// The index is 1-based. The object is read before removal because the node is returned to the
    /// pool during notification. An out-of-range index returns null. With a scripted removal, the
    /// object is still returned even though the callback decides what happens to the node.
    /// </summary>
    public override ObjectRunSpace RemoveQueueItem(ExecutionContext context, int index, bool invokeScript)
    {
        var node = GetItemQueue().GetAt(index - 1);
        if (node is not null)
        {
            ObjectRunSpace result = node.AssociatedObjectRunSpace;
            RemoveQueueItemAndNotify(context, node, invokeScript);
            return result;
        }

        return null;
    }

    public override bool RemoveQueueItem(ObjectRunSpace item)
    {
        return RemoveQueueItem(item, false);
    }

    public override bool RemoveQueueItem(ObjectRunSpace item, bool invokeScript)
    {
        return RemoveQueueItem((ExecutionContext)null, item, invokeScript);
    }

    /// <summary>
    /// Returns true whenever the node is found, even when the removal is handed to the script
    /// callback.
    /// </summary>
    public override bool RemoveQueueItem(ExecutionContext context, ObjectRunSpace item, bool invokeScript)
    {
        var queueNode = GetItemQueue().FindByRunSpace(item);
        if (queueNode is not null)
        {
            RemoveQueueItemAndNotify(context, queueNode, invokeScript);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Only one of the two branches runs. When the callback handles the removal, the queue performs
    /// no removal, statistics update, event or pool release itself.
    /// </summary>
    private void RemoveQueueItemAndNotify(ExecutionContext context, QueueEntry<X> queueNode, bool invokeScript)
    {
        if (invokeScript && doScriptRemoval is not null)
        {
            doScriptRemoval.Invoke(context, queueNode);
        }
        else
        {
            GetItemQueue().Remove(queueNode);
            RemoveQueueItemAndNotifyCore(queueNode);
        }
    }

    /// <summary>
    /// The pool release comes after all notifications so that handlers can still read the node. No
    /// caller should use the node after this method returns.
    /// </summary>
    private void RemoveQueueItemAndNotifyCore(QueueEntry<X> queueNode)
    {
        queueNode.AssociatedObjectRunSpace?.RemoveQueueItem(queueNode);
        statistics?.RecordDeparture(queueNode);
        queueItemRemoved?.Invoke(this, new ResourceEventArgs(this, queueNode));
        NotifyQueueItemRemovedCore(queueNode);
        GetItemQueue().Pool.Release(queueNode);
        base.NotifyChange(StateInstance.ChangeKind.None, -1);
    }

    /// <summary>
    /// Explicit accessors backed by the private field that RemoveQueueItemAndNotifyCore invokes.
    /// </summary>
    public override event EventHandler<ResourceEventArgs> QueueItemRemoved
    {
        add => queueItemRemoved += value;
        remove => queueItemRemoved -= value;
    }

    /// <summary>
    /// Override point for subclasses; it runs before the node is released to the pool.
    /// </summary>
    protected virtual void NotifyQueueItemRemovedCore(QueueEntry<X> queueNode)
    {
    }

    /// <summary>
    /// Creates the statistics object only once, then resets it on every call, including the first.
    /// </summary>
    public void EnsureStatistics()
    {
        if (statistics is null)
            statistics = new QueueStatistics<X>(this);
        statistics.Reset();
    }

    /// <summary>
    /// The parameter shadows the statistics field, which is why the null check below uses
    /// this.statistics. Labels are chosen by queue type. Visit, pickup and unknown types use
    /// NumberWaiting and TimeWaiting under the state's display name. Batch, link and station types
    /// use their own sections and flow categories.
    /// </summary>
    public override void GetReportedStatistics(IStatisticsArchive statistics)
    {
        string resultSection, resultCategory, timeResultSection, timeResultCategory, unitType;
        switch (definition.QueueStateType)
        {
            case DorvetecContainers.QueueStateType.EntityVisitRequestQueue:
            case DorvetecContainers.QueueStateType.NodeRidePickupQueue:
            case DorvetecContainers.QueueStateType.NetworkVisitRequestQueue:
                resultSection = ElementStatisticNames.NumberWaiting;
                resultCategory = GetStateVariable().Definition.DisplayName;
                timeResultSection = ElementStatisticNames.TimeWaiting;
                timeResultCategory = GetStateVariable().Definition.DisplayName;
                unitType = ObjectLabels.TravelersLabel;
                break;
            case DorvetecContainers.QueueStateType.EntityBatchMembersQueue:
                resultSection = ElementStatisticNames.NumberInBatch;
                resultCategory = FlowStatisticNames.Content;
                timeResultSection = ElementStatisticNames.TimeInBatch;
                timeResultCategory = FlowStatisticNames.HoldingTime;
                unitType = ObjectLabels.BatchMembersLabel;
                break;
            case DorvetecContainers.QueueStateType.LinkContentsQueue:
                resultSection = ElementStatisticNames.NumberOnLink;
                resultCategory = FlowStatisticNames.Content;
                timeResultSection = ElementStatisticNames.TimeOnLink;
                timeResultCategory = FlowStatisticNames.FlowTime;
                unitType = ObjectLabels.TravelersLabel;
                break;
            case DorvetecContainers.QueueStateType.StationContentsQueue:
                resultSection = ElementStatisticNames.NumberInStation;
                resultCategory = FlowStatisticNames.Content;
                timeResultSection = ElementStatisticNames.TimeInStation;
                timeResultCategory = FlowStatisticNames.HoldingTime;
                unitType = null;
                break;
            default:
                resultSection = ElementStatisticNames.NumberWaiting;
                resultCategory = GetStateVariable().Definition.DisplayName;
                timeResultSection = ElementStatisticNames.TimeWaiting;
                timeResultCategory = GetStateVariable().Definition.DisplayName;
                unitType = null;
                break;
        }

        // Nothing is reported until statistics are enabled. Mode2 is used when the average count
        // is above 0, and Mode1 is used otherwise. For example, a queue that never held an item
        // reports in Mode1.
        if (this.statistics is not null)
        {
            StatisticsMode includeInStatistics = AverageNumberWaitingStatistic() > 0 ? StatisticsMode.Mode2 : StatisticsMode.Mode1;
            statistics.ReportStatistic(resultSection, SummaryStatisticNames.Average, resultCategory, (IStatisticsSourceProvider)Owner, AverageNumberWaitingStatistic(), unitType, includeInStatistics, DorvetecEnums.UnitType.Unspecified);
            statistics.ReportStatistic(resultSection, SummaryStatisticNames.Minimum, resultCategory, (IStatisticsSourceProvider)Owner, MinimumNumberWaitingStatistic(), unitType, includeInStatistics, DorvetecEnums.UnitType.Unspecified);
            statistics.ReportStatistic(resultSection, SummaryStatisticNames.Maximum, resultCategory, (IStatisticsSourceProvider)Owner, MaximumNumberWaitingStatistic(), unitType, includeInStatistics, DorvetecEnums.UnitType.Unspecified);

            statistics.ReportStatistic(timeResultSection, SummaryStatisticNames.Average, timeResultCategory, (IStatisticsSourceProvider)Owner, AverageTimeWaitingStatistic(), unitType, includeInStatistics, DorvetecEnums.UnitType.Time);
            statistics.ReportStatistic(timeResultSection, SummaryStatisticNames.Minimum, timeResultCategory, (IStatisticsSourceProvider)Owner, MinimumTimeWaitingStatistic(), unitType, includeInStatistics, DorvetecEnums.UnitType.Time);
            statistics.ReportStatistic(timeResultSection, SummaryStatisticNames.Maximum, timeResultCategory, (IStatisticsSourceProvider)Owner, MaximumTimeWaitingStatistic(), unitType, includeInStatistics, DorvetecEnums.UnitType.Time);
        }
    }

    /// <summary>
    /// Does nothing when statistics are not enabled.
    /// </summary>
    public void ClearStatistics()
    {
        statistics?.RecordImmediateDeparture();
    }

    /// <summary>
    /// Every statistic getter below returns NaN while statistics are not enabled.
    /// </summary>
    public double MinimumNumberWaitingStatistic()
    {
        if (statistics is not null)
            return statistics.MinLength();
        return Double.NaN;
    }

    public double MaximumNumberWaitingStatistic()
    {
        if (statistics is not null)
            return statistics.MaxLength();
        return Double.NaN;
    }

    public double AverageNumberWaitingStatistic()
    {
        if (statistics is not null)
            return statistics.AverageLength();
        return Double.NaN;
    }

    public double MinimumTimeWaitingStatistic()
    {
        if (statistics is not null)
            return statistics.MinWait();
        return Double.NaN;
    }

    public double MaximumTimeWaitingStatistic()
    {
        if (statistics is not null)
            return statistics.MaxWait();
        return Double.NaN;
    }

    public double AverageTimeWaitingStatistic()
    {
        if (statistics is not null)
            return statistics.AverageWait();
        return Double.NaN;
    }

    public double MinimumCostWaitingStatistic()
    {
        if (statistics is not null)
            return statistics.MinCost();
        return Double.NaN;
    }

    public double MaximumCostWaitingStatistic()
    {
        if (statistics is not null)
            return statistics.MaxCost();
        return Double.NaN;
    }

    public double AverageCostWaitingStatistic()
    {
        if (statistics is not null)
            return statistics.AverageCost();
        return Double.NaN;
    }

    /// <summary>
    /// The queue's value everywhere (expression, table, formatted and state value) is its current
    /// item count.
    /// </summary>
    public override int NumberInQueue => GetItemQueue().Count();

    /// <summary>
    /// The setter ignores the value it is given and only raises a change notification, because the
    /// count changes only through inserts and removals.
    /// </summary>
    public override ExpressionValue ExpressionValue
    {
        get => (ExpressionValue)(double)GetItemQueue().Count();
        set => base.NotifyChange(StateInstance.ChangeKind.None, -1);
    }

    /// <summary>
    /// A no-op, like SetTableValue, CopyFromCore and the initialize and reset methods below:
    /// nothing but inserts and removals changes this state.
    /// </summary>
    public override void SetExpressionValueWithoutRunSpaceNotifications(ExpressionValue newValue)
    {
    }

    public override object TableValue(IStatisticsSettings ts)
    {
        return GetItemQueue().Count();
    }

    public override void SetTableValue(object value, IStatisticsSettings ts)
    {
    }

    public override string FormattedValue(IStatisticsSettings ts)
    {
        return GetItemQueue().Count().ToString();
    }

    /// <summary>
    /// Always 0.0, matching an empty queue.
    /// </summary>
    public override ExpressionValue InitialValue => (ExpressionValue)0.0;

    protected override void CopyFromCore(StateInstance source)
    {
    }

    internal override void InitializeStateImpl(StateInstance.InitializationMode stateInitializer)
    {
    }

    internal override void ResetState()
    {
    }

    /// <summary>
    /// Removes the head repeatedly, without the script, until the queue is empty, so each item
    /// still notifies and is returned to the pool. The mode argument is not used.
    /// </summary>
    public override void ClearState(DisplayMode mode)
    {
        while (GetItemQueue().Count() > 0)
        {
            var node = GetItemQueue().Head();
            RemoveItem(node);
        }
    }

    public override double StateValue
    {
        get
        {
            // Unlike the other count readers, this one first runs the model context's EnsureAccess
            // check, typed with a cross-thread exception.
            GetRunSpace().GetModelContext().EnsureAccess<GalteZa.DorvetecCrossThreadException>();
            return GetItemQueue().Count();
        }
        // Writes are ignored.
        set
        {
        }
    }

    #region DorvetecQueueStateFunctions

    /// <summary>
    /// The object is taken from the execution context's foreign component. The result is the same
    /// hours-minus-entry-time calculation as the TimeWaiting state function, and NaN when the
    /// object is not queued.
    /// </summary>
    public override double TimeWaiting(GalteZa.IExecutionContext executionContext)
    {
        var object1 = (executionContext as ExecutionContextBase).GetForeignComponent() as ObjectRunSpace;
        var node = GetItemQueue().FindByRunSpace(object1);
        if (node != null)
            return GetRunSpace().GetModelContext().CurrentHours() - node.GetEntryTime();
        return Double.NaN;
    }

    /// <summary>
    /// Same 1-based position as IndexOf(ObjectRunSpace), using the execution context's foreign
    /// component; it gives 0 when the object is absent.
    /// </summary>
    public override int IndexOf(GalteZa.IExecutionContext executionContext)
    {
        var object1 = (executionContext as ExecutionContextBase).GetForeignComponent() as ObjectRunSpace;
        return IndexOf(object1);
    }

    #endregion

}

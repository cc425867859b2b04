/*
 * Tracks, per material value, a running quantity level for a counter element, with its
 * time-weighted average, minimum and maximum since the last statistics reset. Initialize reads the
 * unit and counter type from the counter element, then attaches to either a queue (an insert adds
 * a delta, a removal subtracts it) or a transfer node (blocking flow adds, non-blocking flow
 * subtracts). Each transaction is evaluated once into a material and quantity pair, which is
 * stored under the transaction's source so that the same pair is reversed later. Per-material
 * figures live in parallel lists indexed through indexOfMaterial, and Clear detaches both event
 * sources.
 */
using System;
using System.Collections.Generic;
using Dorvetec.DorvetecEnums;
using App.Experiments;
using Buffers;
using Calendars;
using Descriptors;
using Expressions2;
using Localization;
using LogExpressions;
using ModelElements;
using Nodes;
using Properties;
using Properties2;
using Routing;
using Schedules;
using Storage;
using Tables;
using PooledRunSpace = DataTable2.PooledRunSpace;

namespace App.Inventory
{
    internal class StockLevelTracker : ElementRunSpace
    {
        /// <summary>
        /// Only these two counter types attach an event source in Initialize; any other type leaves
        /// the tracker with no subscription, so no quantities change.
        /// </summary>
        private const CounterType QueueCounterType = CounterType.CurrentCount;
        private const CounterType NodeCounterType = CounterType.NodeCount;

        private UnitType units;
        private CounterType counterType;
        private readonly CounterElement counterElement;
        /// <summary>
        /// Keeps the material and quantity pair computed when a transaction started, keyed by its
        /// source or entity, so the matching end subtracts exactly what was added even if the
        /// expressions would now evaluate differently.
        /// </summary>
        private readonly Dictionary<Object, KeyValuePair<ExpressionValue, Double>> transactionDeltas
            = new Dictionary<Object, KeyValuePair<ExpressionValue, Double>>();
        /// <summary>
        /// Maps each material to its position in the five parallel lists below; a new material is
        /// appended to all of them together, so each list holds indexOfMaterial.Count entries.
        /// </summary>
        private readonly Dictionary<ExpressionValue, Int32> indexOfMaterial = new Dictionary<ExpressionValue, Int32>();
        private readonly List<Double> quantityInStock = new List<Double>();
        private readonly List<Double> timeLastChanged = new List<Double>();
        /// <summary>
        /// Average level over the span from timeOfFirstReset to that material's last change;
        /// GetAverageQuantity extends it to the current time.
        /// </summary>
        private readonly List<Double> quantityRunningAverageCheckpoint = new List<Double>();
        private readonly List<Double> quantityInStockMin = new List<Double>();
        private readonly List<Double> quantityInStockMax = new List<Double>();
        private EntityKind stockQueue;
        private TransferNode counterNode;
        /// <summary>
        /// Model time in hours at the latest simulation-run initialization, where every average
        /// starts.
        /// </summary>
        private Double timeOfFirstReset;

        public StockLevelTracker(ObjectRunSpace parent, ModelRun modelRun, ModelElement associatedElement)
            : base(parent, modelRun, associatedElement)
        {
            counterElement = (CounterElement)associatedElement;
        }

        public UnitType GetUnitType()
        {
            return units;
        }

        private void SetUnitType(UnitType value)
        {
            units = value;
        }

        public CounterType GetCounterType()
        {
            return counterType;
        }

        private void SetCounterType(CounterType value)
        {
            counterType = value;
        }

        public EntityKind StockQueue
        {
            get { return stockQueue; }
            private set
            {
                // The reference check stops a second subscription to the same queue, and the old
                // queue is unsubscribed first so a replaced queue no longer updates this tracker.
                if (!ReferenceEquals(value, stockQueue))
                {
                    if (stockQueue != null)
                    {
                        stockQueue.QueueItemInserted -= material_TransactionOccurred;
                        stockQueue.QueueItemRemoved -= material_TransactionModified;
                    }
                    stockQueue = value;
                    if (stockQueue != null)
                    {
                        stockQueue.QueueItemInserted += material_TransactionOccurred;
                        stockQueue.QueueItemRemoved += material_TransactionModified;
                    }
                }
            }
        }

        public TransferNode Counter
        {
            get { return counterNode; }
            private set
            {
                // Same pattern for the node: the handler is moved from the old node to the new one
                // only when the reference changes.
                if (!ReferenceEquals(value, counterNode))
                {
                    if (counterNode != null)
                    {
                        counterNode.RemoveFlowChangedHandler(material_TransactionProcessed);
                    }
                    counterNode = value;
                    if (counterNode != null)
                    {
                        counterNode.AddFlowChangedHandler(material_TransactionProcessed);
                    }
                }
            }
        }

        public Double GetQuantity(ExpressionValue material)
        {
            Int32 index;
            if (indexOfMaterial.TryGetValue(material, out index))
            {
                return quantityInStock[index];
            }
            // Unknown materials read as zero, as they do in the average, minimum and maximum
            // getters.
            return 0.0;
        }

        public Double GetAverageQuantity(ExpressionValue material)
        {
            Int32 index;
            if (indexOfMaterial.TryGetValue(material, out index))
            {
                // Combines the checkpointed average up to the last change with the current level
                // held since then. Example: reset at 0 h, last change at 2 h with checkpoint 5,
                // current level 10, now 4 h gives (5×2 + 10×2) / 4 = 7.5.
                Double timeOfLastReset = timeOfFirstReset;
                Double timeOfLastChange = timeLastChanged[index];
                Double timeNow = GetModelContext().CurrentHours();
                Double denominator = Math.Max(timeNow - timeOfLastReset, 0.0);
                Double deltaTime = Math.Max(timeOfLastChange - timeOfLastReset, 0.0);
                // Clamped to the denominator so a level set before the latest reset counts only
                // from the reset; deltaTime is then 0 and the result equals the current level.
                Double elapsedSinceLastChange = Math.Min(Math.Max(timeNow - timeOfLastChange, 0.0), denominator);
                // At the reset instant no time has passed, so the current level is returned
                // instead of dividing by zero.
                if (denominator == 0.0)
                    return quantityInStock[index];
                return (quantityRunningAverageCheckpoint[index] * deltaTime + quantityInStock[index] * elapsedSinceLastChange) / denominator;
            }
            return 0;
        }

        public Double GetMinimumQuantity(ExpressionValue material)
        {
            Int32 index;
            if (indexOfMaterial.TryGetValue(material, out index))
            {
                return quantityInStockMin[index];
            }
            return 0.0;
        }

        public Double GetMaximumQuantity(ExpressionValue material)
        {
            Int32 index;
            if (indexOfMaterial.TryGetValue(material, out index))
            {
                return quantityInStockMax[index];
            }
            return 0.0;
        }

        public override void Initialize(Boolean modelInitialization, Boolean simulationRun)
        {
            base.Initialize(modelInitialization, simulationRun);
            if (modelInitialization)
            {
                // The unit type comes from the key expression and the counter type from the value
                // expression, each evaluated as an enum in this run space's context.
                this.SetUnitType((UnitType)counterElement.GetKeyExpression().GetEnumValue((ExecutionContext)this, ParentRunSpace));

                this.SetCounterType((CounterType)counterElement.GetValueExpression().GetEnumValue((ExecutionContext)this, ParentRunSpace));
                switch (GetCounterType())
                {
                    case QueueCounterType:
                        StockQueue = ElementResolver.ResolveTyped((ExecutionContext)this, counterElement.GetQueueState());
                        break;
                    case NodeCounterType:
                        Counter = ElementResolver.ResolveSpecificElement<TransferNode>((ExecutionContext)this, (PropertyInstance)counterElement.GetNode(), false, false);
                        break;
                }
                // Model initialization discards every tracked material and pending transaction; a
                // simulation-run reset alone keeps the current levels.
                transactionDeltas.Clear();
                indexOfMaterial.Clear();
                quantityInStock.Clear();
                timeLastChanged.Clear();
                quantityRunningAverageCheckpoint.Clear();
                quantityInStockMin.Clear();
                quantityInStockMax.Clear();
            }
            if (simulationRun)
            {
                // Statistics restart from the current level: checkpoint, minimum and maximum all
                // take the quantity, and the reset time moves to now, so averages cover only the
                // new run.
                for (Int32 m = 0; m < quantityInStock.Count; m++)
                {
                    quantityRunningAverageCheckpoint[m] = quantityInStock[m];
                    quantityInStockMin[m] = quantityInStock[m];
                    quantityInStockMax[m] = quantityInStock[m];
                }
                timeOfFirstReset = GetModelContext().CurrentHours();
            }
        }

        public override UnitType DynamicUnits
        {
            get { return GetUnitType(); }
        }

        public override void GetReportedStatistics(IStatisticsArchive statisticResults)
        {
            if (this.ShouldReportStatistics())
            {
                foreach (ExpressionValue material in indexOfMaterial.Keys)
                {
                    // Each material is reported under its string form, with the dynamic unit type.
                    statisticResults.ReportStatistic(ElementStatisticNames.Count, SummaryStatisticNames.Average, material.ToString(), (IStatisticsSourceProvider)this, GetAverageQuantity(material), null, StatisticsMode.Mode1, GetUnitType());
                    statisticResults.ReportStatistic(ElementStatisticNames.Count, SummaryStatisticNames.Minimum, material.ToString(), (IStatisticsSourceProvider)this, GetMinimumQuantity(material), null, StatisticsMode.Mode1, GetUnitType());
                    statisticResults.ReportStatistic(ElementStatisticNames.Count, SummaryStatisticNames.Maximum, material.ToString(), (IStatisticsSourceProvider)this, GetMaximumQuantity(material), null, StatisticsMode.Mode1, GetUnitType());
                }
            }
        }

        public override void Clear(DisplayMode clearType)
        {
            // Setting both sources to null before the base Clear runs the setters, which
            // unsubscribe the handlers.
            this.StockQueue = null;
            this.Counter = null;
            base.Clear(clearType);
        }

        private void material_TransactionOccurred(Object sender, EntityEventArgs e)
        {
            // The data source is the queue run space's ParentOverride when set, otherwise its
            // DataSourceParent; table row references are passed only when the source has a token
            // run space.
            var delta = GetTransactionDelta(e.Source().AssociatedObjectRunSpace,
                e.Kind().GetRunSpace().ParentOverride ?? e.Kind().GetRunSpace().DataSourceParent, e.Source().TokenRunSpace?.tableRowReferences);
            UpdateStatistics(delta);
            // The delta is applied first and then stored under the source; Dictionary.Add throws
            // if that source is already stored.
            transactionDeltas.Add(e.Source(), delta);
        }

        private void material_TransactionModified(Object sender, ResourceEventArgs e)
        {
            // The indexer throws KeyNotFoundException if no delta was stored for this source.
            var delta = transactionDeltas[e.Source()];
            UpdateStatisticsForModifiedTransaction(delta);
            transactionDeltas.Remove(e.Source());
        }

        private void material_TransactionProcessed(Object sender, PathEventArgs e)
        {
            if (e.isBlocking)
            {
                // Blocking flow evaluates the entity's delta with the node as data source and no
                // table rows; the next non-blocking event for that entity subtracts the stored
                // pair.
                var delta = GetTransactionDelta((ObjectRunSpace)e.entity,
                                                (ObjectRunSpace)e.node,
                                                null);
                UpdateStatistics(delta);
                transactionDeltas.Add(e.entity, delta);
            }
            else
            {
                var delta = transactionDeltas[e.entity];
                UpdateStatisticsForModifiedTransaction(delta);
                transactionDeltas.Remove(e.entity);
            }
        }

        private KeyValuePair<ExpressionValue, Double> GetTransactionDelta(ObjectRunSpace associatedObjectRunSpace, ObjectRunSpace dataSource, RunSpaceTableCache tableRowReferences = null)
        {
            // Borrows a pooled token run space built from the object, data source and table rows,
            // evaluates both expressions in it, and disposes it at the end of the using block even
            // if evaluation throws.
            using (PooledRunSpace context = GetRunContext().GetTokenRunSpacePool().Acquire(associatedObjectRunSpace, (ElementRunSpace)dataSource, ParentRunSpace, tableRowReferences))
            {
                var material = counterElement.GetUnitType().Evaluate((ExecutionContext)context, ParentRunSpace, this, null, true, -1);
                var quantity = counterElement.GetCounterType().Evaluate((ExecutionContext)context, ParentRunSpace, this, null, true, -1).GetNumber();
                return new KeyValuePair<ExpressionValue, Double>(material, quantity);
            }
        }

        private void UpdateStatistics(KeyValuePair<ExpressionValue, Double> delta)
        {
            Int32 index;
            // For a known material the average is checkpointed before the level and timestamp
            // change, so the old level is weighted by the time it was actually held; swapping
            // these steps would credit the new level to the past interval.
            if (indexOfMaterial.TryGetValue(delta.Key, out index))
            {
                quantityRunningAverageCheckpoint[index] = GetAverageQuantity(delta.Key);
                quantityInStock[index] += delta.Value;
                timeLastChanged[index] = GetModelContext().CurrentHours();
                quantityInStockMin[index] = Math.Min(quantityInStockMin[index], quantityInStock[index]);
                quantityInStockMax[index] = Math.Max(quantityInStockMax[index], quantityInStock[index]);
            }
            else
            {
                // A new material starts with checkpoint 0 and with minimum and maximum taken
                // against 0: a first delta of 3 gives minimum 0 and maximum 3.
                quantityRunningAverageCheckpoint.Add(0.0);
                indexOfMaterial.Add(delta.Key, indexOfMaterial.Count);
                quantityInStock.Add(delta.Value);
                timeLastChanged.Add(GetModelContext().CurrentHours());
                quantityInStockMin.Add(Math.Min(delta.Value, 0.0));
                quantityInStockMax.Add(Math.Max(delta.Value, 0.0));
            }
        }

        private void UpdateStatisticsForModifiedTransaction(KeyValuePair<ExpressionValue, Double> delta)
        {
            Int32 index = indexOfMaterial[delta.Key]; // There was a matching transaction start
            // Same order as UpdateStatistics: checkpoint first, then the level and timestamp.
            quantityRunningAverageCheckpoint[index] = GetAverageQuantity(delta.Key);
            // The difference goes through SnapToZero with 1e-08 before it is stored, and minimum
            // and maximum are then updated from that stored value.
            quantityInStock[index] = DoubleExtensions.SnapToZero(quantityInStock[index] - delta.Value, 1e-08);
            timeLastChanged[index] = GetModelContext().CurrentHours();
            quantityInStockMin[index] = Math.Min(quantityInStockMin[index], quantityInStock[index]);
            quantityInStockMax[index] = Math.Max(quantityInStockMax[index], quantityInStock[index]);
        }
    }
}

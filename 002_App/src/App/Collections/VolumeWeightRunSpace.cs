/*
 * Keeps live volume and weight totals for a queue of traveling entities. UpdateStatistics sums
 * each queued item's volume and weight states into two RampValue objects stamped with the current
 * model hours. A Valid flag caches this result until an insert, a removal or a change in a
 * subscribed item state clears it. The read accessors recompute lazily. Parameters are exposed by
 * index: 0 Volume, 1 Volume rate, 2 Weight, 3 Weight rate, the same order as
 * VolumeWeightState.Parameters.
 */
using System;

using Dorvetec;
using DorvetecEnums = Dorvetec.DorvetecEnums;

namespace App.Collections
{
    using Bindings;
    using Resources2;

    /// <summary>
    /// The per-run-space object, created by VolumeWeightStateInstance.CreateStateRunSpace.
    /// </summary>
    internal class VolumeWeightRunSpace : Definitions.QueueState<Nodes.TravelingEntity>
    {
        public VolumeWeightRunSpace(VolumeWeightStateInstance parent, LogExpressions.ElementRunSpace runSpace)
            : base(parent, runSpace)
        {
            // Both ramps start at zero and Valid starts false, so the first read runs
            // UpdateStatistics.
            this.CumulativeVolume = new RampValue(0, 0, 0, 0, 0);
            this.CumulativeWeight = new RampValue(0, 0, 0, 0, 0);
        }

        private void Invalidate()
        {
            // Only the flag is cleared here. The totals are rebuilt on the next read, so several
            // changes in a row cost one recomputation.
            this.Valid = false;
        }

        private void UpdateStatistics()
        {
            // The Weighted totals add up each item's StartValue, while dVol and dWgt add up each
            // item's current Value.
            double dVol = 0, dVolWeighted = 0;
            double dWgt = 0, dWgtWeighted = 0;
            using (Routing.EntryQueue<Nodes.TravelingEntity>.EntryEnumerator enumerator = this.GetItemQueue().CreateEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    App.Experiments.QueueEntry<Nodes.TravelingEntity> item = enumerator.Current;
                    dVol += item.GetItem().GetVolumeState().Value;
                    dVolWeighted += item.GetItem().GetVolumeState().StartValue;
                    dWgt += item.GetItem().GetWeightState().Value;
                    dWgtWeighted += item.GetItem().GetWeightState().StartValue;
                }
            }

            // Both ramps get the same model-clock timestamp, so their ValueAt and slope refer to
            // one instant.
            double dNow = this.GetRunSpace().GetModelContext().CurrentHours();

            this.CumulativeVolume.SetState(dVol, dVolWeighted, dNow);

            // When the summed volume is exactly zero, for example in an empty queue, the ramp's
            // current value is clamped after SetState.
            if (dVol == 0)
            {
                this.CumulativeVolume.ClampCurrentValue();
            }

            this.CumulativeWeight.SetState(dWgt, dWgtWeighted, dNow);
            if (dWgt == 0)
            {
                this.CumulativeWeight.ClampCurrentValue();
            }

            // The flag is set only after both ramps are updated, so a read never sees one ramp
            // refreshed and the other stale.
            this.Valid = true;

        }

        /// <summary>
        /// Get the Instantaneous Volume.
        /// </summary>
        public double TotalMaxLevel
        {
            get
            {
                // This total is computed fresh on every call and does not use the Valid cache.
                double volume = 0;
                using (Routing.EntryQueue<Nodes.TravelingEntity>.EntryEnumerator enumerator = this.GetItemQueue().CreateEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        App.Experiments.QueueEntry<Nodes.TravelingEntity> content = enumerator.Current;
                        //Use the larger of the volume and weight levels
                        volume += Math.Max(content.GetItem().GetVolumeState().Value, content.GetItem().GetWeightState().Value);
                    }
                }
                return volume;
            }
        }

        public double Volume
        {
            get
            {
                if (this.Valid == false)
                {
                    this.UpdateStatistics();
                }

                // The value is evaluated on the ramp at the current hours, so it can change
                // between recomputations without another UpdateStatistics.
                return this.CumulativeVolume.ValueAt(this.GetRunSpace().GetModelContext().CurrentHours());
            }
        }

        public double VolumeRate
        {
            get
            {
                if (this.Valid == false)
                {
                    this.UpdateStatistics();
                }

                // This is the slope from the last SetState, unlike Volume, which is evaluated at
                // the current hours.
                return this.CumulativeVolume.GetSlope();
            }
        }

        public double GetVolumeTimeToCross(double nBelow, DorvetecEnums.CrossDirection direction)
        {
            if (this.Valid == false)
            {
                this.UpdateStatistics();
            }

            // The crossing time is measured from the current model hours on the cached volume
            // ramp.
            return this.CumulativeVolume.TimeToCross(nBelow, direction, this.GetRunSpace().GetModelContext().CurrentHours());
        }

        public double Weight
        {
            get
            {
                if (Valid == false)
                {
                    this.UpdateStatistics();
                }

                return this.CumulativeWeight.ValueAt(this.GetRunSpace().GetModelContext().CurrentHours());
            }
        }

        public double WeightRate
        {
            get
            {
                if (Valid == false)
                {
                    this.UpdateStatistics();
                }

                return this.CumulativeWeight.GetSlope();
            }
        }

        public double GetWeightTimeToCross(double nBelow, DorvetecEnums.CrossDirection direction)
        {
            if (this.Valid == false)
            {
                this.UpdateStatistics();
            }

            return this.CumulativeWeight.TimeToCross(nBelow, direction, this.GetRunSpace().GetModelContext().CurrentHours());
        }

        public override void SetParameter(int paramId, Expressions2.ExpressionValue value)
        {
            // Bring the statistics up to date.
            this.UpdateStatistics();

            // Notify subscribers that a value changed.
            this.NotifyChange(StateInstance.ChangeKind.None, -1);
            base.SetParameter(paramId, value);
        }

        public override void SetParameterWithoutRunSpaceNotifications(int paramId, Expressions2.ExpressionValue value)
        {
            // Bring the statistics up to date.
            this.UpdateStatistics();

            // This matches SetParameter, but no change notification is raised.
            base.SetParameterWithoutRunSpaceNotifications(paramId, value);
        }

        public override Expressions2.ExpressionValue GetParameter(int paramId)
        {
            // The indices 0 to 3 match the names in VolumeWeightState.Parameters. Any other index
            // goes to the base state.
            switch (paramId)
            {
                case 0: return (Expressions2.ExpressionValue)this.Volume;
                case 1: return (Expressions2.ExpressionValue)this.VolumeRate;
                case 2: return (Expressions2.ExpressionValue)this.Weight;
                case 3: return (Expressions2.ExpressionValue)this.WeightRate;
                default: return base.GetParameter(paramId);
            }
        }

        public override bool IsContinuous(int paramId)
        {
            // Only the levels (0 Volume, 2 Weight) are continuous. Their rates at 1 and 3 fall to
            // the base.
            if (paramId == 0 || paramId == 2)
            {
                return true;
            }

            return base.IsContinuous(paramId);
        }

        public override bool IsRateParameter(int paramId, int index)
        {
            // Each level is paired with its rate index: 0 with 1, and 2 with 3. Any other
            // parameter returns false without asking the base.
            switch (paramId)
            {
                case 0: return index == 1; //Volume
                case 2: return index == 3; //Weight
                default: return false;
            }
        }

        /// <summary>
        /// Only the two levels have a rate here, served from the same cached ramp slopes as
        /// VolumeRate and WeightRate.
        /// </summary>
        public override double GetRateValue(int paramId)
        {
            switch (paramId)
            {
                case 0: return this.VolumeRate;
                case 2: return this.WeightRate;
                default: return base.GetRateValue(paramId);
            }
        }

        public override double GetTimeUntilCross(int paramId, double value,
            DorvetecEnums.CrossDirection direction)
        {
            switch (paramId)
            {
                case 0:
                    return this.GetVolumeTimeToCross(value, direction);
                case 2:
                    return this.GetWeightTimeToCross(value, direction);
                default:
                    return base.GetTimeUntilCross(paramId, value, direction);
            }
        }

        public override String FormattedParameterValue(Descriptors.IStatisticsSettings bestUnit, int index)
        {
            switch (index)
            {
                case 0: return Descriptors.UnitTypeHelper.FormatValue(this.Volume, bestUnit, DorvetecEnums.UnitType.Volume);
                case 1: return Descriptors.UnitTypeHelper.FormatValue(this.VolumeRate, bestUnit, DorvetecEnums.UnitType.VolumeRate);
                case 2: return Descriptors.UnitTypeHelper.FormatValue(this.Weight, bestUnit, DorvetecEnums.UnitType.Weight);
                case 3: return Descriptors.UnitTypeHelper.FormatValue(this.WeightRate, bestUnit, DorvetecEnums.UnitType.WeightRate);
                default: return base.FormattedParameterValue(bestUnit, index);
            }
        }

        internal override Properties.ValueState GetStateSnapshot(int paramId)
        {
            // The snapshot reads the ramps directly without checking Valid, so it reflects the
            // last UpdateStatistics.
            double dNow = Owner.GetModelContext().CurrentHours();
            switch (paramId)
            {
                case 0:
                    // The fields are the current time, the ramp value at that time, the ramp's
                    // stored current value, its slope, then 0 and false.
                    return new Properties.ValueState(dNow, this.CumulativeVolume.ValueAt(dNow), this.CumulativeVolume.GetCurrentValue(), this.CumulativeVolume.GetSlope(), 0, false);
                case 2:
                    return new Properties.ValueState(dNow, this.CumulativeWeight.ValueAt(dNow), this.CumulativeWeight.GetCurrentValue(), this.CumulativeWeight.GetSlope(), 0, false);
            }
            return base.GetStateSnapshot(paramId);
        }

        private Properties.RuleVisitor changeHandler;
        private Properties.RuleVisitor ChangeHandler
        {
            get
            {
                // One RuleVisitor is created lazily and reused, so AddSubscription and
                // RemoveSubscription receive the same handler instance.
                if (this.changeHandler == null)
                    this.changeHandler = new Properties.RuleVisitor(this.HandleUtilizationChangeEvent);

                return this.changeHandler;
            }
        }

        private void HandleUtilizationChangeEvent(StateInstance runSpace)
        {
            // Any change in a subscribed item's volume or weight drops the cache and passes the
            // change on to this state's own subscribers.
            this.Invalidate();
            this.NotifyChange(StateInstance.ChangeKind.None, -1);
        }

        /// <summary>
        /// Subscription is only to the volume and weight states, so changes only to the
        /// creation-time values do not invalidate the cache.
        /// </summary>
        protected override void NotifyQueueItemInsertedCore(App.Experiments.QueueEntry<Nodes.TravelingEntity> element)
        {
            // Listen for changes to the item's state.
            element.GetItem().GetVolumeState().AddSubscription(this.ChangeHandler, default(Nullable<StateInstance.NotificationScope>));
            element.GetItem().GetWeightState().AddSubscription(this.ChangeHandler, default(Nullable<StateInstance.NotificationScope>));

            // A new item changes the sums, so the cache is dropped after the subscriptions are
            // added.
            this.Invalidate();
            base.NotifyQueueItemInsertedCore(element);
        }

        protected override void NotifyQueueItemRemovedCore(App.Experiments.QueueEntry<Nodes.TravelingEntity> element)
        {
            // Stop listening for changes to the item's state.
            element.GetItem().GetVolumeState().RemoveSubscription(this.ChangeHandler, default(Nullable<StateInstance.NotificationScope>));
            // These mirror the insert subscriptions, so a removed item no longer invalidates this
            // queue's totals.
            element.GetItem().GetWeightState().RemoveSubscription(this.ChangeHandler, default(Nullable<StateInstance.NotificationScope>));

            this.Invalidate();
            base.NotifyQueueItemRemovedCore(element);
        }

        /// <summary>
        /// The volume ramp holds the summed level, its slope and the time of the last refresh.
        /// </summary>
        private RampValue CumulativeVolume;

        private RampValue CumulativeWeight;

        /// <summary>
        /// True while the ramps match the queue contents. It is cleared by Invalidate and set by
        /// UpdateStatistics.
        /// </summary>
        private bool Valid;
    }
}

/*
 * Holds one flow's limits and turns them into a current volume rate and a current weight rate.
 * Each flow has a constraining limit and a starving limit, and each can be set as a volume rate, a
 * weight rate or both. Each limit getter converts between volume and weight through EntityDensity
 * and takes the smaller value, and updateCurrentRates takes the smaller of the starving and
 * constraining limits. Setters pass the old and new value to a subclass hook, store the new value,
 * recompute the rates and then notify the subclass. Starving changes are held back while a scope
 * from BeginStarvationScope is active. ResetFlows clears every value and stops later setters from
 * doing anything.
 */
using System;
using Localization;
using LogExpressions;
using Nodes;
using Support;

namespace AllocationModel {
    internal abstract class FlowConstraintBase {
        /// <summary>
        /// Picks a location name for trace text by trying the tail link, then the pending link,
        /// then the container ref. A null entity, or no named location, gives the localized
        /// "unknown" string.
        /// </summary>
        protected static string GetEntityName(TravelingEntity o) {
            ElementRunSpace location = o?.GetTailLink();
            if (location == null) {
                location = o?.GetPendingLink();
                if (location == null) {
                    location = o?.GetContainerRef();
                }
            }
            string name = location?.HierarchicalName;
            if (name == null) {
                name = ResourceStrings.RegulatorFlowEntityLocationUnknown();
            }
            return name;
        }

        /// <summary>
        /// Set only by ResetFlows. After that, every Set* method returns at once, so a released
        /// constraint cannot be given new limits.
        /// </summary>
        private bool m_disposed;
        /// <summary>
        /// Null means "never set", which is not the same as unlimited. A getter treats a null value
        /// as absent and falls back to the other unit, or to 0.0 when both are null.
        /// </summary>
        private double? m_volumeConstraint;
        private double? m_weightConstraint;

        public void SetConstrainingVolumeFlow(double constraint) {
            if (this.m_disposed) {
                return;
            }
            // A nullable compared with a double is unequal while it is null, so the first call
            // always goes through. Setting the same value again fires no hooks and no rate update.
            if (m_volumeConstraint != constraint) {
                // The hook runs before the store so it can see the previous value, which is null
                // on the first call.
                this.OnConstrainingVolumeFlow(this.m_volumeConstraint, constraint);
                this.m_volumeConstraint = constraint;
                this.updateCurrentRates();
                this.OnConstraintChanged();
            }
        }

        public void SetConstrainingVolumeUnlimited() {
            if (this.m_disposed) {
                return;
            }
            // Any infinity, positive or negative, counts as already unlimited, so this call then
            // does nothing.
            if (m_volumeConstraint == null || !double.IsInfinity((double)m_volumeConstraint))  {
                this.OnConstrainingVolumeFlow(m_volumeConstraint, Double.PositiveInfinity);
                m_volumeConstraint = Double.PositiveInfinity;
                this.updateCurrentRates();
                this.OnConstraintChanged();
            }
        }

        /// <summary>
        /// Worked example: volume constraint 10, weight constraint 16, density 2. The weight
        /// converts to 16 / 2 = 8 volume, and Min(10, 8) gives 8. If only weight were set, the
        /// result would be 8. With density 0, a positive weight converts to infinity, so the volume
        /// value wins.
        /// </summary>
        public double GetConstrainingVolumeLimit() {
            if (m_volumeConstraint != null && m_weightConstraint != null) {
                return Math.Min((double)m_volumeConstraint, (double)m_weightConstraint / this.EntityDensity);
            } else if (m_volumeConstraint != null) {
                return (double)m_volumeConstraint;
            } else if (m_weightConstraint != null) {
                return (double)m_weightConstraint / this.EntityDensity;
            } else {
                // With no constraint of either kind the limit is 0.0, so updateCurrentRates yields
                // a zero rate until some value is set.
                return 0.0;
            }
        }

        public void SetConstrainingWeightFlow(double constraint) {
            if (this.m_disposed) {
                return;
            }
            if (m_weightConstraint != constraint) {
                this.OnConstrainingWeightFlow(this.m_weightConstraint, constraint);
                this.m_weightConstraint = constraint;
                this.updateCurrentRates();
                this.OnConstraintChanged();
            }
        }

        public void SetConstrainingWeightUnlimited() {
            if (this.m_disposed) {
                return;
            }
            if (m_weightConstraint == null || !double.IsInfinity((double)m_weightConstraint))  {
                OnConstrainingWeightFlow(m_weightConstraint, Double.PositiveInfinity);
                m_weightConstraint = Double.PositiveInfinity;
                this.updateCurrentRates();
                this.OnConstraintChanged();
            }
        }

        /// <summary>
        /// Mirror of the volume getter, converting volume to weight by multiplying by density. With
        /// volume 10, weight 16 and density 2, the volume converts to 20, and Min(16, 20) gives 16.
        /// </summary>
        public double GetConstrainingWeightLimit() {
            if (m_weightConstraint != null && m_volumeConstraint != null) {
                return Math.Min((double)m_weightConstraint, (double)m_volumeConstraint * this.EntityDensity);
            } if (m_weightConstraint != null) {
                return (double)m_weightConstraint;
            } else if (m_volumeConstraint != null) {
                return (double)m_volumeConstraint * this.EntityDensity;
            } else {
                return 0.0;
            }
        }

        /// <summary>
        /// An unlimited (infinite) value still counts as a constraint here, because only null is
        /// treated as absent.
        /// </summary>
        public bool HasConstraint() {
            return (m_volumeConstraint != null) || (m_weightConstraint != null);
        }

        /// <summary>
        /// Mass per volume of the entity, used by all four limit getters to convert between weight
        /// and volume.
        /// </summary>
        protected abstract double EntityDensity { get; }
        protected abstract void OnConstraintChanged();

        private double? m_starvingVolumeFlow;

        private double? m_starvingWeightFlow;

        public void SetStarvingVolumeFlow(double starvingVolumeFlow) {
            if (this.m_disposed) {
                return;
            }
            // Unlike the constraint setters, a starving change goes through UnlockAndResume. That
            // path can defer the rate update and raises OnStarvationChanged, not
            // OnConstraintChanged.
            if (m_starvingVolumeFlow != starvingVolumeFlow) {
                this.OnStarvingVolumeFlow(m_starvingVolumeFlow, starvingVolumeFlow);
                m_starvingVolumeFlow = starvingVolumeFlow;
                this.UnlockAndResume();
            }
        }

        public void SetStarvingVolumeUnlimited() {
            if (this.m_disposed) {
                return;
            }
            // Same rule as the constraint version: any infinity counts as already unlimited.
            if (m_starvingVolumeFlow == null || !double.IsInfinity((double)m_starvingVolumeFlow)) {
                this.OnStarvingVolumeFlow(m_starvingVolumeFlow, Double.PositiveInfinity);
                m_starvingVolumeFlow = Double.PositiveInfinity;
                this.UnlockAndResume();
            }
        }

        /// <summary>
        /// Same combination rule as GetConstrainingVolumeLimit, applied to the starving values.
        /// </summary>
        public double GetStarvingVolumeLimit() {
            if (m_starvingVolumeFlow != null && m_starvingWeightFlow != null) {
                return Math.Min((double)m_starvingVolumeFlow, (double)m_starvingWeightFlow / this.EntityDensity);
            } else if (m_starvingVolumeFlow != null) {
                return (double)m_starvingVolumeFlow;
            } else if (m_starvingWeightFlow != null) {
                return (double)m_starvingWeightFlow / this.EntityDensity;
            } else {
                return 0.0;
            }
        }

        public void SetStarvingWeightFlow(double starvingWeightFlow) {
            if (this.m_disposed) {
                return;
            }
            if (m_starvingWeightFlow != starvingWeightFlow) {
                this.OnStarvingWeightFlow(m_starvingWeightFlow, starvingWeightFlow);
                m_starvingWeightFlow = starvingWeightFlow;
                this.UnlockAndResume();
            }
        }

        public void SetStarvingWeightUnlimited() {
            if (this.m_disposed) {
                return;
            }
            if (m_starvingWeightFlow == null || !double.IsInfinity((double)m_starvingWeightFlow)) {
                this.OnStarvingWeightFlow(m_starvingWeightFlow, Double.PositiveInfinity);
                m_starvingWeightFlow = Double.PositiveInfinity;
                this.UnlockAndResume();
            }
        }

        /// <summary>
        /// Same combination rule as GetConstrainingWeightLimit, applied to the starving values.
        /// </summary>
        public double GetStarvingWeightLimit() {
            if (m_starvingWeightFlow != null && m_starvingVolumeFlow != null) {
                return Math.Min((double)m_starvingWeightFlow, (double)m_starvingVolumeFlow * this.EntityDensity);
            } if (m_starvingWeightFlow != null) {
                return (double)m_starvingWeightFlow;
            } else if (m_starvingVolumeFlow != null) {
                return (double)m_starvingVolumeFlow * this.EntityDensity;
            } else {
                return 0.0;
            }
        }

        /// <summary>
        /// Created on first use by volumeFlowLock, with OnLockReleased as its callback.
        /// UnlockAndResume reads this field directly so a check never creates one.
        /// </summary>
        private NestingCounter m_volumeFlowLock;
        private NestingCounter volumeFlowLock {
            get {
                if (this.m_volumeFlowLock == null) {
                    this.m_volumeFlowLock = new NestingCounter(this.OnLockReleased);
                }
                return this.m_volumeFlowLock;
            }
        }

        /// <summary>
        /// Applies a starving change that UnlockAndResume skipped while a scope was active.
        /// </summary>
        private void OnLockReleased() {
            this.RecalculateStarvationRate();
        }

        /// <summary>
        /// While the returned scope is active, starving setters store their values but do not
        /// recompute rates. Dispose the scope to end it.
        /// </summary>
        public IDisposable BeginStarvationScope() {
            return this.volumeFlowLock.CreateScope();
        }

        private void UnlockAndResume() {
            // If no scope was ever created, the field is null and the recalculation runs at once.
            if (m_volumeFlowLock != null && m_volumeFlowLock.IsActive) {
                return;
            }
            this.RecalculateStarvationRate();
        }

        /// <summary>
        /// Rates first, then the subclass notification, so OnStarvationChanged sees the new current
        /// rates.
        /// </summary>
        private void RecalculateStarvationRate() {
            this.updateCurrentRates();
            this.OnStarvationChanged();
        }

        protected bool HasStarvingFlow() {
            return (m_starvingVolumeFlow != null || m_starvingWeightFlow != null);
        }

        protected void ResetFlows() {
            // Set before the values are cleared, so any setter reached from the update below does
            // nothing.
            this.m_disposed = true;
            this.m_weightConstraint = null;
            this.m_volumeConstraint = null;
            this.m_starvingWeightFlow = null;
            this.m_starvingVolumeFlow = null;
            // With every value null, all limits become 0.0, so both current rates drop to zero.
            // The subclass gets UpdateDonorAndReceiverRates if they were non-zero, unless
            // DoUpdateCurrentRates is false.
            this.updateCurrentRates();
        }

        private double currentVolumeFlowRate;
        private double currentWeightFlowRate;

        public double GetCurrentVolumeRate() {
            return currentWeightFlowRate;
        }

        public double GetCurrentWeightRate() {
            return currentVolumeFlowRate;
        }

        /// <summary>
        /// Subclasses can return false to skip rate recomputation entirely. Setters still store
        /// their values in that case.
        /// </summary>
        protected virtual bool DoUpdateCurrentRates { get { return true; } }

        private void updateCurrentRates() {
            if (!this.DoUpdateCurrentRates) {
                return;
            }
            bool anythingChanged = false;
            // Worked example: starving weight 12, constraining weight 16, no volumes set. The
            // result is Min(12, 16) = 12. If the starving weight were unset, the starving limit
            // would be 0.0 and the rate would be 0.
            double newWeightFlowRate = Math.Min(this.GetStarvingWeightLimit(), this.GetConstrainingWeightLimit());
            if (currentWeightFlowRate != newWeightFlowRate) {
                currentWeightFlowRate = newWeightFlowRate;
                anythingChanged = true;
            }
            double newVolumeFlowRate = Math.Min(this.GetStarvingVolumeLimit(), this.GetConstrainingVolumeLimit());
            if (currentVolumeFlowRate != newVolumeFlowRate) {
                currentVolumeFlowRate = newVolumeFlowRate;
                anythingChanged = true;
            }
            // The subclass hears about rates only when at least one of them actually changed.
            if (anythingChanged) {
                this.UpdateDonorAndReceiverRates();
            }
        }
        
        protected abstract void UpdateDonorAndReceiverRates();
        
        protected abstract void OnStarvingVolumeFlow(double? oldVolume, double newVolume);
        protected abstract void OnStarvingWeightFlow(double? oldWeight, double newWeight);

        protected abstract void OnConstrainingVolumeFlow(double? oldFlow, double newFlow);
        protected abstract void OnConstrainingWeightFlow(double? oldFlow, double newFlow);
        protected abstract void OnStarvationChanged();
    }
}

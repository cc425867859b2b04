/*
 * A state whose stored value is a ramp with a slope over model hours. Reads never go below zero,
 * and a negative write is reported as a runtime error. Rate changes on parameter 0 are checked by
 * the run space, and a ramp that has run below zero is restarted from 0 before it takes the new
 * slope. Crossing times for the value itself use the same restart. Changes of kind 0 are also sent
 * to the owning TravelingEntity.
 */
using System;
using App.Collections;
using Bindings;
using Expressions2;
using Localization;
using LogExpressions;
using Nodes;

namespace ValueProviders;
class Quantity : CostValues {
    public Quantity(StateVariable2 definition, ElementRunSpace owner) : base(definition, owner) {
    }

    public override ExpressionValue ExpressionValue {
        get {
            var current = StoredValue.ValueAt(GetRunSpace()!.GetModelContext().CurrentHours());
            // A ramp that has run down to, say, -3 at the current hour reads as 0.
            if (current < 0) {
                return 0;
            }

            return current;
        }
        set {
            // A negative value is reported to the run space's error handler, but it is still
            // passed on to the base setter.
            if (value < 0) {
                GetRunSpace()!.runtimeErrorHandler(GetRunSpace()!.GetModelContext().CurrentHours(), null, (ObjectInstance)GetRunSpace()!.ElementDefinition, null,
                    String.Format(ResourceStrings.ErrorVolumeStateAssigningNegativeValue(), value, Name), null);
            }

            base.ExpressionValue = value;
        }
    }

    public override double GetTimeUntilCross(int index, double threshold, Dorvetec.DorvetecEnums.CrossDirection direction) {
        // Index -1 is the value itself. Every other index goes straight to the base.
        if (index == -1) {
            // A negative threshold yields -1 without consulting the ramp, since reads never go
            // below 0.
            if (threshold < 0) {
                return -1;
            }

            var now = GetRunSpace()!.GetModelContext().CurrentHours();
            if (StoredValue.ValueAt(now) < 0) {
                // When the raw ramp is negative, the crossing is taken from the ramp restarted at
                // 0 now with its current slope, which matches what a read reports.
                RampValue projected = StoredValue;

                projected.Advance(0, now);
                projected.ShiftSegment(StoredValue.GetSlope(), now);
                return projected.TimeToCross(threshold, direction, Owner.GetModelContext().CurrentHours());
            }
        }

        return base.GetTimeUntilCross(index, threshold, direction);
    }

    protected override bool AssignParameterCore(int index, double value) {
        // Parameter 0 is the rate. If the rate is unchanged, or the index is another parameter,
        // the call falls through to the base.
        if (index == 0 && value != StoredValue.GetSlope()) {
            // A rate the run space rejects leaves the ramp untouched and returns false.
            if (!GetRunSpace()!.ValidateVolumeRateChange(value)) {
                return false;
            }

            var now = GetRunSpace()!.GetModelContext().CurrentHours();

            // Resetting a negative ramp to 0 first keeps the new slope from starting below zero.
            if (StoredValue.ValueAt(now) < 0) {
                StoredValue.Advance(0, now);
            }

            StoredValue.ShiftSegment(value, now);
            return true;
        }

        return base.AssignParameterCore(index, value);
    }

    protected override void NotifyRunSpaceSubscribersOfChangeCore(StateInstance.ChangeKind kind, int index, StateInstance.NotificationScope scope) {
        // Kind 0 changes also notify the owner, which is cast to TravelingEntity, before the base
        // notification.
        if (kind == 0) {
            (((object)GetRunSpace()! as TravelingEntity)!).OnContentStateChanged(this, index);
        }
        base.NotifyRunSpaceSubscribersOfChangeCore(kind, index, scope);
    }
}

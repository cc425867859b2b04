/*
 * Holds one piece of element state as a MotionSegment and evaluates it at the model context's
 * current hours on every read and write, so no value is cached between clock readings. Setters
 * rebuild or change the segment at that current hour. Most of them then call
 * NotifyChange(ChangeKind.None, -1), but SetStateWithoutNotify and the Set...Only methods change
 * it silently. Crossing queries and the continuity and rate checks all use parameter indices -1
 * and 0.
 */
using System;
using Dorvetec.DorvetecEnums;
using AllocationModel;
using Bindings;
using Descriptors;
using LogExpressions;

namespace Properties
{
    class TimeCrossRunSpace : ExpressionParameterBase<MotionSegment, MotionSegmentOperations>
    {
        public TimeCrossRunSpace(StateVariable2 definition, ElementRunSpace owner) : base(definition, owner)
        {
        }

        public double ComputeDelayTo(TimeCrossRunSpace c, double n)
        {
            return StoredValue.TimeToMeet(c.StoredValue, n, Owner.GetModelContext().CurrentHours());
        }//method

        /// <summary>
        /// Index -1 uses TimeToCross and index 0 uses TimeToCrossBeforeEnd, both at the current
        /// hour. Any other index returns -1, which matches IsContinuous reporting only these two
        /// indices.
        /// </summary>
        public override double GetTimeUntilCross(int i, double n, CrossDirection c)
        {
            if (i == -1)
            {
                return StoredValue.TimeToCross(n, c, Owner.GetModelContext().CurrentHours());
            }
            if (i == 0)
            {
                return StoredValue.TimeToCrossBeforeEnd(n, c, Owner.GetModelContext().CurrentHours());
            }

            return -1d;
        }

        public void SetMotion(double n, double s, double t, double u)
        {
            // A negative duration is clamped to zero, and zero passes -1 as the end time. For
            // example, at hour 10, u = 2 gives end 12, while u = -3 becomes 0 and gives end -1.
            u = Math.Max(0d, u);

            // The last two arguments are evaluated on the old segment before the assignment, so
            // the new segment receives the position and rate the motion had at the current hour.
            StoredValue = new MotionSegment(n,
                                           s,
                                           Owner.GetModelContext().CurrentHours(),
                                           t,
                                           u,
                                           u > 0d ? Owner.GetModelContext().CurrentHours() + u : -1d,
                                           StoredValue.PositionAt(Owner.GetModelContext().CurrentHours()),
                                           StoredValue.RateAt(Owner.GetModelContext().CurrentHours()));

            NotifyChange(ChangeKind.None, -1);
        }

        public double Position
        {
            get
            {
                return StoredValue.PositionAt(Owner.GetModelContext().CurrentHours());
            }
            set
            {
                // Changes the existing segment in place at the current hour. Unlike the Velocity
                // setter, it notifies even when the position is unchanged.
                StoredValue.ContinueFrom(value, Owner.GetModelContext().CurrentHours());
                NotifyChange(ChangeKind.None, -1);
            }
        }

        public double Velocity
        {
            get
            {
                return StoredValue.RateAt(Owner.GetModelContext().CurrentHours());
            }
            set
            {
                double currentTime = Owner.GetModelContext().CurrentHours();

                // Only a real change in the current rate alters the segment and notifies;
                // assigning the same rate does nothing.
                if (StoredValue.RateAt(currentTime) != value)
                {
                    StoredValue.ContinueWithRate(value, currentTime);
                    NotifyChange(ChangeKind.None, -1);
                }
            }
        }

        /// <summary>
        /// Backed by the segment's Acceleration value; GetStateSnapshot passes it after the rate.
        /// </summary>
        public double TargetPosition
        {
            get
            {
                return StoredValue.Acceleration;
            }
            set
            {
                StoredValue.SetAcceleration(value, Owner.GetModelContext().CurrentHours());
                NotifyChange(ChangeKind.None, -1);
            }
        }

        /// <summary>
        /// Backed by the segment's Duration. AssignParameterCore index 2 also writes through this
        /// setter.
        /// </summary>
        public double Acceleration
        {
            get
            {
                return StoredValue.Duration;
            }
            set
            {
                StoredValue.SetDuration(value, Owner.GetModelContext().CurrentHours());
                NotifyChange(ChangeKind.None, -1);
            }
        }

        public double TimeToStop
        {
            get
            {
                return StoredValue.RemainingTime(Owner.GetModelContext().CurrentHours());
            }
        }

        public void SetPositionAndVelocity(double n, double s)
        {
            StoredValue.SetStart(n, s, Owner.GetModelContext().CurrentHours());
            NotifyChange(ChangeKind.None, -1);
        }

        /// <summary>
        /// Makes the same SetStart call as SetPositionAndVelocity but raises no change
        /// notification.
        /// </summary>
        public void SetStateWithoutNotify(double n, double s)
        {
            StoredValue.SetStart(n, s, Owner.GetModelContext().CurrentHours());
        }

        /// <summary>
        /// A zero n takes the Velocity setter path and touches only the rate, so (5, 0, 3) sets
        /// rate 5 and ignores the 3. Any other n also applies acceleration and duration through
        /// Update.
        /// </summary>
        public void SetMotionState(double i, double n, double s)
        {
            if (n == 0d)
            {
                Velocity = i;
                return;
            }
            Update(i, n, s);
        }

        private void Update(double i, double n, double s)
        {
            double currentTime = Owner.GetModelContext().CurrentHours();

            // If any one of rate, acceleration or remaining time differs, all three are written
            // and a single notification follows. If all three already match, nothing is written.
            if (StoredValue.RateAt(currentTime) != i ||
                StoredValue.Acceleration != n ||
                StoredValue.RemainingTime(currentTime) != s)
            {
                // All three writes share the currentTime captured above, so they refer to one
                // instant.
                StoredValue.ContinueWithRate(i, currentTime);
                StoredValue.SetAcceleration(n, currentTime);
                StoredValue.SetDuration(s, currentTime);
                NotifyChange(ChangeKind.None, -1);
            }
        }

        /// <summary>
        /// This and the next two methods skip the write when the value already matches, and never
        /// notify.
        /// </summary>
        public void SetVelocityOnly(double n)
        {
            var currentTime = Owner.GetModelContext().CurrentHours();

            if (n == StoredValue.RateAt(currentTime))
            {
                return;
            }

            StoredValue.ContinueWithRate(n, currentTime);
        }

        public void SetPositionOnly(double n)
        {
            var currentTime = Owner.GetModelContext().CurrentHours();

            if (n == StoredValue.PositionAt(currentTime))
            {
                return;
            }

            StoredValue.ContinueFrom(n, currentTime);
        }

        public void SetTargetOnly(double n)
        {
            if (n == StoredValue.Acceleration)
            {
                return;
            }

            StoredValue.SetAcceleration(n, Owner.GetModelContext().CurrentHours());
        }

        /// <summary>
        /// The last flag is current hour &lt; EndTime, so an EndTime of -1 from a zero-duration
        /// SetMotion gives false at any hour of zero or more.
        /// </summary>
        internal override ValueState GetStateSnapshot(int c)
        {
            return new ValueState(Owner.GetModelContext().CurrentHours(),
                                  StoredValue.PositionAt(Owner.GetModelContext().CurrentHours()),
                                  StoredValue.EndValue,
                                  StoredValue.RateAt(Owner.GetModelContext().CurrentHours()),
                                  this.TargetPosition,
                                  Owner.GetModelContext().CurrentHours() < StoredValue.EndTime
                                  );
        }//method

        public override object TableValue(IStatisticsSettings t)
        {
            return this.Position;
        }//method

        public override void SetTableValue(object o, IStatisticsSettings t)
        {
            // Unboxes o, so it must be a boxed double; otherwise the cast throws
            // InvalidCastException.
            this.Position = (double)o;
        }

        public override bool IsContinuous(int i)
        {
            return i == -1 || i == 0;
        }

        /// <summary>
        /// For c = -1 the rate parameter is r = 0, for c = 0 it is r = 1, and every other c has
        /// none.
        /// </summary>
        public override bool IsRateParameter(int c, int r)
        {
            if (c == -1)
            {
                return r == 0;
            }

            if (c != 0)
            {
                return false;
            }

            return r == 1;
        }

        protected override bool AssignParameterCore(int c, double v)
        {
            if (c == 2)
            {
                // Index 2 sets the segment duration through the Acceleration setter, which
                // notifies, and reports false. Other indices go to the base.
                Acceleration = v;
                return false;
            }

            return base.AssignParameterCore(c, v);
        }

        internal override void ResetState()
        {
            // Writes through the Position setter, so a reset also raises a notification.
            this.Position = this.GetStateVariable().EvaluateValue(this.Owner.DataSourceParent);
        }//method

        public override double TimeOfNextImplicitStateChange
        {
            get
            {
                // This is -1 after SetMotion with no positive duration.
                return StoredValue.EndTime;
            }//get
        }//property
    }//class
}//namespace

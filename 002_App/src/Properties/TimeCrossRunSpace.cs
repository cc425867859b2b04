using System;
using Dorvetec.DorvetecEnums;
using AllocationModel;
using Bindings;
using Descriptors;
using LogExpressions;

namespace Properties
{
    /// <summary>
    /// Every read and write of the motion segment is evaluated at the instant read from the owner's
    /// model context.
    /// </summary>
    class TimeCrossRunSpace : ExpressionParameterBase<MotionSegment, MotionSegmentOperations>
    {
        public TimeCrossRunSpace(StateVariable2 definition, ElementRunSpace owner) : base(definition, owner)
        {
        }

        public double ComputeDelayTo(TimeCrossRunSpace c, double n)
        {
            return StateStore.TimeToMeet(c.StateStore, n, Owner.GetModelContext().d());
        }//method

        /// <summary>
        /// Index -1 crosses without a time limit and index 0 must cross before the segment ends;
        /// any other index returns -1, matching IsContinuous.
        /// </summary>
        public override double GetTimeUntilCross(int i, double n, CrossDirection c)
        {
            if (i == -1)
            {
                return StateStore.TimeToCross(n, c, Owner.GetModelContext().d());
            }
            if (i == 0)
            {
                return StateStore.TimeToCrossBeforeEnd(n, c, Owner.GetModelContext().d());
            }

            return -1d;
        }

        public void SetMotion(double n, double s, double t, double u)
        {
            // A negative u is treated as 0, which gives an end time of -1; with u 5 at instant 10
            // the end time is 15.
            u = Math.Max(0d, u);

            // The old segment's position and rate at the current instant are read before it is
            // replaced.
            StateStore = new MotionSegment(n,
                                           s,
                                           Owner.GetModelContext().d(),
                                           t,
                                           u,
                                           u > 0d ? Owner.GetModelContext().d() + u : -1d,
                                           StateStore.PositionAt(Owner.GetModelContext().d()),
                                           StateStore.RateAt(Owner.GetModelContext().d()));

            NotifyChange(ChangeKind.None, -1);
        }

        public double Position
        {
            get
            {
                return StateStore.PositionAt(Owner.GetModelContext().d());
            }
            set
            {
                StateStore.ContinueFrom(value, Owner.GetModelContext().d());
                NotifyChange(ChangeKind.None, -1);
            }
        }

        public double Velocity
        {
            get
            {
                return StateStore.RateAt(Owner.GetModelContext().d());
            }
            set
            {
                double currentTime = Owner.GetModelContext().d();

                // Notifies only when the rate actually changes.
                if (StateStore.RateAt(currentTime) != value)
                {
                    StateStore.ContinueWithRate(value, currentTime);
                    NotifyChange(ChangeKind.None, -1);
                }
            }
        }

        /// <summary>
        /// TargetPosition reads and writes the segment's acceleration, while the Acceleration
        /// property below reads and writes its duration.
        /// </summary>
        public double TargetPosition
        {
            get
            {
                return StateStore.Acceleration();
            }
            set
            {
                StateStore.SetAcceleration(value, Owner.GetModelContext().d());
                NotifyChange(ChangeKind.None, -1);
            }
        }

        public double Acceleration
        {
            get
            {
                return StateStore.Duration();
            }
            set
            {
                StateStore.SetDuration(value, Owner.GetModelContext().d());
                NotifyChange(ChangeKind.None, -1);
            }
        }

        public double TimeToStop
        {
            get
            {
                return StateStore.RemainingTime(Owner.GetModelContext().d());
            }
        }

        public void SetPositionAndVelocity(double n, double s)
        {
            StateStore.SetStart(n, s, Owner.GetModelContext().d());
            NotifyChange(ChangeKind.None, -1);
        }

        /// <summary>
        /// Same as SetPositionAndVelocity but raises no change notification.
        /// </summary>
        public void SetStateWithoutNotify(double n, double s)
        {
            StateStore.SetStart(n, s, Owner.GetModelContext().d());
        }

        public void SetMotionState(double i, double n, double s)
        {
            // With n equal to 0 only the velocity is set, and s is ignored.
            if (n == 0d)
            {
                Velocity = i;
                return;
            }
            Update(i, n, s);
        }

        private void Update(double i, double n, double s)
        {
            double currentTime = Owner.GetModelContext().d();

            // If any one of the three values differs, all three are rewritten: rate, then
            // acceleration, then duration. One notification follows.
            if (StateStore.RateAt(currentTime) != i ||
                StateStore.Acceleration() != n ||
                StateStore.RemainingTime(currentTime) != s)
            {
                StateStore.ContinueWithRate(i, currentTime);
                StateStore.SetAcceleration(n, currentTime);
                StateStore.SetDuration(s, currentTime);
                NotifyChange(ChangeKind.None, -1);
            }
        }

        /// <summary>
        /// This setter and the two below skip equal values and never notify.
        /// </summary>
        public void SetVelocityOnly(double n)
        {
            var currentTime = Owner.GetModelContext().d();

            if (n == StateStore.RateAt(currentTime))
            {
                return;
            }

            StateStore.ContinueWithRate(n, currentTime);
        }

        public void SetPositionOnly(double n)
        {
            var currentTime = Owner.GetModelContext().d();

            if (n == StateStore.PositionAt(currentTime))
            {
                return;
            }

            StateStore.ContinueFrom(n, currentTime);
        }

        public void SetTargetOnly(double n)
        {
            if (n == StateStore.Acceleration())
            {
                return;
            }

            StateStore.SetAcceleration(n, Owner.GetModelContext().d());
        }

        internal override ValueState GetStateSnapshot(int c)
        {
            return new ValueState(Owner.GetModelContext().d(),
                                  StateStore.PositionAt(Owner.GetModelContext().d()),
                                  StateStore.EndValue(),
                                  StateStore.RateAt(Owner.GetModelContext().d()),
                                  this.TargetPosition,
                                  Owner.GetModelContext().d() < StateStore.EndTime()
                                  );
        }//method

        public override object TableValue(IStatisticsSettings t)
        {
            return this.Position;
        }//method

        public override void SetTableValue(object o, IStatisticsSettings t)
        {
            this.Position = (double)o;
        }

        public override bool IsContinuous(int i)
        {
            return i == -1 || i == 0;
        }

        public override bool IsRateParameter(int c, int r)
        {
            // The rate parameter is index 0 for set -1 and index 1 for set 0; every other set has
            // none.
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
            // Parameter 2 goes to the Acceleration property, which writes the duration, and
            // returns false without calling the base.
            if (c == 2)
            {
                Acceleration = v;
                return false;
            }

            return base.AssignParameterCore(c, v);
        }

        internal override void ResetState()
        {
            // Assigns through Position, so a reset also raises a change notification.
            this.Position = this.GetStateVariable().GetStateInstance(this.Owner.DataSourceParent);
        }//method

        public override double TimeOfNextImplicitStateChange
        {
            get
            {
                // The next implicit change happens when the current segment ends.
                return StateStore.EndTime();
            }//get
        }//property
    }//class
}//namespace

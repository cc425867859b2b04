/*
 * Models a value that moves at a start rate and, until an end time, changes that rate by a
 * constant acceleration, then goes on at the rate it reached. The segment is anchored at a start
 * time and all queries are measured from that anchor. The Set and Continue methods re-anchor at
 * the current time: they first evaluate PositionAt and RateAt from the old anchor, then add the
 * net change to a running distance. The crossing methods look ahead from the current time, using
 * the private quadratic solver inside the acceleration window and linear motion after it. Hold
 * freezes the reported position until Release.
 */
using System;
using System.Runtime.CompilerServices;
using Dorvetec.DorvetecEnums;
using Math = System.Math;

namespace Properties
{
    /// <summary>
    /// This struct (a value type) describes a quantity that moves at a rate and may accelerate for a limited duration.
    /// </summary>
    struct MotionSegment : IEquatable<MotionSegment>
    {
        // Variables
        double startValue;
        double startRate;
        double startTime;
        double acceleration;
        /// <summary>
        /// Kept after the window ends, so SetAcceleration can restart a window of the same length.
        /// </summary>
        double duration; // acceleration duration
        /// <summary>
        /// Most checks use CurrentTime &lt; EndTime. The value -1 is stored to stop acceleration at
        /// once.
        /// </summary>
        double endTime; // acceleration end time
        /// <summary>
        /// endValue and endRate hold the position and rate at the last re-anchor done by
        /// ContinueFrom, ContinueWithRate, SetStart or SetAcceleration.
        /// </summary>
        double endValue;
        double endRate;
        /// <summary>
        /// Read only by PositionAt, which then returns StartValue unchanged.
        /// </summary>
        bool isHeld; // true when the value is held
        /// <summary>
        /// Running total of the absolute net change between consecutive anchors; AddDistance can
        /// add more directly.
        /// </summary>
        double accumulatedDistance;

        // Properties
        public double StartValue { [MethodImpl(MethodImplOptions.AggressiveInlining)] get { return startValue; } }
        public double StartRate { [MethodImpl(MethodImplOptions.AggressiveInlining)] get { return startRate; } }
        public double StartTime { [MethodImpl(MethodImplOptions.AggressiveInlining)] get { return startTime; } }
        public double Acceleration { [MethodImpl(MethodImplOptions.AggressiveInlining)] get { return acceleration; } }
        public double Duration { [MethodImpl(MethodImplOptions.AggressiveInlining)] get { return duration; } }
        public double EndTime { [MethodImpl(MethodImplOptions.AggressiveInlining)] get { return endTime; } }
        public double EndValue { [MethodImpl(MethodImplOptions.AggressiveInlining)] get { return endValue; } }
        public double EndRate { [MethodImpl(MethodImplOptions.AggressiveInlining)] get { return endRate; } }
        public double AccumulatedDistance { [MethodImpl(MethodImplOptions.AggressiveInlining)] get { return accumulatedDistance; } }

        /// <summary>
        /// The end time AE is passed separately rather than derived from Dur. GetInitialValue
        /// passes T + Dur.
        /// </summary>
        public MotionSegment(double VI, double RI, double T, double A0, double Dur, double AE, double S, double R)
        {
            startValue = VI;
            startRate = RI;
            startTime = T;
            acceleration = A0;
            duration = Dur;
            endTime = AE;
            endValue = S;
            endRate = R;
            isHeld = false;
            // The total starts at the start value, not at zero.
            accumulatedDistance = startValue;
        }

        /// <summary>
        /// Jumps the value to Value but keeps the rate reached at CurrentTime. Acceleration and end
        /// time are left as they are, so an unfinished window goes on from the new anchor.
        /// </summary>
        public void ContinueFrom(double Value, double CurrentTime)
        {
            // Position and rate must be read before the start fields below are overwritten,
            // because both are computed from them.
            double Val = PositionAt(CurrentTime);
            double Rat = RateAt(CurrentTime);

            endValue = Val;
            endRate = Rat;
            // Adds only the net change since the anchor. Example: start value 10 and position 25
            // add 15, even if the value went past 25 and came back.
            accumulatedDistance += Math.Abs(startValue - Val);

            startValue = Value;
            startRate = Rat;
            startTime = CurrentTime;
        }

        /// <summary>
        /// Keeps the current position and replaces the rate. The acceleration window, if still
        /// open, continues on top of the new rate.
        /// </summary>
        public void ContinueWithRate(double Rate, double CurrentTime)
        {
            double Val = PositionAt(CurrentTime);
            double Rat = RateAt(CurrentTime);

            endValue = Val;
            endRate = Rat;
            accumulatedDistance += Math.Abs(startValue - Val);

            startValue = Val;
            startRate = Rate;
            startTime = CurrentTime;
        }

        /// <summary>
        /// Replaces both value and rate at CurrentTime. Hold uses it with the current position and
        /// rate, so that call changes nothing but the anchor.
        /// </summary>
        public void SetStart(double Value, double Rate, double CurrentTime)
        {
            double Val = PositionAt(CurrentTime);
            double Rat = RateAt(CurrentTime);

            endValue = Val;
            endRate = Rat;
            accumulatedDistance += Math.Abs(startValue - Val);

            startValue = Value;
            startRate = Rate;
            startTime = CurrentTime;
        }

        public void SetAcceleration(double Accel, double CurrentTime)
        {
            // Taken from the end time as it stood before this call; re-anchoring below does not
            // change endTime.
            bool bAccelerating = CurrentTime < EndTime;
            double Val = PositionAt(CurrentTime);
            double Rat = RateAt(CurrentTime);

            endValue = Val;
            endRate = Rat;
            accumulatedDistance += Math.Abs(startValue - Val);

            startValue = Val;
            startRate = Rat;
            startTime = CurrentTime;
            acceleration = Accel;

            // No acceleration - terminate
            if (Accel == 0.0)
            {
                // With -1, the CurrentTime < EndTime checks fail for any non-negative time, so the
                // segment moves linearly at the rate it has now.
                endTime = -1.0;
                return;
            }
            // A finished acceleration starts over with the same duration
            if (!bAccelerating && duration > 0.0)
                endTime = CurrentTime + duration;
        }

        /// <summary>
        /// Negative durations are clamped to 0.
        /// </summary>
        public void SetDuration(double AccelDuration, double CurrentTime)
        {
            double NewDuration = Math.Max(0.0, AccelDuration);
            // A positive duration always ends the window at CurrentTime + duration, measured from
            // now. Example: duration 3 set at time 10 gives endTime 13, whatever the old end was.
            if (NewDuration > 0.0)
            {
                // A finished window is re-anchored first so the new acceleration starts from the
                // current position and rate. An open window keeps its earlier anchor and is only
                // extended or shortened. endValue and endRate are not updated here.
                if (CurrentTime >= EndTime) // if already ended, restart from the current point
                {
                    // Rate and position are read before startValue and startTime change.
                    double Rat = RateAt(CurrentTime);
                    double Val = PositionAt(CurrentTime);
                    startRate = Rat;
                    accumulatedDistance += Math.Abs(startValue - Val);
                    startValue = Val;
                    startTime = CurrentTime;
                }
                duration = NewDuration;
                endTime = CurrentTime + duration;
                return;
            }

            // A zero duration re-anchors at the current point and sets endTime to -1, stopping
            // acceleration at once.
            double CurrentRate = RateAt(CurrentTime);
            double CurrentValue = PositionAt(CurrentTime);
            duration = NewDuration;
            endTime = -1.0;
            startRate = CurrentRate;
            accumulatedDistance += Math.Abs(startValue - CurrentValue);
            startValue = CurrentValue;
            startTime = CurrentTime;
        }

        /// <summary>
        /// Value of the variable at the indicated current time.
        /// </summary>
        /// <param name="CurrentTime"></param>
        /// <returns></returns>
        public double PositionAt(double CurrentTime)
        {
            // After Hold, StartValue is the position captured at the time of the hold.
            if (isHeld)
                return StartValue;
            return StartValue + DistanceAt(CurrentTime);
        }

        /// <summary>
        /// Change in the value of the variable since the start time, at the indicated current time.
        /// </summary>
        /// <param name="CurrentTime"></param>
        /// <returns></returns>
        public double DistanceAt(double CurrentTime)
        {
            // Times at or before the start time give 0.
            double ElapsedTime = CurrentTime - StartTime;
            double ChangeInValue = 0.0;
            if (ElapsedTime > 0.0)
            {
                ChangeInValue = ElapsedTime * StartRate;
                double AccelerationTime = 0.0;
                // Inside the window, all elapsed time counts as accelerating. After it, the window
                // length counts at StartRate, then the rest at the rate reached. Example: start 0,
                // rate 2, acceleration 1, end 4, time 6: 4*2 + 2*6 + 0.5*16*1 = 28.
                if (CurrentTime < EndTime)
                    AccelerationTime = ElapsedTime;
                else // the acceleration has ended
                {
                    AccelerationTime = EndTime - StartTime;
                    // When EndTime is at or before StartTime (including -1), this is skipped and
                    // the change stays elapsed time times StartRate.
                    if (AccelerationTime > 0.0)
                    {
                        double TimeAfterEnd = CurrentTime - EndTime;
                        double RateAfterEnd = Acceleration * AccelerationTime + StartRate;
                        ChangeInValue = AccelerationTime * StartRate + TimeAfterEnd * RateAfterEnd;
                    }
                }
                if (AccelerationTime > 0.0)
                    ChangeInValue += 0.5 * AccelerationTime * AccelerationTime * Acceleration;
            }

            return ChangeInValue;
        }

        public void AddDistance(double Distance)
        {
            accumulatedDistance += Distance;
        }

        /// <summary>
        /// Rate of the variable at the indicated current time.
        /// </summary>
        /// <param name="CurrentTime"></param>
        /// <returns></returns>
        public double RateAt(double CurrentTime)
        {
            // Unlike DistanceAt, elapsed time is not checked here. Before the start time,
            // AccelerationTime is negative and StartRate is returned.
            double ElapsedTime = CurrentTime - StartTime;
            double AccelerationTime = 0.0;
            if (CurrentTime < EndTime)
                AccelerationTime = ElapsedTime;
            else
                AccelerationTime = EndTime - StartTime;

            if (AccelerationTime > 0.0)
                return StartRate + Acceleration * AccelerationTime;

            return StartRate;
        }

        /// <summary>
        /// Acceleration of the variable at the indicated current time.
        /// </summary>
        /// <param name="CurrentTime"></param>
        /// <returns></returns>
        public double AccelerationAt(double CurrentTime)
        {
            // Returns 0 once the window has ended, even though the Acceleration field keeps its
            // value.
            if (CurrentTime < EndTime)
                return Acceleration;
            return 0.0;
        }

        /// <summary>
        /// Time left until the acceleration ends. Returns NaN if the acceleration has already ended.
        /// </summary>
        /// <param name="CurrentTime"></param>
        /// <returns></returns>
        public double RemainingTime(double CurrentTime)
        {
            // Returns exactly 0 at the end time. With endTime -1, any non-negative time gives NaN.
            double timeLeft = endTime - CurrentTime;
            return timeLeft >= 0 ? timeLeft : double.NaN;
        }

        /// <summary>
        /// Returns the earliest non-negative time t for which 0.5*A*t^2 + C*t = B, positive infinity if there is
        /// no real solution, or null if both solutions are negative.
        /// </summary>
        /// <param name="A"></param>
        /// <param name="B"></param>
        /// <param name="C"></param>
        /// <returns></returns>
        private double? SolveQuadratic(double A, double B, double C, out double solution1, out double solution2)
        {
            solution1 = 0.0;
            solution2 = 0.0;
            double retVal = 0.0;
            // From rearranging to 0.5*A*t^2 + C*t - B = 0, which gives t = (-C ± sqrt(C^2 + 2AB))
            // / A. The roots divide by A; TimeToMeet's first window calls this only when A is
            // non-zero.
            double? optDisc = C * C + 2.0 * A * B;
            if (optDisc < 0.0) optDisc = null; // no real solution
            if (optDisc.HasValue)
            {
                double disc = Math.Sqrt(optDisc.Value);
                solution1 = (-C + disc) / A;
                solution2 = (-C - disc) / A;
                // Set to -1 so that, if neither root is non-negative, the result is null.
                retVal = -1.0;

                if (solution1 >= 0.0)
                    retVal = solution1;
                // take the smaller of two valid solutions
                if (solution2 >= 0.0 && (solution1 < 0.0 || solution2 < solution1))
                    retVal = solution2;

                if (retVal < 0)
                    return null;
            }
            else
            {
                retVal = double.PositiveInfinity;
            }

            return retVal;
        }

        /// <summary>
        /// Returns the distance this variable travels until it meets <paramref name="Other"/> shifted by
        /// <paramref name="Offset"/>. Returns -1 if they never meet.
        /// </summary>
        /// <param name="Other"></param>
        /// <param name="Offset"></param>
        /// <param name="CurrentTime"></param>
        /// <returns></returns>
        public double TimeToMeet(MotionSegment Other, double Offset, double CurrentTime)
        {
            // Gap is how far the other value, shifted by Offset, lies ahead of this one;
            // ClosingRate is how fast this one gains on it. The result is the distance this
            // segment travels, not a time.
            double OtherValue = Other.PositionAt(CurrentTime);
            double OwnValue = PositionAt(CurrentTime);
            double OtherRate = Other.RateAt(CurrentTime);
            double OwnRate = RateAt(CurrentTime);
            double Gap = OtherValue - OwnValue + Offset;
            double ClosingRate = OwnRate - OtherRate;
            // With an infinite closing rate, the meeting is taken as immediate and the gap is
            // returned as the distance.
            if (double.IsInfinity(ClosingRate))
                return Gap;

            bool bOwnAccelerating = CurrentTime < endTime;
            bool bOtherAccelerating = CurrentTime < Other.endTime;
            double OwnTimeLeft = RemainingTime(CurrentTime);
            double OtherTimeLeft = Other.RemainingTime(CurrentTime);

            // While either segment accelerates, time is split into up to two windows. Each window
            // gets its own crossing test, and after the last window both segments move linearly.
            if (bOwnAccelerating || bOtherAccelerating)
            {
                // First window: until the first of the accelerations ends
                double WindowEnd = double.PositiveInfinity;
                double RelativeAcceleration = 0.0;
                if (bOwnAccelerating)
                {
                    RelativeAcceleration = Acceleration;
                    WindowEnd = OwnTimeLeft;
                }
                if (bOtherAccelerating)
                {
                    RelativeAcceleration -= Other.Acceleration;
                    WindowEnd = Math.Min(WindowEnd, OtherTimeLeft);
                }

                double? CrossingTime = 0.0;
                double Root1, Root2;
                // Equal accelerations, or none, give a linear relative motion and a crossing at
                // Gap / ClosingRate.
                if (RelativeAcceleration == 0.0)
                    CrossingTime = Gap / ClosingRate;
                else
                {
                    CrossingTime = SolveQuadratic(RelativeAcceleration, Gap, ClosingRate, out Root1, out Root2);
                    if (!CrossingTime.HasValue)
                        return -1.0;
                }
                // Converts the crossing time into this segment's own travel. Example: both
                // accelerate at 1, gap 10, closing rate 2, own rate 3 give t = 5 and a distance of
                // 0.5*1*25 + 3*5 = 27.5.
                if (CrossingTime <= WindowEnd)
                    return 0.5 * AccelerationAt(CurrentTime) * CrossingTime.Value * CrossingTime.Value + OwnRate * CrossingTime.Value;

                // No crossing in the first window: advance this segment's distance, its rate, and
                // the relative gap to the window's end.
                double Distance = 0.0;
                double RateAfter = OwnRate;
                if (bOwnAccelerating)
                {
                    Distance += 0.5 * Acceleration * WindowEnd * WindowEnd + OwnRate * WindowEnd;
                    RateAfter += Acceleration * WindowEnd;
                }
                else
                {
                    Distance += OwnRate * WindowEnd;
                }
                // The gap shrinks by the relative travel over the window.
                Gap += -(ClosingRate * WindowEnd + 0.5 * RelativeAcceleration * WindowEnd * WindowEnd);
                ClosingRate += WindowEnd * RelativeAcceleration;

                // If both windows close together or only one segment was accelerating, motion is
                // linear from here.
                if (OwnTimeLeft == OtherTimeLeft || !bOwnAccelerating || !bOtherAccelerating)
                {
                    // This segment must still move forward. The meeting then needs the gap and the
                    // closing rate to have the same sign, and the remaining time is scaled by
                    // RateAfter. Example: gap 6, closing rate 2, RateAfter 4 add 12.
                    if (RateAfter <= 0.0)
                        return -1.0;
                    if (Gap >= 0.0)
                    {
                        if (ClosingRate > 0.0)
                            return Distance + Gap / ClosingRate * RateAfter;
                        return -1.0;
                    }
                    if (ClosingRate < 0.0)
                        return Distance + Gap / ClosingRate * RateAfter;
                    return -1.0;
                }

                // Second window: until the other acceleration ends
                bool bOwnLonger = false;
                if (bOwnAccelerating && OwnTimeLeft > WindowEnd)
                {
                    bOwnLonger = true;
                    RelativeAcceleration = Acceleration;
                    WindowEnd = OwnTimeLeft - WindowEnd;
                }
                else
                {
                    RelativeAcceleration = -Other.Acceleration;
                    WindowEnd = OtherTimeLeft - WindowEnd;
                }
                CrossingTime = SolveQuadratic(RelativeAcceleration, Gap, ClosingRate, out Root2, out Root1);
                if (!CrossingTime.HasValue)
                    return -1.0;
                // Only this segment's own acceleration adds to its distance here; the other's only
                // changes the gap.
                if (CrossingTime <= WindowEnd)
                {
                    Distance += RateAfter * CrossingTime.Value;
                    if (bOwnLonger)
                        Distance += 0.5 * Acceleration * CrossingTime.Value * CrossingTime.Value;
                    return Distance;
                }
                // No crossing in the second window either: advance everything to its end, then
                // apply the same linear rule as above.
                Distance += RateAfter * WindowEnd;
                if (bOwnLonger)
                {
                    Distance += 0.5 * Acceleration * WindowEnd * WindowEnd;
                    RateAfter += Acceleration * WindowEnd;
                }
                Gap = Gap - ClosingRate * WindowEnd - 0.5 * RelativeAcceleration * WindowEnd * WindowEnd;
                ClosingRate += WindowEnd * RelativeAcceleration;
                if (RateAfter <= 0.0)
                    return -1.0;
                if (Gap >= 0.0)
                {
                    if (ClosingRate > 0.0)
                        return Distance + Gap / ClosingRate * RateAfter;
                    return -1.0;
                }
                if (ClosingRate < 0.0)
                    return Distance + Gap / ClosingRate * RateAfter;
                return -1.0;
            }

            // Neither segment is accelerating. This uses the same forward-motion and same-sign
            // rule, with distance equal to the crossing time times OwnRate.
            if (OwnRate <= 0.0)
                return -1.0;
            if (Gap >= 0.0)
            {
                if (ClosingRate > 0.0)
                    return Gap / ClosingRate * OwnRate;
                return -1.0;
            }
            if (ClosingRate < 0.0)
                return Gap / ClosingRate * OwnRate;
            return -1.0;
        } // returns -1 if no solution

        /// <summary>
        /// Returns the time from <paramref name="CurrentTime"/> until the variable crosses <paramref name="Target"/>
        /// in the indicated direction, or -1 if there is no such crossing.
        /// </summary>
        /// <param name="Target"></param>
        /// <param name="Direction"></param>
        /// <param name="CurrentTime"></param>
        /// <returns></returns>
        public double TimeToCross(double Target, CrossDirection Direction, double CurrentTime)
        {
            double Position = PositionAt(CurrentTime);
            double Rate = RateAt(CurrentTime);
            // A NaN target never crosses.
            if (double.IsNaN(Target))
                return -1.0;
            double Remaining = Target - Position;
            // Inside the window, it solves 0.5*a*t^2 + rate*t = remaining, then falls back to
            // linear motion after the window.
            if (CurrentTime < endTime)
            {
                double Accel = Acceleration;
                // A segment with neither rate nor acceleration never reaches any target.
                if (Rate == 0.0 && Accel == 0.0)
                    return -1.0;
                double TimeLeft = RemainingTime(CurrentTime);
                double Root1, Root2;
                double? CrossingTime = SolveQuadratic(Accel, Remaining, Rate, out Root1, out Root2);
                if (!CrossingTime.HasValue)
                    return -1.0; // no solution

                // The earliest root counts only if it lies within the window and the rate there
                // has the requested sign; a zero rate counts for both directions.
                if (CrossingTime >= 0.0 && CrossingTime <= TimeLeft)
                {
                    double RateAtCrossing = Rate + Accel * CrossingTime.Value;
                    if (Direction == CrossDirection.Positive && RateAtCrossing >= 0.0 || Direction == CrossDirection.Negative && RateAtCrossing <= 0.0)
                        return CrossingTime.Value;
                    // The smaller root crossed in the wrong direction, try the larger one
                    if (Root1 >= 0.0 && Root2 >= 0.0)
                    {
                        // When both roots are non-negative, the later one can be the crossing in
                        // the requested direction.
                        CrossingTime = Math.Max(Root1, Root2);
                        if (CrossingTime <= TimeLeft)
                        {
                            RateAtCrossing = Rate + Accel * CrossingTime.Value;
                            if (Direction == CrossDirection.Positive && RateAtCrossing >= 0.0 || Direction == CrossDirection.Negative && RateAtCrossing <= 0.0)
                                return CrossingTime.Value;
                        }
                    }
                }
                // Try the constant rate after the acceleration ends
                double RateAfter = Rate + Accel * TimeLeft;
                // After the window the motion is linear at RateAfter, and a zero rate never
                // crosses.
                if (RateAfter == 0.0)
                    return -1.0;
                // Subtracts the travel during the window. Example: remaining 20, rate 2,
                // acceleration 1, 4 hours left gives 20 - 16 = 4, and at rate 6 the result is 4 +
                // 4/6.
                double RemainingAfter = Remaining - (Rate * TimeLeft + Accel * TimeLeft * TimeLeft / 2.0);

                // A positive crossing needs a rising rate with the target still at or above the
                // position. The negative case below is the mirror image.
                if (Direction == CrossDirection.Positive)
                {
                    if (RateAfter > 0.0 && RemainingAfter >= 0.0)
                        return TimeLeft + RemainingAfter / RateAfter;
                    return -1.0;
                }
                if (RateAfter < 0.0 && RemainingAfter <= 0.0)
                    return TimeLeft + RemainingAfter / RateAfter;
                return -1.0;
            }
            // not accelerating
            return App.Collections.RampValue.ComputeTimeToCross(Target, Direction, Position, Rate);
        }

        /// <summary>
        /// Returns the time from <paramref name="CurrentTime"/> until the crossing, if it occurs before the acceleration ends;
        /// otherwise -1.
        /// </summary>
        /// <param name="Target"></param>
        /// <param name="Direction"></param>
        /// <param name="CurrentTime"></param>
        /// <returns></returns>
        public double TimeToCrossBeforeEnd(double Target, CrossDirection Direction, double CurrentTime)
        {
            // Acceleration is used only while the window is open. A result is kept only if the
            // crossing falls at or before EndTime.
            double accel = 0.0;
            if (CurrentTime < EndTime)
                accel = Acceleration;
            double returnVal = App.Collections.RampValue.ComputeTimeToCross(Target, Direction, RateAt(CurrentTime), accel);
            if (returnVal != -1.0 && CurrentTime + returnVal <= EndTime)
                return returnVal;
            return -1.0;
        }
        
        /// <summary>
        /// Re-anchors at the current position and rate, so PositionAt keeps reporting that
        /// position. A second Hold before Release changes nothing.
        /// </summary>
        internal void Hold(double CurrentTime)
        {
            if (!isHeld)
            {
                SetStart(PositionAt(CurrentTime), RateAt(CurrentTime), CurrentTime);
                isHeld = true;
            }
        }

        /// <summary>
        /// Does not re-anchor. The next PositionAt adds all motion since the hold time on top of
        /// the held value.
        /// </summary>
        internal void Release()
        {
            isHeld = false;
        }

        /// <summary>
        /// Exact comparison of the stored fields. Duration and AccumulatedDistance are not part of
        /// equality.
        /// </summary>
        public bool Equals(MotionSegment other)
        {
            return
                StartValue == other.StartValue &&
                StartRate == other.StartRate &&
                StartTime == other.StartTime &&
                Acceleration == other.Acceleration &&
                EndTime == other.EndTime &&
                EndValue == other.EndValue &&
                EndRate == other.EndRate &&
                isHeld == other.isHeld;
        }

        /// <summary>
        /// Every field hashed here is also compared in Equals, so equal segments always hash
        /// equally.
        /// </summary>
        public override int GetHashCode()
        {
            return StartValue.GetHashCode() ^ StartRate.GetHashCode() ^ EndRate.GetHashCode() ^
                Acceleration.GetHashCode() ^ EndTime.GetHashCode() ^ EndValue.GetHashCode() ^
                EndRate.GetHashCode() ^ isHeld.GetHashCode();
        }

    }
}

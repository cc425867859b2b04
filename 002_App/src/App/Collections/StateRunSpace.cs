/*
 * Exposes one motion state held in StoredValue as an expression parameter, sampling it at the
 * owning model context's current hours for nearly every read and write. Queries such as Speed,
 * Position and Boundary read the stored motion at that time. Setters write to it, and most of them
 * then raise NotifyChange so dependents see the update. The row-indexed overrides treat rows -1,
 * 0, 6, 7 and 8 as continuous quantities (track distance, speed and the X, Y and Z components) and
 * rows 1 to 5 as fixed values. These rows feed the base class's snapshot, rate and crossing logic.
 */
using AllocationModel;
using Bindings;
using Descriptors;
using Expressions2;
using Properties;
using Schedules;
using Dorvetec.DorvetecEnums;
using DorvetecTypes;
using System.Runtime.CompilerServices;


#nullable disable
namespace App.Collections
{
  internal class StateRunSpace : ExpressionParameterBase<MotionState, MotionStateComparer>
  {
    public StateRunSpace(StateVariable2 variable, LogExpressions.ElementRunSpace runSpace)
      : base(variable, runSpace)
    {
    }

    /// <summary>
    /// Runs the base copy first, then calls Release on the stored value, the same step Initialize
    /// performs.
    /// </summary>
    protected override void CopyFromCore(StateInstance source)
    {
      base.CopyFromCore(source);
      StoredValue.Release();
    }

    /// <summary>
    /// Uses true for the flag; the two-argument overload does the work.
    /// </summary>
    public void SetPoint(Direction3D direction)
    {
      this.SetPoint(direction, true);
    }

    public void SetPoint(Direction3D direction, bool flag)
    {
      StoredValue.SetDirection(direction, flag, Owner.GetModelContext().CurrentHours());
      this.NotifyChange(StateInstance.ChangeKind.None, -1);
    }

    public void SetBoundary(LocationData location)
    {
      StoredValue.AssignPosition(location, Owner.GetModelContext().CurrentHours());
      this.NotifyChange(StateInstance.ChangeKind.None, -1);
    }

    /// <summary>
    /// Orders by current Speed and falls back to Limit only on an exact tie. Speeds 2 and 2 with
    /// limits 5 and 3 give true; speeds 1 and 2 give false whatever the limits.
    /// </summary>
    public bool IsGreaterThan(StateRunSpace other)
    {
      double d = this.Speed();
      double num = other.Speed();
      return d != num ? d > num : this.Limit() > other.Limit();
    }

    public bool IsEqualTo(StateRunSpace other)
    {
      // Uses exact double equality on both Speed and Limit, so values that differ only by rounding
      // count as unequal.
      return this.Speed() == other.Speed() && this.Limit() == other.Limit();
    }

    [SpecialName]
    public double Position()
    {
      return StoredValue.GetTrackDistanceAt(Owner.GetModelContext().CurrentHours());
    }

    [SpecialName]
    public void SetPosition(double value)
    {
      StoredValue.SetTrackPosition(value, Owner.GetModelContext().CurrentHours());
      this.NotifyChange(StateInstance.ChangeKind.None, -1);
    }

    [SpecialName]
    public double Velocity() => StoredValue.GetTrackExtentAt(Owner.GetModelContext().CurrentHours());

    [SpecialName]
    public double Speed()
    {
      return StoredValue.GetSpeedAt(Owner.GetModelContext().CurrentHours());
    }

    [SpecialName]
    public void SetSpeed(double value) => this.ApplySpeed(value);

    /// <summary>
    /// Skips both the write and NotifyChange when the speed at the current hours already equals
    /// value, so setting the same speed twice notifies only once.
    /// </summary>
    internal void ApplySpeed(double value)
    {
      double d = Owner.GetModelContext().CurrentHours();
      if (StoredValue.GetSpeedAt(d) == value)
        return;
      StoredValue.SetTrackRate(value, d);
      this.NotifyChange(StateInstance.ChangeKind.None, -1);
    }

    [SpecialName]
    public double BaseRate()
    {
      return StoredValue.GetTrackRate();
    }

    [SpecialName]
    public double Rate()
    {
      return StoredValue.GetTrackOffsetAt(Owner.GetModelContext().CurrentHours());
    }

    [SpecialName]
    public double Offset()
    {
      return StoredValue.GetTrackDeviationAt(Owner.GetModelContext().CurrentHours());
    }

    [SpecialName]
    public double MaxRate()
    {
      return StoredValue.GetTrackEnd();
    }

    [SpecialName]
    public void SetAcceleration(double value)
    {
      StoredValue.SetTrackAcceleration(value, Owner.GetModelContext().CurrentHours());
      this.NotifyChange(StateInstance.ChangeKind.None, -1);
    }

    [SpecialName]
    protected double Limit()
    {
      return StoredValue.GetTrackStart();
    }

    [SpecialName]
    public Direction3D RateVector()
    {
      return StoredValue.GetVelocity();
    }

    public Direction3D CurrentVector()
    {
      return StoredValue.GetVelocityAt(Owner.GetModelContext().CurrentHours());
    }

    [SpecialName]
    public Quaternion Orientation()
    {
      return StoredValue.GetOrientation();
    }

    /// <summary>
    /// Unlike most reads here, this samples at the caller's time rather than at the model's current
    /// hours.
    /// </summary>
    public Quaternion OrientationAt(double time)
    {
      return StoredValue.GetOrientationAt(time);
    }

    [SpecialName]
    public double StartTime()
    {
      return StoredValue.GetHeading();
    }

    [SpecialName]
    public double EndTime()
    {
      return StoredValue.GetRoll();
    }

    [SpecialName]
    public Direction3D Origin() => Direction3D.FromQuaternion(StoredValue.GetOrientationFromAngles());

    /// <summary>
    /// Writes the direction with no time argument and without NotifyChange.
    /// </summary>
    public void SetOrigin(Direction3D direction)
    {
      StoredValue.SetDirection(direction);
    }

    /// <summary>
    /// Performs the same write as SetBoundary but without NotifyChange; call Touch afterwards if
    /// dependents must be told.
    /// </summary>
    public void SetBoundaryValue(LocationData location)
    {
      StoredValue.AssignPosition(location, Owner.GetModelContext().CurrentHours());
    }

    /// <summary>
    /// Writes rate, duration and acceleration in that order, each stamped with the current hours,
    /// and notifies once at the end rather than after each write.
    /// </summary>
    public void SetState(double speed, double deceleration, double acceleration)
    {
      StoredValue.SetTrackRate(speed, Owner.GetModelContext().CurrentHours());
      StoredValue.SetTrackDuration(deceleration, Owner.GetModelContext().CurrentHours());
      StoredValue.SetTrackAcceleration(acceleration, Owner.GetModelContext().CurrentHours());
      this.NotifyChange(StateInstance.ChangeKind.None, -1);
    }

    public void Configure(Direction3D direction, bool flag, double speed, double deceleration, double acceleration, Direction3D reference)
    {
      // Normalize reports the length through num1, which is not used further. If the normalized X
      // is NaN, the direction write is skipped and the stored direction is kept, while the
      // remaining writes still happen.
      double num1 = 0.0;
      Direction3D normalized = direction.Normalize(out num1);
      if (!double.IsNaN(normalized.X))
        StoredValue.SetDirection(normalized, flag, Owner.GetModelContext().CurrentHours());
      StoredValue.SetTrackRate(speed, Owner.GetModelContext().CurrentHours());
      StoredValue.SetTrackDuration(deceleration, Owner.GetModelContext().CurrentHours());
      StoredValue.SetTrackAcceleration(acceleration, Owner.GetModelContext().CurrentHours());
      // SetTurn receives the negation of flag, the opposite of the value SetDirection got above.
      StoredValue.SetTurn(reference, Owner.GetModelContext().CurrentHours(), !flag);
      this.NotifyChange(StateInstance.ChangeKind.None, -1);
    }

    /// <summary>
    /// Assign, SetEnd and SetRange write without NotifyChange; Touch raises the notification
    /// separately.
    /// </summary>
    public void Assign(double value)
    {
      StoredValue.SetTrackPosition(value, Owner.GetModelContext().CurrentHours());
    }

    public void SetEnd(double value)
    {
      StoredValue.SetTrackRate(value, Owner.GetModelContext().CurrentHours());
    }

    public void SetRange(double first, double second)
    {
      StoredValue.SetTrackStart(first, second, Owner.GetModelContext().CurrentHours());
    }

    /// <summary>
    /// Raises the same change notification the notifying setters use, without changing any value.
    /// </summary>
    public void Touch()
    {
      this.NotifyChange(StateInstance.ChangeKind.None, -1);
    }

    public void Advance(double value)
    {
      // The distance must be read before SetTrackPosition overwrites it, because AdvanceTrack
      // receives the difference. Moving from 10 to 14 passes 4.
      double num = StoredValue.GetTrackDistanceAt(Owner.GetModelContext().CurrentHours());
      StoredValue.SetTrackPosition(value, Owner.GetModelContext().CurrentHours());
      StoredValue.AdvanceTrack(value - num);
    }

    public double ComputeTimeTo(StateRunSpace other, double threshold)
    {
      return StoredValue.TimeToMeet(other.StoredValue, threshold, Owner.GetModelContext().CurrentHours());
    }

    public override double GetTimeUntilCross(int index, double threshold, CrossDirection direction)
    {
      // Row -1 uses TimeToCross and row 0 uses TimeToCrossBeforeEnd; every other row returns -1.0.
      if (index == -1)
        return StoredValue.TimeToCross(threshold, direction, Owner.GetModelContext().CurrentHours());
      return index == 0 ? StoredValue.TimeToCrossBeforeEnd(threshold, direction, Owner.GetModelContext().CurrentHours()) : -1.0;
    }

    [SpecialName]
    public LocationData Boundary()
    {
      return StoredValue.GetPositionAt(Owner.GetModelContext().CurrentHours());
    }

    public override object TableValue(IStatisticsSettings jData)
    {
      // The table shows the track distance at the current hours, boxed as a double.
      return (object) StoredValue.GetTrackDistanceAt(Owner.GetModelContext().CurrentHours());
    }

    public override void SetTableValue(object value, IStatisticsSettings jData)
    {
      // The unboxing cast throws InvalidCastException unless value is a boxed double, so a boxed
      // int or float is rejected.
      StoredValue.SetTrackPosition((double) value, Owner.GetModelContext().CurrentHours());
    }

    public override bool IsContinuous(int p1)
    {
      // Only rows -1, 0, 6, 7 and 8 are continuous, matching the rows that IsRateParameter and
      // GetRateValue handle.
      if (p1 != -1 && p1 != 0 && p1 != 6 && p1 != 7 && p1 != 8)
        return false;
      return true;
    }

    public override bool IsRateParameter(int p1, int paramNumber)
    {
      // Row 0 marks parameter 1 as its rate, and each other continuous row marks parameter 0;
      // non-continuous rows have no rate parameter.
      switch (p1)
      {
        case -1:
          return paramNumber == 0;
        case 0:
          return paramNumber == 1;
        case 6:
          return paramNumber == 0;
        case 7:
          return paramNumber == 0;
        case 8:
          return paramNumber == 0;
        default:
          return false;
      }
    }

    public override double GetRateValue(int rowIndex)
    {
      switch (rowIndex)
      {
        case -1:
          return this.Speed();
        case 0:
          return this.Rate();
        case 6:
          // Component rows scale Speed by the matching RateVector component, so speed 3 with X 0.5
          // gives 1.5.
          return this.Speed() * this.RateVector().X;
        case 7:
          return this.Speed() * this.RateVector().Y;
        case 8:
          return this.Speed() * this.RateVector().Z;
        default:
          return base.GetRateValue(rowIndex);
      }
    }

    protected override bool AssignParameterCore(int index, double value)
    {
      // Index 0 goes through SetSpeed, so an unchanged value raises no notification. Both handled
      // cases return false, and other indices defer to the base.
      switch (index)
      {
        case 0:
          this.SetSpeed(value);
          return false;
        case 2:
          this.SetAcceleration(value);
          return false;
        default:
          return base.AssignParameterCore(index, value);
      }
    }

    internal void Reset()
    {
      // Calls Hold on the stored value at the current hours; Initialize undoes this with Release.
      StoredValue.Hold(Owner.GetModelContext().CurrentHours());
    }

    internal void Initialize() => StoredValue.Release();

    internal override ValueState GetStateSnapshot(int rowIndex)
    {
      switch (rowIndex)
      {
        case -1:
          // Row -1 reports the distance now, the track length, the speed now and the track start.
          // Its flag is true while the current hours are below the track duration.
          return new ValueState(Owner.GetModelContext().CurrentHours(), StoredValue.GetTrackDistanceAt(Owner.GetModelContext().CurrentHours()), StoredValue.GetTrackLength(), StoredValue.GetSpeedAt(Owner.GetModelContext().CurrentHours()), StoredValue.GetTrackStart(), Owner.GetModelContext().CurrentHours() < StoredValue.GetTrackDuration());
        case 0:
          // Row 0 reports the speed now and the track rate. The third value is the track start
          // only while the current hours are below the duration, and 0 otherwise.
          return new ValueState(Owner.GetModelContext().CurrentHours(), StoredValue.GetSpeedAt(Owner.GetModelContext().CurrentHours()), StoredValue.GetTrackRate(), Owner.GetModelContext().CurrentHours() < StoredValue.GetTrackDuration() ? StoredValue.GetTrackStart() : 0.0, 0.0, false);
        case 1:
          // Rows 1 to 5 report one stored value as both first and second value, with zeros and
          // false for the rest.
          return new ValueState(Owner.GetModelContext().CurrentHours(), StoredValue.GetTrackStart(), StoredValue.GetTrackStart(), 0.0, 0.0, false);
        case 2:
          return new ValueState(Owner.GetModelContext().CurrentHours(), StoredValue.GetTrackEnd(), StoredValue.GetTrackEnd(), 0.0, 0.0, false);
        case 3:
          return new ValueState(Owner.GetModelContext().CurrentHours(), StoredValue.GetHeading(), StoredValue.GetHeading(), 0.0, 0.0, false);
        case 4:
          return new ValueState(Owner.GetModelContext().CurrentHours(), StoredValue.GetPitch(), StoredValue.GetPitch(), 0.0, 0.0, false);
        case 5:
          return new ValueState(Owner.GetModelContext().CurrentHours(), StoredValue.GetRoll(), StoredValue.GetRoll(), 0.0, 0.0, false);
        case 6:
          // Component rows project along the stored velocity: position X plus velocity X times
          // distance, so 1 + 0.5 × 4 = 3. The second value uses track length in the same way, and
          // the rate values scale speed and track start by velocity X.
          return new ValueState(Owner.GetModelContext().CurrentHours(), StoredValue.GetPosition().X + StoredValue.GetVelocity().X * StoredValue.GetTrackDistanceAt(Owner.GetModelContext().CurrentHours()), StoredValue.GetPosition().X + StoredValue.GetVelocity().X * StoredValue.GetTrackLength(), StoredValue.GetVelocity().X * StoredValue.GetSpeedAt(Owner.GetModelContext().CurrentHours()), StoredValue.GetVelocity().X * StoredValue.GetTrackStart(), Owner.GetModelContext().CurrentHours() < StoredValue.GetTrackDuration());
        case 7:
          return new ValueState(Owner.GetModelContext().CurrentHours(), StoredValue.GetPosition().Y + StoredValue.GetVelocity().Y * StoredValue.GetTrackDistanceAt(Owner.GetModelContext().CurrentHours()), StoredValue.GetPosition().Y + StoredValue.GetVelocity().Y * StoredValue.GetTrackLength(), StoredValue.GetVelocity().Y * StoredValue.GetSpeedAt(Owner.GetModelContext().CurrentHours()), StoredValue.GetVelocity().Y * StoredValue.GetTrackStart(), Owner.GetModelContext().CurrentHours() < StoredValue.GetTrackDuration());
        case 8:
          return new ValueState(Owner.GetModelContext().CurrentHours(), StoredValue.GetPosition().Z + StoredValue.GetVelocity().Z * StoredValue.GetTrackDistanceAt(Owner.GetModelContext().CurrentHours()), StoredValue.GetPosition().Z + StoredValue.GetVelocity().Z * StoredValue.GetTrackLength(), StoredValue.GetVelocity().Z * StoredValue.GetSpeedAt(Owner.GetModelContext().CurrentHours()), StoredValue.GetVelocity().Z * StoredValue.GetTrackStart(), Owner.GetModelContext().CurrentHours() < StoredValue.GetTrackDuration());
        default:
          return base.GetStateSnapshot(rowIndex);
      }
    }

    /// <inheritdoc />
    public override double TimeOfNextImplicitStateChange => StoredValue.GetTrackDuration();
  }
}

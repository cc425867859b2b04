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
  /// <summary>
  /// Motion state for one element. Most reads and writes use the owner context's current time, so
  /// results depend on when they are called.
  /// </summary>
  internal class StateRunSpace : ExpressionParameterBase<MotionState, MotionStateComparer>
  {
    public StateRunSpace(StateVariable2 variable, LogExpressions.ElementRunSpace runSpace)
      : base(variable, runSpace)
    {
    }

    /// <summary>
    /// The store is re-initialized only after the base copy completes. This copy raises no change
    /// notification.
    /// </summary>
    protected override void CopyFromCore(StateInstance source)
    {
      base.CopyFromCore(source);
      StateStore.Initialize();
    }

    public void SetPoint(Direction3D direction)
    {
      this.SetPoint(direction, true);
    }

    /// <summary>
    /// Listeners are notified only after the store has taken the new direction.
    /// </summary>
    public void SetPoint(Direction3D direction, bool flag)
    {
      StateStore.SetDirection(direction, flag, Owner.GetContext().GetTime());
      this.NotifyChange(StateInstance.ChangeKind.None, -1);
    }

    public void SetBoundary(LocationData location)
    {
      StateStore.SetLocation(location, Owner.GetContext().GetTime());
      this.NotifyChange(StateInstance.ChangeKind.None, -1);
    }

    /// <summary>
    /// Speed is compared first and Limit only breaks ties. For example, speeds 2 and 2 with limits
    /// 1 and 3 make other the greater. Equality is exact double comparison.
    /// </summary>
    public bool IsGreaterThan(StateRunSpace other)
    {
      double d = this.Speed();
      double num = other.Speed();
      return d != num ? d > num : this.Limit() > other.Limit();
    }

    public bool IsEqualTo(StateRunSpace other)
    {
      return this.Speed() == other.Speed() && this.Limit() == other.Limit();
    }

    [SpecialName]
    public double Position()
    {
      return StateStore.GetTrackDistanceAt(Owner.GetContext().GetTime());
    }

    [SpecialName]
    public void SetPosition(double value)
    {
      StateStore.SetTrackDistance(value, Owner.GetContext().GetTime());
      this.NotifyChange(StateInstance.ChangeKind.None, -1);
    }

    [SpecialName]
    public double Velocity() => StateStore.GetTrackExtentAt(Owner.GetContext().GetTime());

    [SpecialName]
    public double Speed()
    {
      return StateStore.GetSpeedAt(Owner.GetContext().GetTime());
    }

    [SpecialName]
    public void SetSpeed(double value) => this.ApplySpeed(value);

    /// <summary>
    /// When the speed at the current time already equals value, nothing is written and listeners
    /// are not notified. SetState and SetEnd skip this check.
    /// </summary>
    internal void ApplySpeed(double value)
    {
      double d = Owner.GetContext().GetTime();
      if (StateStore.GetSpeedAt(d) == value)
        return;
      StateStore.SetSpeed(value, d);
      this.NotifyChange(StateInstance.ChangeKind.None, -1);
    }

    [SpecialName]
    public double BaseRate()
    {
      return StateStore.GetTrackRate();
    }

    [SpecialName]
    public double Rate()
    {
      return StateStore.GetTrackOffsetAt(Owner.GetContext().GetTime());
    }

    [SpecialName]
    public double Offset()
    {
      return StateStore.GetTrackDeviationAt(Owner.GetContext().GetTime());
    }

    [SpecialName]
    public double MaxRate()
    {
      return StateStore.GetTrackEnd();
    }

    [SpecialName]
    public void SetAcceleration(double value)
    {
      StateStore.SetAcceleration(value, Owner.GetContext().GetTime());
      this.NotifyChange(StateInstance.ChangeKind.None, -1);
    }

    [SpecialName]
    protected double Limit()
    {
      return StateStore.GetTrackStart();
    }

    [SpecialName]
    public Direction3D RateVector()
    {
      return StateStore.GetVelocity();
    }

    public Direction3D CurrentVector()
    {
      return StateStore.GetVelocityAt(Owner.GetContext().GetTime());
    }

    [SpecialName]
    public Quaternion Orientation()
    {
      return StateStore.GetOrientation();
    }

    public Quaternion OrientationAt(double time)
    {
      return StateStore.GetOrientationAt(time);
    }

    [SpecialName]
    public double StartTime()
    {
      return StateStore.GetHeading();
    }

    [SpecialName]
    public double EndTime()
    {
      return StateStore.GetRoll();
    }

    [SpecialName]
    public Direction3D Origin() => Direction3D.FromQuaternion(StateStore.GetOrientationFromAngles());

    public void SetOrigin(Direction3D direction)
    {
      StateStore.SetOrigin(direction);
    }

    public void SetBoundaryValue(LocationData location)
    {
      StateStore.SetTargetLocation(location, Owner.GetContext().GetTime());
    }

    /// <summary>
    /// All three writes use the current time. Listeners are notified once, after the last write, so
    /// they never see a partly updated state.
    /// </summary>
    public void SetState(double speed, double deceleration, double acceleration)
    {
      StateStore.SetSpeed(speed, Owner.GetContext().GetTime());
      StateStore.SetDeceleration(deceleration, Owner.GetContext().GetTime());
      StateStore.SetAcceleration(acceleration, Owner.GetContext().GetTime());
      this.NotifyChange(StateInstance.ChangeKind.None, -1);
    }

    /// <summary>
    /// If normalizing the direction yields NaN in X, the previous direction is kept. Speed and
    /// rates are still applied. The reference direction receives the inverse of flag.
    /// </summary>
    public void Configure(Direction3D direction, bool flag, double speed, double deceleration, double acceleration, Direction3D reference)
    {
      double num1 = 0.0;
      Direction3D normalized = direction.Normalize(out num1);
      if (!double.IsNaN(normalized.X))
        StateStore.SetDirection(normalized, flag, Owner.GetContext().GetTime());
      StateStore.SetSpeed(speed, Owner.GetContext().GetTime());
      StateStore.SetDeceleration(deceleration, Owner.GetContext().GetTime());
      StateStore.SetAcceleration(acceleration, Owner.GetContext().GetTime());
      StateStore.SetReferenceDirection(reference, Owner.GetContext().GetTime(), !flag);
      this.NotifyChange(StateInstance.ChangeKind.None, -1);
    }

    /// <summary>
    /// Assign, SetEnd, SetRange, SetOrigin and SetBoundaryValue write without notifying. Touch can
    /// be called afterwards to notify listeners.
    /// </summary>
    public void Assign(double value)
    {
      StateStore.SetTrackDistance(value, Owner.GetContext().GetTime());
    }

    public void SetEnd(double value)
    {
      StateStore.SetSpeed(value, Owner.GetContext().GetTime());
    }

    public void SetRange(double first, double second)
    {
      StateStore.SetRange(first, second, Owner.GetContext().GetTime());
    }

    public void Touch()
    {
      this.NotifyChange(StateInstance.ChangeKind.None, -1);
    }

    /// <summary>
    /// The old distance must be read before it is overwritten. For example, old 10 and new 14
    /// advance the track by 4.
    /// </summary>
    public void Advance(double value)
    {
      double num = StateStore.GetTrackDistanceAt(Owner.GetContext().GetTime());
      StateStore.SetTrackDistance(value, Owner.GetContext().GetTime());
      StateStore.AdvanceTrack(value - num);
    }

    public double ComputeTimeTo(StateRunSpace other, double threshold)
    {
      return StateStore.ComputeTimeTo(other.StateStore, threshold, Owner.GetContext().GetTime());
    }

    /// <summary>
    /// Index -1 tracks the value and index 0 tracks the rate. Any other index returns -1.0.
    /// </summary>
    public override double GetTimeUntilCross(int index, double threshold, CrossDirection direction)
    {
      if (index == -1)
        return StateStore.GetTimeUntilCross(threshold, direction, Owner.GetContext().GetTime());
      return index == 0 ? StateStore.GetRateTimeUntilCross(threshold, direction, Owner.GetContext().GetTime()) : -1.0;
    }

    [SpecialName]
    public LocationData Boundary()
    {
      return StateStore.GetPositionAt(Owner.GetContext().GetTime());
    }

    public override object TableValue(IStatisticsSettings jData)
    {
      return (object) StateStore.GetTrackDistanceAt(Owner.GetContext().GetTime());
    }

    public override void SetTableValue(object value, IStatisticsSettings jData)
    {
      StateStore.SetTrackDistance((double) value, Owner.GetContext().GetTime());
    }

    /// <summary>
    /// Rows -1, 0 and 6 to 8 change continuously over time. All other rows only change in steps.
    /// </summary>
    public override bool IsContinuous(int p1)
    {
      if (p1 != -1 && p1 != 0 && p1 != 6 && p1 != 7 && p1 != 8)
        return false;
      return true;
    }

    /// <summary>
    /// This must stay in step with GetRateValue. Row 0 takes its rate at parameter 1, while the
    /// other continuous rows use parameter 0.
    /// </summary>
    public override bool IsRateParameter(int p1, int paramNumber)
    {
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
          // Each axis rate is speed times the matching velocity component. For example, speed 5
          // and X 0.6 give 3.
          return this.Speed() * this.RateVector().X;
        case 7:
          return this.Speed() * this.RateVector().Y;
        case 8:
          return this.Speed() * this.RateVector().Z;
        default:
          return base.GetRateValue(rowIndex);
      }
    }

    /// <summary>
    /// Indices 0 and 2 go through the notifying setters. Every other index is left to the base
    /// class.
    /// </summary>
    protected override bool AssignParameterCore(int index, double value)
    {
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
      StateStore.ResetAt(Owner.GetContext().GetTime());
    }

    internal void Initialize() => StateStore.Initialize();

    /// <summary>
    /// The final argument is true only while the current time is before the track duration.
    /// </summary>
    internal override ValueState GetStateSnapshot(int rowIndex)
    {
      switch (rowIndex)
      {
        case -1:
          return new ValueState(Owner.GetContext().GetTime(), StateStore.GetTrackDistanceAt(Owner.GetContext().GetTime()), StateStore.GetTrackLength(), StateStore.GetSpeedAt(Owner.GetContext().GetTime()), StateStore.GetTrackStart(), Owner.GetContext().GetTime() < StateStore.GetTrackDuration());
        case 0:
          // Once the track duration has passed, the slope of the rate falls back to 0.
          return new ValueState(Owner.GetContext().GetTime(), StateStore.GetSpeedAt(Owner.GetContext().GetTime()), StateStore.GetTrackRate(), Owner.GetContext().GetTime() < StateStore.GetTrackDuration() ? StateStore.GetTrackStart() : 0.0, 0.0, false);
        case 1:
          return new ValueState(Owner.GetContext().GetTime(), StateStore.GetTrackStart(), StateStore.GetTrackStart(), 0.0, 0.0, false);
        case 2:
          return new ValueState(Owner.GetContext().GetTime(), StateStore.GetTrackEnd(), StateStore.GetTrackEnd(), 0.0, 0.0, false);
        case 3:
          return new ValueState(Owner.GetContext().GetTime(), StateStore.GetHeading(), StateStore.GetHeading(), 0.0, 0.0, false);
        case 4:
          return new ValueState(Owner.GetContext().GetTime(), StateStore.GetPitch(), StateStore.GetPitch(), 0.0, 0.0, false);
        case 5:
          return new ValueState(Owner.GetContext().GetTime(), StateStore.GetRoll(), StateStore.GetRoll(), 0.0, 0.0, false);
        case 6:
          // Each axis value is the start coordinate plus the velocity component times the
          // distance. For example, X 1, component 0.5 and distance 4 give 3. The same pattern
          // applies to length, speed and start.
          return new ValueState(Owner.GetContext().GetTime(), StateStore.GetPosition().X + StateStore.GetVelocity().X * StateStore.GetTrackDistanceAt(Owner.GetContext().GetTime()), StateStore.GetPosition().X + StateStore.GetVelocity().X * StateStore.GetTrackLength(), StateStore.GetVelocity().X * StateStore.GetSpeedAt(Owner.GetContext().GetTime()), StateStore.GetVelocity().X * StateStore.GetTrackStart(), Owner.GetContext().GetTime() < StateStore.GetTrackDuration());
        case 7:
          return new ValueState(Owner.GetContext().GetTime(), StateStore.GetPosition().Y + StateStore.GetVelocity().Y * StateStore.GetTrackDistanceAt(Owner.GetContext().GetTime()), StateStore.GetPosition().Y + StateStore.GetVelocity().Y * StateStore.GetTrackLength(), StateStore.GetVelocity().Y * StateStore.GetSpeedAt(Owner.GetContext().GetTime()), StateStore.GetVelocity().Y * StateStore.GetTrackStart(), Owner.GetContext().GetTime() < StateStore.GetTrackDuration());
        case 8:
          return new ValueState(Owner.GetContext().GetTime(), StateStore.GetPosition().Z + StateStore.GetVelocity().Z * StateStore.GetTrackDistanceAt(Owner.GetContext().GetTime()), StateStore.GetPosition().Z + StateStore.GetVelocity().Z * StateStore.GetTrackLength(), StateStore.GetVelocity().Z * StateStore.GetSpeedAt(Owner.GetContext().GetTime()), StateStore.GetVelocity().Z * StateStore.GetTrackStart(), Owner.GetContext().GetTime() < StateStore.GetTrackDuration());
        default:
          return base.GetStateSnapshot(rowIndex);
      }
    }

    /// <inheritdoc />
    public override double TimeOfNextImplicitStateChange => StateStore.GetTrackDuration();
  }
}

/*
 * Tracks the motion of one state-variable value over simulation time. A scalar track segment holds
 * distance and rate. A travel segment scales a direction vector to give a 3-D position. The state
 * also stores heading, pitch and roll, and an optional turn that bends the velocity along an axis
 * with constant acceleration. Most setters rebase the state at a given time by capturing the
 * current position with GetPositionAt and then restarting the segments, so later queries measure
 * from that instant. MotionStateComparer links the struct to expressions: integer indices from -1
 * to 8 pick which quantity is read, written or formatted, and GetInitialValue builds the first
 * state from a PoseObject definition at the current model hour.
 */
namespace App.Collections {
	using System.Collections.Generic;
	using global::Bindings;
	using global::Descriptors;
	using global::Expressions2;
	using global::Nodes;
	using global::Properties;
	using global::Schedules;
	using global::Storage;
	using CrossDirection = Dorvetec.DorvetecEnums.CrossDirection;
	using UnitType = Dorvetec.DorvetecEnums.UnitType;

	/// <summary>
	/// MotionState is a value type, so every setter changes only the copy it is called on; a caller
	/// holding it by value must store the changed copy back, as FromExpressionResult does by
	/// returning it.
	/// </summary>
	struct MotionState : System.IEquatable<MotionState> {
		public LocationData GetPosition() { // Position
			return position;
		}

		public Direction3D GetVelocity() { // Velocity
			return direction;
		}

		/// <summary>
		/// Builds the unnormalized turn velocity: the starting velocity (unit direction times
		/// travel.StartRate) plus the unit turn axis times turnAcceleration times elapsed time,
		/// with elapsed time capped at turnEndTime - travel.StartTime. Example: StartTime 10,
		/// turnEndTime 14, StartRate 3, direction (1,0,0), axis (0,1,0), acceleration 0.5; time 12
		/// gives (3,1,0) and any time past 14 gives (3,2,0). Returns the zero vector when no turn
		/// is active.
		/// </summary>
		private Direction3D ComputeVelocityVectorAt(double y) {
			if (isTurning) {
				double z = y - travel.StartTime;
				double aa = 0D;
				if (y < turnEndTime) {
					aa = z;
				} else {
					aa = turnEndTime - travel.StartTime;
				}
				Direction3D ab = direction.Normalized() * travel.StartRate;
				// At or before the turn start, elapsed time is not positive and only the starting
				// velocity is returned.
				if (aa > 0D) {
					return ab + turnAxis.Normalized() * turnAcceleration * aa;
				}
				return ab;
			} else {
				return Direction3D.Zero;
			}
		}

		/// <summary>
		/// Returns a unit direction, not a speed; GetSpeedAt gives the magnitude.
		/// </summary>
		public Direction3D GetVelocityAt(double y) {
			if (isTurning) {
				return ComputeVelocityVectorAt(y).Normalized();
			}
			return direction.Normalized();
		}

		public DorvetecTypes.Quaternion GetOrientation() // Orientation.
		{
			return orientation;
		}

		public DorvetecTypes.Quaternion GetOrientationFromAngles() {
			return DorvetecTypes.Quaternion.FromAngles(heading, pitch, roll);
		}

		/// <summary>
		/// While turning without keepOrientation, the orientation follows the velocity: heading and
		/// pitch come from GetVelocityAt and roll is forced to zero. In every other case, including
		/// a turn with keepOrientation set, the stored quaternion is returned.
		/// </summary>
		public DorvetecTypes.Quaternion GetOrientationAt(double y) {
			if (isTurning && !keepOrientation) {
				Direction3D z = GetVelocityAt(y);
				DorvetecTypes.Vector3 aa = new DorvetecTypes.Vector3(z.X, z.Y, z.Z);
				double ac = aa.ComputeHeading();
				double ab = aa.ComputePitch();
				return DorvetecTypes.Quaternion.FromAngles(ac, ab, 0D);
			}
			return orientation;
		}

		public double GetHeading() // Heading.
		{
			return heading;
		}

		public double GetPitch() // Pitch.
		{
			return pitch;
		}

		public double GetRoll() // Roll.
		{
			return roll;
		}

		public Direction3D GetTurnAxis() {
			return turnAxis;
		}

		/// <summary>
		/// The constructor starts track and travel from the same segment, and the rate,
		/// acceleration and duration setters update both so that they stay in step.
		/// </summary>
		private MotionSegment track; // Contains the velocity function (can be constant or variable).
		private MotionSegment travel; // Contains the position function (Integral of velocity function).
		private LocationData position; // Contains the position at the time of assignment.
		private Direction3D direction; // Direction of travel, from heading and pitch.
		private DorvetecTypes.Quaternion orientation; // The quaternion representation of Heading, Pitch, Roll;
		private double heading; // Constant, or stored instantaneous, orientation heading angle;
		private double pitch; // Constant, or stored instantaneous, orientation pitch angle;
		private double roll; // Constant, or stored instantaneous, orientation roll angle;
		private double turnAcceleration; // Acceleration applied along the turn axis.
		private double turnEndTime; // The time at which the turn ends.
		private Direction3D turnAxis; // Turn axis;
		private bool isTurning; // Flag to indicate absolute trajectory is active;
		private bool keepOrientation; // Flag to use Orientation function instead of heading and pitch;

		/// <summary>
		/// Both segments start from y, direction comes from heading and pitch, orientation comes
		/// from all three angles, and no turn is active.
		/// </summary>
		public MotionState(MotionSegment y, LocationData z, double aa, double ab, // Called from MotionStateComparer.GetInitialValue.
			double ac) {
			track = y;
			travel = y;
			position = z;
			heading = aa;
			pitch = ab;
			roll = ac;
			direction = Direction3D.FromAngles(heading, pitch);
			turnAxis = Direction3D.Zero;
			isTurning = false;
			turnAcceleration = 0D;
			turnEndTime = 0D;
			orientation = DorvetecTypes.Quaternion.FromAngles(heading, pitch, roll);
			keepOrientation = false;
		} // MotionState(...)

		#region Queries.

		/// <summary>
		/// Only the axis and flag are reset; turnAcceleration and turnEndTime keep their values but
		/// are read only while isTurning is true.
		/// </summary>
		private void ClearTurn() {
			turnAxis = Direction3D.Zero;
			isTurning = false;
		}

		/// <summary>
		/// When turning, the displacement is the starting velocity times elapsed time plus half the
		/// axis acceleration times the accelerating time squared; past the track end time, the turn
		/// velocity reached is held for the time after turnEndTime. When not turning, the position
		/// is the stored position plus direction scaled by travel's distance at y.
		/// </summary>
		public LocationData GetPositionAt(double y) {
			if (isTurning) {
				double z = y - travel.StartTime;
				Direction3D aa = direction.Normalized() * travel.StartRate;
				Direction3D ab = Direction3D.Zero;
				// Example with StartTime 0, track EndTime and turnEndTime both 4, StartRate 3,
				// direction (1,0,0), axis (0,1,0), acceleration 0.5: time 2 gives offset (6,1,0);
				// time 6 gives (12,0,0) + (3,2,0)*2 + (0,4,0) = (18,8,0).
				if (z > 0D) {
					ab = aa * z;
					double ac = 0D;
					if (y < GetTrackDuration()) {
						ac = z;
					} else {
						ac = GetTrackDuration() - travel.StartTime;
						if (ac > 0D) {
							double ad = y - turnEndTime;
							Direction3D ae = turnAxis.Normalized() * turnAcceleration * ac + aa;
							ab = aa * ac + ae * ad;
						}
					}
					if (ac > 0D) {
						ab += turnAxis.Normalized() * turnAcceleration * ac * ac * 0.5D;
					}
				}
				return position + ab;
			}
			// Direction is not normalized here, so its length also scales the distance.
			return position + direction * travel.PositionAt(y);
		}

		public double GetTrackDistanceAt(double y) {
			return track.PositionAt(y);
		}

		/// <summary>
		/// Sums the segment's AccumulatedDistance and the absolute value of DistanceAt(y), so
		/// backward movement still adds to the extent.
		/// </summary>
		public double GetTrackExtentAt(double y) {
			return track.AccumulatedDistance + System.Math.Abs(track.DistanceAt(y));
		}

		public void AdvanceTrack(double y) {
			track.AddDistance(y);
		}

		public double GetTrackLength() {
			return track.EndValue;
		}

		/// <summary>
		/// When turning, speed is the length of the turn velocity vector; otherwise it is the track
		/// rate at y, and travel is not consulted.
		/// </summary>
		public double GetSpeedAt(double y) {
			if (isTurning) {
				return ComputeVelocityVectorAt(y).Magnitude();
			}
			return track.RateAt(y);
		}

		public double GetTrackRate() {
			return track.EndRate;
		}

		/// <summary>
		/// These getters return segment values whose names differ from the method names:
		/// GetTrackOffsetAt gives the acceleration at y and GetTrackDeviationAt gives the remaining
		/// time at y.
		/// </summary>
		public double GetTrackOffsetAt(double y) {
			return track.AccelerationAt(y);
		}

		public double GetTrackDeviationAt(double y) {
			return track.RemainingTime(y);
		}

		/// <summary>
		/// GetTrackStart returns the segment's Acceleration, GetTrackEnd its Duration and
		/// GetTrackDuration its EndTime; expression indices 1 and 2 read acceleration and duration
		/// through the first two.
		/// </summary>
		public double GetTrackStart() {
			return track.Acceleration;
		}

		public double GetTrackEnd() {
			return track.Duration;
		}

		public double GetTrackDuration() {
			return track.EndTime;
		}

		#endregion Queries.

		#region Assignment.

		/// <summary>
		/// Sets the track distance to y at time z and shifts travel by the same jump, so the 3-D
		/// position moves with it. Example: track at 5, travel at 12, y = 8 gives a jump of 3, so
		/// travel continues from 15. A zero y restarts both segments at zero instead, which callers
		/// use after first capturing the position.
		/// </summary>
		public void SetTrackPosition(double y, // Floating point assignment.
			double z) {
			double aa = 0D;
			if (y != 0D) {
				aa = y - track.PositionAt(z);
			}
			track.ContinueFrom(y, z);
			if (y == 0D) {
				travel.ContinueFrom(0D, z);
			} else {
				double ab = travel.PositionAt(z);
				travel.ContinueFrom(ab + aa, z);
			}
			ClearTurn();
		}

		public void SetTrackRate(double y, // Floating point assignment.
			double z) {
			track.ContinueWithRate(y, z);
			travel.ContinueWithRate(y, z);
			ClearTurn();
		}

		/// <summary>
		/// Uses the same jump logic as SetTrackPosition, with aa as the time and z passed unchanged
		/// to SetStart for both segments.
		/// </summary>
		public void SetTrackStart(double y, // Floating point assignment.
			double z, double aa) {
			double ab = 0D;
			if (y != 0D) {
				ab = y - track.PositionAt(aa);
			}
			track.SetStart(y, z, aa);
			if (y == 0D) {
				travel.SetStart(0D, z, aa);
			} else {
				double ac = travel.PositionAt(aa);
				travel.SetStart(ac + ab, z, aa);
			}
			ClearTurn();
		}

		/// <summary>
		/// Acceleration and duration are applied to both segments, and any turn is cleared.
		/// </summary>
		public void SetTrackAcceleration(double y, // Floating point assignment.
			double z) {
			track.SetAcceleration(y, z);
			travel.SetAcceleration(y, z);
			ClearTurn();
		}

		public void SetTrackDuration(double y, // Floating point assignment.
			double z) {
			track.SetDuration(y, z);
			travel.SetDuration(y, z);
			ClearTurn();
		}

		/// <summary>
		/// Starts a turn about axis y at time z. The position must be captured before travel
		/// restarts at zero, because GetPositionAt reads travel. For a non-zero axis, travel's
		/// acceleration and end time are saved as the turn parameters before being zeroed, and
		/// travel.StartRate then serves as the base speed in the turn formulas.
		/// </summary>
		public void SetTurn(Direction3D y, // Set turn axis.
			double z, bool aa) // orientation change requirement.
		{
			position = GetPositionAt(z);
			travel.ContinueFrom(0D, z);
			// A zero axis ends any turn and leaves the saved turn acceleration and end time as
			// they were.
			if (y != Direction3D.Zero) {
				turnAcceleration = travel.Acceleration;
				turnEndTime = travel.EndTime;
				travel.SetAcceleration(0D, z);
				travel.SetDuration(0D, z);
			}
			turnAxis = y;
			isTurning = turnAxis != Direction3D.Zero;
			keepOrientation = aa; // If true, specify orientation change, else let object automatically determine orientation from velocity;
		}

		#endregion Assignment.

		#region Assignment methods.

		/// <summary>
		/// Moves to an absolute position and restarts travel at zero; the track segment and its
		/// distance are left as they are.
		/// </summary>
		public void SetPosition(LocationData y, // Absolute position set.
			double z)
		{
			travel.ContinueFrom(0D, z);
			position = y;
			ClearTurn();
		}

		/// <summary>
		/// Rebases at time z and replaces only X. Both segments restart at zero so the captured
		/// position is not counted twice. SetY and SetZ do the same for their coordinates.
		/// </summary>
		public void SetX(double y, double z) {
			position = GetPositionAt(z);
			track.ContinueFrom(0D, z);
			travel.ContinueFrom(0D, z);
			position.X = y;
			ClearTurn();
		}
		public void SetY(double y, double z) {
			position = GetPositionAt(z);
			track.ContinueFrom(0D, z);
			travel.ContinueFrom(0D, z);
			position.Y = y;
			ClearTurn();
		}

		public void SetZ(double y, double z) {
			position = GetPositionAt(z);
			track.ContinueFrom(0D, z);
			travel.ContinueFrom(0D, z);
			position.Z = y;
			ClearTurn();
		}

		/// <summary>
		/// Keeps the position and track distance at time aa while changing direction. Passing the
		/// current track distance to SetTrackPosition gives a jump of zero. Travel then restarts at
		/// zero, so motion continues from the captured position along the new direction. The
		/// orientation is rebuilt only when z is true.
		/// </summary>
		public void SetDirection(Direction3D y,
			bool z,
			double aa) {
			position = GetPositionAt(aa);
			SetTrackPosition(GetTrackDistanceAt(aa), aa);
			travel.ContinueFrom(0D, aa);
			direction = y;
			heading = direction.Azimuth();
			pitch = direction.Pitch();
			if (z) // Recompute the orientation.
			{
				orientation = DorvetecTypes.Quaternion.FromAngles(heading, pitch, roll);
			}
			ClearTurn();
		}

		/// <summary>
		/// Captures the position, resets track and travel to zero at time z, then rebuilds
		/// direction and orientation from the new heading; SetPitch does the same for pitch.
		/// </summary>
		public void SetHeading(double y, double z) // Set absolute heading angle.
		{
			position = GetPositionAt(z);
			SetTrackPosition(0D, z);
			heading = y;
			direction = Direction3D.FromAngles(heading, pitch);
			orientation = DorvetecTypes.Quaternion.FromAngles(heading, pitch, roll);
			ClearTurn();
		} // SetHeading().

		public void SetPitch(double y, double z) // Set absolute pitch angle.
		{
			position = GetPositionAt(z);
			SetTrackPosition(0D, z);
			pitch = y;
			direction = Direction3D.FromAngles(heading, pitch);
			orientation = DorvetecTypes.Quaternion.FromAngles(heading, pitch, roll);
			ClearTurn();
		} // SetPitch()

		/// <summary>
		/// Changes only roll and orientation; position, direction and segments are untouched, and
		/// any turn is cleared without first capturing the position.
		/// </summary>
		public void SetRoll(double y) // Set absolute roll angle.
		{
			roll = y;
			orientation = DorvetecTypes.Quaternion.FromAngles(heading, pitch, roll);
			ClearTurn();
		} // SetRoll()

		/// <summary>
		/// Unlike the three-argument overload, this neither captures the position, touches the
		/// segments nor rebuilds the orientation.
		/// </summary>
		public void SetDirection(Direction3D y) // Set direction
		{
			direction = y;
			heading = direction.Azimuth();
			pitch = direction.Pitch();
			ClearTurn();
		} // SetDirection()

		/// <summary>
		/// Has the same effect as SetPosition.
		/// </summary>
		public void AssignPosition(LocationData y, double z) // Absolute position set.
		{
			position = y;
			travel.ContinueFrom(0D, z);
			ClearTurn();
		} // AssignPosition()

		#endregion Assignment methods.

		#region Comparison operators.

		/// <summary>
		/// Compares field by field; isTurning and keepOrientation are not compared, and GetHashCode
		/// combines the same fields.
		/// </summary>
		public bool Equals(MotionState y_) {
			return track.Equals(y_.track) && travel.Equals(y_.travel) && position == y_.position && direction.Equals(y_.direction) && turnAxis.Equals(y_.turnAxis) && turnEndTime == y_.turnEndTime && turnAcceleration == y_.turnAcceleration && orientation == y_.orientation && heading == y_.heading && pitch == y_.pitch && roll == y_.roll;
		}

		public override int GetHashCode() {
			return track.GetHashCode() ^ travel.GetHashCode() ^ position.GetHashCode() ^ direction.GetHashCode() ^ turnAxis.GetHashCode() ^ turnEndTime.GetHashCode() ^ turnAcceleration.GetHashCode() ^ orientation.GetHashCode() ^ heading.GetHashCode() ^ pitch.GetHashCode() ^ roll.GetHashCode();
		}

		#endregion Comparison operators.

		/// <summary>
		/// Meeting and crossing times come from the track segment alone, so a turn or the 3-D
		/// direction does not affect them.
		/// </summary>
		internal double TimeToMeet(MotionState y, double z, double aa) {
			return track.TimeToMeet(y.track, z, aa);
		}

		internal double TimeToCross(double y, CrossDirection z, double aa) {
			return track.TimeToCross(y, z, aa);
		}

		internal double TimeToCrossBeforeEnd(double y, CrossDirection z, double aa) {
			return track.TimeToCrossBeforeEnd(y, z, aa);
		}

		/// <summary>
		/// Hold and Release act on both segments and clear any turn.
		/// </summary>
		internal void Hold(double y) {
			track.Hold(y);
			travel.Hold(y);
			ClearTurn();
		}

		internal void Release() {
			track.Release();
			travel.Release();
			ClearTurn();
		}
	} // struct MotionState


	/// <summary>
	/// Converts between MotionState and expression values by index: -1 track distance, 0 rate or
	/// speed, 1 acceleration, 2 duration, 3 to 5 heading, pitch and roll, 6 to 8 X, Y and Z.
	/// </summary>
	class MotionStateComparer : IExpressionValueConverter<MotionState>,
	IEqualityComparer<MotionState> {

		#region Expression conversion.

		/// <summary>
		/// y is a copy, so the updated state is returned and the caller must keep that return
		/// value. Setters rebase at the current model hour. An index outside -1 to 8 returns the
		/// state unchanged. Roll passes no time because SetRoll captures no position.
		/// </summary>
		public MotionState FromExpressionResult(MotionState y, ExpressionValue z, int aa, StateInstance ab) {
			switch (aa) {
				case -1:
					// position
					y.SetTrackPosition(z.GetNumber(), ab.GetRunSpace().GetModelContext().CurrentHours());
					break;
				case 0:
					// velocity
					y.SetTrackRate(z.GetNumber(), ab.GetRunSpace().GetModelContext().CurrentHours());
					break;
				case 1:
					// acceleration
					y.SetTrackAcceleration(z.GetNumber(), ab.GetRunSpace().GetModelContext().CurrentHours());
					break;
				case 2:
					// duration
					y.SetTrackDuration(z.GetNumber(), ab.GetRunSpace().GetModelContext().CurrentHours());
					break;
				case 3:
					// heading
					y.SetHeading(z.GetNumber(), ab.GetRunSpace().GetModelContext().CurrentHours());
					break;
				case 4:
					// pitch
					y.SetPitch(z.GetNumber(), ab.GetRunSpace().GetModelContext().CurrentHours());
					break;
				case 5:
					// roll
					y.SetRoll(z.GetNumber());
					break;
				case 6:
					// X position
					y.SetX(z.GetNumber(), ab.GetRunSpace().GetModelContext().CurrentHours());
					break;
				case 7:
					// Y position
					y.SetY(z.GetNumber(), ab.GetRunSpace().GetModelContext().CurrentHours());
					break;
				case 8:
					// z position
					y.SetZ(z.GetNumber(), ab.GetRunSpace().GetModelContext().CurrentHours());
					break;
			}
			return y;
		}

		/// <summary>
		/// Track distance, speed and coordinates are evaluated at the current model hour, while
		/// acceleration, duration and angles are stored values; unknown indices give
		/// ExpressionValue.Any.
		/// </summary>
		public ExpressionValue ToExpressionResult(MotionState y, int z, StateInstance aa) {
			switch (z) {
				case -1:
					return (ExpressionValue)y.GetTrackDistanceAt(aa.GetRunSpace().GetModelContext().CurrentHours());
				case 0:
					return (ExpressionValue)y.GetSpeedAt(aa.GetRunSpace().GetModelContext().CurrentHours());
				case 1:
					return (ExpressionValue)y.GetTrackStart();
				case 2:
					return (ExpressionValue)y.GetTrackEnd();
				case 3:
					return (ExpressionValue)y.GetHeading();
				case 4:
					return (ExpressionValue)y.GetPitch();
				case 5:
					return (ExpressionValue)y.GetRoll();
				case 6:
					return (ExpressionValue)y.GetPositionAt(aa.GetRunSpace().GetModelContext().CurrentHours()).X;
				case 7:
					return (ExpressionValue)y.GetPositionAt(aa.GetRunSpace().GetModelContext().CurrentHours()).Y;
				case 8:
					return (ExpressionValue)y.GetPositionAt(aa.GetRunSpace().GetModelContext().CurrentHours()).Z;
				default:
					return ExpressionValue.Any;
			} // switch
		}

		/// <summary>
		/// Distance and coordinates use the state variable's unit type, speed uses its mapped rate
		/// unit, acceleration a special unit and duration the time unit; angles use plain ToString,
		/// and unknown indices return null.
		/// </summary>
		public string FormattedValue(IStatisticsSettings y, MotionState z, int aa, StateInstance ab) {
			switch (aa) {
				case -1:
					// Position
					return UnitTypeHelper.FormatValue(z.GetTrackDistanceAt(ab.GetRunSpace().GetModelContext().CurrentHours()), y, ab.GetStateVariable().GetUnitType());
				case 0:
					// Velocity
					return UnitTypeHelper.FormatValue(z.GetSpeedAt(ab.GetRunSpace().GetModelContext().CurrentHours()), y, UnitTypeHelper.MapUnitType(ab.GetStateVariable().GetUnitType()));
				case 1:
					// Acceleration
					return UnitTypeHelper.FormatValue(z.GetTrackStart(), y, UnitTypeHelper.GetSpecialUnit(ab.GetStateVariable().GetUnitType()));
				case 2:
					// Duration
					return UnitTypeHelper.FormatValue(z.GetTrackEnd(), y, UnitType.Time);
				case 3:
					return z.GetHeading().ToString();
				case 4:
					return z.GetPitch().ToString();
				case 5:
					return z.GetRoll().ToString();
				case 6:
					return UnitTypeHelper.FormatValue(z.GetPositionAt(ab.GetRunSpace().GetModelContext().CurrentHours()).X, y, ab.GetStateVariable().GetUnitType());
				case 7:
					return UnitTypeHelper.FormatValue(z.GetPositionAt(ab.GetRunSpace().GetModelContext().CurrentHours()).Y, y, ab.GetStateVariable().GetUnitType());
				case 8:
					return UnitTypeHelper.FormatValue(z.GetPositionAt(ab.GetRunSpace().GetModelContext().CurrentHours()).Z, y, ab.GetStateVariable().GetUnitType());
				default:
					return null;
			} // switch
		}

		// Initial value type: MotionState.

		public MotionState GetInitialValue(StateInstance y, ObjectRunSpace z) {
			// The definition must be a PoseObject, or the cast throws.
			PoseObject aa = (PoseObject)y.GetStateVariable().Definition;
			// Without a run space, the initial state starts at hour 0.
			double ab = z != null ? z.GetModelContext().CurrentHours() : 0D;
			// The segment starts at time ab with the definition's value, rate, acceleration and
			// duration, and ends at ab plus the duration; for example, at hour 2 with duration 3
			// it ends at hour 5.
			return new MotionState(new MotionSegment(aa.Value, aa.RateValue, ab, aa.AccelerationValue, aa.DurationValue, ab + aa.DurationValue, aa.Value, aa.RateValue), aa.GetPosition(), aa.HeadingValue, aa.PitchValue, aa.RollValue);
		}
		#endregion Expression conversion.
		#region IEqualityComparer<MotionState> Members.

		public bool Equals(MotionState y,
			MotionState z) {
			return y.Equals(z);
		}

		public int GetHashCode(MotionState y) {
			return y.GetHashCode();
		}

		#endregion IEqualityComparer<MotionState> Members.
	} // class MotionStateComparer

} // namespace App.Collections

using GalteZa.Extensions;
using Schedules;

namespace AddInLoading
{
    /// <summary>
    /// The built-in steering behavior made by DirectToDestinationDefinition: a straight-line move
    /// to a fixed target, starting at the entity's current speed, limited by the maximum rate and
    /// reaching the target at the ending rate. Distances and rates are in the engine's base units.
    /// </summary>
    internal sealed class DirectTravelSteeringBehavior : ITravelSteeringBehavior
    {
        public DirectTravelSteeringBehavior(LocationData target, double maxMovementRate, double endingMovementRate, double acceleration, double deceleration, double initialMovementRate, bool autoOrientTowardsDestination)
        {
            Target = target;
            MaxMovementRate = maxMovementRate;
            EndingMovementRate = endingMovementRate;
            Acceleration = acceleration;
            Deceleration = deceleration;
            InitialMovementRate = initialMovementRate;
            AutoOrientTowardsDestination = autoOrientTowardsDestination;
        }

        public LocationData Target { get; }

        public double MaxMovementRate { get; }

        public double EndingMovementRate { get; }

        public double Acceleration { get; }

        public double Deceleration { get; }

        public double InitialMovementRate { get; }

        /// <summary>
        /// True when the entity turns to face the target while moving.
        /// </summary>
        public bool AutoOrientTowardsDestination { get; }
    }
}

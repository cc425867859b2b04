namespace Storage
{
    using Schedules;

    /// <summary>
    /// Placement hooks of a placed object: objects owned by another object (such as the nodes of
    /// an object) adjust where they are moved to, refresh what hangs on them when they are
    /// placed, and hide rows of the grid that their owner decides.
    /// </summary>
    internal partial class IExportContext2
    {
        /// <summary>
        /// The location the object actually takes when it is moved to the given one; MoveTo
        /// applies it. A free-standing object takes the location as given.
        /// </summary>
        protected virtual LocationData TransformSetFacilityLocation(LocationData location, PropertyGrid.ToggleKind transform)
        {
            return location;
        }

        /// <summary>
        /// Places the object at its initial location and heading (rotation gives the direction
        /// the object faces; a zero direction keeps the current heading).
        /// </summary>
        protected virtual void OnInitializeFacilityLocation(double x, double y, double z, Expressions2.Direction3D rotation)
        {
            Location = new LocationData(x, y, z);
            if (rotation != Expressions2.Direction3D.Zero && !rotation.IsZero())
            {
                Yaw = rotation.Azimuth();
            }
        }

        /// <summary>Whether the object's name may be edited directly.</summary>
        public virtual bool CanChangeName => true;

        /// <summary>Whether the grid shows the object's size rows.</summary>
        protected virtual bool ShowSizeProperty => true;
    }
}

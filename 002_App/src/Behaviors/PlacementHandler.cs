namespace Behaviors
{
    /// <summary>
    /// Places an agent's drawing: location data, position and rotation in the group, the locations
    /// it was laid out from, and the display group it goes in.
    /// </summary>
    internal delegate void PlacementHandler(Textures.PopulationAgent agent, Schedules.LocationData location, DorvetecTypes.Vector3 position, DorvetecTypes.Quaternion rotation, Schedules.LocationData[] vertices, Expressions.DisplayGroup group);
}

namespace Nodes
{
	internal partial class TravelingEntity
	{
		/// <summary>
		/// The routing group whose route request the entity is following; null when no request is
		/// in force. A route request sets it when it starts and clears it when the entity has been
		/// transferred (or the request ends).
		/// </summary>
		private App.Inventory.RoutingGroupRunSpace currentRoutingGroup;

		public App.Inventory.RoutingGroupRunSpace GetCurrentRoutingGroup()
		{
			return currentRoutingGroup;
		}

		public void SetCurrentRoutingGroup(App.Inventory.RoutingGroupRunSpace routingGroup)
		{
			currentRoutingGroup = routingGroup;
		}
	}
}

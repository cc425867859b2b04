namespace Nodes
{
	internal partial class TravelingEntity
	{
		/// <summary>
		/// The entity's visit request queue (its EntityVisitRequestQueue state), or null when the
		/// entity's definition has none.
		/// </summary>
		public Definitions.QueueState<PropertyGrid.IVisitRequest> GetVisitRequestQueue()
		{
			return FindQueueState(Dorvetec.Containers.QueueStateType.EntityVisitRequestQueue) as Definitions.QueueState<PropertyGrid.IVisitRequest>;
		}

		/// <summary>
		/// The entity's batch members queue (its EntityBatchMembersQueue state): the members a
		/// Batch step attached to this entity as parent.
		/// </summary>
		public Definitions.QueueState<TravelingEntity> GetBatchMembersQueue()
		{
			return FindQueueState(Dorvetec.Containers.QueueStateType.EntityBatchMembersQueue) as Definitions.QueueState<TravelingEntity>;
		}

		private ModelElements.EntityKind FindQueueState(Dorvetec.Containers.QueueStateType queueType)
		{
			// The queues are looked up by type, not by position, so states added ahead of them by
			// base definitions do not shift what is found.
			foreach (Bindings.StateInstance state in this.StateRunSpaces)
			{
				if (state is ModelElements.EntityKind queue && queue.QueueStateType == queueType)
				{
					return queue;
				}
			}
			return null;
		}
	}
}

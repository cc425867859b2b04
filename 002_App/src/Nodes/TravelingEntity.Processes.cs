namespace Nodes
{
	/// <summary>
	/// The entity's own interface processes that the run calls (OnVisitingNode, OnEvaluatingRide,
	/// OnEvaluatingMoveRequest, OnEnteredFreeSpace), found once per run.
	/// </summary>
	internal partial class TravelingEntity
	{
		private Definitions.StepSequence onVisitingNodeProcess;

		private Definitions.StepSequence onEvaluatingRideProcess;

		private Definitions.StepSequence onEvaluatingMoveRequestProcess;

		private Definitions.StepSequence onEnteredFreeSpaceProcess;

		/// <summary>
		/// Each process stays null when the definition has no such process.
		/// </summary>
		protected override void CacheInterfaceProcessRunSpaces()
		{
			base.CacheInterfaceProcessRunSpaces();
			Storage.ObjectDefinition definition = ElementDefinition.definition as Storage.ObjectDefinition;
			this.onVisitingNodeProcess = definition.GetInterfaceProcess(Dorvetec.Containers.EntityInterfaceProcess.OnVisitingNode)?.FindRunSpace(this) as Definitions.StepSequence;
			this.onEvaluatingRideProcess = definition.GetInterfaceProcess(Dorvetec.Containers.EntityInterfaceProcess.OnEvaluatingRide)?.FindRunSpace(this) as Definitions.StepSequence;
			this.onEvaluatingMoveRequestProcess = definition.GetInterfaceProcess(Dorvetec.Containers.EntityInterfaceProcess.OnEvaluatingMoveRequest)?.FindRunSpace(this) as Definitions.StepSequence;
			this.onEnteredFreeSpaceProcess = definition.GetInterfaceProcess(Dorvetec.Containers.EntityInterfaceProcess.OnEnteredFreeSpace)?.FindRunSpace(this) as Definitions.StepSequence;
		}

		/// <summary>
		/// The entity's OnVisitingNode process, or null when it has none; a Visit Node step runs
		/// it for the node the entity is at.
		/// </summary>
		public Definitions.StepSequence GetVisitingNodeProcess()
		{
			return onVisitingNodeProcess;
		}

		/// <summary>
		/// Runs the entity's OnEvaluatingRide process with the transporter as context; true when
		/// the entity has no such process or the process accepts the ride.
		/// </summary>
		public bool EvaluateRideRequest(TransporterRunSpace transporter)
		{
			return Definitions.StepSequence.RunAndTrace(onEvaluatingRideProcess, this, transporter, null, default(PropertyGrid.ColumnValue));
		}

		/// <summary>
		/// Runs the entity's (the moveable resource's) OnEvaluatingMoveRequest process with the
		/// object that asks it to move as context; true when it has no such process or the process
		/// accepts the request.
		/// </summary>
		public bool EvaluateMoveRequest(Storage.ObjectRunSpace requester)
		{
			return Definitions.StepSequence.RunAndTrace(onEvaluatingMoveRequestProcess, this, requester, null, default(PropertyGrid.ColumnValue));
		}

		/// <summary>
		/// Runs the entity's OnEnteredFreeSpace process once it has been placed in free space.
		/// </summary>
		public void NotifyEnteredFreeSpace()
		{
			if (onEnteredFreeSpaceProcess != null && onEnteredFreeSpaceProcess.ResolvesToAlternate())
			{
				onEnteredFreeSpaceProcess.ExecuteEntity(this, null, null, null, null, default(PropertyGrid.ColumnValue), false, false);
			}
		}
	}
}

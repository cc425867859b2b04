/*
 * Runtime state of one transporter during a model run: it moves riders onto and off it at its
 * station and counts how many are in each phase. Boarding starts in BeginStationTransfer and ends
 * when the station reports that the entity entered. Unloading starts in BeginNodeTransfer and ends
 * when the station reports that the entity exited. Optional delays are scheduled as calendar
 * events that carry a TransporterToken. Pinned and reversed flags on each entity mark an
 * unfinished boarding or unloading, so each counter is lowered once per rider. Cached
 * interface-process step sequences run at each loading and unloading stage.
 */
using System;

namespace Nodes
{
	internal class TransporterRunSpace : TravelingEntity
	{
		/// <summary>
		/// Riders that began boarding and have not yet entered the station. Raised in
		/// BeginStationTransfer; lowered when a pinned entity enters or comes back to the station,
		/// or through GetDisplayPath.
		/// </summary>
		private int _numTransportersAssigned;
		private readonly Constraints.TableRowHandler _stationEnteredListener;
		/// <summary>
		/// Riders that began unloading and whose exit is still pending. Raised in
		/// BeginNodeTransfer; lowered when a reversed entity exits or is transferred back.
		/// </summary>
		private int _numTransportersWaitingTransfer;
		private readonly Constraints.TableRowHandler _stationExitedListener;
		private readonly EventHandler<PeriodicStatistics.ScheduledEventArgs> _onTransferInCompleteCallback;
		public int totalRiders;
		private Definitions.StepSequence _onRiderReservationAccepted;
		private Definitions.StepSequence _onEvaluatingRiderReservation;
		private Definitions.StepSequence _onEvaluatingRiderAtPickup;
		private Definitions.StepSequence _onRiderLoading;
		private Definitions.StepSequence _onRiderUnloading;
		private Definitions.StepSequence _onRiderLoaded;
		private Definitions.StepSequence _onRiderUnloaded;

		public TransporterRunSpace(Storage.ObjectRunSpace owner, App.Experiments.ModelRun samplePath, TransporterElement elementIn, Constraints.EntityPool procInstance) : base(owner, samplePath, elementIn, procInstance)
		{
			_stationEnteredListener = new Constraints.TableRowHandler(StationEntered_StartProcess);
			// Adds the rider-loaded handler to the station's entry events unless resolving the
			// OnRiderLoaded interface process's host event for this run space returns that same
			// EntryEvents object.
			if ((object)(ElementDefinition.definition as Storage.ObjectDefinition).GetInterfaceProcess(Dorvetec.Containers.TransporterInterfaceProcess.OnRiderLoaded).GetRunSpaceHost().ResolveEvent((Calendars.ExecutionContext)null, (Storage.ObjectRunSpace)this, -1) != (object)ShouldReportStatistics().EntryEvents())
			{
				ShouldReportStatistics().EntryEvents().AddHandler(new EventHandler<PeriodicStatistics.ScheduledEventArgs>(StationEntered_StartProcess));
			}
			_stationExitedListener = new Constraints.TableRowHandler(StationExited_StartProcess);
			// The delegates are built once and kept in fields so the same instances can be added
			// to and removed from events and calendar callbacks.
			_onTransferInCompleteCallback = TransferInCompleteCallback;
		}

		public Definitions.Station2 ShouldReportStatistics()
		{
			// The station is the run space at index 1 of the element run spaces; every station
			// comparison in this class goes through this method.
			return (Definitions.Station2)ElementRunSpaces[1];
		}

		public int GetRunContext()
		{
			return _numTransportersAssigned;
		}

		public void BeginStationTransfer(Definitions.TokenRunSpace2 request, ValueProviders.TransporterToken assignment)
		{
			// Marks the rider as waiting to board, pins it and records this transporter as its
			// segment. The pin lets the station notifications undo the increment below.
			assignment.GetEntity().SetTransitionState(Dorvetec.EntityLocationTransitionState.WaitingToTransferToStation);
			assignment.GetEntity().SetPinned(true);
			assignment.GetEntity().SetOccupiedSegment(this);
			_numTransportersAssigned++;
			((LogExpressions.ElementRunSpace)ParentRunSpace).GetRunContext().OpenTransporterUsage(this, assignment.GetEntity(), request.GetPendingTransfer()?.InstanceId ?? 0);
			this.FireRiderLoading(assignment.GetEntity());
			// A delay of zero or less boards at once. Otherwise the token rides on a rented
			// calendar event, tracked by the request, and StationEntered_StartProcess resumes it.
			if (assignment.GetTransferDelay() > 0d)
			{
				Constraints.CalendarEvent evt = ((LogExpressions.ElementRunSpace)this).GetRunContext().GetEventPool().Rent();
				evt.SetCallback(_stationEnteredListener);
				evt.SetPayload(assignment);
				assignment.GetTransporter().AddEvent(evt);
				// Only a delay equal to double.Epsilon fails this test, and that case is queued
				// for the current time instead. A delay of 2.5 schedules the event at
				// CurrentHours() plus 2.5.
				if (assignment.GetTransferDelay() > double.Epsilon)
				{
					evt.SetPriority(this.GetModelContext().CurrentHours() + assignment.GetTransferDelay());
					this.GetModelContext().Schedule(evt);
					return;
				}
				this.GetModelContext().ScheduleNormalNow(evt);
				return;
			}
			this.OnStationReachedForTransfer(assignment);
		}

		private void StationEntered_StartProcess(Constraints.CalendarEvent enteredEvent)
		{
			// The token turns inactive while waiting if its entity raised the handler added in
			// TransporterToken.Assign; then the station entry is skipped and the token is only
			// recycled.
			ValueProviders.TransporterToken assignment = enteredEvent.Payload() as ValueProviders.TransporterToken;
			assignment.GetTransporter().RemoveEvent(enteredEvent);
			if (assignment.IsActive())
			{
				this.OnStationReachedForTransfer(assignment);
				return;
			}
			assignment.ReturnToPool();
		}

		private void OnStationReachedForTransfer(ValueProviders.TransporterToken assignment)
		{
			// Asks the station to admit the entity on behalf of the request, then recycles the
			// token, so the token must not be used after this call.
			ShouldReportStatistics().RequestEntry(assignment.GetEntity(), assignment.GetTransporter());
			assignment.ReturnToPool();
		}

		private void StationEntered_StartProcess(object sender, PeriodicStatistics.ScheduledEventArgs e)
		{
			TravelingEntity enteredEntity = e.GetAssociatedRunSpace() as TravelingEntity;
			this.FireRiderLoaded(enteredEntity);
		}

		internal override void NotifyEntityEnteredStation(TravelingEntity entity, Definitions.Station2 station)
		{
			// Any entity entering this station has its segment cleared, but only a pinned one,
			// still counted as boarding, lowers the count. The ride start is recorded in both
			// cases.
			if ((object)station == (object)ShouldReportStatistics())
			{
				entity.SetOccupiedSegment(null);
				if (entity.IsPinned())
				{
					entity.SetPinned(false);
					_numTransportersAssigned--;
				}
				((LogExpressions.ElementRunSpace)ParentRunSpace).GetRunContext().MarkRideStart(this, entity);
			}
		}

		public void GetDisplayPath()
		{
			// Lowers the boarding count without touching the entity; TransporterToken calls it
			// when the entity of a boarding token raises its handler.
			_numTransportersAssigned--;
		}

		public int GetNameWithDisplay()
		{
			return _numTransportersWaitingTransfer;
		}

		public void BeginNodeTransfer(ValueProviders.TransporterToken assignment)
		{
			// Sets the transfer node as the destination and flags the entity as reversed. That
			// flag lets an exit or a transfer back lower the waiting count once.
			assignment.GetEntity().DestinationNode = assignment.GetTransferPoint();
			assignment.GetEntity().SetTransitionState(Dorvetec.EntityLocationTransitionState.WaitingToTransferToNode);
			assignment.GetEntity().SetReversed(true);
			_numTransportersWaitingTransfer++;
			((LogExpressions.ElementRunSpace)ParentRunSpace).GetRunContext().MarkRideEnd(this, assignment.GetEntity());
			this.FireRiderUnloading(assignment.GetEntity());
			// Same delay handling as boarding: zero or less unloads at once, double.Epsilon is
			// queued for now, and larger delays are scheduled at the current time plus the delay.
			if (assignment.GetTransferDelay() > 0d)
			{
				Constraints.CalendarEvent evt = ((LogExpressions.ElementRunSpace)this).GetRunContext().GetEventPool().Rent();
				evt.SetCallback(_stationExitedListener);
				evt.SetPayload(assignment);
				assignment.GetTransporter().AddEvent(evt);
				if (assignment.GetTransferDelay() > double.Epsilon)
				{
					evt.SetPriority(this.GetModelContext().CurrentHours() + assignment.GetTransferDelay());
					this.GetModelContext().Schedule(evt);
					return;
				}
				this.GetModelContext().ScheduleNormalNow(evt);
				return;
			}
			OnStationReachedForTransferOut(assignment);
		}

		private void StationExited_StartProcess(Constraints.CalendarEvent enteredEvent)
		{
			ValueProviders.TransporterToken assignment = enteredEvent.Payload() as ValueProviders.TransporterToken;
			assignment.GetTransporter().RemoveEvent(enteredEvent);
			if (assignment.IsActive())
			{
				this.OnStationReachedForTransferOut(assignment);
				return;
			}
			assignment.ReturnToPool();
		}

		private void OnStationReachedForTransferOut(ValueProviders.TransporterToken assignment)
		{
			((LogExpressions.ElementRunSpace)ParentRunSpace).GetRunContext().SetTransporterUsageContext(this, assignment.GetEntity());
			// The handler is added before routing so the entity's transferred event reaches
			// TransferInCompleteCallback, which removes it and fires OnRiderUnloaded.
			assignment.GetEntity().GetTransferredEvent().AddHandler(_onTransferInCompleteCallback);
			// With the default cost center and an allowed transfer into the node input's context,
			// the entity is placed on the node and routed onward; otherwise the node is asked to
			// accept it.
			if (assignment.GetTransferPoint().UsesDefaultCostCenter() && assignment.GetEntity().CanTransferTo(assignment.GetTransferPoint().GetNodeInput().GetContext()))
			{
				assignment.GetEntity().CurrentNode = assignment.GetTransferPoint();
				assignment.GetEntity().SetHasDestinationFlag(true);
				assignment.GetTransferPoint().RouteEntity(assignment.GetTransporter(), assignment.GetEntity(), null);
			}
			else
			{
				assignment.GetTransferPoint().AcceptEntity(assignment.GetEntity(), assignment.GetTransporter());
			}
			assignment.ReturnToPool();
		}

		internal override void NotifyEntityExitedStation(TravelingEntity entity, Definitions.Station2 station)
		{
			// Only an entity still flagged as reversed completes usage here, so a repeated exit
			// notification for the same unload changes nothing.
			if ((object)station == (object)ShouldReportStatistics() && entity.IsReversed())
			{
				entity.SetReversed(false);
				_numTransportersWaitingTransfer--;
				((LogExpressions.ElementRunSpace)ParentRunSpace).GetRunContext().CompleteTransporterUsage(this, entity);
			}
		}

		private void TransferInCompleteCallback(object sender, PeriodicStatistics.ScheduledEventArgs e)
		{
			TravelingEntity enteredEntity = e.GetAssociatedRunSpace() as TravelingEntity;
			enteredEntity.GetTransferredEvent().RemoveHandler(_onTransferInCompleteCallback);
			this.FireRiderUnloaded(enteredEntity);
		}

		/// <summary>
		/// True when the target names this transporter, or its population parent, directly, or when
		/// the target's location list contains it or its population parent.
		/// </summary>
		public bool IsRiderEligible(Properties.PickupTarget entity, TravelingEntity transporter)
		{
			if (entity.HasEntity())
			{
				// For a static population parent, the match is against this transporter's
				// population owner instead of the transporter itself.
				if (entity.Entity.IsAgentPopulationStaticParent)
				{
					return (object)((Textures.PopulationAgent)this).GetDisplayPath().Owner() == (object)entity.Entity;
				}
				return (object)this == (object)entity.Entity;
			}
			if (entity.HasLocation())
			{
				// The pooled context, built from the candidate transporter, its parent and this
				// parent, is disposed by the using block even on early return.
				using (DataTable2.PooledRunSpace context = ((LogExpressions.ElementRunSpace)this).GetRunContext().GetTokenRunSpacePool().Acquire(transporter, (LogExpressions.ElementRunSpace)transporter.CurrentParentObjectRunSpace, ParentRunSpace, (Descriptors.RunSpaceTableCache)null))
				{
					PropertyGrid.ListReference2 location = entity.GetLocation();
					PropertyGrid.ListReference2.ColumnValueEnumerator enumerator1 = location.EnumerateColumnInfos(context, entity.GetLocation().GetValue()).GetEnumerator();
					try
					{
						while (enumerator1.MoveNext())
						{
							PropertyGrid.ColumnValue element = enumerator1.Current;
							// Entries that are not transporter run spaces are skipped. The first
							// entry equal to this transporter or its population owner ends the
							// search with true.
							TransporterRunSpace populationMember = element.GetValue() as TransporterRunSpace;
							if (populationMember != null && ((object)this == (object)populationMember || (object)((Textures.PopulationAgent)this).GetDisplayPath().Owner() == (object)populationMember))
							{
								return true;
							}
						}
					}
					finally
					{
						enumerator1.Dispose();
					}
				}
			}

			return false;
		}

		internal override void NotifyEntityTransferredBackIntoCurrentStation(TravelingEntity entity, Definitions.Station2 station)
		{
			// Undoes whichever transfer was pending when the entity comes back: a pinned entity
			// leaves the boarding count and starts its ride, and a reversed one leaves the waiting
			// count.
			if ((object)station == (object)ShouldReportStatistics())
			{
				entity.SetOccupiedSegment(null);
				if (entity.IsPinned())
				{
					entity.SetPinned(false);
					_numTransportersAssigned--;
					((LogExpressions.ElementRunSpace)ParentRunSpace).GetRunContext().MarkRideStart(this, entity);
				}
				if (entity.IsReversed())
				{
					entity.SetReversed(false);
					_numTransportersWaitingTransfer--;
				}
			}
		}

		protected override void CacheInterfaceProcessRunSpaces()
		{
			base.CacheInterfaceProcessRunSpaces();
			// Each hook stays null when the definition has no such interface process or its run
			// space for this transporter is not a step sequence; the Fire methods then do nothing.
			Storage.ObjectDefinition process = ElementDefinition.definition as Storage.ObjectDefinition;
			Definitions.ProcessElement process2 = process.GetInterfaceProcess(Dorvetec.Containers.TransporterInterfaceProcess.OnRiderReservationAccepted);
			this._onRiderReservationAccepted = process2?.FindRunSpace(this) as Definitions.StepSequence;
			Definitions.ProcessElement process3 = process.GetInterfaceProcess(Dorvetec.Containers.TransporterInterfaceProcess.OnEvaluatingRiderReservation);
			this._onEvaluatingRiderReservation = process3?.FindRunSpace(this) as Definitions.StepSequence;
			Definitions.ProcessElement process4 = process.GetInterfaceProcess(Dorvetec.Containers.TransporterInterfaceProcess.OnEvaluatingRiderAtPickup);
			this._onEvaluatingRiderAtPickup = process4?.FindRunSpace(this) as Definitions.StepSequence;
			Definitions.ProcessElement process5 = process.GetInterfaceProcess(Dorvetec.Containers.TransporterInterfaceProcess.OnRiderLoading);
			this._onRiderLoading = process5?.FindRunSpace(this) as Definitions.StepSequence;
			Definitions.ProcessElement process6 = process.GetInterfaceProcess(Dorvetec.Containers.TransporterInterfaceProcess.OnRiderUnloading);
			this._onRiderUnloading = process6?.FindRunSpace(this) as Definitions.StepSequence;
			Definitions.ProcessElement process7 = process.GetInterfaceProcess(Dorvetec.Containers.TransporterInterfaceProcess.OnRiderLoaded);
			this._onRiderLoaded = process7?.FindRunSpace(this) as Definitions.StepSequence;
			Definitions.ProcessElement process8 = process.GetInterfaceProcess(Dorvetec.Containers.TransporterInterfaceProcess.OnRiderUnloaded);
			this._onRiderUnloaded = process8?.FindRunSpace(this) as Definitions.StepSequence;
		}

		internal void FireReservationAccepted(TravelingEntity requestAcceptedEntity)
		{
			// Runs only when the sequence exists and ResolvesToAlternate is true; the other Fire
			// methods follow the same rule.
			if (_onRiderReservationAccepted != null && _onRiderReservationAccepted.ResolvesToAlternate())
			{
				_onRiderReservationAccepted.ExecuteEntity(requestAcceptedEntity, null, null, null, null, default(PropertyGrid.ColumnValue), false, false);
			}
		}

		internal bool EvaluateRiderReservation(TravelingEntity requestingEntity)
		{
			return Definitions.StepSequence.RunAndTrace(_onEvaluatingRiderReservation, requestingEntity, this, null, default(PropertyGrid.ColumnValue));
		}

		internal bool EvaluatePickup(TravelingEntity requestAcceptedEntity)
		{
			return Definitions.StepSequence.RunAndTrace(_onEvaluatingRiderAtPickup, requestAcceptedEntity, this, null, default(PropertyGrid.ColumnValue));
		}

		internal void FireRiderLoading(TravelingEntity loadingOrUnloadingEntity)
		{
			if (_onRiderLoading != null && _onRiderLoading.ResolvesToAlternate())
			{
				_onRiderLoading.ExecuteEntity(loadingOrUnloadingEntity, null, null, null, null, default(PropertyGrid.ColumnValue), false, false);
			}
		}

		internal void FireRiderUnloading(TravelingEntity loadingOrUnloadingEntity)
		{
			if (_onRiderUnloading != null && _onRiderUnloading.ResolvesToAlternate())
			{
				_onRiderUnloading.ExecuteEntity(loadingOrUnloadingEntity, null, null, null, null, default(PropertyGrid.ColumnValue), false, false);
			}
		}

		internal void FireRiderLoaded(TravelingEntity loadingOrUnloadingEntity)
		{
			if (_onRiderLoaded != null && _onRiderLoaded.ResolvesToAlternate())
			{
				_onRiderLoaded.ExecuteEntity(loadingOrUnloadingEntity, null, null, null, null, default(PropertyGrid.ColumnValue), false, false);
			}
		}

		internal void FireRiderUnloaded(TravelingEntity loadingOrUnloadingEntity)
		{
			if (_onRiderUnloaded != null && _onRiderUnloaded.ResolvesToAlternate())
			{
				_onRiderUnloaded.ExecuteEntity(loadingOrUnloadingEntity, null, null, null, null, default(PropertyGrid.ColumnValue), false, false);
			}
		}

		public override void Initialize(bool firstTime, bool recursive)
		{
			base.Initialize(firstTime, recursive);

			// Counters are zeroed only for population members on first-time initialization; other
			// run spaces keep the field default of zero.
			if (this.IsAgentPopulationMember)
			{
				if (firstTime)
				{
					_numTransportersAssigned = 0;
					_numTransportersWaitingTransfer = 0;
					totalRiders = 0;
				}
			}
		}
	}
}

/*
 * Tracks one resource object's capacity during a run: the current, allocated and utilized amounts
 * with their time-weighted integrals and lowest/highest values, the queue of seize requests
 * waiting for capacity, timed reservations per holder, and the cost rates that follow utilization.
 * Capacity changes arrive either through AdjustCapacity or through writes to the owner's capacity
 * state, and both paths call RecalculateUtilization, which refreshes the utilized amount and the
 * cost rates. When capacity rises, AllocateFromQueue runs directly or through the pooled
 * allocationEvent, and picks queued requests by static ranking or by a dynamic selection rule.
 * ProcessCapacityCommands must run before use: it reads the model properties, builds any work
 * schedule and sets the initial capacity.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using GalteZa;
using GalteZa.Extensions;

using Dorvetec.Engine.Resources;
using Dorvetec.DorvetecEnums;

using AddInLoading;
using AllocationModel;
using App.Experiments;
using Bindings;
using Buffers;
using Calendars;
using Constraints;
using Definitions;
using Descriptors;
using Experimentation;
using Expressions2;
using Localization;
using LogExpressions;
using ModelElements;
using Nodes;
using Properties;
using PropertyGrid;
using Schedules;
using Scheduling;
using Storage;
using Tables;
using Visuals;
using DataTable2;
using ExecutionContext = Calendars.ExecutionContext;
using ElementRunSpace = LogExpressions.ElementRunSpace;
using ErrorReporter = Properties.ErrorReporter;
using ObjectDefinition = Storage.ObjectDefinition;

namespace Routing {
	internal class ResourceCapacity
	{
		/// <summary>
		/// Time in hours at which statistics were last cleared; AverageCapacity, AverageAllocated
		/// and AverageUtilized divide their integrals by the time elapsed since this moment.
		/// </summary>
		private double statisticsStartTime;
		private ObjectRunSpace owner;
		private Dorvetec.DorvetecEnums.CapacityType capacityType;
		private double initialCapacity;
		private double capacity;
		private double previousCapacity;
		private double lastChangeTime;
		private double lowestCapacity;
		private double highestCapacity;
		/// <summary>
		/// Time up to which capacityIntegral has been folded in; GetCapacityIntegral adds Capacity
		/// times the hours since then, so this must move forward whenever capacity changes.
		/// </summary>
		private double capacityIntegralTime;
		private double capacityIntegral;
		private double allocatedCapacity;
		private double lowestAllocated;
		private double highestAllocated;
		private double totalAllocatedAmount;
		private double allocatedIntegralTime;
		private double allocatedIntegral;
		private double utilizedCapacity;
		private double lowestUtilized;
		private double highestUtilized;
		private double utilizedIntegralTime;
		private double utilizedIntegral;
		private ContextSelector allocationRule;
		private ResourceStateMonitor stateMachine;
		private ITimeSeriesSource externalStateSource;
		private EventHandler<ResourceStateChangeArgs> stateChanged;
		private readonly CalendarEvent allocationEvent;
		private ExecutionContextEnumerable candidateContexts;
		private readonly StepSequence evaluatingSeizeRequestProcess;
		/// <summary>
		/// Set by StartAllocation and CancelAllocation so that a queue scan in AllocateFromQueue,
		/// which may trigger those calls from inside ShouldProceed, stops and starts over instead
		/// of continuing over a queue that has changed.
		/// </summary>
		private bool queueChanged;
		private readonly ReadOnlyListView<SeizeRecord> allocatedItemsView;
		private readonly ReadOnlyListView<ResourceVisitRequest> visitRequestsView;
		private int seizeCount;
		private int releaseCount;
		/// <summary>
		/// Cached answer of HasAllocations; null means stale, and RecalculateUtilization resets it
		/// to null whenever capacity is recomputed.
		/// </summary>
		private bool? fullyAllocated;
		private bool capacityChangedEnabled;
		private readonly ReadOnlyListView<TimedHold> reservationsView;
		private double reservedAmount;
		private double availableCapacityValue;
		private EventHandler<PairedValueEventArgs> availableCapacityChanged;
		private bool hasCostRate;
		private bool hasCostPerUse;
		private bool hasUsageCostRate;
		private bool hasActivityUsageCost;
		private double costRateTime;
		private double costRate;
		private double accumulatedCost;
		private double allocationCostTime;
		private double allocationCostRate;
		private double accumulatedAllocationCost;
		private TaskSchedule currentAllocation;
		private readonly EventHandler<ConstraintStateEventArgs> constraintStateHandler;
		private StepSequence onNewSeizeRequestProcess;
		private StepSequence onCapacityChangedProcess;
		private StepSequence onCapacityReleasedProcess;
		private StepSequence onCapacityAllocatedProcess;
		private StepSequence onReservationCancelledProcess;
		private readonly List<SeizeRecord> allocatedItems = new List<SeizeRecord> ();
		/// <summary>
		/// Work list for RunCapacityChangedProcesses; RemoveAllocatedItem also removes from it, so
		/// a record released while another record's assignment group runs is not run afterwards.
		/// </summary>
		private readonly List<SeizeRecord> pendingItems = new List<SeizeRecord> (0);
		private readonly List<ResourceVisitRequest> visitRequests = new List<ResourceVisitRequest> (0);
		private readonly List<TimedHold> reservations = new List<TimedHold> (0);
		/// <summary>
		/// Reserved total per holder, kept in step with reservations by UpdateReservedAmountFor;
		/// only positive totals are stored, so a missing key means nothing is reserved.
		/// </summary>
		private readonly Dictionary<ObjectRunSpace, double> reservedByObject = new Dictionary<ObjectRunSpace, double> ();

		/// <summary>
		/// Wires the runtime before any capacity is set: the state monitor and capacity-state
		/// subscriptions, a pooled calendar event that stays inactive until ScheduleAllocation
		/// schedules it, read-only views over the internal lists, and the optional interface
		/// processes looked up from the object definition. The constraint handler is created once
		/// so that StartAllocation and CancelAllocation add and remove the same delegate instance.
		/// </summary>
		public ResourceCapacity (ObjectRunSpace ownerRunSpace)
		{
			SetOwner (ownerRunSpace);
			SetStateMachine (new ResourceStateMonitor (this));
			// The monitor's own state changes reach subscribers only through
			// OnStateMachineStateChanged, which stays silent while an external state source is
			// attached.
			StateMachine ().StateChanged += new EventHandler (this.OnStateMachineStateChanged);
			// Writes to the owner's capacity state, including those made by
			// OnAllocationCapacityChanged, come back through OnCapacityStateChanged.
			Owner ().GetCurrentCapacityState ().AddSubscription (new RuleVisitor (this.OnCapacityStateChanged), null);
			allocationEvent = ((ElementRunSpace) Owner ()).GetRunContext ().GetEventPool ().Rent ();
			allocationEvent.SetActive (false);
			allocationEvent.SetCallback (new TableRowHandler (this.OnAllocationEvent));
			allocatedItemsView = ReadOnlyListExtensions.AsReadOnly (allocatedItems);
			visitRequestsView = ReadOnlyListExtensions.AsReadOnly (visitRequests);
			reservationsView = ReadOnlyListExtensions.AsReadOnly (reservations);
			constraintStateHandler = new EventHandler<ConstraintStateEventArgs> (this.OnConstraintStateChanged);

			ObjectDefinition definition = Model ().definition as ObjectDefinition;

			// Each lookup uses the null-conditional operator, so an interface process the
			// definition does not provide leaves the matching field null, and every later call
			// site invokes it with ?. or an Equals null check.
			ProcessElement newSeizeRequest = definition.GetInterfaceProcess (Dorvetec.Containers.ObjectInterfaceProcess.OnNewSeizeRequest);
			SetOnNewSeizeRequestProcess (((ModelElement) newSeizeRequest)?.FindRunSpace (Owner ()) as StepSequence);

			ProcessElement capacityChanged = definition.GetInterfaceProcess (Dorvetec.Containers.ObjectInterfaceProcess.OnCapacityChanged);
			SetOnCapacityChangedProcess (((ModelElement) capacityChanged)?.FindRunSpace (Owner ()) as StepSequence);

			ProcessElement reservationCancelled = definition.GetInterfaceProcess (Dorvetec.Containers.ObjectInterfaceProcess.OnCapacityReservationCancelled);
			SetOnCapacityReleasedProcess (((ModelElement) reservationCancelled)?.FindRunSpace (Owner ()) as StepSequence);

			ProcessElement capacityAllocated = definition.GetInterfaceProcess (Dorvetec.Containers.ObjectInterfaceProcess.OnCapacityAllocated);
			SetOnCapacityAllocatedProcess (((ModelElement) capacityAllocated)?.FindRunSpace (Owner ()) as StepSequence);

			ProcessElement capacityReleased = definition.GetInterfaceProcess (Dorvetec.Containers.ObjectInterfaceProcess.OnCapacityReleased);
			SetOnReservationCancelledProcess (((ModelElement) capacityReleased)?.FindRunSpace (Owner ()) as StepSequence);

			ProcessElement evaluatingSeize = definition.GetInterfaceProcess (Dorvetec.Containers.ObjectInterfaceProcess.OnEvaluatingSeizeRequest);
			evaluatingSeizeRequestProcess = ((ModelElement) evaluatingSeize)?.FindRunSpace (Owner ()) as StepSequence;
		}

		/// <summary>
		/// Two independent phases. With shouldCreateAggregations it reads the capacity type,
		/// ranking and selection rules and cost properties once, then assigns the initial capacity
		/// through AdjustCapacity in its initialization mode. With shouldClear it restarts every
		/// statistic at the current time, with lowest and highest equal to the current values and
		/// the integrals at zero. Both flags may be passed together; the setup then runs first, so
		/// the reset sees the new capacity.
		/// </summary>
		internal void ProcessCapacityCommands (bool shouldCreateAggregations, bool shouldClear)
		{
			if (shouldCreateAggregations) {
				SetCapacityType ((Dorvetec.DorvetecEnums.CapacityType) Model ().GetCapacityTypeProperty ().GetEnumValue (Owner (), Owner ().ParentRunSpace));

				switch (CapacityType ()) {
					case Dorvetec.DorvetecEnums.CapacityType.Fixed:
					{
						// Fixed capacity is floored, so a property value of 2.7 gives an initial
						// capacity of 2; any capacity type other than the two handled cases leaves
						// initialCapacity unchanged.
						SetInitialCapacity (System.Math.Floor ((double) Model ().GetInitialCapacityProperty ().EvaluateAsDouble (Owner (), Owner ().ParentRunSpace)));
						break;
					}
					case Dorvetec.DorvetecEnums.CapacityType.WorkSchedule:
					{
						CalendarDefinition calendar = Model ().GetInitialWorkScheduleProperty ().FindEntry (null, Owner ().ParentRunSpace);
						ApplyCalendar (calendar);
						// A work schedule's initial capacity is the floor of the schedule's start
						// value, or 0 when ApplyCalendar produced no schedule.
						SetInitialCapacity (CurrentAllocation () != null ? System.Math.Floor (CurrentAllocation ().GetStartValue ()) : 0);
						break;
					}
				}

				Owner ().GetAllocationQueue ().SetRankingWithCallback (
					(QueueRanking) Model ().GetRankingRuleProperty ().GetEnumValue (Owner (), Owner ().ParentRunSpace),
					Model ().GetRankingExpressionProperty (),
					delegate (ExecutionContext context, QueueEntry<ResourceAvailabilityChecker> entry)
				{
					// The callback handed to the ranking forces the release of the queued checker.
					entry.GetItem ().ForceRelease ();
				}
				);

				SetAllocationRule (ContextSelector.Create (Owner (), Model ().GetDynamicSelectionRuleProperty ()));

				// The candidate enumerable and its pooled context exist only when a dynamic rule
				// is configured; AllocateFromQueue uses candidateContexts only in that same case.
				if (!Equals (AllocationRule ().Rule (), null)) {
					PooledRunSpace selectionContext = ((ElementRunSpace) Owner ()).GetRunContext ().GetTokenRunSpacePool ().Acquire (Owner (), (ElementRunSpace) null, AllocationRule ().ContextObject (), (RunSpaceTableCache) null);
					candidateContexts = new ExecutionContextEnumerable (Owner (), AllocationRule (), selectionContext);
				}


				Owner ().UpdateLogResourceUsage ();

				// These flags are computed once here, so later cost code skips evaluating
				// properties that are zero; a property changed after this point is not picked up.
				hasCostRate = !Model ().GetResourceIdleCostRateProperty ().IsZero (Owner (), Owner ().ParentRunSpace);
				hasCostPerUse = !Model ().GetResourceCostPerUseProperty ().IsZero (Owner (), Owner ().ParentRunSpace);
				hasUsageCostRate = !Model ().GetResourceUsageCostRateProperty ().IsZero (Owner (), Owner ().ParentRunSpace);

				hasActivityUsageCost = false;

				// hasActivityUsageCost becomes true as soon as any child batch activity has a
				// non-zero usage cost rate; the loop stops at the first one.
				if (!Equals (Owner ().ElementRunSpaces, null)) {
					foreach (ElementRunSpace element in Owner ().ElementRunSpaces) {
						BatchActivityRunSpace activity = element as BatchActivityRunSpace;

						if (!Equals (activity, null)) {
							if (!(activity.ElementDefinition as BatchActivityElement).GetResourceUsageCostRate ().IsZero (activity, activity.ParentRunSpace)) {
								hasActivityUsageCost = true;
								break;
							}
						}
					}
				}

				// The initial capacity is passed as the delta with the initialization flag, which
				// makes AdjustCapacity set capacity and its lowest and highest values to that
				// number directly.
				AdjustCapacity (InitialCapacity (), true);
				if (Owner ().IsLogResourceUsage ()) 
				{((ElementRunSpace) Owner ()).GetRunContext ().CollectResourceInfo (Owner ());}
			}

			if (shouldClear) {
				Owner ().GetAllocationQueue ().ClearStatistics ();

				// Lowest and highest restart at the current value rather than at zero, so for a
				// resource with capacity 3 both read 3 right after the reset.
				SetLowestCapacity (Capacity ());
				SetHighestCapacity (Capacity ());

				capacityIntegral = 0;
				capacityIntegralTime = Owner ().GetModelContext ().CurrentHours ();

				SetLowestAllocated (AllocatedCapacity ());
				SetHighestAllocated (AllocatedCapacity ());

				SetTotalAllocatedAmount (0);

				allocatedIntegral = 0;
				allocatedIntegralTime = Owner ().GetModelContext ().CurrentHours ();

				SetLowestUtilized (UtilizedCapacity ());
				SetHighestUtilized (UtilizedCapacity ());

				utilizedIntegral = 0;
				utilizedIntegralTime = Owner ().GetModelContext ().CurrentHours ();

				accumulatedCost = 0;
				costRateTime = Owner ().GetModelContext ().CurrentHours ();

				accumulatedAllocationCost = 0;
				allocationCostTime = Owner ().GetModelContext ().CurrentHours ();

				statisticsStartTime = Owner ().GetModelContext ().CurrentHours ();
			}
		}

		public ObjectRunSpace Owner ()
		{
			return owner;
		}

		private void SetOwner (ObjectRunSpace value)
		{
			owner = value;
		}

		public IExportContext2 Model ()
		{
			return Owner ().ElementDefinition as IExportContext2;
		}

		public Dorvetec.DorvetecEnums.CapacityType CapacityType ()
		{
			return capacityType;
		}

		private void SetCapacityType (Dorvetec.DorvetecEnums.CapacityType value)
		{
			capacityType = value;
		}

		public double InitialCapacity ()
		{
			 return initialCapacity;
		}

		private void SetInitialCapacity (double value)
		{
			initialCapacity = value;
		}

		public double Capacity ()
		{
			return capacity;
		}

		private void SetCapacity (double value)
		{
			capacity = value;
		}

		public double PreviousCapacity ()
		{
			return previousCapacity;
		}

		private void SetPreviousCapacity (double value)
		{
			previousCapacity = value;
		}

		/// <summary>
		/// Without a work schedule this is the plain capacity; with one it is the schedule's finish
		/// value at the current time.
		/// </summary>
		public double CapacityOrExpiration ()
		{
			if (CurrentAllocation () == null) {
				return Capacity ();
			}

			return CurrentAllocation ().GetFinishValueNow ();
		}

		public double LastChangeTime ()
		{
			return lastChangeTime;
		}

		private void SetLastChangeTime (double value)
		{
			lastChangeTime = value;
		}

		public double TimeSinceLastChange ()
		{
			return
				Owner ().GetModelContext ().CurrentHours () -
				LastChangeTime ();
		}

		/// <summary>
		/// Positive infinity means no schedule exists and nothing expires; otherwise it is the
		/// current time plus the schedule's current start offset, so TimeUntilExpiration reduces to
		/// that offset.
		/// </summary>
		public double ExpirationTime ()
		{
			if (CurrentAllocation () == null) {
				return double.PositiveInfinity;
			}

			return
				Owner ().GetModelContext ().CurrentHours () +
				CurrentAllocation ().GetStartOffsetNow ();
		}

		public double TimeUntilExpiration ()
		{
			return
				ExpirationTime () -
				Owner ().GetModelContext ().CurrentHours ();
		}

		/// <summary>
		/// Time-weighted mean since the last statistics reset; at zero elapsed time the current
		/// capacity is returned to avoid dividing by zero. Example: capacity 2 for 3 hours and then
		/// 4 for 1 hour gives an integral of 10 over 4 hours, an average of 2.5.
		/// </summary>
		public double AverageCapacity ()
		{
			double elapsed = Owner ().GetModelContext ().CurrentHours () - statisticsStartTime;

			if (elapsed <= 0) {
				return Capacity ();
			}

			return GetCapacityIntegral () / elapsed;
		}

		public double LowestCapacity ()
		{
			return lowestCapacity;
		}

		private void SetLowestCapacity (double value)
		{
			lowestCapacity = value;
		}

		public double HighestCapacity ()
		{
			return highestCapacity;
		}

		private void SetHighestCapacity (double value)
		{
			highestCapacity = value;
		}

		/// <summary>
		/// Applies a capacity change and everything that follows from it, in order: fold the
		/// integral at the old capacity, update capacity, lowest, highest and the available value,
		/// stamp the change time, notify the owner and the capacity state, recompute utilization,
		/// then for a real change log it, raise the changed event and run the processes, and for an
		/// increase try to allocate. In initialization mode delta is the absolute initial capacity,
		/// and no events, processes or allocation attempts run.
		/// </summary>
		internal void AdjustCapacity (double delta, bool isInitialization=false)
		{
			// An invalid result (NaN or negative) turns the delta into minus the current capacity,
			// so capacity becomes 0. Example: capacity 3 with delta -5 would give -2, so delta
			// becomes -3 and capacity ends at 0.
			if(!ValidateCapacity(Capacity() + delta))
			{
				delta = -Capacity();
			}

			if(!isInitialization)
			{
				// The integral must be brought up to now at the old capacity before capacity
				// changes, otherwise the elapsed interval would be weighted by the new value.
				capacityIntegral = GetCapacityIntegral ();
				SetPreviousCapacity (Capacity ());

				// An infinite delta sets capacity to infinity directly rather than adding it.
				if (double.IsPositiveInfinity (delta)) {
					SetCapacity (double.PositiveInfinity);
				} else {
					SetCapacity (Capacity () + delta);
				}

				if(Capacity() > HighestCapacity())
				{
					SetHighestCapacity (Capacity ());
				}

				if(Capacity() < LowestCapacity())
				{
					SetLowestCapacity (Capacity ());
				}

				SetAvailableCapacityValue (AvailableCapacity () - ReservedAmount ());
			}
			else
			{
				SetPreviousCapacity (delta);
				SetCapacity (delta);

				SetHighestCapacity (delta);
				SetLowestCapacity (delta);

				// During initialization the field is written directly, so no available-capacity
				// change event is raised.
				availableCapacityValue = AvailableCapacity() - ReservedAmount ();
			}

			// Both the change time and the integral baseline move to now; the next
			// GetCapacityIntegral then starts from this moment.
			SetLastChangeTime (Owner ().GetModelContext ().CurrentHours ());
			capacityIntegralTime = Owner ().GetModelContext ().CurrentHours ();

			if(!isInitialization)
			{
				Owner ().OnResourceCapacityChanged(delta);
				// The state is written after Capacity has already been updated, so
				// OnCapacityStateChanged sees equal values and does not apply the change a second
				// time.
				Owner ().GetCurrentCapacityState ().SetDoubleValue (Capacity ());
			}
			else
			{
				Owner ().OnResourceInitialCapacityAssigned(delta);
				Owner ().GetCurrentCapacityState ().SetDoubleIfChanged (Capacity ());
			}

			RecalculateUtilization (true);

			if(!isInitialization)
			{
				if(delta != 0)
				{
					if (Owner ().IsLogResourceUsage ()) 
					{((ElementRunSpace)Owner()).GetRunContext().OnResourceCapacityChanged (Owner ());}
					Owner ().GetCapacityChangedEvent().Raise (Owner());
					RunCapacityChangedProcesses();
				}

				if(delta > 0)
				{
					// The run context decides whether the allocation attempt happens later in the
					// current time step through the pooled event or immediately in this call.
					if (((ElementRunSpace)Owner()).GetRunContext().ScheduleLateCurrentEventToTryAllocatingWhenResourceCapacityIncreased ()) {
						ScheduleAllocation();
					}
					else {
						AllocateCapacity();
					}
				}
			}
			else if(Owner().IsLogResourceUsage ()) 
			{((ElementRunSpace)Owner()).GetRunContext().OnResourceCapacityChanged(Owner());}
		}

		/// <summary>
		/// Reacts to writes to the owner's capacity state; it only acts when the state differs from
		/// Capacity, which filters out the writes that AdjustCapacity itself makes.
		/// </summary>
		private void OnCapacityStateChanged (StateInstance state)
		{
			if (Owner().GetCurrentCapacityState ().Operations() != Capacity ()) {
				ApplyCapacityStateChange();
			}
		}

		/// <summary>
		/// Mirrors the non-initialization path of AdjustCapacity, except that the new capacity
		/// comes from the state instead of a delta, and the delta is derived afterwards. Example:
		/// capacity 2 and a state of 5 give delta 3, so the changed event and processes run and
		/// allocation is attempted.
		/// </summary>
		private void ApplyCapacityStateChange ()
		{
			// An invalid state value is replaced by 0 in the state itself, and the capacity is
			// then read back from the state.
			if (!ValidateCapacity(Owner().GetCurrentCapacityState ().Operations())) {
				Owner().GetCurrentCapacityState ().SetDoubleIfChanged (0);
			}

			capacityIntegral = GetCapacityIntegral();
			SetPreviousCapacity (Capacity ());

			SetCapacity (Owner().GetCurrentCapacityState ().Operations ());
			SetAvailableCapacityValue (AvailableCapacity() - ReservedAmount());

			double delta = Capacity() - PreviousCapacity();

			if(Capacity() > HighestCapacity())
			{
				SetHighestCapacity (Capacity ());
			}

			if(Capacity() < LowestCapacity())
			{
				SetLowestCapacity (Capacity ());
			}

			SetLastChangeTime (Owner().GetModelContext ().CurrentHours ());
			capacityIntegralTime = Owner ().GetModelContext ().CurrentHours ();

			Owner().OnResourceCapacityChanged(delta);

			RecalculateUtilization (true);

			if (delta != 0) {
				if (Owner ().IsLogResourceUsage ()) 
				{((ElementRunSpace)Owner()).GetRunContext().OnResourceCapacityChanged (Owner ());}
				Owner ().GetCapacityChangedEvent().Raise (Owner());
				RunCapacityChangedProcesses();
			}

			if (delta > 0) {
				if (((ElementRunSpace)Owner()).GetRunContext().ScheduleLateCurrentEventToTryAllocatingWhenResourceCapacityIncreased()) {
					ScheduleAllocation();
				}else {
					AllocateCapacity();
				}
			}
		}

		/// <summary>
		/// Returns false for NaN (reported as an error) and for negative values (reported as a
		/// runtime warning keyed by the state's hierarchical name); zero and positive infinity
		/// pass.
		/// </summary>
		private bool ValidateCapacity (double value)
		{
			if(double.IsNaN(value))
			{
				ErrorReporter.ReportErrorInContext(Owner (), string.Format(ResourceStrings.ErrorRuntimeStateAssignmentNotANumberException(), Owner().GetCurrentCapacityState().GetHierarchicalName(), value));
				
				return false;
			}

			if(value < 0)
			{
				Owner ().runtimeWarningHandler (Owner (), new RuntimeWarning (Owner ().GetCurrentCapacityState ().GetHierarchicalName () + "_NegativeValueAssigned"), null,
					string.Format (ResourceStrings.WarningRuntimeStateAssignmentNegativeValueAssignedHeading, Owner ().GetCurrentCapacityState ().GetHierarchicalName (), value), ResourceStrings.WarningRuntimeStateAssignmentNegativeValueAssignedContent, null
				);

				return false;
			}

			return true;
		}

		/// <summary>
		/// Runs the assignment group of every allocated record that has one, then the object's
		/// capacity-changed process. Records are first copied into pendingItems and taken from the
		/// front one at a time, so allocatedItems may change while the groups execute, and a record
		/// released in the meantime is skipped.
		/// </summary>
		private void RunCapacityChangedProcesses()
		{
			foreach(SeizeRecord record in allocatedItems)
			{
				if(!Equals(record.GetAssignmentGroup(), null))
				{
					pendingItems.Add(record);
				}
			}

			while(pendingItems.Count > 0)
			{
				SeizeRecord pending = pendingItems[0];

				pending.GetAssignmentGroup().ExecuteEntity (pending.GetOrigin (), pending.GetEntity(), pending.GetMatchingAllocation(), null, pending.GetRequestTag().GetTableRowReferences (), default, false, false);
				
				pendingItems.Remove(pending);
			}

			OnCapacityChangedProcess()?.ExecuteEntity (Owner (), null, null, null, null, default, false, false);
		}

		/// <summary>
		/// Returns the integral of capacity over time up to now without storing it, except that an
		/// infinite capacity stores infinity, which then stays. Example: integral 10 at hour 4 with
		/// capacity 3 gives 10 + 3 × 2 = 16 at hour 6.
		/// </summary>
		private double GetCapacityIntegral ()
		{
			double elapsed = Owner ().GetModelContext ().CurrentHours () - capacityIntegralTime;

			// A non-positive elapsed time or an already infinite integral returns the stored value
			// unchanged, so once infinite the integral stays infinite.
			if(elapsed <= 0 || double.IsInfinity(capacityIntegral))
			{
				return capacityIntegral;
			}

			if(double.IsPositiveInfinity(Capacity()))
			{
				return
					capacityIntegral =
					double.PositiveInfinity;
			}

			if(double.IsNegativeInfinity(Capacity()))
			{
				return
					capacityIntegral =
					double.NegativeInfinity;
			}

			return
				capacityIntegral +
				Capacity() * elapsed;
		}

		public double AllocatedCapacity ()
		{
			return allocatedCapacity;
		}

		private void SetAllocatedCapacity (double value)
		{
			allocatedCapacity = value;
		}

		public double AverageAllocated ()
		{
			double elapsed = Owner().GetModelContext ().CurrentHours () - statisticsStartTime;
			
			if(elapsed <= 0)
			{
				return AllocatedCapacity();
			}

		
			return GetAllocatedIntegral() / elapsed;
		}

		public double LowestAllocated ()
		{
			return lowestAllocated;
		}

		private void SetLowestAllocated (double value)
		{
			lowestAllocated = value;
		}

		public double HighestAllocated ()
		{
			return highestAllocated;
		}

		private void SetHighestAllocated (double value)
		{
			highestAllocated = value;
		}

		public double TotalAllocatedAmount ()
		{
			return totalAllocatedAmount;
		}

		private void SetTotalAllocatedAmount (double value)
		{
			totalAllocatedAmount = value;
		}

		/// <summary>
		/// Adds delta to the allocated amount, tracking lowest, highest and the integral the same
		/// way as capacity. TotalAllocatedAmount counts only increases: allocations of +2, -1 and
		/// +3 give a total of 5. It ends by updating the available value and recomputing
		/// utilization.
		/// </summary>
		internal void AllocateAmount (double delta)
		{
			// The integral is folded at the old allocated amount before the amount changes.
			allocatedIntegral = GetAllocatedIntegral ();

			if (double.IsPositiveInfinity(delta))
			{
				SetAllocatedCapacity (double.PositiveInfinity);
			}
			else
			{
				SetAllocatedCapacity (AllocatedCapacity() + delta);
			}

			if(AllocatedCapacity() > HighestAllocated())
			{
				SetHighestAllocated (AllocatedCapacity ());
			}

			if(AllocatedCapacity() < LowestAllocated())
			{
				SetLowestAllocated (AllocatedCapacity ());
			}

			if(delta > 0)
			{
				SetTotalAllocatedAmount (TotalAllocatedAmount() + delta);
			}

			allocatedIntegralTime = Owner().GetModelContext ().CurrentHours ();

			Owner().OnResourceCapacityAllocatedChanged(delta);
			SetAvailableCapacityValue (AvailableCapacity () - ReservedAmount ());

			RecalculateUtilization (true);
		}

		private double GetAllocatedIntegral ()
		{
			double elapsed = Owner ().GetModelContext ().CurrentHours () - allocatedIntegralTime;

			if(elapsed <= 0 || double.IsInfinity(allocatedIntegral))
			{
				return allocatedIntegral;
			}

			if(double.IsPositiveInfinity(AllocatedCapacity()))
			{
				return
					allocatedIntegral =
					double.PositiveInfinity;
			}

			if(double.IsNegativeInfinity(AllocatedCapacity()))
			{
				return
					allocatedIntegral =
					double.NegativeInfinity;
			}

			return
				allocatedIntegral +
				AllocatedCapacity() * elapsed;
		}

		/// <summary>
		/// Capacity minus allocated, before reservations; it can be negative after capacity drops
		/// below what is already allocated.
		/// </summary>
		public double AvailableCapacity ()
		{
			return
				Capacity () -
				AllocatedCapacity ();
		}

		public double UtilizedCapacity ()
		{
			return utilizedCapacity;
		}

		private void SetUtilizedCapacity (double value)
		{
			utilizedCapacity = value;
		}

		public double AverageUtilized ()
		{
			double elapsed = Owner().GetModelContext ().CurrentHours () - statisticsStartTime;

			if(elapsed <= 0)
			{
				return UtilizedCapacity ();
			}

			return GetUtilizedIntegral () / elapsed;
		}

		public double LowestUtilized ()
		{
			return lowestUtilized;
		}

		private void SetLowestUtilized (double value)
		{
			lowestUtilized = value;
		}

		public double HighestUtilized ()
		{
			return highestUtilized;
		}

		private void SetHighestUtilized (double value)
		{
			highestUtilized = value;
		}

		/// <summary>
		/// Adjusts the utilized amount and its statistics; RecalculateUtilization calls it with the
		/// difference between the target sum and the current value, so the utilized amount ends at
		/// that sum.
		/// </summary>
		internal void UtilizeAmount (double delta)
		{
			utilizedIntegral = GetUtilizedIntegral ();

			if(double.IsPositiveInfinity(delta))
			{
				SetUtilizedCapacity(double.PositiveInfinity);
			}
			else
			{
				SetUtilizedCapacity(UtilizedCapacity() + delta);
			}

			if(UtilizedCapacity() > HighestUtilized())
			{
				SetHighestUtilized (UtilizedCapacity ());
			}

			if(UtilizedCapacity() < LowestUtilized())
			{
				SetLowestUtilized (UtilizedCapacity ());
			}

			utilizedIntegralTime = Owner ().GetModelContext ().CurrentHours ();

			Owner().OnResourceCapacityUtilizedChanged(delta);
		}

		private double GetUtilizedIntegral ()
		{
			double elapsed = Owner ().GetModelContext ().CurrentHours () - utilizedIntegralTime;

			if(elapsed <= 0 || double.IsInfinity(utilizedIntegral))
			{
				return utilizedIntegral;
			}

			if(double.IsPositiveInfinity(UtilizedCapacity()))
			{
				return
					utilizedIntegral =
					double.PositiveInfinity;
			}

			if(double.IsNegativeInfinity(UtilizedCapacity()))
			{
				return
					utilizedIntegral =
					double.NegativeInfinity;
			}

			return
				utilizedIntegral +
				UtilizedCapacity() * elapsed;
		}

		/// <summary>
		/// Ratio of average utilized to average capacity as a percentage; the !(average &gt; 0)
		/// test also returns 0 when the average is NaN. Example: averages of 3 utilized and 4
		/// capacity give 75.
		/// </summary>
		public double UtilizationPercent ()
		{
			double average = AverageCapacity ();

			if(!(average > 0))
			{
				return 0;
			}

			return 100 * (AverageUtilized() / average);
		}

		public ContextSelector AllocationRule ()
		{
			return allocationRule;
		}

		private void SetAllocationRule (ContextSelector value)
		{
			allocationRule = value;
		}

		public ResourceStateMonitor StateMachine ()
		{
			return stateMachine;
		}

		private void SetStateMachine (ResourceStateMonitor value)
		{
			stateMachine = value;
		}

		/// <summary>
		/// Raises only when no external state source is attached; with one attached,
		/// OnExternalStateChanged raises instead.
		/// </summary>
		private void OnStateMachineStateChanged (object sender, EventArgs e)
		{
			if(ExternalStateSource() == null)
			{
				RaiseStateChanged();
			}
		}

		public ITimeSeriesSource ExternalStateSource ()
		{
			return externalStateSource;
		}

		private void SetExternalStateSource (ITimeSeriesSource value)
		{
			externalStateSource = value;
		}

		/// <summary>
		/// Accepts at most one external source; it returns false for null or when a source is
		/// already attached, and otherwise subscribes OnExternalStateChanged to it.
		/// </summary>
		internal bool AttachExternalState (ITimeSeriesSource source)
		{
			if(Equals(source, null) || !Equals(ExternalStateSource (), null))
			{
				return false;
			}

			SetExternalStateSource (source);
			ExternalStateSource ().AddSubscription (new RuleVisitor (this.OnExternalStateChanged), null);

			return true;
		}

		private void OnExternalStateChanged (StateInstance state)
		{
			RecalculateUtilization (false);
			RaiseStateChanged ();
		}

		/// <summary>
		/// Recomputes the utilized amount and the cost rates that depend on it. With
		/// shouldRecalculateCapacity it first clears the HasAllocations cache and updates the state
		/// monitor, and stops there when the monitor reports a change while an external source is
		/// attached. Utilized is the allocated amount only while the current state counts as
		/// utilized, and 0 otherwise.
		/// </summary>
		internal void RecalculateUtilization (bool shouldRecalculateCapacity = true)
		{
			if (shouldRecalculateCapacity)
			{
				fullyAllocated = null;

				if (StateMachine ().UpdateState () && !Equals (ExternalStateSource (), null))
				{
					return;
				}
			}

			ResourceUtilizationType state = GetUtilizationType (CurrentStateValue());
			double sum=0;

			if (state == ResourceUtilizationType.Utilized)
			{
				// When the run context flag is set and the utilization type for state value 2
				// compares equal to 0, utilized is summed per record, leaving out entities
				// dispatched to one of the owner's stations; otherwise the whole allocated amount
				// counts.
				if (((ElementRunSpace)Owner ()).GetRunContext ().ExcludeEntitiesTransferringOutOfChildStationsFromResourceUtilization () && GetUtilizationType (2) == 0)
				{
					for (int c = 0; c < allocatedItems.Count; c++)
					{
						SeizeRecord record = allocatedItems[c];
						if (!IsEntityDispatchedHere (record.GetEntity ()))
						{
							sum += record.GetSequence ();
						}
					}
				}
				else {
					sum = AllocatedCapacity ();
				}
			}

			// Passing the difference moves utilized to exactly sum. Example: utilized 2 and sum 5
			// give a delta of 3.
			UtilizeAmount (sum - UtilizedCapacity ());



			// Each held record stores the usage cost rate last applied to its entity, and only the
			// change is pushed on. Example: a stored 4 and a new rate of 2.5 × 4 = 10 apply +6 and
			// store 10. Leaving the utilized state drives the rate back to 0.
			if (hasUsageCostRate || hasActivityUsageCost)
			{
				for (int i = 0; i < allocatedItems.Count; i++) {
					SeizeRecord record = allocatedItems[i];

					if (record.IsHeld ()) {
						double oldBeColumnCost = record.GetUnitCost ();

						double beColumnCost = 0;
						if (state == ResourceUtilizationType.Utilized) {
							if (!((ElementRunSpace)Owner ()).GetRunContext ().ExcludeEntitiesTransferringOutOfChildStationsFromResourceUtilization () || !IsEntityDispatchedHere (record.GetEntity ())) {
								beColumnCost = GetUsageCostRate (record.GetRequestTag ()) * record.GetSequence ();
							}
						}

						ApplyReleaseCost (record.GetEntity (), beColumnCost - oldBeColumnCost);
						record.SetUnitCost (beColumnCost);
					}
				}
			}


			if (hasCostRate) {
				// Idle cost applies to unused capacity only, never below zero. Example: rate 5
				// with capacity 3 and utilized 1 targets 10; with CostRate at 4 the applied delta
				// is 6, so CostRate becomes 10.
				double totalCost = ComputeTimeCost() * System.Math.Max(Capacity () - UtilizedCapacity (), 0);
				ApplyTimeCost (totalCost - CostRate ());
			}
		}

		/// <summary>
		/// An attached external source overrides the state monitor; the same holds for
		/// CurrentStateName and GetUtilizationType.
		/// </summary>
		public int CurrentStateValue ()
		{
			if (!Equals (ExternalStateSource (), null)) {
				return ExternalStateSource ().GetCurrentStateValue ();
			}
			return StateMachine ().GetCurrentStateValue ();
		}

		public string CurrentStateName ()
		{
			if (!Equals (ExternalStateSource (), null)) {
				return ExternalStateSource ().GetCurrentStateName ();
			}
			return StateMachine ().GetCurrentStateName ();
		}


		/// <summary>
		/// The event arguments always take the previous and current values from the state monitor,
		/// even when an external source drives CurrentStateValue.
		/// </summary>
		private void RaiseStateChanged ()
		{
			if (Owner ().IsLogResourceUsage ()) 
			{((ElementRunSpace)Owner()).GetRunContext().OnResourceStateChanged (Owner ());}

			stateChanged?.Invoke(this, new ResourceStateChangeArgs(
				(ResourceAutoState)StateMachine().GetPreviousStateValue(),
				(ResourceAutoState)StateMachine().GetCurrentStateValue()
			));
		}

		/// <summary>
		/// Adds a handler to stateChanged with a compare-and-swap loop: it retries until no other
		/// thread replaced the delegate between the read and the exchange, so concurrent adds are
		/// not lost.
		/// </summary>
		public void AddAvailableCapacityChanged (System.EventHandler<ResourceStateChangeArgs> handler)
		{
			System.EventHandler<ResourceStateChangeArgs> holder = stateChanged;
			System.EventHandler<ResourceStateChangeArgs> comparand;

			do
			{
				comparand = holder;
				System.EventHandler<ResourceStateChangeArgs> value = (System.EventHandler<ResourceStateChangeArgs>) System.Delegate.Combine (comparand, handler);

				holder =
					System.Threading.Interlocked.CompareExchange (
						ref stateChanged,
						value,
						comparand
					);

			} while (!ReferenceEquals (holder, comparand));
		}

		/// <summary>
		/// Same compare-and-swap pattern as the add method, using Delegate.Remove.
		/// </summary>
		public void RemoveAvailableCapacityChanged (System.EventHandler<ResourceStateChangeArgs> handler)
		{
			System.EventHandler<ResourceStateChangeArgs> holder = stateChanged;
			System.EventHandler<ResourceStateChangeArgs> comparand;

			do
			{
				comparand = holder;
				System.EventHandler<ResourceStateChangeArgs> value = (System.EventHandler<ResourceStateChangeArgs>) System.Delegate.Remove (comparand, handler);

				holder =
					System.Threading.Interlocked.CompareExchange (
						ref stateChanged,
						value,
						comparand
					);

			} while (!ReferenceEquals (holder, comparand));
		}



		public ResourceUtilizationType GetUtilizationType (int stateValue)
		{
			if (!Equals (ExternalStateSource (), null)) {
				return ExternalStateSource ().GetUtilizationType (stateValue);
			}
			return StateMachine ().GetUtilizationType (stateValue);
		}

		/// <summary>
		/// Unschedules the pooled event when it is scheduled with a kind below 2 and then schedules
		/// it as a normal event now; an event scheduled with any other kind is left as it is.
		/// Repeated calls therefore leave at most one pending allocation attempt.
		/// </summary>
		internal void ScheduleAllocation ()
		{
			if (allocationEvent.IsScheduled () && allocationEvent.Kind () < 2) {
				Owner ().GetModelContext ().Unschedule (allocationEvent);
			}

			if (!allocationEvent.IsScheduled ()) {
				Owner ().GetModelContext ().ScheduleNormalNow (allocationEvent);
			}
		}

		/// <summary>
		/// Schedules the same pooled event as a deferred event now, and does nothing if it is
		/// already scheduled in any form.
		/// </summary>
		internal void ScheduleRelease ()
		{
			if (!allocationEvent.IsScheduled ()) {
				Owner ().GetModelContext ().ScheduleDeferredNow (allocationEvent);
			}
		}

		public bool AllocateCapacity ()
		{
			double allocated;
			return AllocateFromQueue ((TokenRunSpace2)null, out allocated);
		}


		public bool TryAllocateCapacity (TokenRunSpace2 token, out double delta)
		{
			return AllocateFromQueue (token, out delta);
		}

		private void OnAllocationEvent (CalendarEvent calendarEvent)
		{
			double allocated;
			AllocateFromQueue ((TokenRunSpace2) null, out allocated);
		}

		/// <summary>
		/// Repeatedly picks one queued request and advances it until the queue is empty, no
		/// capacity is available, the evaluating process rules out any seize, or nothing is
		/// selectable. delta accumulates the allocated increase of every advance. Example:
		/// allocated going 1 to 3 and then 3 to 4 gives delta 3 and a return of true.
		/// </summary>
		internal bool AllocateFromQueue (TokenRunSpace2 token, out double delta)
		{
			delta = 0;

			using (var aggTimer = Owner ().GetModelContext ().Tracer?.BeginScope ($"Attempting resource capacity allocation ({Owner ().HierarchicalName})", Owner ().ElementDefinition))
			{
				while (Owner ().GetAllocationQueue ().NumberInQueue > 0) {
					// The pending allocation event is dropped because this pass does its work now.
					Owner ().GetModelContext ().Unschedule (allocationEvent);

					if (Owner ().TraceFlag) {
						string msg = string.Format (ResourceStrings.ResourceCheckingAllocationQueue (), Owner ().HierarchicalName, Owner ().GetAllocationQueue ().NumberInQueue.ToString ());

						Owner ().traceMethod (token, ScopeKind.Scope0, msg);
					}

					// AvailableCapacity ignores reservations here; reservation limits are left to
					// the request checks in ShouldProceed.
					if (AvailableCapacity () <= 0) {
						if (Owner ().TraceFlag) {
							string msg = string.Format (ResourceStrings.ResourceIsFullyAllocatedOrOffShift (), Owner ().HierarchicalName);

							Owner ().traceMethod (token, ScopeKind.Scope0, msg);
						}

						break;
					}

					// With an evaluating process, scanning stops when the process is not an
					// alternate or its cycle counter is off, and its total counter is at or below
					// 0.
					if (!Equals (evaluatingSeizeRequestProcess, null)) {
						if (!evaluatingSeizeRequestProcess.ResolvesToAlternate () || !evaluatingSeizeRequestProcess.CycleCounter ().GetValue ()) {
							if (evaluatingSeizeRequestProcess.TotalCounter ().GetValue () <= 0) {
								if (Owner ().TraceFlag) {
									string msg = string.Format (ResourceStrings.ResourceOnEvaluatingSeizeRequestProcessWillAlwaysReturnFalse (), Owner ().HierarchicalName);

									Owner ().traceMethod (token, ScopeKind.Scope0, msg);
								}

								break;
							}
						}
					}

					QueueEntry<ResourceAvailabilityChecker> selected = null;
					double allocatedBefore = AllocatedCapacity ();

					if (Equals (AllocationRule ().Rule (), null))
					{
						using (var aggTimer2 = Owner ().GetModelContext ().Tracer?.BeginScope ($"Selecting allocation queue item via static ranking ({Owner ().HierarchicalName})", Owner ().ElementDefinition))
						{
							// Static ranking takes the first entry that can proceed, numbering
							// positions from 1 in queue order. Unless the run context allows
							// skipping, the first entry that cannot proceed ends the scan, so
							// later requests never overtake it.
							queueChanged = false;
							int c = 0;

							using (EntryQueue<ResourceAvailabilityChecker>.EntryEnumerator entries = Owner ().GetAllocationQueue ().GetItemQueue ().CreateEnumerator ())
							{
								while (entries.MoveNext ())
								{
									QueueEntry<ResourceAvailabilityChecker> entry = entries.Current;
									entry.SetPosition (++c);

									bool canProceed = entry.GetItem ().ShouldProceed (entry);

									// queueChanged is checked before canProceed, so a queue
									// modified inside ShouldProceed discards even a positive
									// answer and the outer loop restarts.
									if (queueChanged)
									{
										break;
									}
									else if (canProceed)
									{
										selected = entry;
										break;
									}
									else if (!((ElementRunSpace) Owner ()).GetRunContext ().AlwaysAllocateResourcesToFirstEligibleSeizeRequests ())
									{
										if (Owner ().GetAllocationQueue ().NumberInQueue > 1 && Owner ().TraceFlag)
										{
											string msg = string.Format (ResourceStrings.ResourceUnableToContinueCheckingAllocationQueue (), Owner ().HierarchicalName);

											Owner ().traceMethod (token, ScopeKind.Scope0, msg);
										}

										break;
									}
								}
							}
						}
					}
					else
					{
						using (var aggTimer2 = Owner ().GetModelContext ().Tracer?.BeginScope ($"Selecting allocation queue item via dynamic selection ({Owner ().HierarchicalName})", Owner ().ElementDefinition))
						{
							// Dynamic selection gathers every entry that can proceed, then lets
							// the rule choose among them; the candidate list is cleared on both
							// exits, so each pass starts empty.
							queueChanged = false;
							int c = 0;

							using (var aggTimer3 = Owner ().GetModelContext ().Tracer?.BeginScope ($"Determining candidate allocation queue items ({Owner ().HierarchicalName})", Owner ().ElementDefinition))
							{
								using (EntryQueue<ResourceAvailabilityChecker>.EntryEnumerator entries = Owner ().GetAllocationQueue ().GetItemQueue ().CreateEnumerator ())
								{
									while (entries.MoveNext ())
									{
										QueueEntry<ResourceAvailabilityChecker> entry = entries.Current;
										entry.SetPosition (++c);

										bool canProceed = entry.GetItem ().ShouldProceed (entry);

										if (queueChanged)
										{
											candidateContexts.ClearCandidates ();
											break;
										}
										else if (canProceed)
										{
											candidateContexts.AddCandidate (entry);
										}
									}
								}
							}


							if (candidateContexts.CandidateCount () > 0)
							{
								using (var aggTimer3 = Owner ().GetModelContext ().Tracer?.BeginScope ($"Running dynamic selection rule on candidates ({Owner ().HierarchicalName})", Owner ().ElementDefinition))
								{
									AllocationRule ().BeginSelection (Owner (), (ElementRunSpace) Owner (), (EntityKind) Owner ().GetAllocationQueue ());

									TypedExecutionContext<ResourceAvailabilityChecker> choice = AllocationRule ().Select (candidateContexts) as TypedExecutionContext<ResourceAvailabilityChecker>;

									if (!Equals (choice, null))
									{
										selected = choice.ItemSource;
									}

									candidateContexts.ClearCandidates ();
								}
							}
						}
					}

					// Both selection branches can leave queueChanged set; the outer loop then
					// rescans the modified queue.
					if (queueChanged)
					{
						continue;
					}

					if (Equals (selected, null))
					{
						break;
					}

					if (Owner ().TraceFlag)
					{
						string msg = string.Format (ResourceStrings.ResourceSelectingAllocationQueueItem (),
							Owner ().HierarchicalName,
							selected.AssociatedObjectRunSpace.HierarchicalName,
							selected.GetPosition ().ToString (),
							Owner ().GetAllocationQueue ().NumberInQueue.ToString ()
						);

						Owner ().traceMethod (token, ScopeKind.Scope0, msg);
					}

					// Advancing the selected request is what raises AllocatedCapacity (through
					// AllocateAmount) and may remove it from the queue; the difference against
					// allocatedBefore measures what this advance took.
					selected.GetItem ().Advance (selected);

					delta += (AllocatedCapacity () - allocatedBefore);
				}

				return
					delta > 0;
			}
		}

		/// <summary>
		/// True when an evaluating process exists and either it is an alternate with its cycle
		/// counter set, or its total counter is at or below 0.
		/// </summary>
		internal bool HasCapacityProcess ()
		{
			return
				!Equals (evaluatingSeizeRequestProcess, null) && (
					(evaluatingSeizeRequestProcess.ResolvesToAlternate () && evaluatingSeizeRequestProcess.CycleCounter ().GetValue ()) ||
					evaluatingSeizeRequestProcess.TotalCounter ().GetValue () <= 0
			);
		}

		internal bool CheckCapacityProcess (ObjectRunSpace entity, ColumnValue value)
		{
			return
				StepSequence.RunAndTrace (
					evaluatingSeizeRequestProcess, entity,
					value.GetValue (), null, value
				);
		}

		/// <summary>
		/// Queues a new request ranked at the current time and subscribes to its seize gate, if
		/// any, so constraint shortages reschedule allocation. It then schedules an allocation
		/// attempt and sets queueChanged so any scan in progress restarts.
		/// </summary>
		internal void StartAllocation (QueueEntry<ResourceAvailabilityChecker> entry)
		{
			if (!Equals (entry.GetItem ().Context ().GetSeizeGate (), null)) {
				entry.GetItem ().Context ().GetSeizeGate ().AddStateChangedHandler (constraintStateHandler);
			}

			Owner ().GetAllocationQueue ().InsertItemWithRank (entry, Owner ().GetModelContext ().CurrentHours ());

			ScheduleAllocation ();

			queueChanged = true;
		}

		/// <summary>
		/// Undoes StartAllocation: unsubscribes from the seize gate and removes the entry. It only
		/// sets queueChanged and schedules nothing, since removing a request frees no capacity.
		/// </summary>
		internal void CancelAllocation (QueueEntry<ResourceAvailabilityChecker> entry)
		{
			if (!Equals (entry.GetItem ().Context ().GetSeizeGate (), null)) {
				entry.GetItem ().Context ().GetSeizeGate ().RemoveStateChangedHandler (constraintStateHandler);
			}

			Owner ().GetAllocationQueue ().RemoveItem (entry);

			queueChanged = true;
		}

		public ReadOnlyListView<SeizeRecord> AllocatedItems ()
		{
			return allocatedItemsView;
		}

		internal void AddAllocatedItem (SeizeRecord record)
		{
			allocatedItems.Add(record);
			// Notifies the allocation rule of the new entity; this requires
			// ProcessCapacityCommands to have set the rule first.
			AllocationRule().Notify(Owner(), (ElementRunSpace)Owner(), record.GetEntity(), default(SelectionRuleNotificationReason));
		}

		/// <summary>
		/// Drops the record from both lists. When enabled by the run context, it also cancels every
		/// visit request tied to the entity once the entity's seizures summed for this owner reach
		/// 0.
		/// </summary>
		internal void RemoveAllocatedItem (SeizeRecord record)
		{
			allocatedItems.Remove(record);
			pendingItems.Remove(record);

			if (visitRequests.Count > 0 && ((ElementRunSpace)Owner ()).GetRunContext ().AutoCancelMoveRequestIfResourceReleased ())
			{
				ObjectRunSpace entity = record.GetEntity ();

				if (SeizeRecordQueries.SumSequences(Owner (), entity.ActiveSeizures) == 0)
				{
					// Matching requests are copied first, so the scan over visitRequests completes
					// before any cancellation notice runs.
					List<ResourceVisitRequest> newlist = new List<ResourceVisitRequest> ();

					for (int i = 0; i < visitRequests.Count; i++)
					{
						if (Equals (visitRequests[i].GetBatch ().GetAssociatedObject (), entity))
						{
							newlist.Add (visitRequests[i]);
						}
					}

					for (int i = 0; i < newlist.Count; i++)
					{
						newlist[i].NotifyVisitRequestCancelled ();
					}
				}
			}

		}

		public ReadOnlyListView<ResourceVisitRequest> VisitRequests ()
		{
			return visitRequestsView;
		}

		internal void AddVisitRequest (ResourceVisitRequest request)
		{
			visitRequests.Add(request);
		}

		internal void RemoveVisitRequest (ResourceVisitRequest request)
		{
			visitRequests.Remove(request);
		}

		public int SeizeCount ()
		{
			return seizeCount;
		}

		private void SetSeizeCount (int value)
		{
			seizeCount = value;
		}

		/// <summary>
		/// Seize count changes recompute utilization; release count changes do not.
		/// </summary>
		public void IncrementSeizeCount ()
		{
			int sum = SeizeCount ();
			SetSeizeCount (sum + 1);
			RecalculateUtilization (true);
		}

		public void DecrementSeizeCount ()
		{
			int sum = SeizeCount ();
			SetSeizeCount (sum - 1);
			RecalculateUtilization (true);
		}

		public int ReleaseCount ()
		{
			return releaseCount;
		}

		private void SetReleaseCount (int value)
		{
			releaseCount = value;
		}

		public void IncrementReleaseCount ()
		{
			int sum = ReleaseCount ();
			SetReleaseCount (sum + 1);
		}

		public void DecrementReleaseCount ()
		{
			int sum = ReleaseCount ();
			SetReleaseCount (sum - 1);
		}

		public void IncrementReleaseCountAlt ()
		{
			int sum = ReleaseCount ();
			SetReleaseCount (sum + 1);
		}

		public void DecrementReleaseCountAlt ()
		{
			int sum = ReleaseCount ();
			SetReleaseCount (sum - 1);
		}

		/// <summary>
		/// False until EnableCapacityChanged is called. Otherwise the cached answer is true only
		/// when capacity is non-zero, nothing is available, and every allocated entity is
		/// dispatched to one of the owner's stations; this includes the case with no allocated
		/// items at all.
		/// </summary>
		public bool HasAllocations ()
		{
			if (!capacityChangedEnabled) {
				return false;
			}
			if (fullyAllocated == null) {
				if (Capacity () == 0 || AvailableCapacity () > 0) {
					fullyAllocated = new bool?(false);
				} else {
					fullyAllocated = new bool?(true);

					for (int i = 0; i < allocatedItems.Count; i++) {
						if (!IsEntityDispatchedHere (allocatedItems[i].GetEntity ())) {
							fullyAllocated = new bool?(false);
							break;
						}
					}
				}
			}
			return fullyAllocated.Value;
		}

		public void EnableCapacityChanged ()
		{
			capacityChangedEnabled = true;
			RecalculateUtilization (true);
		}

		/// <summary>
		/// True only for a traveling entity whose station's parent is this owner and which is
		/// currently dispatched.
		/// </summary>
		private bool IsEntityDispatchedHere (ObjectRunSpace runSpace)
		{
			TravelingEntity entity = runSpace as TravelingEntity;

			if (!Equals (entity, null)) {
				if (Equals (entity.GetStationRef ()?.ParentRunSpace, Owner ()) && entity.IsDispatched ()) {
					return true;
				}
			}

			return false;
		}

		public ReadOnlyListView<TimedHold> Reservations ()
		{
			return reservationsView;
		}

		/// <summary>
		/// Rents a hold from the run context's pool and adds the hold's amount, read through
		/// GetStartTime, to the overall total and to the holder's entry, then refreshes the
		/// available value.
		/// </summary>
		public void AddReservation (double quantity, double duration, ObjectRunSpace holder, TokenRunSpace2 token, ListReference2 listReference)
		{
			if (Owner ().TraceFlag) {
				if (Equals (token, null) || token.TraceFlag) {
					string s = string.Format (ResourceStrings.ResourceReservingResource (), holder.HierarchicalName, quantity.ToString (), Owner ().HierarchicalName);

					Owner ().traceMethod (token, ScopeKind.Scope0, s);
				}
			}

			TimedHold reservation = ((ElementRunSpace) Owner ()).GetRunContext().GetTimedHoldPool().Rent(holder, Owner(), listReference, quantity, duration);

			reservations.Add(reservation);

			SetReservedAmount (ReservedAmount() + reservation.GetStartTime());
			UpdateReservedAmountFor (holder, reservation.GetStartTime());

			SetAvailableCapacityValue (AvailableCapacity() - ReservedAmount());
		}

		/// <summary>
		/// Removes one hold and returns it to the pool; the holder is read before the hold is
		/// returned. Afterwards it optionally runs the object's interface process for the holder
		/// and schedules an allocation attempt, since the freed amount may satisfy queued requests.
		/// </summary>
		public void CancelReservation (TimedHold reservation, bool shouldUpdateResourceCapacities = true, bool shouldResumeProcessing = true, bool traceIfCalledByParent = false)
		{
			if (Owner ().TraceFlag && !traceIfCalledByParent)
			{
				string c = string.Format(ResourceStrings.ResourceCancellingResourceReservation(), reservation.GetHoldNode().HierarchicalName, reservation.GetStartTime().ToString(), Owner().HierarchicalName);

				Owner().traceMethod(null, ScopeKind.Scope0, c);
			}

			ObjectRunSpace holder = reservation.GetHoldNode ();

			reservations.Remove(reservation);

			SetReservedAmount(ReservedAmount() - reservation.GetStartTime());
			UpdateReservedAmountFor(holder, -reservation.GetStartTime());

			((ElementRunSpace) Owner()).GetRunContext().GetTimedHoldPool().Return(reservation);

			SetAvailableCapacityValue(AvailableCapacity() - ReservedAmount());

			if (shouldUpdateResourceCapacities)
			{
				OnCapacityReleasedProcess ()?.ExecuteEntity (holder, null, null, null, null, default, false, false);
			}

			if (shouldResumeProcessing)
			{
				ScheduleAllocation ();
			}
		}

		/// <summary>
		/// Releases up to delta of the holder's reserved amount across its holds in list order,
		/// clamping delta to what the holder has. Example: holds of 2 and 5 with a release of 4
		/// remove the first hold whole, leaving 2 to release, then cut the second to 3.
		/// </summary>
		public void ReleaseReservedAmount (ObjectRunSpace holder, double delta, TokenRunSpace2 token, bool shouldUpdateResourceCapacities = true, bool shouldResumeProcessing = true, bool traceIfCalledByParent = false)
		{
			delta = System.Math.Min(GetReservedAmount(holder), delta);

			if (Owner ().TraceFlag && !traceIfCalledByParent) {
				string c = string.Format (ResourceStrings.ResourceCancellingResourceReservation(), holder.HierarchicalName, delta.ToString(), Owner ().HierarchicalName);

				Owner ().traceMethod(token, ScopeKind.Scope0, c);
			}

			// A holder with nothing reserved, or a non-positive request, returns after tracing and
			// without running the process or scheduling allocation.
			if (delta <= 0) {
				return;
			}

			int i = 0;
			while (i <= reservations.Count - 1)
			{
				TimedHold reservation = reservations[i];
				if (Equals (reservation.GetHoldNode (), holder))
				{
					// A hold that fits is removed whole and the index is not advanced, because
					// RemoveAt shifts the next hold into position i.
					if (reservation.GetStartTime () <= delta) {
						delta -= reservation.GetStartTime ();

						reservations.RemoveAt(i);

						SetReservedAmount(ReservedAmount() - reservation.GetStartTime ());
						UpdateReservedAmountFor(holder, -reservation.GetStartTime ());

						((ElementRunSpace)Owner()).GetRunContext().GetTimedHoldPool().Return (reservation);
					} else {
						// A larger hold is only reduced, which always finishes the release.
						reservation.SetStartTime (reservation.GetStartTime () - delta);

						SetReservedAmount(ReservedAmount() - delta);
						UpdateReservedAmountFor(holder, -delta);

						delta = 0;
					}

					if(delta != 0)
					{
						continue;
					}

					break;
				}

				i++;
			}

			SetAvailableCapacityValue(AvailableCapacity() - ReservedAmount());

			if (shouldUpdateResourceCapacities) {
				OnCapacityReleasedProcess ()?.ExecuteEntity (holder, null, null, null, null, default, false, false);
			}

			if (shouldResumeProcessing) {
				ScheduleAllocation ();
			}
		}

		/// <summary>
		/// Keeps reservedByObject holding only positive totals: a total that drops to 0 or below
		/// removes the key, and a non-positive total is never added.
		/// </summary>
		private void UpdateReservedAmountFor (ObjectRunSpace holder, double change)
		{
			bool found = reservedByObject.TryGetValue(holder, out double amount);
			
			amount += change;

			if (amount > (double)0) {
				if (found) {
					reservedByObject[holder] = amount;
				} else {
					reservedByObject.Add (holder, amount);
				}
			} else {
				if (found) {
					reservedByObject.Remove(holder);
				}
			}
		}

		public double ReservedAmount ()
		{
			return reservedAmount;
		}

		private void SetReservedAmount (double value)
		{
			reservedAmount = value;
		}

		public double GetReservedAmount (ObjectRunSpace holder)
		{
			double reserved;

			if (reservedByObject.TryGetValue(holder, out reserved))
			{
				return reserved;
			}

			return 0;
		}

		public int GetReservationIndex (ObjectRunSpace holder)
		{
			TimedHold reservation;

			return FindReservation (holder, out reservation);
		}

		/// <summary>
		/// Returns the index of the first hold for the holder and that hold, or -1 and null when it
		/// has none.
		/// </summary>
		public int FindReservation (ObjectRunSpace holder, out TimedHold reservation)
		{
			reservation = null;

			for (int i = 0; i < reservations.Count; i++)
			{
				if (Equals (reservations[i].GetHoldNode (), holder)) {
					reservation = reservations[i];

					return i;
				}
			}

			return -1;
		}

		public double AvailableCapacityValue ()
		{
			return availableCapacityValue;
		}

		/// <summary>
		/// Raises availableCapacityChanged with the old and new values only when the value actually
		/// changes.
		/// </summary>
		private void SetAvailableCapacityValue (double value)
		{
			double oldAvailableCapacity = availableCapacityValue;

			availableCapacityValue = value;

			if (availableCapacityValue != oldAvailableCapacity) {
				availableCapacityChanged?.Invoke (
					this,
					new PairedValueEventArgs (oldAvailableCapacity, availableCapacityValue)
				);
			}
		}

		/// <summary>
		/// Limits an entity to unreserved capacity plus its own reservation, and never more than
		/// the available amount. Example: available 5 and reserved 4, of which the entity holds 1,
		/// give min(5, 1 + 1) = 2; an entity holding all 4 gets 5.
		/// </summary>
		public double GetAvailableForEntity (ObjectRunSpace selectionCriteria)
		{
			return System.Math.Min (AvailableCapacity (), System.Math.Max (AvailableCapacity() - ReservedAmount (), 0) + GetReservedAmount (selectionCriteria));
		}

		/// <summary>
		/// Overload for the available-capacity event, using the same compare-and-swap add loop.
		/// </summary>
		public void AddAvailableCapacityChanged (System.EventHandler<PairedValueEventArgs> handler)
		{
			System.EventHandler<PairedValueEventArgs> holder = availableCapacityChanged;
			System.EventHandler<PairedValueEventArgs> comparand;

			do
			{
				comparand = holder;
				System.EventHandler<PairedValueEventArgs> value = (System.EventHandler<PairedValueEventArgs>) System.Delegate.Combine (comparand, handler);

				holder =
					System.Threading.Interlocked.CompareExchange (
						ref availableCapacityChanged,
						value,
						comparand
					);

			} while (!ReferenceEquals (holder, comparand));
		}

		public void RemoveAvailableCapacityChanged (System.EventHandler<PairedValueEventArgs> handler)
		{
			System.EventHandler<PairedValueEventArgs> holder = availableCapacityChanged;
			System.EventHandler<PairedValueEventArgs> comparand;

			do
			{
				comparand = holder;
				System.EventHandler<PairedValueEventArgs> value = (System.EventHandler<PairedValueEventArgs>) System.Delegate.Remove (comparand, handler);

				holder =
					System.Threading.Interlocked.CompareExchange (
						ref availableCapacityChanged,
						value,
						comparand
					);

			} while (!ReferenceEquals (holder, comparand));
		}

		/// <summary>
		/// Idle cost rate per unit of capacity, scaled by the schedule's current multiplier; a
		/// negative rate is reported and still returned.
		/// </summary>
		internal double ComputeTimeCost ()
		{
			if (hasCostRate)
			{
				double rate = (double) Model ().GetResourceIdleCostRateProperty ().EvaluateAsDouble (Owner (), Owner ().ParentRunSpace);

				if (rate < 0) {
					ErrorReporter.ReportErrorInContext(
						Owner (),
						string.Format(
							ResourceStrings.ErrorNegativeCostParameterException(),
							rate,
							Model().GetResourceIdleCostRateProperty().GetExpressionText()
						)
					);
				}

				return
					rate *
					CostScale ()
				;
			}

			return 0;
		}

		/// <summary>
		/// Evaluates the per-use cost in the request's context only when the property was non-zero
		/// at setup; negative results are reported but returned unchanged.
		/// </summary>
		internal double GetPerUseCost (DataTable2.PooledRunSpace context)
		{
			if (hasCostPerUse)
			{
				double cost = (double) Model().GetResourceCostPerUseProperty().Evaluate (context, Owner().ParentRunSpace, Owner(), null);

				if (cost < 0) {
					ErrorReporter.ReportErrorInContext(
						Owner (),
						string.Format(
							ResourceStrings.ErrorNegativeCostParameterException(),
							cost,
							Model().GetResourceCostPerUseProperty().GetExpressionText()
						)
					);
				}

				return cost;
			}

			return 0;
		}

		/// <summary>
		/// Sums the resource's usage rate with the current activity's rate for a traveling entity
		/// whose traveler state runs under this owner, then scales by CostScale.
		/// </summary>
		internal double GetUsageCostRate (DataTable2.PooledRunSpace context)
		{
			double rate = 0;

			if (hasUsageCostRate)
			{
				rate = (double)Model().GetResourceUsageCostRateProperty ().Evaluate (context, Owner ().ParentRunSpace, Owner (), null);

				if (rate < 0) {
					ErrorReporter.ReportErrorInContext(
						Owner (),
						string.Format(
							ResourceStrings.ErrorNegativeCostParameterException(),
							rate,
							Model().GetResourceUsageCostRateProperty ().GetExpressionText()
						)
					);
				}
			}


			if (hasActivityUsageCost)
			{
				TravelingEntity entity = context.AssociatedObjectRunSpace as TravelingEntity;

				if (!Equals (entity, null)) {
					if (Equals(entity.GetTravelerState()?.GetRunContext().GetRunSpaceParent (), Owner ())) {
						BatchActivityRunSpace activity = entity.GetTravelerState ().GetSegment (entity.GetTravelerState ().GetActiveSegment ())?.GetDefinition ();

						rate += activity.ComputeResourceCost (entity, context);
					}
				}
			}

			return
				rate *
				CostScale ()
			;
		}

		/// <summary>
		/// The work schedule's start value acts as the cost multiplier; with no schedule the scale
		/// is 1.
		/// </summary>
		public double CostScale ()
		{
			return
				CurrentAllocation ()?.GetStartValue() ?? 1
				;
		}

		/// <summary>
		/// Adds delta to the owner's cost start value and to each ancestor's rate, snapping values
		/// within 1e-08 of zero to zero. Cost is accrued at the old rate up to now before the rate
		/// changes. Example: rate 4 since hour 2, a call at hour 5 with delta 2 adds 12 and sets
		/// the rate to 6.
		/// </summary>
		internal void ApplyTimeCost (double delta)
		{
			if (delta != 0) {
				Owner ().Cost.StartValue = DoubleExtensions.SnapToZero (Owner ().Cost.StartValue + delta, 1e-08);

				using (CostCenterEnumerator ancestors = CostCenterExtensions.EnumerateAncestors (Owner ()).CreateEnumerator ()) {
					while (ancestors.MoveToParent ()) {
						ancestors.GetCurrentCostCenter ().UpdateCostStateAndRate (0, delta);
					}
				}

				accumulatedCost += (Owner ().GetModelContext ().CurrentHours () - costRateTime) * CostRate ();
				SetCostRate (DoubleExtensions.SnapToZero (CostRate() + delta, 1e-08));
				costRateTime = Owner ().GetModelContext ().CurrentHours ();
			}
		}

		public double CostRate ()
		{
			return costRate;
		}

		private void SetCostRate (double value)
		{
			costRate = value;
		}

		/// <summary>
		/// Includes the cost still accruing at the current rate since the last rate change.
		/// </summary>
		public double AccumulatedCost ()
		{
			return
				accumulatedCost +
				(Owner ().GetModelContext ().CurrentHours () - costRateTime) * CostRate ()
			;
		}

		/// <summary>
		/// One-off cost added to the entity's value and to its ancestors; zero and negative amounts
		/// are ignored.
		/// </summary>
		internal void ApplyAllocationCost (ObjectRunSpace entity, double cost)
		{
			if (cost > 0) {
				entity.Cost.Value = entity.Cost.Value + cost;

				using (CostCenterEnumerator ancestors = CostCenterExtensions.EnumerateAncestors(entity).CreateEnumerator ()) {
					while (ancestors.MoveToParent ()) {
						ancestors.GetCurrentCostCenter ().UpdateCostStateAndRate (cost, 0);
					}
				}

				accumulatedAllocationCost += cost;
			}
		}

		/// <summary>
		/// Rate counterpart of ApplyTimeCost for an entity: the entity and its ancestors take the
		/// rate change, while this resource accrues allocation cost at the old rate before
		/// switching.
		/// </summary>
		internal void ApplyReleaseCost (ObjectRunSpace entity, double delta)
		{
			if (delta != 0) {
				entity.Cost.StartValue = DoubleExtensions.SnapToZero (entity.Cost.StartValue + delta, 1e-08);

				using (CostCenterEnumerator ancestors = CostCenterExtensions.EnumerateAncestors (entity).CreateEnumerator ()) {
					while (ancestors.MoveToParent ()) {
						ancestors.GetCurrentCostCenter ().UpdateCostStateAndRate (0, delta);
					}
				}

				accumulatedAllocationCost += (Owner ().GetModelContext ().CurrentHours () - allocationCostTime) * AllocationCostRate ();
				SetAllocationCostRate (DoubleExtensions.SnapToZero (AllocationCostRate() + delta, 1e-08));
				allocationCostTime = Owner ().GetModelContext ().CurrentHours ();
			}
		}

		public double AllocationCostRate ()
		{
			return allocationCostRate;
		}

		private void SetAllocationCostRate (double value)
		{
			allocationCostRate = value;
		}

		public double AccumulatedAllocationCost ()
		{
			return
				accumulatedAllocationCost +
				(Owner ().GetModelContext ().CurrentHours () - allocationCostTime) * AllocationCostRate ()
			;
		}

		public TaskSchedule CurrentAllocation ()
		{
			return currentAllocation;
		}

		private void SetCurrentAllocation (TaskSchedule value)
		{
			currentAllocation = value;
		}

		/// <summary>
		/// Copies the floored schedule start value into the capacity state, or 0 without a
		/// schedule; OnCapacityStateChanged then applies any difference to Capacity.
		/// </summary>
		private void OnAllocationCapacityChanged (object sender, EventArgs e)
		{
			Owner ().GetCurrentCapacityState ().SetDoubleValue (CurrentAllocation () != null ? System.Math.Floor (CurrentAllocation ().GetStartValue ()) : 0);
		}

		private void OnAllocationStateChanged (object sender, EventArgs e)
		{
			RecalculateUtilization (false);
		}

		/// <summary>
		/// Replaces the schedule, then pushes its capacity into the state and recomputes
		/// utilization without touching the state monitor.
		/// </summary>
		public void SetAllocationRuleResult (CalendarDefinition calendar)
		{
			ApplyCalendar (calendar);
			OnAllocationCapacityChanged (this, EventArgs.Empty);
			OnAllocationStateChanged (this, EventArgs.Empty);
		}

		/// <summary>
		/// Detaches the old schedule and unhooks its handlers before replacing it; new delegates
		/// with the same target and method compare equal, so the removal matches the earlier adds.
		/// When CreateSchedule returns null for a non-null calendar, the run context's shared
		/// schedule for that calendar is used.
		/// </summary>
		private void ApplyCalendar (CalendarDefinition calendar)
		{
			if (CurrentAllocation () != null) {
				CurrentAllocation ().RemoveStartChanged (new EventHandler (this.OnAllocationCapacityChanged));
				CurrentAllocation ().RemoveFinishChanged (new EventHandler (this.OnAllocationStateChanged));
				CurrentAllocation ().Detach ();
			}

			SetCurrentAllocation (null);
			SetCurrentAllocation (CreateSchedule (Model (), Owner (), calendar));

			if (Equals (CurrentAllocation (), null) && !Equals (calendar, null)) {
				SetCurrentAllocation (((ElementRunSpace) Owner ()).GetRunContext ().GetTaskScheduleFactory ().GetSchedule (calendar));
			}

			if (CurrentAllocation () != null) {
				CurrentAllocation ().AddStartChanged (new EventHandler (this.OnAllocationCapacityChanged));
				CurrentAllocation ().AddFinishChanged (new EventHandler (this.OnAllocationStateChanged));
			}
		}

		/// <summary>
		/// Builds a private schedule when the model has any day or period exception rows, or when
		/// the calendar is not static; otherwise it returns null, leaving ApplyCalendar to fall
		/// back to the shared schedule or to none. A null calendar with exceptions gets a new
		/// WorkSchedule for the definition.
		/// </summary>
		private static TaskSchedule CreateSchedule (IExportContext2 model, ObjectRunSpace owner, CalendarDefinition calendar)
		{
			if (model.GetWorkDayExceptionsProperty ().Rows.Count > 0 || model.GetWorkPeriodExceptionsProperty ().Rows.Count > 0) {
				ObjectDefinition parent = model.Parent;

				List<WorkDayException> dayExceptions = new List<WorkDayException>();
				List<WorkPeriodException> periodExceptions = new List<WorkPeriodException> ();

				ElementRunSpace scope = owner;

				// With this run context setting, rows are resolved with no scope object.
				if (((ElementRunSpace) owner).GetRunContext ().IgnoreTableReferencesWhenResolvingScheduleExceptions ()) {
					scope = null;
				}

				using (PooledRunSpace context = ((ElementRunSpace) owner).GetRunContext ().GetTokenRunSpacePool ().Acquire ((ObjectRunSpace) null, (ElementRunSpace) owner, owner, new RunSpaceTableCache (((ElementRunSpace) owner).GetRunContext (), null)))
				{
					int count = model.GetWorkDayExceptionsProperty ().GetRowCount (context, owner.ParentRunSpace, scope);

					for (int i = 0; i < count; i++) {
						using (ResolutionScope row = model.GetWorkDayExceptionsProperty ().CreateRowScope (i, context, owner.ParentRunSpace, scope, StatisticsOption.Option0)) {
							ElementHandle<RealExpression> dateHandle = row.CreateHandle<RealExpression>(0);
							ElementHandle<LogExpressions.ListItemProperty> patternHandle = row.CreateHandle<LogExpressions.ListItemProperty> (1);

							// A day row is used only when both its date and pattern resolve; a
							// missing pattern or date is reported, but the exception is still
							// added with that field unset.
							if (dateHandle.ResolveFlag (context, owner.ParentRunSpace, i) && patternHandle.ResolveFlag (context, owner.ParentRunSpace, i)) {
								DayPattern2 pattern = patternHandle.ResolveDayPattern (context, owner.ParentRunSpace, i);

								if (pattern == null) {
									ErrorReporter.ReportPropertyError (
										owner,
										patternHandle.GetTarget (),
										string.Format(
											ResourceStrings.ErrorObjectCannotGetReferenceToDayPatternForScheduleException (),
											owner.HierarchicalName,
											patternHandle.ResolveText (owner, owner.ParentRunSpace)
										)
									);
								}

								WorkDayException dayException = new WorkDayException (parent, null);
								dayExceptions.Add (dayException);

								DateTime? date = dateHandle.ResolveDate (context, owner.ParentRunSpace, null, i);

								if (Equals (date, null)) {
									ErrorReporter.ReportPropertyError (owner, patternHandle.GetTarget (), string.Format (ResourceStrings.ErrorObjectNullableDateTimeNotAllowedException (), owner.HierarchicalName));
								} else {
									dayException.Date = date.Value;
								}

								dayException.DayPattern = pattern;
							}
						}
					}

					count = model.GetWorkPeriodExceptionsProperty().GetRowCount(context, owner.ParentRunSpace, scope);

					for (int i = 0; i < count; i++) {
						using (ResolutionScope row = model.GetWorkPeriodExceptionsProperty().CreateRowScope(i, context, owner.ParentRunSpace, scope, StatisticsOption.Option0)) {
							ElementHandle<RealExpression> startHandle = row.CreateHandle<RealExpression> (0);
							ElementHandle<RealExpression> endHandle = row.CreateHandle<RealExpression> (1);
							ElementHandle<EnumGridProperty> valueTypeHandle = row.CreateHandle<EnumGridProperty> (2);
							ElementHandle<NumericExpression> valueHandle = row.CreateHandle<NumericExpression> (3);
							ElementHandle<NumericExpression> costMultiplierHandle = row.CreateHandle<NumericExpression> (4);

							if (startHandle.ResolveFlag (context, owner.ParentRunSpace, i) && endHandle.ResolveFlag (context, owner.ParentRunSpace, i) && valueTypeHandle.ResolveFlag (context, owner.ParentRunSpace, i)) {
								string value = "0";
								string costMultiplier = "1";

								bool write = false;

								// A value type of 0 uses the defaults "0" and "1"; any other type
								// needs both the value and the multiplier to resolve, or the row
								// is skipped. The numbers are stored as strings.
								if (valueTypeHandle.Resolve (context, owner.ParentRunSpace, i).GetNumber () == 0) {
									write = true;
								} else if (valueHandle.ResolveFlag(context, owner.ParentRunSpace, i) && costMultiplierHandle.ResolveFlag(context, owner.ParentRunSpace, i)) {
									value = valueHandle.Resolve(context, owner.ParentRunSpace, i).GetNumber().ToString ();
									costMultiplier = costMultiplierHandle.Resolve (context, owner.ParentRunSpace, i).GetNumber ().ToString ();

									write = true;
								}

								if (write) {
									DateTime? start = startHandle.ResolveDate (context, owner.ParentRunSpace, null, i);
									DateTime? end = endHandle.ResolveDate (context, owner.ParentRunSpace, null, i);

									// A start later than its end is reported, but the period is
									// still added.
									if (start > end) {
										ErrorReporter.ReportPropertyError (
											owner,
											startHandle.GetTarget (),
											string.Format (
												ResourceStrings.ErrorObjectStartDateLaterThanEndForForScheduleException (),
												owner.HierarchicalName,
												start,
												end
											)
										);
									}

									if (Equals (start, null) || Equals (end, null)) {
										ErrorReporter.ReportPropertyError (owner, startHandle.GetTarget (), string.Format (ResourceStrings.ErrorObjectNullableDateTimeNotAllowedException (), owner.HierarchicalName));
									}

									WorkPeriodException periodException = new WorkPeriodException (parent, null, false, false);
									periodExceptions.Add (periodException);

									periodException.Start = start.Value;
									periodException.End = end.Value;
									periodException.Value = value;
									periodException.CostMultiplier = costMultiplier;
								}
							}
						}
					}
				}

				if (Equals (calendar, null)) {
					calendar = new WorkSchedule (model.definition as ObjectDefinition, false);
				}

				return
					new TaskSchedule (
						calendar,
						owner.GetModelContext (),
						((ElementRunSpace) owner).GetRunContext ().GetTokenRunSpacePool ().Acquire (owner, (ElementRunSpace) null, owner.ParentRunSpace, new RunSpaceTableCache (((ElementRunSpace) owner).GetRunContext (), null)),
						owner.ParentRunSpace,
						dayExceptions.ToArray (),
						periodExceptions.ToArray ()
					)
					;
			}
			else if (!Equals (calendar, null) && !calendar.IsStatic) {
				return
					new TaskSchedule (
						calendar,
						owner.GetModelContext (),
						((ElementRunSpace) owner).GetRunContext ().GetTokenRunSpacePool ().Acquire (owner, (ElementRunSpace) null, owner.ParentRunSpace, new RunSpaceTableCache (((ElementRunSpace) owner).GetRunContext (), null)),
						owner.ParentRunSpace,
						null,
						null
					);
			}

			return null;
		}

		/// <summary>
		/// Only shortages react; the run context chooses between a deferred attempt and a normal
		/// attempt now.
		/// </summary>
		private void OnConstraintStateChanged (object sender, ConstraintStateEventArgs e)
		{
			if (e.IsShortage ()) {
				if (((ElementRunSpace) Owner ()).GetRunContext ().ScheduleConstraintLogicRelatedQueueChecksAsLatestCurrentEvents ()) {
					ScheduleRelease ();
				} else {
					ScheduleAllocation ();
				}
			}
		}

		public StepSequence OnNewSeizeRequestProcess ()
		{
			return onNewSeizeRequestProcess;
		}

		private void SetOnNewSeizeRequestProcess (StepSequence value)
		{
			onNewSeizeRequestProcess = value;
		}

		public StepSequence OnCapacityChangedProcess ()
		{
			return onCapacityChangedProcess;
		}

		private void SetOnCapacityChangedProcess (StepSequence value)
		{
			onCapacityChangedProcess = value;
		}

		public StepSequence OnCapacityReleasedProcess () {
			return onCapacityReleasedProcess;
		}

		private void SetOnCapacityReleasedProcess (StepSequence value)
		{
			onCapacityReleasedProcess = value;
		}

		public StepSequence OnCapacityAllocatedProcess ()
		{
			return onCapacityAllocatedProcess;
		}

		private void SetOnCapacityAllocatedProcess (StepSequence value)
		{
			onCapacityAllocatedProcess = value;
		}

		public StepSequence OnReservationCancelledProcess ()
		{
			return onReservationCancelledProcess;
		}

		private void SetOnReservationCancelledProcess (StepSequence value)
		{
			onReservationCancelledProcess = value;
		}

		/// <summary>
		/// The dictionary check skips the list scan for holders with nothing reserved; the scan
		/// matches by reference and returns the first hold.
		/// </summary>
		public bool TryGetReservation (ObjectRunSpace holder, out TimedHold reservation)
		{
			reservation = null;

			if (!reservedByObject.ContainsKey (holder)) {
				return false;
			}

			for (int i = 0; i < reservations.Count; i++) {
				if (ReferenceEquals (reservations[i].GetHoldNode (), holder)) {
					reservation = reservations[i];

					return true;
				}
			}

			return false;
		}

		#region Private

		/// <summary>
		/// Feeds the dynamic selection rule the candidates collected in AllocateFromQueue, turning
		/// each queue entry into an execution context. It owns a single enumerator that
		/// GetEnumerator resets and returns, so only one enumeration may be in progress at a time.
		/// </summary>
		private class ExecutionContextEnumerable : IEnumerable<GalteZa.IExecutionContext>
		{
			public readonly ObjectRunSpace runSpace;
			public readonly ContextSelector selectionRuleContext;
			public readonly ExecutionContext executionContext;

			private readonly ExecutionContextEnumerator enumerator;
			private readonly List <QueueEntry <ResourceAvailabilityChecker>> candidates = new List <QueueEntry <ResourceAvailabilityChecker>> ();

			internal  ExecutionContextEnumerable (ObjectRunSpace ownerRunSpace, ContextSelector selector, ExecutionContext context)
			{
				runSpace = ownerRunSpace;
				selectionRuleContext = selector;
				executionContext = context;

				enumerator = new ExecutionContextEnumerator (this);
			}

			public void AddCandidate (QueueEntry<ResourceAvailabilityChecker> entry)
			{
				candidates.Add (entry);
			}

			public int CandidateCount ()
			{
				return candidates.Count;
			}

			public void ClearCandidates ()
			{
				candidates.Clear ();
			}

			public IEnumerator<GalteZa.IExecutionContext> GetEnumerator ()
			{
				enumerator.Reset ();
				return enumerator;
			}

			IEnumerator IEnumerable.GetEnumerator ()
			{
				return GetEnumerator ();
			}

			private class ExecutionContextEnumerator : IEnumerator<GalteZa.IExecutionContext>
			{
				private readonly ExecutionContextEnumerable owner;

				private List <QueueEntry <ResourceAvailabilityChecker>>.Enumerator inner;
				private GalteZa.IExecutionContext current;

				internal ExecutionContextEnumerator (ExecutionContextEnumerable enumerable)
				{
					owner = enumerable;
				}

				public GalteZa.IExecutionContext Current
				{
					get
					{
						return current;
					}
				}

				private void SetCurrent (GalteZa.IExecutionContext value)
				{
					current = value;
				}

				object IEnumerator.Current
				{
					get
					{
						return
							Current
						;
					}
				}

				/// <summary>
				/// Wraps the next candidate in the grant created by its checker; the reference
				/// context is the request's entity, unless the run context ties dynamic rule
				/// evaluations to the selecting object's context.
				/// </summary>
				public bool MoveNext ()
				{
					if (inner.MoveNext ()) {
						QueueEntry<ResourceAvailabilityChecker> entry = inner.Current;

						ExecutionContext referenceContext = !((ElementRunSpace) owner.runSpace).GetRunContext ().AlwaysAssociateDynamicSelectionRuleEvaluationsWithTheObjectsMakingTheSelections ()
							? entry.GetItem().Context().GetEntity()
							: owner.executionContext;

						SetCurrent(
							(global::GalteZa.IExecutionContext)
							entry.GetItem().GetOrCreateGrant(owner.runSpace, owner.selectionRuleContext, referenceContext));

						return true;
					}

					return false;
				}

				/// <summary>
				/// Restarts over the current candidate list and clears Current, so each enumeration
				/// sees the candidates added since the last ClearCandidates.
				/// </summary>
				public void Reset ()
				{
					SetCurrent ((GalteZa.IExecutionContext) null);
					inner = owner.candidates.GetEnumerator ();
				}

				public void Dispose ()
				{

				}
			}
		}

		#endregion
	}
}

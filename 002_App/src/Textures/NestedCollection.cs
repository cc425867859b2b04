/*
 * Builds the Agent object definition and the agent instances created from it. DefineSchema adds
 * four editable properties, two states and a Destroyed event on top of the inherited schema.
 * CreateInstance makes an ElementBase, whose run spaces are PopulationAgent objects. The static
 * methods marked ElementFunction read population statistics and members from a PopulationAgent,
 * and the deprecated names forward to them. The SupportsFacilityView flag raises a change event
 * from its setter, is written to XML only when true and is read back into the field directly. A
 * shared definition per ServiceContainer comes from GetOrAddDefinition.
 */
namespace Textures
{
	using System;
	using System.Collections.Generic;
	using Dorvetec;
	using Dorvetec.Containers;
	using Dorvetec.DorvetecEnums;
	using AllocationModel;
	using App.Experiments;
	using Bindings;
	using Calendars;
	using ComponentExtensions;
	using Constraints;
	using Expressions2;
	using Localization;
	using LogExpressions;
	using ModelElements;
	using Nodes;
	using Properties2;
	using PropertyGrid;
	using Recording;
	using Storage;
	using Xml;
	using EventDefinition = Recording.EventDefinition;
	using ObjectDefinition = Storage.ObjectDefinition;

	internal class NestedCollection : Storage.ObjectDefinition
	{
		/// <summary>
		/// Paired with DefinitionName by the private constructor, which DefinitionFactory and
		/// CreateWithContext use.
		/// </summary>
		public static readonly Guid DefinitionGuid = new Guid("{319A96C1-CB6F-4fcc-9170-E621A107C806}");
		public static readonly string DefinitionName = "Agent";
		private bool supportsFacilityView;
		/// <summary>
		/// Backing delegate for change notifications, combined and removed by the CompareExchange
		/// loops below instead of an event accessor.
		/// </summary>
		private EventHandler supportsFacilityViewChanged;
		/// <summary>
		/// Builds a definition with a null ModelSession; GetOrAddDefinition passes it to the
		/// container slot.
		/// </summary>
		private static readonly Func<ServiceContainer, NestedCollection> DefinitionFactory = appContext => new NestedCollection((ModelSession)null, appContext);

		public override ObjectClass MyObjectClass => ObjectClass.Agent;

		/// <summary>
		/// The base schema is defined first because ParentCostCenter, InitialCost and
		/// InitialCostRate are looked up on it below. The four Add calls fix the slot order that
		/// ElementBase.BindPropertyInstanceReferences reads, so new properties belong after
		/// Destroyable.
		/// </summary>
		protected override void DefineSchema()
		{
			base.DefineSchema();
			// Expression property with a default of 2.0 and the travel-rate unit type; it is not
			// required.
			ExpressionProperty pD = new ExpressionProperty("InitialDesiredSpeed");
			pD.DisplayName = ResourceStrings.AgentInitialDesiredSpeedDisplayName();
			pD.Description = ResourceStrings.AgentInitialDesiredSpeedDescription();
			pD.CategoryName = ResourceStrings.CategoryName_TravelLogic;
			pD.DefaultString = "2.0";
			pD.RequiredValue = false;
			pD.SetUnitType(NumericProperty.NumericPropertyUnitType.TravelRate);
			pD.SetDefaultUnitSubType(1);
			// Integer properties: the initial count defaults to 0 and the limit to 2500.
			NumericProperty ts = new NumericProperty("InitialNumberInSystem", NumericDataType.Integer);
			ts.DisplayName = ResourceStrings.AgentInitialNumberInSystemDisplayName();
			ts.Description = ResourceStrings.AgentInitialNumberInSystemDescription();
			ts.CategoryName = ResourceStrings.CategoryName_Population;
			ts.DefaultString = "0";
			ts.RequiredValue = false;
			NumericProperty ts2 = new NumericProperty("MaximumNumberInSystemLimit", NumericDataType.Integer);
			ts2.DisplayName = ResourceStrings.AgentMaximumNumberInSystemLimitDisplayName();
			ts2.Description = ResourceStrings.AgentMaximumNumberInSystemLimitDescription();
			ts2.CategoryName = ResourceStrings.CategoryName_Population;
			ts2.DefaultString = "2500";
			ts2.RequiredValue = false;
			BooleanPropertyDefinition wI = new BooleanPropertyDefinition("Destroyable");
			wI.DisplayName = ResourceStrings.AgentDestroyableDisplayName();
			wI.Description = ResourceStrings.AgentDestroyableDescription();
			wI.CategoryName = ResourceStrings.CategoryName_Population;
			wI.DefaultString = "True";
			wI.RequiredValue = false;
			GetRootPropertyGroup().Add(pD);
			GetRootPropertyGroup().Add(ts);
			GetRootPropertyGroup().Add(ts2);
			GetRootPropertyGroup().Add(wI);
			// Hides the inherited ParentCostCenter on this definition's root group and rewords the
			// two inherited cost descriptions.
			GetRootPropertyGroup().FindProperty("ParentCostCenter", FactoryFlag.Flag0).SetLocalVisible(false, GetRootPropertyGroup());
			GetRootPropertyGroup().FindProperty("InitialCost", FactoryFlag.Flag0).Description = ResourceStrings.AgentInitialCostDescription();
			GetRootPropertyGroup().FindProperty("InitialCostRate", FactoryFlag.Flag0).Description = ResourceStrings.AgentInitialCostRateDescription();
			// Run-time states: Movement starts at 0.0 with a distance unit and DesiredSpeed starts
			// at 1.0 with a travel-rate unit.
			PoseObject movementClassDefinition = new PoseObject("Movement", false, false);
			movementClassDefinition.CurrentValue = 0.0;
			movementClassDefinition.Description = ResourceStrings.AgentMovementDescription();
			movementClassDefinition.SetUnitType(UnitType.Distance);
			StateVariableDefinition processStateClassDefinition = new StateVariableDefinition("DesiredSpeed", false, false);
			processStateClassDefinition.CurrentValue = 1.0;
			processStateClassDefinition.Description = ResourceStrings.AgentDesiredSpeedDescription();
			processStateClassDefinition.SetUnitType(UnitType.TravelRate);
			GetStates().AppendState(movementClassDefinition);
			GetStates().AppendState(processStateClassDefinition);
			EventDefinition eventDefinition = new EventDefinition("Destroyed", false);
			eventDefinition.Description = ResourceStrings.AgentDestroyedEventDescription();
			GetEvents().AddEvent(eventDefinition);
			// Called last, after properties, states and the event are in place.
			DefineObjectClassElements(ObjectClass.Agent);
		}

		/// <summary>
		/// Every instance made through this constructor gets the agent description, and
		/// ResourceLogic is turned off.
		/// </summary>
		protected NestedCollection(string definitionName, ModelSession modelObject, Guid guid, ServiceContainer appContext)
			: base(definitionName, modelObject, guid, appContext)
		{
			SetDescription(ResourceStrings.AgentDescription());
			ResourceLogic = false;
		}

		private NestedCollection(ModelSession modelObject, ServiceContainer appContext)
			: this(DefinitionName, modelObject, DefinitionGuid, appContext)
		{
		}

		/// <summary>
		/// Returns a new definition each call, unlike GetOrAddDefinition, which works through a
		/// container slot.
		/// </summary>
		public override Storage.ObjectDefinition CreateNewBaseClassDefinition()
		{
			return CreateWithContext(Context);
		}

		public static NestedCollection CreateWithContext(ServiceContainer appContext)
		{
			return new NestedCollection((ModelSession)null, appContext);
		}

		public static NestedCollection GetOrAddDefinition(ServiceContainer appContext)
		{
			// Uses DefinitionFactory for Slot21 of the container. CanShowInEventNameLists relies
			// on comparing against this result by identity.
			return appContext.GetOrCreateSlot<NestedCollection>(ServiceContainer.ServiceSlot.Slot21, DefinitionFactory);
		}

		public NestedCollection(string name, ModelSession modelObject, Storage.ObjectDefinition parentClass, ServiceContainer appContext = null)
			: base(name, modelObject, parentClass, appContext)
		{
		}

		/// <summary>
		/// The implicit base class is whatever ObjectDefinition.GetDefinition returns for the same
		/// Context.
		/// </summary>
		protected override Storage.ObjectDefinition ImplicitBaseClassCore => ObjectDefinition.GetDefinition(Context);

		public override ObjectInstance CreateInstance(string instanceName)
		{
			// Every instance is an ElementBase with private scope, whatever the caller wants.
			return new ElementBase(this, instanceName, ElementScope.Private);
		}

		public override void GetInterfaceProcessInformation(ICollection<INamedIndexed> collection)
		{
			base.GetInterfaceProcessInformation(collection);
			// Adds the AgentInterfaceProcess entries under the Agent class after the inherited
			// ones.
			base.AddProcessInfos(collection, typeof(AgentInterfaceProcess), ObjectClass.Agent);
		}

		protected override bool ShowCreatedDestroyingProcesses => true;

		public override bool IsValidObjectType(ValidObjectType type)
		{
			if (type == ValidObjectType.Agent)
			{
				return true;
			}

			return base.IsValidObjectType(type);
		}

		/// <summary>
		/// The setter does nothing when the value is unchanged, so handlers run only on a real
		/// change, with this and EventArgs.Empty.
		/// </summary>
		public override bool SupportsFacilityView
		{
			get
			{
				return supportsFacilityView;
			}

			set
			{
				if (supportsFacilityView != value)
				{
					supportsFacilityView = value;
					supportsFacilityViewChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Lock-free add: reads the current delegate, combines it with the new handler, and stores
		/// the result only if the field still holds what was read. If another thread changed the
		/// field meanwhile, CompareExchange returns the newer value and the loop retries with it.
		/// </summary>
		public void AddSupportsFacilityViewChangedHandler(EventHandler value)
		{
			EventHandler eventHandler = supportsFacilityViewChanged;
			EventHandler eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
				eventHandler = System.Threading.Interlocked.CompareExchange(ref supportsFacilityViewChanged, value2, eventHandler2);
			}
			while ((object)eventHandler != eventHandler2);
		}

		/// <summary>
		/// Same retry loop as the add, using Delegate.Remove; removing a handler that is not in the
		/// list leaves the delegate as it was.
		/// </summary>
		public void RemoveSupportsFacilityViewChangedHandler(EventHandler value)
		{
			EventHandler eventHandler = supportsFacilityViewChanged;
			EventHandler eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
				eventHandler = System.Threading.Interlocked.CompareExchange(ref supportsFacilityViewChanged, value2, eventHandler2);
			}
			while ((object)eventHandler != eventHandler2);
		}

		public override bool CanShowInEventNameLists(EventDefinition eventDefinition)
		{
			// The shared definition from GetOrAddDefinition never shows its events in name lists;
			// other NestedCollection definitions defer to the base.
			if (this == GetOrAddDefinition(Context))
			{
				return false;
			}

			return base.CanShowInEventNameLists(eventDefinition);
		}

		/// <summary>
		/// Each static method below is exposed to expressions under the name in its attribute, not
		/// its C# name. The first argument is always cast to PopulationAgent, so these functions
		/// assume they are evaluated on agent run spaces.
		/// </summary>
		[ElementFunction("TimeCreated", UnitType = UnitType.Time)]
		public static double GetEntityType(ElementRunSpace _, ExecutionContext context)
		{
			return ((ObjectRunSpace)(PopulationAgent)(object)_).CreationTime();
		}

		[ElementFunction("TimeInSystem", UnitType = UnitType.Time)]
		public static double GetCurrentNode(ElementRunSpace _, ExecutionContext context)
		{
			PopulationAgent xw = (PopulationAgent)(object)_;
			// Elapsed time since creation: an agent created at 2.5 and read at 4.0 gives 1.5.
			return xw.GetModelContext().CurrentHours() - ((ObjectRunSpace)xw).CreationTime();
		}

		[ElementFunction("TotalDistanceTraveled", UnitType = UnitType.Distance)]
		public static double GetPreviousNode(ElementRunSpace _, ExecutionContext context)
		{
			return ((PopulationAgent)(object)_).ShouldReportStatistics().Velocity();
		}

		[FunctionNamespace("Population", 26)]
		[ElementFunction("Population.NumberInSystem", IsPopulationFunction = true)]
		public static double GetDestinationNode(ElementRunSpace _, ExecutionContext context)
		{
			// Population-wide figures come from the object returned by GetDisplayPath(), which
			// several agents share, so every member reports the same values.
			return ((PopulationAgent)(object)_).GetDisplayPath().ObjectCount();
		}

		[ElementFunction("Population.NumberInSystem.Minimum", IsPopulationFunction = true, IsStatisticFunction = true)]
		public static double GetCurrentRoutingGroup(ElementRunSpace _, ExecutionContext context)
		{
			return ((PopulationAgent)(object)_).GetDisplayPath().MinContent();
		}

		[ElementFunction("Population.NumberInSystem.Maximum", IsPopulationFunction = true, IsStatisticFunction = true)]
		public static double GetCurrentLink(ElementRunSpace _, ExecutionContext context)
		{
			return ((PopulationAgent)(object)_).GetDisplayPath().MaxContent();
		}

		[ElementFunction("Population.NumberInSystem.Average", IsPopulationFunction = true, IsStatisticFunction = true)]
		public static double GetTrailingLink(ElementRunSpace _, ExecutionContext context)
		{
			return ((PopulationAgent)(object)_).GetDisplayPath().AverageContent();
		}

		[FunctionNamespace("Population.TimeInSystem", 45)]
		[ElementFunction("Population.TimeInSystem.Minimum", IsPopulationFunction = true, IsStatisticFunction = true, UnitType = UnitType.Time)]
		public static double GetCurrentConnectorLink(ElementRunSpace _, ExecutionContext context)
		{
			return ((PopulationAgent)(object)_).GetDisplayPath().MinTimeInSystem();
		}

		[ElementFunction("Population.TimeInSystem.Maximum", IsPopulationFunction = true, IsStatisticFunction = true, UnitType = UnitType.Time)]
		public static double GetLastLinkUsed(ElementRunSpace _, ExecutionContext context)
		{
			return ((PopulationAgent)(object)_).GetDisplayPath().MaxTimeInSystem();
		}

		[ElementFunction("Population.TimeInSystem.Average", IsPopulationFunction = true, IsStatisticFunction = true, UnitType = UnitType.Time)]
		public static double GetNextEntityAheadOnLink(ElementRunSpace _, ExecutionContext context)
		{
			return ((PopulationAgent)(object)_).GetDisplayPath().AverageTimeInSystem();
		}

		[ElementFunction("Population.TimeInSystem.NumberObservations", IsPopulationFunction = true, IsStatisticFunction = true)]
		public static double GetNextEntityBehindOnLink(ElementRunSpace _, ExecutionContext context)
		{
			return ((PopulationAgent)(object)_).GetDisplayPath().TimedCount();
		}

		[FunctionNamespace("Population.CostPerItem", 45)]
		[ElementFunction("Population.CostPerItem.Average", IsPopulationFunction = true, IsStatisticFunction = true, UnitType = UnitType.Money)]
		public static double GetCurrentStation(ElementRunSpace _, ExecutionContext context)
		{
			return ((PopulationAgent)(object)_).GetDisplayPath().AverageCost();
		}

		[ElementFunction("Population.CostPerItem.Minimum", IsPopulationFunction = true, IsStatisticFunction = true, UnitType = UnitType.Money)]
		public static double IsParked(ElementRunSpace _, ExecutionContext context)
		{
			return ((PopulationAgent)(object)_).GetDisplayPath().MinCost();
		}

		[ElementFunction("Population.CostPerItem.Maximum", IsPopulationFunction = true, IsStatisticFunction = true, UnitType = UnitType.Money)]
		public static double IsBatchMember(ElementRunSpace _, ExecutionContext context)
		{
			return ((PopulationAgent)(object)_).GetDisplayPath().MaxCost();
		}

		[ElementFunction("Population.CostPerItem.NumberObservations", IsPopulationFunction = true, IsStatisticFunction = true)]
		public static double GetBatchParent(ElementRunSpace _, ExecutionContext context)
		{
			return ((PopulationAgent)(object)_).GetDisplayPath().CostCount();
		}

		[ElementFunction("Population.NumberCreated", IsPopulationFunction = true, IsStatisticFunction = true)]
		public static double GetReservedTransporter(ElementRunSpace _, ExecutionContext context)
		{
			return ((PopulationAgent)(object)_).GetDisplayPath().TotalEntered();
		}

		[ElementFunction("Population.NumberDestroyed", IsPopulationFunction = true, IsStatisticFunction = true)]
		public static double IsRiding(ElementRunSpace _, ExecutionContext context)
		{
			return ((PopulationAgent)(object)_).GetDisplayPath().TotalExited();
		}

		[FunctionNamespace("Population.Capacity", 42)]
		[ElementFunction("Population.Capacity", IsResourceFunction = true, IsPopulationFunction = true)]
		public static double IsTravelingInReverse(ElementRunSpace _, ExecutionContext context)
		{
			PopulationAgent xw = (PopulationAgent)(object)_;
			if (xw.ResourceState() == null)
			{
				return 0.0;
			}

			return xw.GetDisplayPath().TotalValue();
		}

		[ElementFunction("Population.Capacity.Average", IsResourceFunction = true, IsPopulationFunction = true, IsStatisticFunction = true)]
		public static double GetCurrentTransporter(ElementRunSpace _, ExecutionContext context)
		{
			PopulationAgent xw = (PopulationAgent)(object)_;
			if (xw.ResourceState() == null)
			{
				return 0.0;
			}

			return xw.GetDisplayPath().AverageValue();
		}

		[ElementFunction("Population.Capacity.Minimum", IsResourceFunction = true, IsPopulationFunction = true, IsStatisticFunction = true)]
		public static double GetPlannedLinkCount(ElementRunSpace _, ExecutionContext context)
		{
			PopulationAgent xw = (PopulationAgent)(object)_;
			if (xw.ResourceState() == null)
			{
				return 0.0;
			}

			return xw.GetDisplayPath().MinValue();
		}

		[ElementFunction("Population.Capacity.Maximum", IsResourceFunction = true, IsPopulationFunction = true, IsStatisticFunction = true)]
		public static double GetFirstPlannedLink(ElementRunSpace _, ExecutionContext context)
		{
			PopulationAgent xw = (PopulationAgent)(object)_;
			if (xw.ResourceState() == null)
			{
				return 0.0;
			}

			return xw.GetDisplayPath().MaxValue();
		}

		[ElementFunction("Population.Capacity.Allocated", IsResourceFunction = true, IsPopulationFunction = true)]
		public static double GetLastPlannedLink(ElementRunSpace _, ExecutionContext context)
		{
			PopulationAgent xw = (PopulationAgent)(object)_;
			if (xw.ResourceState() == null)
			{
				return 0.0;
			}

			return xw.GetDisplayPath().ValueReleased();
		}

		[ElementFunction("Population.Capacity.Allocated.Average", IsResourceFunction = true, IsPopulationFunction = true, IsStatisticFunction = true)]
		public static double GetCurrentJobStep(ElementRunSpace _, ExecutionContext context)
		{
			PopulationAgent xw = (PopulationAgent)(object)_;
			if (xw.ResourceState() == null)
			{
				return 0.0;
			}

			return xw.GetDisplayPath().AverageSpan();
		}

		[ElementFunction("Population.Capacity.Allocated.Minimum", IsResourceFunction = true, IsPopulationFunction = true, IsStatisticFunction = true)]
		public static double GetJobStepCount(ElementRunSpace _, ExecutionContext context)
		{
			PopulationAgent xw = (PopulationAgent)(object)_;
			if (xw.ResourceState() == null)
			{
				return 0.0;
			}

			return xw.GetDisplayPath().MinSpan();
		}

		[ElementFunction("Population.Capacity.Allocated.Maximum", IsResourceFunction = true, IsPopulationFunction = true, IsStatisticFunction = true)]
		public static double GetRemainingJobStepCount(ElementRunSpace _, ExecutionContext context)
		{
			PopulationAgent xw = (PopulationAgent)(object)_;
			if (xw.ResourceState() == null)
			{
				return 0.0;
			}

			return xw.GetDisplayPath().MaxSpan();
		}

		[ElementFunction("Population.Capacity.Allocated.Total", IsResourceFunction = true, IsPopulationFunction = true, IsStatisticFunction = true)]
		public static double GetExpectedOperationTimeRemaining(ElementRunSpace _, ExecutionContext context)
		{
			PopulationAgent xw = (PopulationAgent)(object)_;
			if (xw.ResourceState() == null)
			{
				return 0.0;
			}

			return xw.GetDisplayPath().SpanAccumulated();
		}

		[ElementFunction("Population.Capacity.Remaining", IsResourceFunction = true, IsPopulationFunction = true)]
		public static double GetDestinationNodeCount(ElementRunSpace _, ExecutionContext context)
		{
			PopulationAgent xw = (PopulationAgent)(object)_;
			if (xw.ResourceState() == null)
			{
				return 0.0;
			}

			return xw.GetDisplayPath().NetValue();
		}

		[ElementFunction("Population.Capacity.Utilized", IsResourceFunction = true, IsPopulationFunction = true)]
		public static double GetDestinationNodeItemCount(ElementRunSpace _, ExecutionContext context)
		{
			PopulationAgent xw = (PopulationAgent)(object)_;
			if (xw.ResourceState() == null)
			{
				return 0.0;
			}

			return xw.GetDisplayPath().TimeReleased();
		}

		[ElementFunction("Population.Capacity.Utilized.Average", IsResourceFunction = true, IsPopulationFunction = true, IsStatisticFunction = true)]
		public static double GetFirstDestinationNode(ElementRunSpace _, ExecutionContext context)
		{
			PopulationAgent xw = (PopulationAgent)(object)_;
			if (xw.ResourceState() == null)
			{
				return 0.0;
			}

			return xw.GetDisplayPath().AverageOutput();
		}

		[ElementFunction("Population.Capacity.Utilized.Minimum", IsResourceFunction = true, IsPopulationFunction = true, IsStatisticFunction = true)]
		public static double GetLastDestinationNode(ElementRunSpace _, ExecutionContext context)
		{
			PopulationAgent xw = (PopulationAgent)(object)_;
			if (xw.ResourceState() == null)
			{
				return 0.0;
			}

			return xw.GetDisplayPath().MinOutput();
		}

		[ElementFunction("Population.Capacity.Utilized.Maximum", IsResourceFunction = true, IsPopulationFunction = true, IsStatisticFunction = true)]
		public static double GetDueDate(ElementRunSpace _, ExecutionContext context)
		{
			PopulationAgent xw = (PopulationAgent)(object)_;
			if (xw.ResourceState() == null)
			{
				return 0.0;
			}

			return xw.GetDisplayPath().MaxOutput();
		}

		[ElementFunction("Population.Capacity.ScheduledUtilization", IsResourceFunction = true, IsPopulationFunction = true, IsStatisticFunction = true)]
		public static double GetModifiedDueDate(ElementRunSpace _, ExecutionContext context)
		{
			PopulationAgent xw = (PopulationAgent)(object)_;
			if (xw.ResourceState() == null)
			{
				return 0.0;
			}

			return xw.GetDisplayPath().UtilizationPercent();
		}

		[ElementFunction("Population.Index")]
		public static double GetCriticalRatio(ElementRunSpace _, ExecutionContext context)
		{
			// Adds 1 to the value from GetNameWithDisplay(), so a raw 0 is reported as index 1;
			// MemberIndex forwards here.
			return ((PopulationAgent)(object)_).GetNameWithDisplay() + 1;
		}

		[ElementFunction("Population.FirstItem", IsPopulationFunction = true, ElementReferenceReturnType = typeof(NestedCollection))]
		public static ExpressionValue GetSlackTime(ElementRunSpace _, ExecutionContext context)
		{
			PopulationAgent xw = (PopulationAgent)(object)_;
			// An empty population yields ExpressionValue.ElementValue instead of an element;
			// LastItem does the same.
			if (xw.GetDisplayPath().Agents.Count > 0)
			{
				return (ElementRunSpace)xw.GetDisplayPath().Agents[0];
			}

			return ExpressionValue.ElementValue;
		}

		[ElementFunction("Population.LastItem", IsPopulationFunction = true, ElementReferenceReturnType = typeof(NestedCollection))]
		public static ExpressionValue GetSlackTimePerOperation(ElementRunSpace _, ExecutionContext context)
		{
			PopulationAgent xw = (PopulationAgent)(object)_;
			if (xw.GetDisplayPath().Agents.Count > 0)
			{
				return (ElementRunSpace)xw.GetDisplayPath().Agents[xw.GetDisplayPath().Agents.Count - 1];
			}

			return ExpressionValue.ElementValue;
		}

		[ElementFunction("Population.ItemAtIndex", new string[] { "index" }, IsPopulationFunction = true, ElementReferenceReturnType = typeof(NestedCollection))]
		public static ExpressionValue GetPlannedLinkAtIndex(ElementRunSpace _, ExecutionContext context, ExpressionValue[] index)
		{
			PopulationAgent xw = (PopulationAgent)(object)_;
			// The double is truncated by the cast, so 2.9 becomes 2. The index is 1-based: with 3
			// agents, 1 to 3 map to Agents[0] to Agents[2], and 0 or 4 are out of range.
			int num = (int)index[0].GetNumber();
			if (xw.GetDisplayPath().Agents.Count < num || num < 1)
			{
				// Out of range throws only when the run context asks for it; otherwise the result
				// is ExpressionValue.ElementValue.
				if (((ElementRunSpace)xw).GetRunContext().ThrowErrorIfIndexOutOfRangeWhenEvaluatingAnItemAtIndexFunction())
				{
					throw new ReportFailedException(string.Format(ResourceStrings.ErrorRuntimeReferenceIndexOutOfRangeException(), "Population.ItemAtIndex"));
				}

				return ExpressionValue.ElementValue;
			}

			return (ElementRunSpace)xw.GetDisplayPath().Agents[num - 1];
		}

		[ElementFunction("Population.IndexOfItem", new string[] { "entity" }, IsPopulationFunction = true)]
		public static double GetPlannedLinkIndexOf(ElementRunSpace _, ExecutionContext context, ExpressionValue[] entity)
		{
			PopulationAgent xw = (PopulationAgent)(object)_;
			// An argument that is not a PopulationAgent gives 0. Otherwise the zero-based IndexOf
			// result is shifted by 1 to match the ItemAtIndex numbering.
			if (entity[0].GetElement() is PopulationAgent xw2)
			{
				return xw.GetDisplayPath().Agents.IndexOf(xw2) + 1;
			}

			return 0.0;
		}

		[ElementFunction("Population.Contains", new string[] { "entity" }, IsPopulationFunction = true)]
		public static double PlannedLinkContains(ElementRunSpace _, ExecutionContext context, ExpressionValue[] entity)
		{
			PopulationAgent xw = (PopulationAgent)(object)_;
			// Membership is decided by comparing the two agents' GetDisplayPath() results with ==,
			// not by searching Agents.
			if (entity[0].GetElement() is PopulationAgent xw2 && xw.GetDisplayPath() == xw2.GetDisplayPath())
			{
				return 1.0;
			}

			return 0.0;
		}

		/// <summary>
		/// Old function names. Each forwards to a current implementation, sometimes through another
		/// deprecated wrapper: MinimumNumberInSystem goes through NumberInSystem.Minimum to
		/// GetCurrentRoutingGroup.
		/// </summary>
		[DeprecatedElementFunction("Population.Name", IsPopulationFunction = true)]
		public static ExpressionValue GetNextEntityAheadDistance(ElementRunSpace _, ExecutionContext context)
		{
			return new ExpressionValue(((PopulationAgent)(object)_).GetDisplayPath().Owner().Name);
		}

		[DeprecatedElementFunction("MemberIndex")]
		public static double GetNextEntityBehindDistance(ElementRunSpace _, ExecutionContext context)
		{
			return GetCriticalRatio(_, context);
		}

		[DeprecatedElementFunction("NumberInSystem", IsPopulationFunction = true)]
		public static double IsWaitingResourceAllocation(ElementRunSpace _, ExecutionContext context)
		{
			return GetDestinationNode(_, context);
		}

		[DeprecatedElementFunction("NumberInSystem.Minimum", IsPopulationFunction = true)]
		public static double IsWaitingMaterialAllocation(ElementRunSpace _, ExecutionContext context)
		{
			return GetCurrentRoutingGroup(_, context);
		}

		[DeprecatedElementFunction("NumberInSystem.Maximum", IsPopulationFunction = true)]
		public static double IsWaitingStationEntry(ElementRunSpace _, ExecutionContext context)
		{
			return GetCurrentLink(_, context);
		}

		[DeprecatedElementFunction("NumberInSystem.Average", IsPopulationFunction = true)]
		public static double IsWaitingLinkEntry(ElementRunSpace _, ExecutionContext context)
		{
			return GetTrailingLink(_, context);
		}

		[DeprecatedElementFunction("TimeInSystem.Minimum", IsPopulationFunction = true, UnitType = UnitType.Time)]
		public static double IsWaitingNodeEntry(ElementRunSpace _, ExecutionContext context)
		{
			return GetCurrentConnectorLink(_, context);
		}

		[DeprecatedElementFunction("TimeInSystem.Maximum", IsPopulationFunction = true, UnitType = UnitType.Time)]
		public static double IsWaitingRidePickup(ElementRunSpace _, ExecutionContext context)
		{
			return GetLastLinkUsed(_, context);
		}

		[DeprecatedElementFunction("TimeInSystem.Average", IsPopulationFunction = true, UnitType = UnitType.Time)]
		public static double IsWaitingRouteRequest(ElementRunSpace _, ExecutionContext context)
		{
			return GetNextEntityAheadOnLink(_, context);
		}

		[DeprecatedElementFunction("NumberCreated", IsPopulationFunction = true)]
		public static double IsWaitingBatchLogicParent(ElementRunSpace _, ExecutionContext context)
		{
			return GetReservedTransporter(_, context);
		}

		[DeprecatedElementFunction("NumberDestroyed", IsPopulationFunction = true)]
		public static double IsWaitingBatchLogicMember(ElementRunSpace _, ExecutionContext context)
		{
			return IsRiding(_, context);
		}

		[DeprecatedElementFunction("MinimumNumberInSystem", IsPopulationFunction = true)]
		public static double GetLastStationBalked(ElementRunSpace _, ExecutionContext context)
		{
			return IsWaitingMaterialAllocation(_, context);
		}

		[DeprecatedElementFunction("AverageNumberInSystem", IsPopulationFunction = true)]
		public static double GetLastStationReneged(ElementRunSpace _, ExecutionContext context)
		{
			return IsWaitingLinkEntry(_, context);
		}

		[DeprecatedElementFunction("MinimumTimeInSystem", IsPopulationFunction = true)]
		public static double GetStockRequiredQuantity(ElementRunSpace _, ExecutionContext context)
		{
			return IsWaitingNodeEntry(_, context);
		}

		[DeprecatedElementFunction("MaximumTimeInSystem", IsPopulationFunction = true)]
		public static double GetUnreservedStockQuantity(ElementRunSpace _, ExecutionContext context)
		{
			return IsWaitingRidePickup(_, context);
		}

		[DeprecatedElementFunction("AverageTimeInSystem", IsPopulationFunction = true)]
		public static double GetReservedStockQuantity(ElementRunSpace _, ExecutionContext context)
		{
			return IsWaitingRouteRequest(_, context);
		}

		[DeprecatedElementFunction("TableRow")]
		public static double GetStockRequirementCount(ElementRunSpace _, ExecutionContext context)
		{
			// TableRow adds 1 to LastCount() of the agent's tableRowReferences; TableRowCount
			// returns LastSize() unchanged.
			return ((PopulationAgent)(object)_).tableRowReferences.LastCount() + 1;
		}

		[DeprecatedElementFunction("TableRowCount")]
		public static double GetFirstStockRequirement(ElementRunSpace _, ExecutionContext context)
		{
			return ((PopulationAgent)(object)_).tableRowReferences.LastSize();
		}

		protected override void WriteAttributesToXml(System.Xml.XmlWriter writer, ItemsDocumentWriter context)
		{
			base.WriteAttributesToXml(writer, context);
			// The attribute is written only when the flag is true.
			XmlFormatter.WriteBoolAttributeIfTrue(writer, "SupportsFacilityView", supportsFacilityView);
		}

		protected override void ReadAttributesFromXml(System.Xml.XmlReader reader, XmlReadContext context)
		{
			base.ReadAttributesFromXml(reader, context);
			XmlFormatter.ReadBoolAttribute(reader, "SupportsFacilityView", delegate (bool v)
			{
				// Sets the field rather than the property, so loading never raises the
				// SupportsFacilityView change event.
				supportsFacilityView = v;
			});
		}

		public override PropertyDefinition GetPropertyForLoad(string propertyName, XmlReadContext context)
		{
			// For file versions below 134, a property named MaximumNumberInSystem, matched
			// ignoring case, loads into MaximumNumberInSystemLimit. Newer files and other names go
			// to the base lookup.
			if (context.GetFileVersion() < 134 && StringExtensions.IsSameIgnoreCaseAlt(propertyName, "MaximumNumberInSystem"))
			{
				return GetRootPropertyGroup().FindProperty("MaximumNumberInSystemLimit", FactoryFlag.Flag0);
			}

			return base.GetPropertyForLoad(propertyName, context);
		}
	}
}

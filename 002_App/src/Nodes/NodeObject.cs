using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using Dorvetec.DorvetecEnums;
using App.Experiments;
using AllocationModel;
using Bindings;
using Calendars;
using ComponentExtensions;
using Constraints;
using Definitions;
using Expressions2;
using Localization;
using LogExpressions;
using ModelElements;
using Properties2;
using PropertyGrid;
using PropertyGrid2;
using Scheduling;
using Storage;
using Textures;
using Xml;
using ElementRunSpace = LogExpressions.ElementRunSpace;
using ExecutionContext = Calendars.ExecutionContext;
using EnumProperty = Storage.EnumProperty;

namespace Nodes
{
	/// <summary>
	/// Node Definition.
	/// </summary>
	internal class NodeObject : FixedObjectDefinition
	{
		/// <summary>
		/// No Destination
		/// </summary>
		public static readonly string NoDestination = "No Destination";

		/// <summary>
		/// Identifier of the node definition.
		/// </summary>
		public static readonly Guid NodeTypeId = new Guid("{26D12E69-5EEB-4220-89B2-9E6FC7331093}");

		/// <summary>
		/// Name of the node definition.
		/// </summary>
		public static readonly string NodeName = "Node";

		/// <summary>
		/// The factory builds the definition with no session, using the fixed name and type id.
		/// </summary>
		private static readonly Func<ServiceContainer, NodeObject> Factory = context => new NodeObject(null, context);

		/// <summary>
		/// The default display color for a node.
		/// </summary>
		public static readonly Color DefaultColor = Color.FromArgb(128, 0, 0); // brown

		/// <summary>
		/// The default display shape for a node.
		/// </summary>
		public static readonly Dorvetec.Containers.NodeShapeType DefaultShapeType = Dorvetec.Containers.NodeShapeType.Diamond;

		/// <summary>
		/// EventHandler used to notify the rest of the runtime when a color or shape changes.
		/// </summary>
		private EventHandler appearanceChanged;

		/// <summary>
		/// The drawing color for a node.
		/// </summary>
		private Color color = DefaultColor;

		/// <summary>
		/// Shape used to display this type of node.
		/// </summary>
		private Dorvetec.Containers.NodeShapeType shapeType = DefaultShapeType;

		#region Definition class overrides

		/// <summary>
		/// Identifies the associated object class.
		/// </summary>
		public override Dorvetec.ObjectClass MyObjectClass => Dorvetec.ObjectClass.Node;

		/// <summary>
		/// Defines the schema (properties, states, elements...). 
		/// </summary>
		protected override void DefineSchema()
		{
			base.DefineSchema();

			#region Properties

			// InitialCapacity property
			ExpressionProperty capacityProperty = new ExpressionProperty("InitialTravelerCapacity");
			capacityProperty.DisplayName = ResourceStrings.NodeInitialTravelerCapacityDisplayName();
			capacityProperty.Description = ResourceStrings.NodeInitialTravelerCapacityDescription();
			capacityProperty.CategoryName = ResourceStrings.CategoryDetailedCapacity();
			// The default capacity is unlimited.
			capacityProperty.DefaultString = "Infinity";

			// EntryRankingRule property
			EnumProperty entryRankingRuleProperty = new EnumProperty("EntryRankingRule", typeof(QueueRanking));
			entryRankingRuleProperty.DisplayName = ResourceStrings.NodeEntryRankingRuleDisplayName();
			entryRankingRuleProperty.Description = ResourceStrings.NodeEntryRankingRuleDescription();
			entryRankingRuleProperty.CategoryName = ResourceStrings.CategoryDetailedCapacity();
			entryRankingRuleProperty.DefaultString = "First In First Out";
			entryRankingRuleProperty.SetValueDisplayNames(new string[] { "First In First Out", "Last In First Out", "Smallest Value First", "Largest Value First" });

			// EntryRankingExpression property
			ExpressionProperty entryRankingExpressionProperty = new ExpressionProperty("EntryRankingExpression");
			entryRankingExpressionProperty.DisplayName = ResourceStrings.NodeEntryRankingExpressionDisplayName();
			entryRankingExpressionProperty.Description = ResourceStrings.NodeEntryRankingExpressionDescription();
			entryRankingExpressionProperty.CategoryName = ResourceStrings.CategoryDetailedCapacity();
			// The ranking expression sits under the ranking rule in the grid. It is shown only
			// while the rule's numeric value is greater than 1.
			entryRankingExpressionProperty.ParentProperty = entryRankingRuleProperty;
			entryRankingExpressionProperty.DefaultString = "Entity.Priority";
			entryRankingExpressionProperty.SwitchProperty = entryRankingRuleProperty;
			entryRankingExpressionProperty.SwitchNumericCondition = SwitchNumericConditions.GreaterThan;
			entryRankingExpressionProperty.SetSwitchValue(1.0);

			// EntryExemptionCondition property
			ExpressionProperty entryExemptionConditionProperty = new ExpressionProperty("EntryExemptionCondition");
			entryExemptionConditionProperty.DisplayName = ResourceStrings.NodeEntryExemptionConditionDisplayName();
			entryExemptionConditionProperty.Description = ResourceStrings.NodeEntryExemptionConditionDescription();
			entryExemptionConditionProperty.CategoryName = ResourceStrings.CategoryDetailedCapacity();
			// The empty default is accepted because the condition is marked not required.
			entryExemptionConditionProperty.DefaultString = string.Empty;
			entryExemptionConditionProperty.RequiredValue = false;

			// Output flow strategy
			EnumProperty outputFlowStrategyProperty = new EnumProperty("OutputFlowControlMode", typeof(NodeOutputFlowStrategy));
			outputFlowStrategyProperty.DisplayName = ResourceStrings.NodeOutputFlowControlModeDisplayName();
			outputFlowStrategyProperty.Description = ResourceStrings.NodeOutputFlowControlModeDescription();
			outputFlowStrategyProperty.CategoryName = ResourceStrings.CategoryFlowControl();
			outputFlowStrategyProperty.DefaultString = "Single Flow (No Splitting)";
			outputFlowStrategyProperty.SetValueDisplayNames(new string[] { "Single Flow (No Splitting)", "Split Flow" });

			EnumProperty outputFlowSplitAllocationRuleProperty = new EnumProperty("FlowSplitAllocationRule", typeof(NodeSplitAllocationRule));
			outputFlowSplitAllocationRuleProperty.DisplayName = ResourceStrings.NodeFlowSplitAllocationRuleDisplayName();
			outputFlowSplitAllocationRuleProperty.Description = ResourceStrings.NodeFlowSplitAllocationRuleDescription();
			outputFlowSplitAllocationRuleProperty.CategoryName = ResourceStrings.CategoryFlowControl();
			outputFlowSplitAllocationRuleProperty.DefaultString = "Evenly If Possible";
			outputFlowSplitAllocationRuleProperty.SetValueDisplayNames(new string[] { "Evenly If Possible", "Preferred Order By Link Weight",
									"Proportional Based On Link Weights", "Proportional Based On Link Weights If Possible" });
			// The split allocation rule is switched on only while the output flow mode's numeric
			// value equals 1.
			outputFlowSplitAllocationRuleProperty.SwitchProperty = outputFlowStrategyProperty;
			outputFlowSplitAllocationRuleProperty.SwitchNumericCondition = SwitchNumericConditions.Equal;
			outputFlowSplitAllocationRuleProperty.SetSwitchValue(1.0);

			// Advanced routing properties
			EnumProperty outboundTravelModeProperty = new EnumProperty("OutboundTravelMode", typeof(NodeOutboundTravelMode));
			outboundTravelModeProperty.DisplayName = ResourceStrings.NodeOutboundTravelModeDisplayName();
			outboundTravelModeProperty.Description = ResourceStrings.NodeOutboundTravelModeDescription();
			outboundTravelModeProperty.CategoryName = ResourceStrings.CategoryName_RoutingLogic;
			outboundTravelModeProperty.DefaultString = "Continue";
			outboundTravelModeProperty.SetValueDisplayNames(new string[] { "Continue", "Free Space Only", "Network Only", "Network If Possible" });

			EnumProperty outboundLinkPreferenceProperty = new EnumProperty("OutboundLinkPreference", typeof(LinkSelectionPreference));
			outboundLinkPreferenceProperty.DisplayName = ResourceStrings.NodeOutboundLinkPreferenceDisplayName();
			outboundLinkPreferenceProperty.Description = ResourceStrings.NodeOutboundLinkPreferenceDescription();
			outboundLinkPreferenceProperty.CategoryName = ResourceStrings.CategoryName_RoutingLogic;
			outboundLinkPreferenceProperty.DefaultString = LinkSelectionPreference.Free.ToString();
			// This mask is in the same order as the enum values. It blocks the first value and
			// allows the other three.
			outboundLinkPreferenceProperty.SetAllowedValues(new bool[] { false, true, true, true });
			// The link preference is shown only while the travel mode's numeric value is not 1.
			outboundLinkPreferenceProperty.SwitchProperty = outboundTravelModeProperty;
			outboundLinkPreferenceProperty.SwitchNumericCondition = SwitchNumericConditions.NotEqual;
			outboundLinkPreferenceProperty.SetSwitchValue(1.0);

			// Outbound link rule
			EnumProperty outboundLinkRuleProperty = new EnumProperty("OutboundLinkRule", typeof(LinkSelectionRule));
			outboundLinkRuleProperty.DisplayName = ResourceStrings.NodeOutboundLinkRuleDisplayName();
			outboundLinkRuleProperty.Description = ResourceStrings.NodeOutboundLinkRuleDescription();
			outboundLinkRuleProperty.CategoryName = ResourceStrings.CategoryName_RoutingLogic;
			outboundLinkRuleProperty.DefaultString = "Shortest Path";
			outboundLinkRuleProperty.SetValueDisplayNames(new string[] { "Shortest Path", "By Link Weight" });
			outboundLinkRuleProperty.SwitchProperty = outboundLinkPreferenceProperty;
			outboundLinkRuleProperty.SwitchNumericCondition = SwitchNumericConditions.Equal;
			// The link rule is shown only while the preference equals one of the listed values.
			outboundLinkRuleProperty.SwitchValues = $"{LinkSelectionPreference.Distance}," +
							 $"{LinkSelectionPreference.Free}," +
							 $"{LinkSelectionPreference.Network}";

			// Outbound link name
			LinkPropertyDefinition outboundLinkNameProperty = new LinkPropertyDefinition("OutboundLinkName");
			outboundLinkNameProperty.DisplayName = ResourceStrings.NodeOutboundLinkNameDisplayName();
			outboundLinkNameProperty.Description = ResourceStrings.NodeOutboundLinkNameDescription();
			outboundLinkNameProperty.CategoryName = ResourceStrings.CategoryName_RoutingLogic;
			outboundLinkNameProperty.DefaultString = string.Empty;
			// The link name is shown only when the preference equals 3.
			outboundLinkNameProperty.SwitchProperty = outboundLinkPreferenceProperty;
			outboundLinkNameProperty.SwitchNumericCondition = SwitchNumericConditions.Equal;
			outboundLinkNameProperty.SetSwitchValue(3.0);

			// Random number stream for tie breaking
			ExpressionProperty randomNumberStreamProperty = new ExpressionProperty("OutboundLinkRandomNumberStream");
			randomNumberStreamProperty.DisplayName = ResourceStrings.NodeOutboundLinkRandomNumberStreamDisplayName();
			randomNumberStreamProperty.Description = ResourceStrings.NodeOutboundLinkRandomNumberStreamDescription();
			randomNumberStreamProperty.CategoryName = ResourceStrings.CategoryName_AdvancedOptions;
			randomNumberStreamProperty.DefaultString = "0";
			// The tie-breaking stream is shown only when the preference is not 3. This makes it
			// the exact opposite of the link name condition, so at most one of the two is ever
			// visible.
			randomNumberStreamProperty.SwitchProperty = outboundLinkPreferenceProperty;
			randomNumberStreamProperty.SwitchNumericCondition = SwitchNumericConditions.NotEqual;
			randomNumberStreamProperty.SetSwitchValue(3.0);

			// Sequence expected operation time
			ExpressionProperty sequenceExpectedOperationTimeProperty = new ExpressionProperty("SequenceExpectedOperationTime");
			sequenceExpectedOperationTimeProperty.DisplayName = ResourceStrings.NodeSequenceExpectedOperationTimeDisplayName();
			sequenceExpectedOperationTimeProperty.Description = ResourceStrings.NodeSequenceExpectedOperationTimeDescription();
			sequenceExpectedOperationTimeProperty.CategoryName = ResourceStrings.CategoryName_AdvancedOptions;
			sequenceExpectedOperationTimeProperty.DefaultString = "0.0";
			// The operation time is a time value, and its default unit is sub-type 0.
			sequenceExpectedOperationTimeProperty.SetUnitType(NumericProperty.NumericPropertyUnitType.Time);
			sequenceExpectedOperationTimeProperty.SetDefaultUnitSubType(0);

			// Add everything we built above
			GetRootPropertyGroup().Add(capacityProperty);
			GetRootPropertyGroup().Add(entryRankingRuleProperty);
			GetRootPropertyGroup().Add(entryRankingExpressionProperty);
			GetRootPropertyGroup().Add(entryExemptionConditionProperty);
			GetRootPropertyGroup().Add(outputFlowStrategyProperty);
			GetRootPropertyGroup().Add(outputFlowSplitAllocationRuleProperty);
			GetRootPropertyGroup().Add(outboundTravelModeProperty);
			GetRootPropertyGroup().Add(outboundLinkPreferenceProperty);
			GetRootPropertyGroup().Add(outboundLinkRuleProperty);
			GetRootPropertyGroup().Add(outboundLinkNameProperty);
			GetRootPropertyGroup().Add(randomNumberStreamProperty);
			GetRootPropertyGroup().Add(sequenceExpectedOperationTimeProperty);

			// Hide these
			outputFlowStrategyProperty.SetLocalVisible(false, GetRootPropertyGroup());
			outputFlowSplitAllocationRuleProperty.SetLocalVisible(false, GetRootPropertyGroup());
			#endregion

			#region States
			Definitions.QueueStateDefinition<TransporterPickupRequest> ridePickupQueueStateDefinition = new Definitions.QueueStateDefinition<TransporterPickupRequest>("RidePickupQueue", Dorvetec.Containers.QueueStateType.NodeRidePickupQueue);
			ridePickupQueueStateDefinition.Description = ResourceStrings.NodeRidePickupQueueDescription();
			Definitions.QueueStateDefinition<NodeTransferEntry> entryQueueStateDefinition = new Definitions.QueueStateDefinition<NodeTransferEntry>("EntryQueue", Dorvetec.Containers.QueueStateType.NodeEntryQueue);
			entryQueueStateDefinition.Description = ResourceStrings.NodeEntryQueueDescription();
			// Only the entry queue allows items to be removed; the ride pickup queue keeps the
			// default.
			entryQueueStateDefinition.CanRemove = true;

			// Current traveler capacity is kept as an integer state.
			StateVariableDefinition currentTravelerCapacityStateDefinition = new StateVariableDefinition("CurrentTravelerCapacity", false, false, NumericDataType.Integer);
			currentTravelerCapacityStateDefinition.Description = ResourceStrings.NodeCurrentTravelerCapacityDescription();

			GetStates().AppendState(ridePickupQueueStateDefinition);
			GetStates().AppendState(entryQueueStateDefinition);
			GetStates().AppendState(currentTravelerCapacityStateDefinition);
			#endregion

			// The object class is set after all properties and states are defined.
			DefineObjectClassElements(Dorvetec.ObjectClass.Node);
		}

		protected NodeObject(string name, ModelSession session, Guid id, ServiceContainer context = null) : base(name, session, id, context)
		{
			SetDescription(ResourceStrings.NodeDescription());
			// Each node definition gets a public parking station, which is switched on at
			// construction.
			StationElement parkingStation = base.AddElement<StationElement>(Definitions.StationDefinition.FindDefinition("ParkingStation", Context), ElementScope.Public);
			parkingStation.Description = ResourceStrings.NodeParkingStationDescription();
			parkingStation.SetBooleanValue(true);
		}

		/// <summary>
		/// This constructor gives the definition its fixed name "Node" and the constant type id.
		/// </summary>
		private NodeObject(ModelSession session, ServiceContainer context) : this(NodeName, session, NodeTypeId, context)
		{
		}

		public NodeObject(string name, ModelSession session, Storage.ObjectDefinition parentClass, ServiceContainer appContext = null) : base(name, session, parentClass, appContext)
		{
		}

		protected override Storage.ObjectDefinition ImplicitBaseClassCore => FixedObjectDefinition.GetOrCreate(Context);

		public override Storage.ObjectDefinition CreateNewBaseClassDefinition()
		{
			return CreateFromContext(Context);
		}

		public static new NodeObject CreateFromContext(ServiceContainer context)
		{
			return new NodeObject(null, context);
		}

		public static new NodeObject GetOrCreate(ServiceContainer context)
		{
			// The definition is cached in Slot19 of the context. Repeated calls with the same
			// context share one instance, and Factory runs only when the slot is empty.
			return context.GetOrCreateSlot<NodeObject>(ServiceContainer.ServiceSlot.Slot19, Factory);
		}

		public override ObjectInstance CreateInstance(string name)
		{
			// Every instance of this definition is a FacilityNode with private scope. The
			// appearance setters depend on this, since they cast each instance to FacilityNode.
			return new FacilityNode(this, name, ElementScope.Private);
		}

		public override void GetInterfaceProcessInformation(ICollection<INamedIndexed> processes)
		{
			base.GetInterfaceProcessInformation(processes);
			AddProcessInfos(processes, typeof(Dorvetec.Containers.NodeInterfaceProcess), Dorvetec.ObjectClass.Node);
		}
		#endregion

		#region Compatibility

		public override bool DefaultRunnable => false;

		public override bool DefaultResourceLogic => false;
		#endregion

		#region Network Extension

		/// <summary>
		/// Get the color used to display this type of node.
		/// </summary>
		/// <returns>The display color for this node.</returns>
		public Color GetNodeColor()
		{
			return color;
		}

		/// <summary>
		/// Set the color used to display this type of node.
		/// </summary>
		/// <param name="value">The display color for this node.</param>
		public void SetNodeColor(Color value)
		{
			// An unchanged value returns early, so instances and listeners are not told of a
			// change that did not happen.
			if (color == value)
				return;

			color = value;

			// Update all Nodes of this type to use the new value.
			if (GetInstances() != null)
				foreach (FacilityNode node in GetInstances())
					node.Parent?.NotifyElementChanged(node);

			appearanceChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Get the shape used to display this type of node.
		/// </summary>
		/// <returns>The display shape for the node.</returns>
		public Dorvetec.Containers.NodeShapeType ShapeType()
		{
			return shapeType;
		}

		/// <summary>
		/// Set the shape used to display this type of node.
		/// </summary>
		/// <param name="value">The display shape for this node.</param>
		public void SetShapeType(Dorvetec.Containers.NodeShapeType value)
		{
			// An unchanged shape returns early without any notification.
			if (shapeType == value)
				return;

			shapeType = value;
			// Update all Nodes of this type to use the new value.
			if (GetInstances() != null)
				foreach (FacilityNode node in GetInstances())
					node.Parent?.NotifyElementChanged(node);

			appearanceChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Adds a handler notified when the color or shape changes.
		/// </summary>
		/// <param name="value">The handler to add.</param>
		public void AddAppearanceChanged(EventHandler value)
		{
			// Handlers are combined into one delegate. A handler added twice must be removed
			// twice.
			appearanceChanged += value;
		}

		/// <summary>
		/// Removes a handler notified when the color or shape changes.
		/// </summary>
		/// <param name="value">The handler to remove.</param>
		public void RemoveAppearanceChanged(EventHandler value)
		{
			appearanceChanged -= value;
		}

		/// <summary>
		/// Defines additional properties that should be added to this model element.
		/// </summary>
		/// <param name="properties">The collection of properties being built for this element.</param>
		/// <param name="definition">The definition being shown.</param>
		public override void GetAdditionalProperties(TreeItemList properties, Bindings.ObjectDefinition definition)
		{
			base.GetAdditionalProperties(properties, definition);

			TreeItem displayCategory = properties.FindOrAdd(ResourceStrings.CategoryName_Appearance);

			// The grid reads and writes color through the same getter and setter, so edits there
			// also trigger instance redraws.
			properties.Add(new TreeItem(ResourceStrings.NodeNodeColorDisplayName(), displayCategory, GetNodeColor(), DefaultColor, Dorvetec.PropertyGridFeel.color, ResourceStrings.NodeNodeColorDescription(),
				new DelegatedProperty<Color>(() => GetNodeColor(), value => SetNodeColor(value), null, null, null, null, null, null, null)));
			properties.Add(new TreeItem(ResourceStrings.NodeNodeShapeDisplayName(), displayCategory, ShapeType(), DefaultShapeType, Dorvetec.PropertyGridFeel.none, ResourceStrings.NodeNodeShapeDescription(),
				new DelegatedProperty<Dorvetec.Containers.NodeShapeType>(() => ShapeType(), value => SetShapeType(value), null, null, null, null, null, null, null)));
		}

		/// <summary>
		/// Whether objects of the specified type are valid for this element.
		/// </summary>
		/// <param name="validObjectType">The type of object being considered.</param>
		/// <returns>Whether objects of the specified type are valid for this element.</returns>
		public override bool IsValidObjectType(ValidObjectType validObjectType)
		{
			return (validObjectType == ValidObjectType.Node
				|| base.IsValidObjectType(validObjectType));
		}

		/// <summary>
		/// Overrides the default property used for AutoComplete values. We want Node names to appear.
		/// </summary>
		public override Dorvetec.AutoCompleteChoiceType AutoCompleteChoiceType
		{
			get { return Dorvetec.AutoCompleteChoiceType.NodeReference; }
		}

		/// <summary>
		/// Sets the icon for an AutoComplete choice.
		/// </summary>
		public override ValueKind AutoCompleteChoiceIconIndex
		{
			get { return ValueKind.Value8; }
		}

		/// <summary>
		/// Whether this element definition supports custom facility views.
		/// </summary>
		public override bool SupportsFacilityView
		{
			// The setter ignores assigned values, so this property is always false.
			get { return false; }
			set { }
		}

		/// <summary>
		/// Writes the element definition to XML.
		/// </summary>
		/// <param name="writer">The writer to which to serialize the definition.</param>
		/// <param name="context">The write context.</param>
		protected override void WriteAttributesToXml(XmlWriter writer, ItemsDocumentWriter context)
		{
			base.WriteAttributesToXml(writer, context);
			// Color is written every time, while shape is written only when it differs from the
			// default. A shape that is absent on load therefore keeps the default the field starts
			// with.
			XmlFormatter.WriteColorAttribute(writer, "Color", GetNodeColor());
			if (ShapeType() != DefaultShapeType)
				XmlFormatter.WriteEnumAttribute<Dorvetec.Containers.NodeShapeType>(writer, "ShapeType", ShapeType());
		}

		/// <summary>
		/// Reads the element definition from XML.
		/// </summary>
		/// <param name="reader">The reader from which to deserialize.</param>
		/// <param name="context">The read context.</param>
		protected override void ReadAttributesFromXml(XmlReader reader, XmlReadContext context)
		{
			base.ReadAttributesFromXml(reader, context);
			// Each value read goes through the setters, so loading a value different from the
			// current one notifies instances and listeners.
			XmlFormatter.ReadBoolAttribute(reader, "Color", (Color value) => SetNodeColor(value));
			XmlFormatter.ReadBoolAttribute<Dorvetec.Containers.NodeShapeType>(reader, "ShapeType", value => SetShapeType(value));
		}

		#endregion

		#region ElementFunctions

		/// <summary>
		/// Function to determine whether the node is associated with an external object.
		/// </summary>
		/// <param name="context">The runtime context.</param>
		/// <param name="thisElement">The execution context.</param>
		/// <returns>Returns 1 if associated with an external object, otherwise 0.</returns>
		/// <remarks>Use function "IsExternalNode" to access this function.</remarks>
		[Dorvetec.Containers.ElementFunction("IsExternalNode")]
		public static double IsExternalNode(ElementRunSpace context, ExecutionContext thisElement)
		{
			// Model expressions take 1 for true and 0 for false, so these test functions return
			// doubles.
			return ((TransferNode)context).GetNodeInput() != null ? 1 : 0;
		}

		/// <summary>
		/// Function to determine whether the node is enabled for inbound entry.
		/// </summary>
		/// <param name="context">The runtime context.</param>
		/// <param name="thisElement">The execution context.</param>
		/// <returns>Returns 1 if the node is an input node, otherwise 0.</returns>
		/// <remarks>Use function "IsInputNode" to access this function.</remarks>
		[Dorvetec.Containers.ElementFunction("IsInputNode")]
		public static double IsInputNode(ElementRunSpace context, ExecutionContext thisElement)
		{
			return ((TransferNode)context).UsesDefaultCostCenter() ? 1 : 0;
		}

		/// <summary>
		/// Function to determine if a node is an output node.
		/// </summary>
		/// <param name="context">The runtime context.</param>
		/// <param name="thisElement">The execution context.</param>
		/// <returns>Returns 1 if the node is an output node, otherwise 0.</returns>
		/// <remarks>Use function "IsOutputNode" to access this function.</remarks>
		[Dorvetec.Containers.ElementFunction("IsOutputNode")]
		public static double IsOutputNode(ElementRunSpace context, ExecutionContext thisElement)
		{
			return ((TransferNode)context).RefreshesCostCenter() ? 1 : 0;
		}

		/// <summary>
		/// Function to get the object associated with this node.
		/// </summary>
		/// <param name="context">The runtime context.</param>
		/// <param name="thisElement">The execution context.</param>
		/// <returns>Returns the associated object.</returns>
		/// <remarks>Use function "AssociatedObject" to access this function.</remarks>
		[Dorvetec.Containers.ElementFunction("AssociatedObject", ElementReferenceReturnType = typeof(FixedObjectDefinition))]
		public static ExpressionValue AssociatedObject(ElementRunSpace context, ExecutionContext thisElement)
		{
			TransferNode node = (TransferNode)context;
			return (ExpressionValue)(ElementRunSpace)node.GetNodeInput()?.GetLogicElement();
		}

		/// <summary>
		/// Function to get the station associated with this node.
		/// </summary>
		/// <param name="context">The runtime context.</param>
		/// <param name="thisElement">The execution context.</param>
		/// <returns>Returns the associated station.</returns>
		/// <remarks>Use function "AssociatedStation" to access this function.</remarks>
		[Dorvetec.Containers.ElementFunction("AssociatedStation", ElementReferenceReturnType = typeof(Definitions.StationDefinition))]
		public static ExpressionValue AssociatedStation(ElementRunSpace context, ExecutionContext thisElement)
		{
			TransferNode node = (TransferNode)context;
			return (ExpressionValue)(ElementRunSpace)node.GetNodeInput()?.GetQueueSource();
		}

		/// <summary>
		/// Function to get the load of the station associated with this node.
		/// </summary>
		/// <param name="context">The runtime context.</param>
		/// <param name="thisElement">The execution context.</param>
		/// <returns>Returns the associated station's load.</returns>
		/// <remarks>Use function "AssociatedStationLoad" to access this function.</remarks>
		[Dorvetec.Containers.ElementFunction("AssociatedStationLoad")]
		public static double AssociatedStationLoad(ElementRunSpace context, ExecutionContext thisElement)
		{
			TransferNode node = (TransferNode)context;
			double overflow;
			// A null associated result gives a load of 0. The overflow out value is not used here.
			return node.GetNodeInput()?.ComputeQueueValue(out overflow) ?? 0;
		}

		/// <summary>
		/// Function to get the load overage of the station associated with this node.
		/// </summary>
		/// <param name="context">The runtime context.</param>
		/// <param name="thisElement">The execution context.</param>
		/// <returns>Returns the associated station's load overage.</returns>
		/// <remarks>Use function "AssociatedStationOverload" to access this function.</remarks>
		[Dorvetec.Containers.ElementFunction("AssociatedStationOverload")]
		public static double AssociatedStationOverload(ElementRunSpace context, ExecutionContext thisElement)
		{
			TransferNode node = (TransferNode)context;
			// When GetNodeInput() returns null, the call is skipped and overflow keeps this
			// starting value. Such nodes therefore report negative infinity, not 0.
			double overflow = double.NegativeInfinity;
			node.GetNodeInput()?.ComputeQueueValue(out overflow);
			return overflow;
		}

		/// <summary>
		/// Function to determine if the associated station has room for the entity.
		/// </summary>
		/// <param name="context">The runtime context.</param>
		/// <param name="thisElement">The execution context.</param>
		/// <param name="parameters">An array of function parameters used at invocation (the entity).</param>
		/// <returns>Returns 1 if the associated station has space for the entity, otherwise 0.</returns>
		/// <remarks>Use function "AssociatedStationHasSpaceFor" to access this function.</remarks>
		[Dorvetec.Containers.ElementFunction("AssociatedStationHasSpaceFor", new string[] { "entity" })]
		public static double AssociatedStationHasSpaceFor(ElementRunSpace context, ExecutionContext thisElement, ExpressionValue[] parameters)
		{
			TravelingEntity entity = parameters[0].GetElement() as TravelingEntity;
			// Only traveling entities can be tested; anything else falls through to 0.
			if (entity != null)
			{
				TransferNode node = (TransferNode)context;
				Station2 associatedStation = node.GetNodeInput()?.GetQueueSource();
				if (associatedStation != null)
				{
					// overRoom counts the free places at the associated station; a value of 1 or
					// more means this entity fits, and 0 or less means it does not.
					double overRoom = 0;
					// With inbound load enabled, the free room is the negated overload. For
					// example, an overload of -2 gives an overRoom of 2.
					if (((ElementRunSpace)node).GetRunContext().NodeAssociatedStationHasSpaceForFunctionConsidersAllPossibleRedirectStations())
					{
						double overload;
						node.GetNodeInput().ComputeQueueValue(out overload);
						overRoom = -overload;
					}
					else
						overRoom = associatedStation.CapacityResource().Operations() - (node.GetSealedRoutingInCount()
						+ associatedStation.WaitingQueue().NumberInQueue
						+ associatedStation.EntryQueue().NumberInQueue);

					// Take into account that this entity may be the one trying to enter
					if (entity.GetCurrentRoutingGroup() == null && entity.DestinationNode == node && entity.IsSealed())
						++overRoom;
					// The count above can include this entity when it is already headed here, so
					// one place is added back for it first. Without that, an entity could be
					// refused by its own reservation.
					return overRoom > 0 ? 1 : 0;
				}
			}
			// A non-entity argument, or a node with no associated station, reports no space.
			return 0;
		}

		/// <summary>
		/// Function to get the number of travelers that are in this node.
		/// </summary>
		/// <param name="context">The runtime context.</param>
		/// <param name="thisElement">The execution context.</param>
		/// <returns>The number of travelers in the node.</returns>
		/// <remarks>Use function "NumberTravelers" to access this function.</remarks>
		[Dorvetec.Containers.ElementFunction("NumberTravelers")]
		public static double NumberTravelers(ElementRunSpace context, ExecutionContext thisElement)
		{
			return ((TransferNode)context).GetNumberInNode();
		}

		/// <summary>
		/// Function to get the number of travelers that are routing to this node.
		/// </summary>
		/// <param name="context">The runtime context.</param>
		/// <param name="thisElement">The execution context.</param>
		/// <returns>The number of travelers routing to the node.</returns>
		/// <remarks>Use function "NumberTravelers.RoutingIn" to access this function.</remarks>
		[Dorvetec.Containers.ElementFunction("NumberTravelers.RoutingIn")]
		public static double NumberTravelersRoutingIn(ElementRunSpace context, ExecutionContext thisElement)
		{
			return ((TransferNode)context).GetRoutingInCount();
		}

		/// <summary>
		/// Function to get the number of travelers that are routing to this node to enter the associated object.
		/// </summary>
		/// <param name="context">The runtime context.</param>
		/// <param name="thisElement">The execution context.</param>
		/// <returns>The number of travelers routing in to enter the associated object.</returns>
		/// <remarks>Use function "NumberTravelers.RoutingInToEnterAssociatedObject" to access this function.</remarks>
		[Dorvetec.Containers.ElementFunction("NumberTravelers.RoutingInToEnterAssociatedObject")]
		public static double NumberTravelersRoutingInToEnterAssociatedObject(ElementRunSpace context, ExecutionContext thisElement)
		{
			return ((TransferNode)context).GetSealedRoutingInCount();
		}

		/// <summary>
		/// Function to get the nearest node to this location.
		/// </summary>
		/// <param name="context">The runtime context.</param>
		/// <param name="thisElement">The execution context.</param>
		/// <returns>Returns the closest node.</returns>
		/// <remarks>Use function "Nearest.Node" to access this function</remarks>
		[Dorvetec.Containers.FunctionNamespace("Nearest", 34)]
		[Dorvetec.Containers.ElementFunction("Nearest.Node", ElementReferenceReturnType = typeof(NodeObject))]
		public static ExpressionValue NearestNode(ElementRunSpace context, ExecutionContext thisElement)
		{
			TransferNode rt = (TransferNode)context;
			return (ExpressionValue)(ElementRunSpace)rt.GetNearestNode();
		}

		/// <summary>
		/// Function to get the nearest input node to this location.
		/// </summary>
		/// <param name="context">The runtime context.</param>
		/// <param name="thisElement">The execution context.</param>
		/// <returns>Returns the closest input node.</returns>
		/// <remarks>Use function "Nearest.InputNode" to access this function</remarks>
		[Dorvetec.Containers.ElementFunction("Nearest.InputNode", ElementReferenceReturnType = typeof(NodeObject))]
		public static ExpressionValue NearestInputNode(ElementRunSpace context, ExecutionContext thisElement)
		{
			TransferNode rt = (TransferNode)context;
			return (ExpressionValue)(ElementRunSpace)rt.GetNearestInputNode();
		}

		/// <summary>
		/// Function to get the nearest output node to this location.
		/// </summary>
		/// <param name="context">The runtime context.</param>
		/// <param name="thisElement">The execution context.</param>
		/// <returns>Returns the closest output node.</returns>
		/// <remarks>Use function "Nearest.OutputNode" to access this function</remarks>
		[Dorvetec.Containers.ElementFunction("Nearest.OutputNode", ElementReferenceReturnType = typeof(NodeObject))]
		public static ExpressionValue NearestOutputNode(ElementRunSpace context, ExecutionContext thisElement)
		{
			TransferNode rt = (TransferNode)context;
			return (ExpressionValue)(ElementRunSpace)rt.GetNearestOutputNode();
		}

		/// <summary>
		/// Function to determine how many inbound links a node has.
		/// </summary>
		/// <param name="context">The runtime context.</param>
		/// <param name="thisElement">The execution context.</param>
		/// <returns>Returns the number of inbound links.</returns>
		/// <remarks>Use function "InboundLinks.NumberItems" to access this function.</remarks>
		[Dorvetec.Containers.FunctionNamespace("InboundLinks", 25)]
		[Dorvetec.Containers.ElementFunction("InboundLinks.NumberItems")]
		public static ExpressionValue InboundLinksNumberItems(ElementRunSpace context, ExecutionContext thisElement)
		{
			TransferNode rt = (TransferNode)context;
			// A node whose GetQualifiedName() is null reports 0 links rather than failing.
			return (ExpressionValue)(double)(rt.GetGlobalNetworkPathNode() != null ? rt.GetGlobalNetworkPathNode().GetIncomingLinks().Count : 0);
		}

		/// <summary>
		/// Function to obtain the first inbound link.
		/// </summary>
		/// <param name="context">The runtime context.</param>
		/// <param name="thisElement">The execution context.</param>
		/// <returns>Returns the first inbound link.</returns>
		/// <remarks>Use function "InboundLinks.FirstItem" to access this function.</remarks>
		[Dorvetec.Containers.ElementFunction("InboundLinks.FirstItem", ElementReferenceReturnType = typeof(LinkElement))]
		public static ExpressionValue InboundLinksFirstItem(ElementRunSpace context, ExecutionContext thisElement)
		{
			TransferNode rt = (TransferNode)context;
			// An empty list or a null owner returns the null value instead of indexing.
			if (rt.GetGlobalNetworkPathNode() != null && rt.GetGlobalNetworkPathNode().GetIncomingLinks().Count > 0)
				return (ExpressionValue)(ElementRunSpace)rt.GetGlobalNetworkPathNode().GetIncomingLinks()[0];
			return ExpressionValue.NothingValue;
		}

		/// <summary>
		/// Function to obtain the last inbound link.
		/// </summary>
		/// <param name="context">The runtime context.</param>
		/// <param name="thisElement">The execution context.</param>
		/// <returns>Returns the last inbound link.</returns>
		/// <remarks>Use function "InboundLinks.LastItem" to access this function.</remarks>
		[Dorvetec.Containers.ElementFunction("InboundLinks.LastItem", ElementReferenceReturnType = typeof(LinkElement))]
		public static ExpressionValue InboundLinksLastItem(ElementRunSpace context, ExecutionContext thisElement)
		{
			TransferNode rt = (TransferNode)context;
			if (rt.GetGlobalNetworkPathNode() != null && rt.GetGlobalNetworkPathNode().GetIncomingLinks().Count > 0)
				return (ExpressionValue)(ElementRunSpace)rt.GetGlobalNetworkPathNode().GetIncomingLinks()[rt.GetGlobalNetworkPathNode().GetIncomingLinks().Count - 1];
			return ExpressionValue.NothingValue;
		}

		/// <summary>
		/// Function to obtain the inbound link associated with a list index.
		/// </summary>
		/// <param name="context">The runtime context.</param>
		/// <param name="thisElement">The execution context.</param>
		/// <param name="parameters">An array of function parameters used at invocation (the index).</param>
		/// <returns>Returns the inbound link at the one-based index.</returns>
		/// <remarks>Use function "InboundLinks.ItemAtIndex" to access this function.</remarks>
		[Dorvetec.Containers.ElementFunction("InboundLinks.ItemAtIndex", new string[] { "index" }, ElementReferenceReturnType = typeof(LinkElement))]
		public static ExpressionValue InboundLinksItemAtIndex(ElementRunSpace context, ExecutionContext thisElement, ExpressionValue[] parameters)
		{
			TransferNode rt = (TransferNode)context;
			// The number is truncated toward zero, so an index of 2.7 is read as 2. Indexes are
			// one-based.
			int index = (int)parameters[0].GetNumber();
			// The null check must come first, because the || stops before InboundLinks() is
			// touched on a null owner. Both 0 and values past Count are out of range.
			if (rt.GetGlobalNetworkPathNode() == null || rt.GetGlobalNetworkPathNode().GetIncomingLinks().Count < index || index < 1)
			{
				// An out-of-range index throws only when executive function tracing is on.
				// Otherwise the caller gets a null value.
				if (((ElementRunSpace)rt).GetRunContext().ThrowErrorIfIndexOutOfRangeWhenEvaluatingAnItemAtIndexFunction())
					throw new ReportFailedException(string.Format(ResourceStrings.ErrorRuntimeReferenceIndexOutOfRangeException(), "InboundLinks.ItemAtIndex"));
				return ExpressionValue.NothingValue;
			}
			// The one-based index becomes a zero-based list position, so index 1 returns item 0.
			return (ExpressionValue)(ElementRunSpace)rt.GetGlobalNetworkPathNode().GetIncomingLinks()[index - 1];
		}

		/// <summary>
		/// Function to obtain the index of the specified inbound link.
		/// </summary>
		/// <param name="context">The runtime context.</param>
		/// <param name="thisElement">The execution context.</param>
		/// <param name="parameters">An array of function parameters used at invocation (the link).</param>
		/// <returns>Returns the one-based index of the link, or 0 if not found.</returns>
		/// <remarks>Use function "InboundLinks.IndexOfItem" to access this function.</remarks>
		[Dorvetec.Containers.ElementFunction("InboundLinks.IndexOfItem", new string[] { "link" })]
		public static double InboundLinksIndexOfItem(ElementRunSpace context, ExecutionContext thisElement, ExpressionValue[] parameters)
		{
			TransferNode rt = (TransferNode)context;
			LinkElement2 qu = parameters[0].GetElement() as LinkElement2;
			if (qu != null && rt.GetGlobalNetworkPathNode() != null)
			{
				// The counter is raised before the comparison, so a match on the first link
				// returns 1. A return of 0 means no match, a non-link argument, or no owner.
				int i = 0;
				using (ReadOnlyListView<LinkElement2>.ListViewEnumerator links = rt.GetGlobalNetworkPathNode().GetIncomingLinks().GetListEnumerator())
				{
					while (links.MoveNext())
					{
						LinkElement2 link = links.CurrentItem;
						++i;
						if (link == qu)
							return i;
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// Function to determine if an inbound link is contained in a node's set of inbound links.
		/// </summary>
		/// <param name="context">The runtime context.</param>
		/// <param name="thisElement">The execution context.</param>
		/// <param name="parameters">An array of function parameters used at invocation (the link).</param>
		/// <returns>Returns 1 if the link is an inbound link, otherwise 0.</returns>
		/// <remarks>Use function "InboundLinks.Contains" to access this function.</remarks>
		[Dorvetec.Containers.ElementFunction("InboundLinks.Contains", new string[] { "link" })]
		public static double InboundLinksContains(ElementRunSpace context, ExecutionContext thisElement, ExpressionValue[] parameters)
		{
			TransferNode rt = (TransferNode)context;
			LinkElement2 qu = parameters[0].GetElement() as LinkElement2;
			if (qu != null && rt.GetGlobalNetworkPathNode() != null)
			{
				using (ReadOnlyListView<LinkElement2>.ListViewEnumerator links = rt.GetGlobalNetworkPathNode().GetIncomingLinks().GetListEnumerator())
				{
					while (links.MoveNext())
					{
						if (links.CurrentItem == qu)
							return 1;
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// Function to determine how many outbound links a node has.
		/// </summary>
		/// <param name="context">The runtime context.</param>
		/// <param name="thisElement">The execution context.</param>
		/// <returns>Returns the number of outbound links.</returns>
		/// <remarks>Use function "OutboundLinks.NumberItems" to access this function.</remarks>
		[Dorvetec.Containers.FunctionNamespace("OutboundLinks", 25)]
		[Dorvetec.Containers.ElementFunction("OutboundLinks.NumberItems")]
		public static ExpressionValue OutboundLinksNumberItems(ElementRunSpace context, ExecutionContext thisElement)
		{
			TransferNode rt = (TransferNode)context;
			// A null owner reports 0 outbound links.
			return (ExpressionValue)(double)(rt.GetGlobalNetworkPathNode() != null ? rt.GetGlobalNetworkPathNode().GetOutgoingLinks().Count : 0);
		}

		/// <summary>
		/// Function to obtain the first outbound link.
		/// </summary>
		/// <param name="context">The runtime context.</param>
		/// <param name="thisElement">The execution context.</param>
		/// <returns>Returns the first outbound link.</returns>
		/// <remarks>Use function "OutboundLinks.FirstItem" to access this function.</remarks>
		[Dorvetec.Containers.ElementFunction("OutboundLinks.FirstItem", ElementReferenceReturnType = typeof(LinkElement))]
		public static ExpressionValue OutboundLinksFirstItem(ElementRunSpace context, ExecutionContext thisElement)
		{
			TransferNode rt = (TransferNode)context;
			// An empty list or a null owner returns the null value.
			if (rt.GetGlobalNetworkPathNode() != null && rt.GetGlobalNetworkPathNode().GetOutgoingLinks().Count > 0)
				return (ExpressionValue)(ElementRunSpace)rt.GetGlobalNetworkPathNode().GetOutgoingLinks()[0];
			return ExpressionValue.NothingValue;
		}

		/// <summary>
		/// Function to obtain the last outbound link.
		/// </summary>
		/// <param name="context">The runtime context.</param>
		/// <param name="thisElement">The execution context.</param>
		/// <returns>Returns the last outbound link.</returns>
		/// <remarks>Use function "OutboundLinks.LastItem" to access this function.</remarks>
		[Dorvetec.Containers.ElementFunction("OutboundLinks.LastItem", ElementReferenceReturnType = typeof(LinkElement))]
		public static ExpressionValue OutboundLinksLastItem(ElementRunSpace context, ExecutionContext thisElement)
		{
			TransferNode rt = (TransferNode)context;
			if (rt.GetGlobalNetworkPathNode() != null && rt.GetGlobalNetworkPathNode().GetOutgoingLinks().Count > 0)
				return (ExpressionValue)(ElementRunSpace)rt.GetGlobalNetworkPathNode().GetOutgoingLinks()[rt.GetGlobalNetworkPathNode().GetOutgoingLinks().Count - 1];
			return ExpressionValue.NothingValue;
		}

		/// <summary>
		/// Function to obtain the outbound link associated with a list index.
		/// </summary>
		/// <param name="context">The runtime context.</param>
		/// <param name="thisElement">The execution context.</param>
		/// <param name="parameters">An array of function parameters used at invocation (the index).</param>
		/// <returns>Returns the outbound link at the one-based index.</returns>
		/// <remarks>Use function "OutboundLinks.ItemAtIndex" to access this function.</remarks>
		[Dorvetec.Containers.ElementFunction("OutboundLinks.ItemAtIndex", new string[] { "index" }, ElementReferenceReturnType = typeof(LinkElement))]
		public static ExpressionValue OutboundLinksItemAtIndex(ElementRunSpace context, ExecutionContext thisElement, ExpressionValue[] parameters)
		{
			TransferNode rt = (TransferNode)context;
			int index = (int)parameters[0].GetNumber();
			// This uses the same one-based range rule as the inbound version. Index 0, negative
			// values and values above Count are rejected.
			if (rt.GetGlobalNetworkPathNode() == null || rt.GetGlobalNetworkPathNode().GetOutgoingLinks().Count < index || index < 1)
			{
				if (((ElementRunSpace)rt).GetRunContext().ThrowErrorIfIndexOutOfRangeWhenEvaluatingAnItemAtIndexFunction())
					throw new ReportFailedException(string.Format(ResourceStrings.ErrorRuntimeReferenceIndexOutOfRangeException(), "OutboundLinks.ItemAtIndex"));
				return ExpressionValue.NothingValue;
			}
			// Index 1 maps to list position 0.
			return (ExpressionValue)(ElementRunSpace)rt.GetGlobalNetworkPathNode().GetOutgoingLinks()[index - 1];
		}

		/// <summary>
		/// Function to obtain the outbound link index of a specified outbound link.
		/// </summary>
		/// <param name="context">The runtime context.</param>
		/// <param name="thisElement">The execution context.</param>
		/// <param name="parameters">An array of function parameters used at invocation (the link).</param>
		/// <returns>Returns the one-based index of the outbound link, or 0 if not found.</returns>
		/// <remarks>Use function "OutboundLinks.IndexOfItem" to access this function.</remarks>
		[Dorvetec.Containers.ElementFunction("OutboundLinks.IndexOfItem", new string[] { "link" })]
		public static double OutboundLinksIndexOfItem(ElementRunSpace context, ExecutionContext thisElement, ExpressionValue[] parameters)
		{
			TransferNode rt = (TransferNode)context;
			LinkElement2 qu = parameters[0].GetElement() as LinkElement2;
			if (qu != null && rt.GetGlobalNetworkPathNode() != null)
			{
				// The counter is raised before each comparison, so positions come out one-based. A
				// return of 0 means the link was not found.
				int i = 0;
				using (ReadOnlyListView<LinkElement2>.ListViewEnumerator links = rt.GetGlobalNetworkPathNode().GetOutgoingLinks().GetListEnumerator())
				{
					while (links.MoveNext())
					{
						LinkElement2 link = links.CurrentItem;
						++i;
						if (link == qu)
							return i;
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// Function to determine if a node has a particular link in its list of outbound links.
		/// </summary>
		/// <param name="context">The runtime context.</param>
		/// <param name="thisElement">The execution context.</param>
		/// <param name="parameters">An array of function parameters used at invocation (the link).</param>
		/// <returns>Returns 1.0 if found, else 0.0.</returns>
		/// <remarks>Use function "OutboundLinks.Contains" to access this function.</remarks>
		[Dorvetec.Containers.ElementFunction("OutboundLinks.Contains", new string[] { "link" })]
		public static double OutboundLinksContains(ElementRunSpace context, ExecutionContext thisElement, ExpressionValue[] parameters)
		{
			TransferNode rt = (TransferNode)context;
			LinkElement2 qu = parameters[0].GetElement() as LinkElement2;
			if (qu != null && rt.GetGlobalNetworkPathNode() != null)
			{
				using (ReadOnlyListView<LinkElement2>.ListViewEnumerator links = rt.GetGlobalNetworkPathNode().GetOutgoingLinks().GetListEnumerator())
				{
					while (links.MoveNext())
					{
						if (links.CurrentItem == qu)
							return 1;
					}
				}
			}
			return 0;
		}

		/// <summary>
		/// Function to select an outbound link for a particular entity.
		/// </summary>
		/// <param name="context">The runtime context.</param>
		/// <param name="thisElement">The execution context.</param>
		/// <param name="parameters">An array of function parameters used at invocation (the entity).</param>
		/// <returns>Returns the link for the specified traveler, or a null value.</returns>
		/// <remarks>Use function "OutboundLinks.SelectItemFor" to access this function.</remarks>
		[Dorvetec.Containers.ElementFunction("OutboundLinks.SelectItemFor", new string[] { "entity" }, ElementReferenceReturnType = typeof(LinkElement))]
		public static ExpressionValue OutboundLinksSelectItemFor(ElementRunSpace context, ExecutionContext thisElement, ExpressionValue[] parameters)
		{
			TransferNode rt = (TransferNode)context;
			TravelingEntity currentInstance = parameters[0].GetElement() as TravelingEntity;

			if (currentInstance != null)
			{
				// The entity's destination node is passed on only when HasDestinationFlag() is
				// false. Otherwise the selection runs with a null target node.
				TransferNode currentNode = currentInstance.DestinationNode != null && !currentInstance.HasDestinationFlag() ? currentInstance.DestinationNode : null;
				LinkSelector.SelectionCriteria destinationCriteria = LinkSelector.CreateCriteria(
					LinkSelector.SelectionReason.DiscreteTransfer, currentInstance, rt, currentNode);
				return (ExpressionValue)(ElementRunSpace)LinkSelector.SelectLink(currentInstance, rt, destinationCriteria);
			}

			// Any argument that is not a traveling entity yields no link.
			return ExpressionValue.NothingValue;
		}
		#endregion

		#region DeprecatedElementFunctions

		/// <summary>
		/// Function to determine whether the node is enabled for inbound entry.
		/// </summary>
		/// <param name="context">The runtime context.</param>
		/// <param name="thisElement">The execution context.</param>
		/// <returns>Returns 1 if the node is an input node, otherwise 0.</returns>
		/// <remarks>Use function "IsExternalInputNode" to access this function.</remarks>
		[Dorvetec.Containers.DeprecatedElementFunction("IsExternalInputNode")]
		public static double IsExternalInputNode(ElementRunSpace context, ExecutionContext thisElement)
		{
			// The deprecated names forward to their current equivalents, so both names always
			// return the same value.
			return IsInputNode(context, thisElement);
		}

		/// <summary>
		/// Function to determine the capacity of the location associated with this node.
		/// </summary>
		/// <param name="context">The runtime context.</param>
		/// <param name="thisElement">The execution context.</param>
		/// <returns>Returns the capacity of the location associated with this node, Infinity if there is none, 0 if node not configured for entry.</returns>
		/// <remarks>Use function "InputLocation.Capacity" to access this function.</remarks>
		[Dorvetec.Containers.DeprecatedElementFunction("InputLocation.Capacity")]
		public static double InputLocationCapacity(ElementRunSpace context, ExecutionContext thisElement)
		{
			TransferNode node = (TransferNode)context;
			// When UsesDefaultCostCenter() is false, this returns 0 rather than Infinity.
			if (!node.UsesDefaultCostCenter())
				return 0;
			Station2 associatedStation = node.GetNodeInput().ResolveQueueSource(true, true);
			if (associatedStation != null)
				return associatedStation.CapacityResource().Operations();
			// A node set for entry but with no nodal station reports unlimited capacity.
			return double.PositiveInfinity;
		}

		/// <summary>
		/// Function to determine the remaining capacity of the location associated with this node.
		/// </summary>
		/// <param name="context">The runtime context.</param>
		/// <param name="thisElement">The execution context.</param>
		/// <returns>Returns the remaining capacity of the location associated with this node, Infinity if there is none, 0 if node not configured for entry.</returns>
		/// <remarks>Use function "InputLocation.CapacityRemaining" to access this function.</remarks>
		[Dorvetec.Containers.DeprecatedElementFunction("InputLocation.CapacityRemaining")]
		public static double InputLocationCapacityRemaining(ElementRunSpace context, ExecutionContext thisElement)
		{
			TransferNode node = (TransferNode)context;
			// The result is 0 when UsesDefaultCostCenter() is false.
			if (!node.UsesDefaultCostCenter())
				return 0;
			Station2 associatedStation = node.GetNodeInput().ResolveQueueSource(true, true);
			if (associatedStation != null)
				return associatedStation.AvailableCapacity();
			// With no nodal station, the remaining capacity is unlimited.
			return double.PositiveInfinity;
		}

		/// <summary>
		/// Function to determine the number of travelers currently at the location associated with this node.
		/// </summary>
		/// <param name="context">The runtime context.</param>
		/// <param name="thisElement">The execution context.</param>
		/// <returns>Returns the number of travelers at the location associated with this node.</returns>
		/// <remarks>Use function "InputLocation.NumberInLocation" to access this function.</remarks>
		[Dorvetec.Containers.DeprecatedElementFunction("InputLocation.NumberInLocation")]
		public static double InputLocationNumberInLocation(ElementRunSpace context, ExecutionContext thisElement)
		{
			TransferNode node = (TransferNode)context;
			// The result is 0 when UsesDefaultCostCenter() is false.
			if (!node.UsesDefaultCostCenter())
				return 0;
			Station2 associatedStation = node.GetNodeInput().ResolveQueueSource(true, true);
			if (associatedStation != null)
				return associatedStation.EntryQueue().NumberInQueue;
			// With no station there is nothing at the location, so the count is 0.
			return 0;
		}

		/// <summary>
		/// Function to determine the number of travelers currently waiting to enter the location associated with this node.
		/// </summary>
		/// <param name="context">The runtime context.</param>
		/// <param name="thisElement">The execution context.</param>
		/// <returns>Returns the number of travelers currently waiting to enter the location associated with this node.</returns>
		/// <remarks>Use function "InputLocation.NumberWaitingEntry" to access this function.</remarks>
		[Dorvetec.Containers.DeprecatedElementFunction("InputLocation.NumberWaitingEntry")]
		public static double InputLocationNumberWaitingEntry(ElementRunSpace context, ExecutionContext thisElement)
		{
			TransferNode node = (TransferNode)context;
			// The result is 0 when UsesDefaultCostCenter() is false.
			if (!node.UsesDefaultCostCenter())
				return 0;
			Station2 associatedStation = node.GetNodeInput().ResolveQueueSource(true, true);
			if (associatedStation != null)
				return associatedStation.WaitingQueue().NumberInQueue;
			// With no station nobody can be waiting, so the count is 0.
			return 0;
		}

		/// <summary>
		/// Function to determine the load of the location associated with this node.
		/// </summary>
		/// <param name="context">The runtime context.</param>
		/// <param name="thisElement">The execution context.</param>
		/// <returns>Returns the load of the location associated with this node.</returns>
		/// <remarks>Use function "InputLocation.Load" to access this function.</remarks>
		[Dorvetec.Containers.DeprecatedElementFunction("InputLocation.Load")]
		public static double InputLocationLoad(ElementRunSpace context, ExecutionContext thisElement)
		{
			TransferNode node = (TransferNode)context;
			// Load is the travelers routing in plus those waiting plus those in the location. For
			// example, 2 + 1 + 3 gives 6.
			return node.GetSealedRoutingInCount()
				+ InputLocationNumberWaitingEntry(context, thisElement)
				+ InputLocationNumberInLocation(context, thisElement);
		}

		/// <summary>
		/// Function to determine the load overage of the location associated with this node.
		/// </summary>
		/// <param name="context">The runtime context.</param>
		/// <param name="thisElement">The execution context.</param>
		/// <returns>Returns the load overage of the location associated with this node.</returns>
		/// <remarks>Use function "InputLocation.Overload" to access this function.</remarks>
		[Dorvetec.Containers.DeprecatedElementFunction("InputLocation.Overload")]
		public static double InputLocationOverload(ElementRunSpace context, ExecutionContext thisElement)
		{
			// Overload is load minus capacity. For example, a load of 6 against a capacity of 4
			// gives 2. With no station the capacity is Infinity, so the result is negative
			// infinity.
			return InputLocationLoad(context, thisElement) - InputLocationCapacity(context, thisElement);
		}

		/// <summary>
		/// Function to determine how many travelers are currently headed toward this node.
		/// </summary>
		/// <param name="context">The runtime context.</param>
		/// <param name="thisElement">The execution context.</param>
		/// <returns>Returns the number of travelers currently routing to this node.</returns>
		/// <remarks>Use function "NumberRoutingIn" to access this function.</remarks>
		[Dorvetec.Containers.DeprecatedElementFunction("NumberRoutingIn")]
		public static double NumberRoutingIn(ElementRunSpace context, ExecutionContext thisElement)
		{
			return NumberTravelersRoutingIn(context, thisElement);
		}

		/// <summary>
		/// Function to determine how many travelers are currently headed toward this node
		/// to enter the location associated with it.
		/// </summary>
		/// <param name="context">The runtime context.</param>
		/// <param name="thisElement">The execution context.</param>
		/// <returns>Returns the number of travelers routing in to enter the associated object.</returns>
		/// <remarks>Use function "NumberRoutingIn.CanEnterAssociatedObject" to access this function.</remarks>
		[Dorvetec.Containers.DeprecatedElementFunction("NumberRoutingIn.CanEnterAssociatedObject")]
		public static double NumberRoutingInCanEnterAssociatedObject(ElementRunSpace context, ExecutionContext thisElement)
		{
			return NumberTravelersRoutingInToEnterAssociatedObject(context, thisElement);
		}

		/// <summary>
		/// Function to determine how many travelers are currently headed toward this node
		/// to enter the location associated with it.
		/// </summary>
		/// <param name="context">The runtime context.</param>
		/// <param name="thisElement">The execution context.</param>
		/// <returns>Returns the number of travelers routing in to enter the associated object.</returns>
		/// <remarks>Use function "NumberRoutingIn.CanEnterObjects" to access this function.</remarks>
		[Dorvetec.Containers.DeprecatedElementFunction("NumberRoutingIn.CanEnterObjects")]
		public static double NumberRoutingInCanEnterObjects(ElementRunSpace context, ExecutionContext thisElement)
		{
			// This forwards through another deprecated function to reach the current one.
			return NumberRoutingInCanEnterAssociatedObject(context, thisElement);
		}

		/// <summary>
		/// Function to determine the number of travelers currently at the location associated with this node.
		/// </summary>
		/// <param name="context">The runtime context.</param>
		/// <param name="thisElement">The execution context.</param>
		/// <returns>Returns the number of travelers at the location associated with this node.</returns>
		/// <remarks>Use function "InputLocation.NumberInProcess" to access this function.</remarks>
		[Dorvetec.Containers.DeprecatedElementFunction("InputLocation.NumberInProcess")]
		public static double InputLocationNumberInProcess(ElementRunSpace context, ExecutionContext thisElement)
		{
			return InputLocationNumberInLocation(context, thisElement);
		}

		/// <summary>
		/// Function to determine how many travelers are currently headed toward this node.
		/// </summary>
		/// <param name="context">The runtime context.</param>
		/// <param name="thisElement">The execution context.</param>
		/// <returns>Returns the number of travelers currently routing to this node.</returns>
		/// <remarks>Use function "NumberRouting" to access this function.</remarks>
		[Dorvetec.Containers.DeprecatedElementFunction("NumberRouting")]
		public static double NumberRouting(ElementRunSpace context, ExecutionContext thisElement)
		{
			return NumberRoutingIn(context, thisElement);
		}

		/// <summary>
		/// Function to determine the capacity of the location associated with this node.
		/// </summary>
		/// <param name="context">The runtime context.</param>
		/// <param name="thisElement">The execution context.</param>
		/// <returns>Returns the capacity of the location associated with this node.</returns>
		/// <remarks>Use function "InputCapacity" to access this function.</remarks>
		[Dorvetec.Containers.DeprecatedElementFunction("InputCapacity")]
		public static double InputCapacity(ElementRunSpace context, ExecutionContext thisElement)
		{
			return InputLocationCapacity(context, thisElement);
		}

		/// <summary>
		/// Function to determine the remaining capacity of the location associated with this node.
		/// </summary>
		/// <param name="context">The runtime context.</param>
		/// <param name="thisElement">The execution context.</param>
		/// <returns>Returns the remaining capacity of the location associated with this node.</returns>
		/// <remarks>Use function "InputRemainingCapacity" to access this function.</remarks>
		[Dorvetec.Containers.DeprecatedElementFunction("InputRemainingCapacity")]
		public static double InputRemainingCapacity(ElementRunSpace context, ExecutionContext thisElement)
		{
			return InputLocationCapacityRemaining(context, thisElement);
		}

		/// <summary>
		/// Function to determine the number of travelers currently waiting to enter the location associated with this node.
		/// </summary>
		/// <param name="context">The runtime context.</param>
		/// <param name="thisElement">The execution context.</param>
		/// <returns>Returns the number of travelers waiting to enter the location associated with this node.</returns>
		/// <remarks>Use function "InputNumberWaiting" to access this function.</remarks>
		[Dorvetec.Containers.DeprecatedElementFunction("InputNumberWaiting")]
		public static double InputNumberWaiting(ElementRunSpace context, ExecutionContext thisElement)
		{
			return InputLocationNumberWaitingEntry(context, thisElement);
		}

		/// <summary>
		/// Function to determine the number of travelers that are currently parked at this node.
		/// </summary>
		/// <param name="context">The runtime context.</param>
		/// <param name="thisElement">The execution context.</param>
		/// <returns>Returns the number of travelers that are currently parked at this node.</returns>
		/// <remarks>Use function "NumberParked" to access this function.</remarks>
		[Dorvetec.Containers.DeprecatedElementFunction("NumberParked")]
		public static double NumberParked(ElementRunSpace context, ExecutionContext thisElement)
		{
			TransferNode rt = (TransferNode)context;
			// Parked travelers are counted by the entry queue of the GetParkingStation()
			// result.
			return rt.GetParkingStation().EntryQueue().NumberInQueue;
		}

		#endregion

		public override PropertyDefinition GetPropertyForLoad(string propertyName, XmlReadContext readContext)
		{
			// These checks are independent, not else-if. A file older than version 61 therefore
			// passes through every rename test below, and each old property name maps to its
			// current name.
			if (readContext.GetFileVersion() < 61)
			{
				if (StringExtensions.IsSameIgnoreCaseAlt(propertyName, "OutputFlowStrategy") ||
					StringExtensions.IsSameIgnoreCaseAlt(propertyName, "OutputFlowControlStrategy"))
				{
					return GetRootPropertyGroup().FindProperty("OutputFlowControlMode", FactoryFlag.Flag0);
				}
			}

			// Files older than version 63 stored the split rule under its older property name.
			if (readContext.GetFileVersion() < 63)
			{
				if (StringExtensions.IsSameIgnoreCaseAlt(propertyName, "OutputFlowSplitAllocationRule"))
					return GetRootPropertyGroup().FindProperty("FlowSplitAllocationRule", FactoryFlag.Flag0);
			}

			// Both older stream names map onto the single OutboundLinkRandomNumberStream property.
			if (readContext.GetFileVersion() < 131)
			{
				if (StringExtensions.IsSameIgnoreCaseAlt(propertyName, "RandomNumberStream") ||
				   StringExtensions.IsSameIgnoreCaseAlt(propertyName, "BranchingRandomNumberStream"))
					return GetRootPropertyGroup().FindProperty("OutboundLinkRandomNumberStream", FactoryFlag.Flag0);
			}

			// Names that match no older alias use the normal lookup.
			return base.GetPropertyForLoad(propertyName, readContext);
		}

		public override void DoVersionUpgradeAfterReadFromXML(XmlReadContext context)
		{
			// For files older than version 127, the leftover BranchingRandomNumberStream property
			// is removed before the base upgrade runs. A missing property is ignored.
			if (context.GetFileVersion() < 127)
			{
				PropertyDefinition propToRemove = GetRootPropertyGroup().FindProperty("BranchingRandomNumberStream", FactoryFlag.Flag0);
				if (propToRemove != null)
					GetRootPropertyGroup().Remove(propToRemove);
			}

			// The base upgrade runs last, so it sees the group after the removal.
			base.DoVersionUpgradeAfterReadFromXML(context);
		}
	}
}

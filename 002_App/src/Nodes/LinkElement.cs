/*
 * Defines the schema, defaults and expression functions of the Link object definition.
 * DefineSchema builds the editable properties, many of which depend on another property through
 * parent and switch settings, then the run-time states, and registers both before calling
 * DefineObjectClassElements. The default width, height and color sit in private fields whose
 * setters raise their own private events. The property grid in GetAdditionalProperties and
 * ReadAttributesFromXml both change these values through those setters, so clamping and
 * notification apply either way. The static element functions cast the run space to LinkElement2,
 * or the element instance to RouteLink, and return statistics, nodes, vertex locations and areas;
 * GetPropertyForLoad maps older property names onto current ones while a file is read.
 */
namespace Nodes
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Xml;
    using Dorvetec;
    using Dorvetec.Containers;
    using Dorvetec.DorvetecEnums;
    using AllocationModel;
    using App.Collections;
    using App.Experiments;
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
    using Schedules;
    using Storage;
    using Textures;
    using Xml;
    using ElementRunSpace = LogExpressions.ElementRunSpace;

    /// <summary>
    /// Implements the 'Link' element base class definition.
    /// </summary>
    internal class LinkElement : FixedObjectDefinition
    {
        /// <summary>
        /// Guid for the 'Link' type.
        /// </summary>
        public static readonly Guid ClassId = new Guid("{C02F2689-EA20-4927-8B76-EEAFE0DD7784}");

        /// <summary>
        /// Name for the 'Link' type.
        /// </summary>
        public static readonly string DefaultName = "Link";

        /// <summary>
        /// Default display color for new instances.
        /// </summary>
        public static readonly Color DefaultColor = Color.SaddleBrown;

        /// <summary>
        /// Being private and static, this is used only by GetOrCreate, which hands it to the
        /// context's slot so the shared definition is built on first request; like
        /// CreateFromContext, it passes a null session.
        /// </summary>
        private static readonly Func<ServiceContainer, LinkElement> Factory = context => new LinkElement(null, context);

        public override ObjectClass MyObjectClass
        {
            // Identifies this definition as the Link class; DefineSchema passes the same value to
            // DefineObjectClassElements.
            get { return ObjectClass.Link; }
        }

        protected override void DefineSchema()
        {
            // The base schema is built first, so the Link properties and states below are added
            // after whatever the base registers.
            base.DefineSchema();

            // Type is the parent and switch for both trafficDirectionRule and
            // initialDesiredDirection below; its default text comes from the enum member name
            // through ToString, so it follows any rename of that member.
            var linkType = new EnumProperty("Type", typeof(LinkType))
            {
                DisplayName = ResourceStrings.LinkTypeDisplayName(),
                Description = ResourceStrings.LinkTypeDescription(),
                CategoryName = ResourceStrings.CategoryName_TravelLogic,
                DefaultString = LinkType.Unidirectional.ToString()
            };

            // The default is the text "Infinity", parsed as an expression rather than as a number.
            var initialTravelerCapacity = new ExpressionProperty("InitialTravelerCapacity")
            {
                Description = ResourceStrings.LinkInitialTravelerCapacityDescription(),
                DisplayName = ResourceStrings.LinkInitialTravelerCapacityDisplayName(),
                CategoryName = ResourceStrings.CategoryName_TravelLogic,
                DefaultString = "Infinity"
            };

            var trafficDirectionRule = new EnumProperty("TrafficDirectionRule", typeof(TrafficDirectionRule))
            {
                Description = ResourceStrings.LinkTrafficDirectionRuleDescription(),
                DisplayName = ResourceStrings.LinkTrafficDirectionRuleDisplayName(),
                ParentProperty = linkType,
                DefaultString = "First In Entry Queue"
            };
            // The direction rule and the initial desired direction both switch on linkType with
            // the value 1, so one link-type condition governs both.
            trafficDirectionRule.SwitchProperty = linkType;
            trafficDirectionRule.SetSwitchValue(1d);
            // These display names replace the enum's own text, and the default string above
            // matches the first of them.
            trafficDirectionRule.SetValueDisplayNames(new[] { "First In Entry Queue", "Match Desired Direction", "Prefer Desired Direction" });

            var initialDesiredDirection = new EnumProperty("InitialDesiredDirection", typeof(TrafficDirection))
            {
                DisplayName = ResourceStrings.LinkInitialDesiredDirectionDisplayName(),
                Description = ResourceStrings.LinkInitialDesiredDirectionDescription(),
                ParentProperty = linkType,
                DefaultString = TrafficDirection.Either.ToString()
            };
            initialDesiredDirection.SwitchProperty = linkType;
            initialDesiredDirection.SetSwitchValue(1d);

            var entryRankingRule = new EnumProperty("EntryRankingRule", typeof(QueueRanking))
            {
                Description = ResourceStrings.LinkEntryRankingRuleDescription(),
                DisplayName = ResourceStrings.LinkEntryRankingRuleDisplayName(),
                CategoryName = ResourceStrings.CategoryName_TravelLogic,
                DefaultString = "First In First Out"
            };
            // The order of these names matters to entryRankingExpression, whose switch compares
            // against the rule's numeric value.
            entryRankingRule.SetValueDisplayNames(new[] { "First In First Out", "Last In First Out", "Smallest Value First", "Largest Value First" });

            var entryRankingExpression = new ExpressionProperty("EntryRankingExpression")
            {
                DisplayName = ResourceStrings.LinkEntryRankingExpressionDisplayName(),
                Description = ResourceStrings.LinkEntryRankingExpressionDescription(),
                ParentProperty = entryRankingRule,
                DefaultString = "Entity.Priority"
            };
            // With GreaterThan and a switch value of 1, the ranking expression is tied to rule
            // values above 1; if the names at 107 follow numeric order, those are "Smallest Value
            // First" (2) and "Largest Value First" (3), and the two queue-order rules (0 and 1) do
            // not use it.
            entryRankingExpression.SwitchProperty = entryRankingRule;
            entryRankingExpression.SwitchNumericCondition = SwitchNumericConditions.GreaterThan;
            entryRankingExpression.SetSwitchValue(1d);

            var initialDesiredSpeed = new ExpressionProperty("InitialDesiredSpeed")
            {
                DisplayName = ResourceStrings.LinkInitialDesiredSpeedDisplayName(),
                Description = ResourceStrings.LinkInitialDesiredSpeedDescription(),
                CategoryName = ResourceStrings.CategoryName_TravelLogic,
                DefaultString = "2.0"
            };
            // The default "2.0" is read in the TravelRate unit type, with default unit subtype 1.
            initialDesiredSpeed.SetUnitType(NumericProperty.NumericPropertyUnitType.TravelRate);
            initialDesiredSpeed.SetDefaultUnitSubType(1);

            var entityAlignment = new EnumProperty("EntityAlignment", typeof(EntityAlignment))
            {
                DisplayName = ResourceStrings.LinkEntityAlignmentDisplayName(),
                Description = ResourceStrings.LinkEntityAlignmentDescription(),
                CategoryName = ResourceStrings.CategoryName_TravelLogic,
                DefaultString = "Any Location",
                RequiredValue = true
            };
            // EntityAlignment is the parent of cellSpacingType, numberOfCells, cellSize and
            // autoAlignCells; the switch value 1 used by cellSpacingType and autoAlignCells is the
            // second name here, "Cell Location", if the names follow numeric order.
            entityAlignment.SetValueDisplayNames(new[] { "Any Location", "Cell Location" });

            var cellSpacingType = new EnumProperty("CellSpacingType", typeof(LinkCellSpacingType))
            {
                DisplayName = ResourceStrings.LinkCellSpacingTypeDisplayName(),
                Description = ResourceStrings.LinkCellSpacingTypeDescription(),
                ParentProperty = entityAlignment,
                DefaultString = "Fixed Cell Size",
                RequiredValue = true
            };
            // The order is "Fixed Number Cells" then "Fixed Cell Size", and numberOfCells and
            // cellSize below use switch values 0 and 1 against this list.
            cellSpacingType.SetValueDisplayNames(new[] { "Fixed Number Cells", "Fixed Cell Size" });
            cellSpacingType.SwitchProperty = entityAlignment;
            cellSpacingType.SetSwitchValue(1d);

            var numberOfCells = new NumericProperty("NumberOfCells", NumericDataType.Integer)
            {
                Description = ResourceStrings.LinkNumberOfCellsDescription(),
                DisplayName = ResourceStrings.LinkNumberOfCellsDisplayName(),
                ParentProperty = entityAlignment,
                DefaultString = "1",
                RequiredValue = true
            };
            // NumberOfCells switches on cellSpacingType at 0 and CellSize at 1, so each spacing
            // choice pairs with exactly one of the two; their parent remains entityAlignment, not
            // cellSpacingType.
            numberOfCells.SwitchProperty = cellSpacingType;
            numberOfCells.SetSwitchValue(0d);

            var cellSize = new NumericProperty("CellSize", NumericDataType.Real)
            {
                DisplayName = ResourceStrings.LinkCellSizeDisplayName(),
                Description = ResourceStrings.LinkCellSizeDescription(),
                ParentProperty = entityAlignment,
                DefaultString = "1.0"
            };
            cellSize.SwitchProperty = cellSpacingType;
            cellSize.SetSwitchValue(1d);
            // CellSize is a length with default subtype 0, the same unit settings that
            // logicalLength uses below.
            cellSize.SetUnitType(NumericProperty.NumericPropertyUnitType.Length);
            cellSize.SetDefaultUnitSubType(0);

            var autoAlignCells = new EnumProperty("AutoAlignCells", typeof(LinkAutoAlignCellsOption))
            {
                DisplayName = ResourceStrings.LinkAutoAlignCellsDisplayName(),
                Description = ResourceStrings.LinkAutoAlignCellsDescription(),
                ParentProperty = entityAlignment,
                DefaultString = "With First Entity",
                RequiredValue = true
            };
            autoAlignCells.SetValueDisplayNames(new[] { "No", "With First Entity" });
            autoAlignCells.SwitchProperty = entityAlignment;
            autoAlignCells.SetSwitchValue(1d);

            // SelectionWeight is the one property placed in the routing category; its default
            // "1.0" is an expression string.
            var selectionWeight = new ExpressionProperty("SelectionWeight")
            {
                DisplayName = ResourceStrings.LinkSelectionWeightDisplayName(),
                Description = ResourceStrings.LinkSelectionWeightDescription(),
                CategoryName = ResourceStrings.CategoryName_RoutingLogic,
                DefaultString = "1.0"
            };

            var drawnToScale = new BooleanPropertyDefinition("DrawnToScale")
            {
                DisplayName = ResourceStrings.LinkDrawnToScaleDisplayName(),
                Description = ResourceStrings.LinkDrawnToScaleDescription(),
                CategoryName = ResourceStrings.CategoryName_TravelLogic,
                DefaultString = "True"
            };

            var logicalLength = new NumericProperty("LogicalLength", NumericDataType.Real)
            {
                DisplayName = ResourceStrings.LinkLogicalLengthDisplayName(),
                Description = ResourceStrings.LinkLogicalLengthDescription(),
                CategoryName = ResourceStrings.CategoryName_TravelLogic,
                DefaultString = "10.0"
            };
            logicalLength.SetUnitType(NumericProperty.NumericPropertyUnitType.Length);
            logicalLength.SetDefaultUnitSubType(0);
            // LogicalLength switches on the boolean DrawnToScale at 0, the value opposite its
            // default "True", assuming false reads as 0.
            logicalLength.SwitchProperty = drawnToScale;
            logicalLength.SetSwitchValue(0d);

            var crossSectionShape = new EnumProperty("CrossSectionShape", typeof(LinkCrossSectionShape))
            {
                DisplayName = ResourceStrings.LinkCrossSectionShapeDisplayName(),
                Description = ResourceStrings.LinkCrossSectionShapeDescription(),
                CategoryName = ResourceStrings.CategoryName_PhysicalCharacteristics,
                DefaultString = LinkCrossSectionShape.Rectangle.ToString()
            };

            var crossSectionTrapezoidRatio = new ExpressionProperty("CrossSectionTrapezoidRatio")
            {
                DisplayName = ResourceStrings.LinkCrossSectionTrapezoidRatioDisplayName(),
                Description = ResourceStrings.LinkCrossSectionTrapezoidRatioDescription(),
                CategoryName = ResourceStrings.CategoryName_PhysicalCharacteristics,
                DefaultString = "0.5"
            };
            // The trapezoid ratio switches on crossSectionShape with the value 2, and unlike the
            // other dependents here its parent is set after the initializer; CrossSectionFactory
            // uses a ratio argument only in its trapezoid case.
            crossSectionTrapezoidRatio.SwitchProperty = crossSectionShape;
            crossSectionTrapezoidRatio.SetSwitchValue(2d);
            crossSectionTrapezoidRatio.ParentProperty = crossSectionShape;

            // Properties enter the root group in the order of these Add calls, and each dependent
            // property is added after the property it names as parent or switch.
            var properties = GetRootPropertyGroup();
            properties.Add(linkType);
            properties.Add(initialTravelerCapacity);
            properties.Add(trafficDirectionRule);
            properties.Add(initialDesiredDirection);
            properties.Add(entryRankingRule);
            properties.Add(entryRankingExpression);
            properties.Add(initialDesiredSpeed);
            properties.Add(entityAlignment);
            properties.Add(cellSpacingType);
            properties.Add(numberOfCells);
            properties.Add(cellSize);
            properties.Add(autoAlignCells);
            properties.Add(selectionWeight);
            properties.Add(drawnToScale);
            properties.Add(logicalLength);
            properties.Add(crossSectionShape);
            properties.Add(crossSectionTrapezoidRatio);

            // The states are declared in one order and appended in another: entryQueue is appended
            // before distanceFromFirstEdgeToEnd although it is declared after it.
            var transferInState = new StateVariableDefinition("TransferInState", true, false, NumericDataType.Integer)
            {
                Description = ResourceStrings.LinkTransferInStateDescription()
            };

            var desiredSpeed = new StateVariableDefinition("DesiredSpeed", false, false)
            {
                Description = ResourceStrings.LinkDesiredSpeedDescription()
            };
            // Unit types are set after construction for the numeric states and rates that carry a
            // physical quantity; transferInState, desiredDirection and currentTravelerCapacity get
            // none.
            desiredSpeed.SetUnitType(UnitType.TravelRate);

            var movement = new RateObject("Movement", false, false)
            {
                Description = ResourceStrings.LinkMovementDescription()
            };
            movement.SetUnitType(UnitType.Length);

            var distanceFromFirstEdgeToEnd = new AccelerationPropertyBag("DistanceFromFirstEdgeToEnd", true, true)
            {
                Description = ResourceStrings.LinkDistanceFromFirstEdgeToEndDescription()
            };
            distanceFromFirstEdgeToEnd.SetUnitType(UnitType.Length);

            // The entry queue holds LinkAvailability items and is created with the LinkEntryQueue
            // type; CanRemove is set after the initializer.
            var entryQueue = new QueueStateDefinition<LinkAvailability>("EntryQueue", QueueStateType.LinkEntryQueue)
            {
                Description = ResourceStrings.LinkEntryQueueDescription()
            };
            entryQueue.CanRemove = true;

            var desiredDirection = new StateVariableDefinition("DesiredDirection", false, false, NumericDataType.Integer)
            {
                Description = ResourceStrings.LinkDesiredDirectionDescription()
            };

            var currentTravelerCapacity = new StateVariableDefinition("CurrentTravelerCapacity", false, false, NumericDataType.Integer)
            {
                Description = ResourceStrings.LinkCurrentTravelerCapacityDescription()
            };

            var currentVolumeFlowIn = new RateObject("CurrentVolumeFlowIn", true, false)
            {
                Description = ResourceStrings.LinkCurrentVolumeFlowInDescription()
            };
            currentVolumeFlowIn.SetUnitType(UnitType.Volume);

            var currentVolumeFlowOut = new RateObject("CurrentVolumeFlowOut", true, false)
            {
                Description = ResourceStrings.LinkCurrentVolumeFlowOutDescription()
            };
            currentVolumeFlowOut.SetUnitType(UnitType.Volume);

            var currentWeightFlowIn = new RateObject("CurrentWeightFlowIn", true, false)
            {
                Description = ResourceStrings.LinkCurrentWeightFlowInDescription()
            };
            currentWeightFlowIn.SetUnitType(UnitType.Weight);

            var currentWeightFlowOut = new RateObject("CurrentWeightFlowOut", true, false)
            {
                Description = ResourceStrings.LinkCurrentWeightFlowOutDescription()
            };
            currentWeightFlowOut.SetUnitType(UnitType.Weight);

            // Contents is a combined volume and weight state built with the LinkContentsQueue
            // type, separate from the entry queue.
            var contents = new VolumeWeightState("Contents", QueueStateType.LinkContentsQueue)
            {
                Description = ResourceStrings.LinkContentsQueueDescription()
            };

            var availableVolumeFlowInRate = new StateVariableDefinition("AvailableVolumeFlowInRate", true, true, NumericDataType.Real)
            {
                Description = ResourceStrings.LinkAvailableVolumeFlowInRateDescription()
            };
            availableVolumeFlowInRate.SetUnitType(UnitType.VolumeFlowRate);

            var availableWeightFlowInRate = new StateVariableDefinition("AvailableWeightFlowInRate", true, true, NumericDataType.Real)
            {
                Description = ResourceStrings.LinkAvailableWeightFlowInRateDescription()
            };
            availableWeightFlowInRate.SetUnitType(UnitType.WeightFlowRate);

            var states = GetStates();
            states.AppendState(transferInState);
            states.AppendState(desiredSpeed);
            states.AppendState(movement);
            states.AppendState(entryQueue);
            states.AppendState(distanceFromFirstEdgeToEnd);
            states.AppendState(desiredDirection);
            states.AppendState(currentTravelerCapacity);
            states.AppendState(currentVolumeFlowIn);
            states.AppendState(currentVolumeFlowOut);
            states.AppendState(currentWeightFlowIn);
            states.AppendState(currentWeightFlowOut);
            states.AppendState(contents);
            states.AppendState(availableVolumeFlowInRate);
            states.AppendState(availableWeightFlowInRate);

            // Called last, after all properties and states are registered.
            DefineObjectClassElements(ObjectClass.Link);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LinkElement"/> class.
        /// </summary>
        /// <param name="name">The base class name.</param>
        /// <param name="session">The model that is to contain the definition.</param>
        /// <param name="classId">The <see cref="Guid"/> for the definition type.</param>
        /// <param name="context">The application context.</param>
        protected LinkElement(string name, ModelSession session, Guid classId, ServiceContainer context = null)
            : base(name, session, classId, context)
        {
            // Every LinkElement made through this constructor, including the shared one from the
            // private constructor, gets the Link description; the public constructor below calls
            // the base directly and skips this.
            SetDescription(ResourceStrings.LinkDescription());
        }

        /// <summary>
        /// Supplies DefaultName and ClassId, so CreateFromContext and Factory both produce a
        /// definition named "Link" with the Link class id.
        /// </summary>
        private LinkElement(ModelSession session, ServiceContainer context) : this(DefaultName, session, ClassId, context)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LinkElement"/> class derived from a parent class.
        /// </summary>
        /// <param name="name">The class name.</param>
        /// <param name="session">The model that is to contain the definition.</param>
        /// <param name="parentClass">The parent class whose default size is taken over.</param>
        /// <param name="appContext">The application context.</param>
        public LinkElement(string name, ModelSession session, LinkElement parentClass, ServiceContainer appContext = null)
            : base(name, session, parentClass, appContext)
        {
            // Copies the parent's default sizes once, as plain doubles, so later changes to the
            // parent's width or height do not reach this definition; with a null parent both stay
            // at 0.
            if (parentClass != null)
            {
                SetDefaultWidth(parentClass.GetDefaultWidth());
                SetDefaultHeight(parentClass.GetDefaultHeight());
            }
        }

        /// <inheritdoc/>
        public override Storage.ObjectDefinition CreateNewBaseClassDefinition()
        {
            // Returns a new LinkElement on each call, not the shared instance that GetOrCreate
            // keeps in the context.
            return CreateFromContext(Context);
        }

        /// <summary>
        /// Creates a new <see cref="LinkElement"/>.
        /// </summary>
        /// <param name="appContext">The application context.</param>
        /// <returns>The new <see cref="LinkElement"/>.</returns>
        public static LinkElement CreateFromContext(ServiceContainer appContext)
        {
            // The session is null, so the new definition is not tied to a model session by this
            // call.
            return new LinkElement(null, appContext);
        }

        /// <summary>
        /// Gets the shared <see cref="LinkElement"/> of the application context, creating it when needed.
        /// </summary>
        public static LinkElement GetOrCreate(ServiceContainer appContext)
        {
            // Builds the definition with Factory only when the context's slot is empty; later
            // calls with the same context return the stored instance.
            return appContext.GetOrCreateSlot<LinkElement>(ServiceContainer.ServiceSlot.Slot24, Factory);
        }

        protected override Storage.ObjectDefinition ImplicitBaseClassCore
        {
            // The implicit base is the shared FixedObjectDefinition of the same context, fetched
            // or created on each access.
            get { return FixedObjectDefinition.GetOrCreate(Context); }
        }

        public override ObjectInstance CreateInstance(string name)
        {
            // Every instance is a RouteLink with private scope; SetColor and the vertex functions
            // cast instances to RouteLink, and that cast relies on this.
            return new RouteLink(this, name, ElementScope.Private);
        }

        public override void GetInterfaceProcessInformation(ICollection<INamedIndexed> processes)
        {
            // Base processes are listed first, then those declared on LinkInterfaceProcess for the
            // Link class.
            base.GetInterfaceProcessInformation(processes);
            AddProcessInfos(processes, typeof(LinkInterfaceProcess), ObjectClass.Link);
        }

        public override bool DefaultRunnable
        {
            // New Link definitions are not runnable by default and, below, carry no resource logic
            // by default.
            get { return false; }
        }

        public override bool DefaultResourceLogic
        {
            get { return false; }
        }

        public override bool IsValidObjectType(ValidObjectType objectType)
        {
            // Accepts Link itself and leaves every other type to the base class, so a Link is
            // still valid wherever the base definition is.
            if (objectType == ValidObjectType.Link)
                return true;
            else
                return base.IsValidObjectType(objectType);
        }

        public override AutoCompleteChoiceType AutoCompleteChoiceType
        {
            // Expression autocomplete offers this definition as a link reference.
            get { return AutoCompleteChoiceType.LinkReference; }
        }

        public override ValueKind AutoCompleteChoiceIconIndex
        {
            get { return ValueKind.Value25; }
        }

        public override bool SupportsFacilityView
        {
            // Always reports false; the setter discards the value, so assigning true has no
            // effect.
            get => false;
            set
            {
            }
        }

        public override void GetAdditionalProperties(TreeItemList items, Bindings.ObjectDefinition definition)
        {
            base.GetAdditionalProperties(items, definition);

            // The three extra items go under the General category, which FindOrAdd creates when it
            // is missing.
            TreeItem category = items.FindOrAdd(ResourceStrings.CategoryName_General);
            // Each item edits through a DelegatedProperty that calls the Get and Set methods, so
            // grid edits are clamped to zero and raise the change events just as any other caller
            // would; 0d and DefaultColor are passed alongside the current value.
            items.Add(new TreeItem(ResourceStrings.PropertyLinkDefaultWidth(), category, GetDefaultWidth(), 0d, PropertyGridFeel.none,
                ResourceStrings.PropertyLinkDefaultWidthDescription(),
                new DelegatedProperty<double>(() => GetDefaultWidth(), value => SetDefaultWidth(value), null, null, null, null, null, null, null)));
            items.Add(new TreeItem(ResourceStrings.PropertyLinkDefaultHeight(), category, GetDefaultHeight(), 0d, PropertyGridFeel.none,
                ResourceStrings.PropertyLinkDefaultHeightDescription(),
                new DelegatedProperty<double>(() => GetDefaultHeight(), value => SetDefaultHeight(value), null, null, null, null, null, null, null)));
            items.Add(new TreeItem(ResourceStrings.LinkLinkColorDisplayName(), category, GetColor(), DefaultColor, PropertyGridFeel.color,
                ResourceStrings.LinkLinkColorDescription(),
                new DelegatedProperty<Color>(() => GetColor(), value => SetColor(value), null, null, null, null, null, null, null)));
        }

        /// <summary>
        /// Occurs when the display color changes.
        /// </summary>
        private event Action ColorChanged;

        /// <summary>
        /// The events are private, so these Add and Remove pairs are the only way for other code to
        /// subscribe or unsubscribe.
        /// </summary>
        public void AddColorChanged(Action handler)
        {
            this.ColorChanged += handler;
        }

        public void RemoveColorChanged(Action handler)
        {
            this.ColorChanged -= handler;
        }

        /// <summary>
        /// Gets the display color for new instances of the <see cref="LinkElement"/>.
        /// </summary>
        public Color GetColor()
        {
            return this._color;
        }

        /// <summary>
        /// Sets the display color for new instances of the <see cref="LinkElement"/> and refreshes the existing instances.
        /// </summary>
        public void SetColor(Color value)
        {
            // The order is store, raise ColorChanged, then tell each instance's parent that the
            // instance changed, so handlers and parents both see the new color; a null instance
            // list skips the loop, and instances with no Parent are passed over.
            this._color = value;
            this.OnColorChanged();

            if (this.GetInstances() != null)
            {
                // The foreach casts each instance to RouteLink, which CreateInstance always
                // produces; any other instance type would make this cast throw.
                foreach (RouteLink instance in this.GetInstances())
                {
                    instance.Parent?.NotifyElementChanged(instance);
                }
            }
        }
        /// <summary>
        /// Starts at DefaultColor, the same value passed as the default to the color item in the
        /// property grid.
        /// </summary>
        private Color _color = DefaultColor;
        private void OnColorChanged()
        {
            // Raising does nothing when no handler is subscribed, because of the null-conditional
            // invoke.
            this.ColorChanged?.Invoke();
        }

        /// <summary>
        /// Gets the default width for newly created instances of this Link on a 2D plane.
        /// </summary>
        public double GetDefaultWidth()
        {
            return this._defaultWidth;
        }

        /// <summary>
        /// Sets the default width for newly created instances of this Link; negative values become zero.
        /// </summary>
        public void SetDefaultWidth(double value)
        {
            // Math.Max clamps from below only: -3.5 becomes 0 and 2.5 stays 2.5, while NaN passes
            // through because Math.Max returns NaN when either argument is NaN. The event fires on
            // every call, even when the stored value does not change.
            this._defaultWidth = Math.Max(0, value);
            this.OnDefaultWidthChanged();
        }
        /// <summary>
        /// Width stays 0 until a parent's width, a grid edit or a saved attribute sets it.
        /// </summary>
        private double _defaultWidth = 0;
        private void OnDefaultWidthChanged()
        {
            this.DefaultWidthChanged?.Invoke();
        }
        /// <summary>
        /// Occurs when the default width has changed.
        /// </summary>
        private event Action DefaultWidthChanged;

        public void AddWidthChanged(Action handler)
        {
            this.DefaultWidthChanged += handler;
        }

        public void RemoveWidthChanged(Action handler)
        {
            this.DefaultWidthChanged -= handler;
        }

        /// <summary>
        /// Gets the default height for newly created instances of this Link on a 2D plane.
        /// </summary>
        public double GetDefaultHeight()
        {
            return this._defaultHeight;
        }

        /// <summary>
        /// Sets the default height for newly created instances of this Link; negative values become zero.
        /// </summary>
        public void SetDefaultHeight(double value)
        {
            // Clamped the same way as the width: -1 becomes 0, and the height event fires on every
            // call.
            this._defaultHeight = Math.Max(0, value);
            this.OnDefaultHeightChanged();
        }
        /// <summary>
        /// Height stays 0 until a parent's height, a grid edit or a saved attribute sets it.
        /// </summary>
        private double _defaultHeight = 0;
        private void OnDefaultHeightChanged()
        {
            this.DefaultHeightChanged?.Invoke();
        }
        /// <summary>
        /// Occurs when the default height has changed.
        /// </summary>
        private event Action DefaultHeightChanged;

        public void AddHeightChanged(Action handler)
        {
            this.DefaultHeightChanged += handler;
        }

        public void RemoveHeightChanged(Action handler)
        {
            this.DefaultHeightChanged -= handler;
        }

        /// <summary>
        /// Gets or sets the <see cref="LinkFlowConstraintMode"/> for new instances of the <see cref="LinkElement"/>.
        /// When it is 'Default', the mode of the base definition is used.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        public LinkFlowConstraintMode FlowConstraintMode
        {
            get
            {
                // Default means the value is not set on this definition. For example, with this
                // field Default and ParentFacility's mode set to another value, the getter returns
                // that other value; with no ParentFacility it returns Default.
                if (_flowConstraintMode != LinkFlowConstraintMode.Default)
                {
                    return _flowConstraintMode;
                }
                else
                {
                    // The lookup recurses, so a chain of definitions that all hold Default is
                    // walked until a definition with its own mode or no ParentFacility is reached.
                    if (ParentFacility != null)
                        return (ParentFacility as LinkElement).FlowConstraintMode;
                    else
                        return LinkFlowConstraintMode.Default;
                }
            }
            set
            {
                // Stores the value as given, so assigning Default hands the choice back to
                // ParentFacility.
                this._flowConstraintMode = value;
            }
        }

        protected override void WriteAttributesToXml(XmlWriter writer, ItemsDocumentWriter context)
        {
            // The base attributes come first; width and height are written with 0d passed as their
            // default value.
            base.WriteAttributesToXml(writer, context);
            XmlFormatter.WriteDoubleAttribute(writer, "DefaultWidth", GetDefaultWidth(), 0d);
            XmlFormatter.WriteDoubleAttribute(writer, "DefaultHeight", GetDefaultHeight(), 0d);
            // Writes the resolved property rather than the field, so a mode inherited from
            // ParentFacility is saved as this definition's own and is no longer Default after
            // reload.
            XmlFormatter.WriteEnumAttribute(writer, "FlowConstraintMode", FlowConstraintMode);
            XmlFormatter.WriteColorAttribute(writer, "Color", GetColor());
        }

        protected override void ReadAttributesFromXml(XmlReader reader, XmlReadContext context)
        {
            base.ReadAttributesFromXml(reader, context);
            // Each attribute is applied through the public setter, so loaded widths and heights
            // are clamped, the change events fire, and SetColor notifies the parents of any
            // existing instances.
            XmlFormatter.ReadBoolAttribute(reader, "DefaultWidth", (double value) => SetDefaultWidth(value));
            XmlFormatter.ReadBoolAttribute(reader, "DefaultHeight", (double value) => SetDefaultHeight(value));
            XmlFormatter.ReadBoolAttribute<LinkFlowConstraintMode>(reader, "FlowConstraintMode", value => FlowConstraintMode = value);
            XmlFormatter.ReadBoolAttribute(reader, "Color", (Color value) => SetColor(value));
        }

        #region ElementFunctions

        /// <summary>
        /// Each function in this group casts the run space to LinkElement2 and returns what it
        /// reports; a run space of another type makes the cast throw InvalidCastException.
        /// </summary>
        [ElementFunction("NumberTravelers")]
        public static double GetNumberTravelers(ElementRunSpace context, ExecutionContext ec)
        {
            return ((LinkElement2)context).GetNumberOnLink();
        }
        [ElementFunction("NumberTravelers.Minimum", IsStatisticFunction = true)]
        public static double GetMinNumberTravelers(ElementRunSpace context, ExecutionContext ec)
        {
            return ((LinkElement2)context).GetMinimumNumberOnLink();
        }
        [ElementFunction("NumberTravelers.Maximum", IsStatisticFunction = true)]
        public static double GetMaxNumberTravelers(ElementRunSpace context, ExecutionContext ec)
        {
            return ((LinkElement2)context).GetMaximumNumberOnLink();
        }
        [ElementFunction("NumberTravelers.Average", IsStatisticFunction = true)]
        public static double GetAverageNumberTravelers(ElementRunSpace context, ExecutionContext ec)
        {
            return ((LinkElement2)context).GetAverageNumberOnLink();
        }
        [ElementFunction("NumberTravelers.Entered", IsStatisticFunction = true)]
        public static double GetEnteredNumberTravelers(ElementRunSpace context, ExecutionContext ec)
        {
            return ((LinkElement2)context).GetNumberEntered();
        }
        [ElementFunction("NumberTravelers.Exited", IsStatisticFunction = true)]
        public static double GetExitedNumberTravelers(ElementRunSpace context, ExecutionContext ec)
        {
            return ((LinkElement2)context).GetNumberExited();
        }
        /// <summary>
        /// TimeOnLink functions share one function namespace, and their UnitType of Time marks
        /// their results as time values.
        /// </summary>
        [FunctionNamespace("TimeOnLink", 45)]
        [ElementFunction("TimeOnLink.Minimum", IsStatisticFunction = true, UnitType = UnitType.Time)]
        public static double GetMinTimeOnLink(ElementRunSpace context, ExecutionContext ec)
        {
            return ((LinkElement2)context).GetMinimumTimeOnLink();
        }
        [ElementFunction("TimeOnLink.Maximum", IsStatisticFunction = true, UnitType = UnitType.Time)]
        public static double GetMaxTimeOnLink(ElementRunSpace context, ExecutionContext ec)
        {
            return ((LinkElement2)context).GetMaximumTimeOnLink();
        }
        [ElementFunction("TimeOnLink.Average", IsStatisticFunction = true, UnitType = UnitType.Time)]
        public static double GetAverageTimeOnLink(ElementRunSpace context, ExecutionContext ec)
        {
            return ((LinkElement2)context).GetAverageTimeOnLink();
        }
        [ElementFunction("CurrentDirection")]
        public static double GetCurrentDirection(ElementRunSpace context, ExecutionContext ec)
        {
            // The traffic direction enum is cast to int so the expression receives its numeric
            // value.
            return (int)((LinkElement2)context).TrafficDirection();
        }
        [ElementFunction("NumberTravelers.Accumulated")]
        public static double GetAccumulatedNumberTravelers(ElementRunSpace context, ExecutionContext ec)
        {
            // The current accumulated count; the Minimum, Maximum and Average functions below
            // report statistics of the same quantity.
            return ((LinkElement2)context).GetNumberAccumulated();
        }
        [ElementFunction("NumberTravelers.Accumulated.Minimum", IsStatisticFunction = true)]
        public static double GetMinAccumulatedNumberTravelers(ElementRunSpace context, ExecutionContext ec)
        {
            return ((LinkElement2)context).GetMinimumNumberAccumulated();
        }
        [ElementFunction("NumberTravelers.Accumulated.Maximum", IsStatisticFunction = true)]
        public static double GetMaxAccumulatedNumberTravelers(ElementRunSpace context, ExecutionContext ec)
        {
            return ((LinkElement2)context).GetMaximumNumberAccumulated();
        }
        [ElementFunction("NumberTravelers.Accumulated.Average", IsStatisticFunction = true)]
        public static double GetAverageAccumulatedNumberTravelers(ElementRunSpace context, ExecutionContext ec)
        {
            return ((LinkElement2)context).GetAverageNumberAccumulated();
        }
        [ElementFunction("StartingNode", ElementReferenceReturnType = typeof(NodeObject))]
        public static ExpressionValue GetStartingNode(ElementRunSpace context, ExecutionContext ec)
        {
            // The start node is converted explicitly to an ExpressionValue so the expression can
            // use it as a NodeObject reference.
            return (ExpressionValue)((LinkElement2)context).StartNode();
        }
        [ElementFunction("EndingNode", ElementReferenceReturnType = typeof(NodeObject))]
        public static ExpressionValue GetEndingNode(ElementRunSpace context, ExecutionContext ec)
        {
            return (ExpressionValue)((LinkElement2)context).EndNode();
        }
        [FunctionNamespace("Vertices", 36)]
        [ElementFunction("Vertices.NumberItems")]
        public static double GetVerticesCount(ElementRunSpace context, ExecutionContext ec)
        {
            // Vertex functions read the RouteLink element instance rather than the run space; a
            // link with null vertices reports a count of 0.
            var elem = (RouteLink)context.MyElementInstance;
            return elem.vertices != null ? elem.vertices.Count() : 0;
        }
        [ElementFunction("Vertices.LocationOfItemAtIndex", new[] { "index" }, ExpressionResultTypeHint = ExpressionResultType.Location)]
        public static ExpressionValue ExpectedSetupTimeFor(ElementRunSpace context, ExecutionContext ec, ExpressionValue[] locations)
        {
            // The index is 1-based and truncated by the int cast, so 2.7 becomes 2.
            int index = (int)locations[0].GetNumber();
            var elem = (RouteLink)context.MyElementInstance;
            // For example, with three vertices, indexes 1 to 3 are valid and 3 returns
            // vertices[2]; 0 or 4 fall into this branch.
            if (elem.vertices == null || elem.vertices.Count() < index || index < 1)
            {
                // In debug runs an out-of-range index stops the run with a report; otherwise
                // Undefined is returned and the run continues.
                if (context.GetRunContext().IsDebugFlag())
                {
                    throw new ReportFailedException(string.Format(ResourceStrings.ErrorRuntimeReferenceIndexOutOfRangeException(), "Vertices.LocationOfItemAtIndex"));
                }
                else
                {
                    return (ExpressionValue)LocationData.Undefined;
                }
            }
            return (ExpressionValue)elem.vertices[index - 1];
        }
        [ElementFunction("CrossSectionalArea", UnitType = UnitType.Area)]
        public static double GetCrossSectionalArea(ElementRunSpace context, ExecutionContext ec)
        {
            var link = (LinkElement2)context;
            // The area comes from AreaForHeight2 evaluated at the current height in the size
            // state, so it follows that height as it changes.
            return link.AreaForHeight2(((ObjectRunSpace)link).GetSizeState().Height());
        }
        [ElementFunction("PlannedPathLoad")]
        public static double GetPlannedPathLoad(ElementRunSpace context, ExecutionContext ec)
        {
            // PlannedPathLoad is the link's queued count.
            return ((LinkElement2)context).QueuedCount();
        }
        [DeprecatedElementFunction("AccumulationLength")]
        public static double GetAccumulationLength(ElementRunSpace context, ExecutionContext ec)
        {
            // The deprecated name forwards to NumberTravelers.Accumulated, so both return the same
            // value.
            return GetAccumulatedNumberTravelers(context, ec);
        }
        [DeprecatedElementFunction("Vertices.ItemAtIndex", new[] { "index" }, ExpressionResultTypeHint = ExpressionResultType.Location)]
        public static ExpressionValue ExpectedOperationTimeFor(ElementRunSpace context, ExecutionContext ec, ExpressionValue[] locations)
        {
            // Forwards to LocationOfItemAtIndex, so the old name has the same 1-based index, range
            // check and debug behavior.
            return ExpectedSetupTimeFor(context, ec, locations);
        }

        #endregion ElementFunctions

        public override PropertyDefinition GetPropertyForLoad(string name, XmlReadContext context)
        {
            // The version bounds differ: TravelerCapacity maps for versions up to and including
            // 41, while Shape maps below 64 and TrapezoidRatio below 108. A version-41 file naming
            // TravelerCapacity gets InitialTravelerCapacity; a version-42 file falls through to
            // the base lookup.
            if (context.GetFileVersion() <= 41 && StringExtensions.IsSameIgnoreCaseAlt(name, "TravelerCapacity"))
            {
                return GetRootPropertyGroup().FindProperty("InitialTravelerCapacity", FactoryFlag.Flag0);
            }
            if (context.GetFileVersion() < 64 && StringExtensions.IsSameIgnoreCaseAlt(name, "Shape"))
            {
                return GetRootPropertyGroup().FindProperty("CrossSectionShape", FactoryFlag.Flag0);
            }
            if (context.GetFileVersion() < 108 && StringExtensions.IsSameIgnoreCaseAlt(name, "TrapezoidRatio"))
            {
                return GetRootPropertyGroup().FindProperty("CrossSectionTrapezoidRatio", FactoryFlag.Flag0);
            }
            return base.GetPropertyForLoad(name, context);
        }

        /// <summary>
        /// Holds only the value set on this definition, starting at the enum's default value;
        /// FlowConstraintMode reads it and falls back to ParentFacility when it equals Default.
        /// </summary>
        private LinkFlowConstraintMode _flowConstraintMode;

        /// <summary>
        /// Creates the cross-section shape profile for a link.
        /// </summary>
        internal static class CrossSectionFactory
        {
            /// <summary>
            /// Picks a profile from the shape; any value without its own case, like Rectangle, gets
            /// a RectangularShape, and ratio is used only for the trapezoid.
            /// </summary>
            public static IShapeProfile CreateShape(LinkCrossSectionShape shape, double width, double height, double ratio)
            {
                IShapeProfile profile;
                switch (shape)
                {
                    case LinkCrossSectionShape.Rectangle:
                        profile = new RectangularShape(width, height);
                        break;
                    case LinkCrossSectionShape.Circle:
                        // The circle profile also takes both width and height, the same arguments
                        // as the rectangle.
                        profile = new CircularTankLevel(width, height);
                        break;
                    case LinkCrossSectionShape.Trapezoid:
                        profile = new CrossSectionTrapezoid(width, height, ratio);
                        break;
                    default:
                        profile = new RectangularShape(width, height);
                        break;
                }
                return profile;
            }
        }
    }
}

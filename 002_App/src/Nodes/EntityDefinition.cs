/*
 * Defines the Entity object class: its schema, how it is created and loaded, and the functions
 * that expressions can call on an entity while a run is going. DefineSchema runs after the base
 * schema and adds travel and routing properties, runtime states and three events, in a fixed
 * order. The constructors, CreateWithContext and GetOrAddDefinition build the definition;
 * GetOrAddDefinition gets it through a service-container slot. Load hooks rename items found in
 * files below certain version numbers before handing off to the base class. The static functions
 * carry ElementFunction or DeprecatedElementFunction attributes, cast the run space to
 * TravelingEntity and read its location, path, sequence, queue, stock or batch data, returning
 * numbers that use 1 for true and 0 for false, or expression values.
 */
namespace Nodes
{
    /// <summary>
    /// Definition object for the Entity class. NestedCollection is its base type and, through
    /// ImplicitBaseClassCore and IsImplicitlySubclassedFrom, also the class it accepts as its
    /// implicit base. The schema is built in DefineSchema, and everything below DefineSchema is
    /// either construction, file-load handling or static expression functions.
    /// </summary>
    class EntityDefinition : Textures.NestedCollection
    {
        /// <summary>
        /// Fixed identity of the built-in Entity definition. The private constructor passes it as
        /// the oid, so every definition made by CreateWithContext or by DefinitionCreator carries
        /// this same id.
        /// </summary>
        public static readonly System.Guid DefinitionId = new System.Guid("{44DE6FB2-8CD3-479f-919E-C304FB8860DD}");
        /// <summary>
        /// Used by the private constructor as the definition name and by GetQualifiedName as the
        /// prefix before the localized default instance name. It is a static field that is not
        /// readonly, so an assignment changes both for later calls.
        /// </summary>
        static public string DefinitionName = "Entity";
        /// <inheritdoc/>
        new public static string? GetQualifiedName() => DefinitionName + "." + global::Localization.ResourceStrings.DefaultEntityInstanceName();
        /// <summary>
        /// Reports ObjectClass.Entity, the same class value DefineSchema passes to
        /// DefineObjectClassElements and GetInterfaceProcessInformation passes to AddProcessInfos.
        /// </summary>
        public override Dorvetec.ObjectClass MyObjectClass { get => Dorvetec.ObjectClass.Entity; }

        /// <inheritdoc/>
        protected override void DefineSchema()
        {
            // Runs first so the base group, states and events exist before the entity items below
            // are added. The appends that follow then place each entity item after whatever the
            // base added.
            base.DefineSchema();
            // The travel mode choice is backed by the EntityTravelMode enum. Its default is set as
            // text, and that text is the same as the third of the three display names set at the
            // end of the next line.
            Storage.EnumProperty travelModeProperty = new("InitialTravelMode", typeof(Dorvetec.DorvetecEnums.EntityTravelMode));
            travelModeProperty.DisplayName = global::Localization.ResourceStrings.EntityInitialTravelModeDisplayName(); travelModeProperty.Description = global::Localization.ResourceStrings.EntityInitialTravelModeDescription(); travelModeProperty.CategoryName = global::Localization.ResourceStrings.CategoryName_TravelLogic; travelModeProperty.DefaultString = "Network If Possible"; travelModeProperty.SetValueDisplayNames(new[] { "Free Space Only", "Network Only", "Network If Possible" });
            // An optional reference to a network element: RequiredValue is false, an empty choice
            // shows as NetworkDefinition.NoNetworkLabel, and the default is
            // NetworkDefinition.GlobalScope.
            LogExpressions.ElementReferenceProperty networkProperty = new("InitialNetwork", typeof(App.Inventory.NetworkElement));
            networkProperty.DisplayName = global::Localization.ResourceStrings.EntityInitialNetworkDisplayName(); networkProperty.Description = global::Localization.ResourceStrings.EntityInitialNetworkDescription(); networkProperty.CategoryName = global::Localization.ResourceStrings.CategoryName_TravelLogic; networkProperty.NullString = global::App.Inventory.NetworkDefinition.NoNetworkLabel; networkProperty.DefaultString = global::App.Inventory.NetworkDefinition.GlobalScope; networkProperty.RequiredValue = false;
            // Four display names and four visibility flags are set for the turnaround enum. The
            // first flag is false, so Default is marked not visible, while Exit & Re-enter (also
            // the default), Rotate In Place and Reverse are marked visible.
            Storage.EnumProperty turnaroundProperty = new("NetworkTurnaroundMethod", typeof(Dorvetec.DorvetecEnums.NetworkTurnaroundMethod));
            turnaroundProperty.DisplayName = global::Localization.ResourceStrings.EntityNetworkTurnaroundMethodDisplayName(); turnaroundProperty.Description = global::Localization.ResourceStrings.EntityNetworkTurnaroundMethodDescription(); turnaroundProperty.CategoryName = global::Localization.ResourceStrings.CategoryName_TravelLogic; turnaroundProperty.DefaultString = "Exit & Re-enter"; turnaroundProperty.SetVisibleValues(new[] { false, true, true, true }); turnaroundProperty.SetValueDisplayNames(new[] { "Default", "Exit & Re-enter", "Rotate In Place", "Reverse" });
            // Priority is a free expression whose default text is 1.0. It goes under the routing
            // category together with the sequence property that follows.
            Storage.ExpressionProperty priorityProperty = new("InitialPriority");
            priorityProperty.DisplayName = global::Localization.ResourceStrings.EntityInitialPriorityDisplayName(); priorityProperty.Description = global::Localization.ResourceStrings.EntityInitialPriorityDescription(); priorityProperty.CategoryName = global::Localization.ResourceStrings.CategoryName_RoutingLogic; priorityProperty.DefaultString = "1.0";
            // The sequence table reference is optional, and its default is an empty string.
            Tables.SequencePropertyDefinition sequenceProperty = new("InitialSequence");
            sequenceProperty.DisplayName = global::Localization.ResourceStrings.EntityInitialSequenceDisplayName(); sequenceProperty.Description = global::Localization.ResourceStrings.EntityInitialSequenceDescription(); sequenceProperty.CategoryName = global::Localization.ResourceStrings.CategoryName_RoutingLogic; sequenceProperty.DefaultString = string.Empty; sequenceProperty.RequiredValue = false;
            // The local variable is named CanEnterObjects, but the property is stored as
            // CanTransferInAndOutOfObjects. GetPropertyForLoad maps a property named
            // CanEnterObjects in files below version 31 onto this one. Its default is True.
            Storage.BooleanPropertyDefinition CanEnterObjects = new("CanTransferInAndOutOfObjects");
            CanEnterObjects.DisplayName = global::Localization.ResourceStrings.EntityCanTransferInAndOutOfObjectsDisplayName(); CanEnterObjects.Description = global::Localization.ResourceStrings.EntityCanTransferInAndOutOfObjectsDescription(); CanEnterObjects.CategoryName = global::Localization.ResourceStrings.CategoryName_AdvancedOptions; CanEnterObjects.DefaultString = "True";
            // Time-valued expression whose default text is Infinity. Unlike the Gantt visibility
            // expression below, it does not call SetInfinityAllowed(false).
            Storage.ExpressionProperty dueDateProperty = new("DueDateExpression");
            dueDateProperty.DisplayName = global::Localization.ResourceStrings.EntityDueDateExpressionDisplayName(); dueDateProperty.Description = global::Localization.ResourceStrings.EntityDueDateExpressionDescription(); dueDateProperty.CategoryName = global::Localization.ResourceStrings.CategoryName_AdvancedOptions; dueDateProperty.DefaultString = "Infinity"; dueDateProperty.SetUnitType(global::ModelElements.NumericProperty.NumericPropertyUnitType.Time); dueDateProperty.SetDefaultUnitSubType(0);
            // Gantt visibility defaults to True, and SetInfinityAllowed(false) turns off infinity
            // for this expression.
            Storage.ExpressionProperty ganttVisibilityProperty = new("GanttVisibilityExpression");
            ganttVisibilityProperty.DisplayName = global::Localization.ResourceStrings.EntityGanttVisibilityExpressionDisplayName(); ganttVisibilityProperty.Description = global::Localization.ResourceStrings.EntityGanttVisibilityExpressionDescription(); ganttVisibilityProperty.CategoryName = global::Localization.ResourceStrings.CategoryName_AdvancedOptions; ganttVisibilityProperty.DefaultString = "True"; ganttVisibilityProperty.SetInfinityAllowed(false);
            // All eight properties go into the root group in this order, after anything the base
            // placed there.
            this.GetRootPropertyGroup().Add(travelModeProperty); this.GetRootPropertyGroup().Add(networkProperty); this.GetRootPropertyGroup().Add(turnaroundProperty); this.GetRootPropertyGroup().Add(priorityProperty); this.GetRootPropertyGroup().Add(sequenceProperty); this.GetRootPropertyGroup().Add(CanEnterObjects); this.GetRootPropertyGroup().Add(dueDateProperty); this.GetRootPropertyGroup().Add(ganttVisibilityProperty);
            // Priority starts at 0.0. This state and Volume, Weight, CurrentTravelMode and
            // CurrentNetwork below all pass false for both flags; only CellRange passes true for
            // both.
            Bindings.StateVariableDefinition priorityState = new(@"Priority", false, false);
            priorityState.Description = global::Localization.ResourceStrings.EntityPriorityDescription(); priorityState.CurrentValue = 0.0;
            Storage.RateObject cellRangeState = new("CellRange", true, true);
            cellRangeState.Description = global::Localization.ResourceStrings.EntityCellRangeDescription();
            // Queue of visit requests, tagged with the EntityVisitRequestQueue type.
            Definitions.QueueStateDefinition<PropertyGrid.IVisitRequest> visitRequestQueue = new("VisitRequestQueue", Dorvetec.Containers.QueueStateType.EntityVisitRequestQueue);
            visitRequestQueue.Description = global::Localization.ResourceStrings.EntityVisitRequestQueueDescription();
            // BatchMembers is a VolumeWeightState tagged with the EntityBatchMembersQueue type.
            // IsBatchMember and BatchParent below test for the BatchMembersQueue location type.
            App.Collections.VolumeWeightState batchMembersQueue = new("BatchMembers", Dorvetec.Containers.QueueStateType.EntityBatchMembersQueue);
            batchMembersQueue.Description = global::Localization.ResourceStrings.EntityBatchMembersDescription();
            // Volume and Weight both start at 1.0.
            PrimaryUnitDefinition volumeState = new(@"Volume", false, false);
            volumeState.Description = global::Localization.ResourceStrings.EntityVolumeDescription(); volumeState.CurrentValue = 1.0;
            SecondaryUnitDefinition weightState = new(@"Weight", false, false);
            weightState.Description = global::Localization.ResourceStrings.EntityWeightDescription(); weightState.CurrentValue = 1.0;
            // The current travel mode is held as an integer-typed numeric state, while
            // InitialTravelMode above is an enum property.
            Bindings.StateVariableDefinition travelModeState = new(@"CurrentTravelMode", false, false, Dorvetec.DorvetecEnums.NumericDataType.Integer);
            travelModeState.Description = global::Localization.ResourceStrings.EntityCurrentTravelModeDescription();
            // Needs Context at this point, because the state's element type is the network
            // definition looked up for this context.
            LogExpressions.ElementTypeGridItem networkState = new("CurrentNetwork", false, false, global::App.Inventory.NetworkDefinition.GetDefinition(Context));
            networkState.Description = global::Localization.ResourceStrings.EntityCurrentNetworkDescription();
            // States are appended in a fixed order after any base states. StateForBinding fetches
            // a state by position 10, so adding, removing or reordering states here or in the base
            // changes which state that position returns.
            this.GetStates().AppendState(priorityState); this.GetStates().AppendState(cellRangeState); this.GetStates().AppendState(visitRequestQueue); this.GetStates().AppendState(batchMembersQueue); this.GetStates().AppendState(volumeState); this.GetStates().AppendState(weightState); this.GetStates().AppendState(travelModeState); this.GetStates().AppendState(networkState);
            // The Engaged, Transferring and Transferred events are created here and added in this
            // order on the line below.
            Recording.EventDefinition engagedEvent = new("Engaged", false);
            engagedEvent.Description = global::Localization.ResourceStrings.EntityEngagedEventDescription();
            Recording.EventDefinition transferringEvent = new(@"Transferring", false);
            transferringEvent.Description = global::Localization.ResourceStrings.EntityTransferringEventDescription();
            Recording.EventDefinition transferredEvent = new(@"Transferred", false);
            transferredEvent.Description = global::Localization.ResourceStrings.EntityTransferredEventDescription();
            this.GetEvents().AddEvent(engagedEvent); this.GetEvents().AddEvent(transferringEvent); this.GetEvents().AddEvent(transferredEvent);
            // Called last, after all properties, states and events above exist, to add the
            // elements for ObjectClass.Entity.
            this.DefineObjectClassElements(Dorvetec.ObjectClass.Entity);
        }

        /// <inheritdoc/>
        protected EntityDefinition(string definitionName, App.Experiments.ModelSession dataManager, System.Guid oid, Constraints.ServiceContainer appContext = null!) : base(definitionName, dataManager, oid, appContext)
        {
            // Only this constructor sets the description here. The public constructor that takes a
            // parent class calls the base without setting one.
            this.SetDescription(global::Localization.ResourceStrings.EntityDescription());
        }

        /// <inheritdoc/>
        private EntityDefinition(App.Experiments.ModelSession dataManager, Constraints.ServiceContainer appContext) : this(EntityDefinition.DefinitionName, dataManager, EntityDefinition.DefinitionId, appContext) { }

        /// <inheritdoc/>
        public EntityDefinition(string name, App.Experiments.ModelSession dataManager, Storage.ObjectDefinition parentClass, Constraints.ServiceContainer appContext = null!) : base(name, dataManager, parentClass, appContext) { }

        /// <inheritdoc/>
        public override Storage.ObjectDefinition CreateNewBaseClassDefinition() => EntityDefinition.CreateWithContext(Context);
        /// <summary>
        /// Builds a new Entity definition through the private constructor with no model session, so
        /// it has DefinitionName and DefinitionId. CreateNewBaseClassDefinition calls it with this
        /// definition's Context. Each call makes a new object; GetOrAddDefinition instead goes
        /// through the container slot.
        /// </summary>
        public static EntityDefinition CreateWithContext(Constraints.ServiceContainer appContext) => new((App.Experiments.ModelSession)null!, appContext);

        /// <summary>
        /// Returns the result of GetOrCreateSlot for Slot22 of the given container, with
        /// DefinitionCreator as the builder for that slot.
        /// </summary>
        public static EntityDefinition GetOrAddDefinition(Constraints.ServiceContainer appContext) => (appContext.GetOrCreateSlot(global::Constraints.ServiceContainer.ServiceSlot.Slot22, DefinitionCreator));
        /// <summary>
        /// Stored once in a static readonly field, so GetOrAddDefinition passes the same delegate
        /// instance on every call. Like CreateWithContext, it uses the private constructor with no
        /// session.
        /// </summary>
        private static readonly System.Func<global::Constraints.ServiceContainer, EntityDefinition> DefinitionCreator = context => new EntityDefinition((App.Experiments.ModelSession)null!, context);

        /// <inheritdoc/>
        protected override bool IsImplicitlySubclassedFrom(Storage.ObjectDefinition isBaseClass)
        {
            // Anything the base already treats as an implicit base class is accepted unchanged.
            if (base.IsImplicitlySubclassedFrom(isBaseClass))
            {
                return true;
            }
            // NestedCollection is also accepted, matched by model id. This is the same definition
            // that ImplicitBaseClassCore returns, so any definition object carrying that id
            // counts, not just the instance held by this context.
            return isBaseClass.GetModelId() == global::Textures.NestedCollection.DefinitionGuid;
        }

        /// <inheritdoc/>
        protected override Storage.ObjectDefinition ImplicitBaseClassCore => global::Textures.NestedCollection.GetOrAddDefinition(Context);

        /// <inheritdoc/>
        public override Bindings.ObjectInstance CreateInstance(string name) => new VolumeElement(this, name, Dorvetec.DorvetecEnums.ElementScope.Private);

        /// <inheritdoc/>
        public override void GetInterfaceProcessInformation(System.Collections.Generic.ICollection<PropertyGrid.INamedIndexed> allIfps)
        {
            // Base entries are added first, and the entity entries follow them in the same
            // collection.
            base.GetInterfaceProcessInformation(allIfps);
            // Holds the ecountList values passed to AddProcessInfos: only 1 when ResourceLogic is
            // true, otherwise 1, 2 and 3.
            System.Collections.Generic.List<int> ecountList = new();
            ecountList.Add(1);
            if (this.ResourceLogic == false)
            {
                ecountList.AddRange(new int[] { 2, 3 });
            }
            // Registers the EntityInterfaceProcess entries for ObjectClass.Entity with the values
            // collected above.
            this.AddProcessInfos(allIfps, typeof(Dorvetec.Containers.EntityInterfaceProcess), Dorvetec.ObjectClass.Entity, ecountList);
        }

        /// <inheritdoc/>
        public override bool IsValidObjectType(Dorvetec.DorvetecEnums.ValidObjectType objectType)
        {
            // Pallet is accepted in addition to whatever the base allows. It is checked first, so
            // the base is not asked about Pallet.
            return objectType == Dorvetec.DorvetecEnums.ValidObjectType.Pallet || base.IsValidObjectType(objectType);
        }

        /// <inheritdoc/>
        public override Dorvetec.AutoCompleteChoiceType AutoCompleteChoiceType => Dorvetec.AutoCompleteChoiceType.EntityReference;

        /// <inheritdoc/>
        public override global::Expressions2.ValueKind AutoCompleteChoiceIconIndex => global::Expressions2.ValueKind.Value9;

        /// <inheritdoc/>
        public override Bindings.StateVariableDefinition StateForBinding(string bindingPropertyName)
        {
            // A case-insensitive match on BatchQueue is answered from the state list by position,
            // not by name. Any other binding name goes to the base.
            if (global::ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(bindingPropertyName, @"BatchQueue"))
            {
                return this.GetStates().GetStateAt(10);
            }
            return base.StateForBinding(bindingPropertyName);
        }

        /// <summary>
        /// For files below version 19, renames two process names to their MoveRequest forms,
        /// setting both the display name and the full name. A renamed entry returns before the base
        /// is called, so only entries that are not renamed reach the base handling.
        /// </summary>
        internal override void DoInterfaceProcessNameFixup(Xml.XmlReadContext readContext, ref string eventDisplayName, ref string eventName)
        {
            if (readContext.GetFileVersion() < 19)
            {
                // The IsNullOrEmpty test runs before the comparison. The comparison ignores case,
                // so entity.onevaluatingvisitrequest is renamed as well.
                if (!string.IsNullOrEmpty(eventName) && global::ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(eventName, @"Entity.OnEvaluatingVisitRequest"))
                {
                    eventDisplayName = "OnEvaluatingMoveRequest"; eventName = "Entity.OnEvaluatingMoveRequest";
                    return;
                }
                if (!string.IsNullOrEmpty(eventName) && global::ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(eventName, @"Entity.OnVisitRequestAccepted"))
                {
                    eventDisplayName = "OnMoveRequestAccepted"; eventName = "Entity.OnMoveRequestAccepted";
                    return;
                }
            }
            // The null-forgiving operators only satisfy nullable checks on the ref arguments; the
            // values pass through unchanged.
            base.DoInterfaceProcessNameFixup(readContext, ref eventDisplayName!, ref eventName!);
        }

        /// <inheritdoc/>
        internal override string? GetPropertyValueFixup(Xml.XmlReadContext readContext, string? propertyValue)
        {
            // For files below version 19, the same two renames are applied inside property text.
            // The result, changed or not, then still goes through the base.
            if (readContext.GetFileVersion() < 19)
            {
                // The name must stand alone: it must come after the start of the text or a
                // character that is not a letter, digit or underscore, and before such a character
                // or the end. Groups 1 and 2 capture these boundary characters, and $1 and $2 put
                // them back. Only the name is case-insensitive. For example,
                // Entity.OnEvaluatingVisitRequest becomes Entity.OnEvaluatingMoveRequest, but
                // MyOnEvaluatingVisitRequest is left alone because y is a word character.
                string std = @"(^|[^\w_])(?i:OnEvaluatingVisitRequest)([^\w_]|$)";
                // default passes RegexOptions.None. The five-second timeout makes Regex.Replace
                // throw RegexMatchTimeoutException if matching runs past that limit.
                propertyValue = System.Text.RegularExpressions.Regex.Replace(propertyValue, std, @"$1OnEvaluatingMoveRequest$2", default, System.TimeSpan.FromSeconds(5));
                propertyValue = System.Text.RegularExpressions.Regex.Replace(propertyValue, @"(^|[^\w_])(?i:OnVisitRequestAccepted)([^\w_]|$)", @"$1OnMoveRequestAccepted$2", default, System.TimeSpan.FromSeconds(5));
            }
            return base.GetPropertyValueFixup(readContext, propertyValue);
        }

        /// <inheritdoc/>
        public override Properties2.PropertyDefinition GetPropertyForLoad(string propertyName, Xml.XmlReadContext readContext)
        {
            // The version test comes first, so in files at version 31 or later a CanEnterObjects
            // name goes to the base lookup.
            if (readContext.GetFileVersion() < 31 && global::ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(propertyName, @"CanEnterObjects"))
            {
                // A direct cast: a found item of some other type throws InvalidCastException, and
                // a null result passes through as null.
                return (Properties2.PropertyDefinition)this.GetRootPropertyGroup().FindProperty("CanTransferInAndOutOfObjects", global::AllocationModel.FactoryFlag.Flag0);
            }
            return base.GetPropertyForLoad(propertyName, readContext);
        }

        /// <summary>
        /// The cast through object lets the compiler accept a conversion between types it cannot
        /// relate; at run time it throws InvalidCastException unless the run space is a
        /// TravelingEntity. EntityType then views the entity as a PopulationAgent and returns the
        /// owner of its display path.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("EntityType", ElementReferenceReturnType = typeof(EntityDefinition), IsPopulationParentReference = true)]
        public static global::Expressions2.ExpressionValue GetEntityType(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context) => ((Textures.PopulationAgent)(TravelingEntity)(object)runSpace).GetDisplayPath().Owner();
        /// <summary>
        /// The current node is returned as it is, with no NothingValue substitution, unlike
        /// CurrentLink below.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("CurrentNode", ElementReferenceReturnType = typeof(NodeObject))]
        public static global::Expressions2.ExpressionValue GetCurrentNode(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context) => ((TravelingEntity)(object)runSpace).CurrentNode;
        [Dorvetec.Containers.ElementFunction("PreviousNode", ElementReferenceReturnType = typeof(NodeObject))]
        public static global::Expressions2.ExpressionValue GetPreviousNode(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context) => ((TravelingEntity)(object)runSpace).GetPreviousNode();
        [Dorvetec.Containers.ElementFunction("DestinationNode", ElementReferenceReturnType = typeof(NodeObject))]
        public static global::Expressions2.ExpressionValue GetDestinationNode(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context) => ((TravelingEntity)(object)runSpace).DestinationNode;
        [Dorvetec.Containers.ElementFunction("CurrentRoutingGroup", ElementReferenceReturnType = typeof(App.Inventory.RoutingGroupDefinition))]
        public static global::Expressions2.ExpressionValue GetCurrentRoutingGroup(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context) => ((TravelingEntity)(object)runSpace).GetCurrentRoutingGroup();
        /// <summary>
        /// Returns the tail link, or NothingValue in place of a null when there is none.
        /// GetTailLink is called twice.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("CurrentLink", ElementReferenceReturnType = typeof(LinkElement))]
        public static global::Expressions2.ExpressionValue GetCurrentLink(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
        {
            TravelingEntity entity = (TravelingEntity)(object)runSpace;
            if (entity.GetTailLink() is null)
                return global::Expressions2.ExpressionValue.NothingValue;
            return entity.GetTailLink();
        }
        /// <summary>
        /// TrailingLink reads the head link and follows the same NothingValue rule as CurrentLink.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("TrailingLink", ElementReferenceReturnType = typeof(LinkElement))]
        public static global::Expressions2.ExpressionValue GetTrailingLink(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
        {
            TravelingEntity entity = (TravelingEntity)(object)runSpace;
            if (entity.GetHeadLink() is null)
                return global::Expressions2.ExpressionValue.NothingValue;
            return entity.GetHeadLink();
        }
        /// <summary>
        /// CurrentConnectorLink reads GetPendingLink, and LastLinkUsed below reads GetQueuedLink.
        /// Both are returned without a null check.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("CurrentConnectorLink", ElementReferenceReturnType = typeof(LinkElement))]
        public static global::Expressions2.ExpressionValue GetCurrentConnectorLink(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context) => ((TravelingEntity)(object)runSpace).GetPendingLink();
        [Dorvetec.Containers.ElementFunction("LastLinkUsed", ElementReferenceReturnType = typeof(LinkElement))]
        public static global::Expressions2.ExpressionValue GetLastLinkUsed(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context) => ((TravelingEntity)(object)runSpace).GetQueuedLink();
        [Dorvetec.Containers.ElementFunction("NextEntityAheadOnLink", ElementReferenceReturnType = typeof(EntityDefinition))]
        public static global::Expressions2.ExpressionValue GetNextEntityAheadOnLink(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context) => ((TravelingEntity)(object)runSpace).GetEntityAheadOnLink();
        [Dorvetec.Containers.ElementFunction("NextEntityBehindOnLink", ElementReferenceReturnType = typeof(EntityDefinition))]
        public static global::Expressions2.ExpressionValue GetNextEntityBehindOnLink(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context) => ((TravelingEntity)(object)runSpace).GetEntityBehindOnLink();
        [Dorvetec.Containers.ElementFunction("CurrentStation", ElementReferenceReturnType = typeof(Definitions.StationDefinition))]
        public static global::Expressions2.ExpressionValue GetCurrentStation(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context) => ((TravelingEntity)(object)runSpace).GetStationRef();
        /// <summary>
        /// IsParked is 1 while IsAtStation holds and 0 otherwise.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("IsParked")]
        public static double IsParked(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context) => (((TravelingEntity)(object)runSpace).IsAtStation()) ? 1 : 0;
        /// <summary>
        /// 1 only when the entity's location type is BatchMembersQueue.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("IsBatchMember")]
        public static double IsBatchMember(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context) => ((TravelingEntity)(object)runSpace).CurrentLocationType == Dorvetec.EntityLocationType.BatchMembersQueue ? 1 : 0;
        /// <summary>
        /// Uses the same location test as IsBatchMember. The null-forgiving operator relies on
        /// CurrentParentObjectRunSpace being set whenever the entity is in a batch members queue.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("BatchParent", ElementReferenceReturnType = typeof(EntityDefinition))]
        public static global::Expressions2.ExpressionValue GetBatchParent(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
        {
            TravelingEntity entity = (TravelingEntity)(object)runSpace;
            if (entity.CurrentLocationType != Dorvetec.EntityLocationType.BatchMembersQueue)
                return global::Expressions2.ExpressionValue.NothingValue;
            return entity.CurrentParentObjectRunSpace!;
        }
        /// <summary>
        /// ReservedTransporter is read from GetOccupiedSegment with no null check.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("ReservedTransporter", ElementReferenceReturnType = typeof(TransporterDefinition))]
        public static global::Expressions2.ExpressionValue GetReservedTransporter(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context) => ((TravelingEntity)(object)runSpace).GetOccupiedSegment();
        /// <summary>
        /// 1 when GetRidingTransporter returns an object and 0 when it returns null.
        /// CurrentTransporter below returns that same object.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("IsRiding")]
        public static double IsRiding(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context) => ((TravelingEntity)(object)runSpace).GetRidingTransporter() is null ? 0 : 1;
        /// <summary>
        /// 1 if the entity is flagged as reversed, or its Speed is negative, or its Speed is
        /// exactly zero and its Rate is negative. For example, Speed 0 and Rate -0.5 gives 1, while
        /// Speed 0 and Rate 0 gives 0 unless the entity is reversed. ShouldReportStatistics is
        /// called up to three times.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("IsTravelingInReverse")]
        public static double IsTravelingInReverse(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context) => ((TravelingEntity)(object)runSpace).IsReversed() || ((Textures.PopulationAgent)(TravelingEntity)(object)runSpace).ShouldReportStatistics().Speed() < 0.0 || (((Textures.PopulationAgent)(TravelingEntity)(object)runSpace).ShouldReportStatistics().Speed() == 0.0 && ((Textures.PopulationAgent)(TravelingEntity)(object)runSpace).ShouldReportStatistics().Rate() < 0.0) ? 1 : 0;
        [Dorvetec.Containers.ElementFunction("CurrentTransporter", ElementReferenceReturnType = typeof(TransporterDefinition))]
        public static global::Expressions2.ExpressionValue GetCurrentTransporter(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context) => ((TravelingEntity)(object)runSpace).GetRidingTransporter();
        /// <summary>
        /// Number of links in the planned path, or 0 when FacilityRef is null.
        /// </summary>
        [Dorvetec.Containers.FunctionNamespace("PlannedPath.Links", 25)]
        [Dorvetec.Containers.ElementFunction("PlannedPath.Links.NumberItems")]
        public static double GetPlannedLinkCount(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context) => (((TravelingEntity)(object)runSpace).FacilityRef?.Links.Count) ?? 0;
        /// <summary>
        /// Both the first and last planned link return NothingValue when there is no path or it has
        /// no links.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("PlannedPath.Links.FirstItem", ElementReferenceReturnType = typeof(LinkElement))]
        public static global::Expressions2.ExpressionValue GetFirstPlannedLink(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
        {
            TravelingEntity entity = (TravelingEntity)(object)runSpace;
            if (entity.FacilityRef != null && entity.FacilityRef.Links.Count > 0)
            {
                return entity.FacilityRef.Links[0];
            }
            return global::Expressions2.ExpressionValue.NothingValue;
        }
        [Dorvetec.Containers.ElementFunction("PlannedPath.Links.LastItem", ElementReferenceReturnType = typeof(LinkElement))]
        public static global::Expressions2.ExpressionValue GetLastPlannedLink(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
        {
            TravelingEntity entity = (TravelingEntity)(object)runSpace;
            if (entity.FacilityRef != null && entity.FacilityRef.Links.Count > 0)
            {
                return entity.FacilityRef.Links[entity.FacilityRef.Links.Count - 1];
            }
            return global::Expressions2.ExpressionValue.NothingValue;
        }
        /// <summary>
        /// Takes a 1-based index. The number is truncated to int, so 2.7 reads as 2. With 4 links,
        /// index 4 gives Links[3], while 0 or 5 is out of range.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("PlannedPath.Links.ItemAtIndex", new string[] { "index" }, ElementReferenceReturnType = typeof(LinkElement))]
        public static global::Expressions2.ExpressionValue GetPlannedLinkAtIndex(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context, global::Expressions2.ExpressionValue[] args)
        {
            TravelingEntity entity = (TravelingEntity)(object)runSpace;
            int index = (int)args[0].GetNumber();
            if (entity.FacilityRef == null || entity.FacilityRef.Links.Count < index || index < 1)
            {
                // Out-of-range handling follows the run setting: either throw a
                // ReportFailedException naming this function, or return NothingValue.
                if (((LogExpressions.ElementRunSpace)entity).GetRunContext().ThrowErrorIfIndexOutOfRangeWhenEvaluatingAnItemAtIndexFunction())
                {
                    throw new global::Expressions2.ReportFailedException(string.Format(global::Localization.ResourceStrings.ErrorRuntimeReferenceIndexOutOfRangeException(), "PlannedPath.Links.ItemAtIndex"));
                }
                else
                {
                    return global::Expressions2.ExpressionValue.NothingValue;
                }
            }
            else
            {
                return entity.FacilityRef.Links[index - 1];
            }
        }
        /// <summary>
        /// Returns a 1-based position. IndexOf gives -1 for a link not in the path, so adding 1
        /// turns that into 0, the same value returned when there is no path.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("PlannedPath.Links.IndexOfItem", new string[] { "link" })]
        public static double GetPlannedLinkIndexOf(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context, global::Expressions2.ExpressionValue[] args)
        {
            TravelingEntity entity = (TravelingEntity)(object)runSpace;
            // The as cast turns any argument that is not a LinkElement2 into null, which leads to
            // 0.
            LinkElement2 link = args[0].GetElement() as LinkElement2;
            if (link != null && entity.FacilityRef != null)
            {
                return entity.FacilityRef.Links.IndexOf(link) + 1;
            }
            return 0;
        }
        /// <summary>
        /// Same checks as IndexOfItem, but the answer is 1 or 0 from Contains.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("PlannedPath.Links.Contains", new string[] { "link" })]
        public static double PlannedLinkContains(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context, global::Expressions2.ExpressionValue[] args)
        {
            TravelingEntity entity = (TravelingEntity)(object)runSpace;
            LinkElement2 link = args[0].GetElement() as LinkElement2;
            if (link != null && entity.FacilityRef != null)
            {
                return entity.FacilityRef.Links.Contains(link) ? 1 : 0;
            }
            return 0;
        }
        /// <summary>
        /// The current job step is the sequence index plus one, so it is 1-based: index 0 reads as
        /// step 1.
        /// </summary>
        [Dorvetec.Containers.FunctionNamespace("Sequence", 28)]
        [Dorvetec.Containers.ElementFunction("Sequence.CurrentJobStep")]
        public static double GetCurrentJobStep(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context) => ((TravelingEntity)(object)runSpace).GetSequenceIndex() + 1;
        /// <summary>
        /// Counts the primary table's rows for the active run space. DestinationNodes,
        /// DestinationNodes.NumberItems and SequenceTableRowCount all return this same count.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("Sequence.NumberJobSteps")]
        public static double GetJobStepCount(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
        {
            TravelingEntity entity = (TravelingEntity)(object)runSpace;
            return entity.tableRowReferences.CountRows(entity.tableRowReferences.PrimaryTable(), entity.tableRowReferences.ActiveRunSpace());
        }
        /// <summary>
        /// Subtracts the sequence index, floored at zero, from the row count. For example, 5 rows
        /// at index 2 (step 3) gives 3, which includes the current step; index -1 subtracts nothing
        /// and gives 5.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("Sequence.NumberJobStepsRemaining")]
        public static double GetRemainingJobStepCount(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
        {
            TravelingEntity entity = (TravelingEntity)(object)runSpace;
            return entity.tableRowReferences.CountRows(entity.tableRowReferences.PrimaryTable(), entity.tableRowReferences.ActiveRunSpace()) - (entity.GetSequenceIndex() <= 0 ? 0 : entity.GetSequenceIndex());
        }
        [Dorvetec.Containers.ElementFunction("Sequence.ExpectedOperationTimeRemaining")]
        public static double GetExpectedOperationTimeRemaining(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context) => ((TravelingEntity)(object)runSpace).GetExpectedOperationTimeRemaining();
        /// <summary>
        /// Both DestinationNodes and DestinationNodes.NumberItems reuse GetJobStepCount, so they
        /// count sequence rows.
        /// </summary>
        [Dorvetec.Containers.FunctionNamespace("Sequence.DestinationNodes", 8)]
        [Dorvetec.Containers.ElementFunction("Sequence.DestinationNodes")]
        public static double GetDestinationNodeCount(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context) => GetJobStepCount(runSpace, context);
        [Dorvetec.Containers.ElementFunction("Sequence.DestinationNodes.NumberItems")]
        public static double GetDestinationNodeItemCount(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context) => GetJobStepCount(runSpace, context);
        /// <summary>
        /// ResolveNodeAt is 0-based here. NothingValue comes back only when there is no primary
        /// table.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("Sequence.DestinationNodes.FirstItem", ElementReferenceReturnType = typeof(NodeObject))]
        public static global::Expressions2.ExpressionValue GetFirstDestinationNode(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
        {
            TravelingEntity entity = (TravelingEntity)(object)runSpace;
            if (entity.tableRowReferences.PrimaryTable() is null)
                return global::Expressions2.ExpressionValue.NothingValue;
            return entity.ResolveNodeAt(0);
        }
        /// <summary>
        /// The last item resolves row count minus one; with 5 rows that is position 4.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("Sequence.DestinationNodes.LastItem", ElementReferenceReturnType = typeof(NodeObject))]
        public static global::Expressions2.ExpressionValue GetLastDestinationNode(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
        {
            TravelingEntity entity = (TravelingEntity)(object)runSpace;
            if (entity.tableRowReferences.PrimaryTable() is not null)
            {
                int count = entity.tableRowReferences.CountRows(entity.tableRowReferences.PrimaryTable(), entity.tableRowReferences.ActiveRunSpace());
                return entity.ResolveNodeAt(count - 1);
            }
            return global::Expressions2.ExpressionValue.NothingValue;
        }
        /// <summary>
        /// Converts the 1-based index with index - 1. An out-of-range index is detected when
        /// ResolveNodeAt gives null, and then the run setting decides between throwing and
        /// returning NothingValue.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("Sequence.DestinationNodes.ItemAtIndex", new string[] { "index" }, ElementReferenceReturnType = typeof(NodeObject))]
        public static global::Expressions2.ExpressionValue GetDestinationNodeAtIndex(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context, global::Expressions2.ExpressionValue[] args)
        {
            TravelingEntity entity = (TravelingEntity)(object)runSpace;
            int index = (int)args[0].GetNumber();
            TransferNode node = entity.ResolveNodeAt(index - 1);
            if (node != null)
            {
                return node;
            }
            if (((LogExpressions.ElementRunSpace)entity).GetRunContext().ThrowErrorIfIndexOutOfRangeWhenEvaluatingAnItemAtIndexFunction())
            {
                throw new global::Expressions2.ReportFailedException(string.Format(global::Localization.ResourceStrings.ErrorRuntimeReferenceIndexOutOfRangeException(), "Sequence.DestinationNodes.ItemAtIndex"));
            }
            else
            {
                return global::Expressions2.ExpressionValue.NothingValue;
            }
        }
        /// <summary>
        /// Resolves rows in order from the first and returns the 1-based position of the first
        /// match. The result is 0 when the argument is not a TransferNode, there is no primary
        /// table, or no row matches. One call can resolve every row.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("Sequence.DestinationNodes.IndexOfItem", new string[] { "node" })]
        public static double GetDestinationNodeIndexOf(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context, global::Expressions2.ExpressionValue[] args)
        {
            TravelingEntity entity = (TravelingEntity)(object)runSpace;
            TransferNode node = args[0].GetElement() as TransferNode;
            if (node != null && entity.tableRowReferences.PrimaryTable() is not null)
            {
                int count = entity.tableRowReferences.CountRows(entity.tableRowReferences.PrimaryTable(), entity.tableRowReferences.ActiveRunSpace());
                for (int i = 0; i < count; i++)
                {
                    if (entity.ResolveNodeAt(i) == node)
                        return i + 1;
                }
            }
            return 0;
        }
        /// <summary>
        /// Same scan as IndexOfItem, but it returns 1 at the first match instead of the position.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("Sequence.DestinationNodes.Contains", new string[] { "node" })]
        public static double DestinationNodeContains(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context, global::Expressions2.ExpressionValue[] args)
        {
            TravelingEntity entity = (TravelingEntity)(object)runSpace;
            TransferNode node = args[0].GetElement() as TransferNode;
            if (node != null && entity.tableRowReferences.PrimaryTable() is not null)
            {
                int count = entity.tableRowReferences.CountRows(entity.tableRowReferences.PrimaryTable(), entity.tableRowReferences.ActiveRunSpace());
                for (int i = 0; i < count; i++)
                {
                    if (entity.ResolveNodeAt(i) == node)
                        return 1;
                }
            }
            return 0;
        }
        [Dorvetec.Containers.ElementFunction("Sequence.DueDate")]
        public static double GetDueDate(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context) => ((TravelingEntity)(object)runSpace).GetDueDate();
        /// <summary>
        /// The later of the due date and the projected finish, which is now plus the expected
        /// remaining operation time. For example, due 10, now 6 and 5 remaining gives max(10, 11) =
        /// 11.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("Sequence.ModifiedDueDate")]
        public static double GetModifiedDueDate(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
        {
            TravelingEntity entity = (TravelingEntity)(object)runSpace;
            return System.Math.Max(entity.GetDueDate(), entity.GetModelContext().CurrentHours() + entity.GetExpectedOperationTimeRemaining());
        }
        /// <summary>
        /// Time left until the due date divided by the expected remaining time; for example, due
        /// 10, now 6 and 2 remaining gives 2. The divisor is at least double.Epsilon, so zero
        /// remaining time never divides by zero: nonzero time left then gives a huge or infinite
        /// value of the same sign, and exactly zero time left gives 0.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("Sequence.CriticalRatio")]
        public static double GetCriticalRatio(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
        {
            TravelingEntity entity = (TravelingEntity)(object)runSpace;
            return (entity.GetDueDate() - entity.GetModelContext().CurrentHours()) / System.Math.Max(entity.GetExpectedOperationTimeRemaining(), double.Epsilon);
        }
        /// <summary>
        /// Due date minus now minus expected remaining time; for example, 10 - 6 - 2 = 2.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("Sequence.SlackTime")]
        public static double GetSlackTime(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
        {
            TravelingEntity entity = (TravelingEntity)(object)runSpace;
            return entity.GetDueDate() - entity.GetModelContext().CurrentHours() - entity.GetExpectedOperationTimeRemaining();
        }
        /// <summary>
        /// The slack from SlackTime divided by the remaining job steps, counted the same way as
        /// NumberJobStepsRemaining. For example, slack 2 with 3 steps left gives about 0.667. Zero
        /// steps left divides by double.Epsilon instead of zero.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("Sequence.SlackTimePerOperation")]
        public static double GetSlackTimePerOperation(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
        {
            TravelingEntity entity = (TravelingEntity)(object)runSpace;
            double slack = entity.GetDueDate() - entity.GetModelContext().CurrentHours() - entity.GetExpectedOperationTimeRemaining();
            int remaining = entity.tableRowReferences.CountRows(entity.tableRowReferences.PrimaryTable(), entity.tableRowReferences.ActiveRunSpace()) - (entity.GetSequenceIndex() <= 0 ? 0 : entity.GetSequenceIndex());
            return slack / System.Math.Max(remaining, double.Epsilon);
        }
        /// <summary>
        /// Network distance to a node. An argument that is not a TransferNode reaches
        /// GetDistanceToObject as null.
        /// </summary>
        [Dorvetec.Containers.FunctionNamespace("NetworkDistanceTo", 27)]
        [Dorvetec.Containers.ElementFunction("NetworkDistanceTo.Node", new string[] { "node" }, UnitType = Dorvetec.DorvetecEnums.UnitType.Distance)]
        public static double GetNetworkDistanceToNode(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context, global::Expressions2.ExpressionValue[] args)
        {
            TravelingEntity entity = (TravelingEntity)(object)runSpace;
            TransferNode node = args[0].GetElement() as TransferNode;
            return entity.GetDistanceToObject(node);
        }
        /// <summary>
        /// Reads GetTrailingGap for the entity ahead; the function after it reads GetLeadingGap for
        /// the entity behind.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("NetworkDistanceTo.NextEntityAheadOnLink", UnitType = Dorvetec.DorvetecEnums.UnitType.Distance)]
        public static double GetNextEntityAheadDistance(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
        {
            TravelingEntity entity = (TravelingEntity)(object)runSpace;
            double distance = entity.GetTrailingGap();
            // A NaN gap means there is no entity to measure against. It is turned into positive
            // infinity only when the run changes NaN to zero in expressions (a zero would read as
            // an entity right ahead), and otherwise the NaN is passed through.
            if (((LogExpressions.ElementRunSpace)entity).GetRunContext().ChangeNaNToZeroInExpressions() && double.IsNaN(distance))
            {
                distance = double.PositiveInfinity;
            }
            return distance;
        }
        /// <summary>
        /// Applies the same NaN rule as the function above to the leading gap.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("NetworkDistanceTo.NextEntityBehindOnLink", UnitType = Dorvetec.DorvetecEnums.UnitType.Distance)]
        public static double GetNextEntityBehindDistance(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
        {
            TravelingEntity entity = (TravelingEntity)(object)runSpace;
            double distance = entity.GetLeadingGap();
            if (((LogExpressions.ElementRunSpace)entity).GetRunContext().ChangeNaNToZeroInExpressions() && double.IsNaN(distance))
            {
                distance = double.PositiveInfinity;
            }
            return distance;
        }
        /// <summary>
        /// Each Queuing flag views the entity as an ObjectRunSpace and returns 1 when it has an
        /// item in the named queue state, otherwise 0.
        /// </summary>
        [Dorvetec.Containers.FunctionNamespace("Queuing", 52)]
        [Dorvetec.Containers.ElementFunction("Queuing.IsWaitingResourceAllocationQueue")]
        public static double IsWaitingResourceAllocation(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context) => ((Storage.ObjectRunSpace)(TravelingEntity)(object)runSpace).HasQueueItemInState(Dorvetec.Containers.QueueStateType.ResourceAllocationQueue) ? 1 : 0;
        [Dorvetec.Containers.ElementFunction("Queuing.IsWaitingMaterialAllocationQueue")]
        public static double IsWaitingMaterialAllocation(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context) => ((Storage.ObjectRunSpace)(TravelingEntity)(object)runSpace).HasQueueItemInState(Dorvetec.Containers.QueueStateType.MaterialAllocationQueue) ? 1 : 0;
        [Dorvetec.Containers.ElementFunction("Queuing.IsWaitingStationEntryQueue")]
        public static double IsWaitingStationEntry(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context) => ((Storage.ObjectRunSpace)(TravelingEntity)(object)runSpace).HasQueueItemInState(Dorvetec.Containers.QueueStateType.StationEntryQueue) ? 1 : 0;
        [Dorvetec.Containers.ElementFunction("Queuing.IsWaitingLinkEntryQueue")]
        public static double IsWaitingLinkEntry(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context) => ((Storage.ObjectRunSpace)(TravelingEntity)(object)runSpace).HasQueueItemInState(Dorvetec.Containers.QueueStateType.LinkEntryQueue) ? 1 : 0;
        [Dorvetec.Containers.ElementFunction("Queuing.IsWaitingNodeEntryQueue")]
        public static double IsWaitingNodeEntry(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context) => ((Storage.ObjectRunSpace)(TravelingEntity)(object)runSpace).HasQueueItemInState(Dorvetec.Containers.QueueStateType.NodeEntryQueue) ? 1 : 0;
        /// <summary>
        /// Waiting for a ride pickup checks NodeRidePickupQueue. The deprecated IsWaitingRide calls
        /// this function.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("Queuing.IsWaitingRidePickupQueue")]
        public static double IsWaitingRidePickup(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context) => ((Storage.ObjectRunSpace)(TravelingEntity)(object)runSpace).HasQueueItemInState(Dorvetec.Containers.QueueStateType.NodeRidePickupQueue) ? 1 : 0;
        /// <summary>
        /// Waiting on a route request checks RoutingGroupRouteRequestQueue.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("Queuing.IsWaitingRouteRequestQueue")]
        public static double IsWaitingRouteRequest(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context) => ((Storage.ObjectRunSpace)(TravelingEntity)(object)runSpace).HasQueueItemInState(Dorvetec.Containers.QueueStateType.RoutingGroupRouteRequestQueue) ? 1 : 0;
        [Dorvetec.Containers.ElementFunction("Queuing.IsWaitingBatchLogicParentQueue")]
        public static double IsWaitingBatchLogicParent(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context) => ((Storage.ObjectRunSpace)(TravelingEntity)(object)runSpace).HasQueueItemInState(Dorvetec.Containers.QueueStateType.BatchLogicParentQueue) ? 1 : 0;
        [Dorvetec.Containers.ElementFunction("Queuing.IsWaitingBatchLogicMemberQueue")]
        public static double IsWaitingBatchLogicMember(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context) => ((Storage.ObjectRunSpace)(TravelingEntity)(object)runSpace).HasQueueItemInState(Dorvetec.Containers.QueueStateType.BatchLogicMemberQueue) ? 1 : 0;
        /// <summary>
        /// LastStationBalkedEntering reads GetQueueRef, and LastStationReneged reads GetExitRef.
        /// Neither is checked for null.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("LastStationBalkedEntering", ElementReferenceReturnType = typeof(Definitions.StationDefinition))]
        public static global::Expressions2.ExpressionValue GetLastStationBalked(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context) => ((TravelingEntity)(object)runSpace).GetQueueRef();
        [Dorvetec.Containers.ElementFunction("LastStationReneged", ElementReferenceReturnType = typeof(Definitions.StationDefinition))]
        public static global::Expressions2.ExpressionValue GetLastStationReneged(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context) => ((TravelingEntity)(object)runSpace).GetExitRef();
        /// <summary>
        /// The stock requirement functions read ElementSlot, and each numeric one returns 0 when
        /// there is no slot.
        /// </summary>
        [Dorvetec.Containers.FunctionNamespace("StockRequirements", 53)]
        [Dorvetec.Containers.ElementFunction("StockRequirements.Quantity")]
        public static double GetStockRequiredQuantity(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
        {
            TravelingEntity entity = (TravelingEntity)(object)runSpace;
            if (entity.ElementSlot == null)
            {
                return 0;
            }
            return entity.ElementSlot.RequiredQuantity();
        }
        [Dorvetec.Containers.ElementFunction("StockRequirements.UnreservedQuantity")]
        public static double GetUnreservedStockQuantity(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
        {
            TravelingEntity entity = (TravelingEntity)(object)runSpace;
            if (entity.ElementSlot == null)
            {
                return 0;
            }
            return entity.ElementSlot.UnreservedQuantity();
        }
        /// <summary>
        /// Convert.ToInt32 turns the reserved flag into 1 or 0.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("StockRequirements.Reserved")]
        public static double GetReservedStockQuantity(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
        {
            TravelingEntity entity = (TravelingEntity)(object)runSpace;
            return entity.ElementSlot != null ? System.Convert.ToInt32(entity.ElementSlot.IsReserved()) : 0;
        }
        /// <summary>
        /// The first argument's text must parse as a StockReservationType through Enum.TryParse,
        /// which is case-sensitive here. The second argument is tried as a StorageGroup first, then
        /// as a StorageRunSpaceBase. A failed parse, a missing slot or any other kind of target
        /// gives 0.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("StockRequirements.HitCount", new string[] { "type", "areaOrBin" })]
        public static double GetStockHitCount(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context, global::Expressions2.ExpressionValue[] args)
        {
            TravelingEntity entity = (TravelingEntity)(object)runSpace;
            Dorvetec.Engine.Materials.Storage.StockReservationType reservationType;
            if (entity.ElementSlot != null && System.Enum.TryParse<Dorvetec.Engine.Materials.Storage.StockReservationType>(args[0].ToString(), out reservationType))
            {
                LogExpressions.ElementRunSpace target = args[1].GetElement();
                Storage.StorageGroup group = target as Storage.StorageGroup;
                if (group != null)
                    return entity.ElementSlot.HitCount(reservationType, group);
                Storage.StorageRunSpaceBase storage = target as Storage.StorageRunSpaceBase;
                if (storage != null)
                    return entity.ElementSlot.HitCount(reservationType, storage);
            }
            return 0;
        }
        [Dorvetec.Containers.ElementFunction("StockRequirements.NumberItems")]
        public static double GetStockRequirementCount(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
        {
            TravelingEntity entity = (TravelingEntity)(object)runSpace;
            return entity.ElementSlot is not null ? entity.ElementSlot.Requirements().Count : 0;
        }
        /// <summary>
        /// With no slot or an empty list, the lifted comparison null &gt; 0 is false, so the result
        /// is null, not NothingValue.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("StockRequirements.FirstItem", ExpressionResultTypeHint = Dorvetec.ExpressionResultType.StockRequirementReference)]
        public static global::Expressions2.ExpressionValue GetFirstStockRequirement(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
        {
            TravelingEntity entity = (TravelingEntity)(object)runSpace;
            return entity.ElementSlot?.Requirements().Count > 0 ? entity.ElementSlot.Requirements()[0] : null!;
        }
        /// <summary>
        /// Same rule as FirstItem; when the list is not empty it returns the element at count minus
        /// one.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("StockRequirements.LastItem", ExpressionResultTypeHint = Dorvetec.ExpressionResultType.StockRequirementReference)]
        public static global::Expressions2.ExpressionValue GetLastStockRequirement(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
        {
            TravelingEntity entity = (TravelingEntity)(object)runSpace;
            return entity.ElementSlot?.Requirements().Count > 0 ? entity.ElementSlot.Requirements()[entity.ElementSlot.Requirements().Count - 1] : null!;
        }
        /// <summary>
        /// This one throws for any out-of-range index without checking the run setting, and the
        /// message starts with the entity's hierarchical name. Valid indexes run from 1 to the
        /// requirement count.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("StockRequirements.ItemAtIndex", new string[] { "index" }, ExpressionResultTypeHint = Dorvetec.ExpressionResultType.StockRequirementReference)]
        public static global::Expressions2.ExpressionValue GetStockRequirementAtIndex(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context, global::Expressions2.ExpressionValue[] args)
        {
            TravelingEntity entity = (TravelingEntity)(object)runSpace;
            int index = (int)args[0].GetNumber();
            if (entity.ElementSlot == null || entity.ElementSlot.Requirements().Count < index || index < 1)
            {
                throw new global::Expressions2.ReportFailedException(string.Format(global::Localization.ResourceStrings.ErrorRuntimeReferenceIndexOutOfRangeException(), entity.HierarchicalName + ".StockRequirements.ItemAtIndex"));
            }
            else
            {
                return entity.ElementSlot.Requirements()[index - 1];
            }
        }
        /// <summary>
        /// 1-based position of the requirement. It is 0 when the requirement is absent (IndexOf -1
        /// plus 1), when the argument is not a requirement, or when there is no slot.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("StockRequirements.IndexOfItem", new string[] { "requirement" })]
        public static double GetStockRequirementIndexOf(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context, global::Expressions2.ExpressionValue[] args)
        {
            TravelingEntity entity = (TravelingEntity)(object)runSpace;
            if (entity.ElementSlot != null)
            {
                Allocation.StockRequirement requirement = args[0].GetStockRequirement();
                if (requirement != null)
                {
                    return entity.ElementSlot.Requirements().IndexOf(requirement) + 1;
                }
            }
            return 0;
        }
        /// <summary>
        /// Under the deprecated name IsUnloadingFromTransporter, only the reversed flag is tested;
        /// IsWaitingRide below forwards to IsWaitingRidePickup.
        /// </summary>
        [Dorvetec.Containers.DeprecatedElementFunction("IsUnloadingFromTransporter")]
        public static double IsUnloadingFromTransporter(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context) => ((TravelingEntity)(object)runSpace).IsReversed() ? 1 : 0;
        [Dorvetec.Containers.DeprecatedElementFunction("IsWaitingRide")]
        public static double LegacyIsWaitingRide(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context) => IsWaitingRidePickup(runSpace, context);
        /// <summary>
        /// On a link, the front entry is the entry before this entity's leading edge entry. The
        /// result is the lower of the link's speed limit and the front entity's Speed, or just the
        /// speed limit when nothing is in front. Off a link it is 0. For example, limit 2 and front
        /// Speed 1.5 gives 1.5.
        /// </summary>
        [Dorvetec.Containers.DeprecatedElementFunction("SlipSpeed", UnitType = Dorvetec.DorvetecEnums.UnitType.Speed)]
        public static double GetSlipSpeed(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
        {
            TravelingEntity entity = (TravelingEntity)(object)runSpace;
            if (entity.CurrentLocationType == Dorvetec.EntityLocationType.Link)
            {
                App.Experiments.QueueEntry<App.Collections.TravelerEdgeNode> frontEntry = entity.GetLeadingEdgeEntry().GetPrevious();
                if (frontEntry != null)
                {
                    TravelingEntity frontEntity = frontEntry.GetItem().Entity;
                    return System.Math.Min(entity.GetTailLink().GetSpeedLimit(), ((Textures.PopulationAgent)frontEntity).ShouldReportStatistics().Speed());
                }
                return entity.GetTailLink().GetSpeedLimit();
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// 1 only when the entity is on a link and an entry is in front of its leading edge.
        /// </summary>
        [Dorvetec.Containers.DeprecatedElementFunction("FrontTraffic")]
        public static double FrontTrafficPresent(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
        {
            TravelingEntity entity = (TravelingEntity)(object)runSpace;
            if (entity.CurrentLocationType == Dorvetec.EntityLocationType.Link && entity.GetLeadingEdgeEntry().GetPrevious() != null)
            {
                return 1;
            }
            return 0;
        }
        /// <summary>
        /// Speed of the entity in front. It is positive infinity when nothing is in front on the
        /// link, and 0 when the entity is not on a link.
        /// </summary>
        [Dorvetec.Containers.DeprecatedElementFunction("FrontTraffic.Speed", UnitType = Dorvetec.DorvetecEnums.UnitType.Speed)]
        public static double GetFrontTrafficSpeed(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
        {
            TravelingEntity entity = (TravelingEntity)(object)runSpace;
            if (entity.CurrentLocationType == Dorvetec.EntityLocationType.Link)
            {
                App.Experiments.QueueEntry<App.Collections.TravelerEdgeNode> frontEntry = entity.GetLeadingEdgeEntry().GetPrevious();
                if (frontEntry != null)
                {
                    return ((Textures.PopulationAgent)frontEntry.GetItem().Entity).ShouldReportStatistics().Speed();
                }
                else
                {
                    return double.PositiveInfinity;
                }
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// Gap to the entity in front: its position minus its length minus this entity's position;
        /// front at 20 with length 3 and this entity at 12 gives 5. A front entry whose EdgeType is
        /// the default value gives 0. With nothing in front, the gap is the tail link's length
        /// minus this entity's position: 50 - 12 = 38.
        /// </summary>
        [Dorvetec.Containers.DeprecatedElementFunction("FrontTraffic.Distance", UnitType = Dorvetec.DorvetecEnums.UnitType.Distance)]
        public static double GetFrontTrafficDistance(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
        {
            TravelingEntity entity = (TravelingEntity)(object)runSpace;
            if (entity.CurrentLocationType == Dorvetec.EntityLocationType.Link)
            {
                App.Experiments.QueueEntry<App.Collections.TravelerEdgeNode> frontEntry = entity.GetLeadingEdgeEntry().GetPrevious();
                if (frontEntry != null)
                {
                    if (frontEntry.GetItem().EdgeType == default)
                    {
                        return 0;
                    }
                    TravelingEntity frontEntity = frontEntry.GetItem().Entity;
                    return ((Textures.PopulationAgent)frontEntity).ShouldReportStatistics().Position() - ((Storage.ObjectRunSpace)frontEntity).SizeLength() - ((Textures.PopulationAgent)entity).ShouldReportStatistics().Position();
                }
                else
                {
                    return ((Storage.ObjectRunSpace)entity.GetTailLink()).SizeLength() - ((Textures.PopulationAgent)entity).ShouldReportStatistics().Position();
                }
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// Ordinal of the entity in front, or 0 when there is none or the entity is not on a link.
        /// </summary>
        [Dorvetec.Containers.DeprecatedElementFunction("FrontTraffic.ID")]
        public static double GetFrontTrafficId(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
        {
            TravelingEntity entity = (TravelingEntity)(object)runSpace;
            if (entity.CurrentLocationType == Dorvetec.EntityLocationType.Link)
            {
                App.Experiments.QueueEntry<App.Collections.TravelerEdgeNode> frontEntry = entity.GetLeadingEdgeEntry().GetPrevious();
                if (frontEntry != null)
                {
                    return ((Storage.ObjectRunSpace)frontEntry.GetItem().Entity).GetOrdinal();
                }
                return 0;
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// Counts of linksOnSegment and pendingNodes, read directly from the entity's fields.
        /// </summary>
        [Dorvetec.Containers.DeprecatedElementFunction("NumberOccupiedLinks")]
        public static double GetNumberOccupiedLinks(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context) => ((TravelingEntity)(object)runSpace).linksOnSegment.Count;
        [Dorvetec.Containers.DeprecatedElementFunction("NumberOccupiedNodes")]
        public static double GetNumberOccupiedNodes(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context) => ((TravelingEntity)(object)runSpace).pendingNodes.Count;
        /// <summary>
        /// Uses the occupied segment's ordinal first, then the riding transporter's, then 0.
        /// </summary>
        [Dorvetec.Containers.DeprecatedElementFunction("RideID")]
        public static double GetRideId(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
        {
            TravelingEntity entity = (TravelingEntity)(object)runSpace;
            if (entity.GetOccupiedSegment() != null)
            {
                return ((Storage.ObjectRunSpace)entity.GetOccupiedSegment()).GetOrdinal();
            }
            if (entity.GetRidingTransporter() != null)
            {
                return ((Storage.ObjectRunSpace)entity.GetRidingTransporter()).GetOrdinal();
            }
            return 0;
        }
        /// <summary>
        /// Ordinal of the batch parent while the entity is a batch member, otherwise 0. Like
        /// BatchParent, it relies on the parent being set.
        /// </summary>
        [Dorvetec.Containers.DeprecatedElementFunction("BatchParentID")]
        public static double GetBatchParentId(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
        {
            TravelingEntity entity = (TravelingEntity)(object)runSpace;
            if (entity.CurrentLocationType == Dorvetec.EntityLocationType.BatchMembersQueue)
            {
                return entity.CurrentParentObjectRunSpace!.GetOrdinal();
            }
            return 0;
        }
        /// <summary>
        /// The ID functions return the ordinal of the destination node, the current node or the
        /// tail link, or 0 when it is null.
        /// </summary>
        [Dorvetec.Containers.DeprecatedElementFunction("DestinationNodeID")]
        public static double GetDestinationNodeId(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
        {
            TravelingEntity entity = (TravelingEntity)(object)runSpace;
            if (entity.DestinationNode != null)
            {
                return ((Storage.ObjectRunSpace)entity.DestinationNode).GetOrdinal();
            }
            return 0;
        }
        [Dorvetec.Containers.DeprecatedElementFunction("CurrentNodeID")]
        public static double GetCurrentNodeId(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
        {
            TravelingEntity entity = (TravelingEntity)(object)runSpace;
            if (entity.CurrentNode != null)
            {
                return ((Storage.ObjectRunSpace)entity.CurrentNode).GetOrdinal();
            }
            return 0;
        }
        [Dorvetec.Containers.DeprecatedElementFunction("CurrentLinkID")]
        public static double GetCurrentLinkId(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
        {
            TravelingEntity entity = (TravelingEntity)(object)runSpace;
            if (entity.GetTailLink() != null)
            {
                return ((Storage.ObjectRunSpace)entity.GetTailLink()).GetOrdinal();
            }
            return 0;
        }
        /// <summary>
        /// Deprecated aliases that forward to the front traffic functions above.
        /// </summary>
        [Dorvetec.Containers.DeprecatedElementFunction("FrontTrafficSpeed")]
        public static double LegacyFrontTrafficSpeed(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context) => GetFrontTrafficSpeed(runSpace, context);
        [Dorvetec.Containers.DeprecatedElementFunction("FrontTrafficDistance")]
        public static double LegacyFrontTrafficDistance(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context) => GetFrontTrafficDistance(runSpace, context);
        [Dorvetec.Containers.DeprecatedElementFunction("HasFrontTraffic")]
        public static double LegacyHasFrontTraffic(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context) => FrontTrafficPresent(runSpace, context);
        /// <summary>
        /// The deprecated BatchIndex and BatchCount forward to BatchNumber and
        /// NumberBatchesRequired below.
        /// </summary>
        [Dorvetec.Containers.DeprecatedElementFunction("Operation.Activity.BatchIndex")]
        public static double GetActivityBatchIndex(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context) => GetActivityBatchNumber(runSpace, context);
        [Dorvetec.Containers.DeprecatedElementFunction("Operation.Activity.BatchCount")]
        public static double GetActivityBatchCount(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context) => GetActivityBatchesRequired(runSpace, context);
        /// <summary>
        /// The activity functions read the traveler's RunTracker. No tracker, or an active segment
        /// of 0, gives 0; otherwise the result comes from the active segment, here its computed
        /// value. CurrentActivity indexes activities with active segment minus 1, so segment
        /// numbers start at 1.
        /// </summary>
        [Dorvetec.Containers.DeprecatedElementFunction("Operation.Activity.BatchTime", UnitType = Dorvetec.DorvetecEnums.UnitType.Time)]
        public static double GetActivityBatchTime(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
        {
            TravelingEntity entity = (TravelingEntity)(object)runSpace;
            AllocationModel.RunTracker tracker = entity.GetTravelerState();
            if (tracker == null || tracker.GetActiveSegment() == 0)
            {
                return 0;
            }
            return tracker.GetSegment(tracker.GetActiveSegment()).ComputeValue();
        }
        /// <summary>
        /// Batch size of the active segment, under the same zero rules.
        /// </summary>
        [Dorvetec.Containers.DeprecatedElementFunction("Operation.Activity.BatchSize")]
        public static double GetActivityBatchSize(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
        {
            TravelingEntity entity = (TravelingEntity)(object)runSpace;
            AllocationModel.RunTracker tracker = entity.GetTravelerState();
            if (tracker == null || tracker.GetActiveSegment() == 0)
            {
                return 0;
            }
            return tracker.GetSegment(tracker.GetActiveSegment()).GetBatchSize();
        }
        /// <summary>
        /// Batch index of the active segment, under the same zero rules; BatchIndex forwards here.
        /// </summary>
        [Dorvetec.Containers.DeprecatedElementFunction("Operation.Activity.BatchNumber")]
        public static double GetActivityBatchNumber(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
        {
            TravelingEntity entity = (TravelingEntity)(object)runSpace;
            AllocationModel.RunTracker tracker = entity.GetTravelerState();
            if (tracker == null || tracker.GetActiveSegment() == 0)
            {
                return 0;
            }
            return tracker.GetSegment(tracker.GetActiveSegment()).GetBatchIndex();
        }
        /// <summary>
        /// Batch count of the active segment, under the same zero rules; BatchCount forwards here.
        /// </summary>
        [Dorvetec.Containers.DeprecatedElementFunction("Operation.Activity.NumberBatchesRequired")]
        public static double GetActivityBatchesRequired(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
        {
            TravelingEntity entity = (TravelingEntity)(object)runSpace;
            AllocationModel.RunTracker tracker = entity.GetTravelerState();
            if (tracker == null || tracker.GetActiveSegment() == 0)
            {
                return 0;
            }
            return tracker.GetSegment(tracker.GetActiveSegment()).GetBatchCount();
        }
        /// <summary>
        /// Returns the tracker's initial index, or 0 without a tracker. Unlike the batch functions,
        /// it does not check the active segment.
        /// </summary>
        [Dorvetec.Containers.DeprecatedElementFunction("Operation.Quantity")]
        public static double GetOperationQuantity(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
        {
            TravelingEntity entity = (TravelingEntity)(object)runSpace;
            AllocationModel.RunTracker tracker = entity.GetTravelerState();
            if (tracker == null)
            {
                return 0;
            }
            return tracker.GetInitialIndex();
        }
        /// <summary>
        /// SequenceTableRow and SequenceTableRowCount forward to the job step functions, so the row
        /// is 1-based.
        /// </summary>
        [Dorvetec.Containers.DeprecatedElementFunction("SequenceTableRow")]
        public static double GetSequenceTableRow(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context) => GetCurrentJobStep(runSpace, context);
        [Dorvetec.Containers.DeprecatedElementFunction("SequenceTableRowCount")]
        public static double GetSequenceTableRowCount(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context) => GetJobStepCount(runSpace, context);
        /// <summary>
        /// Returns the tracker's run context, or NothingValue when there is no tracker.
        /// </summary>
        [Dorvetec.Containers.DeprecatedElementFunction("CurrentOperation", ElementReferenceReturnType = typeof(App.Inventory.SeizeElementDefinition))]
        public static global::Expressions2.ExpressionValue GetCurrentOperation(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
        {
            TravelingEntity entity = (TravelingEntity)(object)runSpace;
            AllocationModel.RunTracker tracker = entity.GetTravelerState();
            if (tracker != null)
            {
                return tracker.GetRunContext();
            }
            return global::Expressions2.ExpressionValue.NothingValue;
        }
        /// <summary>
        /// Maps active segment n to activity n - 1 of the run context; active segment 2 returns
        /// GetActivities()[1]. Segment 0 or no tracker gives NothingValue.
        /// </summary>
        [Dorvetec.Containers.DeprecatedElementFunction("CurrentActivity", ElementReferenceReturnType = typeof(Visuals.BatchActivityDefinition))]
        public static global::Expressions2.ExpressionValue GetCurrentActivity(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
        {
            TravelingEntity entity = (TravelingEntity)(object)runSpace;
            AllocationModel.RunTracker tracker = entity.GetTravelerState();
            if (tracker != null)
            {
                if (tracker.GetActiveSegment() > 0)
                {
                    return tracker.GetRunContext().GetActivities()[tracker.GetActiveSegment() - 1];
                }
            }
            return global::Expressions2.ExpressionValue.NothingValue;
        }
    }
}

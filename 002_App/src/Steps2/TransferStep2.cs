/*
 * Moves a traveling entity from its present place (free space, a station, a container, a node or
 * the end of a link) to a target (a station, a node, a parent external node, free space, a
 * container, an outbound link or a node's associated object). Execute resolves the entity and
 * turns a CurrentLocation request into a concrete origin from the entity's location type. It then
 * validates that origin, checks the origin/target pair and dispatches through a TransferFrom*
 * method to a TransferTo* method. Most targets follow one order: check blocking, let the target
 * keep the token through AddToken, leave the current location, apply the token wait action, then
 * hand the entity over. Most failures leave through AlternateExit, while unresolved targets leave
 * through PrimaryExit. The property fields are bound by name before use, and the load overrides
 * map property names and values from older file versions onto the current properties.
 */
using System;
using System.Diagnostics;
using AllocationModel;
using App.Inventory;
using ComponentExtensions;
using Constraints;
using Definitions;
using Localization;
using LogExpressions;
using ModelElements;
using Nodes;
using Properties;
using Properties2;
using Schedules;
using Dorvetec;
using DorvetecEnums = Dorvetec.DorvetecEnums;
using Storage;
using Textures;
using Xml;
using ElementRunSpace = LogExpressions.ElementRunSpace;

namespace Steps2
{
    /// <summary>
    /// Every property field below stays null until BindToPropertyInstances runs. All later reads go
    /// through the matching getter, so a missing binding shows up at the first use.
    /// </summary>
    internal class TransferStep2 : SeededDefinitionBase<TransferStep>
    {
        /// <summary>
        /// Each field holds the property instance found by exact name in BindToPropertyInstances.
        /// Because of the as casts, a field stays null when a property with that name exists but
        /// has a different type.
        /// </summary>
        private EnumGridProperty entityTypeProperty;
        private ElementPropertyInstance entityObjectProperty;
        private EnumGridProperty fromTypeProperty;
        private EnumGridProperty toTypeProperty;
        private ItemSelectionValue nodeNameProperty;
        private ModelObjectProperty externalNodeNameProperty;
        private ElementPropertyInstance stationNameProperty;
        private ElementPropertyInstance containerNameProperty;
        private CollectionArgument facilityNameProperty;
        private EnumGridProperty outboundLinkPreferenceProperty;
        private EnumGridProperty outboundLinkRuleProperty;
        private OutboundLinkProperty outboundLinkNameProperty;
        private ElementPropertyInstance flowRegulatorNameProperty;
        private ElementPropertyInstance pathPlannerNameProperty;
        private NumericExpression randomNumberStreamProperty;
        private EnumGridProperty failIfBlockedProperty;
        private EnumGridProperty tokenWaitActionProperty;

        public TransferStep2(string name, ServiceContainer container) : base(name, container)
        {
        }

        /// <summary>
        /// Looks up each property by an ordinal, case-sensitive name match with FactoryFlag.Flag0.
        /// The base binding is called only after all of these fields are assigned.
        /// </summary>
        protected override void BindToPropertyInstances()
        {
            entityTypeProperty = propertyGroup.Find(p => p.Name == "EntityType", FactoryFlag.Flag0) as EnumGridProperty;
            entityObjectProperty = propertyGroup.Find(p => p.Name == "EntityObject", FactoryFlag.Flag0) as ElementPropertyInstance;
            fromTypeProperty = propertyGroup.Find(p => p.Name == "FromType", FactoryFlag.Flag0) as EnumGridProperty;
            toTypeProperty = propertyGroup.Find(p => p.Name == "ToType", FactoryFlag.Flag0) as EnumGridProperty;
            nodeNameProperty = propertyGroup.Find(p => p.Name == "NodeName", FactoryFlag.Flag0) as ItemSelectionValue;
            externalNodeNameProperty = propertyGroup.Find(p => p.Name == "ExternalNodeName", FactoryFlag.Flag0) as ModelObjectProperty;
            stationNameProperty = propertyGroup.Find(p => p.Name == "StationName", FactoryFlag.Flag0) as ElementPropertyInstance;
            containerNameProperty = propertyGroup.Find(p => p.Name == "ContainerName", FactoryFlag.Flag0) as ElementPropertyInstance;
            facilityNameProperty = propertyGroup.Find(p => p.Name == "FacilityName", FactoryFlag.Flag0) as CollectionArgument;
            outboundLinkPreferenceProperty = propertyGroup.Find(p => p.Name == "OutboundLinkPreference", FactoryFlag.Flag0) as EnumGridProperty;
            outboundLinkRuleProperty = propertyGroup.Find(p => p.Name == "OutboundLinkRule", FactoryFlag.Flag0) as EnumGridProperty;
            outboundLinkNameProperty = propertyGroup.Find(p => p.Name == "OutboundLinkName", FactoryFlag.Flag0) as OutboundLinkProperty;
            flowRegulatorNameProperty = propertyGroup.Find(p => p.Name == "FlowRegulatorName", FactoryFlag.Flag0) as ElementPropertyInstance;
            pathPlannerNameProperty = propertyGroup.Find(p => p.Name == "PathPlannerName", FactoryFlag.Flag0) as ElementPropertyInstance;
            randomNumberStreamProperty = propertyGroup.Find(p => p.Name == "RandomNumberStream", FactoryFlag.Flag0) as NumericExpression;
            failIfBlockedProperty = propertyGroup.Find(p => p.Name == "FailIfBlocked", FactoryFlag.Flag0) as EnumGridProperty;
            tokenWaitActionProperty = propertyGroup.Find(p => p.Name == "TokenWaitAction", FactoryFlag.Flag0) as EnumGridProperty;
            // Base binding runs last, after this class has captured its own property instances.
            base.BindToPropertyInstances();
        }

        /// <summary>
        /// The getters return the bound fields unchanged. The rest of the class reads properties
        /// only through them.
        /// </summary>
        public EnumGridProperty GetEntityTypeProperty()
        {
            return entityTypeProperty;
        }

        public ElementPropertyInstance GetEntityObjectProperty()
        {
            return entityObjectProperty;
        }

        public EnumGridProperty GetFromTypeProperty()
        {
            return fromTypeProperty;
        }

        public EnumGridProperty GetToTypeProperty()
        {
            return toTypeProperty;
        }

        public ItemSelectionValue GetNodeNameProperty()
        {
            return nodeNameProperty;
        }

        public ModelObjectProperty GetExternalNodeNameProperty()
        {
            return externalNodeNameProperty;
        }

        public ElementPropertyInstance GetStationNameProperty()
        {
            return stationNameProperty;
        }

        public ElementPropertyInstance GetContainerNameProperty()
        {
            return containerNameProperty;
        }

        public CollectionArgument GetFacilityNameProperty()
        {
            return facilityNameProperty;
        }

        public EnumGridProperty GetOutboundLinkPreferenceProperty()
        {
            return outboundLinkPreferenceProperty;
        }

        public EnumGridProperty GetOutboundLinkRuleProperty()
        {
            return outboundLinkRuleProperty;
        }

        public OutboundLinkProperty GetOutboundLinkNameProperty()
        {
            return outboundLinkNameProperty;
        }

        public ElementPropertyInstance GetFlowRegulatorNameProperty()
        {
            return flowRegulatorNameProperty;
        }

        public ElementPropertyInstance GetPathPlannerNameProperty()
        {
            return pathPlannerNameProperty;
        }

        public NumericExpression GetRandomNumberStreamProperty()
        {
            return randomNumberStreamProperty;
        }

        public EnumGridProperty GetFailIfBlockedProperty()
        {
            return failIfBlockedProperty;
        }

        public EnumGridProperty GetTokenWaitActionProperty()
        {
            return tokenWaitActionProperty;
        }

        /// <summary>
        /// Maps property names from older files onto current properties so their saved values load
        /// into the right place. Each mapping applies only below its version. A version-27 file
        /// with "BlockedAction" skips the first test and falls through to the base lookup. The same
        /// file with "FailConditionType" still maps to FailIfBlocked, because 27 &lt; 30.
        /// </summary>
        public override PropertyInstance GetPropertyForLoad(string name, XmlReadContext context)
        {
            if (context.GetFileVersion() < 26 && StringExtensions.IsSameIgnoreCaseAlt(name, "BlockedAction"))
            {
                return GetFailIfBlockedProperty();
            }
            if (context.GetFileVersion() < 30 && StringExtensions.IsSameIgnoreCaseAlt(name, "FailConditionType"))
            {
                return GetFailIfBlockedProperty();
            }
            // Below version 78 the entity type and the flow regulator were saved under the names
            // tested here.
            if (context.GetFileVersion() < 78)
            {
                if (StringExtensions.IsSameIgnoreCaseAlt(name, "ObjectType"))
                {
                    return GetEntityTypeProperty();
                }
                if (StringExtensions.IsSameIgnoreCaseAlt(name, "RegulatorName"))
                {
                    return GetFlowRegulatorNameProperty();
                }
            }
            return base.GetPropertyForLoad(name, context);
        }

        /// <summary>
        /// Converts saved FailIfBlocked values from older files into the boolean form. Below
        /// version 26 only "FAIL" is converted. From 26 to 29 only "TRANSFERBLOCKED" is converted.
        /// Both tests ignore case. Any other value is left as loaded. Files older than version 30
        /// return early, so base.DoVersionUpgrade runs only for version 30 and later.
        /// </summary>
        public override void DoVersionUpgrade(XmlReadContext context)
        {
            if (context.GetFileVersion() < 26)
            {
                try
                {
                    // A version-25 file whose value is "fail" becomes "True". The same file
                    // holding "TRANSFERBLOCKED" keeps that text, because only this first branch
                    // runs.
                    if (string.Equals(GetFailIfBlockedProperty().StringValue, "FAIL", StringComparison.OrdinalIgnoreCase))
                    {
                        GetFailIfBlockedProperty().Value = "True";
                    }
                }
                catch (Exception ex)
                {
                    // The exception is traced and swallowed, so loading goes on with the property
                    // value as it was before the attempt.
                    Trace.TraceError(string.Concat("Exception doing version upgrade for transfer step. Message ", ex.Message, ", Stack trace: ", ex.StackTrace));
                }
                return;
            }
            // Reached only for versions 26 to 29, because anything below 26 returned above.
            if (context.GetFileVersion() < 30)
            {
                try
                {
                    if (string.Equals(GetFailIfBlockedProperty().StringValue, "TRANSFERBLOCKED", StringComparison.OrdinalIgnoreCase))
                    {
                        GetFailIfBlockedProperty().Value = "True";
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceError(string.Concat("Exception doing version upgrade for transfer step. Message ", ex.Message, ", Stack trace: ", ex.StackTrace));
                }
                return;
            }
            base.DoVersionUpgrade(context);
        }

        /// <summary>
        /// Files older than version 28 get TokenWaitAction set to WaitUntilTransferring before the
        /// base method applies its own old defaults.
        /// </summary>
        public override void LoadOldDefaultValuesForLoadFrom(XmlReadContext context)
        {
            if (context.GetFileVersion() < 28)
            {
                GetTokenWaitActionProperty().Value = DorvetecEnums.TransferTokenWaitAction.WaitUntilTransferring.ToString();
            }
            base.LoadOldDefaultValuesForLoadFrom(context);
        }

        /// <summary>
        /// Entry point for each token reaching the step. When the entity resolves to null, no
        /// transfer is attempted and the token simply leaves through the primary exit at the end.
        /// </summary>
        public override void Execute(TokenRunSpace2 token)
        {
            // The entity comes from the EntityType and EntityObject properties evaluated for this
            // token. The two false arguments are passed unchanged to the resolver.
            TravelingEntity entity = ElementResolver.ResolveElementFromPropertyValue<TravelingEntity>(token, GetEntityTypeProperty(), GetEntityObjectProperty(), false, false);
            if (entity != null)
            {
                // The from-type is evaluated per token in the parent run space, so it can differ
                // between tokens passing the same step.
                DorvetecEnums.TransferFromType fromType = (DorvetecEnums.TransferFromType)GetFromTypeProperty().GetEnumValue(token, token.ParentRunSpace);
                // CurrentLocation is rewritten into the concrete origin matching the entity's
                // location type, so the later validation and dispatch see a specific case.
                // Location types with no case here leave fromType as CurrentLocation.
                if (fromType == DorvetecEnums.TransferFromType.CurrentLocation)
                {
                    switch (entity.CurrentLocationType)
                    {
                        case EntityLocationType.FreeSpace:
                            fromType = DorvetecEnums.TransferFromType.FreeSpace;
                            break;
                        case EntityLocationType.Station:
                            fromType = DorvetecEnums.TransferFromType.CurrentStation;
                            break;
                        case EntityLocationType.Container:
                            fromType = DorvetecEnums.TransferFromType.CurrentContainer;
                            break;
                        case EntityLocationType.Node:
                            fromType = DorvetecEnums.TransferFromType.CurrentNode;
                            break;
                    }
                }
                // Reports through ErrorReporter when the entity is mid-transition or is not where
                // fromType says it is.
                ValidateEntityLocation(fromType, entity, token);
                DorvetecEnums.TransferToType toType = (DorvetecEnums.TransferToType)GetToTypeProperty().GetEnumValue(token, token.ParentRunSpace);
                // Rejects only the pairs that IsTransferSupported lists. Any other pair, including
                // an end-of-link origin with any target, passes.
                if (!IsTransferSupported(fromType, toType))
                {
                    ErrorReporter.ReportErrorInContext(token, string.Format(ResourceStrings.ErrorTransferStepFromToNotSupported(), entity.HierarchicalName, fromType, toType));
                }
                // The facility reference's traversal is finished before most transfers.
                // Node-to-outbound-link transfers are excluded so TransferToNodeOutput can still
                // read the reserved NextLink from FacilityRef. End-of-link origins are also
                // excluded.
                if (entity.FacilityRef != null)
                {
                    if (fromType != DorvetecEnums.TransferFromType.CurrentNode || toType != DorvetecEnums.TransferToType.OutboundLink)
                    {
                        if (fromType != DorvetecEnums.TransferFromType.EndOfLink)
                        {
                            entity.FacilityRef.FinishTraversal();
                        }
                    }
                }
                // Each origin case hands off to its TransferFrom* method. These pick the
                // target-specific method, which decides between the primary exit, the alternate
                // exit, or leaving the token with the target.
                switch (fromType)
                {
                    case DorvetecEnums.TransferFromType.FreeSpace:
                        TransferFromFreeSpace(toType, token, entity);
                        break;
                    case DorvetecEnums.TransferFromType.CurrentStation:
                        TransferFromStation(toType, token, entity);
                        break;
                    case DorvetecEnums.TransferFromType.EndOfLink:
                        TransferFromEndOfLink(token, entity);
                        break;
                    case DorvetecEnums.TransferFromType.CurrentNode:
                        TransferFromNode(toType, token, entity);
                        break;
                    case DorvetecEnums.TransferFromType.CurrentContainer:
                        TransferFromContainer(toType, token, entity);
                        break;
                }
                return;
            }
            PrimaryExit.Execute(token, false);
        }

        /// <summary>
        /// Checks, in order, that the entity is not already in a location transition and that its
        /// location type matches the requested origin. It returns after the first report so a
        /// mid-transition entity does not also get a location-type error.
        /// </summary>
        private void ValidateEntityLocation(DorvetecEnums.TransferFromType fromType, TravelingEntity entity, TokenRunSpace2 token)
        {
            if (entity.GetTransitionState() != EntityLocationTransitionState.None)
            {
                ErrorReporter.ReportPropertyError(token, GetFromTypeProperty(), string.Format(ResourceStrings.ErrorTransferStepInvalidEntityCurrentLocationTransitionState(), entity.HierarchicalName, entity.GetTransitionState()));
                return;
            }
            // Starts at None, so any fromType without a case below, such as an unresolved
            // CurrentLocation, only matches an entity whose location type is None.
            EntityLocationType expectedLocationType = EntityLocationType.None;
            switch (fromType)
            {
                case DorvetecEnums.TransferFromType.FreeSpace:
                    expectedLocationType = EntityLocationType.FreeSpace;
                    break;
                case DorvetecEnums.TransferFromType.CurrentStation:
                    expectedLocationType = EntityLocationType.Station;
                    break;
                case DorvetecEnums.TransferFromType.EndOfLink:
                    expectedLocationType = EntityLocationType.EndOfLink;
                    break;
                case DorvetecEnums.TransferFromType.CurrentNode:
                    expectedLocationType = EntityLocationType.Node;
                    break;
                case DorvetecEnums.TransferFromType.CurrentContainer:
                    expectedLocationType = EntityLocationType.Container;
                    break;
            }
            // For example, fromType CurrentStation with an entity sitting at a node: Station !=
            // Node, so an error names the entity, its location description and the FromType
            // property.
            if (entity.CurrentLocationType != expectedLocationType)
            {
                ErrorReporter.ReportPropertyError(token, GetFromTypeProperty(), string.Format(ResourceStrings.ErrorTransferStepInvalidEntityCurrentLocationType(), entity.HierarchicalName, entity.CurrentLocationDescriptionString, GetFromTypeProperty().Name));
            }
        }

        /// <summary>
        /// Only free-space, station and container origins have forbidden targets, and only
        /// AssociatedObject and OutboundLink are forbidden. Node and end-of-link origins are
        /// accepted with every target.
        /// </summary>
        private bool IsTransferSupported(DorvetecEnums.TransferFromType fromType, DorvetecEnums.TransferToType toType)
        {
            switch (fromType)
            {
                case DorvetecEnums.TransferFromType.FreeSpace:
                case DorvetecEnums.TransferFromType.CurrentStation:
                case DorvetecEnums.TransferFromType.CurrentContainer:
                    if (toType == DorvetecEnums.TransferToType.AssociatedObject || toType == DorvetecEnums.TransferToType.OutboundLink)
                    {
                        return false;
                    }
                    break;
            }
            return true;
        }

        /// <summary>
        /// Forwards each supported target with FreeSpace as the origin. AssociatedObject and
        /// OutboundLink have no case because IsTransferSupported already rejects them for this
        /// origin.
        /// </summary>
        private void TransferFromFreeSpace(DorvetecEnums.TransferToType toType, TokenRunSpace2 token, TravelingEntity entity)
        {
            switch (toType)
            {
                case DorvetecEnums.TransferToType.Station:
                    TransferToStation(DorvetecEnums.TransferFromType.FreeSpace, token, entity);
                    break;
                case DorvetecEnums.TransferToType.Node:
                    TransferToNode(DorvetecEnums.TransferFromType.FreeSpace, DorvetecEnums.TransferToType.Node, token, entity);
                    break;
                case DorvetecEnums.TransferToType.ParentExternalNode:
                    TransferToNode(DorvetecEnums.TransferFromType.FreeSpace, DorvetecEnums.TransferToType.ParentExternalNode, token, entity);
                    break;
                case DorvetecEnums.TransferToType.FreeSpace:
                    TransferToFreeSpace(DorvetecEnums.TransferFromType.FreeSpace, token, entity);
                    break;
                case DorvetecEnums.TransferToType.Container:
                    TransferToContainer(DorvetecEnums.TransferFromType.FreeSpace, token, entity);
                    break;
            }
        }

        /// <summary>
        /// Same target mapping as TransferFromFreeSpace, passing CurrentStation as the origin so
        /// ExitCurrentLocation also notifies the station.
        /// </summary>
        private void TransferFromStation(DorvetecEnums.TransferToType toType, TokenRunSpace2 token, TravelingEntity entity)
        {
            switch (toType)
            {
                case DorvetecEnums.TransferToType.Station:
                    TransferToStation(DorvetecEnums.TransferFromType.CurrentStation, token, entity);
                    break;
                case DorvetecEnums.TransferToType.Node:
                    TransferToNode(DorvetecEnums.TransferFromType.CurrentStation, DorvetecEnums.TransferToType.Node, token, entity);
                    break;
                case DorvetecEnums.TransferToType.ParentExternalNode:
                    TransferToNode(DorvetecEnums.TransferFromType.CurrentStation, DorvetecEnums.TransferToType.ParentExternalNode, token, entity);
                    break;
                case DorvetecEnums.TransferToType.FreeSpace:
                    TransferToFreeSpace(DorvetecEnums.TransferFromType.CurrentStation, token, entity);
                    break;
                case DorvetecEnums.TransferToType.Container:
                    TransferToContainer(DorvetecEnums.TransferFromType.CurrentStation, token, entity);
                    break;
            }
        }

        /// <summary>
        /// The node origin is the only one that reaches outbound links and associated objects.
        /// Free-space transfers from a node first pass the travel-mode check below.
        /// </summary>
        private void TransferFromNode(DorvetecEnums.TransferToType toType, TokenRunSpace2 token, TravelingEntity entity)
        {
            switch (toType)
            {
                case DorvetecEnums.TransferToType.Station:
                    TransferToStation(DorvetecEnums.TransferFromType.CurrentNode, token, entity);
                    return;
                case DorvetecEnums.TransferToType.FreeSpace:
                    // The node's outbound travel mode is applied before the test, so the check
                    // sees the mode the entity would leave with.
                    AssignOutboundTravelMode(token, entity);
                    // With a current network and a travel mode value of 1, the free-space request
                    // is ignored and the token takes the alternate exit. The entity stays at the
                    // node.
                    if (entity.GetCurrentNetwork() != null && entity.GetCurrentTravelModeState().ReadIntegerValue() == 1)
                    {
                        if (token.TraceFlag)
                        {
                            string message = string.Format(ResourceStrings.TraceTransferStepNetworkOnlyTravelModeFreeSpaceTransferIgnored(), entity.HierarchicalName, entity.CurrentLocationDescriptionString);
                            token.traceMethod(token, ScopeKind.Scope0, message);
                        }
                        AlternateExit.Execute(token, false);
                        return;
                    }
                    TransferToFreeSpace(DorvetecEnums.TransferFromType.CurrentNode, token, entity);
                    return;
                case DorvetecEnums.TransferToType.Node:
                    TransferToNode(DorvetecEnums.TransferFromType.CurrentNode, DorvetecEnums.TransferToType.Node, token, entity);
                    return;
                case DorvetecEnums.TransferToType.ParentExternalNode:
                    TransferToNode(DorvetecEnums.TransferFromType.CurrentNode, DorvetecEnums.TransferToType.ParentExternalNode, token, entity);
                    return;
                case DorvetecEnums.TransferToType.Container:
                    TransferToContainer(DorvetecEnums.TransferFromType.CurrentNode, token, entity);
                    return;
                case DorvetecEnums.TransferToType.OutboundLink:
                    TransferToNodeOutput(DorvetecEnums.TransferFromType.CurrentNode, token, entity);
                    return;
                case DorvetecEnums.TransferToType.AssociatedObject:
                    TransferToAssociatedObject(token, entity);
                    return;
            }
        }

        /// <summary>
        /// The target type is ignored: an entity at the end of a link always goes to a node.
        /// TransferToNode picks that node from the tail link's traffic direction.
        /// </summary>
        private void TransferFromEndOfLink(TokenRunSpace2 token, TravelingEntity entity)
        {
            TransferToNode(DorvetecEnums.TransferFromType.EndOfLink, DorvetecEnums.TransferToType.Node, token, entity);
        }

        /// <summary>
        /// Same target mapping as TransferFromFreeSpace, passing CurrentContainer as the origin.
        /// </summary>
        private void TransferFromContainer(DorvetecEnums.TransferToType toType, TokenRunSpace2 token, TravelingEntity entity)
        {
            switch (toType)
            {
                case DorvetecEnums.TransferToType.Station:
                    TransferToStation(DorvetecEnums.TransferFromType.CurrentContainer, token, entity);
                    break;
                case DorvetecEnums.TransferToType.Node:
                    TransferToNode(DorvetecEnums.TransferFromType.CurrentContainer, DorvetecEnums.TransferToType.Node, token, entity);
                    break;
                case DorvetecEnums.TransferToType.ParentExternalNode:
                    TransferToNode(DorvetecEnums.TransferFromType.CurrentContainer, DorvetecEnums.TransferToType.ParentExternalNode, token, entity);
                    break;
                case DorvetecEnums.TransferToType.FreeSpace:
                    TransferToFreeSpace(DorvetecEnums.TransferFromType.CurrentContainer, token, entity);
                    break;
                case DorvetecEnums.TransferToType.Container:
                    TransferToContainer(DorvetecEnums.TransferFromType.CurrentContainer, token, entity);
                    break;
            }
        }

        /// <summary>
        /// Convenience form for transfers that do not go through a flow regulator.
        /// </summary>
        private void ExitCurrentLocation(DorvetecEnums.TransferFromType fromType, TravelingEntity entity, TokenRunSpace2 token)
        {
            ExitCurrentLocation(fromType, entity, token, false);
        }

        /// <summary>
        /// Completes the entity's traversal, passing whether a regulator takes over. For a station
        /// origin, the station reference is then told through OnEntityEntered.
        /// </summary>
        private void ExitCurrentLocation(DorvetecEnums.TransferFromType fromType, TravelingEntity entity, TokenRunSpace2 token, bool viaFlowRegulator)
        {
            entity.CompleteTraversal(token, viaFlowRegulator, false);
            if (fromType == DorvetecEnums.TransferFromType.CurrentStation)
            {
                entity.GetStationRef().OnEntityEntered(entity);
            }
        }

        /// <summary>
        /// Picks the facility, ignores a move to the free space the entity already occupies, and
        /// otherwise places the entity at a position in that facility. The transition state is held
        /// at TransferringToFreeSpace while the exit and events run.
        /// </summary>
        private void TransferToFreeSpace(DorvetecEnums.TransferFromType fromType, TokenRunSpace2 token, TravelingEntity entity)
        {
            ObjectRunSpace facility;
            // A definition mode of 1 takes the facility from FacilityName and reports an error
            // when that object has no facility view. Otherwise the parent run space is used if it
            // has a facility view, and if not, its current facility.
            if (GetFacilityNameProperty().GetDefinitionMode(token, token.ParentRunSpace) == 1d)
            {
                facility = ElementResolver.ResolveSpecificElement<ObjectRunSpace>(token, GetFacilityNameProperty(), false, false);
                if (!facility.HasFacilityView())
                {
                    ErrorReporter.ReportPropertyError(token, GetFacilityNameProperty(), string.Format(ResourceStrings.ErrorTransferStepObjectTypeDoesNotSupportFacilityView(), entity.HierarchicalName, facility.HierarchicalName, facility.MyElementInstance.definition.Name));
                }
            }
            else
            {
                facility = token.ParentRunSpace.HasFacilityView() ? token.ParentRunSpace : token.ParentRunSpace.CurrentFacilityRunSpace;
            }
            LocationData location;
            ObjectRunSpace logicalLocation;
            // An entity already in free space in the same facility is left alone. The token
            // continues on the primary exit with no events raised.
            if (fromType == DorvetecEnums.TransferFromType.FreeSpace && entity.CurrentFacilityRunSpace == facility)
            {
                if (token.TraceFlag)
                {
                    string message = string.Format(ResourceStrings.TraceTransferStepIgnoringTransferToFreeSpace(), entity.HierarchicalName, entity.CurrentLocationDescriptionString, facility.HierarchicalName);
                    token.traceMethod(token, ScopeKind.Scope0, message);
                }
                PrimaryExit.Execute(token, false);
                return;
            }
            // The entity keeps the position of its logical location when that location is in the
            // target facility. Otherwise it starts at LocationData.Origin.
            logicalLocation = entity.ObjectUsedAsMyLogicalLocation;
            if (logicalLocation.CurrentFacilityRunSpace == facility)
            {
                location = logicalLocation.Location;
            }
            else
            {
                location = LocationData.Origin;
            }
            // Set before any exit or event work, so another transfer attempted from an event
            // handler fails ValidateEntityLocation's transition check.
            entity.SetTransitionState(EntityLocationTransitionState.TransferringToFreeSpace);
            if (token.TraceFlag)
            {
                string message = string.Format(ResourceStrings.TraceTransferStepEntityTransferringToFreeSpace(), entity.HierarchicalName, entity.CurrentLocationDescriptionString, facility.HierarchicalName);
                token.traceMethod(token, ScopeKind.Scope0, message);
            }
            ExitCurrentLocation(fromType, entity, token);
            // Called before the Transferring event is raised, so a token told to wait for that
            // event is tied to it before it fires.
            ApplyTokenWaitAction(token, entity);
            entity.GetTransferringEvent().Raise(entity);
            entity.ClearPendingNodes();
            // If the entity is a population member on the free list at this point, placement is
            // skipped and the transition state is left as set above.
            if (entity.IsAgentPopulationMemberOnFreeList)
            {
                return;
            }
            // Leaves any station and container before the new location is set. The Transferred
            // event is raised while the transition state is still set, and the state is cleared
            // only afterwards.
            entity.GetStationRef()?.ExitStation(entity);
            entity.GetContainerRef()?.ExitElement(entity);
            entity.SetNewLocation(facility, EntityLocationType.FreeSpace, location);
            entity.GetTransferredEvent().Raise(entity);
            entity.SetTransitionState(EntityLocationTransitionState.None);
            entity.NotifyEnteredFreeSpace();
        }

        /// <summary>
        /// Resolves the target node and delegates to the overload that performs the transfer. A
        /// null node sends the token out the primary exit. Target types other than Node and
        /// ParentExternalNode return without using either exit.
        /// </summary>
        private void TransferToNode(DorvetecEnums.TransferFromType fromType, DorvetecEnums.TransferToType toType, TokenRunSpace2 token, TravelingEntity entity)
        {
            TransferNode node = null;
            if (fromType == DorvetecEnums.TransferFromType.EndOfLink)
            {
                // The end of the link depends on the tail link's direction: Forward traffic
                // arrives at EndNode, and any other direction arrives at StartNode.
                if (entity.GetTailLink().TrafficDirection() == DorvetecEnums.TrafficDirection.Forward)
                {
                    node = entity.GetTailLink().EndNode();
                }
                else
                {
                    node = entity.GetTailLink().StartNode();
                }
            }
            else
            {
                switch (toType)
                {
                    case DorvetecEnums.TransferToType.Node:
                        node = ElementResolver.ResolveSpecificElement<TransferNode>(token, GetNodeNameProperty(), false, false);
                        break;
                    case DorvetecEnums.TransferToType.ParentExternalNode:
                        // At the root run space with the external node name in definition mode 1,
                        // there is no parent external node to use, so the transfer fails on the
                        // alternate exit.
                        if (((ElementRunSpace)token.ParentRunSpace).IsRoot() && GetExternalNodeNameProperty().GetDefinitionMode(token, token.ParentRunSpace) == 1d)
                        {
                            if (token.TraceFlag)
                            {
                                string message = string.Format(ResourceStrings.TraceTransferStepNoParentExternalNode(), entity.HierarchicalName, entity.CurrentLocationDescriptionString, GetExternalNodeNameProperty().GetStringValue(token, token.ParentRunSpace));
                                token.traceMethod(token, ScopeKind.Scope0, message);
                            }
                            AlternateExit.Execute(token, false);
                            return;
                        }
                        node = ElementResolver.ResolveSpecificElement<TransferNode>(token, GetExternalNodeNameProperty(), false, false);
                        break;
                    default:
                        return;
                }
            }
            if (node == null)
            {
                PrimaryExit.Execute(token, false);
                return;
            }
            TransferToNode(fromType, toType, token, entity, node);
        }

        /// <summary>
        /// Transfers into a known node. Parent-external-node targets must first pass the node input
        /// context's transfer-out constraint. Then the blocking test runs, then the node may keep
        /// the token, and only then does the entity leave its location and get accepted.
        /// </summary>
        private void TransferToNode(DorvetecEnums.TransferFromType fromType, DorvetecEnums.TransferToType toType, TokenRunSpace2 token, TravelingEntity entity, TransferNode node)
        {
            // The constraint is checked only for ParentExternalNode, so station redirects that
            // arrive here with that type are also checked.
            if (toType == DorvetecEnums.TransferToType.ParentExternalNode && !entity.CanTransferWithConstraint(node.GetNodeInput().GetContext()))
            {
                if (token.TraceFlag)
                {
                    string message = string.Format(ResourceStrings.TraceTransferStepParentExternalNodeTransferOutConstraintViolated(), entity.HierarchicalName, entity.CurrentLocationDescriptionString, node.HierarchicalName);
                    token.traceMethod(token, ScopeKind.Scope0, message);
                    // The trace explains the violation: default constraints name the entity's
                    // definition, and custom constraints show the transfer-out condition text.
                    if (node.GetNodeInput().GetContext().GetTransferOutConstraintsType() == DorvetecEnums.TransferConstraintsType.Default)
                    {
                        message = string.Format(ResourceStrings.TraceTransferStepDefaultTransferOutConstraintViolated(), entity.ElementDefinition.Name);
                    }
                    else
                    {
                        message = string.Format(ResourceStrings.TraceTransferStepCustomTransferOutConstraintViolated(), node.GetNodeInput().GetContext().GetFixedObjectInstance().GetTransferOutCondition().GetStringValue(token, token.ParentRunSpace));
                    }
                    token.traceMethod(token, ScopeKind.Scope0, message);
                    message = string.Format(ResourceStrings.TraceTransferStepTransferFailedToParentExternalNode(), entity.HierarchicalName, entity.CurrentLocationDescriptionString, node.HierarchicalName);
                    token.traceMethod(token, ScopeKind.Scope0, message);
                }
                AlternateExit.Execute(token, false);
                return;
            }
            if (IsNodeBlocked(node, token, entity))
            {
                AlternateExit.Execute(token, false);
                return;
            }
            if (fromType == DorvetecEnums.TransferFromType.EndOfLink)
            {
                // An entity coming off a link records its tail link as queued before the node
                // takes it.
                entity.SetQueuedLink(entity.GetTailLink());
            }
            // When the node keeps the token, this step stops here. The exit, wait action and
            // acceptance are left to the node.
            if (node.AddToken(token))
            {
                return;
            }
            ExitCurrentLocation(fromType, entity, token);
            ApplyTokenWaitAction(token, entity);
            node.AcceptEntity(entity, token);
        }

        /// <summary>
        /// Resolves the station, handles balking and redirects, then runs the usual blocked test,
        /// exit, wait action and entry request. A null station sends the token out the primary
        /// exit.
        /// </summary>
        private void TransferToStation(DorvetecEnums.TransferFromType fromType, TokenRunSpace2 token, TravelingEntity entity)
        {
            Station2 station = ElementResolver.ResolveSpecificElement<Station2>(token, GetStationNameProperty(), false, false);
            if (station == null)
            {
                PrimaryExit.Execute(token, false);
                return;
            }
            // A balking entity never leaves its current location. The wait action is applied and
            // the station's transfer-in is completed directly.
            if (station.ShouldBalk(token, entity))
            {
                ApplyTokenWaitAction(token, entity);
                station.CompleteTransferIn(entity);
                return;
            }
            // A redirect to a station replaces the target. A redirect to a node runs the node
            // transfer as a parent external node, so the transfer-out constraint applies to it.
            StationRedirect redirect = station.GetQualifiedName();
            if (redirect.locationType == DorvetecEnums.StationRedirectLocationType.Station)
            {
                station = redirect.station;
            }
            else if (redirect.locationType == DorvetecEnums.StationRedirectLocationType.Node)
            {
                TransferToNode(fromType, DorvetecEnums.TransferToType.ParentExternalNode, token, entity, redirect.target);
                return;
            }
            // Stations under an agent population's static parent are reported as an invalid
            // reference. The code then goes on to the blocked test.
            if (station.ParentRunSpace != null && station.ParentRunSpace.IsAgentPopulationStaticParent)
            {
                ErrorReporter.ReportPropertyError(token, GetStationNameProperty(), string.Format(ResourceStrings.ErrorTransferStepInvalidStationParentObjectReference(), entity.HierarchicalName, station.HierarchicalName, station.ParentRunSpace.HierarchicalName));
            }
            // When blocked, the station's transfer-in is completed before the alternate exit, and
            // the entity stays where it was.
            if (IsStationBlocked(station, token, entity))
            {
                station.CompleteTransferIn(entity);
                AlternateExit.Execute(token, false);
                return;
            }
            ExitCurrentLocation(fromType, entity, token);
            ApplyTokenWaitAction(token, entity);
            station.RequestEntry(entity, token);
        }

        /// <summary>
        /// Resolves the container and an optional flow regulator. With a regulator, the entity
        /// leaves its location via the regulator and is queued there instead of entering the
        /// container directly.
        /// </summary>
        private void TransferToContainer(DorvetecEnums.TransferFromType fromType, TokenRunSpace2 token, TravelingEntity entity)
        {
            ContainerRunSpace container = ElementResolver.ResolveSpecificElement<ContainerRunSpace>(token, GetContainerNameProperty(), false, false);
            if (container == null)
            {
                PrimaryExit.Execute(token, false);
                return;
            }
            if (container.ParentRunSpace != null && container.ParentRunSpace.IsAgentPopulationStaticParent)
            {
                ErrorReporter.ReportPropertyError(token, GetContainerNameProperty(), string.Format(ResourceStrings.ErrorTransferStepInvalidContainerParentObjectReference(), entity.HierarchicalName, container.HierarchicalName, container.ParentRunSpace.HierarchicalName));
            }
            RegulatorNode regulator = ElementResolver.ResolveSpecificElement<RegulatorNode>(token, GetFlowRegulatorNameProperty(), false, false);
            // The blocked test is skipped only when a regulator exists and its output yield value
            // is 0 or less. For example, a regulator with yield 0 goes straight to the exit and
            // enqueue steps.
            if (regulator == null || regulator.OutputYieldInput().GetValue() > 0d)
            {
                if (IsContainerBlocked(container, token, entity))
                {
                    AlternateExit.Execute(token, false);
                    return;
                }
            }
            // Passes true when a regulator is present, so CompleteTraversal knows the regulator
            // carries the entity on.
            ExitCurrentLocation(fromType, entity, token, regulator != null);
            ApplyTokenWaitAction(token, entity);
            if (regulator != null)
            {
                regulator.EnqueueTransfer(token, entity, DorvetecEnums.TransferToType.Container, container);
                return;
            }
            container.EnterElement(entity, token);
        }

        /// <summary>
        /// Sends an entity at a node onto an outbound link. It fixes the travel mode, requires a
        /// network, lets a path planner take over when allowed, then chooses either one link or a
        /// set of weighted split links.
        /// </summary>
        internal void TransferToNodeOutput(DorvetecEnums.TransferFromType fromType, TokenRunSpace2 token, TravelingEntity entity)
        {
            AssignOutboundTravelMode(token, entity);
            // A travel mode value of 0 after assignment means the entity cannot go onto a link
            // here, so the transfer is ignored on the alternate exit.
            if (entity.GetCurrentTravelModeState().ReadIntegerValue() == 0)
            {
                if (token.TraceFlag)
                {
                    string message = string.Format(ResourceStrings.TraceTransferStepFreeSpaceOnlyTravelModeOutboundLinkTransferIgnored(), entity.HierarchicalName, entity.CurrentLocationDescriptionString);
                    token.traceMethod(token, ScopeKind.Scope0, message);
                }
                AlternateExit.Execute(token, false);
                return;
            }
            if (entity.GetCurrentNetwork() == null)
            {
                if (token.TraceFlag)
                {
                    string message = string.Format(ResourceStrings.TraceTransferStepNoNetworkForOutboundLinkTransfer(), entity.HierarchicalName, entity.CurrentLocationDescriptionString);
                    token.traceMethod(token, ScopeKind.Scope0, message);
                }
                AlternateExit.Execute(token, false);
                return;
            }
            RegulatorNode regulator = ElementResolver.ResolveSpecificElement<RegulatorNode>(token, GetFlowRegulatorNameProperty(), false, false);
            PathPlannerRunSpace pathPlanner = ElementResolver.ResolveSpecificElement<PathPlannerRunSpace>(token, GetPathPlannerNameProperty(), false, false);
            // A path planner is used only without a regulator, and only when it reports it can
            // plan a path. The transfer pool then takes the entity and this step does nothing
            // more.
            if (regulator == null && pathPlanner?.CanPlanPath(token, entity) == true)
            {
                ((ElementRunSpace)entity).GetRunContext().GetTransferPool().Acquire(pathPlanner, token, entity);
                return;
            }
            // The entity's destination node guides link choice unless HasDestinationFlag is set,
            // in which case no destination is passed on.
            TransferNode destination = entity.DestinationNode != null && !entity.HasDestinationFlag() ? entity.DestinationNode : null;
            DorvetecEnums.NodeOutputFlowStrategy flowStrategy = DorvetecEnums.NodeOutputFlowStrategy.SingleOutboundFlow;
            DorvetecEnums.NodeSplitAllocationRule splitRule = default;
            // Only a regulator can produce multiple outbound flows. The split rule is read only
            // for that strategy and otherwise keeps its default.
            if (regulator != null)
            {
                flowStrategy = entity.CurrentNode.GetOutputFlowStrategy(entity);
                if (flowStrategy == DorvetecEnums.NodeOutputFlowStrategy.MultipleOutboundFlows)
                {
                    splitRule = entity.CurrentNode.GetSplitAllocationRule(entity);
                }
                entity.FacilityRef?.FinishTraversal();
            }
            if (regulator == null || flowStrategy == DorvetecEnums.NodeOutputFlowStrategy.SingleOutboundFlow)
            {
                LinkElement2 link;
                LinkSelector.SelectionCriteria criteria = LinkSelector.SelectionCriteria.Default;
                // A link reserved on the facility reference wins over any selection. Criteria then
                // stays Default, which the regulator receives unchanged.
                LinkElement2 reservedLink = entity.FacilityRef?.NextLink();
                if (reservedLink != null)
                {
                    link = reservedLink;
                }
                else
                {
                    LinkSelector.SelectionReason reason = regulator == null ? LinkSelector.SelectionReason.DiscreteTransfer : LinkSelector.SelectionReason.FlowTransfer;
                    // Preference Any builds criteria from the entity, node and destination alone.
                    // Any other preference also reads the rule, link name and random stream
                    // properties.
                    criteria = (DorvetecEnums.LinkSelectionPreference)GetOutboundLinkPreferenceProperty().GetEnumValue(token, token.ParentRunSpace) == DorvetecEnums.LinkSelectionPreference.Any
                        ? LinkSelector.CreateCriteria(reason, entity, entity.CurrentNode, destination)
                        : LinkSelector.BuildCriteria(reason, token, token.ParentRunSpace, GetOutboundLinkPreferenceProperty(), GetOutboundLinkRuleProperty(), GetOutboundLinkNameProperty(), GetRandomNumberStreamProperty(), destination);
                    link = LinkSelector.SelectLink(entity, entity.CurrentNode, criteria);
                }
                if (link == null)
                {
                    // With Specific preference and no link named, the token quietly takes the
                    // primary exit. A named link that cannot be reached is reported as an error
                    // instead.
                    if (criteria.Preference == LinkSelector.SelectionPreference.Specific)
                    {
                        if (criteria.SpecificLink == null)
                        {
                            PrimaryExit.Execute(token, false);
                            return;
                        }
                        ErrorReporter.ReportPropertyError(token, GetOutboundLinkNameProperty(), string.Format(ResourceStrings.ErrorTransferStepSpecificOutboundLinkNotFound(), entity.HierarchicalName, entity.CurrentLocationDescriptionString, criteria.SpecificLink.HierarchicalName, entity.GetCurrentNetwork().HierarchicalName));
                        return;
                    }
                    if (token.TraceFlag)
                    {
                        string message = string.Format(ResourceStrings.TraceTransferStepNoOutboundLinkFound(), entity.HierarchicalName, entity.CurrentLocationDescriptionString, destination == null ? NodeObject.NoDestination : destination.HierarchicalName, entity.GetCurrentNetwork().HierarchicalName);
                        token.traceMethod(token, ScopeKind.Scope0, message);
                        message = string.Format(ResourceStrings.TraceTransferStepTransferFailedFromNodeToOutboundLink(), entity.HierarchicalName, entity.CurrentLocationDescriptionString);
                        token.traceMethod(token, ScopeKind.Scope0, message);
                    }
                    AlternateExit.Execute(token, false);
                    return;
                }
                if (regulator == null)
                {
                    TransferOnLink(token, entity, link);
                    return;
                }
                TransferOnLinkWithRegulator(token, entity, regulator, link, criteria, flowStrategy, splitRule);
                return;
            }
            // Multiple-flow transfers get their split allocations from the node, destination and
            // split rule, and may get null when no links qualify.
            WeightedLink[] splitLinks = LinkSelector.GetSplitAllocations(entity, entity.CurrentNode, destination, splitRule);
            TransferOnSplitLinks(token, entity, regulator, splitLinks, flowStrategy, splitRule);
        }

        /// <summary>
        /// Crosses an ending link directly to the node at its far end. The entity does not ride the
        /// link, and it is accepted by that node in one move.
        /// </summary>
        private void TransferThroughLink(LinkElement2 link, TokenRunSpace2 token, TravelingEntity entity)
        {
            // The far end is found relative to the current node: from StartNode it is EndNode,
            // otherwise StartNode.
            TransferNode node = entity.CurrentNode == link.StartNode() ? link.EndNode() : link.StartNode();
            if (IsNodeBlocked(node, token, entity))
            {
                AlternateExit.Execute(token, false);
                return;
            }
            // The node is asked first. The link's AddToken runs only if the node did not keep the
            // token.
            if (node.AddToken(token) || ((FixedObjectRunSpace)link).AddToken(token))
            {
                return;
            }
            ExitCurrentLocation(DorvetecEnums.TransferFromType.CurrentNode, entity, token);
            ApplyTokenWaitAction(token, entity);
            entity.AdvanceToNode(link, node);
            node.AcceptEntity(entity, token);
        }

        /// <summary>
        /// Moves an entity from its node into the object tied to the node's input. It checks, in
        /// order: default cost center, queue-source balking, transfer-in constraint, blocking, and
        /// whether the object keeps the token.
        /// </summary>
        private void TransferToAssociatedObject(TokenRunSpace2 token, TravelingEntity entity)
        {
            Station2 station;
            FixedObjectRunSpace associatedObject;
            RegulatorNode regulator;
            // A node that does not use the default cost center has no associated object, so the
            // transfer fails on the alternate exit.
            if (!entity.CurrentNode.UsesDefaultCostCenter())
            {
                if (token.TraceFlag)
                {
                    string message = string.Format(ResourceStrings.TraceTransferStepNodeHasNoAssociatedObject(), entity.HierarchicalName, entity.CurrentLocationDescriptionString);
                    token.traceMethod(token, ScopeKind.Scope0, message);
                }
                AlternateExit.Execute(token, false);
                return;
            }
            // A balking entity stays at the node. The wait action is applied and the queue
            // source's transfer-in is completed.
            station = entity.CurrentNode.GetNodeInput().ResolveQueueSource(true, false);
            if (station != null && station.ShouldBalk(token, entity))
            {
                ApplyTokenWaitAction(token, entity);
                station.CompleteTransferIn(entity);
                return;
            }
            associatedObject = entity.CurrentNode.GetNodeInput().GetContext();
            if (!entity.CanTransferTo(associatedObject))
            {
                if (token.TraceFlag)
                {
                    string message = string.Format(ResourceStrings.TraceTransferStepAssociatedObjectTransferInConstraintViolated(), entity.HierarchicalName, entity.CurrentLocationDescriptionString, associatedObject.HierarchicalName);
                    token.traceMethod(token, ScopeKind.Scope0, message);
                    if (associatedObject.GetTransferInConstraintsType() == DorvetecEnums.TransferConstraintsType.Default)
                    {
                        message = string.Format(ResourceStrings.TraceTransferStepDefaultTransferInConstraintViolated(), entity.ElementDefinition.Name);
                    }
                    else
                    {
                        message = string.Format(ResourceStrings.TraceTransferStepCustomTransferInConstraintViolated(), associatedObject.GetFixedObjectInstance().GetTransferInCondition().GetStringValue(token, token.ParentRunSpace));
                    }
                    token.traceMethod(token, ScopeKind.Scope0, message);
                    message = string.Format(ResourceStrings.TraceTransferStepTransferFailedIntoNodeAssociatedObject(), entity.HierarchicalName, entity.CurrentLocationDescriptionString, associatedObject.HierarchicalName);
                    token.traceMethod(token, ScopeKind.Scope0, message);
                }
                AlternateExit.Execute(token, false);
                return;
            }
            regulator = ElementResolver.ResolveSpecificElement<RegulatorNode>(token, GetFlowRegulatorNameProperty(), false, false);
            if (IsAssociatedObjectBlocked(associatedObject, token, entity))
            {
                // Only ProcessStation logic has its queue source's transfer-in completed before
                // the alternate exit.
                if (entity.CurrentNode.GetNodeInput().GetLogicType() == DorvetecEnums.NodeInputLogicType.ProcessStation)
                {
                    station = entity.CurrentNode.GetNodeInput().GetQueueSource();
                    station.CompleteTransferIn(entity);
                }
                AlternateExit.Execute(token, false);
                return;
            }
            if (associatedObject.AddToken(token))
            {
                return;
            }
            // The node routes the entity, passing the regulator even when it is null. The
            // traversal flag follows whether a regulator exists.
            ExitCurrentLocation(DorvetecEnums.TransferFromType.CurrentNode, entity, token, regulator != null);
            ApplyTokenWaitAction(token, entity);
            entity.CurrentNode.RouteEntity(token, entity, regulator);
        }

        /// <summary>
        /// Ties the primary exit to the Transferring or Transferred event, according to the
        /// TokenWaitAction evaluated for this token. Any other action leaves the exit untouched.
        /// The evaluated action is returned.
        /// </summary>
        private DorvetecEnums.TransferTokenWaitAction ApplyTokenWaitAction(TokenRunSpace2 token, TravelingEntity entity)
        {
            DorvetecEnums.TransferTokenWaitAction waitAction = (DorvetecEnums.TransferTokenWaitAction)GetTokenWaitActionProperty().GetEnumValue(token, token.ParentRunSpace);
            if (waitAction == DorvetecEnums.TransferTokenWaitAction.WaitUntilTransferring)
            {
                PrimaryExit.Complete(token, entity.GetTransferringEvent());
            }
            else if (waitAction == DorvetecEnums.TransferTokenWaitAction.WaitUntilTransferred)
            {
                PrimaryExit.Complete(token, entity.GetTransferredEvent());
            }
            return waitAction;
        }

        /// <summary>
        /// Sets the entity's travel mode from the node's outbound travel mode unless that is
        /// PreserveCurrent. The state is written and traced only when the value changes.
        /// </summary>
        private void AssignOutboundTravelMode(TokenRunSpace2 token, TravelingEntity entity)
        {
            DorvetecEnums.NodeOutboundTravelMode outboundTravelMode = entity.CurrentNode.GetOutboundTravelMode(entity);
            if (outboundTravelMode != DorvetecEnums.NodeOutboundTravelMode.PreserveCurrent)
            {
                // The mode is the enum's integer value minus one. An enum value of 2 gives travel
                // mode 1, the value TransferFromNode treats as network-only.
                int travelMode = (int)outboundTravelMode - 1;
                if (entity.GetCurrentTravelModeState().ReadIntegerValue() != travelMode)
                {
                    if (token.TraceFlag)
                    {
                        string message = string.Format(ResourceStrings.TraceTransferStepAssigningEntityCurrentTravelMode(), entity.GetCurrentTravelModeState().ReadIntegerValue(), travelMode);
                        token.traceMethod(token, ScopeKind.Scope0, message);
                    }
                    entity.GetCurrentTravelModeState().SetIntegerValue(travelMode);
                }
            }
        }

        /// <summary>
        /// Puts an entity onto a non-ending link without a regulator. Ending links are crossed at
        /// once through TransferThroughLink. Zero-size links stop only tracked entities.
        /// </summary>
        internal void TransferOnLink(TokenRunSpace2 token, TravelingEntity entity, LinkElement2 link)
        {
            if (link.IsEnding())
            {
                TransferThroughLink(link, token, entity);
                return;
            }
            if (entity.IsTracked() && IsLinkWithoutCapacity(null, link, token, entity))
            {
                AlternateExit.Execute(token, false);
                return;
            }
            // Reversal applies only when re-entering the bidirectional tail link. With a facility
            // reference the move always counts as reversing. At StartNode it counts as reversing
            // only under Reverse traffic, and at EndNode only under Forward traffic.
            bool reversing = false;
            if (link.LinkType() == DorvetecEnums.LinkType.Bidirectional && entity.GetTailLink() == link)
            {
                if (entity.FacilityRef != null)
                {
                    reversing = true;
                }
                else if (entity.CurrentNode == link.StartNode() && link.TrafficDirection() == DorvetecEnums.TrafficDirection.Reverse)
                {
                    reversing = true;
                }
                else if (entity.CurrentNode == link.EndNode())
                {
                    reversing = link.TrafficDirection() == DorvetecEnums.TrafficDirection.Forward;
                }
            }
            // Set before IsLinkBlocked because that check reads IsRidden to choose the turnaround
            // test. It is cleared again if the move is blocked.
            entity.SetRidden(reversing);
            if (IsLinkBlocked(link, token, entity))
            {
                entity.SetRidden(false);
                AlternateExit.Execute(token, false);
                return;
            }
            if (((FixedObjectRunSpace)link).AddToken(token))
            {
                return;
            }
            ExitCurrentLocation(DorvetecEnums.TransferFromType.CurrentNode, entity, token, false);
            ApplyTokenWaitAction(token, entity);
            link.BeginTransfer(entity, token);
        }

        /// <summary>
        /// Regulator form of TransferOnLink. The capacity check applies whether or not the entity
        /// is tracked, and the regulator is enqueued with the chosen link, criteria, strategy and
        /// split rule.
        /// </summary>
        private void TransferOnLinkWithRegulator(TokenRunSpace2 token, TravelingEntity entity, RegulatorNode regulator, LinkElement2 link, LinkSelector.SelectionCriteria criteria, DorvetecEnums.NodeOutputFlowStrategy flowStrategy, DorvetecEnums.NodeSplitAllocationRule splitRule)
        {
            if (IsLinkWithoutCapacity(regulator, link, token, entity))
            {
                AlternateExit.Execute(token, false);
                return;
            }
            if (IsLinkBlocked(link, token, entity))
            {
                entity.SetRidden(false);
                AlternateExit.Execute(token, false);
                return;
            }
            if (((FixedObjectRunSpace)link).AddToken(token))
            {
                return;
            }
            ExitCurrentLocation(DorvetecEnums.TransferFromType.CurrentNode, entity, token, true);
            ApplyTokenWaitAction(token, entity);
            regulator.EnqueueTransferWithSelection(token, entity, DorvetecEnums.TransferToType.OutboundLink, link, criteria, flowStrategy, splitRule);
        }

        /// <summary>
        /// Fails the whole split transfer when there are no split links or any one of them lacks
        /// capacity. The entity leaves its location only after every link passes.
        /// </summary>
        private void TransferOnSplitLinks(TokenRunSpace2 token, TravelingEntity entity, RegulatorNode regulator, WeightedLink[] splitLinks, DorvetecEnums.NodeOutputFlowStrategy flowStrategy, DorvetecEnums.NodeSplitAllocationRule splitRule)
        {
            if (splitLinks == null)
            {
                if (token.TraceFlag)
                {
                    string message = string.Format(ResourceStrings.TraceTransferStepNoOutboundLinksForSplitFlow(), entity.HierarchicalName, entity.CurrentLocationDescriptionString, entity.GetCurrentNetwork().HierarchicalName);
                    token.traceMethod(token, ScopeKind.Scope0, message);
                }
                AlternateExit.Execute(token, false);
                return;
            }
            foreach (WeightedLink weightedLink in splitLinks)
            {
                if (IsLinkWithoutCapacity(regulator, weightedLink.Link, token, entity))
                {
                    AlternateExit.Execute(token, false);
                    return;
                }
            }
            ExitCurrentLocation(DorvetecEnums.TransferFromType.CurrentNode, entity, token, true);
            ApplyTokenWaitAction(token, entity);
            regulator.EnqueueTransferWithStrategy(token, entity, DorvetecEnums.TransferToType.OutboundLink, splitLinks, flowStrategy, splitRule);
        }

        /// <summary>
        /// Like the other blocked tests, this reports blocking only when FailIfBlocked evaluates to
        /// True. Readiness comes from the current node's input. The object argument is used only in
        /// trace text.
        /// </summary>
        private bool IsAssociatedObjectBlocked(FixedObjectRunSpace associatedObject, TokenRunSpace2 token, TravelingEntity entity)
        {
            if ((DorvetecEnums.BooleanType)GetFailIfBlockedProperty().GetEnumValue(token, token.ParentRunSpace) == DorvetecEnums.BooleanType.True && !entity.CurrentNode.GetNodeInput().IsReadyFor(entity))
            {
                if (token.TraceFlag)
                {
                    string message = string.Format(ResourceStrings.TraceTransferStepTransferIntoNodeAssociatedObjectIsBlocked(), entity.HierarchicalName, entity.CurrentLocationDescriptionString, associatedObject.HierarchicalName);
                    token.traceMethod(token, ScopeKind.Scope0, message);
                    message = string.Format(ResourceStrings.TraceTransferStepTransferFailedIntoNodeAssociatedObject(), entity.HierarchicalName, entity.CurrentLocationDescriptionString, associatedObject.HierarchicalName);
                    token.traceMethod(token, ScopeKind.Scope0, message);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Blocked only when FailIfBlocked is True and the station cannot accept the entity.
        /// Otherwise the transfer proceeds even into a full station.
        /// </summary>
        private bool IsStationBlocked(Station2 station, TokenRunSpace2 token, TravelingEntity entity)
        {
            if ((DorvetecEnums.BooleanType)GetFailIfBlockedProperty().GetEnumValue(token, token.ParentRunSpace) == DorvetecEnums.BooleanType.True && !station.CanAcceptEntity(entity))
            {
                if (token.TraceFlag)
                {
                    string message = string.Format(ResourceStrings.TraceTransferStepTransferIntoStationIsBlocked(), entity.HierarchicalName, entity.CurrentLocationDescriptionString, station.HierarchicalName);
                    token.traceMethod(token, ScopeKind.Scope0, message);
                    message = string.Format(ResourceStrings.TraceTransferStepTransferFailedIntoStation(), entity.HierarchicalName, entity.CurrentLocationDescriptionString, station.HierarchicalName);
                    token.traceMethod(token, ScopeKind.Scope0, message);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Blocked only when FailIfBlocked is True and the node refuses entry to the entity.
        /// </summary>
        private bool IsNodeBlocked(TransferNode node, TokenRunSpace2 token, TravelingEntity entity)
        {
            if ((DorvetecEnums.BooleanType)GetFailIfBlockedProperty().GetEnumValue(token, token.ParentRunSpace) == DorvetecEnums.BooleanType.True && !node.CanEnter(entity))
            {
                if (token.TraceFlag)
                {
                    string message = string.Format(ResourceStrings.TraceTransferStepTransferIntoNodeIsBlocked(), entity.HierarchicalName, entity.CurrentLocationDescriptionString, node.HierarchicalName);
                    token.traceMethod(token, ScopeKind.Scope0, message);
                    message = string.Format(ResourceStrings.TraceTransferStepTransferFailedIntoNode(), entity.HierarchicalName, entity.CurrentLocationDescriptionString, node.HierarchicalName);
                    token.traceMethod(token, ScopeKind.Scope0, message);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Blocked only when FailIfBlocked is True and the container cannot accept the entity.
        /// </summary>
        private bool IsContainerBlocked(ContainerRunSpace container, TokenRunSpace2 token, TravelingEntity entity)
        {
            if ((DorvetecEnums.BooleanType)GetFailIfBlockedProperty().GetEnumValue(token, token.ParentRunSpace) == DorvetecEnums.BooleanType.True && !container.CanAccept(entity))
            {
                if (token.TraceFlag)
                {
                    string message = string.Format(ResourceStrings.TraceTransferStepTransferIntoContainerIsBlocked(), entity.HierarchicalName, entity.CurrentLocationDescriptionString, container.HierarchicalName);
                    token.traceMethod(token, ScopeKind.Scope0, message);
                    message = string.Format(ResourceStrings.TraceTransferStepTransferFailedIntoContainer(), entity.HierarchicalName, entity.CurrentLocationDescriptionString, container.HierarchicalName);
                    token.traceMethod(token, ScopeKind.Scope0, message);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true only under FailIfBlocked True. Ridden entities get turnaround trace
        /// messages, and others get the outbound-link blocked messages.
        /// </summary>
        private bool IsLinkBlocked(LinkElement2 link, TokenRunSpace2 token, TravelingEntity entity)
        {
            if ((DorvetecEnums.BooleanType)GetFailIfBlockedProperty().GetEnumValue(token, token.ParentRunSpace) == DorvetecEnums.BooleanType.True)
            {
                // A ridden entity whose turnaround method is not ExitAndReenter is tested with
                // CanReverseOnTailLink(). Every other entity is tested by whether the link accepts it as a
                // traveler.
                if (entity.IsRidden() && entity.GetDisplayPath().TurnaroundMethod() != DorvetecEnums.NetworkTurnaroundMethod.ExitAndReenter ? !entity.CanReverseOnTailLink() : !link.CanEnter(entity))
                {
                    if (token.TraceFlag)
                    {
                        if (entity.IsRidden())
                        {
                            string message = string.Format(ResourceStrings.TraceTransferStepNetworkTurnaroundAtNodeIsBlocked(), entity.HierarchicalName, entity.CurrentLocationDescriptionString);
                            token.traceMethod(token, ScopeKind.Scope0, message);
                            message = string.Format(ResourceStrings.TraceTransferStepNetworkTurnaroundAtNodeFailed(), entity.HierarchicalName, entity.CurrentLocationDescriptionString);
                            token.traceMethod(token, ScopeKind.Scope0, message);
                        }
                        else
                        {
                            string message = string.Format(ResourceStrings.TraceTransferStepTransferFromNodeToOutboundLinkIsBlocked(), entity.HierarchicalName, entity.CurrentLocationDescriptionString, link.HierarchicalName);
                            token.traceMethod(token, ScopeKind.Scope0, message);
                            message = string.Format(ResourceStrings.TraceTransferStepTransferFailedFromNodeToOutboundLink(), entity.HierarchicalName, entity.CurrentLocationDescriptionString);
                            token.traceMethod(token, ScopeKind.Scope0, message);
                        }
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The regulator argument only selects the trace wording. With no regulator and an
        /// untracked entity, only the general failure message is traced. A link of width 3 and
        /// height 0 returns true.
        /// </summary>
        private bool IsLinkWithoutCapacity(RegulatorNode regulator, LinkElement2 link, TokenRunSpace2 token, TravelingEntity entity)
        {
            // Ending links never count as lacking capacity. Other links lack it when their width
            // or height is zero or less, so there is no cross-section to flow through.
            if (!link.IsEnding())
            {
                if (((ObjectRunSpace)link).SizeWidth() <= 0d || ((ObjectRunSpace)link).SizeHeight() <= 0d)
                {
                    if (token.TraceFlag)
                    {
                        string message;
                        if (regulator != null)
                        {
                            message = string.Format(ResourceStrings.TraceTransferStepFlowRegulatorLinkHasNoCapacity(), entity.HierarchicalName, link.HierarchicalName, regulator.HierarchicalName);
                            token.traceMethod(token, ScopeKind.Scope0, message);
                        }
                        else if (entity.IsTracked())
                        {
                            message = string.Format(ResourceStrings.TraceTransferStepLinkHasNoCapacity(), entity.HierarchicalName, link.HierarchicalName);
                            token.traceMethod(token, ScopeKind.Scope0, message);
                        }
                        message = string.Format(ResourceStrings.TraceTransferStepTransferFailedFromNodeToOutboundLink(), entity.HierarchicalName, entity.CurrentLocationDescriptionString);
                        token.traceMethod(token, ScopeKind.Scope0, message);
                    }
                    return true;
                }
            }
            return false;
        }
    }
}

/*
 * Defines a step that parks an entity at a node's parking station, with an OK exit and a Failed
 * exit. The definition declares the entity selector, the entity reference, the target node and the
 * token wait action. Instances bind these by name, and GetPropertyForLoad and
 * LoadOldDefaultValuesForLoadFrom map names and defaults from older saved files onto them. Execute
 * resolves the entity, checks where it is, picks a node and attaches the token. It then ties the
 * OK exit to one of the entity's transfer events before requesting parking entry.
 */
using Dorvetec.DorvetecEnums;
using Dorvetec.Containers;

using AllocationModel;
using Bindings;
using ComponentExtensions;
using Constraints;
using Localization;
using LogExpressions;
using ModelElements;
using Nodes;
using Properties;
using Properties2;
using Resources2;
using Storage;
using Xml;
using Definitions;
using ItemSelectionValue = Definitions.ItemSelectionValue;

namespace Steps
{
    [StepCategory("Entity", typeof(Steps2.UnParkStep))]
    class ParkDefinition : Definitions.SingletonStepDefinition<ParkDefinition>
    {
        /// <summary>
        /// The tuple passed to base adds a second exit named Failed; the primary connector is then
        /// renamed OK.
        /// </summary>
        public ParkDefinition(ServiceContainer p_Factory)
            : base("Park", p_Factory, ("Failed", ResourceStrings.ParkFailedExitDescription(), ResourceStrings.ParkFailedExitDisplayName()))
        {
            this.SetDescription(ResourceStrings.StepDescriptionPark());

            GetExitConnector().Name = "OK";
            GetExitConnector().Description = ResourceStrings.ParkOkExitDescription();
            GetExitConnector().DisplayName = ResourceStrings.ParkOkExitDisplayName();

            EnumProperty parkType = new EnumProperty("EntityType", typeof(ParkUnParkType))
            {
                DisplayName = ResourceStrings.ParkEntityTypeDisplayName(),
                Description = ResourceStrings.ParkEntityTypeDescription(),
                DefaultString = ParkUnParkType.Entity.ToString(),
                CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
            };

            ElementReferenceProperty entity = new ElementReferenceProperty("EntityObject")
            {
                DisplayName = ResourceStrings.ParkEntityObjectDisplayName(),
                Description = ResourceStrings.ParkEntityObjectDescription(),
                DefaultString = string.Empty,
                RequiredValue = false,
                CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
            };
            // The entity reference takes the entity type enum as its switch, keyed on value 2.
            entity.SwitchProperty = parkType;
            entity.SetSwitchValue(2d);

            // The node is optional; when it resolves to nothing, Execute falls back to the
            // entity's current node or the facility's first node.
            NodePropertyDefinition nodeForParked = new NodePropertyDefinition("NodeName")
            {
                Description = ResourceStrings.ParkNodeNameDescription(),
                DisplayName = ResourceStrings.ParkNodeNameDisplayName(),
                DefaultString = string.Empty,
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                RequiredValue = false
            };

            EnumProperty tokenWaitAction = new EnumProperty("TokenWaitAction", typeof(TransferTokenWaitAction))
            {
                DisplayName = ResourceStrings.ParkTokenWaitActionDisplayName(),
                Description = ResourceStrings.ParkTokenWaitActionDescription(),
                DefaultString = TransferTokenWaitAction.LeaveTokenAtCurrentNode.ToString(),
                CategoryName = ResourceStrings.CategoryName_AdvancedOptions
            };
            // By position, the first of the three wait action values is flagged false and the
            // other two true.
            tokenWaitAction.SetAllowedValues(new bool[] { false, true, true });

            GetRootPropertyGroup().Add(parkType);
            GetRootPropertyGroup().Add(entity);
            GetRootPropertyGroup().Add(nodeForParked);
            GetRootPropertyGroup().Add(tokenWaitAction);
        }

        public override ObjectInstance CreateInstance(string name)
        {
            return new ParkStep(name, Context);
        }
    }

    class ParkStep : Definitions.SeededDefinitionBase<ParkDefinition>
    {
        EnumGridProperty parkType;
        ElementPropertyInstance entity;
        ItemSelectionValue parkedNode;
        EnumGridProperty waitAction;

        public ParkStep(string p_Name, ServiceContainer p_Factory) : base(p_Name, p_Factory)
        {
        }

        /// <summary>
        /// The parkType field binds the property saved as EntityType; the as casts give null on a
        /// type mismatch, and the base call follows the lookups.
        /// </summary>
        protected override void BindToPropertyInstances()
        {
            parkType = propertyGroup.Find(item => item.Name == "EntityType", FactoryFlag.Flag0) as EnumGridProperty;
            entity = propertyGroup.Find(item => item.Name == "EntityObject", FactoryFlag.Flag0) as ElementPropertyInstance;
            parkedNode = propertyGroup.Find(item => item.Name == "NodeName", FactoryFlag.Flag0) as ItemSelectionValue;
            waitAction = propertyGroup.Find(item => item.Name == "TokenWaitAction", FactoryFlag.Flag0) as EnumGridProperty;

            base.BindToPropertyInstances();
        }

        public EnumGridProperty GetEntityType()
        {
            return parkType;
        }

        public ElementPropertyInstance GetEntityObject()
        {
            return entity;
        }

        public ItemSelectionValue GetNodeName()
        {
            return parkedNode;
        }

        public EnumGridProperty GetTokenWaitAction()
        {
            return waitAction;
        }

        /// <summary>
        /// Older files stored the entity type under other names: ParkType before version 25, and
        /// ObjectType before version 78. A version 50 file naming ObjectType loads into parkType,
        /// while a version 80 file using that name goes to the base lookup.
        /// </summary>
        public override PropertyInstance GetPropertyForLoad(string name, XmlReadContext p_Loader)
        {
            if (p_Loader.GetFileVersion() < 25 && StringExtensions.IsSameIgnoreCaseAlt(name, "ParkType"))
                return parkType;

            if (p_Loader.GetFileVersion() < 78 && StringExtensions.IsSameIgnoreCaseAlt(name, "ObjectType"))
                return parkType;

            return base.GetPropertyForLoad(name, p_Loader);
        }

        public override void LoadOldDefaultValuesForLoadFrom(XmlReadContext p_Loader)
        {
            // Files older than version 28 used a different default wait action.
            if (p_Loader.GetFileVersion() < 28)
            {
                waitAction.StringValue = TransferTokenWaitAction.ClearTokenFromCurrent.ToString();
            }

            // Only the wait action is adjusted here; all other old defaults are left to the base
            // call.
            base.LoadOldDefaultValuesForLoadFrom(p_Loader);
        }

        public override void Execute(Definitions.TokenRunSpace2 executionContext)
        {
            // Pick up the referenced entity.
            TravelingEntity obj = ElementResolver.ResolveElementFromPropertyValue<TravelingEntity>(executionContext, parkType, entity, false, false);

            // When no entity resolves, nothing is parked and the token leaves by the primary exit
            // at the end of the method.
            if (obj != null)
            {
                ObjectRunSpace facility = obj.CurrentFacilityRunSpace;

                // Report an entity that is not at a location where it can be parked.
                if (obj.CurrentLocationType == Dorvetec.EntityLocationType.BatchMembersQueue || obj.CurrentLocationType == Dorvetec.EntityLocationType.Link 
                    || obj.CurrentLocationType == Dorvetec.EntityLocationType.EndOfLink)
                {
                    // Location and transition-state problems are reported as errors, but Execute
                    // still goes on to choose a node afterwards.
                    ErrorReporter.ReportErrorInContext(executionContext, string.Format(ResourceStrings.ErrorParkStepInvalidEntityCurrentLocationType(), 
                        obj.HierarchicalName, obj.CurrentLocationDescriptionString));
                }
                else if (obj.GetTransitionState() != 0)
                {
                    ErrorReporter.ReportErrorInContext(executionContext, string.Format(ResourceStrings.ErrorParkStepInvalidEntityCurrentLocationTransitionState(),
                        obj.HierarchicalName, obj.GetTransitionState()));
                }

                // See if a node name was provided.
                TransferNode node = ElementResolver.ResolveSpecificElement<TransferNode>(executionContext, parkedNode, false, false);
                // Node choice falls back in order: the configured node, then the entity's current
                // node, then the first node of its current facility. When none exists, the step
                // traces the failure if tracing is on and takes the alternate exit without adding
                // a token.
                if (node == null)
                {
                    if (obj.CurrentNode != null)
                    {
                        node = obj.CurrentNode;
                    }
                    else if (facility.NodeRunSpaces != null && facility.NodeRunSpaces.Length != 0)
                    {
                        node = facility.NodeRunSpaces[0];
                    }
                    else
                    {
                        if (executionContext.TraceFlag)
                        {
                            string traceMessage = string.Format(ResourceStrings.ParkStepParkFailedUnableToDetermineNodeLocation(), obj.HierarchicalName);
                            executionContext.traceMethod(executionContext, ScopeKind.Scope0, traceMessage);
                        }
                        AlternateExit.Execute(executionContext, false);
                        return;
                    }
                }

                // The token is attached to the entity before the exit is tied to an entity event
                // and before entry is requested.
                obj.AddToken(executionContext);

                TransferTokenWaitAction am = (TransferTokenWaitAction)waitAction.GetEnumValue(executionContext, executionContext.ParentRunSpace);
                // With ClearTokenFromCurrent the OK exit completes on the entity's transferring
                // event, and with LeaveTokenAtCurrentNode on its transferred event. Any other wait
                // action ties the exit to neither event here.
                if (am == TransferTokenWaitAction.ClearTokenFromCurrent) PrimaryExit.Complete(executionContext, obj.GetTransferringEvent());
                else if (am == TransferTokenWaitAction.LeaveTokenAtCurrentNode) PrimaryExit.Complete(executionContext, obj.GetTransferredEvent());

                // Execute returns right after requesting entry, so PrimaryExit.Execute is not
                // called on this path. The exit is reached only through the event-bound
                // completion, when one was set.
                node.GetParkingStation().RequestEntry(obj, executionContext);
                return;
            }

            PrimaryExit.Execute(executionContext, false);
        }
    }
}

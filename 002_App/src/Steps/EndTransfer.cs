/*
 * Defines the EndTransfer step, which takes an entity type and an optional entity object. It ends
 * an entity's transfer into a station or onto a link. Execute resolves the entity and branches on
 * its transition state and location type. TransferDone and TransferToClear handle a pending
 * station entry or a link blocked by the entity. When neither applies, TraceToken raises the
 * entity's transferring and transferred events. Every path ends with the primary exit, including
 * when no entity resolves.
 */
using Dorvetec;
using Dorvetec.DorvetecEnums;
using Dorvetec.Containers;
using App.Experiments;
using AllocationModel;
using Bindings;
using ComponentExtensions;
using Constraints;
using Hosting;
using Localization;
using Nodes;
using Properties;
using Properties2;
using Resources2;
using Storage;
using Xml;
using LogExpressions;

namespace Steps
{
    /// <summary>
    /// Represents a step which signals the underlying logic that arrival to a destination has completed.
    /// </summary>
    [StepCategory("Common Steps")]
    internal class EndTransferStep : Definitions.SingletonStepDefinition<EndTransferStep>
    {
        public EndTransferStep(ServiceContainer services) : base("EndTransfer", services, null)
        {
            SetDescription(ResourceStrings.StepDescriptionEndTransfer());

            // The entity type defaults to AssociatedObject.
            var entityTypeProperty = new EnumProperty("EntityType", typeof(TransferObjectType))
            {
                DisplayName = ResourceStrings.EndTransferEntityTypeDisplayName(),
                Description = ResourceStrings.EndTransferEntityTypeDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = TransferObjectType.AssociatedObject.ToString()
            };
            var entityObjectProperty = new ElementReferenceProperty("EntityObject")
            {
                DisplayName = ResourceStrings.EndTransferEntityObjectDisplayName(),
                Description = ResourceStrings.EndTransferEntityObjectDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = string.Empty,
                RequiredValue = false
            };
            ((PropertyDefinition)entityObjectProperty).RequiredProperty = entityTypeProperty;
            // EntityObject is linked to EntityType as its required property, with 2 as the
            // required value.
            entityObjectProperty.SetRequiredPropertyValue(2d);

            GetRootPropertyGroup().Add(entityTypeProperty);
            GetRootPropertyGroup().Add(entityObjectProperty);
        }

        public override ObjectInstance CreateInstance(string elementName)
        {
            return new EndTransferInstance(elementName, Context);
        }
    }

    /// <summary>
    /// Represents an end transfer step instance which notifies the engine that transfer to a station or link is complete.
    /// </summary>
    internal class EndTransferInstance : Definitions.SeededDefinitionBase<EndTransferStep>
    {
        private EnumGridProperty _entityType;
        private LogExpressions.ElementPropertyInstance _entityObject;

        /// <summary>
        /// Constructor for the EndTransferInstance object.
        /// </summary>
        /// <param name="elementName"></param>
        /// <param name="services"></param>
        public EndTransferInstance(string elementName, ServiceContainer services) :
            base(elementName, services)
        {
        }

        /// <summary>
        /// Called by the framework to bind to the indexers created in the constructor.
        /// </summary>
        protected override void BindToPropertyInstances()
        {
            // The properties are looked up by exact name and set through the private setters
            // before the base binding runs.
            SetEntityType(propertyGroup.Find(p => p.Name == "EntityType", FactoryFlag.Flag0) as EnumGridProperty);
            SetEntityObject(propertyGroup.Find(p => p.Name == "EntityObject", FactoryFlag.Flag0) as ElementPropertyInstance);
            base.BindToPropertyInstances();
        }

        public EnumGridProperty GetEntityType()
        {
            return _entityType;
        }

        private void SetEntityType(EnumGridProperty value)
        {
            _entityType = value;
        }

        public LogExpressions.ElementPropertyInstance GetEntityObject()
        {
            return _entityObject;
        }

        private void SetEntityObject(LogExpressions.ElementPropertyInstance value)
        {
            _entityObject = value;
        }

        public override PropertyInstance GetPropertyForLoad(string name, XmlReadContext loader)
        {
            // Files older than version 78 stored the entity type under the name "ObjectType".
            if (loader.GetFileVersion() < 78 && StringExtensions.IsSameIgnoreCaseAlt(name, "ObjectType"))
                return GetEntityType();
            return base.GetPropertyForLoad(name, loader);
        }

        public override void Execute(Definitions.TokenRunSpace2 token)
        {
            var transferObject = ElementResolver.ResolveElementFromPropertyValue<TravelingEntity>(token, GetEntityType(), GetEntityObject(), false, false);
            if (transferObject != null)
            {
                // While a transition is under way the transfer is usually ignored with a trace.
                // The exception is an entity flowing through a regulator that has a tail link and
                // no primary inlet, which is cleared as if it were on a link.
                if (transferObject.GetTransitionState() != EntityLocationTransitionState.None)
                {
                    if (transferObject.GetTransitionState() == EntityLocationTransitionState.FlowingThroughRegulator &&
                        transferObject.GetTailLink() != null && !transferObject.HasPrimaryInlet())
                    {
                        TransferToClear(token, transferObject);
                    }
                    else if (token.TraceFlag)
                    {
                        var msg = string.Format(ResourceStrings.TraceEndTransferStepIgnoringEndTransfer(),
                            transferObject.HierarchicalName, transferObject.GetTransitionState().ToString());
                        token.traceMethod(token, ScopeKind.Scope0, msg);
                    }
                }
                else
                {
                    // With no transition under way, the location decides the handling. A station
                    // goes to TransferDone, a link or end of link goes to TransferToClear, and any
                    // other location raises the transfer events directly.
                    switch (transferObject.CurrentLocationType)
                    {
                        case EntityLocationType.Station:
                            TransferDone(token, transferObject);
                            break;
                        case EntityLocationType.Link:
                            // An entity on a link that has a primary inlet and a speed of exactly
                            // zero only gets a trace, and nothing is released for it.
                            if (transferObject.HasPrimaryInlet() && ((Textures.PopulationAgent)transferObject).ShouldReportStatistics().Speed() == 0d)
                            {
                                if (token.TraceFlag)
                                {
                                    var msg = string.Format(ResourceStrings.TraceEndTransferStepIgnoringEndTransferForFlowingOntoLink(),
                                        transferObject.HierarchicalName,
                                        transferObject.GetTailLink() != null ? transferObject.GetTailLink().HierarchicalName : "[Unknown]");
                                    token.traceMethod(token, ScopeKind.Scope0, msg);
                                }
                            }
                            else
                                TransferToClear(token, transferObject);
                            break;
                        case EntityLocationType.EndOfLink:
                            TransferToClear(token, transferObject);
                            break;
                        default:
                            TraceToken(token, transferObject);
                            break;
                    }
                }
            }

            // The exit runs whatever happened above, and also when the entity did not resolve.
            PrimaryExit.Execute(token, false);
        }

        /// <summary>
        /// The transferring event is raised before the transferred event. Under coarse stepping, a
        /// log message is queued between the two.
        /// </summary>
        private void TraceToken(Definitions.TokenRunSpace2 token, TravelingEntity transferObject)
        {
            if (token.TraceFlag)
            {
                var msg = string.Format(ResourceStrings.TraceEndTransferStepFiringTransferEvents(), transferObject.HierarchicalName);
                token.traceMethod(token, ScopeKind.Scope0, msg);
            }

            transferObject.GetTransferringEvent().Raise(transferObject);
            if (((ElementRunSpace)transferObject).GetRunContext().Model() != null &&
                ((ElementRunSpace)transferObject).GetRunContext().Model().IsCoarseStepping())
            {
                // The message is not logged here. It is scheduled on the run's clock and logged
                // when that calendar event runs.
                ScheduleModelMessage(((ElementRunSpace)transferObject).GetRunContext(),
                    string.Format(ResourceStrings.TraceCoarseSteppingEntityTransferredTo(), transferObject.CurrentLocationDescriptionString));
            }
            transferObject.GetTransferredEvent().Raise(transferObject);
        }

        private void TransferDone(Definitions.TokenRunSpace2 token, TravelingEntity transferObject)
        {
            // If the station's pending entity is this entity, the entry into the station is
            // finished with only a trace and a coarse-stepping log, and no events are raised.
            // Otherwise the events are raised.
            if ((object)transferObject.GetStationRef().PendingEntity() == (object)transferObject)
            {
                if (token.TraceFlag)
                {
                    var msg = string.Format(ResourceStrings.TraceEndTransferStepEndingTransferIntoStation(),
                        transferObject.HierarchicalName,
                        transferObject.GetStationRef().HierarchicalName);
                    token.traceMethod(token, ScopeKind.Scope0, msg);
                }
                transferObject.GetStationRef().GetRunContext();
                if (((ElementRunSpace)transferObject).GetRunContext().Model() != null &&
                    ((ElementRunSpace)transferObject).GetRunContext().Model().IsCoarseStepping())
                {
                    ((ElementRunSpace)transferObject).GetRunContext().Model().LogMessage(
                        string.Format(ResourceStrings.TraceCoarseSteppingEntityTransferredIntoStation(),
                            transferObject.GetStationRef() != null ? transferObject.GetStationRef().ElementDefinition.InstanceName : "[Unknown]"));
                }
                return;
            }
            TraceToken(token, transferObject);
        }

        private void TransferToClear(Definitions.TokenRunSpace2 token, TravelingEntity transferObject)
        {
            LinkElement2 linkFlowingOnto = null;
            // The first pass looks for a link blocked by this entity that is also the token's
            // parent run space. The second pass takes any link the entity blocks. If the entity
            // blocks links A and B and the token's parent is B, B is chosen even though A comes
            // first.
            foreach (LinkElement2 link in transferObject.linksOnSegment)
            {
                if ((object)link.BlockingEntity() == (object)transferObject &&
                    (object)token.ParentRunSpace == (object)link)
                {
                    linkFlowingOnto = link;
                    break;
                }
            }
            if (linkFlowingOnto == null)
            {
                foreach (LinkElement2 link in transferObject.linksOnSegment)
                {
                    if ((object)link.BlockingEntity() == (object)transferObject)
                    {
                        linkFlowingOnto = link;
                        break;
                    }
                }
            }
            if (linkFlowingOnto != null)
            {
                if (token.TraceFlag)
                {
                    var msg = string.Format(ResourceStrings.TraceEndTransferStepEndingTransferOntoLink(),
                        transferObject.HierarchicalName,
                        linkFlowingOnto.HierarchicalName);
                    token.traceMethod(token, ScopeKind.Scope0, msg);
                }
                // Releasing the blocking entity frees the link. The transfer events are not raised
                // on this path.
                linkFlowingOnto.ReleaseBlockingEntity();
                if (((ElementRunSpace)transferObject).GetRunContext().Model() != null &&
                    ((ElementRunSpace)transferObject).GetRunContext().Model().IsCoarseStepping())
                {
                    ((ElementRunSpace)transferObject).GetRunContext().Model().LogMessage(
                        string.Format(ResourceStrings.TraceCoarseSteppingEntityTransferredOntoLink(), linkFlowingOnto.HierarchicalName));
                }
                return;
            }
            // No link is blocked by the entity, so the transfer events are raised instead.
            TraceToken(token, transferObject);
        }

        private void ScheduleModelMessage(ModelRun run, string message)
        {
            // A pooled calendar event is rented and given a callback that logs the captured
            // message. This instance is set as the payload, and the event is scheduled on the
            // run's clock.
            var calendarEvent = run.GetEventPool().Rent();
            calendarEvent.SetCallback(new TableRowHandler(e => run.Model().LogMessage(message)));
            calendarEvent.SetPayload(this);
            run.Clock().Schedule(calendarEvent);
        }
    }
}

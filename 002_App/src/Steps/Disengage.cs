/*
 * Releases the token's associated traveling entity from its parent link, or only updates the
 * entity's speed when it cannot be released. The definition adds one movement-rate expression in
 * travel-rate units. Execute resolves the associated entity and the parent link, then picks one of
 * four outcomes from the entity's tail link, suspended state and entering state. Every outcome
 * ends by sending the token out the primary exit.
 */
using AllocationModel;
using Bindings;
using Constraints;
using Hosting;
using Localization;
using Nodes;
using Properties;
using Properties2;
using Resources2;
using Storage;
using Textures;
using UnitProperties;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using LogExpressions;
using ModelElements;

namespace Steps
{
    [StepCategory("Link")]
    class DisengageStepDefinition : Definitions.SingletonStepDefinition<DisengageStepDefinition>
    {
        public DisengageStepDefinition(ServiceContainer context)
            : base("Disengage", context, null)
        {
            this.SetDescription(ResourceStrings.StepDescriptionDisengage());
            // The rate defaults to the expression Entity.DesiredSpeed, in travel-rate units with
            // default sub-type 0.
            ExpressionProperty typex = new ExpressionProperty("EntityMovementRate");
            typex.DisplayName = ResourceStrings.DisengageEntityMovementRateDisplayName;
            typex.Description = ResourceStrings.DisengageEntityMovementRateDescription;
            typex.DefaultString = "Entity.DesiredSpeed";
            typex.CategoryName = ResourceStrings.CategoryName_AdvancedOptions;
            typex.SetUnitType(NumericProperty.NumericPropertyUnitType.TravelRate);
            typex.SetDefaultUnitSubType(0);

            GetRootPropertyGroup().Add(typex);
        }

        public override ObjectInstance CreateInstance(string name)
        {
            // Each call returns a new DisengageStep sharing this definition's context.
            return new DisengageStep(name, this.Context);
        }
    }

    class DisengageStep : Definitions.SeededDefinitionBase<DisengageStepDefinition>
    {
        public DisengageStep(string name, ServiceContainer context)
            : base(name, context)
        {
        }

        private NumericExpression pEntityMovementRate;

        protected override void BindToPropertyInstances()
        {
            // The field is assigned directly here with no setter; a missing or differently typed
            // instance leaves it null.
            this.pEntityMovementRate = propertyGroup.Find((PropertyInstance y) => y.Name == "EntityMovementRate", FactoryFlag.Flag0) as NumericExpression;
            base.BindToPropertyInstances();
        }

        public NumericExpression GetEntityMovementRate()
        {
            return pEntityMovementRate;
        }

        public override void Execute(Definitions.TokenRunSpace2 token)
        {
            // Both resolve calls use fixed object types, associated and parent, with no property
            // instance to read from.
            TravelingEntity transporter = ElementResolver.ResolveElement<TravelingEntity>(token, ElementResolver.ObjectType.AssociatedObject, null, false, false);
            LinkElement2 parent = ElementResolver.ResolveElement<LinkElement2>(token, ElementResolver.ObjectType.ParentObject, null, false, false);

            // A real disengage needs the entity's tail link to be this parent and the entity to be
            // suspended; any other combination is handled here as an ignored attempt.
            if (transporter.GetTailLink() != parent || !transporter.IsSuspended())
            {
                // Tail link on this parent, not suspended and not entering: the rate is still
                // evaluated and set as the speed. If the tail link is elsewhere, nothing changes
                // beyond a trace.
                if (transporter.GetTailLink() == parent && !transporter.IsEntering())
                {
                    double speed = (double)this.GetEntityMovementRate().Evaluate(token, token.ParentRunSpace);

                    if (token.TraceFlag)
                    {
                        string message = ResourceStrings.TraceDisengageStepIgnoringDisengageAttemptButDoingMovementRateAssignment();
                        message = string.Format(message, transporter.HierarchicalName, parent.HierarchicalName, ((ElementRunSpace)token).GetRunContext().ScaleToDisplayUnits(speed, UnitType.TravelRate).ToString(), ((ElementRunSpace)token).GetRunContext().GetDisplayUnitName(UnitType.TravelRate));
                        token.traceMethod(token, ScopeKind.Scope0, message);
                    }

                    ((PopulationAgent)transporter).ShouldReportStatistics().SetSpeed(speed);
                }
                else
                {
                    if (token.TraceFlag)
                    {
                        string message = ResourceStrings.TraceDisengageStepIgnoringDisengageAttempt();
                        message = string.Format(message, transporter.HierarchicalName, parent.HierarchicalName);
                        token.traceMethod(token, ScopeKind.Scope0, message);
                    }
                }

                // Leaves and returns, so the trailing PrimaryExit call is not reached a second
                // time.
                PrimaryExit.Execute(token, false);
                return;
            }
            else
            {
                // Suspended on this parent: an entering entity has its rate link and reserved link
                // cleared with no speed change. Any other entity keeps its links and gets the
                // evaluated rate as its new speed.
                if (transporter.IsEntering())
                {
                    if (token.TraceFlag)
                    {
                        string message = ResourceStrings.TraceDisengageStepEntityDisengaging();
                        message = string.Format(message, transporter.HierarchicalName, parent.HierarchicalName);
                        token.traceMethod(token, ScopeKind.Scope0, message);
                    }

                    // SetRefreshesCostCenter(false) is called in both disengage outcomes.
                    transporter.SetRefreshesCostCenter(false);
                    transporter.SetRateLink(null);
                    transporter.SetReservedLink(null);
                }
                else
                {
                    double speed = (double)this.GetEntityMovementRate().Evaluate(token, token.ParentRunSpace);
                    if (token.TraceFlag)
                    {
                        string message = ResourceStrings.TraceDisengageStepEntityDisengagingWithMovementRateAssignment();

                        message = string.Format(message, transporter.HierarchicalName, parent.HierarchicalName, ((ElementRunSpace)token).GetRunContext().ScaleToDisplayUnits(speed, UnitType.TravelRate).ToString(), ((ElementRunSpace)token).GetRunContext().GetDisplayUnitName(UnitType.TravelRate));
                        token.traceMethod(token, ScopeKind.Scope0, message);
                    }

                    transporter.SetRefreshesCostCenter(false);
                    ((PopulationAgent)transporter).ShouldReportStatistics().SetSpeed(speed);
                }
            }

            // Only the two disengage outcomes reach this call.
            PrimaryExit.Execute(token, false);
        }
    }
}

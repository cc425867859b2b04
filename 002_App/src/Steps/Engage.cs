/*
 * Defines the Engage step and its instance. The instance engages the associated entity with the
 * parent link once the entity lines up with a cell boundary plus a requested number of cells.
 * Entities that are not on that link as its tail, or that are suspended or paused, are passed
 * through unchanged. When the link has cells and some distance is still needed, the entity is
 * moved by that distance and the token completes on the entity's engaged event. Otherwise the
 * entity is engaged at once and its position is set to the link's movement start value.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Dorvetec;
using Dorvetec.Containers;
using AllocationModel;
using Bindings;
using Constraints;
using Localization;
using Nodes;
using Properties;
using Resources2;
using Storage;
using Textures;

namespace Steps
{
    /// <summary>
    /// Represents a step that engages an entity on a link.
    /// </summary>
    [StepCategory("Link", typeof(DisengageStepDefinition))]
    internal class EngageStep : Definitions.SingletonStepDefinition<EngageStep>
    {
        public EngageStep(ServiceContainer services) : base("Engage", services, null)
        {
            SetDescription(ResourceStrings.StepDescriptionEngage());

            // The default of "0" asks for engagement at the next cell boundary with no extra
            // cells.
            var minimumCellsBeforeEngaging = new ExpressionProperty("MinimumCellsBeforeEngaging")
            {
                DisplayName = ResourceStrings.EngageMinimumCellsBeforeEngagingDisplayName(),
                Description = ResourceStrings.EngageMinimumCellsBeforeEngagingDescription(),
                DefaultString = "0",
                CategoryName = ResourceStrings.CategoryName_BasicLogic
            };

            GetRootPropertyGroup().Add(minimumCellsBeforeEngaging);
        }

        public override ObjectInstance CreateInstance(string elementName)
        {
            return new EngageInstance(elementName, Context);
        }
    }

    /// <summary>
    /// Represents an instance of the <see cref="EngageStep"/> step which engages an entity
    /// on a link after a certain number of cells along the link.
    /// </summary>
    internal class EngageInstance : Definitions.SeededDefinitionBase<EngageStep>
    {
        /// <summary>
        /// Offsets within this distance of either cell edge count as already being on a boundary.
        /// </summary>
        private const double Tolerance = 0.001;

#pragma warning disable 1591
        public EngageInstance(string elementName, ServiceContainer services) : base(elementName, services) {}
#pragma warning restore 1591

        private NumericExpression _minimumCellsBeforeEngaging;

        protected override void BindToPropertyInstances()
        {
            _minimumCellsBeforeEngaging = propertyGroup.Find(p => p.Name == "MinimumCellsBeforeEngaging", FactoryFlag.Flag0) as NumericExpression;
            base.BindToPropertyInstances();
        }

        public NumericExpression GetMinimumCellsBeforeEngaging()
        {
            return _minimumCellsBeforeEngaging;
        }

        [SuppressMessage("ReSharper", "CompareOfFloatsByEqualityOperator")]
        public override void Execute(Definitions.TokenRunSpace2 token)
        {
            var entity = ElementResolver.ResolveElement<TravelingEntity>(token, ElementResolver.ObjectType.AssociatedObject, null, false, false);
            var link = ElementResolver.ResolveElement<LinkElement2>(token, ElementResolver.ObjectType.ParentObject, null, false, false);

            // Each of these conditions makes the step a no-op apart from a trace. The token still
            // leaves by the primary exit.
            if (entity.CurrentLocationType != EntityLocationType.Link || entity.IsSuspended() || entity.IsPaused() || (object)entity.GetTailLink() != (object)link)
            {
                if (token.TraceFlag)
                {
                    var msg = string.Format(ResourceStrings.TraceEngageStepIgnoringEngageAttempt(), entity.HierarchicalName, link.HierarchicalName);
                    token.traceMethod(token, ScopeKind.Scope0, msg);
                }
                PrimaryExit.Execute(token, false);
                return;
            }

            link.AutoAlignCells(entity);
            if (link.CellSize() > 0d)
            {
                // The distance is between the link's movement value and the entity's position.
                // Example: with a cell size of 2, a movement value of 10 and a position of 6.5,
                // the distance is 3.5 and one whole cell is blocked.
                var distTravelled = Math.Abs(link.GetMovementState().Value - ((PopulationAgent)entity).ShouldReportStatistics().Position());
                var cellsBlocked = (int) Math.Floor(distTravelled/link.CellSize());
                // Continuing the example: because 10 is greater than 6.5, the offset is 2 - (3.5 -
                // 2) = 0.5. With a position of 13.5 the distance is the same 3.5, but the offset
                // becomes the remainder, 1.5.
                var linkPosition = link.GetMovementState().Value > ((PopulationAgent)entity).ShouldReportStatistics().Position()
                    ? link.CellSize() - (distTravelled - cellsBlocked*link.CellSize())
                    : distTravelled - cellsBlocked*link.CellSize();
                if (linkPosition < Tolerance || link.CellSize() - linkPosition < Tolerance)
                    linkPosition = 0d;
                // The expression result is floored, so 1.7 gives 1 and -1.5 gives -2. With 1 cell
                // the example offset becomes 0.5 + 2 = 2.5. A result that leaves the offset at
                // zero or less engages at once.
                var numCellsWanted = (int) Math.Floor((double)GetMinimumCellsBeforeEngaging().Evaluate(token, token.ParentRunSpace));
                linkPosition += numCellsWanted*link.CellSize();
                if (linkPosition > 0d)
                {
                    if (token.TraceFlag)
                    {
                        var msg = string.Format(ResourceStrings.TraceEngageStepWaitingToAlignWithCellBoundary(), entity.HierarchicalName, link.HierarchicalName);
                        token.traceMethod(token, ScopeKind.Scope0, msg);
                    }
                    // The reported position is reset to 0 before the move is applied. The token is
                    // then completed on the entity's engaged event rather than leaving straight
                    // away.
                    entity.SetReportingStatistics(true);
                    ((PopulationAgent)entity).ShouldReportStatistics().Assign(0d);
                    entity.ApplyMoveRequest(linkPosition, -link.GetMovementState().StartValue, token);
                    PrimaryExit.Complete(token, entity.GetEngagedEvent());
                    return;
                }
            }

            if (token.TraceFlag)
            {
                var msg = link.CellSize() > 0d
                    ? string.Format(ResourceStrings.TraceEngageStepEntityEngagingWithCellBoundary(), entity.HierarchicalName, link.HierarchicalName)
                    : string.Format(ResourceStrings.TraceEngageStepEntityEngagingWithLinkPosition(), entity.HierarchicalName, link.HierarchicalName);
                token.traceMethod(token, ScopeKind.Scope0, msg);
            }
            entity.SetRefreshesCostCenter(true);
            // An entering entity without a volume source has its rate tied to this link. One with
            // a volume source has its link movement updated with null instead.
            if (entity.IsEntering())
            {
                if (!entity.HasVolumeSource())
                    entity.SetRateLink(link);
                else
                    entity.UpdateLinkMovement(null);
            }
            ((PopulationAgent)entity).ShouldReportStatistics().Assign(link.GetMovementState().StartValue);
            entity.ShouldReportStatistics().Touch();
            PrimaryExit.Execute(token, false);
        }
    }
}

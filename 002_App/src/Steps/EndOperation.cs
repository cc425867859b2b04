/*
 * Defines the EndOperation step, with a "Good" primary exit and a "Bad" alternate exit. The
 * instance ends the timed operation held in the associated entity's traveler state. When that
 * state exists, the step checks whether the last segment used is complete, decides Bad or Good by
 * comparing elapsed time with the tracker's last time, traces, and finishes the tracker. It then
 * returns the tracker to the run's pool and clears the entity's reference to it.
 */
using Dorvetec.DorvetecEnums;
using Dorvetec.Containers;
using Dorvetec.Utils;
using AllocationModel;
using Bindings;
using Constraints;
using Hosting;
using Localization;
using Nodes;
using Properties;
using Resources2;
using LogExpressions;

namespace Steps
{
    /// <summary>
    /// Represents an End Operation step which ends a timed operation.
    /// </summary>
    [Deprecated]
    [StepCategory("Regular")]
    internal class EndOperationStep : Definitions.SingletonStepDefinition<EndOperationStep>
    {
        /// <summary>
        /// The tuple supplies the Bad exit's name, its description and its display name. The
        /// primary exit is named and described below.
        /// </summary>
        public EndOperationStep(ServiceContainer services) : base("EndOperation", services,
            ("Bad", ResourceStrings.EndOperationBadExitDescription(), ResourceStrings.EndOperationBadExitDisplayName()))
        {
            SetDescription(ResourceStrings.StepDescriptionEndOperation());
            GetRootPropertyGroup();
            var goodExit = ExitConnector();
            goodExit.Name = "Good";
            goodExit.Description = ResourceStrings.EndOperationGoodExitDescription();
            goodExit.DisplayName = ResourceStrings.EndOperationGoodExitDisplayName();
        }

        public override ObjectInstance CreateInstance(string elementName)
        {
            return new EndOperationInstance(elementName, Context);
        }
    }

    /// <summary>
    /// Represents an instance of an End Operation step which ends a timed operation.
    /// </summary>
    internal class EndOperationInstance : Definitions.SeededDefinitionBase<EndOperationStep>
    {
        /// <summary>
        /// Constructor for the EndOperationInstance class.
        /// </summary>
        /// <param name="elementName"></param>
        /// <param name="services"></param>
        public EndOperationInstance(string elementName, ServiceContainer services) :
            base(elementName, services)
        {}

        /// <summary>
        /// Ends the operation of the associated entity. The token leaves by the Bad exit
        /// when the operation took longer than expected.
        /// </summary>
        /// <param name="token"></param>
        public override void Execute(Definitions.TokenRunSpace2 token)
        {
            var entity = ElementResolver.ResolveElement<TravelingEntity>(token, ElementResolver.ObjectType.AssociatedObject, null, false, false);
            var tracker = entity.GetTravelerState();
            // Without a traveler state there is no operation to end. The error is reported and the
            // token takes no exit.
            if (tracker == null)
            {
                ErrorReporter.ReportErrorInContext(token,
                    string.Format(ResourceStrings.ErrorEndOperationStepEntityNotPerformingAnOperation(), entity.HierarchicalName));
                return;
            }
            // The segment read is the one numbered by the count of segments used. An incomplete
            // segment only reports an error, and the operation is still ended below.
            if (tracker.GetSegmentsUsed() > 0 && !tracker.GetSegment(tracker.GetSegmentsUsed()).IsComplete())
            {
                ErrorReporter.ReportErrorInContext(token,
                    string.Format(ResourceStrings.ErrorEndOperationStepEntityHasNotCompletedAllOperations(),
                        entity.HierarchicalName, tracker.GetRunContext().HierarchicalName));
            }
            // Computed before the tracker goes back to the pool, so the exit choice never reads a
            // returned tracker. An elapsed time of 5 against a last time of 4 is Bad, while equal
            // times are Good.
            var endedBad = tracker.GetElapsed() > tracker.GetLastTime();
            if (token.TraceFlag)
            {
                string msg;
                var units = ((ElementRunSpace)token).GetRunContext().GetDisplayUnitName(UnitType.Time);
                if (endedBad)
                {
                    msg = string.Format(ResourceStrings.TraceEndOperationStepEndingBadOperation(),
                        entity.HierarchicalName,
                        tracker.GetRunContext().HierarchicalName,
                        ((ElementRunSpace)token).GetRunContext().ScaleToDisplayUnits(tracker.GetElapsed(), UnitType.Time),
                        ((ElementRunSpace)token).GetRunContext().ScaleToDisplayUnits(tracker.GetLastTime(), UnitType.Time),
                        units);
                }
                else
                {
                    msg = string.Format(ResourceStrings.TraceEndOperationStepEndingGoodOperation(),
                        entity.HierarchicalName,
                        tracker.GetRunContext().HierarchicalName,
                        ((ElementRunSpace)token).GetRunContext().ScaleToDisplayUnits(tracker.GetElapsed(), UnitType.Time),
                        units);
                }
                token.traceMethod(token, ScopeKind.Scope0, msg);
            }
            // Finish runs before Return, and the entity's reference is cleared afterwards, so
            // nothing keeps using a pooled tracker.
            tracker.Finish();
            ((ElementRunSpace)token).GetRunContext().GetRunTrackerPool().Return(tracker);
            entity.SetTravelerState(null);
            if (endedBad)
            {
                AlternateExit.Execute(token, false);
                return;
            }
            PrimaryExit.Execute(token, false);
        }
    }
}

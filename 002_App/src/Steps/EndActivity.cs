/*
 * Defines the EndActivity step, with an alternate exit named NextBatch and its primary exit
 * renamed "Ended". At run time the instance resolves the associated entity and reads its traveler
 * state. It reports an error when that state is missing or has no active segment. Otherwise it
 * ends the active segment and picks the exit by whether another segment is still active.
 */
using Dorvetec.Containers;
using Dorvetec.Utils;
using AllocationModel;
using Bindings;
using Constraints;
using Localization;
using Nodes;
using Properties;
using Resources2;

namespace Steps
{
    /// <summary>
    /// Represents a step that ends the current activity of an entity.
    /// </summary>
    [Deprecated]
    [StepCategory("Regular")]
    internal class EndActivityStep : Definitions.SingletonStepDefinition<EndActivityStep>
    {
        /// <summary>
        /// The tuple supplies the alternate exit's name, its description and its display name.
        /// </summary>
        public EndActivityStep(ServiceContainer services) : base("EndActivity", services,
            ("NextBatch", ResourceStrings.EndActivityNextBatchExitDescription, ResourceStrings.EndActivityNextBatchExitDisplayName()))
        {
            SetDescription(ResourceStrings.StepDescriptionEndActivity());
            // The primary exit gets a new name here, so process logic refers to it as "Ended".
            ExitConnector().Name = "Ended";
            GetExitConnector().DisplayName = ResourceStrings.EndActivityEndedExitDisplayName;
            GetExitConnector().Description = ResourceStrings.EndActivityEndedExitDescription;
        }

        public override ObjectInstance CreateInstance(string elementName)
        {
            return new EndActivityInstance(elementName, Context);
        }
    }

    /// <summary>
    /// Represents an instance of the end activity step.
    /// </summary>
    internal class EndActivityInstance : Definitions.SeededDefinitionBase<EndActivityStep>
    {
        /// <summary>
        /// Constructor for the EndActivityInstance.
        /// </summary>
        /// <param name="elementName"></param>
        /// <param name="services"></param>
        public EndActivityInstance(string elementName, ServiceContainer services) :
            base(elementName, services)
        {}

        /// <summary>
        /// Ends the active segment of the associated entity. The token leaves by the
        /// next batch exit while further segments remain active.
        /// </summary>
        /// <param name="token"></param>
        public override void Execute(Definitions.TokenRunSpace2 token)
        {
            var entity = ElementResolver.ResolveElement<TravelingEntity>(token, ElementResolver.ObjectType.AssociatedObject, null, false, false);
            var tracker = entity.GetTravelerState();
            // An active segment of 0 means no segment is running. The error is reported and the
            // method returns without taking any exit.
            if (tracker == null || tracker.GetActiveSegment() == 0)
            {
                ErrorReporter.ReportErrorInContext(token,
                    string.Format(ResourceStrings.ErrorEndActivityStepEntityNotPerformingAnOperationActivity(), entity.HierarchicalName));
                return;
            }
            if (token.TraceFlag)
            {
                string msg;
                var segment = tracker.GetSegment(tracker.GetActiveSegment());
                // A segment with more than one batch gets a message that includes its batch index
                // and batch count. A single batch gets the shorter message.
                if (segment.GetBatchCount() > 1)
                {
                    msg = string.Format(ResourceStrings.TraceEndActivityStepEntityEndingActivityBatchMultipleBatches(),
                        entity.HierarchicalName,
                        segment.GetBatchIndex(),
                        segment.GetBatchCount(),
                        segment.GetDefinition().HierarchicalName);
                }
                else
                {
                    msg = string.Format(ResourceStrings.TraceEndActivityStepEntityEndingActivityBatchSingleBatch(),
                        entity.HierarchicalName, segment.GetDefinition().HierarchicalName);
                }
                token.traceMethod(token, ScopeKind.Scope0, msg);
            }
            tracker.EndSegment();
            // The segment is ended first and then checked. If another segment is still active
            // after EndSegment, the token leaves by NextBatch; otherwise it leaves by Ended.
            if (tracker.GetActiveSegment() != 0)
            {
                AlternateExit.Execute(token, false);
                return;
            }
            PrimaryExit.Execute(token, false);
        }
    }
}

using Dorvetec.DorvetecEnums;
using Dorvetec.Containers;
using Bindings;
using Constraints;
using Hosting;
using Localization;
using Resources2;
using LogExpressions;

namespace Steps
{
    /// <summary>
    /// Represents a step that ends a run.
    /// </summary>
    [StepCategory("Regular")]
    internal class EndRunStep : Definitions.SingletonStepDefinition<EndRunStep>
    {
        public EndRunStep(ServiceContainer services) : base("EndRun", services, null)
        {
            SetDescription(ResourceStrings.StepDescriptionEndRun());
        }

        public override ObjectInstance CreateInstance(string elementName)
        {
            return new EndRunInstance(elementName, Context);
        }
    }

    /// <summary>
    /// Represents an instance of an EndRun step which stops the run (Model Execution) when instructed.
    /// </summary>
    internal class EndRunInstance : Definitions.SeededDefinitionBase<EndRunStep>
    {
        /// <summary>
        /// Constructs the EndRunInstance.
        /// </summary>
        /// <param name="elementName"></param>
        /// <param name="services"></param>
        public EndRunInstance(string elementName, ServiceContainer services) :
            base(elementName, services)
        {}

        /// <summary>
        /// Called by the framework to bind to the indexers created in the constructor.
        /// </summary>
        protected override void BindToPropertyInstances()
        {
            base.BindToPropertyInstances();
        }

        /// <summary>
        /// This will set the end of run time to the current simulation time
        /// and direct the simulation to end at the next available opportunity.
        /// </summary>
        /// <param name="token"></param>
        public override void Execute(Definitions.TokenRunSpace2 token)
        {
            if (token.TraceFlag)
            {
                var msg = string.Format(ResourceStrings.TraceEndRunStepEndingRun(),
                    ((ElementRunSpace)token).GetRunContext().ScaleToDisplayUnits(token.GetModelContext().CurrentHours(), UnitType.Time).ToString(),
                    ((ElementRunSpace)token).GetRunContext().GetDisplayUnitName(UnitType.Time));
                token.traceMethod(token, ScopeKind.Scope0, msg);
            }
            // End of run is set to the current time and the pending flag is cleared, so the run
            // stops at the next opportunity.
            token.GetModelContext().SetEndTime(token.GetModelContext().CurrentTime());
            token.GetModelContext().SetHeld(false);
            // The token still leaves by its exit; other events at the same time may run before the
            // end.
            PrimaryExit.Execute(token, false);
        }
    }
}

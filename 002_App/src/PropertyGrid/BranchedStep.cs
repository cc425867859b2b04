/*
 * Pairs a singleton step definition with its step type: the definition creates BranchedStep
 * objects bound to its context, and executing such a step only hands the token run space on to its
 * primary exit.
 */
using Bindings;
using Constraints;
using Resources2;
using Dorvetec.Containers;

namespace PropertyGrid
{
    [StepNotUsed]
    class BranchedStepDefinition: Definitions.SingletonStepDefinition<BranchedStepDefinition>
	{
        /// <summary>
        /// The tuple of exit strings is passed through to the singleton base unchanged.
        /// </summary>
        public BranchedStepDefinition(ServiceContainer model): base("MissingBranched", model, ("Exit2", "", ""))
        { }

        public override ObjectInstance CreateInstance(string name)
        {
            return new BranchedStep(name, Context);
        }
    }

    class BranchedStep: StepDefinitionBase<BranchedStepDefinition>
    {
        public BranchedStep(string name, ServiceContainer model): base(name, model)
        { }

        protected override void BindToPropertyInstances()
        {
            // Only calls the base, so binding behaves exactly as in the base step.
            base.BindToPropertyInstances();
        }

        public override void Execute(Definitions.TokenRunSpace2 context)
        {
            PrimaryExit.Execute(context, false);
        }
    }
}

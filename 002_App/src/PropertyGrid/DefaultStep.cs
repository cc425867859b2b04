/*
 * Pairs a singleton step definition with the DefaultStep type it creates; running a DefaultStep
 * does nothing but pass the token run space to its primary exit.
 */
using Bindings;
using Constraints;
using Resources2;
using Dorvetec.Containers;

namespace PropertyGrid
{
    [StepNotUsed]
    class DefaultStepDefinition: Definitions.SingletonStepDefinition<DefaultStepDefinition>
	{
        /// <summary>
        /// Unlike the branched definition, no exit tuple is passed to the base constructor.
        /// </summary>
        public DefaultStepDefinition(ServiceContainer model): base("Missing", model)
        { }

        public override ObjectInstance CreateInstance(string name)
        {
            return new DefaultStep(name, Context);
        }
    }

    class DefaultStep: StepDefinitionBase<DefaultStepDefinition>
    {
        public DefaultStep(string name, ServiceContainer model): base(name, model)
        { }

        public override void Execute(Definitions.TokenRunSpace2 context)
        {
            PrimaryExit.Execute(context, false);
        }
    }
}

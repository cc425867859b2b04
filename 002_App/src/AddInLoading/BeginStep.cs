/*
 * Defines the Begin step, which has no properties or description and whose instances are
 * ProcessTokenHandler objects created with the step's Context.
 */
using System;
using Resources2;
using Constraints;
using Bindings;

namespace AddInLoading
{
    #region BeginStep

    internal class BeginStep : Definitions.SingletonStepDefinition<BeginStep>
    {
        public BeginStep(ServiceContainer services) : base("Begin", services, default(ValueTuple<string, string, string>?))
        {
        }

        public override ObjectInstance CreateInstance(string name)
        {
            return new ProcessTokenHandler(name, Context);
        }
    }

    #endregion
}

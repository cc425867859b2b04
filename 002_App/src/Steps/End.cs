/*
 * Defines the End step with no exits. Its instance traces if asked and then gives the token back
 * to its owner through ReleaseToken, which ends that token's process execution.
 */
using Bindings;
using Constraints;
using Localization;
using Resources2;

namespace Steps
{
    /// <summary>
    /// Represents a step that ends the process execution of a token.
    /// </summary>
    internal class EndStep : Definitions.SingletonStepDefinition<EndStep>
    {
        public EndStep(ServiceContainer services) : base("End", services, null)
        {
        }

        public override ObjectInstance CreateInstance(string elementName)
        {
            return new EndInstance(elementName, Context);
        }
    }

    internal class EndInstance : Definitions.SeededDefinitionBase<EndStep>
    {
        public EndInstance(string elementName, ServiceContainer services)
            : base(elementName, services)
        {}

        public override void Execute(Definitions.TokenRunSpace2 token)
        {
            if (token.TraceFlag)
            {
                var msg = string.Format(ResourceStrings.TraceEndStepProcessExecutionEnded(), token.GetOwner().HierarchicalName);
                token.traceMethod(token, ScopeKind.Scope0, msg);
            }
            // There is no exit call after this, so the token goes no further along the process.
            token.GetOwner().ReleaseToken(token);
        }

        /// <summary>
        /// The trace name is the definition name in square brackets, for example "[End]".
        /// </summary>
        public override string TraceName => $"[{definition.Name}]";

        public override bool IsWorthProfiling => false;
    }
}

using AllocationModel;
using Xunit;

namespace Tests.Engine
{
    // The seize rules of the allocation: a candidate entity may seize a resource only after the
    // entities it follows have seized it.
    public class DependencyIndexTests
    {
        private readonly Storage.ObjectDefinition definition = new Textures.FixedObjectDefinition("Model", null, null, new Constraints.ServiceContainer());

        private AllocationDependency Rule(string resource, string candidate, string follows)
        {
            return new AllocationDependency(definition) { ResourceOrListName = resource, CandidateEntity = candidate, FollowsEntity = follows };
        }

        [Fact]
        public void PendingParallelRuleLeavesAnotherEntitysUnmetRuleInForce()
        {
            var deps = new Bindings.AllocationDependencyList(definition);
            deps.Add(Rule("Crane", "C", "D"));
            var index = new DependencyIndex(deps);
            Assert.False(index.IsAllowed("C", "Crane", null));

            // B waits for A in parallel on the same resource; C's own rule is still unmet.
            index.AddDependency(Rule("Crane", "B", "A"), true);
            Assert.False(index.IsAllowed("C", "Crane", null));

            index.GetStatus("D", "Crane", null);
            Assert.True(index.IsAllowed("C", "Crane", null));
        }
    }
}

using System;
using Xunit;

namespace Tests.Engine
{
    // Moving a state definition keeps every definition in the list, even when the target index is
    // out of range.
    public class StateCollectionMoveTests
    {
        [Fact]
        public void MoveToAnIndexPastTheEndIsRejectedBeforeTheStateIsTaken()
        {
            var definition = new Textures.FixedObjectDefinition("Machine", null, null, new Constraints.ServiceContainer());
            Bindings.StateCollection states = definition.GetStates();
            states.AddRealState("First");
            states.AddRealState("Second");
            int count = states.Count;

            Assert.ThrowsAny<ArgumentException>(() => states.MoveState(0, count));

            Assert.Equal(count, states.Count);
            Assert.True(states.HasStateNamed("First"));
        }
    }
}
